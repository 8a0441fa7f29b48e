using PlayerHost;
using Rebar;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>J3 settings: the start's settings menu opened from the main menu, its switches kept in the preferences over a restart, its credits.</summary>
public class SettingsTests : EngineTest
{
	/// <summary>The player starts the game and opens the settings from the main menu (on a phone with a vibrator: the layout with vibration).</summary>
	static SettingsMenu OpenMenu()
	{
		GameScenes.Register();
		Assert.True(GameScenes.StartToMainMenu());
		Tap.On("button_settings");
		EngineHost.RunFrames(2);
		return Object.FindObjectOfType<SettingsMenu>();
	}

	[Fact]
	public void SoundChoicesMadeInTheMenuAreShownAgainAfterARestart()
	{
		var menu = OpenMenu();
		Assert.True(menu.SFX[1].Selected && menu.Music[1].Selected && menu.VO[1].Selected);
		menu.SFX[1].Click();
		menu.Music[1].Click();
		Assert.False(SoundSettings.SoundsEnabled);
		Assert.True(SoundSettings.VOEnabled);   // voice-over keeps its own switch

		Restart();
		menu = OpenMenu();
		Assert.False(menu.SFX[1].Selected);
		Assert.False(menu.Music[1].Selected);
		Assert.True(menu.VO[1].Selected);
		Assert.False(SoundSettings.MusicEnabled);
	}

	[Fact]
	public void VibrationChoiceIsAppliedAgainAtTheNextStart()
	{
		var menu = OpenMenu();
		Assert.True(menu.Vibration[1].Selected && TouchSense.instance.hapticsEnabled);
		menu.Vibration[1].Click();
		Assert.False(HapticController.Instance.Active);

		Restart();
		TouchSense.instance.hapticsEnabled = true;
		menu = OpenMenu();   // the start applies the kept choice (TelratraInitializationScript)
		Assert.False(TouchSense.instance.hapticsEnabled);
		Assert.False(menu.Vibration[1].Selected);
	}

	[Fact]
	public void TheCreditsButtonShowsTheCredits()
	{
		var menu = OpenMenu();
		menu.MenuVariations[1].GetComponentsInChildren<Rebar.Ui.Button>().Single(b => b.name == "Credits").Click();
		EngineHost.RunFrames(2);
		Assert.NotNull(Object.FindObjectOfType<CreditsDialog>());
	}
}
