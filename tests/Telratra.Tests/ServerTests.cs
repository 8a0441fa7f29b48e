/*
 * Drives the game from its start against stub servers and checks what they answer: the versus
 * download, content errors, the app configuration with the inbox, and the update prompt. Every
 * Unity log message is collected into logs while a test runs, and assertions match those entries
 * by prefix or in full. Other tests reuse GotoVersus.
 */
using PlayerHost;
using Rebar.Sauron;
using Rebar.Util;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The game's servers as the start answers them (stubs/GameServers): the content service for remote content (J30)
/// and versus (J8), Sauron's session control and inbox (J26).
/// </summary>
public class ServerTests : EngineTest
{
	/// <summary>
	/// Each entry is the log type, ": " and the message, for example "Log: Application.OpenURL: …",
	/// and it carries the stack trace only for exceptions.
	/// </summary>
	readonly List<string> logs = new List<string>();

	public ServerTests()
	{
		// Subscribed before any test body runs, so messages logged during the start are caught
		// too.
		Application.logMessageReceived += Log;
	}

	void Log(string condition, string stack, LogType type) { logs.Add(type + ": " + condition + (type == LogType.Exception ? stack : "")); }

	public override void Dispose()
	{
		// Unsubscribed before the base teardown; otherwise the handler would keep adding to this
		// instance's list during later tests.
		Application.logMessageReceived -= Log;
		base.Dispose();
	}

	/// <summary>
	/// Returns null if versus has not loaded within 300 frames, which is the expected result when
	/// the download is declined.
	/// </summary>
	internal static VersusSceneController GotoVersus(MainMenuSceneController menu, bool accept)
	{
		VersusSceneController versus = null;
		// Registered before the tap, so the loaded notification cannot arrive before anything
		// listens for it.
		NotificationCenter.DefaultCenter.AddObserver(n => versus = (VersusSceneController)n.Sender, VersusSceneController.LoadedNotification);
		GameRun.Returning(menu.SaveGame);   // versus opens after the tutorial and the power-ups' hint
		GameRun.MenuAgain();
		Tap.On("button_versus");
		EngineHost.RunFrames(5);
		var question = Object.FindObjectsOfType<Dialog>().SingleOrDefault(d => d.name.StartsWith("genericdialog_2button"));   // "Download Required"
		// When accepting and no question is shown, as on a visit where the bundle is already
		// cached, nothing is tapped and versus opens directly.
		if (!accept || question != null) Tap.On(accept ? "Button0" : "Button1", question);
		EngineHost.RunUntil(() => versus != null, 300);
		return versus;
	}

	[Fact]
	public void VersusDownloadsTheAwayUniformsOnceAndItsGameIsPlayedWithThem()
	{
		var versus = GotoVersus(Start(), true);
		Assert.NotNull(versus);
		// Exactly one token request, the one made for the first download.
		Assert.Equal(1, GameScenes.ContentService.TokenRequests);
		Assert.DoesNotContain(logs, l => l.StartsWith("Exception") || l.StartsWith("Error: Resource download failed"));

		Restart();   // the next visit takes the bundle from the cache: no question, no token request
		versus = GotoVersus(Start(), true);
		Belvaren.Instance.LoadTestData(GameRun.Config());   // the plays of a game (the signed live configuration is not available here)
		Assert.NotNull(versus);
		Assert.Equal(0, GameScenes.ContentService.TokenRequests);

		GameSceneController scene = null;
		NotificationCenter.DefaultCenter.AddObserver(n => scene = (GameSceneController)n.Sender, GameSceneController.GameSceneLoadedNotification);
		Tap.On("button_smash");
		Assert.True(EngineHost.RunUntil(() => scene != null, 300));
		var game = (VersusGame)scene.Game;
		var uniforms = Object.FindObjectsOfType<UniformResourceScript>().Select(u => u.name).ToList();
		// Unity names an instantiated copy after its source with "(Clone)" appended, so this finds
		// the away team's road uniform among the uniforms in the scene.
		Assert.Contains(game.Players[game.AwayPlayerIndex].Team.RoadUniformSceneName + "(Clone)", uniforms);   // from the downloaded bundle
		EngineHost.FrameStep = 0.1f;
		EngineHost.RunFrames(2);
		// Each pass starts a period, takes a shot and runs out the clock. The shot's flag is true
		// only while player 1 is active, and the test expects player 1 to win.
		while (!game.GameOver) {
			game.StartPeriod();
			GameRun.Shot(scene, game.ActivePlayerIndex == 1);
			GameRun.RunOutClock(game);
		}
		Assert.Equal(1, game.GetWinner());
		Assert.DoesNotContain(logs, l => l.StartsWith("Exception"));
	}

	[Fact]
	public void DecliningTheDownloadKeepsTheMainMenu()
	{
		var menu = Start();
		Assert.Null(GotoVersus(menu, false));
		Assert.NotNull(Object.FindObjectOfType<MainMenuSceneController>());
		Assert.Equal(0, GameScenes.ContentService.TokenRequests);
	}

