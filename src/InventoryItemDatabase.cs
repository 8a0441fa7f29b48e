/*
 * Builds inventory items from definitions by type name and returns typed, sorted subsets. MakeItem
 * maps each type string to a concrete item class. Unknown types are logged and return null, and
 * the base class then skips them. GetItems filters all items by runtime type, sorts them by
 * SortOrder and caches the array for each requested type.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Rebar.Util;

public class InventoryItemDatabase : ItemDatabase<InventoryItem> {
	private Dictionary<Type, InventoryItem[]> typeToItemList = new Dictionary<Type, InventoryItem[]>();

	public InventoryItemDatabase(List<object> list, Evaluator expressionValidator, Belvaren belvaren) : base(list, expressionValidator, belvaren) {}

	protected override InventoryItem MakeItem(int index, string type, Dictionary<string, object> dict, Evaluator expressionValidator, Belvaren belvaren) {
		
		if (type == "stick") {
			return new Stick(dict, index, expressionValidator);
		}
		else if (type == "puck") {
			return new Puck(dict, index, expressionValidator);
		}
		else if (type == "stamina") {
			return new StaminaItem(dict, index, expressionValidator);
		}
		else if (type == "trophy") {
			return new Trophy(dict, index, expressionValidator);
		}
		else if (type == "generic") {
			return new InventoryItem(dict, index);
		}
		
		// Returning null tells the base constructor to log the definition and add nothing.
		UnityEngine.Debug.LogWarning("Inventory item \"" + dict.Get("name", "<No Name>") + "\" (ID " + dict.Get("id", "<No ID>") + ") has unknown type \"" + type + "\"; skipping");

		return null;
	}
	
	private class Sorter : IComparer<InventoryItem> {
		public int Compare(InventoryItem x, InventoryItem y) {
			// Orders ascending by SortOrder.
			return x.SortOrder - y.SortOrder;
		}
	}
	
	public InventoryItem[] GetItems(Type type) {
		var cached = typeToItemList.Get(type, (InventoryItem[])null);
		if(cached == null) {
			var listOfType = new List<InventoryItem>();
			foreach(InventoryItem inventoryItem in items.Values) {
				// Subclass instances are included too, so asking for InventoryItem returns every
				// item.
				if(type.IsAssignableFrom(inventoryItem.GetType())) {
					listOfType.Add(inventoryItem);
				}
			}
			
			listOfType.Sort(new Sorter());
			
			// The array is created with the requested element type, so the cast to T[] in the
			// generic overload succeeds. The cached array is the same instance on every call.
			cached = (InventoryItem[])Array.CreateInstance(type, listOfType.Count);
			listOfType.CopyTo(cached);
			// Computed once per type. An empty result is cached too, because an empty array is not
			// null.
			typeToItemList.Put(type, cached);
		}
		
		return cached;
	}
	
	public T[] GetItems<T>() where T : InventoryItem { return (T[])GetItems(typeof(T)); }
}
