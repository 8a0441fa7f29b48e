using Rebar.Util;

/// <summary>
/// What one player did in one period of a target smash game: the period's stats, built up from
/// the gameplay events applied to it.
/// </summary>
public abstract class PlayerPeriodInfo
{
	public readonly PeriodStats Stats = new PeriodStats();

	public virtual int Score { get { return Stats.Score; } }

	public int CurrentStreakLength { get { return Stats.CurrentStreakLength; } }

	public virtual void AddGameplayEvent(GameplayEvent gameplayEvent)
	{
		gameplayEvent.UpdateGameState(Stats);
	}

	/// <summary>Publishes the period's figures under the prefix, e.g. "Period.0.Score".</summary>
	public void SetEvaluatorVariables(string prefix, EvaluatorVariables variables)
	{
		variables.SetVariable(prefix + "Score", (VariableValue)Score);
		variables.SetVariable(prefix + "Streak", (VariableValue)Stats.CurrentStreakLength);
		variables.SetVariable(prefix + "LongestStreak", (VariableValue)Stats.LongestStreakLength);
		variables.SetVariable(prefix + "BestSingleShot", (VariableValue)Stats.BestSingleShot);
		variables.SetVariable(prefix + "BestMultiplier", (VariableValue)Stats.BestMultiplier);
		variables.SetVariable(prefix + "ShotsTaken", (VariableValue)Stats.ShotsTaken);
		variables.SetVariable(prefix + "ShotsMade", (VariableValue)Stats.ShotsMade);
		variables.SetVariable(prefix + "TargetsBroken", (VariableValue)Stats.TargetsBroken);
		variables.SetVariable(prefix + "HadFire", (VariableValue)(Stats.HadFire ? 1 : 0));
	}
}
