using UnityEngine;

public class WristShotTutorialModule : TutorialModule {

	/// <summary>
	/// Shots the completed.
	/// </summary>
	/// <param name='shotType'>
	/// Shot type.
	/// </param>
	/// <param name='streak'>
	/// Streak.
	/// </param>
	/// <param name='hitTarget'>
	/// If set to <c>true</c> hit target.
	/// </param>
	/// <param name='goalMade'>
	/// If set to <c>true</c> goal made.
	/// </param>
	protected override void ShotCompleted(ShotType shotType, int streak, bool hitTarget, bool goalMade) {
		// Any shot other than a wrist shot counts as a failure, whether or not it hit the target
		// or scored.
		if (shotType == ShotType.Wrist) {
			Done();
		} else {
			ShowOops();
		}
	}
}
