/*
 * Tests of stamina, time-limited boosts, quests, achievements and play rewards, run against a
 * started game whose catalogue this class extends with one quest and one daily play reward. Time
 * is moved forward by adding to TimeUtil.TimeOffset, which the stamina refill reads. A return to
 * the game is imitated by pausing and resuming the engine, with a frame after each. Results are
 * read from the save's balances and inventory and from the inherited Shown list of dialogs.
 */
using PlayerHost;
using Prime31;
using Rebar.Util;
using UnityEngine;
using Xunit;

public class ProgressTests : StartedGameTest
{
	/// <summary>
	/// Keeps every base catalogue entry and replaces only the quests and play rewards, so other
	/// catalogue data stays as the base class sets it.
	/// </summary>
	protected override Dictionary<string, object> Catalogue()
	{
		var catalogue = base.Catalogue();
		// The expression "1" is a constant, so evaluating this quest counts it without any game
		// variables being set.
		catalogue["quests"] = D(("game", L(D(("expression", "1"), ("event", "EVENT_GAME_PLAYED")))));
		catalogue["playRewards"] = DailyReward();
		return catalogue;
	}

	/// <summary>A play reward of 5 premium each day, with its dialog's text.</summary>
	internal static List<object> DailyReward() => L(D(("id", 7), ("startDate", "2015/1/1"), ("endDate", "2099/12/31"), ("repeat", D(("duration", 24f), ("period", 24f))),
		("rewards", L(D(("currency", "premium"), ("quantity", 5)))), ("dialog", D(("text", "Thanks for playing today!")))));

	/// <summary>The player leaves the game and comes back: the game checks its time-windowed rewards.</summary>
	static void ComeBackToTheGame()
	{
		// A frame is run after the pause and after the resume so the game sees each state change
		// on its own frame.
		EngineHost.SetPaused(true);
		EngineHost.RunFrame();
		EngineHost.SetPaused(false);
		EngineHost.RunFrame();
	}

	/// <summary>
	/// The offset accumulates over calls within a test, so two calls of 13 and 120 minutes put the
	/// clock 133 minutes ahead.
	/// </summary>
	static void AdvanceClock(double minutes) => TimeUtil.TimeOffset += TimeSpan.FromMinutes(minutes);

	[Fact]
	public void StaminaIsSpentOnPlayRefusedWhenGoneAndRefilledByDrinksAndTime()
	{
		var stamina = Save.GameData.Stamina;
		int plays = 0;
		// Six attempts against a full stock: the first five call back with true and empty it, and
		// the sixth calls back with false and opens the refill dialog.
		for (int i = 0; i < 6; i++) StaminaSpender.SpendStamina(Save, "ladder", ok => { if (ok) plays++; });
		Assert.Equal(5, plays);
		Assert.Equal(0, stamina.Stamina);
		Assert.Equal(new[] { "StaminaDialogCanRefill" }, Shown);   // the sixth play asks for a drink

		Assert.True(StaminaItem.EnergyDrink.Consume(Save));
		Assert.Equal(1, stamina.Stamina);
		Assert.Equal(5, Save.Inventory[StaminaItem.EnergyDrinkID]);

		// Five pieces an hour is one every 12 minutes, so 13 minutes adds exactly one (1 to 2);
		// another 120 minutes would add ten, more than the cap, so the next assert checks that
		// refill stops at MaxStamina.
		AdvanceClock(13);   // five pieces an hour
		Assert.Equal(2, stamina.Stamina);
		AdvanceClock(120);
		Assert.Equal(stamina.MaxStamina, stamina.Stamina);
	}

	[Fact]
	public void EphemeralItemsAndRechargeBoostsExpire()
	{
		// Infinite energy that was never bought has run out: play spends stamina.
		Assert.True(Belvaren.Instance.EphemeralInventory.Get(EphemeralInventoryType.ActiveEnergy).IsExpired(Save));
		StaminaSpender.SpendStamina(Save, "ladder", ok => { });
		Assert.Equal(StaminaData.InitialStamina - 1, Save.GameData.Stamina.Stamina);

		// A bought recharge item doubles the refill until it expires (as StaminaEphemeralItem installs it).
		var stamina = Save.GameData.Stamina;
		stamina.Stamina = 0;
		// The boost's end time is taken from BestGuessCurrentDateTime, the same clock AdvanceClock
		// moves.
		stamina.AddStaminaRechargeMultiplier(2, TimeUtil.BestGuessCurrentDateTime.AddMinutes(15), EphemeralInventoryType.ActiveEnergy);
		AdvanceClock(30);   // 15 min doubled (2.5) + 15 min plain (1.25)
		// 2.5 + 1.25 = 3.75 pieces, and only whole pieces count, so the stock reads 3.
		Assert.Equal(3, stamina.Stamina);
	}

