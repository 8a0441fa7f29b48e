using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Bonus game "Hot Shot": the hardest shot that goes in counts; the configuration's "speeds" say
/// which prize a speed earns.
/// </summary>
public class HardestShotGame : BonusGame
{
	public HardestShotGame(SaveGame saveGame)
		: base(saveGame, BonusGame.Kind.HardestShot, "hardestShot")
	{
	}

	/// <summary>Speed of the hardest shot scored so far.</summary>
	public float HardestShot { get; private set; }

	public override void Scored(Dictionary<string, object> userInfo)
	{
		if (!ShotJudged) {
			HardestShot = Mathf.Max(HardestShot, LastShotSpeed);
		}
		base.Scored(userInfo);
	}

	public override BonusGamePrize Prize { get { return PrizeForProgress("speeds", HardestShot); } }

	public override bool Won { get { return Prize != null; } }
}
