/*
 * Edits a save's player level, experience, difficulty multiplier and per-skill points every frame.
 * Each value is shown as a coarse level slider plus a fine slider for progress inside that level.
 * Moving the level snaps the total to the start of the new level, and the fine slider then sets
 * the offset from that start. Unlike the sibling screens, it draws the base controls first.
 */
using Rebar.Util;
using UnityEngine;

public class DesignConsoleBrowsePlayerAttributeDataScreen : DesignConsoleScreen
{
    private SaveGame SaveGame;

    public DesignConsoleBrowsePlayerAttributeDataScreen(SaveGame saveGame) : base("Experience Data")
    {
        this.SaveGame = saveGame;
    }

    public override void OnGUI(DesignConsoleDisplayer displayer)
    {
        base.OnGUI(displayer);

        PlayerAttributeData attributes = this.SaveGame.GameData.PlayerAttributes;

        int totalExperience = (int)attributes.Experience;
        DesignConsoleTextControl.DisplayOnce("Total Experience: " + totalExperience);

        int level = ExperienceManager.LevelForExperience(totalExperience);
        int newLevel = (int)DesignConsoleSliderControl.DisplayOnce("Level", 1, 600, level, DesignConsoleSliderControl.IntDisplayer);
        if (newLevel != level)
        {
            // Also updates totalExperience, so the XP slider below starts at 0 in the new level.
            attributes.Experience = totalExperience = ExperienceManager.TotalExperienceForLevel(newLevel);
        }

        int minExperience = ExperienceManager.TotalExperienceForLevel(newLevel);
        // Example: if level 5 starts at 1000 and level 6 at 1500, the XP slider spans 0..499 and a
        // value of 200 stores 1200; Experience is rewritten every frame, even without input.
        int maxExperience = ExperienceManager.TotalExperienceForLevel(newLevel + 1) - 1;
        int newExperience = (int)DesignConsoleSliderControl.DisplayOnce("XP", 0, maxExperience - minExperience,
            totalExperience - minExperience, DesignConsoleSliderControl.IntDisplayer);
        attributes.Experience = minExperience + newExperience;


        attributes.DifficultyModifier = DesignConsoleSliderControl.DisplayOnce("Difficulty Multiplier: ",
            DifficultyModifier.GetMinMultiplier(), DifficultyModifier.GetMaxMultiplier(), attributes.DifficultyModifier, DesignConsoleSliderControl.FloatDisplayer);
        

        foreach (Skill skill in System.Enum.GetValues(typeof(Skill)))
        {
            // totalExperience, level and the min/max variables are reused here for skill points.
            totalExperience = attributes.GetAllocatedSkillPoints(skill);
            DesignConsoleTextControl.DisplayOnce("Total Skill Points Allocated to " + skill + ": " + totalExperience);

            level = SkillManager.GetLevel(skill, totalExperience);
            newLevel = (int)DesignConsoleSliderControl.DisplayOnce(skill + " Level", 0, SkillManager.GetMaxLevel(skill), level, DesignConsoleSliderControl.IntDisplayer);
            if (newLevel != level)
            {
                attributes.SetAllocatedSkillPoints(skill, totalExperience = SkillManager.GetSkillPointsForLevel(skill, newLevel), this.SaveGame);
            }

            minExperience = SkillManager.GetSkillPointsForLevel(skill, newLevel);
            maxExperience = SkillManager.GetSkillPointsForLevel(skill, newLevel + 1) - 1;

            // The fine slider is skipped when the span to the next level is empty or negative.
            if (minExperience < maxExperience)
            {
                newExperience = Mathf.RoundToInt(DesignConsoleSliderControl.DisplayOnce("Towards Next Level", 0, maxExperience - minExperience,
                    totalExperience - minExperience, DesignConsoleSliderControl.IntDisplayer));
                attributes.SetAllocatedSkillPoints(skill, minExperience + newExperience, this.SaveGame);
            }
        }
    }
}
