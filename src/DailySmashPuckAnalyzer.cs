/*
 * Puck analyzer for the daily smash scene that takes its scene additions from an inspector field
 * and makes Reset do nothing.
 */
using Rebar.Ui;
using UnityEngine;

public class DailySmashPuckAnalyzer : PuckAnalyzer
{
	public GameSceneAdditions AdditionsController;
	
	protected override GameSceneAdditions GameSceneAdditions
	{
		get { return AdditionsController; }
	}
	
	protected override void Reset() {}
}
