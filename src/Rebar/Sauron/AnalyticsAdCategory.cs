namespace Rebar.Sauron
{
	/// <summary>
	/// The kind of ad an adapter serves: a network's banner or interstitial, or the app's own promotional ad.
	/// </summary>
	public enum AnalyticsAdCategory
	{
		Banner,
		Interstitial,
		Promotional
	}
}
