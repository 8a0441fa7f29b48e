/*
 * Fetches the signed-in player's friend list from the Graph API one page of 25 at a time, chaining
 * each request from the previous response's callback. RefreshFriendsList checks sign-in and the
 * user_friends permission first, then hands an empty list to ContinueFetchingFriends, which keeps
 * adding to it. Only a completed fetch is stored in the static FriendsList and passed to the
 * caller. Any error yields a null callback and leaves FriendsList as it was. A sign-out observer,
 * registered on the first refresh, clears FriendsList when Facebook authentication is lost.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using Rebar.Util;
using Rebar.Saving;
using Rebar;
using UnityEngine;

public class FacebookFriendsList
{
	public static readonly string[] RequiredPermissions = { "user_friends" };

	public class Friend
	{
		public readonly string Name;
		public readonly string ID;

		public Friend(string name, string id)
		{
			this.Name = name;
			this.ID = id;
		}
	}

	/// <summary>
	/// Last completed list; null until the first full fetch and again after sign-out.
	/// </summary>
	public static List<Friend> FriendsList
	{
		get;
		private set;
	}

	private const int Limit = 25;
	/// <summary>
	/// With Limit 25, at most 40 requests run (the first plus 39 continuations), so at most 1000
	/// entries are read.
	/// </summary>
	private const int MaxContinues = 39; // This is a compromise between preventing infinite loops and having vanity statistics not overflow negative numbers.

	public static void RefreshFriendsList(System.Action<List<Friend>> callback)
	{
		if (callback == null)
		{
			// A no-op default lets every later path call callback without a null check.
			callback = delegate(List<FacebookFriendsList.Friend> obj) {
				// Noop
			};
		}
		if (IdentityProviderFacebook.Instance.AuthenticationState != IdentityProvider.State.Authenticated)
		{
			callback(null);
			return;
		}
		if (! FacebookSigninDialogManager.CheckIfPermissionsGranted(RequiredPermissions))
		{
			callback(null);
			return;
		}

		if (!listeningForSignOut)
		{
			// Registered lazily so that later sign-outs clear the cached FriendsList.
			StartListeningForSignOut();
		}

		List<Friend> newFriends = new List<Friend>();
		ContinueFetchingFriends(newFriends, 0, null, 0, callback);
	}

	private static void ContinueFetchingFriends(List<Friend> newFriends, int offset, string afterID, int continues, System.Action<List<Friend>> callback)
	{
		string request = "/me/friends?limit=" + Limit.ToStringInvariant() + "&offset=" + offset.ToStringInvariant();
		if (afterID != null)
		{
			// afterID is taken from the previous page's paging.next link and is sent alongside
			// offset.
			request += "&__after_id=" + afterID;
		}
		FB.API(request, HttpMethod.GET, delegate(IGraphResult graphResult) {
			if (! string.IsNullOrEmpty(graphResult.Error))
			{
				Debug.LogError("Error fetching friends: " + graphResult.Error);
				callback(null);
				return;
			}
			var result = graphResult.ResultDictionary;
			if (result == null)
			{
				Debug.LogError("No results from FB.API: " + graphResult.RawResult);
				callback(null);
				return;
			}
			var data = result.Get<List<object>, string, object>("data");
			if (data == null)
			{
				Debug.LogError("No data in friends request result: " + graphResult.RawResult);
				callback(null);
				return;
			}
			int nEntries = 0;
			int validNEntries = 0;
			foreach (object entry in data)
			{
				nEntries++;
				var dict = entry as Dictionary<string, object>;
				if (dict == null)
				{
					Debug.LogWarning("Data contained something that was not a dictionary: " + entry);
					continue;
				}
				string name = dict.Get("name", string.Empty);
				string id = dict.Get("id", string.Empty);
				if (string.IsNullOrEmpty(id))
				{
					Debug.LogWarning("Not a valid friend entry; missing ID");
					continue;
				}
				newFriends.Add(new Friend(name, id));
				validNEntries++;
			}
			// Another page is fetched only when this page was full and gave at least one valid
			// friend. For example, 25 entries with continues 0 requests offset 25, while a page of
			// 10 ends the fetch.
			if (validNEntries > 0 && nEntries >= Limit && continues < MaxContinues)
			{
				var paging = result.Get<Dictionary<string, object>, string, object>("paging");
				var next = paging.Get("next", string.Empty);
				string id = null;
				if ( ! string.IsNullOrEmpty(next))
				{
					// Pulls the __after_id value out of the next link, ending at the following '&'
					// or at the end of the string; if it is absent, id stays null and only offset
					// is sent.
					string idSearch = "&__after_id=";
					int idIndex = next.IndexOf(idSearch);
					if (idIndex >= 0)
					{
						int endIndex =  next.IndexOf("&", idIndex + idSearch.Length);
						int end = endIndex >= 0 ? endIndex : next.Length;
						id = next.Substring(idIndex + idSearch.Length, end - (idIndex + idSearch.Length));
					}
				}

				ContinueFetchingFriends(newFriends, offset + Limit, id, continues + 1, callback);
			}
			else
			{
				FriendsList = newFriends;
				callback(newFriends);
			}
		});
	}

	private static bool listeningForSignOut = false;
	private static void StartListeningForSignOut()
	{
		listeningForSignOut = true; // Never turn this off again; since NotificationCenter doesn't allow adding duplicates, the worst that will happen is that this function is called twice, which is no big deal.
		NotificationCenter.DefaultCenter.AddObserver(FacebookAuthenticationChanged, "IdentityProviderAuthenticationChangedNotification", IdentityProviderFacebook.Instance);
	}
	private static void FacebookAuthenticationChanged(Notification note)
	{
		if (IdentityProviderFacebook.Instance.AuthenticationState != IdentityProvider.State.Authenticated)
		{
			FriendsList = null;
		}
	}
}
