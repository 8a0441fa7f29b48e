using System;
using System.Collections.Generic;
using UnityEngine;
using Rebar.Util;

/// <summary>
/// Bonus game "Bullseye": goals score by how close to the middle of the net they go in, ring by
/// ring from the configuration's "ringPoints" (innermost first); the points are paid out as silver
/// pucks.
/// </summary>
public class BullseyeGame : BonusGame
{
	private static readonly Vector2 Bullseye = new Vector2(0.5f, 0.5f);

	public BullseyeGame(SaveGame saveGame)
		: base(saveGame, BonusGame.Kind.Bullseye, "bullseye")
	{
	}

	public int Points { get; private set; }

	/// <summary>
	/// The rings split the distance from the middle to the posts evenly; a goal beyond them scores
	/// as the outer ring.
	/// </summary>
	public override void Scored(Dictionary<string, object> userInfo)
	{
		var ringPoints = BonusGameConfiguration.GetList("ringPoints");
		if (!ShotJudged && ringPoints != null && ringPoints.Count > 0) {
			Vector2 location = userInfo.Get(GameEvents.LocationInGoalKey, Bullseye);
			float distance = Vector2.Distance(location, Bullseye);
			int ring = Mathf.Min(ringPoints.Count - 1, (int)(distance / 0.5f * ringPoints.Count));
			int points = Convert.ToInt32(ringPoints[ring]);
			Points += points;
			userInfo[GameEvents.PointsKey] = points;
		}
		base.Scored(userInfo);
	}

	public override bool Won { get { return Points > 0; } }

	public override BonusGamePrize Prize
	{
		get {
			if (!Won) {
				return null;
			}
			var config = new Dictionary<string, object> { { "currency", "basic" }, { "quantity", Points } };
			return new BonusGamePrize(config, Belvaren.Instance);
		}
	}
}
