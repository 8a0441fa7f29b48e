// The bonus games of the ladder's bonus rung that are shot at the goal: hardest shot, onslaught, bottle bash and bullseye.
using UnityEngine;

namespace PlayerHost
{
	public static partial class GameScenes
	{
		static partial void BonusGameParts()
		{
			Prefabs["HardestShotGameAdditions"] = typeof(HardestShotGameSceneAdditions);
			Prefabs["OnslaughtGameAdditions"] = typeof(OnslaughtGameSceneAdditions);
			Prefabs["BottleBashGameAdditions"] = typeof(BottleBashGameSceneAdditions);
			Prefabs["BullseyeGameAdditions"] = typeof(BullseyeGameSceneAdditions);
			// their analyzer judges each shot at the scene's goal and tells where in the goal it went in
			foreach (var type in new[] { typeof(HardestShotGameSceneAdditions), typeof(OnslaughtGameSceneAdditions), typeof(BullseyeGameSceneAdditions) })
				Setups[type] = (c, asset) => ((GoalBonusGameSceneAdditions)c).PuckAnalyzer = Part<GoalPuckAnalyzer>(c, "PuckAnalyzer", null, asset);
			// bottle bash: water bottles stand on the crossbar; its analyzer also tells whether the puck touched one (no goalie stands in the net)
			Setups[typeof(BottleBashGameSceneAdditions)] = (c, asset) =>
			{
				var additions = (BottleBashGameSceneAdditions)c;
				additions.PuckAnalyzer = Part<TargetSmashPuckAnalyzer>(additions, "PuckAnalyzer", a =>
				{
					a.Goalie = Child(a.gameObject, "Goalie", asset);
					a.Goalie.SetActive(false);
				}, asset);
				additions.Root3D = Child(c.gameObject, "Root3D", asset).transform;
				var arena = Arena();
				for (int i = 0; i < 3; i++)
				{
					var bottle = Child(additions.Root3D.gameObject, "WaterBottle" + i, asset);
					bottle.transform.localPosition = arena.GoalLocation + new Vector3(0f, arena.GoalSize.y + 0.1f, (i - 1) * arena.GoalSize.x / 4);
					var collider = bottle.AddComponent<BoxCollider>();
					collider.size = new Vector3(0.07f, 0.2f, 0.07f);   // a bottle: 7 cm across, 20 cm high
					collider.sharedMaterial = (PhysicMaterial)Make(typeof(PhysicMaterial), "WaterBottleMaterial", bottle, asset, 0);
				}
			};
		}
	}
}
