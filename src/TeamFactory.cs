/*
 * Serves a fixed set of 30 team clans, built once from Team.GetTeam and keyed by clan ID, where
 * the clan ID is the team index plus one.
 */
using Rebar.Sauron.TeamPlay;
using System;

public partial class TeamFactory : ITeamPlayObjectFactory<ulong, Clan, object>, IClanFactory
{
	private Clan[] TelratraTeams;

	public TeamFactory(TeamPlaySession session)
	{
		this.TelratraTeams = new Clan[30];
		for (int i = 0; i < 30; i++)
		{
			this.TelratraTeams[i] = new Clan(session, (ulong)((long)(i + 1)), Team.GetTeam(i).Name);
		}
	}

	/// <summary>
	/// Team index 0 becomes clan 1; ClanIDIdentifierToTelratraTeam reverses the mapping.
	/// </summary>
	public static ulong TelratraTeamIdentifierToClanID(int telratraTeamID)
	{
		return (ulong)((long)telratraTeamID + 1L);
	}

	public static int ClanIDIdentifierToTelratraTeam(ulong clanID)
	{
		return (int)(clanID - 1uL);
	}

	public Clan GetCached(ulong objectID)
	{
		// ID 0 and IDs above 30 return null; clan 30 reads slot 29.
		if (objectID == 0uL || (ulong)(long)this.TelratraTeams.Length < objectID)
		{
			return null;
		}
		return this.TelratraTeams[objectID - 1uL];
	}

	public void Get(ulong objectID, DateTime timeRequirement, object hint, TeamPlayCallback<Clan> callback)
	{
		if (callback != null)
		{
			// Answers at once from the cache and passes null as the first callback argument.
			callback(null, this.GetCached(objectID));
		}
	}

	public void Retain(ulong objectID, Clan clan)
	{
	}

	public bool Release(ulong objectID)
	{
		return false;
	}
}
