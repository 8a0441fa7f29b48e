/*
 * Relays Play Games quest callbacks as QuestAccepted and QuestCompleted events. A completed quest
 * is held in unreportedQuests under its current milestone id. QuestCompleted is raised only when
 * the rewards for that milestone are claimed, so claiming a reward without a prior completion
 * callback only logs a warning.
 */
using System;
using System.Collections.Generic;

using Prime31;
using UnityEngine;

public static class QuestsManager
{
	/// <summary>
	/// Keyed by milestone id; a second completion for the same milestone replaces the stored quest.
	/// </summary>
	private static Dictionary<string, GPGQuest> unreportedQuests = new Dictionary<string, GPGQuest>();

	public static event EventHandler<QuestEventArgs> QuestAccepted;
	public static event EventHandler<QuestEventArgs> QuestCompleted;

	static QuestsManager()
	{
		GPGManager.questListLauncherAcceptedQuestEvent += OnQuestAccepted;
		GPGManager.questClaimedRewardsForQuestMilestoneEvent += OnQuestClaimedRewards;
		GPGManager.questCompletedEvent += OnQuestCompleted;
	}

	private static void OnQuestAccepted(GPGQuest quest)
	{
		var evt = QuestAccepted;
		if (evt != null)
		{
			// A static class has no instance, so the type object is passed as the sender.
			evt(typeof(QuestsManager), new QuestEventArgs(quest.name, quest.questDescription, quest.currentMilestone.rewardData));
		}
	}

	private static void OnQuestClaimedRewards(GPGQuestMilestone milestone)
	{
		GPGQuest quest;
		if (unreportedQuests.TryGetValue(milestone.questMilestoneId, out quest))
		{
			// Removing the entry first means a repeated claim for the same milestone raises
			// QuestCompleted only once; later claims log the warning.
			unreportedQuests.Remove(milestone.questMilestoneId);
			ReportQuestCompletion(quest);
		}
		else
		{
			Debug.LogWarning("Not claiming quest reward because the quest was not finished");
		}
	}

	private static void OnQuestCompleted(GPGQuest quest)
	{
		unreportedQuests[quest.currentMilestone.questMilestoneId] = quest;
	}

	private static void ReportQuestCompletion(GPGQuest quest)
	{
		var evt = QuestCompleted;
		if (evt != null)
		{
			evt(typeof(QuestsManager), new QuestEventArgs(quest.name, quest.questDescription, quest.currentMilestone.rewardData));
		}
	}

	public static bool IsSupported
	{
		get {
			return true;
		}
	}

	public static void IncrementEvent(string eventId, int steps)
	{
		if (GameServices.IsLoggedIn())
		{
			PlayGameServices.incrementEvent(eventId, steps);
		}
	}

	public static void ShowQuests()
	{
		if (GameServices.IsLoggedIn())
		{
			PlayGameServices.showQuestList();
		}
	}
}

public sealed class QuestEventArgs : EventArgs
{
	public readonly string Name;
	public readonly string Description;
	public readonly string AwardData;

	public QuestEventArgs(string name, string description, string awardData)
	{
		Name = name;
		Description = description;
		AwardData = awardData;
	}
}
