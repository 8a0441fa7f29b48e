using PlayerHost;
using Rebar.Sauron;
using Rebar.Util;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>J26: local notifications and the ratings prompt's rule, as the game's start sets them up.</summary>
public class NoticesTests : EngineTest
{
	[Fact]
	public void LocalNotificationsAreScheduledWhileTheGameIsAwayAndCancelledOnItsReturn()
	{
		new TelratraSaveManager(false);
		var notifications = new GameObject("Initialization").AddComponent<TelratraLocalNotifications>();
		notifications.SendMessage("DoInitialization");   // as InitializationScript does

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
	}
}
