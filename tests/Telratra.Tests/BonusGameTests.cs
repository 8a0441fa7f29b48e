using PlayerHost;
using Rebar.Util;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// J12 the bonus games shot at the goal (hardest shot, onslaught, bottle bash, bullseye), each from the ladder's
/// bonus rung: the bonus game dialog, the game scene with its additions, the camera intro and the countdown that
/// start the period, the player's swiped shots judged by the additions' analyzer as the puck flies, the end dialog
/// paying the prize and the way back to the ladder.
/// </summary>
public class BonusGameTests : EngineTest
{
	SaveGame save;
	GameSceneController scene;

	static Dictionary<string, object> Coins(int quantity) => GameRun.D(("currency", "basic"), ("quantity", quantity));

	/// <summary>
	/// A returning player at the season's first bonus rung; the ladder picks the bonus game from the team, the season
	/// and the scores so far, so the first score is one that picks the kind. Play on the ladder shows the bonus game
	/// dialog, its Play button loads the game; the camera intro and the countdown (their animations' end events)
	/// start the period.
	/// </summary>
	void PlayFromLadder(BonusGame.Kind kind, Dictionary<string, object> configuration)
	{
		save = GameRun.Start(GameRun.Config(null, ("bonusGames", configuration)));
		foreach (var seen in new[] { "ShopTutorialDialog", "FacebookSignInDialog", "LadderIntroDialog", "BonusGameIntroDialog" })
			save.Prefs.SetHasSeenTutorial(seen, true);
		save.Prefs.PlayedTutorial = true;
		var season = save.GameData.Season;
		season.SeriesNumber = 7;
		int seed = (save.GameData.PlayerTeamIdentifier * 1000 + season.SeasonNumber) * 1000;
		season.RegularSeasonPlayerScores[0] = Enumerable.Range(0, 1000).First(score => new System.Random(seed + score).Next(7) == (int)kind);

		Assert.True(Reach("LadderSceneLoaded", () => Tap.On("button_play")));
		Tap.On("button_smash");
		EngineHost.RunFrames(2);
		Tap.On("Button1", Object.FindObjectsOfType<Dialog>().Single(d => d.name.StartsWith("genericdialog_2button")));   // "Content Available": Later
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<BonusGameDialog>() != null, 200));
		var dialog = Object.FindObjectOfType<BonusGameDialog>();
		Assert.Equal((int)kind, dialog.Spinner.SelectedGame);
		Assert.True(EngineHost.RunUntil(() => dialog.Buttons.Single().interactable, 300));   // the spinner stops
		Assert.True(Reach(GameSceneController.GameSceneLoadedNotification, () => Tap.On("Play", dialog)));
		scene = Object.FindObjectOfType<GameSceneController>();
		Assert.True(EngineHost.RunUntil(() => scene.Game.PeriodStarted, 1000));   // the camera intro, then the countdown
		EngineHost.FrameStep = Time.fixedDeltaTime;   // one physics step a frame
	}

	bool Reach(string notification, Action action, int frames = 500)
	{
		bool reached = false;
		NotificationCenter.DefaultCenter.AddObserver(n => reached = true, notification);
		action();
		return EngineHost.RunUntil(() => reached, frames);
	}

	/// <summary>A shot swiped at the goal line, at the side and height given (a quick swipe: a slap shot); the scene resets after it.</summary>
	void ShootInto(float height, float side, bool slap = false)
	{
		Assert.True(EngineHost.RunUntil(() => scene.Game.GamePhase == GamePhase.Aiming, 200));
		GameRun.SwipeAt(scene, side, height, slap);
		Assert.True(EngineHost.RunUntil(() => !scene.WaitingForShotToFinish && scene.Game.GamePhase == GamePhase.Aiming, 200));
	}

	/// <summary>The clock runs out: the end dialog shows what was won; its Continue goes back to the ladder.</summary>
	void FinishAtTheLadder(long basicBefore, long prize)
	{
		GameRun.RunOutClock(scene.Game);
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<BonusGameEndSinglePrizeDialog>() != null, 200));
		Assert.Equal(basicBefore + prize, save.Currency.Basic.Balance);
		Assert.True(save.GameData.Season.FinishedBonusGame);
		Assert.True(Reach("LadderSceneLoaded", () => Tap.On("button_continue", Object.FindObjectOfType<BonusGameEndSinglePrizeDialog>())));
		Assert.Empty(exceptions);
	}

	[Fact]
	public void HardestShotPaysForTheHardestGoal()
	{
		PlayFromLadder(BonusGame.Kind.HardestShot, GameRun.D(("hardestShot", GameRun.D(("time", 5), ("prizes", GameRun.L(Coins(100), Coins(200))), ("speeds", GameRun.L(20, 50))))));
		long basic = save.Currency.Basic.Balance;
		ShootInto(0.5f, 0f);   // a wrist shot
		float wrist = scene.Game.LastShotSpeed;
		ShootInto(0.5f, 3f, true);   // a harder slap shot, wide: a miss does not count
		Assert.True(scene.Game.LastShotSpeed > 50f && wrist < 50f);
		Assert.Equal(wrist, ((HardestShotGame)scene.Game).HardestShot);
		FinishAtTheLadder(basic, 100);
	}

	[Fact]
	public void OnslaughtSendsBothDefendersAfterTheFirstShotAndPaysForGoals()
	{
		PlayFromLadder(BonusGame.Kind.Onslaught, GameRun.D(("onslaught", GameRun.D(("time", 5), ("prizes", GameRun.L(Coins(100), Coins(200))), ("goals", GameRun.L(1, 2))))));
		long basic = save.Currency.Basic.Balance;
		var defenders = scene.DefenderSpawnController;
		Assert.False(defenders.Defender1.gameObject.activeSelf);
		ShootInto(0.5f, 0f);
		Assert.True(defenders.Defender1.gameObject.activeSelf && defenders.Defender2.gameObject.activeSelf);
		ShootInto(0.5f, 0.3f);
		Assert.Equal(2, ((OnslaughtGame)scene.Game).Goals);
		FinishAtTheLadder(basic, 200);
	}

	[Fact]
	public void BottleBashCountsShotsThatTouchABottleOnTheGoal()
	{
		PlayFromLadder(BonusGame.Kind.BottleBash, GameRun.D(("bottleBash", GameRun.D(("time", 5), ("prizes", GameRun.L(Coins(100), Coins(200))), ("bottles", GameRun.L(1, 2))))));
		long basic = save.Currency.Basic.Balance;
		ShootInto(scene.ArenaConstants.GoalSize.y, 0f);   // at the crossbar, into the bottle on it
		ShootInto(0.5f, 0f);   // a goal that touched no bottle
		Assert.Equal(1, ((BottleBashGame)scene.Game).BottlesHit);
		FinishAtTheLadder(basic, 100);
	}

	[Fact]
	public void BullseyeScoresEachGoalByItsRingAndPaysThePoints()
	{
		PlayFromLadder(BonusGame.Kind.Bullseye, GameRun.D(("bullseye", GameRun.D(("time", 5), ("ringPoints", GameRun.L(50, 20, 5))))));
		long basic = save.Currency.Basic.Balance;
		float middle = scene.ArenaConstants.GoalSize.y / 2;
		ShootInto(middle, 0f);      // the bullseye
		ShootInto(middle, 0.8f);    // next to the post: the outer ring
		Assert.Equal(55, ((BullseyeGame)scene.Game).Points);
		FinishAtTheLadder(basic, 55);
	}

	[Fact]
	public void ExperiencePrizeShowsItsAmountOnceInTheEndDialog()
	{
		var experience = GameRun.D(("experience", true), ("quantity", 50));
		PlayFromLadder(BonusGame.Kind.HardestShot, GameRun.D(("hardestShot", GameRun.D(("time", 5), ("prizes", GameRun.L(experience)), ("speeds", GameRun.L(20))))));
		ShootInto(0.5f, 0f);
		GameRun.RunOutClock(scene.Game);
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<BonusGameEndSinglePrizeDialog>() != null, 200));
		var won = Object.FindObjectOfType<BonusGameEndSinglePrizeDialog>().DialogAspects.Single(a => a.WhenToDisplay == BonusGameEndSinglePrizeDialog.Situation.Won);
		Assert.Equal("50 xp", won.ItemName.Text);
	}

	/// <summary>
	/// A game lost with tries left: the end dialog's watch-video retry finds no video (the ad stand-in has no fill), so the
	/// offer to pay instead comes up while the end dialog waits (hidden) behind it, and No brings the end dialog back.
	/// </summary>
	[Fact]
	public void LostBonusGameWithNoVideoOffersToPayOverTheEndDialog()
	{
		PlayFromLadder(BonusGame.Kind.HardestShot, GameRun.D(("hardestShot", GameRun.D(("time", 5), ("prizes", GameRun.L(Coins(100))), ("speeds", GameRun.L(20))))));
		GameRun.RunOutClock(scene.Game);   // no shot: nothing won
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<BonusGameEndSinglePrizeDialog>() != null, 200));
		Tap.On("button_retry", Object.FindObjectOfType<BonusGameEndSinglePrizeDialog>());
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<DialogOld>()?.Message.StartsWith("A video couldn't be loaded") == true, 3000));
		Tap.On("Button1", Object.FindObjectOfType<DialogOld>());   // No
		Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<BonusGameEndSinglePrizeDialog>() != null, 100));
		Assert.Empty(exceptions);
	}
}
