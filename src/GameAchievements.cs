/*
 * Maps each achievement ID to a fixed reward and to a slot index in the save, and grants that
 * reward when the achievement unlocks. A static constructor builds the ordered award list and an
 * ID lookup, then subscribes to AchievementsManager.AchievementUnlocked. UnlockAchievement and
 * SetOrIncrementAchievementProgress first store their instance in the static LastUsed, then
 * forward to AchievementsManager. The static handler routes each unlock back to that instance,
 * which marks the slot, applies the award, posts a notification and logs analytics.
 * BecomeCurrentGame and ResignCurrentGame register and unregister a resync of locally unlocked
 * achievements with game services.
 */
using System.Collections.Generic;
using Rebar.Util;

/// <summary>
/// Declares Game Achievements used by Telratra
/// and provides an API for unlocking achievements and managing the awards.
/// </summary>
public class GameAchievements
{
	/// <summary>
	/// Pairs a GameServicesAward with its achievement ID and with the Index of that achievement's
	/// flag in GameData.Achievements.
	/// </summary>
	public class AchievementAward : GameServicesAward
	{
		public readonly string ID;
		public readonly int Index;

		public AchievementAward(string id, int index, GameServicesAwardType awardType, int awardID, int awardAmount) : base(awardType, awardID, awardAmount)
		{
			ID = id;
			Index = index;
		}
	}

	public const string TenQuick = "ACHIEVEMENT_ID_TEN_QUICK";
	public const string SuperQuick = "ACHIEVEMENT_ID_SUPER_QUICK";

	public const string TenWinStreak = "ACHIEVEMENT_ID_TEN_WIN_STREAK";
	public const string Undefeated = "ACHIEVEMENT_ID_UNDEFEATED";

	public const string WesternChampion = "ACHIEVEMENT_ID_WESTERN_CHAMPION";
	public const string EasternChampion = "ACHIEVEMENT_ID_EASTERN_CHAMPION";

	public const string TopRookie = "ACHIEVEMENT_ID_TOP_ROOKIE";
	public const string DoubleDouble = "ACHIEVEMENT_ID_DOUBLE_DOUBLE";
	public const string TheSilver = "ACHIEVEMENT_ID_THE_SILVER";
	public const string TheGold = "ACHIEVEMENT_ID_THE_GOLD";
	public const string ThePlatinum = "ACHIEVEMENT_ID_THE_PLATINUM";

	public const string TwoPointFiveK = "ACHIEVEMENT_ID_TWO_POINT_FIVE_K";
	public const string TenK = "ACHIEVEMENT_ID_TEN_K";
	public const string TwentyK = "ACHIEVEMENT_ID_TWENTY_K";

	public const string Storied = "ACHIEVEMENT_ID_STORIED";
	public const string Fabled = "ACHIEVEMENT_ID_FABLED";
	public const string LegenWaitForItDary = "ACHIEVEMENT_ID_LEGENDARY";

	public const string ForFireSix = "ACHIEVEMENT_ID_FOR_FIRE_SIX";

	public const string TwoFour = "ACHIEVEMENT_ID_TWO_FOUR";

	public const string RinkRat = "ACHIEVEMENT_ID_RINK_RAT";

	public const string Cento5FiveHoles = "ACHIEVEMENT_ID_FIVE_HOLES";

	public const string AchievementEarnedNotification = "GameAchievementsEarned";
	public const string AwardKey = "award";
	public const string MetadataKey = "metadata";

	/// <summary>
	/// Keyed by achievement ID and used to look up the award when an unlock callback arrives.
	/// </summary>
	private static Dictionary<string, AchievementAward> AwardMap;
	/// <summary>
	/// List position equals each award's Index. SynchronizeAchievements relies on this when turning
	/// stored indices back into IDs.
	/// </summary>
	private static List<AchievementAward> AchievementAwardList;

	/// <summary>
	/// Item IDs passed as the award ID for Stick and Puck rewards.
	/// </summary>
	const int EnergyDrinkID = 1;
	const int BoomStickID = 1003;
	const int IntimidatorID = 1004;
	const int VectorBladeID = 1005;
	const int ValorID = 1006;
	const int NewmanID = 1011;
	const int WildFireID = 2003;

