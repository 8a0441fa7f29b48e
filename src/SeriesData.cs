/*
 * Tracks one series' record of wins and losses, plus a mulligan that can take back a loss.
 * Mulligan marks the state confirmed and counts it; ConsumeMulligan then removes one loss and
 * clears the state, while RequestMulligan and MulliganRequested only set and read a pending
 * request. DiffersFrom, HasNontrivialData, CollectDifferences and Validate compare or check the
 * saved fields.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

[Serializable]
public class SeriesData
{
	public int Wins;
	public int Losses;
	public int MulliganCount;
	/// <summary>
	/// Holds one of the three constants declared below; being private, it changes only through the
	/// mulligan methods.
	/// </summary>
	private byte MulliganState;
	[System.Runtime.Serialization.OptionalField(VersionAdded = 2)]
	public bool GameInProgress;

	public SeriesData()
	{
	}

	public int GameNumber{
		// Example: 2 wins and 1 loss give game number 3.
		get { return Wins + Losses; }
	}

	public bool DiffersFrom(SeriesData other)
	{
		// A null other counts as different.
		return other == null || Wins != other.Wins || Losses != other.Losses
            || MulliganCount != other.MulliganCount
            || MulliganState != other.MulliganState
          || GameInProgress != other.GameInProgress;
	}
	// Check if current SeriesData is not empty
	public bool HasNontrivialData()
	{
		// MulliganState is left out, so a series holding only a pending request counts as empty.
		return Wins > 0 || Losses > 0 || MulliganCount > 0
		|| GameInProgress;
	}

	public void CollectDifferences(SeriesData originalSeries, List<Difference> differences, string prefix)
	{
		Difference.AddNewIfDifferent(differences, prefix, "Wins", originalSeries.Wins, Wins);
		Difference.AddNewIfDifferent(differences, prefix, "Losses", originalSeries.Losses, Losses);
		Difference.AddNewIfDifferent(differences, prefix, "MulliganCount", originalSeries.MulliganCount, MulliganCount);
		Difference.AddNewIfDifferent(differences, prefix, "MulliganState", originalSeries.MulliganState, MulliganState);
		Difference.AddNewIfDifferent(differences, prefix, "GameInProgress", originalSeries.GameInProgress, GameInProgress);
	}

	const byte
		MulliganStateNone = 0,
		MulliganStateRequested = 1,
		MulliganStateConfirmed = 2;

	public bool ConsumeMulligan()
	{
		// Example: with Losses at 2, calling Mulligan() and then this makes Losses 1 and returns
		// true; a second call returns false because the state is back to None.
		if(MulliganState == MulliganStateConfirmed)
		{
			Losses--;
			MulliganState = MulliganStateNone;
			return true;
		}
		return false;
	}

	public void Mulligan()
	{
		MulliganCount++;
		MulliganState = MulliganStateConfirmed;
	}

	public void RequestMulligan()
	{
		MulliganState = MulliganStateRequested;
	}

	public bool MulliganRequested
	{
		get { return MulliganState == MulliganStateRequested; }
	}

	public override string ToString()
	{
		return string.Format("[SeriesData: Wins={0}, Losses={1}, MulliganCount={2}, MulliganState={3}]", Wins, Losses, MulliganCount, MulliganState);
	}

	public bool Validate()
	{
		return Wins >= 0
			&& Losses >= 0
			&& MulliganCount >= 0
			&& MulliganState >= MulliganStateNone
			&& MulliganState <= MulliganStateConfirmed;
	}
}
