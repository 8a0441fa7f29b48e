using Rebar.Analytics;
using Rebar.Util;
using Xunit;

public class AnalyticsTests : EngineTest
{
	[Fact]
	public void EventIsQueuedBatchedAndWrittenToItsBatchFile()
	{
		// The analytics files live in the data folder the game keeps for the whole run.
		string folder = SaveUtil.PersistentDataPath();
		Directory.CreateDirectory(folder);
		foreach (var file in Directory.GetFiles(folder, "analytics*.csd"))
			File.Delete(file);

		var analytics = new ConcreteAnalytics("com.example.hockey", "test", AppStore.Google, 1, false);
		Analytics.SetAnalytics(analytics);
		Assert.Same(analytics, Analytics.GetAnalytics());
		AnalyticsEvents.SettingChanged("music", "on", "off");
		analytics.Shutdown();   // as when the app quits: the queue is flushed into its batch files

		Assert.True(File.Exists(Path.Combine(folder, "analyticsQueue.csd")));
		// "Setting Changed" is event 136 with three strings.
		var settingsChanged = Directory.GetFiles(folder, "analyticsBatch*.csd").SelectMany(path => ReadEvents(path, 136)).ToList();
		Assert.Contains("music|on|off", settingsChanged);
	}

	[Fact]
	public void TheStartInstallsTheLimitedConcreteGoogleAndFacebookAnalytics()
	{
		PlayerHost.GameScenes.Register();
		Assert.True(PlayerHost.GameScenes.StartToMainMenu());
		var compound = Assert.IsType<CompoundAnalytics>(Analytics.GetAnalytics());
		var analytics = (IEnumerable<Analytics>)typeof(CompoundAnalytics).GetField("backends", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(compound);
		Assert.Equal(new[] { typeof(LimitedConcreteAnalytics), typeof(GoogleAnalytics), typeof(FacebookAnalytics) }, analytics.Select(a => a.GetType()));
	}

	/// <summary>
	/// The string parameters of the events of one ID in a batch file: version 1, then per action its type, timestamp,
	/// a segment and a checksum; a 0 type ends it.
	/// </summary>
	static List<string> ReadEvents(string path, long eventID)
	{
		var input = new ExtendedDataInputStream(new MemoryStream(File.ReadAllBytes(path)));
		Assert.Equal(1, input.ReadInt());
		var events = new List<string>();
		for (byte type; (type = input.ReadByte()) != 0;)
		{
			Assert.NotNull(input.ReadTimestamp());
			input.BeginSegment(input.ReadUnsignedShort());
			if (type == AnalyticsAction.ActionEvent && input.ReadUnsignedInt() == eventID)
				events.Add(string.Join("|", Enumerable.Range(0, input.ReadUnsignedByte()).Select(_ => input.ReadUTF()).ToArray()));
			input.SkipToEndOfSegment();
			input.EndSegment();
			input.ReadLong();
		}
		return events;
	}
}
