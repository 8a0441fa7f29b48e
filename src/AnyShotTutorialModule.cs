/*
 * Finishes the tutorial step as soon as any shot completes, whatever the shot's outcome.
 */
using System;
using Rebar.Ui;
using Rebar.Util;
using GameMode = TargetSmashGameController.GameMode;

public class AnyShotTutorialModule : TutorialModule
{
	protected override void ShotCompleted(ShotType shotType, int streak, bool hitTarget, bool goalMade)
	{
		Done();
	}
}
