/*
 * Sharp-shot bonus game. The shot comes from one fixed spot with a 30-second limit, and the score
 * accumulates through HitTarget until it reaches 20 or more points for a win.
 */
using UnityEngine;

public class SharpShotGame : BonusGame
{
	public const int PointsRequiredToWin = 20;

	public SharpShotGame(SaveGame saveGame)
		: base(saveGame, BonusGame.Kind.SharpShot, "sharpShot")
	{
	}

	public int CurrentScore { get; private set; }

	protected override float BonusGameTimeAllowed { get { return 30f; } }

	public override ShotLocation CurrentLocation
	{
		get {
			var location = new ShotLocation();
			location.Location = new Vector2(0, -21f);
			location.Style = ShotLocationType.X1;
			return location;
		}
	}

	public override bool Won { get { return CurrentScore >= PointsRequiredToWin; } }

	/// <summary>
	/// The value is added as given. TargetDisplayer passes its BaseScore.
	/// </summary>
	public void HitTarget(int value)
	{
		CurrentScore += value;
	}
}
