/*
 * Runs a single season game between the human player (index 0) and a computer opponent, then
 * records the game's outcome in the save game. Construction builds both players from the save data
 * and pre-rolls the computer's score for each of the three periods. Notifications on the game's
 * event center drive quest checks at game start and after each period. When the game ends,
 * SaveDataAfterFinishingGame updates records, stats and experience, then calls FinishGame, which
 * awards payouts and trophies, advances or resets the series, and may leave a pending mulligan
 * choice that MulliganChosen resolves later.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Rebar.Util;

public class SeasonGame : TargetSmashGame
{	
	/// <summary>
	/// Index of the human in Players; GetPlayerInfo treats any other index as the computer.
	/// </summary>
	public const int HumanPlayerIndex = 0;
	public const int ComputerPlayerIndex = 1;

    // System.Action<bool> to be called when mulligan offer is accepted or declined
    System.Action<bool> mulliganAction = null;
	
	/// <summary>
	/// Builds the game from whichever save game is current.
	/// </summary>
	public SeasonGame() : this(TelratraSaveManager.Instance.CurrentSaveGame)
	{}
	
	/// <summary>A season game between the given players, e.g. two teams picked by hand.</summary>
	public SeasonGame(Player[] players) : this(TelratraSaveManager.Instance.CurrentSaveGame)
	{
		// Replaces the human/computer pair that the chained constructor has already built;
		// FinishInit has already run by then, so the pre-rolled computer scores are kept.
		this.Players = players;
	}
	
	/// <summary>
	/// Both arrays hold one entry per period and must stay as long as PeriodsPerGame, because
	/// FinishInit fills them by index and GetPlayerInfo reads them by period.
	/// </summary>
	private LocalPlayerPeriodInfo[] playerInfo = new LocalPlayerPeriodInfo[3];
	private PlausibleComputerScorePeriodInfo[] computerInfo = new PlausibleComputerScorePeriodInfo[3];
	public SeasonGame(SaveGame saveGame) : base(saveGame)
	{		
		// The opponent team is the season's entry at the current series index, so each series
		// faces the team listed for it.
		Team team = Team.GetTeam(saveGame.GameData.PlayerTeamIdentifier);
		{
			string playerName = saveGame.PreferencesData.PlayerName;
			string numberString = saveGame.PreferencesData.PlayerNumber;
			int skinColorIndex = saveGame.PreferencesData.SkinColor;
			
			Player human = new Player(team, playerName, numberString, skinColorIndex);
			Season season = SeasonManager.GetSeason(saveGame);
			Team computerTeam = season.AllGames[saveGame.GameData.Season.SeriesNumber];
			Player computer = new Player(computerTeam, "Computer", "0");

			this.Players = new Player[]
			{
				human,
				computer
			};
		}
		
		// Both handlers listen on this game's own Events center: one logs the game start, the
		// other runs the period-over quests.
		NotificationCenter.DefaultCenter.AddObserver(GameStarted, "GameEventGameStarted", Events);
		NotificationCenter.DefaultCenter.AddObserver(PeriodFinished, "GameEventPeriodFinished", Events);
		
		FinishInit();
	}

	/// <summary>
	/// Static, so the count carries over from one game instance to the next. It counts losses in a
	/// row where neither a non-default puck nor a non-default stick was used, and any win resets
	/// it.
	/// </summary>
	public static int LossStreakWithDefaultItems = 0;
	
	/// <summary>
	/// The period must be 0 to 2, because both arrays have three entries.
	/// </summary>
	public override PlayerPeriodInfo GetPlayerInfo(int playerIndex, int period)
	{
		if(playerIndex == HumanPlayerIndex)
		{
			return this.playerInfo[period];
		}
		else
		{
			return this.computerInfo[period];
		}
	}
	
	#region Initialize
	
	/// <summary>
	/// Works out the computer's total score first, then splits it across the periods so that the
	/// opponent's score per period is fixed before play begins.
	/// </summary>
	private void FinishInit()
	{
		BelvarenTime belvarenTime = new BelvarenTime(this.SaveGame, 0, 0);
		Belvaren belvaren = Belvaren.Instance;
		
		SeasonData seasonData = SaveGame.GameData.Season;
		Season season = SeasonManager.GetSeason(this.SaveGame);
		int seriesNumber = seasonData.SeriesNumber;
		float opponentScore;
		// The series index picks the config key: below SeasonLength it is regular season, up to
		// SeasonLength + PlayoffLength it is playoffs, and anything later uses the final-series
		// key.
		if(seriesNumber < Season.SeasonLength)
		{
			if(season.IsRegularSeasonSeriesAgainstPlayoffTeam(seriesNumber))
			{
				opponentScore = (float)belvaren.GetValue("OpponentScore.RegularSeasonPlayoffTeamGame", belvarenTime);
			}
			else
			{
				opponentScore = (float)belvaren.GetValue("OpponentScore.RegularSeasonGame", belvarenTime);
			}
		}
		else if (seriesNumber < Season.SeasonLength + Season.PlayoffLength)
		{
			opponentScore = (float)belvaren.GetValue("OpponentScore.PlayoffGame", belvarenTime);
		}
		else
		{
			opponentScore = (float)belvaren.GetValue("OpponentScore.StanleyCup", belvarenTime);
		}
		opponentScore *= this.SaveGame.GameData.PlayerAttributes.DifficultyModifier;
		// Spreads the scaled target by ±10%, so a target of 1000 becomes a value from 900 to 1100.
		opponentScore = UnityEngine.Random.Range(opponentScore * .9f, opponentScore * 1.1f); // Get close
		
		const int firstPeriodIndex = 0;
		const int lastPeriodIndex = 2;
		
		const int firstTaperedPeriodIndex = 1;
		
		float[] periodPercentages = new float[3];
		// Each share is the sum of two random draws. The first two periods land in 0.30–0.40 and
		// the last in 0.26–0.36, so the last period tends to be a little lower.
		periodPercentages[firstPeriodIndex] = UnityEngine.Random.Range(.15f, .2f) + UnityEngine.Random.Range(.15f, .2f);
		periodPercentages[firstTaperedPeriodIndex] = UnityEngine.Random.Range(.15f, .2f) + UnityEngine.Random.Range(.15f, .2f);
		periodPercentages[lastPeriodIndex] = UnityEngine.Random.Range(.13f, .18f) + UnityEngine.Random.Range(.13f, .18f);
		float totalProportion = 0f;
		foreach(float percentage in periodPercentages)
		{
			totalProportion += percentage;
		}
		// Dividing by the total makes the shares add up to 1. With 1000 and shares .35/.35/.30 the
		// periods get 350/350/300. Rounding can make the three periods differ from the total by a
		// point or so.
		for(int i = 0; i < computerInfo.Length; ++i)
		{
			computerInfo[i] = new PlausibleComputerScorePeriodInfo(
				Mathf.RoundToInt(opponentScore * periodPercentages[i] / totalProportion));
		}
		
		for(int i = 0; i < PeriodsPerGame; ++i)
		{
			playerInfo[i] = new LocalPlayerPeriodInfo(SaveGame);
		}
	}
	
	#endregion
	
	// Adds key/value pairs to be sent with GameEventFinishGame notification.
	// Derived classes can call the base implementation and then add additional
	// user info as needed.
	protected override void PrepareFinishGameNotificationUserInfo(Dictionary<string, object> userInfo)
	{
		// These flags are only added when an earlier record exists, so a first game that sets a
		// record adds no flag.
		base.PrepareFinishGameNotificationUserInfo(userInfo);
		
		StatsData stats = SaveGame.Stats.Data;
		if(this.GetLongestStreakLength(HumanPlayerIndex, this.PeriodsPerGame - 1, true) > stats.LongestStreak &&
			stats.LongestStreak > 0)
		{
			userInfo.Add("SmashStreak", true);
		}
		if(this.GetScoreAfterAllBonuses(HumanPlayerIndex) > stats.BestGameScore &&
			stats.BestGameScore > 0)
		{
			userInfo.Add("SmashScore", true);
		}
	}
	
	#region Evaluator variables & period over notifications
	private void GameStarted(Notification note)
	{
		// Logs the start time. The timed-win achievements count these entries, and a forfeit
		// removes the entry again.
		this.SaveGame.GameData.Achievements.AddGameStart(TimeUtil.CurrentDate);
	}
	
	/// <summary>
	/// Collects the human's data for each finished period under "Period.N." prefixes, and copies
	/// the latest period under "Period.Last.". For example, with two periods finished the prefixes
	/// are Period.0., Period.1. and Period.Last., which is taken from period 1, and Period.Last is
	/// set to 2.
	/// </summary>
	private EvaluatorVariables GetEvaluatorContext()
	{
		EvaluatorVariables variables = new EvaluatorVariables();
		for(int i = 0; i < this.PeriodsFinished; i++)
		{
			GetPlayerInfo(HumanPlayerIndex, i).SetEvaluatorVariables("Period." + i + ".", variables);
		}
		// The score variables are only set once a period has finished, because they read the
		// period at index PeriodsFinished - 1.
		if(this.PeriodsFinished > 0)
		{
			this.GetPlayerInfo(HumanPlayerIndex, this.PeriodsFinished - 1).SetEvaluatorVariables("Period.Last.", variables);
			variables.SetVariable("Period.Last", this.PeriodsFinished);
			
			variables.SetVariable("Player.TotalScore", GetScore(HumanPlayerIndex, this.PeriodsFinished - 1, true));
			variables.SetVariable("Opponent.TotalScore", GetScore(ComputerPlayerIndex, this.PeriodsFinished - 1, true));
			variables.SetVariable("Player.PeriodScore", GetScore(HumanPlayerIndex, this.PeriodsFinished - 1, false));
			variables.SetVariable("Opponent.PeriodScore", GetScore(ComputerPlayerIndex, this.PeriodsFinished - 1, false));
		}
		
		return variables;
	}
	
	protected override void PeriodStarting()
	{
		int playerPeriod = CurrentPeriod - 1;
		// When the computer is the active player it reads the opponent's score at the current
		// period index; otherwise it reads the previous one.
		int opponentPeriod = (ActivePlayerIndex == ComputerPlayerIndex ? CurrentPeriod : CurrentPeriod - 1);
		
		int currentPlayerScore = 0, currentComputerScore = 0, computerTotalScore = 0;
		
		if(playerPeriod >= 0)
		{
			currentPlayerScore = GetScore(ActivePlayerIndex, playerPeriod, false);
		}
		
		if(opponentPeriod >= 0)
		{
			// XOR with 1 turns 0 into 1 and 1 into 0, which gives the player who is not active.
			currentComputerScore = GetScore(ActivePlayerIndex ^ 1, opponentPeriod, false);
			computerTotalScore = GetScore(ActivePlayerIndex ^ 1, opponentPeriod, true);
		}
		
		// A tie counts as leading, and so does the first period, where both scores are still 0.
		int playerWasLeadingLastPeriod = (currentPlayerScore >= currentComputerScore ? 1 : 0);
		SeasonData season = SaveGame.GameData.Season;
		
		AnalyticsEvents.TelratraPeriodStartUnity(
			playerWasLeadingLastPeriod,
			currentPlayerScore,
			GetScore(ActivePlayerIndex, CurrentPeriod, true),
			computerTotalScore,
			Player.Stick.ID,
			Player.Puck.ID,
			season.SeasonNumber,
			season.SeriesNumber,
			season.CurrentSeries.Wins + season.CurrentSeries.Losses,
			CurrentPeriod);
		
		// The base class runs only after the analytics event is sent.
		base.PeriodStarting();
	}
	
	private void PeriodFinished(Rebar.Util.Notification note)
	{
		EvaluatorVariables variables = this.GetEvaluatorContext();
		EvaluateQuests(this.SaveGame, variables, Belvaren.Instance.PeriodOverQuests);
	}
	
	#endregion
	
	/// <summary>
	/// Updates records and running stats first, then adds experience, and only then calls
	/// FinishGame. Because of this order, FinishGame and its analytics see the stats already
	/// updated.
	/// </summary>
	public override void SaveDataAfterFinishingGame()
	{
		StatsData stats = SaveGame.Stats.Data;
		stats.GamesPlayed ++;
		
		GameQuests quests = this.SaveGame.Quests;
		
		#region UpdateRecords()
		if(GetScoreAfterAllBonuses(HumanPlayerIndex) > stats.BestGameScore)
		{
			// A zero best score means there is no record yet. The first game sets the record
			// without paying a payout or counting a record-break quest event.
			if(stats.BestGameScore > 0)
			{
				AwardPayout("BreakRecord", PayoutBreakScoreRecord);
				
				quests.IncrementEvent("GPG_QUEST_BREAK_RECORD", 1);
			}
			AnalyticsEvents.RecordSet("game score", GetScoreAfterAllBonuses(HumanPlayerIndex), stats.BestGameScore);
			stats.BestGameScore = GetScoreAfterAllBonuses(HumanPlayerIndex);
			LeaderboardsManager.SubmitScore("GPG_LEADERBOARD_BEST_GAME_SCORE", GetScoreAfterAllBonuses(HumanPlayerIndex));
		}
		
		int longestStreakLength = GetLongestStreakLength(HumanPlayerIndex, this.PeriodsPerGame - 1, true);
		if(longestStreakLength > stats.LongestStreak)
		{
			if(stats.LongestStreak > 0)
			{
				AwardPayout("BreakRecord", PayoutBreakStreakRecord);
				
				quests.IncrementEvent("GPG_QUEST_BREAK_RECORD", 1);
			}
			AnalyticsEvents.RecordSet("streak", longestStreakLength, stats.LongestStreak);
			stats.LongestStreak = longestStreakLength;
			LeaderboardsManager.SubmitScore("GPG_LEADERBOARD_LONGEST_STREAK", longestStreakLength);
		}
		
		int bestSingleShot = GetBestSingleShot(HumanPlayerIndex, this.PeriodsPerGame - 1, true);
		if(bestSingleShot > stats.BestSingleShot)
		{
			AnalyticsEvents.RecordSet("single shot score", bestSingleShot, stats.BestSingleShot);
			stats.BestSingleShot = bestSingleShot;
			LeaderboardsManager.SubmitScore("GPG_LEADERBOARD_BEST_SINGLE_SHOT", bestSingleShot);
		}
		
		stats.BestTargetStreak = Mathf.Max(
			stats.BestTargetStreak,
			GetLongestTargetStreakLength(HumanPlayerIndex, this.PeriodsPerGame - 1, true));
		stats.ShotsTaken += GetShotsTaken(HumanPlayerIndex, this.PeriodsPerGame - 1, true);
		stats.ShotsMade += GetShotsMade(HumanPlayerIndex, this.PeriodsPerGame - 1, true);
		stats.TargetsBroken += GetTargetsBroken(HumanPlayerIndex, this.PeriodsPerGame - 1, true);
		LeaderboardsManager.SubmitScore("GPG_LEADERBOARD_TARGETS_BROKEN", stats.TargetsBroken);
		stats.WaterBottlesBroken += GetWaterBottlesHit(HumanPlayerIndex, this.PeriodsPerGame - 1, true);
		
		// Checks periods 0, 1 and 2 by fixed index, so this line depends on PeriodsPerGame being
		// 3.
		int highestScore = Mathf.Max(
			Mathf.Max(GetScore(HumanPlayerIndex, 0, false), GetScore(HumanPlayerIndex, 1, false)),
			GetScore(HumanPlayerIndex, 2, false));
		if(highestScore > stats.BestPeriodScore)
		{
			stats.BestPeriodScore = highestScore;
		}
		#endregion
		
		int oldLevel = ExperienceManager.LevelForExperience((int)this.SaveGame.GameData.PlayerAttributes.Experience);
		// Experience is kept as a SecureValue, so it is cast to int, added to, and cast back.
		this.SaveGame.GameData.PlayerAttributes.Experience = (SecureValue)((int)this.SaveGame.GameData.PlayerAttributes.Experience + CalculateExperienceForGame());
		int newLevel = ExperienceManager.LevelForExperience((int)this.SaveGame.GameData.PlayerAttributes.Experience);
		// Passes the number of levels gained, which is 0 when no level threshold was crossed and
		// can be more than 1.
		quests.IncrementEvent("GPG_QUEST_LEVEL_UP", (newLevel - oldLevel));
		// A game that ends normally is never a forfeit.
		FinishGame(SaveGame, PlayerWon(), false);
	}
	

	public override bool PlayerWon()
	{
		// Any winner index other than ComputerPlayerIndex counts as a human win.
		return GetWinner() != ComputerPlayerIndex;
	}
	
	private int CalculateExperienceForGame()
	{
		string key = PlayerWon() ? "Experience.Win" : "Experience.Lose";
		return (int)Belvaren.Instance.GetValue(key, new BelvarenTime(SaveGame, this), this);
	}
	
	// Override that includes the 'MorePoints' skill for the human player
	protected override int CalculateFinalScoreWithBonuses(int playerIndex)
	{
		// The computer's score is returned unchanged. When the config flag is set, the human's
		// final score becomes the opponent's total plus WinMargin, and the MorePoints bonus is not
		// used.
		int score = base.CalculateFinalScoreWithBonuses(playerIndex);
		if(playerIndex == HumanPlayerIndex)
		{
			if(GameplayConfigurationConstants.Instance.AdjustFinalScoreRelativeToOpponentsScore)
			{
				return this.GetScore(ComputerPlayerIndex, this.PeriodsPerGame - 1, true) + GameplayConfigurationConstants.Instance.WinMargin;
			}
			else
			{
				// The bonus is 1% per MorePoints skill level. For example, 2000 points at level 5
				// gives 2000 × 1.05 = 2100.
				return Mathf.RoundToInt(score * (1f + (0.01f * SkillManager.GetLevel(Skill.MorePoints, this.SaveGame.GameData.PlayerAttributes.GetAllocatedSkillPoints(Skill.MorePoints)))));
			}
		}
		return score;
	}
	
	#region Finish game & Post-game cleanup operations
	/// <summary>
	/// Can be called directly with forfeit true. A forfeit skips payouts on a loss, stored scores,
	/// team-play points, achievement and game-over quest checks, and declines any mulligan at once.
	/// </summary>
	public void FinishGame(SaveGame saveGame, bool playerWon, bool forfeit)
	{
        StatsData stats = saveGame.Stats.Data;
		SeasonData seasonData = saveGame.GameData.Season;
		
		SeriesData series = seasonData.CurrentSeries;
		series.GameInProgress = false;
		
		DifficultyModifier.AdjustDifficulty(saveGame,
			GetScoreAfterAllBonuses(HumanPlayerIndex), // Player's score.
			GetScoreAfterAllBonuses(ComputerPlayerIndex)); // Opponent's score.
		
		// The flag makes sure the unlock notification is posted only once, the first time the
		// series index passes the unlock threshold.
		if(seasonData.SeriesNumber > LadderController.TeamPlayUnlocked && !saveGame.GameData.TeamPlay.UnlockedTeamPlay)
		{
			saveGame.GameData.TeamPlay.UnlockedTeamPlay = true;
			Events.PostNotification("TeamPlayUnlocked", null);
		}
		
		if(!forfeit && Season.IsRegularSeason(seasonData.SeriesNumber))
		{
			// Scores are stored by series index, so each regular-season series slot holds the
			// scores of the last game played in it that was not forfeited.
			seasonData.RegularSeasonPlayerScores[seasonData.SeriesNumber] = GetScoreAfterAllBonuses(HumanPlayerIndex);
			seasonData.RegularSeasonOpponentScores[seasonData.SeriesNumber] = GetScoreAfterAllBonuses(ComputerPlayerIndex);
		}
		
		GameAchievements achievements = saveGame.Achievements;
        
		if(this.SaveGame.TeamPlay.RegisteredForTeamPlay)
		{
			this.SaveGame.TeamPlay.UpdateProfileIfNecessary(null);
			// The game's points go to the player's team in each tournament he has joined.
			if(!forfeit)
			{
				this.SaveGame.TeamPlay.SubmitPoints(GetScoreAfterAllBonuses(HumanPlayerIndex));
			}
		}
		
		if(!forfeit)
		{
			BannerOverlays.AllowBanners = false;
		}
		
		#region Set win/loss statistics
		if(playerWon)
		{
            stats.GameWins ++;
			
			LeaderboardsManager.SubmitScore("GPG_LEADERBOARD_GAMES_WON", stats.GameWins);
			
            if(Season.IsRegularSeason(seasonData.SeriesNumber))
			{
                if(SeasonManager.GetSeason(saveGame).IsRegularSeasonSeriesAgainstPlayoffTeam(seasonData.SeriesNumber))
				{
					AwardPayout("RegularSeasonGameBetterTeamWin", PayoutFinishGame);
				}
				else
				{
					AwardPayout("RegularSeasonGameWin", PayoutFinishGame);
				}
			}
			else if(Season.IsPlayoffSeries(seasonData.SeriesNumber))
			{
				AwardPayout("PlayoffGameWin", PayoutFinishGame);
				stats.PlayoffGameWin ++;
			}
			else
			{
				AwardPayout("StanleyCupGameWin", PayoutFinishGame);
				stats.StanleyCupGameWin ++;
			}
			series.Wins ++;
            stats.CurrentWinningGameStreak ++;
            stats.CurrentLosingGameStreak = 0;
            LossStreakWithDefaultItems = 0;
            seasonData.CurrentWinningGameStreak ++;
			
			// Unlocks on every tenth win in a row: 10, 20, 30 and so on.
			if(stats.CurrentWinningGameStreak % 10 == 0 && stats.CurrentWinningGameStreak > 0)
			{
				achievements.UnlockAchievement("GPG_ACHIEVEMENT_WIN_STREAK");
			}
		}
		else
		{
			if(!forfeit)
			{
				if(Season.IsRegularSeason(seasonData.SeriesNumber))
				{
					if(SeasonManager.GetSeason(saveGame).IsRegularSeasonSeriesAgainstPlayoffTeam(seasonData.SeriesNumber))
					{
						AwardPayout("RegularSeasonGameBetterTeamLoss", PayoutFinishGame);
					}
					else
					{
						AwardPayout("RegularSeasonGameLoss", PayoutFinishGame);
					}
				}
				else if(Season.IsPlayoffSeries(seasonData.SeriesNumber))
				{
					AwardPayout("PlayoffGameLoss", PayoutFinishGame);
					stats.PlayoffGameLoss ++;
				}
				else
				{
					AwardPayout("StanleyCupGameLoss", PayoutFinishGame);
					stats.StanleyCupGameLoss ++;
				}
			}
			series.Losses ++;
            stats.CurrentLosingGameStreak ++;
            // Losing with both default items extends this streak. Losing with either non-default
            // item resets it.
            if(!UsedNonDefaultPuck && !UsedNonDefaultStick)
            {
                LossStreakWithDefaultItems ++;
            }
            else
            {
                LossStreakWithDefaultItems = 0;
            }
            stats.CurrentWinningGameStreak = 0;
            seasonData.CurrentWinningGameStreak = 0;
		}
		#endregion
        
        int oldLevel = ExperienceManager.LevelForExperience((int)this.SaveGame.GameData.PlayerAttributes.Experience);
		AnalyticsEvents.TelratraUpdateVariablesUnity(
				stats.BestSingleShot,
				stats.BestTargetStreak,
				stats.ShotsTaken,
				stats.ShotsMade,
				(int)this.SaveGame.GameData.PlayerAttributes.Experience,
				oldLevel,
				stats.GamesPlayed,
				stats.GameWins);
		
		#region Evaluator variables & Quest evaluation/Achievements
		// The result is a float, so the ratios below are fractions. For example, if the length
		// were 7, then 4 wins would give about 0.57, which is over half.
		float requiredWins = SeasonManager.SeriesLengthForSeriesIndex(seasonData.SeriesNumber);
		float playerWinRatio = series.Wins / requiredWins;
		float playerLossRatio = series.Losses / requiredWins;

		EvaluatorVariables variables = this.GetEvaluatorContext();
		
		// Replaces the per-period total set by GetEvaluatorContext with the final score after
		// bonuses, or 0 for a forfeit.
		variables.SetVariable("Player.TotalScore", forfeit ? 0 : GetScoreAfterAllBonuses(HumanPlayerIndex));
		variables.SetVariable("Player.Won", playerWon ? 1 : 0);
		variables.SetVariable("Player.WinRatio", playerWinRatio);
		variables.SetVariable("Player.LossRatio", playerLossRatio);
		variables.SetVariable("Game.WinningStreak", stats.CurrentWinningGameStreak);
		
		if(!forfeit)
		{
			CheckEndOfGameAchievements(saveGame, variables);
			EvaluateQuests(saveGame, variables, Belvaren.Instance.GameOverQuests);
		}
		else
		{
			// Removes the entry that GameStarted added, so forfeited games do not count toward the
			// games-in-an-hour achievements.
			saveGame.GameData.Achievements.RemoveLastGameStart();
		}
		#endregion

		AnalyticsEvents.TelratraGameFinished(
			playerWon ? 1 : 0,
			GetScoreAfterAllBonuses(0),
			GetScoreAfterAllBonuses(1),
			seasonData.SeasonNumber,
			seasonData.SeriesNumber,
			seasonData.CurrentSeries.Wins + seasonData.CurrentSeries.Losses,
			forfeit ? 1 : 0,
			stats.CurrentWinningGameStreak,
			stats.CurrentLosingGameStreak);
		
		#region Result control
		// More than half of the series length won means the series is won; more than half lost
		// means it is lost. In any other case the series continues and nothing here changes.
		if(playerWinRatio > .5f)
		{
			// Player won series
			EvaluateQuests(saveGame, variables, Belvaren.Instance.SeriesOverQuests);
			seasonData.AdvanceToNextSeries();
			
			// After advancing, a series index equal to SeasonLength means the regular season has
			// just ended. The season's win streak equals its length only if no game was lost along
			// the way.
			if(seasonData.SeriesNumber == Season.SeasonLength && seasonData.CurrentWinningGameStreak == Season.SeasonLength)
			{
				achievements.UnlockAchievement("GPG_ACHIEVEMENT_UNBEATEN_REGULAR_SEASON");
			}
			
			if(seasonData.SeriesNumber == Season.SeasonLength + Season.PlayoffLength) // Won playoffs
			{
				seasonData.ConferenceTrophiesWon ++;
				if(Team.GetTeam(saveGame.GameData.PlayerTeamIdentifier).Conference == Conference.East)
				{
					achievements.UnlockAchievement("GPG_ACHIEVEMENT_EAST_CONFERENCE");
					AwardTrophy(Trophy.EasternConferenceTrophy, "PlayoffWin");
					// The inventory count is read after AwardTrophy has added this trophy, so it
					// includes the new one.
					AnalyticsVariables.SetTrophy_princeofwalesBecauseGameplay(saveGame.Inventory[Trophy.EasternConferenceTrophyID]);
				}
				else
				{
					achievements.UnlockAchievement("GPG_ACHIEVEMENT_WEST_CONFERENCE");
					AwardTrophy(Trophy.WesternConferenceTrophy, "PlayoffWin");
					AnalyticsVariables.SetTrophy_campbellBecauseGameplay(saveGame.Inventory[Trophy.WesternConferenceTrophyID]);
				}

				stats.PlayoffSeriesWin ++;
			}
			else
			if(seasonData.SeriesNumber == Season.TotalLength) // Won SC
			{
				AwardTrophy(Trophy.StanleyCup, "StanleyCupWin");
				// This count is read after the award, so it includes this cup. It is used for
				// analytics and for the 25/50/100 cup progress.
				int stanleyCupCount = saveGame.Inventory[Trophy.StanleyCupID];
				seasonData.StanleyCupsWon ++;
				AnalyticsVariables.SetStanley_cup_series_winBecauseGameplay(stanleyCupCount);
				AnalyticsVariables.SetTrophy_stanleycupBecauseGameplay(stanleyCupCount);
				
				stats.CurrentStanleyCupStreak ++;
				// This check runs before AdvanceToNextSeason, so SeasonNumber still refers to the
				// season that was just won.
				if(seasonData.SeasonNumber == 0)
				{
					achievements.UnlockAchievement("GPG_ACHIEVEMENT_FIRST_SEASON_CUP");
				}
				if(stats.CurrentStanleyCupStreak == 2)
				{
					achievements.UnlockAchievement("GPG_ACHIEVEMENT_REPEAT_CUP");
				}
				
				achievements.SetOrIncrementAchievementProgress(
					"GPG_ACHIEVEMENT_CUPS_25", 1, stanleyCupCount, 25);
				
				achievements.SetOrIncrementAchievementProgress(
					"GPG_ACHIEVEMENT_CUPS_50", 1, stanleyCupCount, 50);
				
				achievements.SetOrIncrementAchievementProgress(
					"GPG_ACHIEVEMENT_CUPS_100", 1, stanleyCupCount, 100);
				
				seasonData.AdvanceToNextSeason(saveGame);
			}
		}
		else if(playerLossRatio > .5f)
		{
			// Player lost series
			EvaluateQuests(saveGame, variables, Belvaren.Instance.SeriesOverQuests);
			// A lost regular-season series just starts over with a fresh SeriesData. A lost
			// playoff or final series asks for a mulligan instead, and that choice is resolved
			// later through MulliganChosen.
			if(!Season.IsRegularSeason(seasonData.SeriesNumber))
			{
				series.RequestMulligan();
				
				// This delegate keeps series, stats and seasonData, and runs them only when a
				// choice is made. NeedsMulligan stays true until then.
				mulliganAction = delegate(bool mulliganed)
				{
					if(mulliganed)
					{
	                    // Accept the mulligan
					    series.Mulligan();
                        stats.TotalMulligans ++;
					}
					else
					{
					    // No mulligan
					    seasonData.LoseSeason(saveGame);
					}
				};
				
				if(Season.IsPlayoffSeries(seasonData.SeriesNumber))
				{
					stats.PlayoffSeriesLoss ++;
				}
				else
				{
					stats.StanleyCupSeriesLoss ++;
				}
				
				// Forfeitting counts as declining a mulligan
				if(forfeit)
				{
					// The decline runs through MulliganChosen, which also clears mulliganAction.
					MulliganChosen(false);
				}
			}
			else
			{
				// The lost series is reset in place, and the series index does not advance.
				seasonData.CurrentSeries = new SeriesData();
			}
		}
		#endregion
	}
	
	/// <summary>
	/// Adds one of the trophy to the inventory, sends the cup count to the leaderboard only for the
	/// Stanley Cup, pays a payout keyed by PayoutGetTrophy plus the trophy ID, and posts the trophy
	/// object under that same key.
	/// </summary>
	private void AwardTrophy(Trophy trophy, string standardPayoutName)
	{
		this.SaveGame.Inventory.AwardInGame(trophy.ID, 1);
		if(trophy == Trophy.StanleyCup)
		{
			LeaderboardsManager.SubmitScore("GPG_LEADERBOARD_CUPS_WON", this.SaveGame.Inventory[Trophy.StanleyCupID]);
		}
		AwardPayout(standardPayoutName, PayoutGetTrophy + trophy.ID);
		Events.PostNotification("GameEventTrophyAwarded", new Dictionary<string, object>{{PayoutGetTrophy, trophy}});
	}
	
	/// <summary>
	/// Runs the pending choice at most once. Clearing the field afterwards turns later calls into
	/// no-ops and makes NeedsMulligan false.
	/// </summary>
	public void MulliganChosen(bool mulliganed)
	{
		if(null != mulliganAction)
		{
			mulliganAction(mulliganed);
			mulliganAction = null;
		}
	}
	
	public bool NeedsMulligan
	{
		get {return null != mulliganAction;}
	}
	
	private void CheckEndOfGameAchievements(SaveGame saveGame, EvaluatorVariables context)
	{
		GameAchievements achievements = saveGame.Achievements;
		
		int score = GetScoreAfterAllBonuses(HumanPlayerIndex);
		// The thresholds build on each other, so a score of 10000 unlocks both the 2500 and the
		// 10000 achievements.
		if(score >= 2500)
		{
			achievements.UnlockAchievement("GPG_ACHIEVEMENT_SCORE_2500");
		}
		if(score >= 10000)
		{
			achievements.UnlockAchievement("GPG_ACHIEVEMENT_SCORE_10000");
		}
		if(score >= 20000)
		{
			achievements.UnlockAchievement("GPG_ACHIEVEMENT_SCORE_20000");
		}
		
		// When the computer scores more, this margin is negative and unlocks none of these.
		int point_margin = score - GetScoreAfterAllBonuses(ComputerPlayerIndex);
		if(point_margin >= 1000)
		{
			achievements.UnlockAchievement("GPG_ACHIEVEMENT_MARGIN_1000");
		}
		if(point_margin >= 5000)
		{
			achievements.UnlockAchievement("GPG_ACHIEVEMENT_MARGIN_5000");
		}
		if(point_margin >= 10000)
		{
			achievements.UnlockAchievement("GPG_ACHIEVEMENT_MARGIN_10000");
		}
		
		int checkedDefensemen = GetCheckedDefensemen(HumanPlayerIndex, PeriodsPerGame - 1, true);
		achievements.SetOrIncrementAchievementProgress(
			"GPG_ACHIEVEMENT_CHECKED_DEFENSEMEN",
			checkedDefensemen,
			saveGame.GameData.Achievements.CheckedDefensemen += checkedDefensemen,
			100);
		
		int fiveHoles = GetFiveHolesScored(HumanPlayerIndex, PeriodsPerGame - 1, true);
		achievements.SetOrIncrementAchievementProgress(
			"GPG_ACHIEVEMENT_FIVE_HOLES",
			fiveHoles,
			saveGame.GameData.Achievements.FiveHolesScored += fiveHoles,
			100);
		
		DateTime endOfLastGame = TimeUtil.CurrentDate;
		// Both checks use a one-hour window measured back to the start of the 10th or 25th most
		// recent logged game start.
		UnlockTimedWins(saveGame, 10, 1d, endOfLastGame, "GPG_ACHIEVEMENT_10_GAMES_IN_AN_HOUR");
		UnlockTimedWins(saveGame, 25, 1d, endOfLastGame, "GPG_ACHIEVEMENT_25_GAMES_IN_AN_HOUR");
		
		int startingFiredPeriodStreak = saveGame.GameData.Achievements.FiredPeriodStreak;
		// The bool passed tells GetFiredPeriodStreak whether a streak carried over from earlier
		// games is still alive.
		int newStreak = GetFiredPeriodStreak(HumanPlayerIndex, startingFiredPeriodStreak > 0);
		
		if(newStreak > 0)
		{
			if(startingFiredPeriodStreak + newStreak >= 6)
			{
				achievements.UnlockAchievement("GPG_ACHIEVEMENT_FIRED_PERIODS_6");
			}
			
			if(startingFiredPeriodStreak + newStreak >= 24)
			{
				achievements.UnlockAchievement("GPG_ACHIEVEMENT_FIRED_PERIODS_24");
			}
		}
		// The carried streak grows only when this game's streak covers every period or nothing was
		// carried in. Otherwise the saved value is replaced by a fresh call with false.
		if(newStreak == this.PeriodsPerGame || startingFiredPeriodStreak == 0)
		{
			saveGame.GameData.Achievements.FiredPeriodStreak = startingFiredPeriodStreak + newStreak;
		}
		else
		{
			saveGame.GameData.Achievements.FiredPeriodStreak = GetFiredPeriodStreak(HumanPlayerIndex, false);
		}
	}
	
	private void UnlockTimedWins(SaveGame saveGame, int gameCount, double maxTotalHours,
		DateTime endTime, string achievementID)
	{
		// The time is measured from the start of the Nth-most-recent logged game to the end of
		// this game.
		TimeSpan timeSinceGameStarted = saveGame.GameData.Achievements.TimeSinceStartOfNthGameAgo(gameCount, endTime);
		if(timeSinceGameStarted.TotalHours <= maxTotalHours)
		{
			saveGame.Achievements.UnlockAchievement(achievementID);
		}
	}
	
	/// <summary>
	/// Evaluates every quest in the list, in list order, against the same variables.
	/// </summary>
	private static void EvaluateQuests(SaveGame saveGame, EvaluatorVariables context, List<EvaluatedQuest> evaluatedQuests)
	{
		foreach(EvaluatedQuest evaluatedQuest in evaluatedQuests)
		{
			evaluatedQuest.EvaluateQuest(saveGame, context);
		}
	}
	#endregion
	
	/// <summary>
	/// Fixed at 3. The per-period arrays and the best-period check both assume exactly three
	/// periods.
	/// </summary>
	public override int PeriodsPerGame{get{return 3;}}
}
