using System.Reflection;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The engine stand-in is one static world: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of the tests that run the game's code in the engine: each starts with a clean engine, an
/// empty data folder and a new run of the game. The folder is one per process, as the game keeps the
/// first data path it reads.
/// </summary>
public abstract class EngineTest : IDisposable
{
	protected static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "telratra-test-" + Environment.ProcessId);
	/// <summary>The exceptions the game logs during the test, with their stacks.</summary>
	protected readonly List<string> exceptions = new List<string>();
	readonly Application.LogCallback logged;

	protected EngineTest()
	{
		logged = (condition, stackTrace, type) => { if (type == LogType.Exception) exceptions.Add(condition + "\n" + stackTrace); };
		Application.logMessageReceived += logged;
		EngineHost.Reset();
		if (Directory.Exists(DataFolder))
			Directory.Delete(DataFolder, true);
		EngineHost.SetDataPath(DataFolder);
		EndGameRun();
		// The game's main thread is this test's (xunit may run each test on another thread); work the run before left on a
		// worker thread may have made the threading helper there.
		lock (typeof(Rebar.Util.ThreadingUtil).GetField("queueLock", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null))
			((System.Collections.IList)typeof(Rebar.Util.ThreadingUtil).GetField("queued", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
		_ = Rebar.Util.ThreadingUtil.Instance;
		typeof(Rebar.Util.ThreadingUtil).GetField("mainThreadId", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, Environment.CurrentManagedThreadId);
	}

	/// <summary>The evaluator's function tables, with the names that they hold before any run.</summary>
	static readonly List<(System.Collections.IDictionary, List<object>)> EvaluatorFunctions = typeof(Rebar.Util.Evaluator)
		.GetFields(BindingFlags.Static | BindingFlags.NonPublic).Select(f => f.GetValue(null)).OfType<System.Collections.IDictionary>()
		.Select(t => (t, t.Keys.Cast<object>().ToList())).ToList();

	/// <summary>
	/// Ends the game's run as a new process would: the save manager, made once per run (it refuses a second), its
	/// saving switch and the data path the game keeps are forgotten. The next TelratraSaveManager is the next run's.
	/// </summary>
	protected static void EndGameRun()
	{
		const BindingFlags Static = BindingFlags.Static | BindingFlags.NonPublic;
		var saveManager = typeof(Rebar.Saving.SaveManager<MainData, SaveGame>);
		// The run's Cognito backing stops observing the bridge's sync notifications; the providers it linked go with it.
		if (TelratraSaveManager.Instance != null) Rebar.Util.NotificationCenter.DefaultCenter.RemoveObserver(TelratraSaveManager.Instance.Backing);
		Cognito.Cognito.IdentityProviders.Clear();
		saveManager.GetField("instance", Static).SetValue(null, null);
		saveManager.GetField("savingDisabled", Static).SetValue(null, false);
		typeof(Rebar.Util.ApplicationUtils).GetField("path", Static).SetValue(null, null);
		// The design console's tuning, read from its save slot once per run.
		typeof(GameplayConfigurationConstants).GetField("instance", Static).SetValue(null, null);
		// The analytics client, set once per run.
		typeof(Rebar.Analytics.Analytics).GetField("instance", Static).SetValue(null, null);
		typeof(Rebar.Analytics.Analytics).GetField("fastStartAnalytics", Static).SetValue(null, null);
		// Sauron and the managers it starts, once per run (the start's SauronBehaviour), with the observers they added.
		// The ad points' retry timers (real time) of the run before stop with it.
		if (Rebar.Sauron.AdManager.Instance != null)
			foreach (var point in ((System.Collections.IDictionary)typeof(Rebar.Sauron.AdManager).GetField("interstitialPoints", BindingFlags.Instance | BindingFlags.NonPublic)
				.GetValue(Rebar.Sauron.AdManager.Instance)).Values)
				((System.Timers.Timer)typeof(Rebar.Sauron.AdPoint).GetField("rolloverAdsTimer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(point)).Stop();
		foreach (var type in new[] { typeof(Rebar.Sauron.Sauron), typeof(Rebar.Sauron.AdManager), typeof(Rebar.Sauron.PushManager), typeof(Rebar.Sauron.VersionManager) })
		{
			var instance = type.GetProperty("Instance", Static | BindingFlags.Public);
			Rebar.Util.NotificationCenter.DefaultCenter.RemoveObserver(instance.GetValue(null));
			instance.SetValue(null, null);
		}
		typeof(Rebar.Sauron.InboxManager).GetField("instance", Static).SetValue(null, null);
		// Scene loads that the run before waited for (SceneLoadHelper.RunOnLoad) are gone with it.
		foreach (var observer in SceneLoadHelper.retainedObjects) Rebar.Util.NotificationCenter.DefaultCenter.RemoveObserver(observer);
		SceneLoadHelper.retainedObjects.Clear();
		// The ladder offers the optional away-uniform download once per run, and the first view of a run selects its rung anew.
		typeof(LadderController).GetField("PromptedOptionalDownload", Static).SetValue(null, false);
		typeof(LadderController).GetField("previousSelectedIndex", Static).SetValue(null, -1);
		// The remote bundles the run knew (tokens, bundles loaded and handed to the prefab loader).
		typeof(Rebar.Util.RemoteBundleManager).GetField("instance", Static).SetValue(null, Activator.CreateInstance(typeof(Rebar.Util.RemoteBundleManager), true));
		typeof(RemoteResourceDownloader).GetField("instance", Static).SetValue(null, Activator.CreateInstance(typeof(RemoteResourceDownloader), true));
		((System.Collections.IList)typeof(Rebar.Util.PrefabLoader).GetField("assetBundles", Static).GetValue(null)).Clear();
		// The evaluator's functions: the start's initialization adds its own to the built-in ones once per run.
		foreach (var (table, builtIn) in EvaluatorFunctions)
			foreach (var name in table.Keys.Cast<object>().Except(builtIn).ToList()) table.Remove(name);
		// Messages queued or shown in the run before are gone with it (their callbacks belong to that run).
		const BindingFlags Instance = BindingFlags.Instance | BindingFlags.NonPublic;
		var queues = (System.Collections.IList)typeof(MessageQueue).GetField("activeMessageQueues", Static).GetValue(null);
		foreach (var queue in queues)
		{
			((System.Collections.IList)typeof(MessageQueue).GetField("messages", Instance).GetValue(queue)).Clear();
			typeof(MessageQueue).GetField("queued", Instance).SetValue(queue, false);
		}
		queues.Clear();
		foreach (var name in new[] { "currentMessage", "dialogRoot", "newUIDialogRoot", "updating", "needsAnotherUpdate" })
			typeof(MessageQueue).GetField(name, Static).SetValue(null, name.EndsWith("Update") || name == "updating" ? false : null);
		// Touch input that a message of the run before blocked (the other UI's, while it showed) is open again.
		foreach (var name in new[] { "enabled", "oldEnabled", "newEnabled" }) typeof(MixedUIUtil).GetField(name, Static).SetValue(null, true);
		// The team-play points banners waiting in the run before, and whether banners were allowed, are gone with it.
		var banners = typeof(TeamPlayPointsContributedBanner).GetField("BannersToDisplay", Static).GetValue(null);
		banners.GetType().GetMethod("Clear").Invoke(banners, null);
		BannerOverlays.AllowBanners = true;
		// Aragog, made once per run with its object, drops the pause and shutdown handlers of the run before.
		var aragog = Rebar.Util.Aragog.Instance;
		var fresh = Activator.CreateInstance(typeof(Rebar.Util.Aragog), true);
		foreach (var f in typeof(Rebar.Util.Aragog).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
		{
			if (f.GetValue(aragog) is Component old && old != null) Object.Destroy(old.gameObject);
			f.SetValue(aragog, f.GetValue(fresh));
		}
	}

	/// <summary>Starts the game to its main menu, as the start does.</summary>
	protected static MainMenuSceneController Start()
	{
		PlayerHost.GameScenes.Register();
		Assert.True(PlayerHost.GameScenes.StartToMainMenu());
		return Object.FindObjectOfType<MainMenuSceneController>();
	}

	/// <summary>The player closes the game (scripts get OnApplicationQuit); the next run starts as a new process would, on the same data (opened with the link, if any).</summary>
	protected static void Restart(string launchURL = null)
	{
		Application.Quit();
		EngineHost.RunFrame();
		EngineHost.Reset();
		EngineHost.SetDataPath(DataFolder);
		EngineHost.LaunchURL = launchURL;
		EndGameRun();
	}

	public virtual void Dispose()
	{
		Application.logMessageReceived -= logged;
		Prime31.PlayGameServices.TestSignOut();   // a test's Play Games player leaves the device with it
		EngineHost.Reset();
	}
}
