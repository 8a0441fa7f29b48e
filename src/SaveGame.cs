/*
 * Bundles one save's data parts with the managers that work on them. It is built either from
 * loaded MainData or, for a new game, from separate parts. Both constructors assign fields in the
 * same order, and that order matters where a manager reads the save in its constructor.
 * InventoryManager reads Stats, Transactions and GameData, so those are set before it. The
 * remaining overrides forward validation, diffing, merging and current-game changes to the parts.
 */
using System.Collections.Generic;
using Rebar.Saving;

public class SaveGame : SaveGameBase<MainData>
{
    public readonly GameData GameData;
    public readonly PreferencesData PreferencesData;
    internal readonly MergedTransactionData Transactions;

    public readonly Stats Stats;
    public readonly Prefs Prefs;

    public readonly GameAchievements Achievements;
    public readonly GameQuests Quests;
    public readonly CurrencyManager Currency;
    public readonly InventoryManager Inventory;
    public readonly GameTimer GameTimer;

	public readonly TeamPlay TeamPlay;
	
    /// <summary>
    /// Unlike the parts constructor, this one also records the loaded data in LastSaveData.
    /// </summary>
    public SaveGame(MainData data) : base(data)
	{
        this.GameData = data.GameData;
        this.Stats = new Stats(this);

        this.PreferencesData = data.PreferencesData;
        this.Prefs = new Prefs(this);

        this.Achievements = new GameAchievements(this);
        this.Quests = new GameQuests(this);

        // Assigned ahead of Currency and Inventory. Moved below them, it would leave
        // InventoryManager holding a null transactions reference, since the readonly field is
        // still unset.
        this.Transactions = data.TransactionData;

        this.Currency = new CurrencyManager(this);
        this.Inventory = new InventoryManager(this);
        this.GameTimer = new GameTimer(this);


        this.TeamPlay = new TeamPlay(this);
        
        this.LastSaveData = data;
	}

    public SaveGame(GameData game, PreferencesData prefs, IdentityData ids, MergedTransactionData transactions) :
            base(ids)
    {
        this.GameData = game;
        this.Stats = new Stats(this);
        
        this.PreferencesData = prefs;
        this.Prefs = new Prefs(this);

        this.Achievements = new GameAchievements(this);
        this.Quests = new GameQuests(this);

        this.Transactions = transactions;

        this.Currency = new CurrencyManager(this);
        this.Inventory = new InventoryManager(this);
        this.GameTimer = new GameTimer(this);

        this.TeamPlay = new TeamPlay(this);
    }
    
    /// <summary>
    /// Checks stop at the first part that fails, so later parts are not validated once one returns
    /// false.
    /// </summary>
    public override bool Validate()
    {
        return base.Validate() &&
               this.GameData.Validate() &&
               this.PreferencesData.Validate() &&
               this.Transactions.Validate();
    }

    /// <summary>
    /// Appends to the given list without clearing it, tagging each entry with its section. Identity
    /// is compared field by field for ID, IdentityName and Provider.
    /// </summary>
    public void CollectDifferences(SaveGame originalGame, List<Difference> differences)
    {
        this.GameData.CollectDifferences(originalGame.GameData, differences, "Game");
        this.PreferencesData.CollectDifferences(originalGame.PreferencesData, differences, "Preferences");

        Difference.AddNewIfDifferent<string>(differences, "Identity", "ID", originalGame.Identity.ID, this.Identity.ID);
        
        Difference.AddNewIfDifferent<string>(differences, "Identity", "IdentityName", originalGame.Identity.IdentityName, this.Identity.IdentityName);
        
        Difference.AddNewIfDifferent<string>(differences, "Identity", "Provider", originalGame.Identity.Provider, this.Identity.Provider);

        this.Transactions.CollectDifferences(originalGame.Transactions, differences, "Transactions");
    }

    public override void Merge(MainData otherMainData)
    {
        // Transaction data is merged separately, after the base merge.
        base.Merge(otherMainData);

        this.Transactions.Merge(otherMainData.TransactionData);
    }

    /// <summary>
    /// Achievements, Stats and TeamPlay are notified in the same order here and on resign.
    /// </summary>
    public override void BecomeCurrentGame()
    {
        Achievements.BecomeCurrentGame();
        this.Stats.BecomeCurrentGame();
        this.TeamPlay.BecomeCurrentGame();
    }

    public override void ResignCurrentGame()
    {
        Achievements.ResignCurrentGame();
        this.Stats.ResignCurrentGame();
        this.TeamPlay.ResignCurrentGame();
    }
}
