using System;
using UnityEngine;
using Rebar.Util;

/// <summary>
/// The heads-up display over a scene: currency counters and the way into the store. The store is
/// loaded over the scene, whose main content is hidden until it closes. The most recently enabled
/// HUD is ActiveHud.
/// </summary>
public class Hud : MonoBehaviour
{
	public const string StoreWillOpenNotification = "HudStoreWillOpen";

	public static Hud ActiveHud { get; private set; }

	public SceneController Controller;
	public GameObject BasicCurrency;
	public GameObject PremiumCurrency;
	public string StorePrefabName = "Store";

	/// <summary>Where the open store was opened from, for purchase analytics.</summary>
	public string StoreSource { get; private set; }
	public bool StoreIsOpen { get; private set; }
	/// <summary>
	/// Asked when the store closes; returning true means it has already taken the player back to the
	/// point of purchase.
	/// </summary>
	public Func<bool> StoreCloseOverride { get; set; }

	private GameObject store;

	void OnEnable()
	{
		ActiveHud = this;
	}

	void OnDestroy()
	{
		if (ActiveHud == this) ActiveHud = null;
	}

	public void AddBasicCurrency(string source)
	{
		OpenStoreOnTab("silverpucks", source);
	}

	public void AddPremiumCurrency(string source)
	{
		OpenStoreOnTab("goldshields", source);
	}

	public void AddStamina(string source)
	{
		OpenStoreOnTab("stamina", source);
	}

	private void OpenStoreOnTab(string tab, string source)
	{
		var items = Belvaren.Instance.Store.GetItems(tab);
		OpenStore(items != null && items.Length > 0 ? items[0] : null, source);
	}

	/// <summary>Opens the store showing itemToView (null for the store's own first page).</summary>
	public void OpenStore(StoreItem itemToView, string source)
	{
		if (StoreIsOpen)
		{
			// Already open (a sale code redeemed in the store): the open store shows the item.
			if (store != null) store.GetComponent<StoreController>().ViewItem(itemToView);
			return;
		}
		StoreIsOpen = true;
		StoreSource = source;
		NotificationCenter.DefaultCenter.PostNotification(StoreWillOpenNotification, this);
		PrefabLoader.Load(StorePrefabName, delegate(GameObject prefab) {
			store = (GameObject)Instantiate(prefab);
			if (store == null)
			{
				StoreIsOpen = false;
				return;
			}
			store.GetComponent<StoreController>().Initialize(SaveGame, itemToView);
			if (SceneController != null) SceneController.MainContentHidden = true;
		}, false);
	}

	/// <summary>The store's close button.</summary>
	public void CloseStore()
	{
		if (!StoreIsOpen) return;
		bool handled = StoreCloseOverride != null && StoreCloseOverride();
		StoreCloseOverride = null;
		StoreIsOpen = false;
		if (store != null) Destroy(store);
		store = null;
		if (!handled && SceneController != null) SceneController.MainContentHidden = false;
	}

	private SceneController SceneController
	{
		get
		{
			if (Controller == null)
			{
				foreach (var candidate in FindObjectsOfType<SceneController>())
				{
					if (candidate.Hud == this) Controller = candidate;
				}
			}
			return Controller;
		}
	}

	private SaveGame SaveGame
	{
		get { return SceneController != null ? SceneController.SaveGame : TelratraSaveManager.Instance.CurrentSaveGame; }
	}
}
