using System;

namespace Rebar.Sauron.TeamPlay
{
	/// <summary>
	/// Hands out team-play objects by ID, from its cache or from the server. Retained objects stay
	/// cached until released.
	/// </summary>
	public interface ITeamPlayObjectFactory<TID, TValue, TFetchHint>
	{
		/// <summary>The cached object, or null.</summary>
		TValue GetCached(TID objectID);

		/// <summary>
		/// Calls back with the cached object when it was updated after timeRequirement, otherwise
		/// fetches it first.
		/// </summary>
		void Get(TID objectID, DateTime timeRequirement, TFetchHint fetchHint, TeamPlayCallback<TValue> callback);

		void Retain(TID objectID, TValue value);

		bool Release(TID objectID);
	}
}
