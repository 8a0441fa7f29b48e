/*
 * Loads item definitions into a Hashtable keyed by item ID and exposes lookup and enumeration.
 * Subclasses supply MakeItem, which turns one definition dictionary into an item of the right
 * class.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rebar.Util;

/************************************************************************
 *
 * Definition of ItemDatabase
 *
 *
 * There are several different types of Inventory (stamina items, trophies, etc) 
 * who all need the same lookup and population behaviours.  We made this subclass to be more usable.
 *
 ************************************************************************/

public abstract class ItemDatabase<T> : IEnumerable, IEnumerable<T> where T : Item {
	/// <summary>
	/// Keyed by item ID. Enumeration follows the Hashtable's order, not SortOrder.
	/// </summary>
	protected Hashtable items;
	
	protected abstract T MakeItem(int index, string type, Dictionary<string, object> dict, Evaluator expressionValidator, Belvaren belvaren);

	public ItemDatabase(List<object> itemDefinitions, Evaluator expressionValidator, Belvaren belvaren) {
		items = new Hashtable();
		
		// A null list leaves the database empty but usable.
		if (itemDefinitions == null) {
			Debug.LogError("No item data in belvaren file. Game will not work properly.");
			return;
		}

		items = new Hashtable();
		var i = 0;
		foreach(var obj in itemDefinitions) {
			var itemDict = obj as Dictionary<string, object>;
			if (itemDict != null) {
				var itemType = itemDict.Get<string>("type", null);
				
				T item = null;
				try {
					// The index passed to MakeItem becomes the item's sort order.
					item = MakeItem(i, itemType, itemDict, expressionValidator, belvaren);
				}
				catch (Exception e)
				{
					Debug.LogWarning("Failed to make item: " + e);
					// A definition that throws is logged and skipped without using up an index.
					continue;
				}
				
				if(item == null) {
					Debug.Log("Failed to make item: " + itemDict.Get("name", "<No name>") + " (" + itemDict.Get("id", "<No ID>") + ")");
				}
				else {
					var id = item.ID;
					// A missing key gives null, so this is non-null only for a repeated ID.
					var itemAlreadyExists = (T)items[id];
					if (itemAlreadyExists != null) Debug.LogError("ID "+id+" is being reused. "+itemAlreadyExists.Name + " is being replaced by "+item.Name);
					// For a repeated ID, the later item replaces the earlier one.
					items[id] = item;
					// Advances only on success, so indices stay consecutive across skipped
					// definitions.
					i++;
				}
			}
		}
	}

	IEnumerator IEnumerable.GetEnumerator() { return items.Values.GetEnumerator(); }

	/// <summary>
	/// Returns null when no item has this ID.
	/// </summary>
	public T Get(int id) { return (T)items[id]; }

	/// <summary>
	/// Also returns null when the item exists but is not a TResult.
	/// </summary>
	public TResult Get<TResult>(int id) where TResult : T { return Get(id) as TResult; }
	
	public IEnumerator<T> GetEnumerator() {
		foreach (T item in items.Values) {
			yield return item;
		}
	}
	
	public virtual void Unload() {}
}
