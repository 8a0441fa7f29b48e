using System.Reflection;
using PlayerHost;
using Rebar.Ui;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The menu scenes as the builders hold them (Legal, MainMenu, LadderScene, LockerRoomScene, VersusScreen), driven through their buttons.</summary>
public class MenuPartsTests : StartedGameTest
{
	protected override Dictionary<string, object> Catalogue()
	{
		var catalogue = base.Catalogue();
		catalogue["playRewards"] = ProgressTests.DailyReward();
		return catalogue;
	}

	/// <summary>Presses the button of that name, as a touch does, and waits until the scene of T is up.</summary>
	static T Press<T>(string button) where T : Object
	{
		GameObject.Find(button).GetComponent<Button>().Click();
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<T>() != null, 300));
		EngineHost.RunFrames(3);
		return Object.FindObjectOfType<T>();
	}

	[Fact]
	public void TheInitializationOutlivesTheLegalScreenAndItsRewardMonitorPaysOnceTheTutorialIsDone()
	{
		Assert.Null(GameObject.Find("LegalScene"));
		Save.Prefs.PlayedTutorial = true;   // no pause needed: the monitor hears it
		Assert.Equal(5, Save.Currency.Premium.Balance);
		ButtonSound.PlayButtonSound(ButtonSoundClassification.Standard);
		Assert.Empty(exceptions);
	}

	[Fact]
	public void TheDailySmashButtonShowsOnceTheTutorialIsDoneAndStartsTheSmash()
	{
		Assert.Null(GameObject.Find("button_dailysmash"));   // a new player has none
		Save.Prefs.PlayedTutorial = true;
		Save.GameData.SetPlayerTeamIdentifier(Team.DefaultTeam.Identifier);
		StartTests.DailySmashConfig();
		Press<LockerRoomController>("button_lockerroom");
		Tap.On("button_back");
		Assert.True(EngineHost.RunUntil(() => GameObject.Find("button_dailysmash") != null, 300));
		EngineHost.RunFrames(3);
		Assert.False(GameObject.Find("button_dailysmash").GetComponent<NinePointButton>().Disabled);
		Assert.IsType<IceBlockSmashGame>(Press<GameSceneController>("button_dailysmash").Game);
	}

	[Fact]
	public void TheLadderShowsEachSeriesOpponentTheScoresAndTheCurrentRung()
	{
		Save.Prefs.PlayedTutorial = true;
		Save.GameData.SetPlayerTeamIdentifier(Team.DefaultTeam.Identifier);
		var season = Save.GameData.Season;
		(season.SeriesNumber, season.RegularSeasonPlayerScores[0], season.RegularSeasonOpponentScores[0]) = (2, 5, 3);
		var rungs = Press<LadderController>("button_play").RungsInOrderFromBottomToTop;

		var opponents = SeasonManager.GetSeason(Save).AllGames;
		Assert.Equal(opponents[0].Name, rungs[0].OpposingTeamLabel.Text);
		Assert.Equal(("5", "3"), (rungs[0].PlayerScore.Text, rungs[0].OpponentScore.Text));
		Assert.False(rungs[2].PlayerScore.gameObject.activeSelf);   // not played yet
		Assert.Equal("Round 1", rungs.Single(r => r.name == "Series29").OpposingTeamLabel.Text);   // playoff opponents show once reached
		var mode = typeof(LadderRung).GetField("currentMode", BindingFlags.Instance | BindingFlags.NonPublic);
		Assert.Equal(LadderRung.LadderRungMode.Current, mode.GetValue(rungs[2]));
		Assert.Equal(LadderRung.LadderRungMode.Beaten, mode.GetValue(rungs[1]));
		Assert.Empty(exceptions);
	}

	[Fact]
	public void TheLockerRoomEditsTheNumberOnItsScrollingPageAndTheSkinAndHasABarForEachSkill()
	{
		var room = Press<LockerRoomController>("button_lockerroom");
		room.CharacterEditor.NumberButton.Click();
		EngineHost.TypeOnKeyboard("a19");
		EngineHost.RunFrames(2);
		Assert.Equal("19", Save.PreferencesData.PlayerNumber);
		Assert.Equal("19", room.CharacterEditor.NumberField.GetComponent<TextBox>().Text);
		room.CharacterEditor.SkinColorButtons[3].Click();
		Assert.Equal(3, Save.PreferencesData.SkinColor);
		Assert.Equal(Enum.GetValues<Skill>(), room.Skills.Select(s => s.Skill));
		Assert.Empty(exceptions);
	}

	[Fact]
	public void TheVersusEditorsBringNamesAndTeamsToTheVersusGame()
	{
		Save.PreferencesData.VersusPlayer1Name = "Ann";
		Save.PreferencesData.VersusPlayer1TeamIdentifier = Save.PreferencesData.VersusPlayer2TeamIdentifier = Team.Teams[3].Identifier;
		GameRun.Returning(Save);
		GameRun.MenuAgain();
		Tap.On("OK", Object.FindObjectOfType<PlayRewardDialog>());   // the day's play reward first
		Assert.NotNull(ServerTests.GotoVersus(Object.FindObjectOfType<MainMenuSceneController>(), true));   // after the away uniforms' download
		Swipe.From(new Vector2(1490f, 216f), new Vector2(1382f, 216f), 0.2f);   // a logo's spacing to the left, across player two's team strip
		EngineHost.RunFrames(30);
		Assert.Empty(exceptions);

		var players = Press<GameSceneController>("button_smash").Game.Players;
		Assert.Equal("Ann", players[0].Name);
		Assert.Same(Team.Teams[3], players[0].Team);
		Assert.Same(Team.Teams[4], players[1].Team);
	}

	/// <summary>The device's Back on the main menu closes the settings, and answers the ratings prompt shown over it (later).</summary>
	[Fact]
	public void BackOnTheMainMenuClosesTheSettingsAndAnswersTheRatingsPrompt()
	{
		var menu = Object.FindObjectOfType<MainMenuSceneController>();
		Tap.On("button_settings");
		EngineHost.RunFrames(3);
		Assert.True(menu.SettingsDisplayer.IsOpen);
		EngineHost.ReleaseKey(KeyCode.Escape);
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<SettingsMenu>() == null, 100));
		Assert.False(menu.SettingsDisplayer.IsOpen);

		Rebar.Sauron.RatingsPromptManager.Instance.ShowRatingsPromptMessage(true);   // the design console's "show now"
		EngineHost.RunFrames(2);
		Assert.NotNull(Object.FindObjectOfType<RatingsPromptController>());
		EngineHost.ReleaseKey(KeyCode.Escape);
		EngineHost.RunFrames(2);
		Assert.Null(Object.FindObjectOfType<RatingsPromptController>());
		Assert.NotNull(Object.FindObjectOfType<MainMenuSceneController>());
		Assert.Empty(exceptions);
	}
}

/// <summary>J33: the game's LowMemoryIntegrationTest finds the objects it presses and waits for, by their names.</summary>
public class LowMemoryIntegrationTestTests : EngineTest
{
	[Fact]
	public void ItPressesTheMenuButtonsThroughToTheLadder()
	{
		var pressed = new List<string>();
		GameScenes.Register();
		var exceptions = new List<string>();
		Application.logMessageReceived += (condition, stackTrace, type) =>
		{
			if (condition.StartsWith("Pressed button ")) pressed.Add(condition);
			if (type == LogType.Exception) exceptions.Add(condition + "\n" + stackTrace);
		};
		new GameObject("TestRunner");
		new GameObject("Tests").AddComponent<LowMemoryIntegrationTest>();
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<LadderController>() != null && pressed.Count == 7, 6000));   // the settings close through their animation
		Assert.Equal(new[] { "button_settings", "button_settings", "inbox_hitarea", "Close", "button_lockerroom", "button_next", "button_smash" },
			pressed.Select(p => p.Substring("Pressed button ".Length).TrimEnd('.')));
		Assert.Empty(exceptions);
	}
}
