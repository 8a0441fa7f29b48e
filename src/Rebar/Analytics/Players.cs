namespace Rebar.Analytics
{
	/// <summary>
	/// Reason codes sent with the players' analytics variables (AnalyticsVariables), telling a value
	/// earned in play from one restored by a cloud data reset.
	/// </summary>
	public static class Players
	{
		public enum Reason
		{
			GAMEPLAY = 0,
			CLOUD_DATA_RESET = 1
		}
	}
}
