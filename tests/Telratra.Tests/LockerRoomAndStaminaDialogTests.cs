using PlayerHost;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The locker room's editor and the out-of-stamina dialog, from the started game.</summary>
public class LockerRoomAndStaminaDialogTests : StartedGameTest
{
	readonly List<string> errors = new List<string>();

	public LockerRoomAndStaminaDialogTests() => Application.logMessageReceived += (condition, stackTrace, type) => { if (type == LogType.Error || type == LogType.Exception) errors.Add(condition); };

	/// <summary>J2: the locker room's editor gets the team logos that its scene's Awake loads before the editor starts.</summary>
	[Fact]
	public void TheLockerRoomsEditorStartsWithTheTeamLogos()
	{
		Tap.On("button_lockerroom");
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<LockerRoomController>() != null, 300));
		EngineHost.RunFrames(3);
		Assert.DoesNotContain(errors, e => e.Contains("Logos"));
	}

	/// <summary>J17: out of stamina and of drinks, the dialog shows the day's videos left; Yes opens the store.</summary>
	[Fact]
	public void OutOfStaminaAndDrinksTheDialogShowsTheVideosLeftAndOpensTheStore()
	{
		Save.GameData.Stamina.Stamina = 0;
		Save.Inventory.OverrideCurrentValue(StaminaItem.EnergyDrinkID, 0);
		StaminaSpender.SpendStamina(Save, "ladder", ok => { });
		EngineHost.RunFrames(2);
		var dialog = Object.FindObjectOfType<NoStaminaDialog>();
		Assert.Equal(new[] { "StaminaDialogCannotRefill" }, Shown);
		Assert.All(dialog.videoLights, light => Assert.Equal(Color.white, light.color));
		Tap.On("button_confirm", dialog);
		EngineHost.RunFrames(2);
		Assert.NotNull(Object.FindObjectOfType<StoreController>());
		Assert.Empty(errors);
	}
}

public class PowerUpScreenTests : EngineTest
{
	static void CloseDialogs()
	{
		for (int i = 0; i < 10; i++) { EngineHost.RunFrames(10); foreach (var d in Object.FindObjectsOfType<DialogOld>().Where(d => !d.Dismissed)) Tap.On(d.Buttons.Last(b => b != null && b.gameObject.activeInHierarchy).name, d); }
	}

	/// <summary>J15: on the power-up screen after the VS screen the player opens the stick picker, picks, and the period starts.</summary>
	[Fact]
	public void ThePowerUpScreensStickPickerOpensOverItsOverlayAndThePeriodStarts()
	{
		var save = GameRun.Start(GameRun.Config());
		MessageQueue.SystemMessages.Clear();
		foreach (var seen in new[] { "ShopTutorialDialog", "FacebookSignInDialog", "UsePowerupsTutorialDialog" }) save.Prefs.SetHasSeenTutorial(seen, true);
		save.Prefs.PlayedTutorial = true;
		Tap.On("button_play");
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<LadderController>() != null, 500));
		CloseDialogs();   // the ladder's intro
		Tap.On("button_smash");
		CloseDialogs();   // "Content Available": later
		Tap.On("button_smash");   // the VS screen
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<PeriodOneTwoOverScreen>() != null, 300));
		var screen = Object.FindObjectOfType<PeriodOneTwoOverScreen>();
		Tap.On("ReselectStick", screen);   // the configuration has no default stick: the one on is another
		Tap.On("button_use");
		for (int i = 0; i < 20 && screen != null; i++) { Tap.On("button_next", screen); EngineHost.RunFrames(10); }   // past its animations
		var scene = Object.FindObjectOfType<GameSceneController>();
		Assert.True(EngineHost.RunUntil(() => scene.Game.PeriodStarted, 500));
	}
}
