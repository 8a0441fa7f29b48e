/*
 * Builds store items from definitions, keeping only bundles and views. It returns the items
 * carrying a tag, sorted by SortOrder and cached for each tag.
 */
using System;
using System.Collections.Generic;
using Rebar.Util;

public class StoreItemDatabase : ItemDatabase<StoreItem> {
	private Dictionary<string, StoreItem[]> tagToItemList = new Dictionary<string, StoreItem[]>();
	
	public StoreItemDatabase(List<object> list, Evaluator expressionValidator, Belvaren belvaren) : base(list, expressionValidator, belvaren) {}

	public StoreItem[] GetItems(string tag) {
		// Computed once per tag. An empty result is cached as an empty array.
		var cached = tagToItemList.Get(tag, (StoreItem[])null);
		if(cached == null) {
			var listOfType = new List<StoreItem>();
			foreach(StoreItem storeItem in items.Values) {
				if(storeItem.HasTag(tag)) {
					listOfType.Add(storeItem);
				}
			}
			
			listOfType.Sort(new Sorter());
			
			cached	= listOfType.ToArray();
			tagToItemList.Put(tag, cached);
		}
		
		return cached;
	}
	
	protected override StoreItem MakeItem(int index, string type, Dictionary<string, object> dict, Evaluator expressionValidator, Belvaren belvaren) {
		if (type == "bundle") {
			// Bundles are the type that InventoryItem.GetStoreItem searches and reads.
			return new StoreItemBundle(belvaren, dict, index, expressionValidator);
		}
		else if (type == "view") {
			return new StoreItemView(belvaren, dict, index, expressionValidator);
		}
		else {
			// Other types are logged and return null, and the base constructor skips them.
			UnityEngine.Debug.LogWarning("Store item \"" + dict.Get("name", "<Unknown Name>") + "\" (ID " + dict.Get("id", "<no id>") + ") has unknown type \"" + type + "\"; skipping");
		}
		return null;
	}

	private class Sorter : IComparer<StoreItem> {
		public int Compare(StoreItem x, StoreItem y) {
			// Orders ascending by SortOrder, so lower definition indices come first.
			return x.SortOrder - y.SortOrder;
		}
	}
}
