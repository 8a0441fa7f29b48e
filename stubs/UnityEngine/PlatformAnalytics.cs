// Stand-in for the Unity engine: the Unity Analytics service (UnityEngine.Analytics). There is no analytics
// service here: calls are accepted and nothing is sent.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult
	{
		Ok = 0
	}

	public static class Analytics
	{
		public static AnalyticsResult SetUserId(string userId)
		{
			return AnalyticsResult.Ok;
		}

		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			return AnalyticsResult.Ok;
		}

		public static AnalyticsResult Transaction(string productId, decimal amount, string currency, string receiptPurchaseData, string signature)
		{
			return AnalyticsResult.Ok;
		}
	}
}
