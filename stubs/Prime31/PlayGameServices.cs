// Stand-in for Prime31's Google Play Game Services plugin (namespace Prime31): PlayGameServices,
// GPGManager and the metadata classes. Answers "not signed in": authenticate ends in
// authenticationFailedEvent, no achievement metadata is loaded, and calls that need a player are dropped.
using System;
using System.Collections.Generic;

namespace Prime31
{
	public enum GPGToastPlacement { Top, Bottom, Center }

	public class GPGAchievementMetadata
	{
		public string achievementId;
		public string name;
		public string achievementDescription;
		public int state;
		public int completedSteps;
		public int numberOfSteps;
		public long xpValue;
	}

	public class GPGQuestMilestone
	{
		public string questMilestoneId;
		public string rewardData;
	}

	public class GPGQuest
	{
		public string name;
		public string questDescription;
		public GPGQuestMilestone currentMilestone;
	}

	public static class GPGManager
	{
		public static event Action<string> authenticationSucceededEvent;
		public static event Action<string> authenticationFailedEvent;
		public static event Action<string, bool> unlockAchievementSucceededEvent;
		public static event Action<GPGQuest> questListLauncherAcceptedQuestEvent;
		public static event Action<GPGQuest> questCompletedEvent;
		public static event Action<GPGQuestMilestone> questClaimedRewardsForQuestMilestoneEvent;

		internal static void AuthenticationFailed(string error)
		{
			var e = authenticationFailedEvent;
			if (e != null)
				e(error);
		}
	}

	public static class PlayGameServices
	{
		public static void authenticate()
		{
			GPGManager.AuthenticationFailed("Sign-in failed: Google Play Games services are not available");
		}

		public static bool isSignedIn() { return false; }

		/// <summary>Nothing is loaded for a player who is not signed in.</summary>
		public static List<GPGAchievementMetadata> getAllAchievementMetadata() { return new List<GPGAchievementMetadata>(); }

		public static void setAchievementToastSettings(GPGToastPlacement placement, int offset) { }

		public static void unlockAchievement(string achievementId, bool showsCompletionNotification) { NotSignedIn("unlockAchievement"); }
		public static void incrementAchievement(string achievementId, int numSteps) { NotSignedIn("incrementAchievement"); }
		public static void showAchievements() { NotSignedIn("showAchievements"); }
		public static void showLeaderboards() { NotSignedIn("showLeaderboards"); }
		public static void showQuestList() { NotSignedIn("showQuestList"); }
		public static void submitScore(string leaderboardId, long score, string scoreTag) { NotSignedIn("submitScore"); }
		public static void incrementEvent(string eventId, int steps) { NotSignedIn("incrementEvent"); }

		private static void NotSignedIn(string call)
		{
			UnityEngine.Debug.LogWarning("PlayGameServices." + call + ": not signed in");
		}
	}
}
