/// Base class for a result of a purchase transaction. Subclasses implement the class, 
/// depending on whether the transaction was successful or a failure.
public class PurchaseResult
{
	public PurchaseResult()
	{
	}

	/// Takes appropriate action depending on the outcome of the purchase.
    public virtual void HandlePurchaseResult(SaveGame saveGame,
                                             System.Action onSuccess = null,
                                             System.Action onFailure = null,
                                             System.Func<bool> returnToPointOfPurchase =
                                             null)
    {
        // The plain result counts as success; onFailure and returnToPointOfPurchase are ignored.
        if (onSuccess != null) {
            onSuccess();
        }
    }
}
