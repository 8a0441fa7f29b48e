using System.Reflection;
using Rebar.Ui;
using UnityEngine;
using Xunit;

/// <summary>J32 design console: opened by its ShowConsole button, browsing to a data screen whose controls edit the save game.</summary>
public class DesignConsoleTests : EngineTest
{
	internal static List<DesignConsoleControl> Controls(DesignConsoleScreen screen) =>
		(List<DesignConsoleControl>)typeof(DesignConsoleScreen).GetField("controls", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(screen);

	/// <summary>A press of the current screen's button of that title, as its OnGUI pass takes it.</summary>
	internal static void Press(DesignConsoleDisplayer console, string title) =>
		Controls(console.CurrentScreen).OfType<DesignConsoleButtonControl>().First(b => b.Title == title).Click(console, console.CurrentScreen);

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

		Press(console, "User Data");
		Press(console, "Browse Data");
		Press(console, "Preferences Data");
		EngineHost.RunFrame();   // drawn through OnGUI
		Assert.Equal("Preferences Data", console.CurrentScreen.WindowTitle);

		Press(console, "Select All");
		Assert.True(save.PreferencesData.PlayedTutorial);
		Assert.True(save.GameData.TeamPlay.UnlockedTeamPlay);
		Controls(console.CurrentScreen).OfType<DesignConsoleSliderControl>().Last().SetValue(2);   // "Skin Color"
		Assert.Equal(2, save.PreferencesData.SkinColor);

		console.PopScreen();
		Assert.Equal("Browse Data", console.CurrentScreen.WindowTitle);

		var profiling = GameObject.Find("button_profiling").GetComponent<Button>();   // the profiling controls' opener, beside it
		profiling.Click();
		Assert.IsType<ProfilingControlsScreen>(profiling.GetComponent<DesignConsoleDisplayer>().CurrentScreen);
	}
}
