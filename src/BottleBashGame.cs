using System.Collections.Generic;
using Rebar.Util;

/// <summary>
/// Bonus game "Bottle Bash": every shot that hits a water bottle counts; the configuration's
/// "bottles" say which prize a count earns.
/// </summary>
public class BottleBashGame : BonusGame
{
	public BottleBashGame(SaveGame saveGame)
		: base(saveGame, BonusGame.Kind.BottleBash, "bottleBash")
	{
	}

	public int BottlesHit { get; private set; }

	public override void Scored(Dictionary<string, object> userInfo)
	{
		CountBottle(userInfo);
		base.Scored(userInfo);
	}

	public override void GoalNotScored(Dictionary<string, object> userInfo)
	{
		CountBottle(userInfo);
		base.GoalNotScored(userInfo);
	}

	private void CountBottle(Dictionary<string, object> userInfo)
	{
		if (!ShotJudged && userInfo != null && userInfo.Get(GameEvents.TouchedWaterBottleKey, false)) {
			BottlesHit++;
		}
	}

	public override BonusGamePrize Prize { get { return PrizeForProgress("bottles", BottlesHit); } }

	public override bool Won { get { return Prize != null; } }
}
