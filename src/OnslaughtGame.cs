using System.Collections.Generic;

/// <summary>
/// Bonus game "Onslaught": score as many goals as possible while defenders rush the shooter; the
/// configuration's "goals" say which prize a goal count earns.
/// </summary>
public class OnslaughtGame : BonusGame
{
	public OnslaughtGame(SaveGame saveGame)
		: base(saveGame, BonusGame.Kind.Onslaught, "onslaught")
	{
	}

	public int Goals { get; private set; }

	public override void Scored(Dictionary<string, object> userInfo)
	{
		if (!ShotJudged) {
			Goals++;
		}
		base.Scored(userInfo);
	}

	public override BonusGamePrize Prize { get { return PrizeForProgress("goals", Goals); } }

	public override bool Won { get { return Prize != null; } }
}