	[Fact]
	public void AnEvaluatedQuestCountsForGameServicesAndItsCompletionPays()
	{
		var completed = new List<Notification>();
		NotificationCenter.DefaultCenter.AddObserver(completed.Add, GameQuests.QuestCompletedNotification);
		SocialTests.SignInToPlayGames();
		PlayGameServices.TestAcceptQuest("Play a game", "", "EVENT_GAME_PLAYED", 1, "{\"awd\":{\"typ\":\"shld\",\"+\":10}}");
		// Each game-over quest is evaluated with the shared variables; the catalogue's "game"
		// quest shares its event with the accepted Play Games quest, whose award the next line
		// expects as 10 premium.
		foreach (var quest in Belvaren.Instance.GameOverQuests) quest.EvaluateQuest(Save, EvaluatorVariables.Instance);
		Assert.Equal(10, Save.Currency.Premium.Balance);
		Assert.Single(completed);
	}

	[Fact]
	public void AnAchievementWhoseStickIsMissingFromTheCataloguePaysAndShowsItsBanner()
	{
		SocialTests.SignInToPlayGames();
		DesignConsoleToggler.DesignConsoleEnabled = true;
		SceneLoadHelper.LoadWithBusyIndicator("MainMenu", MainMenuSceneController.LoadedNotification, Save);
		Assert.True(EngineHost.RunUntil(() => GameObject.Find("button_console") != null, 300));
		GameSceneAndDesignConsoleTests.OpenConsole();
		foreach (var title in new[] { "User Data", "Browse Data", "Game Data", "Achievements/Quest" }) DesignConsoleTests.Press(title);
		DesignConsoleTests.Press("Unlock Achievement " + GameAchievements.Storied);   // two sticks of ID 1005, which this catalogue does not list
		DesignConsoleTests.Press("Close");
		EngineHost.RunFrames(3);
		// The inventory is keyed by item ID, so the achievement's two sticks land under 1005 even
		// though the catalogue has no such item.
		Assert.Equal(2, Save.Inventory[1005]);
		Assert.Contains("Achievement Unlocked" + GameAchievements.Storied, Shown);   // the unlock goes on to its banner
	}

	[Fact]
	public void APlayRewardStartingTomorrowPaysNothingToday()
	{
		var catalogue = Catalogue();
		var reward = (Dictionary<string, object>)DailyReward()[0];
		var tomorrow = DateTime.Now.AddDays(1);
		// Same unpadded year/month/day form as DailyReward's dates, taken from the local clock
		// rather than the offset one.
		reward["startDate"] = $"{tomorrow.Year}/{tomorrow.Month}/{tomorrow.Day}";
		catalogue["playRewards"] = L(reward);
		Belvaren.Instance.LoadTestData(catalogue);
		Save.Prefs.PlayedTutorial = true;
		ComeBackToTheGame();
		EngineHost.RunFrames(3);
		Assert.Equal(0, Save.Currency.Premium.Balance);
		Assert.Empty(Shown);
	}

	[Fact]
	public void AchievementsAndLeaderboardsWhileNotSignedInAskToLogInAndAwardNothing()
	{
		Save.Achievements.UnlockAchievement(GameAchievements.TenQuick);
		Assert.False(Save.GameData.Achievements[GameAchievements.GetAchievementAward(GameAchievements.TenQuick).Index]);
		Assert.Equal(0, Save.Currency.Basic.Balance + Save.Currency.Premium.Balance);

		UnityEngine.Object.FindObjectOfType<MainMenuSceneController>().Leaderboards();
		// Each Shown entry joins a dialog's title and message with nothing between them.
		Assert.Equal(new[] { "LOG INLog in to Google Play Games to view leaderboards." }, Shown);
		Assert.False(GameServices.IsLoggedIn());
	}

	[Fact]
	public void APlayRewardIsGrantedOncePerPeriodAndShownByTheRewardNotifier()
	{
		Save.Prefs.PlayedTutorial = true;   // rewards start after the tutorial
		ComeBackToTheGame();
		Assert.Equal(5, Save.Currency.Premium.Balance);
		ComeBackToTheGame();   // the same period pays once
		Assert.Equal(5, Save.Currency.Premium.Balance);

		EngineHost.RunFrames(3);   // the main menu's reward notifier shows it
		// The reward appears in Shown only after the notifier's frames run, and notifying empties
		// the save's pending list.
		Assert.Equal(new[] { "PlayRewardDialog" }, Shown);
		Assert.Empty(Save.GameData.PlayRewards.RewardsNeedingNotification);
		Assert.Equal("Thanks for playing today!", UnityEngine.Object.FindObjectOfType<PlayRewardDialog>().Message);
	}
}
