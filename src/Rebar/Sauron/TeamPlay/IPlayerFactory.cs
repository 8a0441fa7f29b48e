using System;

namespace Rebar.Sauron.TeamPlay
{
	public interface IPlayerFactory : ITeamPlayObjectFactory<UInt64, Player, PlayerFetchContext>
	{
		Player GetCachedOrCreateNew(UInt64 playerID);

		/// <summary>The one local player of the session, created on first use.</summary>
		LocalPlayer GetCachedOrCreateNewLocalPlayer(UInt64 localPlayerID);

		/// <summary>Forgets the local player, so the next request creates a new one.</summary>
		void ResetLocalPlayer();
	}
}
