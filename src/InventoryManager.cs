using System;

/// <summary>
/// Item counts are derived, not stored: transactions plus earned minus spent.
/// </summary>
public class InventoryManager
{
    public const int PrizeSourceAchievement   = 1;
    public const int PrizeSourceQuestCompleted= 2;
    public const int PrizeSourceDailySmash    = 3;
    public const int PrizeSourcePlayReward    = 4;
    public const int PrizeSourceBonuseGames   = 5;
    public const int PrizeSourceTeamPlay      = 6;
    public const int PrizeSourcePromoCode     = 7;

    private MergedTransactionData transactions;
    private InventoryData inventory;
	private Stats stats;
	
	public InventoryManager(SaveGame saveGame)
	{
        this.stats = saveGame.Stats;
		this.transactions = saveGame.Transactions;
        this.inventory = saveGame.GameData.Inventory;
	}
	
    /// <summary>
    /// Gets the inventory quantity for the specific item. The quantity returned is the result of (earned + from transactions - spent)
    /// </summary>
    /// <value>The inventory quantity.</value>
    public int this[int id]
    {
        // E.g. 2 purchased, 5 earned, 3 spent gives 4.
        get {  return this.transactions.GetInventory(id) + this.inventory.GetEarned(id) - this.inventory.GetSpent(id); }
    }

    /// <summary>
    /// Spend the specified item. The amount spent is only reflected in the current game (not other games of the same user). Generally you should 
    /// be adding to the current saveGame via game.Inventory. There are cases where a non-current game is modified. For example, the quest system 
    /// may applie awards for quests completed since the last launch of the game. The other use for this function is to clean up from any 
    /// changes to inventory items in the course of replacing the current data via a download.
    /// </summary>
    /// <param name="id">The item ID.</param>
    /// <param name="amount">The item amount.</param>
    public bool Spend(int id, int amount = 1)
    {
        int itemAmount = this[id];
        // Fails without change when the derived count is too low; an amount of zero or less always
        // succeeds.
        if (itemAmount >= amount)
        {
            this.inventory.SetSpent(id, this.inventory.GetSpent(id) + amount);
            
            // IDs of zero or below skip the analytics call.
            if (id > 0)
            {
                int itemType = 0;
                InventoryItem item = Belvaren.Instance.Inventory.Get(id);
                if (item != null)
                    itemType = item.AnalyticsItemType;
                
                this.stats.VirtualGoodUsed(itemType, id, amount);
            }

            return true;
        }
        return false;
    }

    /// <summary>
    /// Awards the inventory in game. The saveGame should be the active game. Use this function instead of saveGame.GameData.Inventory.SetEarned.
    /// </summary>
    /// <param name="id">The item ID.</param>
    /// <param name="amount">The item amount.</param>
    /// <param name="storeItemID">Store item ID indicates that this award results from a store purchase</param>
    /// <param name="actionID">Action ID indicates where the reward was given from</param>
    public void AwardInGame(int id, int amount = 1, int storeItemID = 0, int actionID = 0)
    {
        // Negative amounts lower the earned count, which is how item removals from quests are
        // applied.
        this.inventory.SetEarned(id, this.inventory.GetEarned(id) + amount);

        if (id > 0)
        {
            InventoryItem item = Belvaren.Instance.Inventory.Get(id);
            int itemStoreCost = 0;
            if(storeItemID > 0)
            {
                StoreItem storeItem = Belvaren.Instance.Store.Get(storeItemID);
                if(storeItem != null)
                    itemStoreCost = storeItem.AnalyticsItemType();
            }
            
            // As in Spend, an unknown positive ID is reported with an item type of zero.
            this.stats.VirtualGoodAcquired(item != null ? item.AnalyticsItemType : 0, id, amount, storeItemID, itemStoreCost, actionID);
        }
    }

    /// <summary>
    ///  Set / Override the currency level of the current game
    /// </summary>
    public void OverrideCurrentValue(int id, int amount)
    {
        // Spent is set equal to the transaction count so the two cancel, leaving the derived count
        // exactly equal to amount.
        this.inventory.SetEarned(id, amount);

        this.inventory.SetSpent(id, this.transactions.GetInventory(id));
    }

}
