/// A PurchaseResultInvalid is similar to a PurchaseResultError, in that it indicates a failure, but it 
/// differs because it does not directly return a message to the user, but rather simulates a failure 
/// result for the purposes of bailing out from an invalid transaction.
public class PurchaseResultInvalid : PurchaseResult
{
	public PurchaseResultInvalid() 
	{
	}
	
	/// <summary>
	/// These parameters have no defaults, so calls through this static type must pass all four.
	/// </summary>
	public override void HandlePurchaseResult(SaveGame saveGame,
		                                      System.Action onSuccess, 
		                                      System.Action onFailure, 
		                                      System.Func<bool> returnToPointOfPurchase) 
	{
		if (onFailure != null) {
            onFailure();
        }
	}
}
