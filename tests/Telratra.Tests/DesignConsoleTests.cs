using System.Reflection;
using Rebar.Ui;
using UnityEngine;
using Xunit;

/// <summary>J32 design console: opened by its ShowConsole button, browsing to a data screen whose controls edit the save game.</summary>
public class DesignConsoleTests : EngineTest
{
	static List<DesignConsoleControl> Controls(DesignConsoleScreen screen) =>
		(List<DesignConsoleControl>)typeof(DesignConsoleScreen).GetField("controls", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(screen);

	/// <summary>A press of the current screen's button of that title, as its OnGUI pass takes it.</summary>
	static void Press(DesignConsoleDisplayer console, string title) =>
		Controls(console.CurrentScreen).OfType<DesignConsoleButtonControl>().First(b => b.Title == title).Click(console, console.CurrentScreen);

	[Fact]
	public void ConsoleBrowsesToThePreferencesAndItsControlsEditTheSaveGame()
	{
		new TelratraSaveManager(false);
		var save = TelratraSaveManager.Instance.CurrentSaveGame;
		var opener = new GameObject("ConsoleButton").AddComponent<Button>();
		opener.gameObject.AddComponent<ShowConsole>();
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
	}
}
