using System;
using System.Collections.Generic;

using Prime31;
using Rebar.Util;
using UnityEngine;

/// <summary>
/// Wraps the games service's achievement calls and only raises AchievementUnlocked for unlocks that
/// this session asked for.
/// </summary>
public static class AchievementsManager
{
	/// <summary>
	/// Cache of metadata keyed by achievement ID, built lazily and reset to null after each
	/// successful sign-in so the next read fetches fresh state.
	/// </summary>
	private static Dictionary<string, AchievementMetadata> nativeAchievements;

	public static event Action<string> AchievementUnlocked;

	// With the payout change it's possible to get the "unlock" callback even if the achievement was unlocked on a
	// different device, so we wait to receive the callback for every achievement marked as unlocked before we
	// notify anyone about any achievements that were unlocked this time around.
	private static HashSet<string> achievementsAllowedToUnlock = new HashSet<string>();

    /// <summary>
    /// Fires for every unlock callback, including increments that reached their goal; filtering
    /// happens in AchievementUnlockComplete.
    /// </summary>
    private static Action<string, bool> onUnlockAchievementSucceeded = new Action<string, bool>(( id, fromIncrement) => {
         AchievementUnlockComplete(id);
    });
		
    /// <summary>
    /// Dropping the cache here makes the next lookup reload metadata for the account that just
    /// signed in.
    /// </summary>
    private static Action<string> onAuthenticationSucceeded = new Action<string>((str) => {
        nativeAchievements = null;
    });

    static AchievementsManager()
	{
		GPGManager.unlockAchievementSucceededEvent += onUnlockAchievementSucceeded;

		GPGManager.authenticationSucceededEvent += onAuthenticationSucceeded;
	}

	/// <summary>
	/// An achievement with metadata is reported only when it is marked Completed and was requested
	/// through UnlockAchievement or a final increment here. An ID with no metadata is still
	/// reported, after a log line.
	/// </summary>
	private static void AchievementUnlockComplete(string achievementID)
	{
		AchievementMetadata metadata = GetAchievementMetadata().Get(achievementID, (AchievementMetadata)null);
		if (metadata != null)
		{
			if (!metadata.Completed || !achievementsAllowedToUnlock.Contains(achievementID))
			{
				return;
			}
		}
		else
		{
			Debug.Log("No metadata loaded for achievement " + achievementID);
		}

        Action<string> e = AchievementUnlocked;
        if ( null != e ) {
            e( achievementID );
        }
			
	}

	/// <summary>
	/// Built only once per cache reset; a repeated ID in the native list keeps the last entry.
	/// </summary>
	private static Dictionary<string, AchievementMetadata> GetAchievementMetadata()
	{
		if (nativeAchievements == null)
		{
			nativeAchievements = new Dictionary<string, AchievementMetadata>();

			List<GPGAchievementMetadata> metadata = PlayGameServices.getAllAchievementMetadata();
			foreach (GPGAchievementMetadata m in metadata)
			{
				nativeAchievements[m.achievementId] = new AchievementMetadata(m);
			}
		}
		return nativeAchievements;
	}

	public static AchievementMetadata GetMetadata(string achievementID)
	{
		return GetAchievementMetadata().Get(achievementID, (AchievementMetadata)null);
	}

	/// <summary>
	/// Skips the call when metadata is missing or already completed, so a repeated call sends
	/// nothing. Completed is set before the request is made.
	/// </summary>
	public static void UnlockAchievementOnce(string achievementID)
	{
		if (GameServices.IsLoggedIn())
		{
			AchievementMetadata metadata = GetMetadata(achievementID);
			if (metadata != null && !metadata.Completed)
			{
				metadata.Completed = true;
				UnlockAchievement(achievementID);
			}
		}
	}

	/// <summary>
	/// Unlike UnlockAchievementOnce, this always sends the request while signed in, even if
	/// metadata is missing or already completed.
	/// </summary>
	public static void UnlockAchievement(string achievementID)
	{
		if (GameServices.IsLoggedIn())
		{
			AchievementMetadata metadata = GetMetadata(achievementID);
			if (metadata != null)
			{
				metadata.Completed = true;
				achievementsAllowedToUnlock.Add(achievementID);
			}

			PlayGameServices.unlockAchievement(achievementID, true);
		}
	}

	/// <summary>
	/// stepsToAdd is what gets sent; totalSteps and maxSteps only decide whether this increment
	/// counts as the local unlock. For example, 9 + 1 with a maximum of 10 marks it completed.
	/// </summary>
	public static void SetOrIncrementAchievementProgress(string achievementID, int stepsToAdd, int totalSteps, int maxSteps)
	{
		if (GameServices.IsLoggedIn())
		{
			AchievementMetadata metadata = GetMetadata(achievementID);

			if (metadata != null && totalSteps >= maxSteps)
			{
				metadata.Completed = true;
				achievementsAllowedToUnlock.Add(achievementID);
			}

			PlayGameServices.incrementAchievement(achievementID, stepsToAdd);
		}
	}

	// The achievement banners get in the way with some of our UI elements,
	// and there's no way to remove them, so we set them at the bottom instead.
	public static void MoveBannersToBottom()
	{
		PlayGameServices.setAchievementToastSettings(GPGToastPlacement.Bottom, 20);
	}

	public static void ShowAchievements()
	{
		if (GameServices.IsLoggedIn())
		{
			PlayGameServices.showAchievements();
		}
	}
}

public sealed class AchievementMetadata
{
	private const int AchievementStateUnlocked = 0;

	public AchievementMetadata(string achievementID, string name, string description, int points, float percentComplete)
	{
		AchievementID = achievementID;
		Name = name;
		Description = description;
		Points = points;
		Completed = percentComplete >= 100.0f;
		PercentComplete = percentComplete;
	}

	public AchievementMetadata(GPGAchievementMetadata native)
	{
		AchievementID = native.achievementId;
		Name = native.name;
		Description = native.achievementDescription;
		// Having the "Unlocked - xx pts" be different than what you get out of the game is confusing,
		// and it is most likely just flavor text anyway, so let's make our UI consistent
		Points = (int)(native.xpValue / 100);
		// The native state value 0 means unlocked.
		Completed = (native.state == AchievementStateUnlocked);
		// Incremental achievements get a percentage from their steps, for example 3 of 4 steps
		// gives 75. Other achievements are either 0 or 100.
		if (native.numberOfSteps > 0)
		{
			PercentComplete = 100.0f * native.completedSteps / native.numberOfSteps;
		}
		else
		{
			PercentComplete = Completed ? 100 : 0;
		}
	}

	public string AchievementID { get; private set; }

	public string Name { get; private set; }

	public string Description { get; private set; }

	public int Points { get; private set; }

	public bool Completed { get; set; }

	public float PercentComplete { get; set; }
}
