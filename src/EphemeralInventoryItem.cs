/*
 * Defines items that exist only until an expiration time, and the database that builds them from
 * definition dictionaries. The database builds a StaminaEphemeralItem for type "recharger" and the
 * plain class for any other type. Each item's expiration comes from the save's transaction
 * records, using the item's ID and its Duration. Activity and expiry checks compare that time with
 * the best-guess current time.
 */
using System;
using System.Collections.Generic;
using Rebar.Util;

public class EphemeralInventoryItemDatabase : ItemDatabase<EphemeralInventoryItem> {
	public EphemeralInventoryItemDatabase(List<object> list, Evaluator expressionValidator, Belvaren belvaren) : base(list, expressionValidator, belvaren) {}

	protected override EphemeralInventoryItem MakeItem(int index, string type, Dictionary<string, object> dict, Evaluator expressionValidator, Belvaren belvaren) {
		switch(type) {
		case "recharger":
			return new StaminaEphemeralItem(dict, index);
		default:
			return new EphemeralInventoryItem(dict, index);
		}
				
	}
}

/// <summary>
/// Superclass for items whose existance is ephemeral (e.g. they timeout)
/// </summary>
public class EphemeralInventoryItem : Item {
	public const string EphemeralInventoryItemExpirationDateChangedNotification = "EphemeralInventoryItemExpirationDateChanged";
	public const string EphemeralItemIDKey = "item";
	public const string ExpirationDateKey = "expiration";

	public const int DoubleStaminaID = 1;
	public const int InfiniteStaminaID = 2;
	
	public readonly int Duration; // seconds
	public bool AccurateTimeRequired;
	
	public EphemeralInventoryItem(Dictionary<string, object> dict, int sortOrder) : base(dict, sortOrder) {
		// Duration is in seconds and defaults to CommonTimes.SecondsPerDay when the definition
		// omits it.
		Duration = dict.Get("duration", CommonTimes.SecondsPerDay);
		AccurateTimeRequired = dict.Get("accuracyRequired", false);
	}
	
	/// <summary>
	/// Looked up in the global store on every access; nothing is cached here.
	/// </summary>
	public static StoreItem DoubleStaminaStoreItem {
		get {
			return Belvaren.Instance.Store.Get(3);
		}
	}

	public static StoreItem InfiniteStaminaStoreItem {
		get {
			return Belvaren.Instance.Store.Get(4);
		}
	}
	
	public virtual void UpdateExpirationDate(SaveGame saveGame) {
		// Listeners receive this item as the sender, plus a dictionary holding its ID and the
		// freshly computed expiration time.
		NotificationCenter.DefaultCenter.PostNotification(EphemeralInventoryItemExpirationDateChangedNotification, this, new Dictionary<string, object> {
			{EphemeralItemIDKey, ID}, {ExpirationDateKey, saveGame.Transactions.GetExpirationTime(ID, Duration)}
		});
	}
	
	public bool IsActive(SaveGame saveGame) {
		// Items flagged as needing accurate time count as inactive until server time is known,
		// even if they would not be expired.
		if (AccurateTimeRequired && !TimeUtil.HasServerTime) return false;
		return !this.IsExpired(saveGame);
	}
	
	public DateTime ExpirationDate(SaveGame saveGame) {
		return saveGame.Transactions.GetExpirationTime(ID, Duration);
	}
	
	public bool IsExpired(SaveGame saveGame) {
		// An expiration exactly equal to the current time already counts as expired.
		return saveGame.Transactions.GetExpirationTime(ID, Duration) <= TimeUtil.BestGuessCurrentDateTime;
	}
}
