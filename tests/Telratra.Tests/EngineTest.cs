using UnityEngine;
using Xunit;

// The engine stand-in is one static world: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of the tests that run the game's code in the engine: each starts with a clean engine and
/// its own data folder, removed afterwards.
/// </summary>
public abstract class EngineTest : IDisposable
{
	protected readonly string DataFolder = Path.Combine(Path.GetTempPath(), "telratra-test-" + Guid.NewGuid().ToString("N"));

	protected EngineTest()
	{
		EngineHost.Reset();
		EngineHost.SetDataPath(DataFolder);
	}

	public virtual void Dispose()
	{
		EngineHost.Reset();
		try { Directory.Delete(DataFolder, true); } catch (IOException) { }
	}
}
