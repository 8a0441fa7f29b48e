// The game scene's parts (every game mode): what the scene file and the prefabs of GameScene hold beyond the
// controller: the clips whose animation events drive the camera intro and the countdown, the puck's contacts, the
// tutorial modules and dialogs, the game modes' additions and end screens.
using System;
using UnityEngine;

namespace PlayerHost
{
	public static partial class GameScenes
	{
		static partial void GameParts()
		{
			// the camera's intro tells the scene when it has flown in; the countdown counts three, says "go" and starts the period
			Setups[typeof(CameraController)] = (c, asset) => c.GetComponent<Animator>().runtimeAnimatorController = CameraIntro();
			Setups[typeof(CountdownController)] = (c, asset) => c.GetComponent<Animator>().runtimeAnimatorController = Clips(("countdown", 3.5f,
				new[] { (0f, "PlayCount"), (0f, "PlayFire"), (1f, "PlayCount"), (2f, "PlayCount"), (3f, "PlayGo"), (3.4f, "CountdownFinished") }));

			// sharp shot: its own camera intro; two kinds of target (1 and 2 points: twenty win); the score shown in three digits
			var sharpShot = Setups[typeof(SharpShotGameSceneAdditions)];
			Setups[typeof(SharpShotGameSceneAdditions)] = (c, asset) =>
			{
				sharpShot(c, asset);
				var additions = (SharpShotGameSceneAdditions)c;
				additions.CameraAnimationController = CameraIntro();
				for (int i = 0; i < additions.TargetPrefabs.Length; i++) additions.TargetPrefabs[i].GetComponent<TargetDisplayer>().BaseScore = i + 1;
				Part<SharpShotUpdateHud>(additions, "ScoreHud", hud =>
				{
					hud.Controller = additions;
					hud.ScoreCounter = Part<CharacterArrayTextField>(hud, "ScoreCounter", f => f.Characters = Parts<Rebar.Ui.TextBox>(f, "Digit", 3, asset), asset).gameObject;
				}, asset);
			};
		}

		static RuntimeAnimatorController CameraIntro() => Clips(("intro", 2f, new[] { (1.9f, "CameraAnimationFinished") }));

		/// <summary>An animator controller: clips by state name, each with its length and its animation events.</summary>
		static RuntimeAnimatorController Clips(params (string name, float length, (float time, string function)[] events)[] clips)
		{
			return new RuntimeAnimatorController
			{
				animationClips = Array.ConvertAll(clips, clip => new AnimationClip
				{
					name = clip.name,
					length = clip.length,
					events = Array.ConvertAll(clip.events, e => new AnimationEvent { time = e.time, functionName = e.function }),
				}),
			};
		}
	}
}
