/*
 * Creates and caches Player objects by numeric player ID on top of CachingObjectFactory, and
 * fetches missing ones through the session's player-profile request. The single local player is
 * held outside the cache in its own field, and GetCached checks it before the shared cache. A
 * lookup by social network ID scans cached players first and goes to the server only when none of
 * them matches.
 */
using System;
using System.Collections.Generic;
using Rebar.Util;

namespace Rebar.Sauron.TeamPlay
{
    public class PlayerFactory : CachingObjectFactory<UInt64, Player, PlayerFetchContext>, ITeamPlayObjectFactory<UInt64, Player, PlayerFetchContext>, IPlayerFactory
    {
        public PlayerFactory(TeamPlaySession session) : base(session, 100)
        {   
        }
        
        private LocalPlayer localPlayer;
        
        /// <summary>
        /// Creates the local player on the first call only; later calls return the same object even
        /// if a different ID is passed, until ResetLocalPlayer clears it.
        /// </summary>
        public LocalPlayer GetCachedOrCreateNewLocalPlayer(UInt64 localPlayerID)
        {
            if (localPlayer == null)
            {
                localPlayer = new LocalPlayer(Session, localPlayerID);
            }
            
            return localPlayer;
        }
        
        public void ResetLocalPlayer()
        {
            localPlayer = null;
        }

        protected override Player CreateNew(UInt64 objectID)
        {
            return new Player(Session, objectID);
        }
        
        protected override void Fetch(UInt64 objectID, DateTime timeRequirement, PlayerFetchContext context, TeamPlayCallback<Player> callback)
        {
            // Sends only the numeric ID and the context's tournament IDs; no social network is
            // given.
            Session.GetPlayerProfile(objectID, default(SocialNetwork?), null, context.TournamentScheduleID, context.TournamentID, string.Empty, callback);
        }
        
        public override Player GetCached(UInt64 objectID)
        {
            // The local player wins over any cached Player with the same ID.
            if (localPlayer != null && localPlayer.PlayerID == objectID)
            {
                return localPlayer;
            }
            else
            {
                return base.GetCached(objectID);
            }
        }
        
        public void GetBySocialNetworkID(SocialNetwork network, string socialNetworkID, DateTime timeRequirement, PlayerFetchContext context, TeamPlayCallback<Player> callback)
        {
            // quick out in case it is not supplied
            if (string.IsNullOrEmpty(socialNetworkID))
            {
                callback(new Response<Player>(null, default(Headers), default(DateTime), new Error(ErrorType.BadRequest, "The player's id was not supplied")), null);
                return;
            }
            
            // first see if already have it
            foreach (KeyValuePair<UInt64, CacheEntry> entry in cache)
            {
                // On a match the request goes through Get with the found ID, so it follows the
                // factory's usual cached path.
                if (entry.Value.Value.GetSocialNetworkID(network) == socialNetworkID)
                {
                    Get(entry.Key, timeRequirement, context, callback);
                    return;
                }
            }
            
            // otherwise fetch it
            Session.GetPlayerProfile(0, network, socialNetworkID, context.TournamentScheduleID, context.TournamentID, string.Empty, callback);
        }
        
        public void GetFromGameServices(string gameServicesID, TeamPlayCallback<Player> callback)
        {
            // Looks up game services IDs as GooglePlus IDs, with a time requirement one hour
            // before the best-guess current time and a context whose tournament IDs are zero.
            GetBySocialNetworkID(SocialNetwork.GooglePlus, gameServicesID, TimeUtil.BestGuessCurrentDateTime.AddHours(-1), new PlayerFetchContext(), callback);
        }
    }
}
