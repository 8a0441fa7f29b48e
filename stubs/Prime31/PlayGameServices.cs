// Stand-in for Prime31's Google Play Game Services plugin (namespace Prime31): PlayGameServices,
// GPGManager and the metadata classes. Answers "not signed in": authenticate ends in
// authenticationFailedEvent, no achievement metadata is loaded, and calls that need a player are dropped.
// Unless a test's own call (PlayGameServices.TestSignIn) puts a test player on the device with the game's
// achievements: the game's sign-in then succeeds, and for that player the stand-in keeps what Play Games keeps:
// achievements unlocked or incremented (read back as their metadata), each leaderboard's best score, each event's
// count, and the quests a test has the player accept (TestAcceptQuest). A quest is completed once the game's events
// reach its count since it was accepted; it is reported through questCompletedEvent and, its milestone's reward
// claimed as the plug-in claims it, through questClaimedRewardsForQuestMilestoneEvent, once.
using System;
using System.Collections.Generic;
using System.Linq;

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

		internal static void AuthenticationSucceeded(string playerId) { authenticationSucceededEvent?.Invoke(playerId); }
		internal static void AchievementUnlocked(string achievementId, bool fromIncrement) { unlockAchievementSucceededEvent?.Invoke(achievementId, fromIncrement); }
		internal static void QuestAccepted(GPGQuest quest) { questListLauncherAcceptedQuestEvent?.Invoke(quest); }

		internal static void QuestCompletedAndClaimed(GPGQuest quest)
		{
			questCompletedEvent?.Invoke(quest);
			questClaimedRewardsForQuestMilestoneEvent?.Invoke(quest.currentMilestone);
		}
	}

	public static class PlayGameServices
	{
		private const int StateUnlocked = 0, StateRevealed = 1;

		/// <summary>What Play Games holds for the test player.</summary>
		private class TestPlayer
		{
			public string Id;
			public List<GPGAchievementMetadata> Achievements;
			public Dictionary<string, long> Scores = new Dictionary<string, long>();
			public Dictionary<string, long> Events = new Dictionary<string, long>();
			public List<AcceptedQuest> Quests = new List<AcceptedQuest>();
			public int QuestsAccepted;
		}

		private class AcceptedQuest
		{
			public GPGQuest Quest;
			public string EventId;
			public long Count;
			public long EventsAtStart;
		}

		/// <summary>The player on the device (a test's), and whether the game has signed them in.</summary>
		private static TestPlayer player;
		private static bool signedIn;

		/// <summary>
		/// Test hook: a test player is on the device, whose sign-in Google grants, with the game's achievements (none
		/// unlocked; those named in incrementalSteps take that many steps).
		/// </summary>
		public static void TestSignIn(string playerId, IEnumerable<string> achievementIds, IDictionary<string, int> incrementalSteps = null)
		{
			player = new TestPlayer
			{
				Id = playerId,
				Achievements = achievementIds.Select(id => new GPGAchievementMetadata
				{
					achievementId = id,
					name = id,
					achievementDescription = string.Empty,
					state = StateRevealed,
					numberOfSteps = incrementalSteps != null && incrementalSteps.ContainsKey(id) ? incrementalSteps[id] : 0,
				}).ToList(),
			};
			signedIn = false;
		}

		/// <summary>Test hook: the test player signs out and leaves the device.</summary>
		public static void TestSignOut()
		{
			player = null;
			signedIn = false;
		}

		/// <summary>
		/// Test hook: the signed-in player accepts a quest (as from the quest list): it is completed once the game
		/// sends count more of the event, and its milestone carries the reward data.
		/// </summary>
		public static void TestAcceptQuest(string name, string description, string eventId, int count, string rewardData)
		{
			if (!signedIn)
			{
				NotSignedIn("acceptQuest");
				return;
			}
			string milestoneId = player.Id + "-quest" + (++player.QuestsAccepted);
			var quest = new GPGQuest { name = name, questDescription = description, currentMilestone = new GPGQuestMilestone { questMilestoneId = milestoneId, rewardData = rewardData } };
			player.Quests.Add(new AcceptedQuest { Quest = quest, EventId = eventId, Count = count, EventsAtStart = EventCount(eventId) });
			GPGManager.QuestAccepted(quest);
		}

		public static void authenticate()
		{
			if (player == null)
			{
				GPGManager.AuthenticationFailed("Sign-in failed: Google Play Games services are not available");
				return;
			}
			signedIn = true;
			GPGManager.AuthenticationSucceeded(player.Id);
		}

		public static bool isSignedIn() { return signedIn; }

		/// <summary>Nothing is loaded for a player who is not signed in.</summary>
		public static List<GPGAchievementMetadata> getAllAchievementMetadata()
		{
			if (!signedIn)
				return new List<GPGAchievementMetadata>();
			return player.Achievements.Select(a => new GPGAchievementMetadata
			{
				achievementId = a.achievementId, name = a.name, achievementDescription = a.achievementDescription,
				state = a.state, completedSteps = a.completedSteps, numberOfSteps = a.numberOfSteps, xpValue = a.xpValue,
			}).ToList();
		}

		public static void setAchievementToastSettings(GPGToastPlacement placement, int offset) { }

		/// <summary>Unlocking an achievement already unlocked succeeds again, as Play Games answers it.</summary>
		public static void unlockAchievement(string achievementId, bool showsCompletionNotification)
		{
			var achievement = Achievement("unlockAchievement", achievementId);
			if (achievement == null)
				return;
			achievement.state = StateUnlocked;
			achievement.completedSteps = achievement.numberOfSteps;
			GPGManager.AchievementUnlocked(achievementId, false);
		}

		/// <summary>An increment is reported as an unlock when it reaches the achievement's steps.</summary>
		public static void incrementAchievement(string achievementId, int numSteps)
		{
			var achievement = Achievement("incrementAchievement", achievementId);
			if (achievement == null)
				return;
			if (achievement.numberOfSteps <= 0)
			{
				UnityEngine.Debug.LogWarning("PlayGameServices.incrementAchievement: " + achievementId + " is not incremental");
				return;
			}
			achievement.completedSteps = Math.Min(achievement.numberOfSteps, achievement.completedSteps + Math.Max(0, numSteps));
			if (achievement.completedSteps == achievement.numberOfSteps && achievement.state != StateUnlocked)
			{
				achievement.state = StateUnlocked;
				GPGManager.AchievementUnlocked(achievementId, true);
			}
		}

		/// <summary>Play Games' own screens: nothing is drawn; what they would list is logged.</summary>
		public static void showAchievements()
		{
			if (!signedIn) { NotSignedIn("showAchievements"); return; }
			foreach (var a in player.Achievements)
				UnityEngine.Debug.Log("Achievement " + a.achievementId + ": " + (a.state == StateUnlocked ? "unlocked" : a.completedSteps + "/" + a.numberOfSteps));
		}

		public static void showLeaderboards()
		{
			if (!signedIn) { NotSignedIn("showLeaderboards"); return; }
			foreach (var score in player.Scores)
				UnityEngine.Debug.Log("Leaderboard " + score.Key + ": " + score.Value);
		}

		public static void showQuestList()
		{
			if (!signedIn) { NotSignedIn("showQuestList"); return; }
			foreach (var q in player.Quests)
				UnityEngine.Debug.Log("Quest " + q.Quest.name + ": " + (EventCount(q.EventId) - q.EventsAtStart) + "/" + q.Count);
		}

		/// <summary>A leaderboard keeps the player's best score.</summary>
		public static void submitScore(string leaderboardId, long score, string scoreTag)
		{
			if (!signedIn) { NotSignedIn("submitScore"); return; }
			long best;
			if (!player.Scores.TryGetValue(leaderboardId, out best) || score > best)
				player.Scores[leaderboardId] = score;
		}

		/// <summary>The event's count grows; each accepted quest on it that reaches its count is completed.</summary>
		public static void incrementEvent(string eventId, int steps)
		{
			if (!signedIn) { NotSignedIn("incrementEvent"); return; }
			player.Events[eventId] = EventCount(eventId) + steps;
			foreach (var quest in player.Quests.Where(q => q.EventId == eventId && EventCount(eventId) - q.EventsAtStart >= q.Count).ToList())
			{
				player.Quests.Remove(quest);
				GPGManager.QuestCompletedAndClaimed(quest.Quest);
			}
		}

		private static long EventCount(string eventId)
		{
			long count;
			return player.Events.TryGetValue(eventId, out count) ? count : 0;
		}

		private static GPGAchievementMetadata Achievement(string call, string achievementId)
		{
			if (!signedIn)
			{
				NotSignedIn(call);
				return null;
			}
			var achievement = player.Achievements.FirstOrDefault(a => a.achievementId == achievementId);
			if (achievement == null)
				UnityEngine.Debug.LogWarning("PlayGameServices." + call + ": no achievement " + achievementId);
			return achievement;
		}

		private static void NotSignedIn(string call)
		{
			UnityEngine.Debug.LogWarning("PlayGameServices." + call + ": not signed in");
		}
	}
}
