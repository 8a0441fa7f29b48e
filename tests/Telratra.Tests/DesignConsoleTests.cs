using System.Reflection;
using Rebar.Ui;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>J32 design console: opened by its ShowConsole button, browsing to a data screen whose controls edit the save game.</summary>
public class DesignConsoleTests : EngineTest
{
	internal static List<DesignConsoleControl> Controls(DesignConsoleScreen screen) =>
		(List<DesignConsoleControl>)typeof(DesignConsoleScreen).GetField("controls", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(screen);

	/// <summary>The player presses the console's button of that title; the next frame's OnGUI pass takes it.</summary>
	internal static void Press(string title)
	{
		EngineHost.PressGuiButton(title);
		EngineHost.RunFrame();
	}

	/// <summary>The player moves the console's slider beside that label to the value; the next frame's OnGUI pass takes it.</summary>
	internal static void Slide(string label, float value)
	{
		EngineHost.SetGuiSlider(label, value);
		EngineHost.RunFrame();
	}

	/// <summary>The player types the text into the console's text field beside that label; the next frame's OnGUI pass takes it.</summary>
	internal static void Type(string label, string text)
	{
		EngineHost.TypeInGuiField(label, text);
		EngineHost.RunFrame();
	}

	[Fact]
	public void ConsoleBrowsesToThePreferencesAndItsControlsEditTheSaveGame()
	{
		PlayerHost.GameScenes.Register();
		Assert.True(PlayerHost.GameScenes.StartToMainMenu());
		var save = TelratraSaveManager.Instance.CurrentSaveGame;
		Assert.Null(GameObject.Find("button_console"));   // hidden while the console is off
		DesignConsoleToggler.DesignConsoleEnabled = true;   // as its unlock does; the openers show from the next scene on
		SceneLoadHelper.LoadWithBusyIndicator("MainMenu", MainMenuSceneController.LoadedNotification, save);
		Assert.True(EngineHost.RunUntil(() => GameObject.Find("button_console") != null, 300));
		var opener = GameObject.Find("button_console").GetComponent<Button>();
		opener.Click();
		var console = opener.GetComponent<DesignConsoleDisplayer>();
		Assert.IsType<DesignConsoleMainScreen>(console.CurrentScreen);

		Press("User Data");
		Press("Browse Data");
		Press("Preferences Data");
		Assert.Equal("Preferences Data", console.CurrentScreen.WindowTitle);

		Press("Select All");
		Assert.True(save.PreferencesData.PlayedTutorial);
		Assert.True(save.GameData.TeamPlay.UnlockedTeamPlay);
		Slide("Skin Color", 2);
		Assert.Equal(2, save.PreferencesData.SkinColor);

		Press("Back");
		Assert.Equal("Browse Data", console.CurrentScreen.WindowTitle);

		var profiling = GameObject.Find("button_profiling").GetComponent<Button>();   // the profiling controls' opener, beside it
		profiling.Click();
		Assert.IsType<ProfilingControlsScreen>(profiling.GetComponent<DesignConsoleDisplayer>().CurrentScreen);
	}

	/// <summary>
	/// Belvaren → Browse Values → a variable: its Override and override slider set the value the game reads (the team-play
	/// name change's price), and Remove Override gives back the live configuration's.
	/// </summary>
	[Fact]
	public void BelvarenVariableOverrideIsTheValueTheGameReadsUntilRemoved()
	{
		DesignConsoleToggler.DesignConsoleEnabled = true;   // as its unlock does
		var save = GameRun.Start(GameRun.Config(GameRun.D(("NameChange", GameRun.Value(500)))));
		double Price() => Belvaren.Instance.GetValue("NameChange", new BelvarenTime(save, 0), null, 25d);   // as TeamPlayNameChangeDialog reads it
		Tap.On("button_console");
		Press("Belvaren");
		Press("Browse Values");
		Press("NameChange: 500");
		Press("Override");
		Slide("Override", 750);
		Assert.Equal(750, Price());

		Press("Remove Override");
		Assert.Equal(500, Price());
		Assert.Empty(exceptions);
	}

	/// <summary>
	/// The Ads screen's Show Ad (Skip Timer) on the between-games point asks its ad networks in turn, AdMob's and the house
	/// ad's; neither has an ad, so none is shown and the screen's point is idle (no ad loaded).
	/// </summary>
	[Fact]
	public void AdsScreenShowAdAsksTheNetworksAndEndsInNoFill()
	{
		DesignConsoleToggler.DesignConsoleEnabled = true;   // as its unlock does
		Start();
		Tap.On("button_console");
		Press("Ads");
		Press(SmartAdManager.BetweenGamesAdPoint);
		var log = new List<string>();
		Application.LogCallback logged = (condition, stackTrace, type) => log.Add(condition);
		Application.logMessageReceived += logged;
		try
		{
			Press("Show Ad (Skip Timer)");
			Assert.True(EngineHost.RunUntil(() => log.Contains("Exhausted all available ad networks"), 100));
		}
		finally
		{
			Application.logMessageReceived -= logged;
		}
		Assert.Contains("Scheduling rollover because Rebar.Sauron.AdMobInterstitialAdapter failed to load an ad. (Reason: No fill)", log);
		Assert.Contains("Scheduling rollover because Rebar.Sauron.ConcreteInterstitialAdapter failed to load an ad. (Reason: No available ad inventory)", log);
		var status = Rebar.Sauron.AdManager.Instance.GetAdPointStatus(SmartAdManager.BetweenGamesAdPoint);
		Assert.Null(status.CurrentAdAdapter ?? status.LoadingAdAdapter);
		Assert.Empty(exceptions);
	}

	/// <summary>A console toggle pressed flips what the game reads (team play unlocked); a grid option pressed sets Sauron's log level.</summary>
	[Fact]
	public void APressedToggleAndGridOptionSetWhatTheGameReads()
	{
		DesignConsoleToggler.DesignConsoleEnabled = true;   // as its unlock does
		Start();
		var save = TelratraSaveManager.Instance.CurrentSaveGame;
		Tap.On("button_console");
		foreach (var title in new[] { "User Data", "Browse Data", "Preferences Data", "Unlocked Team Play" }) Press(title);
		Assert.True(save.GameData.TeamPlay.UnlockedTeamPlay);
		Press("Unlocked Team Play");
		Assert.False(save.GameData.TeamPlay.UnlockedTeamPlay);

		foreach (var title in new[] { "Back", "Back", "Back", "Logging", "Error" }) Press(title);
		Assert.Equal(Rebar.Sauron.Sauron.LogLevel.Error, Rebar.Sauron.Sauron.DebugMessageLevel);
		Assert.Equal((int)Rebar.Sauron.Sauron.LogLevel.Error, PlayerPrefs.GetInt("SauronLogLevel"));
		Assert.Empty(exceptions);
	}

	/// <summary>Data Recovery: the signed-in player's game, uploaded from the console, downloads again by its key typed into the Key field (and not without it).</summary>
	[Fact]
	public void DataUploadedFromDataRecoveryDownloadsByItsTypedKey()
	{
		DesignConsoleToggler.DesignConsoleEnabled = true;   // as its unlock does
		Start();
		try
		{
			Facebook.Unity.FB.TestLogIn("1001", "Test Skater", null, DateTime.Now.AddDays(1));
			SocialTests.SignInToFacebook();
			Tap.On("button_console");
			var console = GameObject.Find("button_console").GetComponent<DesignConsoleDisplayer>();
			foreach (var title in new[] { "Data Recovery", "Load data from local game", "Upload...", "Upload Modified Data Now" }) Press(title);
			string Status() => Controls(console.CurrentScreen).OfType<DesignConsoleTextControl>().First().Text;
			Assert.True(EngineHost.RunUntil(() => Status() == "Upload Completed.", 100), Status());
			string key = PlayerHost.GameScenes.SauronServer.LastRecoveryLink.Substring(GameServers.SauronServer.RecoveryLinkFormat.Length);

			Press("Back");
			Assert.Equal("Data Recovery", console.CurrentScreen.WindowTitle);
			Press("Download data for above key");   // no key typed yet
			Assert.True(EngineHost.RunUntil(() => Status().StartsWith("Error loading data: "), 100), Status());
			Type("Key", key);
			Press("Download data for above key");
			Assert.True(EngineHost.RunUntil(() => Status().StartsWith("Downloaded "), 100), Status());
			Assert.Empty(exceptions);
		}
		finally
		{
			Rebar.Saving.IdentityProviderFacebook.Instance.Logout(null);
			Facebook.Unity.FB.LogOut();
		}
	}

	/// <summary>
	/// The credits' logo: on a test device its tenth tap opens "Enter code"; OK on an empty entry queues nothing, and a wrong
	/// code typed and OK is refused ("Invalid Code", shown once the credits close), the console staying off; on a phone from a
	/// shop ten taps open nothing.
	/// </summary>
	[Theory, InlineData(true), InlineData(false)]
	public void TheCreditsLogoOpensTheCodePromptOnATestDeviceOnly(bool testDevice)
	{
		// The game asks the Java bridge once per process whether it runs on a test device: this run is a new process on
		// that device, and the runs after it on a phone from a shop, as those before it (asked at once, on the main thread).
		void NewProcessOn(bool test)
		{
			EngineHost.TestDevice = test;
			typeof(Rebar.Analytics.TestDevice).GetField("hasCachedTestDevice", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
		}
		NewProcessOn(testDevice);
		try { CreditsLogo(testDevice); }
		finally
		{
			NewProcessOn(false);
			Rebar.Analytics.TestDevice.IsTestDevice();
		}
	}

	void CreditsLogo(bool testDevice)
	{
		Start();
		Tap.On("button_settings");
		EngineHost.RunFrames(2);
		Tap.On("Credits");
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<CreditsDialog>() != null, 100));
		void TenTaps() { for (int i = 0; i < 10; i++) Tap.On("Logo"); }
		TenTaps();
		if (!testDevice)
		{
			Assert.Null(Object.FindObjectOfType<GUIDialog>());
			return;
		}
		Assert.Equal("Enter code", Object.FindObjectOfType<GUIDialog>().Message);
		Press("OK");
		EngineHost.RunFrames(2);
		Assert.Null(Object.FindObjectOfType<GUIDialog>());

		TenTaps();
		Type("Enter code", "hattrick");
		Press("OK");
		Tap.On("button_close");
		Dialog Shown() => Object.FindObjectsOfType<Dialog>().LastOrDefault(d => !d.Dismissed);
		Assert.True(EngineHost.RunUntil(() => Shown()?.Message == "Invalid Code", 100));
		Tap.On("button_confirm");
		EngineHost.RunFrames(10);
		Assert.Null(Shown());   // the empty entry queued nothing
		Assert.False(DesignConsoleToggler.DesignConsoleEnabled);
		Assert.Empty(exceptions);
	}
}
