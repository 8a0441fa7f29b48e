using PlayerHost;
using Rebar.Sauron;
using Rebar.Util;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>J26: local notifications, the ratings prompt's rule, the inbox and the push switch, as the game's start sets them up (the version check: ServerTests).</summary>
public class NoticesTests : EngineTest
{
	[Fact]
	public void LocalNotificationsAreScheduledWhileTheGameIsAwayAndCancelledOnItsReturn()
	{
		Start();   // the legal scene's initialization holds them
		EngineHost.SetPaused(true);
		var scheduled = LocalNotificationManager.ScheduledNotifications;
		Assert.Contains(scheduled, n => n.Body == "Play your first game!");   // a player who has not played the tutorial
		Assert.All(scheduled, n => Assert.True(n.FireDate > DateTime.Now));

		EngineHost.SetPaused(false);
		Assert.Empty(LocalNotificationManager.ScheduledNotifications);
	}

	[Fact]
	public void RatingsPromptWaitsForTwentyMinutesOfPlayUnlessForced()
	{
		GameScenes.Register();
		Assert.True(GameScenes.StartToMainMenu());   // the main menu asks for the prompt
		EngineHost.RunFrames(5);
		Assert.Null(Object.FindObjectOfType<RatingsPromptController>());

		RatingsPromptManager.Instance.ShowRatingsPromptMessage(true);   // the design console's "show now"
		EngineHost.RunFrames(2);
		Assert.NotNull(Object.FindObjectOfType<RatingsPromptController>());
		Tap.On("LoveIt");   // the player likes the game; asked to rate it, later
		Tap.On("Later");
		Assert.Null(Object.FindObjectOfType<RatingsPromptController>());
	}

	[Fact]
	public void InboxCountsUnreadMessagesAndKeepsTheReadOnesForTheNextRun()
	{
		// The inbox as the game keeps the server's last list: message 1 already read.
		string path = Path.Combine(DataFolder, "Inbox", "messages.json");
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		File.WriteAllText(path, "{\"messages\": [{\"messageID\": 1, \"title\": \"Welcome\"}, {\"messageID\": 2, \"title\": \"New season\"}], \"read\": \"1\"}");
		var opener = Start().InboxDisplayer;
		Assert.Equal("1", opener.UnreadMessageDisplay.Text);
		Assert.True(opener.UnreadMessageCounter.activeSelf);

		Tap.On("inbox_hitarea");   // the player opens the inbox: it shows the messages
		EngineHost.RunFrames(5);
		Restart();
		opener = Start().InboxDisplayer;
		Assert.Equal(0, InboxManager.Instance.CountUnreadMessages());
		Assert.Equal(2, InboxManager.Instance.GetAvailableMessages().Count);
		Assert.False(opener.UnreadMessageCounter.activeSelf);
	}

	[Fact]
	public void InboxPushSwitchTellsTheServerToUnregisterUntilItIsOnAgain()
	{
		Start();
		Tap.On("inbox_hitarea");
		EngineHost.RunFrames(5);
		var inbox = Object.FindObjectOfType<InboxDisplayer>();
		Assert.True(inbox.PushNotifications.Selected);

		Dictionary<string, string> Switch(bool on)
		{
			inbox.PushNotifications.Click();
			Assert.Equal(on, inbox.PushNotifications.Selected);
			EngineHost.RunFrames(60);   // taken after a second
			var parameters = new Dictionary<string, string>();
			Rebar.Analytics.RequestParameters.Instance.GetParametersForServer(false, false, parameters, Rebar.Analytics.ConcreteAnalytics.GetAppInstanceManager(), out _, true);
			return parameters;
		}
		Assert.Equal("true", Switch(false)["unregisterSNS"]);
		Assert.False(PushManager.Instance.ArePushesEnabled());
		Assert.DoesNotContain("unregisterSNS", Switch(true).Keys);
		Assert.True(PushManager.Instance.ArePushesEnabled());
	}
}
