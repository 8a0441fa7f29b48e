using UnityEngine;

/// <summary>
/// The player's swipes: a finger put on the screen (positions in pixels), moved for the time given and lifted; the frames
/// of a swipe are no longer than a physics step, so a flick lasts one.
/// </summary>
static class Swipe
{
	public static void From(Vector2 start, Vector2 end, float seconds)
	{
		float step = EngineHost.FrameStep;
		EngineHost.FrameStep = Mathf.Min(step, Time.fixedDeltaTime);
		int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / EngineHost.FrameStep));
		for (int i = 0; i <= frames; i++)
		{
			var phase = i == 0 ? TouchPhase.Began : i == frames ? TouchPhase.Ended : TouchPhase.Moved;
			EngineHost.Touch(new Touch { position = Vector2.Lerp(start, end, (float)i / frames), phase = phase, tapCount = 1 });
			EngineHost.RunFrame();
		}
		EngineHost.FrameStep = step;
	}
}
