using System;
using System.Collections.Generic;


/// <summary>
/// The information used to change the content on the TeamPlay screens.
/// </summary>
public class TeamPlayContentScreen
{
	/// <summary>
	/// Possible types of team play screens that can be changed.
	/// </summary>
	public enum Type
	{
		/// <summary>
		/// The player's team profile.
		/// </summary>
		MyProfile,
		
		/// <summary>
		/// Another player or team's team profile.
		/// </summary>
		Profile,
		
		/// <summary>
		/// The team's position on the team rankings leaderboard.
		/// </summary>
		TeamRankings,
		
		/// <summary>
		/// Leaderboards of game scores across the whole team.
		/// </summary>
		TeamMVPs,
		
		/// <summary>
		/// Leaderboards of game scores across the league.
		/// </summary>
		LeagueMVPs,
	}




    public const string PlayerIDKey = "player";
    public const string ClanIDKey = "clan";

	/// <summary>
	/// Creates a new content change request with the specified information.
	/// </summary>
	/// <param name="contentType">The type of screen to change the content of.</param>
	/// <param name="contextInfo">The necessary context info for the screen to display the new content.</param>
	public TeamPlayContentScreen(Type contentType, Dictionary<string, object> contextInfo = null)
	{
		this.ContentType = contentType;
        this.ContextInfo = contextInfo;
	}


	/// <summary>
	/// The type of screen to change the content of.
	/// </summary>
	public Type ContentType { get; private set; }

	/// <summary>
	/// The necessary context info for the screen to display the new content.
	/// </summary>
	public Dictionary<string, object> ContextInfo { get; private set; }



    /// <summary>
    /// Builds a profile screen request whose context carries the player ID under PlayerIDKey.
    /// </summary>
    public static TeamPlayContentScreen ProfileScreen(ulong playerID)
    {
        return new TeamPlayContentScreen(Type.Profile, new Dictionary<string, object> { { PlayerIDKey, playerID } });
    }

    public static TeamPlayContentScreen TeamMVPScreen(ulong clanID)
    {
        return new TeamPlayContentScreen(Type.TeamMVPs, new Dictionary<string, object> { { ClanIDKey, clanID } });
    }



    public ulong PlayerID
    {
        get
        {
            // A screen built without context info reads as ID 0.
            if (ContextInfo == null)
            {
                return 0;
            }
            object id;
            // If the key is absent, id stays null and unboxing it to ulong throws; so PlayerID is
            // only valid on screens built by ProfileScreen.
            ContextInfo.TryGetValue(PlayerIDKey, out id);
            // The stored value must be a boxed ulong; a boxed int or long would throw on this
            // unbox.
            return (ulong)id;
        }
    }

    public ulong ClanID
    {
        get
        {
            if (ContextInfo == null)
            {
                return 0;
            }
            object id;
            ContextInfo.TryGetValue(ClanIDKey, out id);
            // Same rule as PlayerID: ClanID is only valid on screens built by TeamMVPScreen, and
            // the value must be a boxed ulong.
            return (ulong)id;
        }
    }
}
