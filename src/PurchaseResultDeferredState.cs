/// <summary>
/// Three deferred purchase outcomes; Success is zero, so an unset value reads as Success.
/// </summary>
public enum PurchaseResultDeferredState {
	Success,
	Failure,
	Cancel
}
