/*
 * Pairs a play from the game's play list with a flag saying whether it overrides other plays, read
 * from config or given directly.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Rebar.Util;

public sealed class SpecialPlay
{
	public readonly bool Override;
	public readonly Play Play;
	
	public SpecialPlay( Dictionary<string, object> dict, Belvaren belvaren ) {
		int playIndex = dict.Get<int>("playIndex", -1);
		List<Play> plays = belvaren.Plays;
		
		if ( playIndex < 0 || playIndex >= plays.Count ) {
			Debug.LogWarning("Invalid play index for special play: " + playIndex);
			// A bad or missing index logs a warning and falls back to the first play.
			playIndex = 0;
		}
		
		this.Play = plays[playIndex];
		// Any nonzero "override", including the default of 1, means true.
		this.Override = !(dict.Get<int>("override", 1) == 0);
	}
	
	public SpecialPlay( Play play, bool overridesOtherPlays ) {
		this.Play = play;
		this.Override = overridesOtherPlays;
	}
	
	public override string ToString ()
	{
		return string.Format ("[SpecialPlay: Override={0}, Play={1}]", Override, Play);
	}
}
