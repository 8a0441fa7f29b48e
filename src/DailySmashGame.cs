using System;
using System.Collections.Generic;
using UnityEngine;
using Rebar;
using Rebar.Util;
using Rebar.Sauron;

/// <summary>
/// DailySmash Game class
/// </summary>
public class DailySmashGame : Game
{
	public const int PrizeDays = 7;
	private const int MaxMissedDaysToContinueStreak = 5;

	private const int IceBlocksPerGame = 10;

	private IceBlock[] iceblocks;

	private int prizeCount;
	private int prizesCollected;

	private int days;
	private int missedDays;
	
	private int wristShots;
	private int slapShots;

	private SecureValue replayCost;

	private DailySmashPrize[] prizesWon;

	public DailySmashGame(SaveGame saveGame)
		: base(saveGame)
	{
		iceblocks = new IceBlock[IceBlocksPerGame];

		SetupSinglePlayerPlayersArray();

		Belvaren belvaren = Belvaren.Instance;
		Dictionary<string, object> configDictionary = belvaren.DailySmash;

		DailySmashData dailySmash = this.SaveGame.GameData.DailySmash;

		days = dailySmash.CompletedDays;

		DateTime now = Rebar.Util.TimeUtil.BestGuessCurrentDateTime;

		UpdateDaysMissed();

		// Any missed day clears today's plays; more than five resets the streak to day zero.
		if (missedDays > 0)
		{
			if (missedDays > MaxMissedDaysToContinueStreak)
			{
				days = 0;
				missedDays = 0;
			}

			dailySmash.PaidForNextPlay = false;
			dailySmash.PlaysToday = 0;
		}
		else if (now > this.SaveGame.GameData.DailySmash.ResetTime)
		{
			dailySmash.PaidForNextPlay = false;
			dailySmash.PlaysToday = 0;
		}
		else
		{
			// Already played today, so step back to the day index the first play used and keep
			// prize lists and replay cost the same for replays.
			days = this.SaveGame.GameData.DailySmash.CompletedDays - 1;
		}

		List<object> replayCosts = DictionaryExtensions.GetList(configDictionary, "replayCosts");
		if (replayCosts == null || replayCosts.Count == 0)
		{
			replayCost = 2000;
		}
		else
		{
			// Costs cycle through the configured list by day, e.g. three costs on day 4 uses index
			// 1.
			replayCost = Convert.ToInt32(replayCosts[days % replayCosts.Count]);
		}

		Dictionary<string, object> listsOfPrizesFromConfig = DictionaryExtensions.GetChildDictionary(configDictionary, "prizeLists");
		Dictionary<string, List<DailySmashPrize>> prizeLists = new Dictionary<string, List<DailySmashPrize>>(){};

		foreach (KeyValuePair<string, object> entry in listsOfPrizesFromConfig)
		{
			List<object> prizeList = entry.Value as List<object>;
			if (prizeList != null) 
			{
				List<DailySmashPrize> smashPrizeList = new List<DailySmashPrize>();
				foreach (object prizeEntry in prizeList)
				{
					if (prizeEntry is Dictionary<string, object>)
					{
						Dictionary<string, object> prizeDictionary = (Dictionary<string, object>)prizeEntry;
						smashPrizeList.Add(new DailySmashPrize(prizeDictionary, belvaren));
					}
				}
				prizeLists.Add(entry.Key, smashPrizeList);
			}
		}

		List<object> configDays = DictionaryExtensions.GetList(configDictionary, "days");
		// Day configs cycle weekly, e.g. day 9 uses entry 2. A null entry is logged but the weight
		// loop below still reads it.
		List<object> configDay = configDays[days % PrizeDays] as List<object>;
		if (configDay == null) 
		{
			Debug.LogError("Invalid daily smash config, nothing for day " + days + " (" + (days % PrizeDays) + ")");
		}

		// Total up weights
		float totalWeight = 0;
		foreach (object weightedConfig in configDay)
		{
			if (weightedConfig is Dictionary<string, object>)
			{
				Dictionary<string, object> config = (Dictionary<string, object>)weightedConfig;
				totalWeight += config.Get("weight", (float)0);
			}
		}
		
		// Figure out which config we're using
		float weight = UnityEngine.Random.Range(0, totalWeight);
		Dictionary<string, object> chosenConfig = null;
		foreach (object weightedConfig in configDay)
		{
			if (weightedConfig is Dictionary<string, object>)
			{
				Dictionary<string, object> config = (Dictionary<string, object>)weightedConfig;
				weight -= config.Get("weight", (float)0);
				// Subtracting weights until the roll goes negative picks each config in proportion
				// to its weight, e.g. weights 1 and 3 with a roll of 2.5 pick the second.
				chosenConfig = config;
				if (weight < 0)
				{
					break;
				}
			}
		}

		// Make linear lists of random positions
		int[] randomPositions = new int[IceBlocksPerGame];
		for (int i = 0; i < randomPositions.Length; i++)
		{
			randomPositions[i] = i;
		}

		int remainingPositions = IceBlocksPerGame;

		// Pick the configured number of prizes, randomly, from each prize list
		foreach (KeyValuePair<string, object> prizeData in chosenConfig)
		{
			if (prizeData.Key == "weight") continue;

			// Get the prize list
			List<DailySmashPrize> prizes = prizeLists.Get<List<DailySmashPrize>, string, List<DailySmashPrize>>(prizeData.Key, null);
			if (prizes != null && prizes.Count > 0)
			{
				// Determine how many of those to use this game
				int prizesToPickFromThisList;
				// Each non-weight key names a prize list and its value is how many prizes to draw
				// from it; draws may repeat the same prize.
				if (int.TryParse(prizeData.Value.ToString(), out prizesToPickFromThisList))
				{
					// Pick as many prizes as are supposed to be
					for (int i = 0; i < prizesToPickFromThisList; i++)
					{
						// Find the prize we're using
						DailySmashPrize prize = prizes[UnityEngine.Random.Range(0, prizes.Count)];

						// Find the position
						int randomIndex = UnityEngine.Random.Range(0, remainingPositions);
						int position = randomPositions[randomIndex];
						--remainingPositions;
						randomPositions[randomIndex] = randomPositions[remainingPositions];

						// Add the prize to the iceblock
						iceblocks[position] = new IceBlock(this, prize);
						++prizeCount;
					}
				}
			}
			else
			{
				Debug.Log("No prizes for " + prizeData.Key);
			}
		}

		// Add regular ice blocks everywhere else
		for (int i = 0; i < remainingPositions; i++)
		{
			iceblocks[randomPositions[i]] = new IceBlock(this, null);
		}

		// Set up notification to update how many prizes we've picked up
		foreach (IceBlock iceBlock in iceblocks)
		{
			Rebar.Util.NotificationCenter.DefaultCenter.AddObserver(IceBlockBrokenNotification, "IceBlockBroken", iceBlock, false);
		}
	}

