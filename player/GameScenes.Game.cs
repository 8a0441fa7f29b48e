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
			Setups[typeof(CameraController)] = (c, asset) => Clips(c, ("intro", 2f, new[] { (1.9f, "CameraAnimationFinished") }));
			Setups[typeof(CountdownController)] = (c, asset) => Clips(c, ("countdown", 3.5f,
				new[] { (0f, "PlayCount"), (0f, "PlayFire"), (1f, "PlayCount"), (2f, "PlayCount"), (3f, "PlayGo"), (3.4f, "CountdownFinished") }));
		}

		/// <summary>The object's animator controller: clips by state name, each with its length and its animation events.</summary>
		static void Clips(Component c, params (string name, float length, (float time, string function)[] events)[] clips)
		{
			c.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController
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
