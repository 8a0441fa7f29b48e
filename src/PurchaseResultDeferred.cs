using System;

/*
Following idiosyncrasies of the way iOS handles store purchases, a
PurchaseResultDeferred is returned to the caller of
BasicStoreValue.BuyItem(), meaning it's up to the caller to resolve the current
window state into an appropriate message to the user, depending on whether that
user's purchase was successful.  Hopefully this will have to change in the
future.
*/
public class PurchaseResultDeferred : PurchaseResult
{
	private Action OnSuccess;
	private Action OnFailure;

	private bool Finished;
	private PurchaseResultDeferredState State;
	private bool HandleCalled;
	// An optional errror message to be displayed on the screen in case of
	// Failure
	private string ErrorMessage;

	public PurchaseResultDeferred() 
	{
	}

	/// <summary>
	/// Whichever of Finish and HandlePurchaseResult comes second triggers the result.
	/// </summary>
	public void Finish(PurchaseResultDeferredState state, string errorMessage = null)
	{
		ErrorMessage = errorMessage;
		if (HandleCalled)
		{
			HandleResult(state);
		}
		else
		{
			Finished = true;
			State = state;
		}
	}

	/// Overridden HandlePurchaseResult() method for deferred results.
	public override void HandlePurchaseResult(SaveGame saveGame, 
		                                      System.Action onSuccess = null, 
		                                      System.Action onFailure = null, 
		                                      System.Func<bool> returnToPointOfPurchase = 
		                                      null)
	{
		OnSuccess = onSuccess;
		OnFailure = onFailure;
		if (Finished) {
			HandleResult(State);
		}
		else {
			HandleCalled = true;
		}
	}

	private void HandleResult(PurchaseResultDeferredState state)
	{
		if (state == PurchaseResultDeferredState.Success) {
			if (OnSuccess != null) {
				OnSuccess();
			}
		}
		else {
			// Only Failure shows a dialog; any other non-success state just calls OnFailure.
			if (state == PurchaseResultDeferredState.Failure) {
				if (!string.IsNullOrEmpty(ErrorMessage)) {
					// The text "unknown error" is replaced with a hint to check the connection.
					if (ErrorMessage.Equals("unknown error", 
						StringComparison.InvariantCultureIgnoreCase)) {
						ErrorMessage = "Check Internet Connection";
					}

					MessageQueue.SystemMessages.QueueMessage(new DialogMessage(ErrorMessage,
						"Store Error", "OK"), null);
				}
				else {
					MessageQueue.SystemMessages.QueueMessage(
						new DialogMessage(
						"Error trying to complete purchase. Try again later.",
						"Store Error", "OK"), null);
				}
			}
			if (OnFailure != null) {
				OnFailure();
			}
		}
	}
}
