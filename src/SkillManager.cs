/// <summary>
/// Maps skill point totals to levels through one ascending threshold table shared by every skill,
/// since the skill argument is never read. Also fetches the skill point inventory and store items
/// by fixed IDs.
/// </summary>
public static class SkillManager {
    public const int SkillPointInventoryID = 9000;
    public const int SkillPointStoreItemID = 9000;
    public const int NumberOfSkills = 3;

    /// <summary>
    /// Entry i is the point total that reaches level i + 1.
    /// </summary>
    private static readonly int[] LevelBoundaries;

    static SkillManager() {
        LevelBoundaries = new int[] { 5, 20, 50, 100, 200 };
    }

    public static InventoryItem SkillPointInventoryItem {
        get {
            return Belvaren.Instance.Inventory.Get<InventoryItem>(SkillPointInventoryID);
        }
    }

    public static StoreItem SkillPointStoreItem {
        get {
            return Belvaren.Instance.Store.Get(SkillPointStoreItemID);
        }
    }

    public static int GetLevel(Skill skill, int points) {
        return ConvertSkillPointsToLevel(points);
    }

    public static int GetSkillPointsForLevel(Skill skill, int level) {
        if (level <= 0)
            return 0;
        // Level 3 gives LevelBoundaries[2] = 50, and levels above 5 clamp to 200.
        if (level <= LevelBoundaries.Length)
            return LevelBoundaries[level - 1];
        return LevelBoundaries[LevelBoundaries.Length - 1];
    }

    public static int GetMaxLevel(Skill skill) {
        return LevelBoundaries.Length;
    }

    private static int ConvertSkillPointsToLevel(int points) {
        // Returns the index of the first threshold not yet reached: 30 points passes 20 but not
        // 50, giving level 2, and 200 or more gives 5.
        for (int i = 0; i < LevelBoundaries.Length; ++i) {
            if (points < LevelBoundaries[i])
                return i;
        }
        return LevelBoundaries.Length;
    }
}
