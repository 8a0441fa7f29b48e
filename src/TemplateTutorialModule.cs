/*
 * Overrides the appear and shot hooks with empty bodies, so this class adds no behavior of its
 * own.
 */
using System;
using Rebar.Ui;
using Rebar.Util;
using GameMode = TargetSmashGameController.GameMode;

public class TemplateTutorialModule : TutorialModule
{
	protected override void ModuleWillAppear()
	{
		
	}

	protected override void ModuleDidAppear()
	{
		
	}

	protected override void ShotCompleted(ShotType shotType, int streak, bool hitTarget, bool goalMade)
	{
		
	}
	
	private void ShowProgress()
	{
		
	}
}
