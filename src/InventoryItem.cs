/*
 * Defines an inventory item that can be sold through store bundles. The constructor reads an
 * optional comma-separated list of preferred store item IDs. When none are configured,
 * GetStoreItem computes the list once from every bundle that includes the item. GetStoreItem then
 * returns the first listed bundle that is unlocked and not hidden at the current BelvarenTime.
 */
using System;
using System.Collections.Generic;
using Rebar.Util;
using UnityEngine;

/// <summary>
/// An item, such as a stick or trophy that can be referenced in the Belvaren store
/// </summary>
public class InventoryItem : Item {
	public InventoryItem(Dictionary<string, object> dict, int sortOrder) : base(dict, sortOrder) {

		var storeItemsBit = dict.Get<string>("storeItems", string.Empty);
		int[] preferredStoreItems = null;
		if(!string.IsNullOrEmpty(storeItemsBit)) {
			var split = storeItemsBit.Split(',');
			var list = new List<int>();
			foreach(var s in split) {
				int id;
				// int.TryParse accepts surrounding spaces, so "3, 7" parses. Unparseable entries
				// are logged and skipped; for example, "3,x,7" gives [3,7].
				if(int.TryParse(s, out id)) {
					list.Add(id);
				}
				else {
					Debug.Log("Couldn't parse preferred store item: \"" + s + "\" in " + Name + " (" + ID + ")");
				}
			}
			preferredStoreItems	= list.ToArray();
		}
		// Null means no preferred list was configured; GetStoreItem fills it in on first use.
		PreferredStoreItems = preferredStoreItems;
	}

	public int[] PreferredStoreItems { get; private set; }

	public virtual bool UnlimitedUse { get { return false; } }
	
	public virtual int AnalyticsItemType { get { return 0; } }

	public StoreItem GetStoreItem(Belvaren belvaren, SaveGame saveGame, Game gameOrNull) {
		var storeItemDatabase = belvaren.Store;
		if(PreferredStoreItems == null) {
			// find all store items that include this item
			var list = new List<int>();
			foreach(var storeItem in storeItemDatabase) {
				if(storeItem is StoreItemBundle && ((StoreItemBundle)storeItem).IncludesItem(this)) {
					list.Add(storeItem.ID);
				}
			}
			
			list.Sort(); // sorted, for determinism (in case of unlocked conflicts)
			// Stored back into the property, so later calls reuse this list.
			PreferredStoreItems	= list.ToArray();
		}

		// Unlock and hidden checks use the save's current season, series, game and level, plus
		// period and shot when a game is given.
		var belvarenTime = new BelvarenTime(saveGame, gameOrNull);
		
		foreach(var itemId in PreferredStoreItems) {
			var storeItem = storeItemDatabase.Get<StoreItemBundle>(itemId);
			if(	storeItem.GetUnlocked(belvaren, belvarenTime) &&
				!storeItem.GetHidden(belvaren, belvarenTime)
			) {
				return storeItem;
			}
		}
		// Returned when no listed bundle is both unlocked and visible, or when the list is empty.
		return null;
	}
}