	[Fact]
	public void UnknownAndEmptyContentEndInTheirErrors()
	{
		Start();
		var unknown = new GetContentSimpleDelegate();
		var empty = new GetContentSimpleDelegate();
		RemoteBundleManager.Instance.GetContentAsync(new RemoteContentIdentifier("telratra", "v6/HomeUniforms"), unknown);
		RemoteBundleManager.Instance.GetContentAsync(new RemoteContentIdentifier("telratra", ""), empty);
		// Both requests are pending at once; the test waits up to 100 frames for both callbacks.
		Assert.True(EngineHost.RunUntil(() => unknown.Done && empty.Done, 100));
		Assert.Equal("No content v6/HomeUniforms in bucket telratra", unknown.Error);
		Assert.Equal("Empty bucket or content name", empty.Error);
	}

	[Fact]
	public void AppConfigArrivesOnceAndTheInboxListsTheServersMessagesKeepingWhatWasRead()
	{
		GameScenes.Register();
		int configs = 0;
		NotificationCenter.DefaultCenter.AddObserver(n => configs++, Sauron.ConfigurationLoadedNotification);
		Assert.True(GameScenes.StartToMainMenu());
		// One notification means the configuration arrived once during the start.
		Assert.Equal(1, configs);
		Assert.Contains("Log: Rollover ads for ad point betweenGames. Trying adapter of type: AdMobInterstitial", logs);   // the ad point waited for it
		Assert.DoesNotContain(logs, l => l.StartsWith("Log: Application.OpenURL"));   // the current version: no update prompt
		var opener = Object.FindObjectOfType<MainMenuSceneController>().InboxDisplayer;
		Assert.Equal(new[] { "Welcome to the league!", "Challenge a friend in versus mode" }, InboxManager.Instance.GetAvailableMessages().Select(m => m.Title));
		// The unread badge shows "2", one for each listed message.
		Assert.Equal("2", opener.UnreadMessageDisplay.Text);

		Tap.On("inbox_hitarea");   // the player reads the messages
		EngineHost.RunFrames(5);
		Assert.Equal(0, InboxManager.Instance.CountUnreadMessages());
		Restart();
		opener = Start().InboxDisplayer;
		// After the restart both messages are still listed but the counter is hidden, so the read
		// state persisted.
		Assert.Equal(2, InboxManager.Instance.GetAvailableMessages().Count);
		Assert.False(opener.UnreadMessageCounter.activeSelf);
	}

	[Theory]
	[InlineData("Install Update Now", true)]
	[InlineData("Continue", false)]
	public void AnAppOlderThanTheLatestVersionOffersTheUpdateAndWaitsForThePlayersChoice(string button, bool toStore)
	{
		GameScenes.Register();
		// A latest version above the app's own brings up the optional prompt with two buttons.
		GameScenes.SauronServer.LatestVersion = "1.7";
		Assert.True(GameScenes.StartToMainMenu());
		Assert.True(EngineHost.RunUntil(() => EngineHost.Dialog != null, 100));
		Assert.Equal("Update Available", EngineHost.Dialog.Title);
		Assert.Equal(new[] { "Install Update Now", "Continue" }, EngineHost.Dialog.Buttons);
		EngineHost.RunFrames(100);   // it waits for the player
		Assert.NotNull(EngineHost.Dialog);
		Assert.DoesNotContain(logs, l => l.StartsWith("Log: Application.OpenURL"));

		EngineHost.PressDialogButton(button);
		EngineHost.RunFrames(5);
		Assert.Null(EngineHost.Dialog);
		// Only "Install Update Now" opens the store link; both choices leave the game running on
		// the main menu.
		Assert.Equal(toStore, logs.Contains("Log: Application.OpenURL: market://details?id=com.example.game"));
		Assert.False(EngineHost.QuitRequested);   // the game goes on
		Assert.NotNull(Object.FindObjectOfType<MainMenuSceneController>());
		Assert.Empty(exceptions);
	}

	[Fact]
	public void AnAppOlderThanTheLeastVersionIsSentToTheStore()
	{
		GameScenes.Register();
		// A minimum version above the app's own makes the prompt mandatory: the store link opens
		// and the game asks to quit.
		GameScenes.SauronServer.MinimumVersion = "1.7";
		GameScenes.StartToMainMenu();   // the config's critical "expired": the update prompt has one button
		Assert.True(EngineHost.RunUntil(() => EngineHost.Dialog != null, 100));
		EngineHost.PressDialogButton("Install Update Now");
		// The wait's result is not asserted here; QuitRequested is checked after the log.
		EngineHost.RunUntil(() => EngineHost.QuitRequested, 100);
		Assert.Contains("Log: Application.OpenURL: market://details?id=com.example.game", logs);
		Assert.True(EngineHost.QuitRequested);
	}
}
