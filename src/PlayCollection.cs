/*
 * Holds a non-empty set of plays chosen either in order or by weight, built from config by
 * CreateCollection, which resolves play indices against the game's play list. Without weights the
 * collection is sequential, and callers pass a running index by ref. With weights, a random draw
 * picks a starting play. Both paths use the same wrap-around search for a play that is valid under
 * the fire and armor flags.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Rebar.Util;

public sealed class PlayCollection
{
	private readonly Play[] Plays;
	private readonly float[] Weights;
	private readonly float TotalWeight;

	public PlayCollection( Play[] plays )
	{
		if ( plays == null || plays.Length == 0 ) {
			throw new ArgumentException("No plays specified", "plays");
		}
		
		this.Plays = plays;
		this.Weights = null;
	}
	
	public PlayCollection( Play[] plays, float[] weights) : this(plays)
	{
		this.Weights = new float[plays.Length];
		
		// Weights missing at the end stay 0 and extra weights are dropped, so a play with weight 0
		// is never picked first by the draw.
		Array.Copy(weights, this.Weights, Math.Min(plays.Length, weights.Length));
		// TotalWeight is the sum of all weights, e.g. 1, 3 gives 4; the random draw is scaled by it.
		foreach ( float weight in this.Weights ) {
			this.TotalWeight += weight;
		}
	}
	
	public static PlayCollection CreateCollection( IndexPath location, Dictionary<string, object> dictionary, Belvaren belvaren ) {
		List<object> plays = dictionary.GetList<string>("plays", ',');
		List<object> weights = dictionary.GetList<string>("weights", ',');
		
		if ( plays == null || plays.Count == 0 ) {
			Debug.LogError("No plays defined for play collection at " + location);
			return null;
		}
		
		List<Play> allPlays = belvaren.Plays;
		
		Play[] actualPlays = new Play[plays.Count];
		for ( int i = 0; i < plays.Count; ++i ) {
			actualPlays[i] = IndexToPlay(location, allPlays, plays[i]);
		}
		
		if ( weights != null ) {
			// weight order
			float[] weightArray = new float[actualPlays.Length];
			
			int numWeights = Math.Min(weightArray.Length, weights.Count);
			for ( int i = 0; i < numWeights; ++i ) {
				// Each entry is converted through decimal; a value Convert cannot read as a number
				// throws.
				weightArray[i] = (float)Convert.ToDecimal(weights[i]);
			}
			
			if ( weights.Count != actualPlays.Length ) {
				Debug.LogWarning("Play count and weight count do not match for play collection at " + location);
				Array.Resize(ref weightArray, actualPlays.Length);
			}
			return new PlayCollection(actualPlays, weightArray);
		} else {
			// Sequential order
			return new PlayCollection(actualPlays);
		}
	}
	
	private static Play IndexToPlay(IndexPath location, List<Play> allPlays, object indexObj) {
		// An out-of-range index logs an error and falls back to the first play, so one bad entry
		// does not drop the whole collection.
		int index = Convert.ToInt32(indexObj);
		if ( index < 0 || index >= allPlays.Count ) {
			Debug.LogError("Invalid play index " + indexObj + " at " + location);
			index = 0;
		}
		return allPlays[index];
	}
	
	public PlayCollectionType PlayOrder { get { return null == this.Weights ? PlayCollectionType.Sequential : PlayCollectionType.RandomOrder; } }
	public int UniquePlayCount { get { return this.Plays.Length; } }
	
	public Play this[int index] { get { return this.Plays[index]; } }
	
	public Play GetPlay( ref int index, bool onFire, bool hasArmor ) {
		Play play = this.Plays[index % this.Plays.Length];
		// Scans at most one full lap with modulo wrap; e.g. 3 plays and index 4 check slots 1, 2,
		// 0. Index is advanced by ref so the caller resumes after the chosen play, and the result
		// is null if no play is valid.
		int maxIndex = index + this.Plays.Length - 1;
		while ( index < maxIndex && !play.IsValid(onFire, hasArmor) ) {
			play = this.Plays[++index % this.Plays.Length];
		}
		
		if ( !play.IsValid(onFire, hasArmor) ) {
			// Unable to find a valid play, mark as null
			play = null;
		}
		
		return play;
	}
	
	public Play GetPlay(System.Random rng, Play lastPlay, bool onFire, bool hasArmor ) {
		// Subtracts each weight until the draw falls inside one; e.g. weights 1,3 total 4, and a
		// draw of 2.5 skips play 0 (2.5 becomes 1.5) and picks play 1. Needs Weights, so only
		// weighted collections can use this.
		float randomValue = (float)(rng.NextDouble() * this.TotalWeight);
		int i;
		for ( i = 0; i < this.Weights.Length; ++i ) {
			if ( randomValue < this.Weights[i] ) {
				break;
			} else {
				randomValue -= this.Weights[i];
			}
		}
		
		if ( i >= this.Plays.Length ) {
			return null;
		}
		
		// Steps past lastPlay to avoid a repeat; at the last slot, the modulo in GetPlay wraps i
		// back to 0.
		if ( this.Plays[i] == lastPlay ) {
			++i;
		}
		
		return this.GetPlay(ref i, onFire, hasArmor);
	}
	
	public override string ToString ()
	{
		string plays = string.Join( ",", this.Plays.Select(p => p.ToString()).ToArray() );
		if ( this.PlayOrder == PlayCollectionType.Sequential ) {
			return string.Format("[PlayCollection: Ordered Plays=[{0}]]", plays);
		} else {
			string weights = string.Join( ",", this.Weights.Select(w => w.ToString()).ToArray() );
			return string.Format("[PlayCollection: Plays=[{0}], Weights=[{1}]]", plays, weights);
		}
	}
}
