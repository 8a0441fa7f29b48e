/// <summary>
/// Records one shot and applies it to period stats. UpdateGameState updates bottle and target
/// counts and the streaks, builds a score from each broken target's value times the earned
/// multiplier, and updates the shot counters.
/// </summary>
[System.Serializable]
public class ShotInfo : GameplayEvent
{
  public ShotLocation Location;

	public bool ScoredGoal;

	public bool ThroughGoaliesLegs;

	public System.Collections.Generic.List<BreakTargetEvent> TargetsBroken = new System.Collections.Generic.List<BreakTargetEvent>();

	public ShotType ShotType { get; set; }

	public Stick Stick { get; set; }

	public int ShotPower
	{
		get
		{
			// Stick power plus 1 for a slap shot, or 0 for other shot types.
			return this.Stick.Power + this.ShotType.GetPower();
		}
	}

	public override void UpdateGameState(PeriodStats stats)
	{
		int multiplier = 0;
		bool brokeWaterBottle = false;
		foreach (BreakTargetEvent brokenTarget in this.TargetsBroken)
		{
			if (brokenTarget.Target.Type.Style == TargetStyle.WaterBottle)
			{
				brokeWaterBottle = true;
				stats.WaterBottlesBroken++;
				// Cancels one count of the later TargetsBroken addition, so the first water bottle
				// counts as a bottle rather than a target; the break means only one bottle is
				// counted.
				stats.TargetsBroken--;
				break;
			}
		}
		if (this.TargetsBroken.Count > 0)
		{
			stats.CurrentTargetStreakLength += this.TargetsBroken.Count;
		}
		else
		{
			stats.CurrentTargetStreakLength = 0;
		}
		int score = 0;
		stats.TargetsBroken += this.TargetsBroken.Count;
		if (this.ScoredGoal || brokeWaterBottle)
		{
			// Example: streak 2 at an X3 spot with adjustment 0 gives (2+1)*3 = 9; the adjusted
			// spot factor is clamped to 1..5.
			stats.CurrentMultiplier = (stats.CurrentStreakLength + 1) * ShotLocation.ClampMultiplier(this.Location.Style.GetMultiplier() + stats.MultiplierAdjustment);
			multiplier = stats.EffectiveMultiplier;
			stats.CurrentStreakLength++;
		}
		else
		{
			// multiplier stays 0 on this path, so broken targets add no score.
			stats.BreakStreak();
		}
		bool hitNegativeTarget = false;
		bool brokeStreak = false;
		foreach (BreakTargetEvent brokenTarget in this.TargetsBroken)
		{
			int value = brokenTarget.Target.Type.GetValue(this.ShotPower);
			if (value != 0)
			{
				score += value * multiplier;
				if (value < 0)
				{
					hitNegativeTarget = true;
				}
			}
			float timeValue = brokenTarget.Target.Type.TimeValue;
			if (timeValue != 0f)
			{
				stats.AddTime(brokenTarget.Time, timeValue);
			}
			if (brokenTarget.Target.Type.BreakStreak)
			{
				stats.BreakStreak();
				// Marks the shot as not made, even though the streak was already extended above.
				brokeStreak = true;
			}
			if (brokenTarget.Target.Type.ActivateShield)
			{
				stats.UpgradeArmor(PeriodStats.ArmorType.PerkArmor);
			}
		}
		// A negative-value target cancels the base award, which equals the multiplier.
		if (!hitNegativeTarget)
		{
			score += multiplier;
		}
		stats.ShotScored(score);
		stats.ShotsTaken++;
		if (this.ScoredGoal || brokeWaterBottle)
		{
			if (!brokeStreak)
			{
				stats.ShotsMade++;
			}
		}
		if (this.ThroughGoaliesLegs)
		{
			stats.FiveHolesScored++;
		}
	}
}
