namespace Rebar.Sauron
{
	/// <summary>
	/// Event kinds that ad adapters and ad points report.
	/// </summary>
	public static class AdAnalytics
	{
		/// <summary>Why an adapter failed to load an ad.</summary>
		public enum AdapterEventTypes
		{
			/// <summary>The network answered but had no ad to serve.</summary>
			AdNotFilled,
			/// <summary>The network reported some other failure.</summary>
			AdMiscFail,
			/// <summary>The failure happened on this side: missing SDK, configuration, or a timeout.</summary>
			AdAdditionalFail
		}

		/// <summary>What happened to an ad at an ad point; logged through AnalyticsEvents.</summary>
		public enum AdPointEventTypes
		{
			AdDisplayed,
			AdNotDisplayed,
			AdClicked
		}
	}
}
