// Stand-in for the Google Analytics v4 Unity plugin (GoogleAnalyticsV4): sessions, screens and events
// are accepted and dropped.
public class GoogleAnalyticsV4
{
	public static readonly GoogleAnalyticsV4 instance = new GoogleAnalyticsV4();

	public void StartSession() { }
	public void StopSession() { }
	public void LogScreen(string title) { }
	public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value) { }
}
