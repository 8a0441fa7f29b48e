using Rebar.Ui;
using UnityEngine;

/// <summary>
/// One skill in the locker room: shows the skill's level and its progress towards the top level,
/// and a click (the OnClick message of its button) puts one of the player's skill points into it.
/// </summary>
public class SkillBar : MonoBehaviour
{
    public Skill Skill;
    public ProgressBar Bar;
    public TextBox LevelText;

    public SaveGame SaveGame { get; set; }

    private void Update()
    {
        if (SaveGame == null) return;
        int points = SaveGame.GameData.PlayerAttributes.GetAllocatedSkillPoints(Skill);
        if (Bar != null)
        {
            Bar.Progress = (float)points / SkillManager.GetSkillPointsForLevel(Skill, SkillManager.GetMaxLevel(Skill));
        }
        if (LevelText != null)
        {
            LevelText.Text = SkillManager.GetLevel(Skill, points).ToString();
        }
    }

    /// <summary>
    /// Spends one skill point from the inventory on this skill; nothing happens without a point
    /// to spend or once the skill holds the points of its top level.
    /// </summary>
    private void OnClick()
    {
        if (SaveGame == null) return;
        PlayerAttributeData attributes = SaveGame.GameData.PlayerAttributes;
        int points = attributes.GetAllocatedSkillPoints(Skill);
        if (points >= SkillManager.GetSkillPointsForLevel(Skill, SkillManager.GetMaxLevel(Skill))) return;
        if (SaveGame.Inventory.Spend(SkillManager.SkillPointInventoryID))
        {
            attributes.SetAllocatedSkillPoints(Skill, points + 1, SaveGame);
        }
    }
}
