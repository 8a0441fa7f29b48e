namespace Rebar.Util
{
	/// <summary>Lengths of common time units.</summary>
	public static class CommonTimes
	{
		public const int SecondsPerMinute = 60;
		public const int SecondsPerHour = 60 * SecondsPerMinute;
		public const int SecondsPerDay = 24 * SecondsPerHour;
	}
}
