/*
 * Describes which tournament content screen to show, with its parameters kept in a dictionary
 * keyed by string. The factory methods store the player ID or clan ID under fixed keys. PlayerID
 * and ClanID read those keys back and return 0 when the key is absent.
 */
using System.Collections.Generic;

public class TournamentContentScreen
{
    public const string PlayerIDKey = "player";
    public const string ClanIDKey = "clan";

    public TournamentContentScreen(Type contentType, Dictionary<string, object> contextInfo = null)
    {
        this.ContentType = contentType;
        // A null argument becomes an empty dictionary, so ContextInfo is not null after
        // construction.
        if (contextInfo == null)
        {
            this.ContextInfo = new Dictionary<string, object>();
        }
        else
        {
            this.ContextInfo = contextInfo;
        }
    }

    public static TournamentContentScreen ProfileScreen(ulong playerID)
    {
        return new TournamentContentScreen(Type.Profile, new Dictionary<string, object> {
            {
                PlayerIDKey,
                playerID
            }
        });
    }

    public static TournamentContentScreen TeamMVPScreen(ulong clanID)
    {
        return new TournamentContentScreen(Type.TeamMVPs, new Dictionary<string, object> {
            {
                ClanIDKey,
                clanID
            }
        });
    }

    public Type ContentType { get; private set; }
    public Dictionary<string, object> ContextInfo { get; private set; }

    public ulong PlayerID
    {
        get
        {
            if (this.ContextInfo == null)
            {
                return 0UL;
            }
            object id;
            this.ContextInfo.TryGetValue(PlayerIDKey, out id);
            // The stored value is unboxed as ulong, so a different numeric type stored under this
            // key throws InvalidCastException.
            return (id == null) ? 0UL : (ulong) id;
        }
    }

    public ulong ClanID
    {
        get
        {
            if (this.ContextInfo == null)
            {
                return 0UL;
            }
            object id;
            this.ContextInfo.TryGetValue(ClanIDKey, out id);
            // Same lookup as PlayerID, but under the clan key; a screen built by ProfileScreen
            // gives 0 here.
            return (id == null) ? 0UL : (ulong) id;
        }
    }

    public enum Type
    {
        MyProfile,
        Profile,
        TeamRankings,
        TeamMVPs,
        FriendRankings,
        LeagueMVPs
    }
}
