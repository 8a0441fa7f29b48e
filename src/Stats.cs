/*
 * Tracks one save game's stats and reports them to analytics. While registered as the current
 * game, it listens for the save-data reload notification and, on each one, pushes its counters,
 * currency totals, skill allocations and trophy counts to AnalyticsVariables. Virtual-good
 * balances are also held in a static cache keyed by good id. VirtualGoodAcquired and
 * VirtualGoodUsed raise those balances, and after a reload the cache is compared with the save's
 * inventory so an update event goes out only for goods whose totals differ. The cache is read from
 * a binary file once, in the static constructor, and written back whenever the pause event fires.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using Rebar;
using Rebar.Util;

/// <summary>
/// Keeps track of the player's stats. Just gets dumped into StatsData which is subject to be clomped out if the player wants to hit reload.
/// </summary>
public class Stats
{
	private const string virtualGoodsCacheFile = "VirtualGoodsCache";
	/// <summary>
	/// Written first in the cache file; a file whose first int does not match is ignored on load.
	/// </summary>
	private const int virtualGoodsCacheMagic = 0x56474331;
	
	private readonly SaveGame	Game;

	/// <summary>
	/// Per-good running acquired and used counts. The field is static, so one copy serves all Stats
	/// instances and survives switching between save games.
	/// </summary>
	private static SerializableDictionary<int, VirtualGoodBalance> virtualGoodsCache;
	
	public Stats(SaveGame game)
	{
		Game=game;
	}
	
	/// <summary>
	/// Runs once, before the class is first used. The cache starts empty and is replaced by the
	/// file contents when a valid file exists. SaveCacheToFile is then hooked to
	/// Aragog.Instance.OnPause.
	/// </summary>
	static Stats()
	{
		virtualGoodsCache = new SerializableDictionary<int, VirtualGoodBalance>();
		LoadCacheFromFile();
		Aragog.Instance.OnPause += SaveCacheToFile;
	}
	
	/// <summary>
	/// Reads through Game.GameData on each access rather than keeping a reference, so it reflects
	/// whatever StatsData the game data holds at that moment.
	/// </summary>
	public StatsData			Data										{ get { return Game.GameData.Stats; } }
	
	/// <summary>
	/// Called by SaveManager. This game becomes the current game. Therefore, any 
	/// reload with cloud data causes it to synchronize to cloud values and choke down some numbers.
	/// </summary>
	public void BecomeCurrentGame()
	{
		NotificationCenter.DefaultCenter.AddObserver(SyncStatsWithAnalytics, "SaveManagerDataDidReload", null, false);
	}
	
	/// <summary>
	/// Called by SaveManager. Some other game becomes the current game.
	/// </summary>
	public void ResignCurrentGame()
	{
		// Counterpart to the AddObserver call in BecomeCurrentGame, passing this instance as the
		// observer.
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}
	
	/// <summary>
	/// Called when the user resets their data. Updates the analytics variables to match the
	/// values of the current save game.
	/// </summary>
	/// <param name="note">Note.</param>
	public void SyncStatsWithAnalytics(Notification note)
	{
		//set analytics variables to match the current stats data

		//game
		AnalyticsVariables.SetGames_playedBecauseCloudDataReset(Data.GamesPlayed);

		//currency
		AnalyticsVariables.SetLevelBecauseCloudDataReset(
			ExperienceManager.LevelForExperience((int)Game.GameData.PlayerAttributes.Experience));
		// Balances come from the live currency objects, while the spent and earned totals come
		// from GameData and are narrowed to int by cast.
		AnalyticsVariables.SetPremium_currency_balanceBecauseCloudDataReset(Game.Currency.Premium.Balance);
		AnalyticsVariables.SetPremium_currency_spentBecauseCloudDataReset(
			(int)Game.GameData.Currency.PremiumSpent);
		AnalyticsVariables.SetPremium_currency_offerBecauseCloudDataReset(
			Game.Transactions.GetTapjoyMergedCurrency());
		// GetInventory is called with -1 and -2 here for the IAP figures, and with a real good id
		// in the loop below.
		AnalyticsVariables.SetPremium_currency_iapBecauseCloudDataReset(
			Game.Transactions.GetInventory(-1));
		AnalyticsVariables.SetPremium_currency_earnedBecauseCloudDataReset(
			(int)Game.GameData.Currency.PremiumEarned);
		AnalyticsVariables.SetBasic_currency_balanceBecauseCloudDataReset(Game.Currency.Basic.Balance);
		AnalyticsVariables.SetBasic_currency_spentBecauseCloudDataReset(
			(int)Game.GameData.Currency.BasicSpent);
		AnalyticsVariables.SetBasic_currency_iapBecauseCloudDataReset(
			Game.Transactions.GetInventory(-2));
		AnalyticsVariables.SetBasic_currency_earnedBecauseCloudDataReset(
			(int)Game.GameData.Currency.BasicEarned);

		//skillpoint allocations
		AnalyticsVariables.SetTime_skill_pointsBecauseCloudDataReset(
			Game.GameData.PlayerAttributes.GetAllocatedSkillPoints(Skill.MoreTime));
		AnalyticsVariables.SetStamina_skill_pointsBecauseCloudDataReset(
			Game.GameData.PlayerAttributes.GetAllocatedSkillPoints(Skill.MoreStamina));
		AnalyticsVariables.SetScore_skill_pointsBecauseCloudDataReset(
			Game.GameData.PlayerAttributes.GetAllocatedSkillPoints(Skill.MorePoints));
							
		//game stats
		AnalyticsVariables.SetMulligans_purchasedBecauseCloudDataReset(Data.TotalMulligans);
		AnalyticsVariables.SetShots_takenBecauseCloudDataReset(Data.ShotsTaken);
		AnalyticsVariables.SetShots_madeBecauseCloudDataReset(Data.ShotsMade);

		//playoffs
		AnalyticsVariables.SetCurrent_season_numberBecauseCloudDataReset(Game.GameData.Season.SeasonNumber);
		AnalyticsVariables.SetPlayoff_game_winBecauseCloudDataReset(Data.PlayoffGameWin);
		AnalyticsVariables.SetPlayoff_game_lossBecauseCloudDataReset(Data.PlayoffGameLoss);
		AnalyticsVariables.SetPlayoff_series_winBecauseCloudDataReset(Data.PlayoffSeriesWin);
		AnalyticsVariables.SetPlayoff_series_lossBecauseCloudDataReset(Data.PlayoffSeriesLoss);

		//stanley cup
		AnalyticsVariables.SetStanley_cup_game_winBecauseCloudDataReset(Data.StanleyCupGameWin);
		AnalyticsVariables.SetStanley_cup_game_lossBecauseCloudDataReset(Data.StanleyCupGameLoss);
		// The series-win figure comes from the season record rather than from StatsData, unlike
		// the other cup counters.
		AnalyticsVariables.SetStanley_cup_series_winBecauseCloudDataReset(Game.GameData.Season.StanleyCupsWon);
		AnalyticsVariables.SetStanley_cup_series_lossBecauseCloudDataReset(Data.StanleyCupSeriesLoss);

		//records
		AnalyticsVariables.SetExperienceBecauseCloudDataReset((int)Game.GameData.PlayerAttributes.Experience);
		AnalyticsVariables.SetBest_shot_streakBecauseCloudDataReset(Data.LongestStreak);
		AnalyticsVariables.SetBest_shot_scoreBecauseCloudDataReset(Data.BestSingleShot);
		AnalyticsVariables.SetBest_game_scoreBecauseCloudDataReset(Data.BestGameScore);
		AnalyticsVariables.SetBest_target_streakBecauseCloudDataReset(Data.BestTargetStreak);

		//trophies
		AnalyticsVariables.SetTrophy_campbellBecauseCloudDataReset(Game.Inventory[Trophy.WesternConferenceTrophyID]);
		AnalyticsVariables.SetTrophy_princeofwalesBecauseCloudDataReset(Game.Inventory[Trophy.EasternConferenceTrophyID]);
		AnalyticsVariables.SetTrophy_stanleycupBecauseCloudDataReset(Game.Inventory[Trophy.StanleyCupID]);

		//the rest
		AnalyticsVariables.SetGame_winsBecauseCloudDataReset(Data.GameWins);
		AnalyticsVariables.SetGame_timeBecauseCloudDataReset((int)Game.GameTimer.Value);
		AnalyticsVariables.SetCareer_teamBecauseCloudDataReset(
			(int)TeamFactory.TelratraTeamIdentifierToClanID(Game.GameData.PlayerTeamIdentifier));
		
        //send virtual good updated events
        InventoryItem[] items = Belvaren.Instance.Inventory.GetItems(typeof(InventoryItem));
        InventoryData data = Game.GameData.Inventory;
        // The reload reason is read from the notification's user info, with 0 passed as the
        // default, and attached to each update event.
        int reason = note.UserInfo.Get<int, string, object>("DataReloadReason", 0);
        foreach (var item in items)
        {
            int id = item.ID;
            // Acquired total is earned plus transaction inventory for this id; for example, earned
            // 4 and transactions 3 give 7.
            int total = data.GetEarned(id) + Game.Transactions.GetInventory(id);
            int used = data.GetSpent(id);
            VirtualGoodBalance cached;
            // When the id has no entry, TryGetValue leaves cached at its default, so a good that
            // was never cached is compared against the default balance.
            virtualGoodsCache.TryGetValue(id, out cached);
            // An event fires only on a change. Example: the cache holds 5 acquired and 2 used, and
            // the data gives 7 and 2. The event reports 7 and 2 with the reason, and the cache
            // becomes 7/2. A second reload with the same data sends nothing.
            if (cached.Acquired != total || cached.Used != used)
            {
                AnalyticsEvents.VirtualGoodUpdated(item.AnalyticsItemType, id, total, used, reason);
                cached.Acquired = total;
                cached.Used = used;
                // The modified balance must be stored back for the cache to keep it.
                virtualGoodsCache[id] = cached;
            }
        }
	}

    /// <summary>
    /// Adds quantity to the cached acquired count and reports both the new running total and the
    /// increment; for example, cached 5 plus quantity 3 reports 8 and 3. An unknown id starts from
    /// the default balance.
    /// </summary>
    public void VirtualGoodAcquired(int goodType, int goodID, int quantity, int storeItemID,
                                    int storeItemType, int actionID)
    {
        VirtualGoodBalance cached;
        virtualGoodsCache.TryGetValue(goodID, out cached);
        cached.Acquired += quantity;
        virtualGoodsCache[goodID] = cached;

        AnalyticsEvents.VirtualGoodAcquired(goodType, goodID, cached.Acquired, quantity,
                                                storeItemID, storeItemType, actionID);
    }

    /// <summary>
    /// Mirror of VirtualGoodAcquired for the used count; for example, cached 2 plus quantity 1
    /// reports 3 and 1.
    /// </summary>
    public void VirtualGoodUsed(int goodType, int goodID, int quantity)
    {
        VirtualGoodBalance cached;
        virtualGoodsCache.TryGetValue(goodID, out cached);
        cached.Used += quantity;
        virtualGoodsCache[goodID] = cached;

        AnalyticsEvents.VirtualGoodUsed(goodType, goodID, cached.Used, quantity);
    }
    
	#region VG cache

	/// <summary>
	/// The file layout is the header, an entry count, then id, acquired and used for each entry,
	/// all read as Int32.
	/// </summary>
	private static void LoadCacheFromFile()
	{
		try
		{
			string path = Path.Combine(ApplicationUtils.PersistentDataPath, virtualGoodsCacheFile);
			if (File.Exists(path))
			{
				SerializableDictionary<int, VirtualGoodBalance> cacheFile = null;
				using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
				{
					// On a header mismatch, cacheFile stays null and the current cache is kept.
					if (reader.ReadInt32() == virtualGoodsCacheMagic)
					{
						int count = reader.ReadInt32();
						cacheFile = new SerializableDictionary<int, VirtualGoodBalance>();
						for (int i = 0; i < count; i++)
						{
							int id = reader.ReadInt32();
							VirtualGoodBalance balance = new VirtualGoodBalance();
							balance.Acquired = reader.ReadInt32();
							balance.Used = reader.ReadInt32();
							cacheFile[id] = balance;
						}
					}
				}
				// The cache is swapped only after the whole file has parsed. For example, a count
				// of 3 with only two entries present throws at end of stream inside the loop; the
				// exception is logged and the previous cache stays.
				if (cacheFile != null)
				{
					virtualGoodsCache = cacheFile;
				}
			}
		}
		catch (System.Exception e)
		{
            Debug.LogException(e);
			// early life crisis of serializable dictionaries gone awry
		}
		// Ensures later TryGetValue and indexer calls have a dictionary even if loading failed.
		if (virtualGoodsCache == null)
		{
			virtualGoodsCache = new SerializableDictionary<int, VirtualGoodBalance>();
		}
	}

	/// <summary>
	/// Writes the layout the loader expects, in the same field order, and File.Create replaces any
	/// existing file.
	/// </summary>
	private static void SaveCacheToFile()
	{
		if (virtualGoodsCache == null)
		{
			return;
		}
		try
		{
			string path = Path.Combine(ApplicationUtils.PersistentDataPath, virtualGoodsCacheFile);
			using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
			{
				writer.Write(virtualGoodsCacheMagic);
				// The count precedes the entries so the loader knows how many triples to read.
				writer.Write(virtualGoodsCache.Count);
				foreach (KeyValuePair<int, VirtualGoodBalance> entry in virtualGoodsCache)
				{
					writer.Write(entry.Key);
					writer.Write(entry.Value.Acquired);
					writer.Write(entry.Value.Used);
				}
			}
		}
		catch (System.Exception e)
		{
			Debug.LogException(e);
			// early life crisis of serializable dictionaries gone awry
		}
	}

	#endregion
}
