/*
 * Describes a store entry that opens a viewer. The constructor reads a target, viewer name,
 * quantity description and inventory ID from config, with 0 or empty defaults. Awarding grants
 * nothing.
 */
using System.Collections.Generic;
using Rebar.Util;

public class StoreItemView : StoreItem
{
    public readonly int Target;
    public readonly string Viewer;
    public readonly string QuantityDescription; // Should be an array to support > 1 things
    public readonly int QuantityInventoryID; // The item you actually hand over

    public StoreItemView(Belvaren belvaren, Dictionary<string, object> dict, int sortOrder, Evaluator expressionValidator)
        : base(belvaren, dict, sortOrder, expressionValidator)
    {
        Target = dict.Get("target", 0);
        Viewer = dict.Get("viewer", string.Empty);
        QuantityDescription = dict.Get("quantityDescription", string.Empty);
        QuantityInventoryID = dict.Get("quantityInventoryID", 0);
    }
	
	protected override void AwardGoods(SaveGame game, int quantity, TransactionData transaction, int actionID)
	{
		//not implemented
	}
	
	/// <summary>
	/// Reports QuantityInventoryID, which defaults to 0 like the base property when the config
	/// omits it.
	/// </summary>
	public override int PrimaryInventoryItem
	{
		get { return QuantityInventoryID; }
	}
}
