using Facebook.Unity;
using PlayerHost;
using Rebar.Saving;
using Rebar.Sauron;
using Rebar.Util;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>J4's data recovery and J29's house ads through the Sauron stand-in: the game's uploads, downloads and ad lists.</summary>
public class SauronServerTests : EngineTest
{
	/// <summary>The dialog shown with that title (the game shows titles in capitals).</summary>
	static Dialog Shown(string title) => Object.FindObjectsOfType<Dialog>().LastOrDefault(d => d.TitleText == title.ToUpper() && !d.Dismissed);

	[Theory, InlineData(1), InlineData(0)]
	public void ContactUploadsTheSaveWhoseRecoveryLinkBringsTheConflictWhereEitherGameIsKept(int keep)
	{
		Start();
		try
		{
			// the player signs in (recovery data belongs to an account) and plays
			FB.TestLogIn("1001", "Test Skater", null, DateTime.Now.AddDays(1));
			SocialTests.SignInToFacebook();
			var manager = TelratraSaveManager.Instance;
			manager.CurrentSaveGame.Currency.Basic.AwardInGame(900);
			int uploaded = manager.CurrentSaveGame.Currency.Basic.Balance;

			// the inbox's Contact sends the save; the server keeps it and would send its recovery link
			Tap.On("inbox_hitarea");
			EngineHost.RunFrames(5);
			Tap.On("Contact");
			Assert.True(EngineHost.RunUntil(() => GameScenes.SauronServer.LastRecoveryLink != null, 100));
			string link = GameScenes.SauronServer.LastRecoveryLink;
			manager.CurrentSaveGame.Currency.Basic.AwardInGame(250);
			int local = manager.CurrentSaveGame.Currency.Basic.Balance;
			manager.SaveData();

			// the game opened with the link downloads the data and asks which game to keep
			Restart(link);
			GameScenes.Register();
			EngineHost.LoadFirstScene(GameScenes.FirstScene);
			Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<ConflictSceneController>() != null, 1000));
			Assert.Equal("DATA RECOVERY", Object.FindObjectOfType<ConflictSceneController>().Title.Text);
			var conflict = Object.FindObjectOfType<ConflictSceneController>();
			Tap.On("button_keep", keep == 1 ? conflict.RemoteDisplayer : conflict.LocalDisplayer);
			if (keep == 0)   // "You are keeping your local game and discarding the recovery data. ... Are you sure?"
			{
				Assert.True(EngineHost.RunUntil(() => Shown("Are you sure?") != null, 100));
				Tap.On("Button0", Shown("Are you sure?"));
			}
			Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<MainMenuSceneController>() != null, 300));
			Assert.Equal(keep == 1 ? uploaded : local, Object.FindObjectOfType<MainMenuSceneController>().SaveGame.Currency.Basic.Balance);
			Assert.Empty(exceptions);
		}
		finally
		{
			IdentityProviderFacebook.Instance.Logout(null);
			FB.LogOut();
		}
	}

	[Fact]
	public void ARecoveryLinkWhoseKeyTheServerDoesNotHoldShowsNoData()
	{
		EngineHost.LaunchURL = GameServers.SauronServer.RecoveryLinkFormat + "0123456789abcdef";
		EndGameRun();   // the run starts with the link
		Start();
		Assert.True(EngineHost.RunUntil(() => Shown("No Data") != null, 300));
		Assert.Equal("The game data you are trying to load does not exist or is expired.", Shown("No Data").Message);
		Assert.Empty(exceptions);
	}

	[Theory, InlineData(false, "No available ad inventory"), InlineData(true, "503 Service Unavailable")]
	public void TheHouseAdBetweenGamesEndsInItsLoadFailure(bool listRequestFails, string reason)
	{
		var failures = new List<string>();
		var observer = NotificationCenter.DefaultCenter.AddObserver(
			n => failures.Add(((AdAdapter)n.Sender).Type + ": " + n.UserInfo[AdAdapter.FailureReasonKey]), AdAdapter.AdapterFailedToLoadNotification);
		try
		{
			GameScenes.Register();
			var sauron = GameScenes.SauronServer;
			if (listRequestFails)   // Sauron answers all but the house ads' list
				EngineHost.RegisterHost(Sauron.HostName, (url, body) => url.EndsWith("/concreteAd") ? (503, new byte[0]) : sauron.Answer(url, body));
			Assert.True(GameScenes.StartToMainMenu());
			// the ad point between games tries AdMob, then the house ad
			Assert.True(EngineHost.RunUntil(() => failures.Contains("ConcreteAdInterstitial: " + reason), 300), string.Join("; ", failures));
			Assert.Equal("AdMobInterstitial: No fill", failures[0]);
			Assert.Empty(exceptions);
		}
		finally
		{
			NotificationCenter.DefaultCenter.RemoveObserver(observer);
		}
	}
}
