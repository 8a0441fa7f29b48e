using Rebar.Ui;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The locker room's character editor and stats page, and that its changes survive a relaunch.
/// </summary>
public class LockerRoomTests : StartedGameTest
{
	LockerRoomController OpenLockerRoom()
	{
		var errors = new List<string>();
		// Collects errors and exceptions logged while the room opens. It is unsubscribed before
		// asserting, so later logs do not reach it.
		Application.LogCallback logged = (message, stack, type) => { if (type == LogType.Error || type == LogType.Exception) errors.Add(message); };
		Application.logMessageReceived += logged;
		Tap.On("button_lockerroom");
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<LockerRoomController>() != null, 300));
		// Three more frames give the room's start-up code time to log.
		EngineHost.RunFrames(3);
		Application.logMessageReceived -= logged;
		Assert.Empty(errors);   // the character editor had the team logos at its start
		return Object.FindObjectOfType<LockerRoomController>();
	}

	[Fact]
	public void TheLockerRoomChangesThePlayersLookAndTheNextLaunchHasIt()
	{
		Save.GameData.SetPlayerTeamIdentifier(Team.Teams[3].Identifier);
		var room = OpenLockerRoom();
		var editor = room.CharacterEditor;
		// A 108-pixel drag left moves the strip by one logo: Teams[3] becomes Teams[4].
		Swipe.From(new Vector2(1010f, 216f), new Vector2(902f, 216f), 0.2f);   // a logo's spacing to the left, across the team strip below the player
		editor.Name = "Gordie";
		// The refused name keeps the previous one and shows a single message whose text follows
		// the title "ERROR".
		editor.Name = "Pisshead";   // refused by the build's bad-word list
		// Saved as "9": the letter and the leading zero are dropped.
		editor.Number = "a09";
		Tap.On("SkinColor2", editor);
		Assert.Equal("Gordie", editor.Name);
		Assert.Equal("That name is unavailable", Shown.Single().Substring("ERROR".Length));

		Tap.On("button_back");
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<MainMenuSceneController>() != null, 300));
		// Pausing the engine is what saves; one frame lets it run.
		EngineHost.SetPaused(true);   // the player leaves the game, which saves
		EngineHost.RunFrame();

		// A new run reads the save back, so only what was saved survives.
		EndGameRun();   // and launches it again
		PlayerHost.GameScenes.Register();
		Assert.True(PlayerHost.GameScenes.StartToMainMenu());
		var saved = TelratraSaveManager.Instance.CurrentSaveGame;
		Assert.Equal("Gordie", saved.PreferencesData.PlayerName);
		Assert.Equal("9", saved.PreferencesData.PlayerNumber);
		Assert.Equal(2, saved.PreferencesData.SkinColor);
		Assert.Equal(Team.Teams[4].Identifier, saved.GameData.PlayerTeamIdentifier);
		Assert.Empty(exceptions);
	}

	[Fact]
	public void AnEmptyNameEntryGivesTheDefaultName()
	{
		var editor = OpenLockerRoom().CharacterEditor;
		Tap.On("NameButton", editor);
		EngineHost.TypeOnKeyboard("Gordie");
		EngineHost.RunFrames(2);
		Assert.Equal("Gordie", Save.PreferencesData.PlayerName);
		Tap.On("NameButton", editor);
		EngineHost.TypeOnKeyboard("");
		EngineHost.RunFrames(2);
		Assert.Equal("Player", Save.PreferencesData.PlayerName);
		Assert.Equal("Player", editor.NameField.GetComponent<TextBox>().Text);
		Assert.Empty(exceptions);
	}

	[Fact]
	public void TheStatsPageShowsTheSavedRecord()
	{
		Save.Stats.Data.GamesPlayed = 8;
		Save.Stats.Data.GameWins = 3;
		OpenLockerRoom();
		var stats = Object.FindObjectOfType<LockerRoomStatsController>();
		Assert.Equal("8", stats.GamesPlayed.Text);
		// 3 wins of 8 games is 0.375, shown with two decimals.
		Assert.Equal("37.50", stats.WinLossPercent.Text);
	}
}
