using UnityEngine;

public class DynamicContentSaleScrollView : DynamicContentStoreScrollView {
    /// <summary>
    /// Added to the sorting order of each created item and all its children.
    /// </summary>
    public int IncreaseSortingLayerBy = 37;
    
    /// The items to display for the sale
    public StoreItem[] SaleItems { get; set; }

    /// The lit of store items to display
    protected override object[] Items {
        get { return SaleItems; }
    }

    /// Increase in sorting order so the sale items are above the outlines
    protected override DynamicContentItem CreateContentItem(DynamicContentItem prototype,
            object item, float offset) {
        DynamicContentItem control = base.CreateContentItem(prototype, item, offset);

        // Raises the item and every child so the sale items draw above the outlines.
        control.gameObject.AdjustSortingOrderRecursively(IncreaseSortingLayerBy);
        return control;
    }
}
