using UnityEngine;
using Xunit;

// The engine stand-in is one static world: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of the tests that run the game's code in the engine: each starts with a clean engine and an
/// empty data folder. The folder is one per run, as the game keeps the first data path it reads.
/// </summary>
public abstract class EngineTest : IDisposable
{
	protected static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "telratra-test-" + Environment.ProcessId);

	protected EngineTest()
	{
		EngineHost.Reset();
		if (Directory.Exists(DataFolder))
			Directory.Delete(DataFolder, true);
		EngineHost.SetDataPath(DataFolder);
	}

	public virtual void Dispose()
	{
		EngineHost.Reset();
	}
}
