/*
 * Base for session objects, giving each its session and a LastUpdate time that cache freshness
 * checks compare against.
 */
using System;

using Rebar.Util;

namespace Rebar.Sauron.TeamPlay {
	public class SessionObject {
		protected SessionObject(TeamPlaySession session) {
			Session = session;
		}

		public TeamPlaySession Session { get; private set; }
		public DateTime LastUpdate { get; internal set; }

	}
}
