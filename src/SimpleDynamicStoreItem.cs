using UnityEngine;
using Rebar.Ui;
using Rebar.Util;

/// Attach to UI components to give them dynamically generated store content
public class SimpleDynamicStoreItem : DynamicContentItem {
    /// The UI Text to populate with name
    public TextBox Name;

    /// The Sprite to populate with icon
    public SpriteRenderer Icon;

    /// The text box to populate with a price
    public TextBox Price;

    /// The rendeder that shows the currency type
    public SpriteRenderer CurrencyTypeRenderer;

    /// The sprites for the different types of currencies
    public Sprite[] CurrencySprites;

    /// The store item we're bound to
    private StoreItem item;

    /// Overrides to add onclick behavior
    public override void SetItem(object item) {
        // Anything other than a store item, including null, is logged and left without a display.
        if (item is StoreItem) {
            SetItem((StoreItem) item);
        } else {
            Debug.LogWarning("Can only display store items, but was asked to display " + item);
        }
    }

    /// Cleanup
    void OnDestroy() {
        NotificationCenter.DefaultCenter.RemoveObserver(this);
    }

    /// Assigns the show values
    void SetItem(StoreItem storeItem) {
        item = storeItem;
        Name.Text = item.Name;
        Icon.sprite = item.Icon;
        Price.Text = item.DisplayPrice;
        // The currency enum value is used as an index, so CurrencySprites must list the sprites in
        // enum order.
        CurrencyTypeRenderer.sprite = CurrencySprites[(int) item.Currency];
        // The observer is limited to this item as sender, so icon loads for other items are
        // ignored.
        NotificationCenter.DefaultCenter.AddObserver(IconLoaded, "ItemIconLoaded", item,
            false);
        // The icon is loaded after the observer is added, so a load that posts at once is still
        // caught.
        item.LoadIcon();
    }

    /// Use the icon after it's been loaded
    void IconLoaded(Notification note) {
        Icon.sprite = item.Icon;
    }

    /// The user attempted to purchase. Forward this to the store item.
    public void Buy() {
        // Buys a quantity of one, with the HUD's store source recorded as the source. A paid
        // purchase is announced to the store's tutorial.
        item.Purchase(SaveGame, Hud.ActiveHud.StoreSource, 1)
            .HandlePurchaseResult(SaveGame,
                () => NotificationCenter.DefaultCenter.PostNotification("DynamicStoreItemBoughtItem", this), null, null);

    }
}
