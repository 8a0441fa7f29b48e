using System.Text;
using Rebar.Sauron;
using Rebar.Util;
using UnityEngine;
using Xunit;

public class SauronTests : EngineTest
{
	[Fact]
	public void AdRequestsEndUnfilledAndTheGameGoesOn()
	{
		Directory.CreateDirectory(SaveUtil.PersistentDataPath());
		var failures = new List<string>();
		var observer = NotificationCenter.DefaultCenter.AddObserver(
			n => failures.Add(((AdAdapter)n.Sender).Type + ": " + n.UserInfo[AdAdapter.FailureReasonKey]), AdAdapter.AdapterFailedToLoadNotification);
		try
		{
			// The game's initialization object with the bundled app config naming an ad network per ad point.
			var init = new GameObject("Initialization");
			init.AddComponent<SauronBehaviour>().defaultAndroidAppConfigFile = new TextAsset(AppConfigFile(new Dictionary<string, object> {
				{ "adPoints", new Dictionary<string, object> {
					{ SmartAdManager.BetweenGamesAdPoint, AdPoint("11", "AdMobInterstitial", "key") },
					{ "freeGold", AdPoint("12", "AdMobVideo", "keyAndroid") } } } }));
			init.AddComponent<InitializationScript>().Initialize();
			// the bundled config is cached on the main thread, a frame or so later
			Assert.True(EngineHost.RunUntil(() => (Sauron.Instance.GetConfig()?.GetChildDictionary("adPoints", "freeGold")?.Count ?? 0) > 0, 50));

			SmartAdManager.InitSmartAdManager();
			IncentivizedAdResult? result = null;
			AdManager.Instance.LoadAndShowIncentivizedInterstitial("freeGold", r => result = r);
			Assert.True(EngineHost.RunUntil(() => result != null, 50));
			Assert.Equal(IncentivizedAdResult.ContentUnavailable, result);
			Assert.Contains("AdMobInterstitial: No fill", failures);
			Assert.Contains("AdMobVideo: No fill", failures);
			Assert.False(AdManager.Instance.GetAdPointStatus(SmartAdManager.BetweenGamesAdPoint).HasAd);

			// Between games no interstitial is ready: the step after the ad runs at once.
			bool resumed = false;
			AdManager.Instance.ShowInterstitial(SmartAdManager.BetweenGamesAdPoint, () => resumed = true, forceDisplay: true, skipTimer: true);
			Assert.True(EngineHost.RunUntil(() => resumed, 5));
		}
		finally
		{
			NotificationCenter.DefaultCenter.RemoveObserver(observer);
		}
	}

	[Fact]
	public void ContentListIsReadAndTheFirstItemWhoseConditionHoldsIsFetched()
	{
		// A house-ad list as the server sends it and the game keeps it: items without an ID or content are passed over.
		string path = Path.Combine(ApplicationUtils.PersistentDataPath, "ConcreteAds", "storeBanner.json");
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		File.WriteAllText(path, "{\"ads\": [{\"contentName\": \"noID\"}, {\"adID\": 1, \"bucketName\": \"promo\", \"contentName\": \"winter\", \"condition\": \"Test.SaleLevel >= 10\"},"
			+ " {\"adID\": 2, \"condition\": \"1\"}, {\"adID\": 3, \"bucketName\": \"promo\", \"contentName\": \"summer\", \"condition\": \"Test.SaleLevel >= 3 && Test.SaleLevel < 10\"}], \"lastAd\": 1}");
		var ad = new ConcreteAd("storeBanner", false);
		var failures = new List<ConcreteAd.AdLoadEventArgs>();
		ad.AdLoadFailed += (sender, e) => failures.Add(e);
		try
		{
			EvaluatorVariables.Instance.SetVariable("Test.SaleLevel", 1);
			ad.RequestAd();
			Assert.Equal("No available ad inventory", Assert.Single(failures).Error);

			// Now "summer" may show: its bundle is fetched, which fails offline.
			EvaluatorVariables.Instance.SetVariable("Test.SaleLevel", 5);
			ad.RequestAd();
			for (int frame = 0; frame < 1000 && failures.Count < 2; frame++)
			{
				EngineHost.RunFrame();
				Thread.Sleep(10);   // the request goes over the network stand-in in real time
			}
			Assert.Equal(2, failures.Count);
			Assert.NotEqual("No available ad inventory", failures[1].Error);
			Assert.False(failures[1].LoadSuccessful);
		}
		finally
		{
			EvaluatorVariables.Instance.RemoveVariable("Test.SaleLevel");
		}
	}

	static Dictionary<string, object> AdPoint(string id, string type, string keyName)
	{
		return new Dictionary<string, object> { { "configs", new Dictionary<string, object> {
			{ id, new Dictionary<string, object> { { "type", type }, { keyName, "test-unit-" + id } } } } } };
	}

	/// <summary>The bundled config file: a version byte, a big-endian length and a binary property list of dictionaries, strings and booleans.</summary>
	internal static byte[] AppConfigFile(Dictionary<string, object> root)
	{
		var objects = new List<byte[]>();
		int Add(object value)
		{
			int index = objects.Count;
			objects.Add(null);
			if (value is string s)
				objects[index] = Marker(0x50, s.Length).Concat(Encoding.ASCII.GetBytes(s)).ToArray();
			else if (value is bool b)
				objects[index] = new[] { (byte)(b ? 0x09 : 0x08) };
			else
			{
				var dict = (Dictionary<string, object>)value;
				var refs = dict.Keys.Select(k => (byte)Add(k)).ToList();
				refs.AddRange(dict.Values.Select(v => (byte)Add(v)).ToList());
				objects[index] = Marker(0xD0, dict.Count).Concat(refs).ToArray();
			}
			return index;
		}
		static byte[] Marker(int type, int count) => count < 15 ? new[] { (byte)(type | count) } : new[] { (byte)(type | 15), (byte)0x10, (byte)count };
		static byte[] BigEndian(long value, int size) => Enumerable.Range(0, size).Select(i => (byte)(value >> (8 * (size - 1 - i)))).ToArray();

		Add(root);
		var plist = new List<byte>(Encoding.ASCII.GetBytes("bplist00"));
		var offsets = new List<byte>();
		foreach (var obj in objects)
		{
			offsets.AddRange(BigEndian(plist.Count, 2));
			plist.AddRange(obj);
		}
		long tableOffset = plist.Count;
		plist.AddRange(offsets);
		plist.AddRange(new byte[] { 0, 0, 0, 0, 0, 0, 2, 1 });
		plist.AddRange(BigEndian(objects.Count, 8));
		plist.AddRange(BigEndian(0, 8));
		plist.AddRange(BigEndian(tableOffset, 8));
		return new byte[] { 1 }.Concat(BigEndian(plist.Count, 4)).Concat(plist).ToArray();
	}
}
