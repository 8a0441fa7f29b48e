using System;
using UnityEngine;

/// <summary>
/// Chooses a child at random, weighted, but repeatably for the same whole path.
/// </summary>
public class RandomPlayCollectionBranch : PlayCollectionBranch
{
	private float[] Weights; // Weights for each child
	private float TotalWeight; // Sum of all weights
	
	public RandomPlayCollectionBranch( IPlayCollectionNode[] children, float[] weights ) : base(children) {
		// One weight per child; missing weights are zero and extra ones are ignored.
		this.Weights = new float[children.Length];
		if ( this.Weights.Length != weights.Length ) {
			Debug.LogWarning("Weights and children are not the same length");
		}
		Array.Copy(weights, this.Weights, Math.Min(weights.Length, children.Length));
		// Calculate the total weight of all values
		foreach ( float weight in this.Weights ) {
			this.TotalWeight += weight;
		}
	}
	
	public override PlayCollection GetPlays ( IndexPath path )
	{
		if ( this.Children == null || this.Children.Length == 0 || path.Count == 0 ) {
			return null;
		} else {
			IndexPath subpath = path.SubPath(1);
			if ( this.Children.Length == 1 ) {
				// It's important that we return early here, since we don't want to create an RNG
				// for no reason.
				return this.Children[0].GetPlays(subpath);
			}
			
			// Seeding from the whole path, not the subpath, makes separate levels and siblings
			// draw differently, while the same position always draws the same child.
			IndexPath wholepath = path.GetWholePath();
			// Create a random number generator with the seed being the hash of this index path.
			// This enables us to repeatedly return the same results
			int rngSeed = wholepath.GetHashCode();
			System.Random rng = new System.Random(rngSeed);
			float randomValue = (float)(rng.NextDouble() * this.TotalWeight);
			// Check each child to see if they're greater than the weight of child i. If
			// so they're the one we pick, returning their results.
			for ( int i = 0; i < this.Weights.Length; ++i ) {
				if ( randomValue < this.Weights[i] ) {
					return this.Children[i].GetPlays(subpath);
				} else {
					randomValue -= this.Weights[i];
				}
			}
			
			// Choose the last if all else fails. Should never happen.
			return this.Children[this.Children.Length - 1].GetPlays(path.SubPath(1));
		}
	}
}
