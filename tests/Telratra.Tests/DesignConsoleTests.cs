using System.Reflection;
using Rebar.Ui;
using UnityEngine;
using Xunit;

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
}
