/*
 * Walks the player through a scripted list of shots. Each step spawns one large target at
 * TargetPositions[i], moves the hand guide to HandPositions[i] and plays the animator state
 * HandAnimatorStateOrder[i]. A hit advances to the next step, while a miss only shows the oops
 * feedback. After the last state, the next hit calls Done. Because the three arrays share one
 * index, both position arrays need at least as many entries as HandAnimatorStateOrder.
 */
using UnityEngine;

public class HitTargetTutorialModule : TutorialModule
{
	public Vector2[] TargetPositions;
	public Vector2[] HandPositions;

	public Animator HandAnimator;
	public string[] HandAnimatorStateOrder;
	public Transform HandPosition;

	/// <summary>
	/// Index of the next step to show; it starts at 0, and the first step is shown when the module
	/// appears.
	/// </summary>
	private int animatorStateIndex;

	protected override void ModuleDidAppear()
	{
		ShowProgress();
	}

	protected override void ShotCompleted(ShotType shotType, int streak, bool hitTarget, bool goalMade)
	{
		if(hitTarget)
		{
			ShowProgress();
		}
		else
		{
			ShowOops();
		}
	}

	private void ShowProgress()
	{
		if(animatorStateIndex < HandAnimatorStateOrder.Length)
		{
			TutorialGame game = (TutorialGame)Controller.Game;
			game.ManuallySpawnPlay(new ActivePlay(new Play(int.MaxValue, new Target[] {
				new Target(new TargetType("Large", 1), new TargetMovement(TargetPositions[animatorStateIndex]))
			}, false, false), false));
			HandPosition.localPosition = new Vector3(HandPositions[animatorStateIndex].x, HandPositions[animatorStateIndex].y, 0);
			HandAnimator.Play(HandAnimatorStateOrder[animatorStateIndex]);
			// Shot locations are narrowed at fixed fractions of the sequence; for example, with 5
			// states, index (int)(5*0.4)=2 allows only X2 and index 3 allows only X3. If both
			// fractions give the same index, only the X2 branch applies.
			if(animatorStateIndex == ((int)(HandAnimatorStateOrder.Length * 0.4f)))
			{
				game.PermitableShotLocationTypes = new ShotLocationType[] { ShotLocationType.X2 };
			}
			else if(animatorStateIndex == ((int)(HandAnimatorStateOrder.Length * 0.6f)))
			{
				game.PermitableShotLocationTypes = new ShotLocationType[] { ShotLocationType.X3 };
			}
			// The index advances only after a step has been shown, so a call that finds it at
			// Length ends the tutorial instead.
			++animatorStateIndex;
		}
		else
		{
			Done();
		}
	}
}
