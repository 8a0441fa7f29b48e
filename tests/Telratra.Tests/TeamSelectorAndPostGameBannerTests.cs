using Rebar.Util;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The team selectors and the post-game banner while team play is locked, each driven from the start.</summary>
public class TeamSelectorAndPostGameBannerTests : EngineTest
{
	static void OpenLockerRoom()
	{
		Tap.On("button_lockerroom");
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<LockerRoomController>() != null, 300));
	}

	/// <summary>
	/// The team selectors open on the players' teams, and opening them picks none: a Back tapped as the locker room opens
	/// keeps the player's team, and Play tapped three frames after the versus screen opens plays and keeps both players'.
	/// </summary>
	[Fact]
	public void OpeningTheTeamSelectorsKeepsThePlayersTeams()
	{
		var save = GameScenePartsTests.ReturningPlayer();
		save.GameData.SetPlayerTeamIdentifier(Team.Teams[10].Identifier);
		OpenLockerRoom();
		Tap.On("button_back");
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<MainMenuSceneController>() != null, 300));
		Assert.Equal(Team.Teams[10].Identifier, save.GameData.PlayerTeamIdentifier);

		(save.PreferencesData.VersusPlayer1TeamIdentifier, save.PreferencesData.VersusPlayer2TeamIdentifier) = (Team.Teams[10].Identifier, Team.Teams[5].Identifier);
		Assert.NotNull(ServerTests.GotoVersus(Object.FindObjectOfType<MainMenuSceneController>(), true));
		EngineHost.RunFrames(3);
		GameSceneController scene = null;
		NotificationCenter.DefaultCenter.AddObserver(n => scene = (GameSceneController)n.Sender, GameSceneController.GameSceneLoadedNotification);
		Tap.On("button_smash");
		Assert.True(EngineHost.RunUntil(() => scene != null, 300));
		Assert.Equal(new[] { Team.Teams[10], Team.Teams[5] }, scene.Game.Players.Select(p => p.Team));
		Assert.Equal((Team.Teams[10].Identifier, Team.Teams[5].Identifier), (save.PreferencesData.VersusPlayer1TeamIdentifier, save.PreferencesData.VersusPlayer2TeamIdentifier));
		Assert.Empty(exceptions);
	}

	/// <summary>A quick swipe over ten logos, a logo a frame, picks the team ten further: the lifted touch's move counts too.</summary>
	[Fact]
	public void AQuickSwipeOverTenLogosPicksTheTeamTenFurther()
	{
		var save = GameScenePartsTests.ReturningPlayer();
		save.GameData.SetPlayerTeamIdentifier(Team.Teams[3].Identifier);
		OpenLockerRoom();
		EngineHost.RunFrames(3);
		Swipe.From(new Vector2(1500f, 216f), new Vector2(420f, 216f), 0.2f);   // ten logos' spacing to the left, across the team strip
		EngineHost.RunFrames(60);   // it settles
		Assert.Equal(Team.Teams[13].Identifier, save.GameData.PlayerTeamIdentifier);
		Assert.Empty(exceptions);
	}

	/// <summary>
	/// A season game's end while team play is locked: the post-game banner counts the wins still needed, without the
	/// standings button (it leads on to team play).
	/// </summary>
	[Fact]
	public void TheBannerWhileTeamPlayIsLockedShowsTheCountdownWithoutTheStandingsButton()
	{
		GameScenePartsTests.ReturningPlayer();
		Tap.On("button_play");
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<LadderController>() != null, 500));
		GameScenePartsTests.CloseDialogs();   // the ladder's intro
		Tap.On("button_smash");
		GameScenePartsTests.CloseDialogs();   // "Content Available": later
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<GameSceneController>() != null, 500));
		var game = Object.FindObjectOfType<GameSceneController>().Game;
		EngineHost.FrameStep = 0.1f;   // game time passes faster
		while (!game.GameOver)
		{
			GameScenePartsTests.ContinueToPeriod(game);
			GameRun.RunOutClock(game);
		}
		TeamPlayPostGameBanner banner = null;
		Assert.True(EngineHost.RunUntil(() => (banner = Object.FindObjectOfType<TeamPlayPostGameBanner>()) != null, 300));
		EngineHost.RunFrames(3);
		Assert.Equal("7 Wins until tournaments are unlocked!", banner.CountdownNumberText.text + " " + banner.CountdownMessageText.text);
		Assert.True(banner.Countdown.activeSelf);
		Assert.False(banner.StandingsButton.activeSelf);
		Assert.Empty(exceptions);
	}
}
