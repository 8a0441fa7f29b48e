using System.Reflection;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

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
		EndGameRun();
	}

	/// <summary>
	/// Ends the game's run as a new process would: the save manager, made once per run (it refuses a second), its
	/// saving switch and the data path the game keeps are forgotten. The next TelratraSaveManager is the next run's.
	/// </summary>
	protected static void EndGameRun()
	{
		const BindingFlags Static = BindingFlags.Static | BindingFlags.NonPublic;
		var saveManager = typeof(Rebar.Saving.SaveManager<MainData, SaveGame>);
		saveManager.GetField("instance", Static).SetValue(null, null);
		saveManager.GetField("savingDisabled", Static).SetValue(null, false);
		typeof(Rebar.Util.ApplicationUtils).GetField("path", Static).SetValue(null, null);
		// Aragog, made once per run with its object, drops the pause and shutdown handlers of the run before.
		var aragog = Rebar.Util.Aragog.Instance;
		var fresh = Activator.CreateInstance(typeof(Rebar.Util.Aragog), true);
		foreach (var f in typeof(Rebar.Util.Aragog).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
		{
			if (f.GetValue(aragog) is Component old && old != null) Object.Destroy(old.gameObject);
			f.SetValue(aragog, f.GetValue(fresh));
		}
	}

	public virtual void Dispose()
	{
		EngineHost.Reset();
		try { Directory.Delete(DataFolder, true); } catch (IOException) { }
	}
}