	public void UpdateDaysMissed() {
		missedDays = this.SaveGame.GameData.DailySmash.DaysMissed;
	}

	/// <summary>
	/// Overriden from Game to count the number of wrist and slap shots we take
	/// </summary>
	/// <param name="shotType">Shot type.</param>
	/// <param name="shotSpeed">Shot speed.</param>
	public override void Shoot(ShotType shotType, float shotSpeed)
	{
		if (shotType == ShotType.Slap) {
			slapShots++;
		} else {
			wristShots++;
		}

		base.Shoot(shotType, shotSpeed);
	}

	public override int PeriodsPerGame
	{
		get { return 1; }
	}

	public override float TimeAllowed
	{
		// One extra second per streak day, capped at 30.
		get { 	return GameplayConfigurationConstants.Instance.DailySmashTime + SkillManager.GetLevel(Skill.MoreTime, this.SaveGame.GameData.PlayerAttributes.GetAllocatedSkillPoints(Skill.MoreTime)) + Mathf.Min(days, 30);}
	}

	/// <summary>
	/// Gets the current location (there is only one)
	/// </summary>
	/// <value>The current location.</value>
	public override ShotLocation CurrentLocation
	{
		get { return GameplayConfigurationConstants.Instance.ShotLocations[0]; }
	}

