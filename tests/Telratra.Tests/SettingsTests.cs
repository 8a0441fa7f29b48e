using Rebar;
using Rebar.Ui;
using UnityEngine;
using Xunit;
using Button = Rebar.Ui.Button;
using Object = UnityEngine.Object;

/// <summary>J3 settings: the settings menu opened by OpenSettings, its switches kept in the preferences over a restart.</summary>
public class SettingsTests : EngineTest
{
	/// <summary>The settings prefab: two layouts (without and with vibration), each switch a toggle button sending its handler to the menu.</summary>
	static GameObject SettingsPrefab()
	{
		var prefab = EngineHost.CreatePrefab("Settings");
		var menu = prefab.AddComponent<SettingsMenu>();
		menu.MenuVariations = new[] { Part(prefab, "Menu"), Part(prefab, "MenuWithVibration") };
		Button[] Switches(string handler, bool inBoth) => new[] { inBoth ? Switch(menu, handler) : null, Switch(menu, handler) };
		menu.SFX = Switches("ToggleSFX", true);
		menu.Music = Switches("ToggleMusic", true);
		menu.VO = Switches("ToggleVO", true);
		menu.Vibration = Switches("ToggleVibration", false);
		return prefab;
	}

	static GameObject Part(GameObject parent, string name)
	{
		var part = EngineHost.CreatePrefab(name);
		part.transform.SetParent(parent.transform, false);
		return part;
	}

	static Button Switch(SettingsMenu menu, string handler)
	{
		var part = Part(menu.gameObject, handler);
		var button = part.AddComponent<Button>();
		button.Toggle = true;
		var send = part.AddComponent<SendMessageOnClick>();
		send.Target = menu;
		send.MethodName = handler;
		return button;
	}

	SettingsMenu OpenMenu()
	{
		var opener = new GameObject("SettingsButton").AddComponent<OpenSettings>();
		opener.SettingsPrefab = SettingsPrefab();
		opener.SettingsPosition = opener.transform;
		opener.Open();
		EngineHost.RunFrames(2);
		return Object.FindObjectOfType<SettingsMenu>();
	}

	void Restart()
	{
		Application.Quit();
		EngineHost.RunFrame();
		EngineHost.Reset();
		EngineHost.SetDataPath(DataFolder);
		EndGameRun();
	}

	[Fact]
	public void SoundChoicesMadeInTheMenuAreShownAgainAfterARestart()
	{
		var menu = OpenMenu();
		Assert.True(menu.SFX[0].Selected && menu.Music[0].Selected && menu.VO[0].Selected);
		menu.SFX[0].Click();
		menu.Music[0].Click();
		Assert.False(SoundSettings.SoundsEnabled);
		Assert.True(SoundSettings.VOEnabled);   // voice-over keeps its own switch

		Restart();
		menu = OpenMenu();
		Assert.False(menu.SFX[0].Selected);
		Assert.False(menu.Music[0].Selected);
		Assert.True(menu.VO[0].Selected);
		Assert.False(SoundSettings.MusicEnabled);
	}

	[Fact]
	public void VibrationChoiceIsAppliedAgainAtTheNextStart()
	{
		HapticController.Instance.Initialize();
		Assert.True(TouchSense.instance.hapticsEnabled);
		HapticController.Instance.SetActive(false);   // what the menu's vibration switch does

		Restart();
		TouchSense.instance.hapticsEnabled = true;
		HapticController.Instance.Initialize();       // as TelratraInitializationScript does
		Assert.False(TouchSense.instance.hapticsEnabled);
		Assert.False(HapticController.Instance.Active);
	}
}
