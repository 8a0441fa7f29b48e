/*
 * Holds the client-side state of the local player: per-network friend lists, when each list was
 * last uploaded, and whether profile data has changed. SetFriends and SetNeedsToUpdateFriendsNow
 * keep the upload timestamps, which GetNeedsToSetFriends compares with UpdateFriendsListInterval
 * to decide whether friends should be sent again. Register and UpdateProfile hand the work to the
 * owning session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rebar.Analytics;

namespace Rebar.Sauron.TeamPlay
{
	public class LocalPlayer : Player
	{
		/// <summary>
		/// A missing key means no list is known for that network, and GetFriends then returns null.
		/// </summary>
		Dictionary<SocialNetwork, String[]> friends = new Dictionary<SocialNetwork, string[]>();

		public TimeSpan UpdateFriendsListInterval = new TimeSpan(1, 0, 0); // 1 hour by default
		/// <summary>
		/// A missing key means an upload is pending for that network.
		/// </summary>
		Dictionary<SocialNetwork, DateTime> lastFriendsUpload = new Dictionary<SocialNetwork, DateTime>();

		public LocalPlayer(TeamPlaySession session, ulong playerID)
			: base(session, playerID)
		{
			if (TestDevice.IsTestDevice())
			{
				this.TestPlayer = true;
			}
		}

		public String PlayerKey { get; internal set; }

		public LocalPlayerRegistrationState RegistrationState { get; internal set; }

		public new String Name
		{
			get { return base.Name; }
			set { base.Name = value; }
		}

		public String ProfileData
		{
			get { return RawProfileData; }
			set
			{
				// The dirty flag is raised only on a real change, so assigning the same string
				// leaves it as it was.
				if (RawProfileData != value)
				{
					RawProfileData = value;
					ProfileDataDirty = true;
				}
			}
		}

		/// <summary>
		/// Throws for a null or empty ID before the base method is reached.
		/// </summary>
		public new void SetSocialNetworkID(SocialNetwork network, String id, bool isMain)
		{
			if (String.IsNullOrEmpty(id))
				throw new ArgumentException("Social network ID must not be empty", "id");
			base.SetSocialNetworkID(network, id, isMain);
		}

		/// <summary>
		/// With no friend list this is always false; otherwise, with the default one-hour interval,
		/// a list uploaded 30 minutes ago gives false, 90 minutes ago gives true, and a clock set
		/// backwards gives true.
		/// </summary>
		public bool GetNeedsToSetFriends(SocialNetwork network)
		{
			if (GetFriends(network) == null)
				return false;

			DateTime timeSet;
			if (!lastFriendsUpload.TryGetValue(network, out timeSet))
				return true;

			TimeSpan deltaTime = DateTime.UtcNow - timeSet;
			if (deltaTime.TotalSeconds < 0) // system time changed
				return true;

			if (deltaTime >= UpdateFriendsListInterval)
				return true;

			return false;
		}

		public void SetNeedsToUpdateFriendsNow(SocialNetwork network, bool updateInNextUpdateProfileCall)
		{
			// Removing the timestamp makes the next GetNeedsToSetFriends return true; stamping now
			// suppresses uploads for one interval.
			if (updateInNextUpdateProfileCall)
			{
				lastFriendsUpload.Remove(network);
			}
			else
			{
				lastFriendsUpload[network] = DateTime.UtcNow;
			}
		}

		public void SetFriends(SocialNetwork network, IEnumerable<String> friendIDs)
		{
			if (friendIDs == null)
			{
				friends.Remove(network);
			}
			else
			{
				String[] list = friendIDs.ToArray();
				// A list of 1500 IDs keeps only its first 1000, and the change test below compares
				// the truncated list.
				if (list.Length > 1000) // truncate the list at 1000 ids
					Array.Resize(ref list, 1000);

				String[] oldFriends;
				friends.TryGetValue(network, out oldFriends);

				bool listChanged = (oldFriends == null) || (!oldFriends.SequenceEqual(list));
				// An unchanged list keeps its old timestamp, so setting the same friends again
				// does not trigger an upload.
				if (listChanged)
					SetNeedsToUpdateFriendsNow(network, true);

				this.friends[network] = list;
			}
		}

		public IEnumerable<String> GetFriends(SocialNetwork network)
		{
			String[] list;
			friends.TryGetValue(network, out list);
			return list;
		}

		public bool TestPlayer { get; set; }

		internal bool ProfileDataDirty { get; set; }

		public void UpdateProfile(TeamPlayCallback<LocalPlayer> callback)
		{
			this.Session.UpdateProfile(callback);
		}

		public void Register(String playerKey, TeamPlayCallback<LocalPlayer> callback)
		{
			if (String.IsNullOrEmpty(Name))
				throw new InvalidOperationException("Name is empty");
			if (String.IsNullOrEmpty(playerKey))
				throw new ArgumentException("playerKey must be set");

			// The dirty flag is cleared before the session call, so edits made after this point
			// count as new changes.
			ProfileDataDirty = false;
			this.Session.Register(playerKey, callback);
		}
	}
}