	static GameAchievements()
	{
		// Indices run 0 to 20 in list order, so a new entry must take the next index to keep
		// positions aligned.
		AchievementAwardList = new List<AchievementAward>()
		{
			new AchievementAward(TenQuick, 0, GameServicesAwardType.Stamina, 1, 1),
			new AchievementAward(SuperQuick, 1, GameServicesAwardType.Stamina, 1, 2),

			new AchievementAward(TenWinStreak, 2, GameServicesAwardType.BasicCurrency, 0, 100),
			new AchievementAward(Undefeated, 3, GameServicesAwardType.BasicCurrency, 0, 100),

			new AchievementAward(WesternChampion, 4, GameServicesAwardType.BasicCurrency, 0, 200),
			new AchievementAward(EasternChampion, 5, GameServicesAwardType.BasicCurrency, 0, 200),

			new AchievementAward(TopRookie, 6, GameServicesAwardType.PremiumCurrency, 0, 5),
			new AchievementAward(DoubleDouble, 7, GameServicesAwardType.PremiumCurrency, 0, 20),
			new AchievementAward(TheSilver, 8, GameServicesAwardType.PremiumCurrency, 0, 50),
			new AchievementAward(TheGold, 9, GameServicesAwardType.PremiumCurrency, 0, 75),
			new AchievementAward(ThePlatinum, 10, GameServicesAwardType.PremiumCurrency, 0, 150),

			new AchievementAward(TwoPointFiveK, 11, GameServicesAwardType.BasicCurrency, 0, 50),
			new AchievementAward(TenK, 12, GameServicesAwardType.BasicCurrency, 0, 100),
			new AchievementAward(TwentyK, 13, GameServicesAwardType.BasicCurrency, 0, 150),

			new AchievementAward(Storied, 14, GameServicesAwardType.Stick, VectorBladeID, 2),
			new AchievementAward(Fabled, 15, GameServicesAwardType.Stick, NewmanID, 2),
			new AchievementAward(LegenWaitForItDary, 16, GameServicesAwardType.Stick, BoomStickID, 1),

			new AchievementAward(ForFireSix, 17, GameServicesAwardType.BasicCurrency, 0, 10),

			new AchievementAward(TwoFour, 18, GameServicesAwardType.Puck, WildFireID, 2),

			new AchievementAward(RinkRat, 19, GameServicesAwardType.Stick, ValorID, 2),

			new AchievementAward(Cento5FiveHoles, 20, GameServicesAwardType.Stick, IntimidatorID, 2),
		};

		AwardMap = new Dictionary<string, AchievementAward>();
		foreach(var award in AchievementAwardList)
		{
			// The indexer assignment means a repeated ID would keep the later entry instead of
			// throwing.
			AwardMap[award.ID] = award;
		}

		// The handler is static and nothing here removes it, so the subscription lasts for the
		// rest of the application's run.
		AchievementsManager.AchievementUnlocked += AchievementUnlocked;
	}

	private static void AchievementUnlocked(string achievementID)
	{
		// An unlock reported before any instance has called UnlockAchievement or
		// SetOrIncrementAchievementProgress is dropped. IDs absent from AwardMap are dropped as
		// well.
		if(LastUsed != null)
		{
			var award = AwardMap.Get(achievementID, (AchievementAward)null);
			if(award != null)
			{
				LastUsed.AchievementUnlockedInternal(award);
			}
		}
	}

	public static AchievementAward GetAchievementAward(string achievementID)
	{
		return AwardMap.Get(achievementID, (AchievementAward)null);
	}

	public static IEnumerable<string> GetAchievementIDs()
	{
		// Returns the dictionary's live key collection rather than a copy.
		return AwardMap.Keys;
	}

	private void AchievementUnlockedInternal(AchievementAward award)
	{
		// The per-save flag makes granting idempotent, so a repeated report of the same unlock
		// earns nothing more.
		if(Game.GameData.Achievements[award.Index])
		{
			return;
		}

		Game.GameData.Achievements[award.Index] = true;
		award.ApplyAward(Game, GameServicesAwardSource.Achievement);
		// Observers receive this instance as sender, plus the award and its metadata under
		// AwardKey and MetadataKey.
		Rebar.Util.NotificationCenter.DefaultCenter.PostNotification(AchievementEarnedNotification, 
			this, new Dictionary<string, object>
			{
				{ AwardKey, award },
			  { MetadataKey, AchievementsManager.GetMetadata(award.ID) }
			});

		var season = Game.GameData.Season;
		// Games played in the series is wins plus losses. The level is derived from experience
		// through ExperienceManager.
		AnalyticsEvents.TelratraAchievementCompleted(award.ID, season.SeasonNumber, season.SeriesNumber,
			season.CurrentSeries.Wins + season.CurrentSeries.Losses, ExperienceManager.LevelForExperience((int)Game.GameData.PlayerAttributes.Experience));
	}

	private readonly SaveGame Game;
	public GameAchievements(SaveGame game)
	{
		Game = game;
	}

	public void BecomeCurrentGame()
	{
		// Registers SynchronizeAchievements with GameServices to run when logged in.
		// ResignCurrentGame removes the same method.
		GameServices.RunWhenLoggedIn(SynchronizeAchievements);
	}

	public void ResignCurrentGame()
	{
		GameServices.DontRunWhenLoggedIn(SynchronizeAchievements);
	}

	public void UnlockAchievement(string achievementID)
	{
		// LastUsed is set before forwarding, so any unlock callback raised by the call is routed
		// to this save.
		LastUsed = this;
		AchievementsManager.UnlockAchievementOnce(achievementID);
	}

	public void SetOrIncrementAchievementProgress(string achievementID, int stepsToAdd, int totalSteps, int maxSteps)
	{
		LastUsed = this;
		AchievementsManager.SetOrIncrementAchievementProgress(achievementID, stepsToAdd, totalSteps, maxSteps);
	}

	private void SynchronizeAchievements()
	{
		// Each stored index is turned back into an ID through its position in
		// AchievementAwardList.
		foreach(int index in Game.GameData.Achievements.UnlockedAchievements)
		{
			AchievementsManager.UnlockAchievementOnce(AchievementAwardList[index].ID);
		}
	}

	/// <summary>
	/// This is shared across instances. The most recent caller of UnlockAchievement or
	/// SetOrIncrementAchievementProgress receives every later unlock callback until another
	/// instance calls one of them.
	/// </summary>
	private static GameAchievements LastUsed;
}
