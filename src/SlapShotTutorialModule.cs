/*
 * Finishes on the first slap shot; any other shot type shows the oops feedback and waits.
 */
using System;
using Rebar.Ui;
using Rebar.Util;
using GameMode = TargetSmashGameController.GameMode;

public class SlapShotTutorialModule : TutorialModule
{
	protected override void ShotCompleted(ShotType shotType, int streak, bool hitTarget, bool goalMade)
	{
		if(shotType == ShotType.Slap)
		{
			Done();
		}
		else
		{
			ShowOops();
		}
	}
}
