using Rebar.Util;

/// <summary>
/// Sets up, once at start, the banners that report game-service events over the game (the
/// team-play points banner, a completed quest, an earned achievement); they show only while
/// BannerOverlays.AllowBanners is set.
/// </summary>
public static class GameServicesBannerDisplayer
{
	private static bool initialized;
	/// <summary>The quest and achievement banners, held while banners are not allowed.</summary>
	private static readonly MessageQueue Banners = new MessageQueue(MessageQueue.GameMessagePriority);

	public static void Initialize()
	{
		if (initialized)
			return;
		initialized = true;
		TeamPlayPointsContributedBanner.Initialize();
		NotificationCenter.DefaultCenter.AddObserver(note => {
			var quest = (QuestEventArgs)note.UserInfo[GameQuests.QuestKey];
			Banners.QueueMessage(new DialogMessage(quest.Name, "Quest Complete", "OK", null));
		}, GameQuests.QuestCompletedNotification, null, false);
		NotificationCenter.DefaultCenter.AddObserver(note => {
			var achievement = note.UserInfo[GameAchievements.MetadataKey] as AchievementMetadata;
			var award = (GameAchievements.AchievementAward)note.UserInfo[GameAchievements.AwardKey];
			Banners.QueueMessage(new DialogMessage(achievement != null ? achievement.Name : award.ID, "Achievement Unlocked", "OK", null));
		}, GameAchievements.AchievementEarnedNotification, null, false);
		BannerOverlays.AllowBannersChanged += () => Banners.Disabled = !BannerOverlays.AllowBanners;
	}
}
