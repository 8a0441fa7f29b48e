/*
 * Hands out clans by ulong ID; its fetch hint is an untyped object.
 */
namespace Rebar.Sauron.TeamPlay
{
	public interface IClanFactory : ITeamPlayObjectFactory<ulong, Clan, object>
	{
	}
}