	public IceBlock GetIceBlock(int index)
	{
		return iceblocks[index];
	}

	private void IceBlockBrokenNotification(Notification note)
	{
		this.IceBlockBroken((IceBlock)note.Sender);
	}

	public void IceBlockBroken(IceBlock iceBlock)
	{
		// This is currently a display only thing, no state is actually changing when this is called
		prizesCollected = 0;

		// Reset our list of winnings because we may have collected more or only have a few at the end
		// we can do this at the start of each IceBlockBroken event because a game will never be complete (and
		// prizes no longer be awardable) outside of IceBlockBroken
		prizesWon = null;

		foreach (IceBlock block in iceblocks)
		{ 
			if (block.HitPoints == 0 && block.Prize != null)
			{
				prizesCollected++;
			}
		}
	}

	/// <summary>
	/// Overriden from game to check if the player has won
	/// </summary>
	public override void Reset()
	{
		base.Reset();

		// Ending as soon as every prize block is broken lets the period finish before time runs
		// out.
		if (prizesCollected == prizeCount)
		{
			FinishPeriod();
		}
	}

	/// <summary>
	/// Gets the total prizes we're trying to win
	/// </summary>
	/// <value>The total prizes.</value>
	public int TotalPrizes
	{
		get { return prizeCount; }
	}

	/// <summary>
	/// Gets the number of prizes collected.
	/// </summary>
	/// <value>The prizes collected.</value>
	public int PrizesCollected
	{
		get { return prizesCollected; }
	}

	/// <summary>
	/// Gets the number of prizes remaining.
	/// </summary>
	/// <value>The prizes remaining.</value>
	public int PrizesRemaining
	{
		get { return prizeCount - prizesCollected; }
	}

	/// <summary>
	/// Gets the day of the daily smash playthrough we're on.
	/// </summary>
	/// <value>The day.</value>
	public int Day
	{
		get { return days; }
	}

	/// <summary>
	/// Gets the number of days missed. This perhaps only makes sense directly after game start
	/// </summary>
	/// <value>The missed days.</value>
	public int MissedDays
	{
		get { return missedDays; }
	}

	protected override void PeriodStarting()
	{
		base.PeriodStarting();

		UpdateDaysPlayed();
	}

	protected virtual void UpdateDaysPlayed() 
	{
		DailySmashData dailySmash = this.SaveGame.GameData.DailySmash;
		if (!dailySmash.PaidForNextPlay)
		{
			// Only an unpaid play advances the streak and moves the reset time; paid or video
			// replays leave the day unchanged.
			this.SaveGame.GameData.DailySmash.CompletedDays = days+1;
			this.SaveGame.GameData.DailySmash.UpdateResetTime();
		}
		// A paid replay is used up by starting it, so it can't be reused.
		dailySmash.PaidForNextPlay = false;
		dailySmash.PlaysToday = dailySmash.PlaysToday + 1;
	}

	public override void SaveDataAfterFinishingGame() 
	{
		AnalyticsEvents.TelratraDailySmashCompleted(Day + 1, TotalPrizes, PrizesCollected, Mathf.RoundToInt(TimeLeft), wristShots, slapShots, this.SaveGame.GameData.DailySmash.PlaysToday);

		AwardPrizes();
	}

	private void AwardPrizes() 
	{
		foreach (DailySmashPrize prize in PrizesWon)
		{
			prize.Award(this.SaveGame);
		}
	}

	/// <summary>
	/// Gets the prizes won.
	/// </summary>
	/// <value>The prizes won.</value>
	public DailySmashPrize[] PrizesWon
	{
		get
		{
			// Built lazily and cached; IceBlockBroken clears the cache so it matches the latest
			// breaks.
			if (prizesWon == null)
			{
				prizesWon = new DailySmashPrize[prizesCollected];

				int collected = 0;
				foreach (IceBlock iceBlock in iceblocks)
				{ 
					if (iceBlock.HitPoints == 0 && iceBlock.Prize != null)
					{
						prizesWon[collected++] = (DailySmashPrize)iceBlock.Prize;
					}
				}
			}

			return prizesWon;
		}
	}

	public int ReplayCost {
		get {
			return replayCost;
		}
	}
}
