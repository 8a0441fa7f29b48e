/*
 * A store scroll view whose items are the store entries for StoreTag that are not hidden at the
 * current save-game time. Each entry is drawn with a prototype chosen by its tags and kind.
 * Changing StoreTag clears the cache, may request a product refresh and repopulates. While
 * scrolling, it posts MenuTick whenever the position moves more than DeltaSize.x from the last
 * tick.
 */
using System.Collections.Generic;
using UnityEngine;
using Rebar.Ui;
using Rebar.Util;

public class DynamicContentStoreScrollView : DynamicContentScrollView
{
	public DynamicContentItem StickPrototype, BundlePrototype, CurrencyPrototype, WatchPrototype, ExpiringPrototype;
	private StoreItem[] items;

	private float lastTickPosition = 0;

	private void Update()
	{
		float offset = ScrollView.CurrentPageX;
		// With DeltaSize.x at 1, moving from 0 to 1.2 posts a tick and makes 1.2 the new reference
		// point.
		if(Mathf.Abs(offset - lastTickPosition) > DeltaSize.x)
		{
			lastTickPosition = offset;
			NotificationCenter.DefaultCenter.PostNotification("MenuTick", this);
		}
	}

	protected override object[] Items { get { return StoreItems; } }
	
	public StoreItem[] StoreItems 
	{
		get 
		{
			if (items == null)
			{
				// The fetched array is filtered and then replaced, so the cache only ever holds
				// entries that are not hidden.
				items = Belvaren.Store.GetItems(StoreTag);
				var list = new List<StoreItem>(items.Length);
				BelvarenTime now = new BelvarenTime(SaveGame);

				foreach (var item in items)
				{
					if (item.GetHidden(Belvaren, now))
					{
						continue;
					}

					list.Add(item);
				}
				items = list.ToArray();
			}

			return items;
		}
	}

	[SerializeField]
	private string storeTag;

	public string StoreTag 
	{ 
		get 
		{ 
			return storeTag;
		} 
		
		set 
		{
			if(storeTag != value)
			{
				storeTag = value;
				items = null;

				// If anything is not validated
				foreach (StoreItem item in StoreItems)
				{
					if (item.HasInvalidProduct())
					{
						// Ask for a product refresh; it runs asynchronously, so this
						// population may still show the unvalidated products
						Belvaren.InAppPurchases.RefreshProducts();
						break;
					}
				}

				Repopulate();
			}
			// Resets to the first page even when the tag is unchanged.
			ScrollView.SetTargetPageX(0, false);
		}
	}

	protected override DynamicContentItem GetPrototypeForItem(object item)
	{
		// The checks run in order, so a bundle with a product still uses the bundle prototype. No
		// match returns null, and the base then uses its default prototype.
		var storeItem = item as StoreItem;
		if (storeItem != null)
		{
			if (storeItem.HasTag("bundle"))
			{
				return BundlePrototype;
			}
			else if (storeItem.ExpiringItem != null)
			{
				return ExpiringPrototype;
			}
			else if(storeItem.Name == "WATCH")
			{
				return WatchPrototype;
			}
			else if(storeItem.Product != null)
			{
				return CurrencyPrototype;
			}
			else if (Belvaren.Inventory.Get(storeItem.PrimaryInventoryItem) as Stick != null)
			{
				return StickPrototype;
			}
		}

		return null;
	}

	protected override void Start()
	{
		// The typed prototypes are hidden before base.Start so they never show as cells
		// themselves; the base hides only the default prototype.
		if (StickPrototype)
		{
			StickPrototype.gameObject.SetActive(false);
		}

		if (BundlePrototype)
		{
			BundlePrototype.gameObject.SetActive(false);
		}

		if (CurrencyPrototype)
		{
			CurrencyPrototype.gameObject.SetActive(false);
		}

		if (WatchPrototype)
		{
			WatchPrototype.gameObject.SetActive(false);
		}

		if (ExpiringPrototype)
		{
			ExpiringPrototype.gameObject.SetActive(false);
		}

		base.Start();
	}
}
