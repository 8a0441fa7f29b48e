using System;
using Rebar;
using Rebar.Ui;
using Rebar.Util;
using UnityEngine;

/// A class for controlling the store scene
public class StoreController : MonoBehaviour {
    /// All the possible screens that the store can display
    public ScreenInfo[] Screens;
    
    /// The save game for this store
    public SaveGame SaveGame;

    /// The singleton instance of belvaren
    public Belvaren Belvaren;

    /// The sale screen
    public GameObject SaleScreen;

    private StoreItem viewOnOpen;

    private string tab;
    
    /// Initializes the screen
    public void Initialize(SaveGame game, StoreItem itemToView) {
        Belvaren = global::Belvaren.Instance;
        SaveGame = game;
        
        // Set up the contexts
        Action<StoreItemView> viewItemAction = ViewBundle;
        // One context dictionary is shared by every screen's scroll view.
        SerializableDictionary<string, object> otherContext
            = new SerializableDictionary<string, object> {
                { "controller", this },
                { "viewItemAction", viewItemAction }
            };
        foreach (ScreenInfo si in Screens) {
            si.ScrollView.SaveGame = game;
            si.ScrollView.Belvaren = Belvaren;
            si.ScrollView.OtherContext = otherContext;
        }

        viewOnOpen = itemToView;
        // The sale screen shows only when the store opens with no item to view.
        SaleScreen.SetActive(viewOnOpen == null);

        // Any pending unfinished purchases are offered when the store opens.
        LostIAPConsumer.CheckForUnconsumedInAppPurchases(SaveGame, Belvaren);
    }
    
    /// Selects which item to view
    public bool ViewItem(StoreItem itemToView) {
        // An item's first tag names the tab it belongs to, so an item with no tags cannot be
        // shown.
        if (itemToView != null && itemToView.Tags != null && itemToView.Tags.Length > 0) {
            if (SaleScreen != null) {
                SaleScreen.SetActive(false);
            }
            ViewItem(itemToView.Tags[0], itemToView.ID);
            return true;
        }
        return false;
    }

    void Start() {
        // By default we're on the puck screen
        if (!ViewItem(viewOnOpen)) {
            // With no item to view, the store opens on the puck tab.
            Tab = "puck";
        }
    }

    /// Gets or sets the active tab
    public string Tab {
        get {
            return tab;
        }
        set {
            // Every tab change clears the HUD's store close override.
            Hud.ActiveHud.StoreCloseOverride = null;
            tab = value;
            int activeIndex = -1;
            int i = 0;
            foreach (ScreenInfo screen in Screens) {
            bool active = screen.Tab.TagToDisplay == value;
                screen.Tab.Selected = active;
                if (active) {
                    if (SaveGame.PreferencesData.PlayedTutorial) {
                        // The bundle tutorial comes first, and the consumables tutorial is offered
                        // only after the bundle tutorial has been seen.
                        if (!SaveGame.Prefs.GetHasSeenTutorial("BundleTutorialDialog")) {
                            PrefabLoader.Load("BundleTutorialDialog", delegate(GameObject gameObject) {
                                gameObject = Instantiate(gameObject);
                                gameObject.transform.SetParent(screen.RootScreenObject.transform.parent);
                                gameObject.GetComponent<BundleTutorial>().Controller = this;
                            });
                        } else if (!SaveGame.Prefs.GetHasSeenTutorial("StoreConsumablesDialog")) {
                            if (value.Equals("puck") || value.Equals("stick") || value.Equals("bundle")) {
                                // Marked as seen before it is queued, so the tutorial is shown
                                // only once.
                                SaveGame.Prefs.SetHasSeenTutorial("StoreConsumablesDialog", true);
                                MessageQueue.GameMessages.QueueMessage(new ScenePrefabDialogMessage("tutorial_consumables", null, false));
                            }
                        }
                    }
                    activeIndex = i;
                }
                i++;
            }
            if (activeIndex >= 0) {
                foreach (ScreenInfo screen in Screens) {
                    // Screens are compared by their root object, so tabs that share a root are
                    // shown together.
                    screen.RootScreenObject.SetActive(screen.RootScreenObject
                        == Screens[activeIndex].RootScreenObject);
                }
            } else {
                Debug.LogError("No tab found to display " + value);
            }
            // With an unknown tab the index stays at -1, and this line then throws after the error
            // is logged.
            Screens[activeIndex].ScrollView.StoreTag = value;
            Screens[activeIndex].ScrollView.ScrollView.SetTargetPageX(0);
        }
    }

    /// The scroll view for this store's current active tab
    private DynamicContentScrollView ActiveScrollView {
        get {
            foreach (ScreenInfo screen in Screens) {
                if (screen.Tab.TagToDisplay == tab) {
                    return screen.ScrollView;
                }
            }
            return null;
        }
    }
    
    /// Swithes to a particular tab and displays the bundle
    public void ViewBundle(StoreItemView item) {
        ViewItem(item.Viewer, item.Target);
    }
    
    /// Switches to a particular tab and displays a store item by ID
    private void ViewItem(string tab, int itemIDToView) {
        Tab = tab;
        int indexToView = -1;
        // The cast assumes the active scroll view is a store scroll view. If no tab matches,
        // ActiveScrollView is null.
        StoreItem[] items = ((DynamicContentStoreScrollView) ActiveScrollView).StoreItems;
        for (int i = 0; i < items.Length; i++) {
            if (items[i].ID == itemIDToView) {
                indexToView = i;
                break;
            }
        }
        if (indexToView >= 0) {
            // An item ID that is not found leaves the scroll position as the tab change set it.
            ActiveScrollView.ScrollItemToVisible(indexToView);
        }
    }
    
    /// The user wishes to redeem a code
    public void RedeemCode() {
        // Offline players get an error message, not the redeem dialog.
        if (Application.internetReachability != NetworkReachability.NotReachable) {
            MessageQueue.GameMessages.QueueMessage(new ScenePrefabDialogMessage("RedeemDialog", createdObj => {
                PromoRedemptionDialog controller = createdObj.GetComponent<PromoRedemptionDialog>();
                controller.Setup(SaveGame, Hud.ActiveHud);
            }, false));
        } else {
            MessageQueue.GameMessages.QueueMessage(new DialogMessage("Please connect to the internet to redeem a code.",
                "No Internet", "OK"));
        }
    }
    
    /// The user wishes to directly watch a video
    public void WatchVideo() {
        DynamicStoreItem.TapjoyDirectPlayVideo(SaveGame);
    }

    /// Defines a screen in the store controller
    [Serializable]
    public struct ScreenInfo {
        /// The scroll view that goes on this tab
        public DynamicContentStoreScrollView ScrollView;

        /// The root screen for the tab
        public GameObject RootScreenObject;

        /// The button that is used to swap to this screen
        public StoreTabButton Tab;
    }
}
