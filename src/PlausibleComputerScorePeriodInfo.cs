using UnityEngine;

/// <summary>
/// The computer opponent's period: a score picked before the game, which builds up over the
/// period's clock as if it were being shot.
/// </summary>
public class PlausibleComputerScorePeriodInfo : PlayerPeriodInfo
{
	private readonly int score;

	public PlausibleComputerScorePeriodInfo(int score)
	{
		this.score = score;
	}

	public override int Score { get { return score; } }

	/// <summary>The part of the score reached after the given seconds of the period.</summary>
	public int GetScoreAtTime(float timeElapsed)
	{
		float periodLength = GameplayConfigurationConstants.Instance.TimeAllowed;
		float fraction = periodLength > 0f ? Mathf.Clamp01(timeElapsed / periodLength) : 1f;
		return Mathf.RoundToInt(score * fraction);
	}
}
