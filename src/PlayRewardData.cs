using System;
using System.Linq;
using System.Collections.Generic;
using Rebar;
using Rebar.Util;

/// <summary>
/// Contains data for whether continuous-play rewards have been granted, and to whom.
/// </summary>
[ System.Serializable ]
public class PlayRewardData
{
	/// <summary>
	/// Maps each reward ID to its last awarded period. Missing IDs read as -1.
	/// </summary>
	private SerializableDictionary<int,int> awarded = new SerializableDictionary<int,int>();

	// if an item is contained in this collection, then it needs notification
	private List<int> needNotification = new List<int>();

	/// <summary>
	/// For the given ID, what is the latest period for which a reward was granted?
	/// Use this to calculate whether the next reward should be granted.
	/// </summary>
	/// <returns>The last awarded period, or -1 if none was awarded.</returns>
	/// <param name="id">Identifier.</param>
	public int GetLastAwardedPeriod( int id )
	{
		return awarded.Get( id, -1 );
	}

	/// <summary>
	/// Sets the last awarded period.
	/// </summary>
	/// <param name="id">Identifier.</param>
	/// <param name="period">Period.</param>
	public void SetLastAwardedPeriod( int id, int period )
	{
		awarded[ id ] = period;
	}

	/// <summary>
	/// Has the user been notified that they were awarded the nth period of
	/// this continuous-play reward?
	/// </summary>
	public bool GetNotified( int id )
	{
		// Being in the list means not yet notified, so an ID that was never marked reads as
		// notified.
		return !needNotification.Contains( id );
	}

	/// <summary>
	/// Sets whether the user has been notified that they were awarded the nth period.
	/// </summary>
	public void SetNotified( int id, bool newNotified )
	{
		if( newNotified )
		{
			needNotification.Remove( id );
		}
		else
		{
			// The list is kept free of duplicates, so a single Remove fully clears an ID.
			if( !needNotification.Contains( id ) )
			{
				needNotification.Add( id );
			}
		}
	}

	public IEnumerable<int> RewardsNeedingNotification
	{
		get
		{
			// Returns a copy, so callers can call SetNotified while iterating.
			return new List<int>( needNotification );
		}
	}

	public bool DiffersFrom( PlayRewardData other )
	{
		if( awarded.Count != other.awarded.Count )
		{
			return true;
		}
		
		foreach( var kvp in awarded )
		{
			if( !other.awarded.ContainsKey( kvp.Key ) || kvp.Value != other.awarded[ kvp.Key ] )
			{
				return true;
			}
		}
		
		// Compared in order, so the same IDs in a different order count as a difference.
		if( !needNotification.SequenceEqual( other.needNotification ) )
		{
			return true;
		}

		return false;
	}

	public bool Validate()
	{
		return awarded != null && needNotification != null;
	}

	/// <summary>
	/// Eliminates playreward data for IDs that have appeared in the play reward manager,
	/// but no longer appear at all in the play reward manager, or more accurately,
	/// in the allowed IDs provided.
	/// </summary>
	public void RemoveIDsExcept( HashSet<int> currentIDs )
	{
		// IDs are collected first, because removing from awarded while enumerating its keys would
		// throw.
		List<int> toRemove = new List<int>();
		foreach( int id in awarded.Keys )
		{
			if( !currentIDs.Contains( id ) )
			{
				toRemove.Add( id );
			}
		}

		foreach( int badID in toRemove )
		{
			awarded.Remove( badID );
		}
		toRemove.Clear();
	}

	public bool HasNonTrivialData()
	{
		return awarded.Count > 0 || needNotification.Count > 0;
	}

	public void CollectDifferences( PlayRewardData originalPlayRewardData,
		List<Difference> differences, string prefix )
	{
		Difference.AddForEachDictionaryEntryDifferent( differences,
			prefix, "awarded",
			originalPlayRewardData.awarded,
			this.awarded );

		if( !needNotification.SequenceEqual( originalPlayRewardData.needNotification ) )
		{
			differences.Add( new Difference( prefix + ".needNotification",
				originalPlayRewardData.needNotification.ToString(),
				this.needNotification.ToString() ) );
		}
	}
}
