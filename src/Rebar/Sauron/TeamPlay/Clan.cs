/*
 * Holds one clan's ID, name and optional clan data as a session-bound object; the constructor sets
 * ID and name and leaves ClanData null.
 */
namespace Rebar.Sauron.TeamPlay
{
    public class Clan : SessionObject
    {
        public Clan(TeamPlaySession session, ulong clanID, string name) : base(session)
        {
            ClanID = clanID;
            Name = name;
        }
        
        public ulong ClanID { get; set; }
        
        public string ClanData { get; set; }
        
        public string Name { get; set; }
    }
}
