namespace Rebar.Sauron
{
	/// <summary>
	/// Outcome of AdManager.LoadAndShowIncentivizedInterstitial. UnknownError is also the value
	/// before any outcome is known.
	/// </summary>
	public enum IncentivizedAdResult
	{
		UnknownError,
		/// <summary>The ad was shown and the rewarded action was completed.</summary>
		Completed,
		/// <summary>The ad was shown but closed before the reward was earned.</summary>
		NotCompleted,
		/// <summary>The request was canceled before an ad was shown.</summary>
		Canceled,
		/// <summary>No network had an ad to show.</summary>
		ContentUnavailable
	}
}
