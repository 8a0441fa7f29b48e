/// <summary>
/// ArmorHitEvent strips any armor short of UnbreakableArmor from the period stats and counts one
/// more checked defenseman; BreakTargetEvent pairs a target with a time.
/// </summary>
public class ArmorHitEvent : GameplayEvent
{
    public override void UpdateGameState(PeriodStats stats)
    {
        if (stats.Armor != PeriodStats.ArmorType.UnbreakableArmor) {
            stats.Armor = PeriodStats.ArmorType.NoArmor;
        }
        stats.CheckedDefensemen++;
    }
}

public class BreakTargetEvent
{
    public Target Target;
    public float Time;

    public BreakTargetEvent(Target target, float time)
    {
        this.Target = target;
        Time = time;
    }
}
