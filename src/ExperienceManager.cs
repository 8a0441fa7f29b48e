/*
 * Converts experience to player level on a triangular curve. Reaching level L takes 910 × L(L−1)/2
 * total experience, and levels are capped at 600.
 */
using UnityEngine;

using Rebar.Util;

public class ExperienceManager
{
	private const int LevelExperienceMultiplier = 910;
	private const int MaxLevel = 600;
	public static int LevelForExperience(int experience)
	{
		// For example, 2730 experience gives 2730/910 = 3, whose triangle index is 2, so the level
		// is 3. This matches TotalExperienceForLevel(3) = 2730.
		return Mathf.Min(TriangleNumberIndex(experience / LevelExperienceMultiplier) + 1, MaxLevel);
	}

	private static int TriangleNumberIndex(int n)
	{
		return (int)((Mathf.Sqrt(1 + 8 * n) - 1) / 2);
	}

	public static float CurrentLevelProgressForExperience(int experience)
	{
		int level = LevelForExperience(experience);
		if(level < MaxLevel)
		{
			int currentLevelMinExperience = TotalExperienceForLevel(level);
			int currentLevelMaxExperience = TotalExperienceForLevel(level + 1);

			int diff = currentLevelMaxExperience - currentLevelMinExperience;
			int exp = experience - currentLevelMinExperience;
			return (float)exp / (float)diff;
		}
		else
		{
			// At the level cap, progress is reported as 0 rather than as a full bar.
			return 0;
		}
	}

	public static int TotalExperienceForLevel(int level)
	{
		return LevelExperienceMultiplier * ((level * (level - 1)) / 2);
	}
}
