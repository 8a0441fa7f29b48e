/*
 * Wraps the inherited TournamentData dictionary and derives the entry fee, display names, prize
 * level, and the team, MVP and friend prize tables from it. Each derived fee or table is built on
 * first read and kept in a private field, so later changes to TournamentData are not seen. Friend
 * prizes fall back to a built-in table, which is written into TournamentData when the key is
 * absent. Two lookups choose the friend tier at or just above a friend count, and
 * InviteUsingFacebook sends an app request that carries the tournament ID.
 */
using Facebook.Unity;
using Rebar.Sauron.TeamPlay;
using Rebar.Util;
using System;
using System.Collections.Generic;
using System.Linq;

public class TelratraTournament : Tournament
{
	/// <summary>
	/// Cache for EntryFee; null until the first read.
	/// </summary>
	private TournamentEntryFee fee;

	/// <summary>
	/// Caches for the prize tables, each filled once by GetPrizes or FriendMVPPrizes.
	/// </summary>
	private TeamPlayPrizeGroup[] teamPrizes;

	private TeamPlayPrizeGroup[] teamMVPPrizes;

	private TeamPlayPrizeGroup[] leagueMVPPrizes;

	private TeamPlayFriendPrizeGroup[] friendMVPPrizes;

	/// <summary>
	/// Returns the "cost" entry, or a built-in expression string when that key is absent.
	/// </summary>
	[Obsolete("Use EntryFee instead.")]
	public string Cost
	{
    get
    {
      return this.TournamentData.Get<string, string, object>(
        "cost",
        "seasonProgress=@log(3*percentThroughSeason+1, 4),dropoff=@max((((((teamPlace-1)/20)/2+0.5)**-2)-1)/3,0),@round(seasonProgress*dropoff*2000)"
      );
		}
	}

	public TournamentEntryFee EntryFee
	{
		get
		{
			if (this.fee == null)
			{
				// Basic and premium entry are allowed whenever their keys exist, even with a value
				// of 0; video and friend entry need an explicit true.
				bool allowBasicFee = this.TournamentData.ContainsKey("basicFee");
				int basicFee = this.TournamentData.Get<int, string, object>("basicFee", 0);
				bool allowPremiumFee = this.TournamentData.ContainsKey("premiumFee");
				int premiumFee = this.TournamentData.Get<int, string, object>("premiumFee", 0);
				bool allowEntryByWatchingVideo = this.TournamentData.Get<bool, string, object>("allowEntryWithVideo", false);
				bool allowEntryByInvitingFriend = this.TournamentData.Get<bool, string, object>("allowEntryByInvitingFriend", false);
				// With no entry route configured, entry falls back to a basic fee of 50.
				if (!allowBasicFee && !allowPremiumFee && !allowEntryByWatchingVideo && !allowEntryByInvitingFriend)
				{
					allowBasicFee = true;
					basicFee = 50;
				}
				this.fee = new TournamentEntryFee(allowEntryByWatchingVideo, allowBasicFee, basicFee, allowPremiumFee, premiumFee, allowEntryByInvitingFriend);
			}
			return this.fee;
		}
	}

	public string Name
	{
		get
		{
      string text = this.TournamentData.Get<string, string, object>("name", string.Empty);
			// Without a configured name, a name is derived from the tournament's length.
			if (string.IsNullOrEmpty(text))
			{
				TimeSpan timeSpan = this.EndDate - this.StartDate;
				double totalHours = timeSpan.TotalHours;
				// Days are used when the length is within just under 0.04 of a whole day: 72.5
				// hours is 3.02 days and gives "3-DAY TOURNAMENT", while 71 hours is 2.958 days,
				// 0.042 off, and gives "71-HOUR TOURNAMENT".
				if (Math.Abs(totalHours / 24.0 - Math.Round(totalHours / 24.0)) < 0.03999999910593033)
				{
					return Math.Round(totalHours / 24.0) + "-DAY TOURNAMENT";
				}
				return Math.Round(totalHours) + "-HOUR TOURNAMENT";
			}
			// A configured name is returned upper-cased with invariant culture rules.
			return text.ToUpperInvariant();
		}
	}

	public string ShortName
	{
		get
		{
      string shortName = this.TournamentData.Get<string, string, object>("shortName", string.Empty);
			// Without a shortName entry the full name is used minus a trailing " TOURNAMENT", so
			// "3-DAY TOURNAMENT" becomes "3-DAY"; a name without that suffix is returned whole.
			if (string.IsNullOrEmpty(shortName))
			{
				shortName = this.Name;
				if (this.Name.EndsWith(" TOURNAMENT"))
				{
					return this.Name.Substring(0, this.Name.Length - " TOURNAMENT".Length);
				}
			}
			return shortName;
		}
	}

	public float PrizeLevel
	{
		get
		{
    // A configured prizeLevel takes precedence; otherwise the level is the length in weeks, so a
    // 14-day tournament gives 2 and a 3.5-day one gives 0.5.
    if (this.TournamentData.ContainsKey("prizeLevel"))
      return this.TournamentData.Get<float, string, object>("prizeLevel", 0f);
			else
      return (float)(this.EndDate - this.StartDate).TotalDays / 7f;
		}
	}

	public TeamPlayPrizeGroup[] TeamPrizes
	{
		get
		{
      return this.GetPrizes("team", ref this.teamPrizes);
		}
	}

	public TeamPlayPrizeGroup[] TeamMVPPrizes
	{
		get
		{
      return this.GetPrizes("teamMVP", ref this.teamMVPPrizes);
		}
	}

	public TeamPlayPrizeGroup[] LeagueMVPPrizes
	{
		get
		{
      return this.GetPrizes("leagueMVP", ref this.leagueMVPPrizes);
		}
	}

	public TeamPlayFriendPrizeGroup[] FriendMVPPrizes
	{
		get
		{
      // The fallback below writes into TournamentData, so anything else reading the "friendMVP"
      // key also sees the built-in table.
      if (this.friendMVPPrizes == null)
      {
        if (!this.TournamentData.ContainsKey("friendMVP"))
        {
          // Parses a wrapper object and keeps its "friendMVP" array, which holds tiers for 2
          // through 10 friends that reward the top one to three friend ranks.
          this.TournamentData["friendMVP"] = (Rebar.Util.JSONObject.Parse(@"{""friendMVP"":
[
  {
    ""prizes"": [
      {
        ""prizes"": {
          ""quantity"": ""100"",
          ""currency"": ""basic""
        },
        ""expression"": ""friendMVPRank == 1"",
        ""placeDisplay"": ""1st""
      }
    ],
    ""friendsRequired"": 2
  },
  {
    ""prizes"": [
      {
        ""prizes"": {
          ""quantity"": ""500"",
          ""currency"": ""basic""
        },
        ""expression"": ""friendMVPRank == 1"",
        ""placeDisplay"": ""1st""
      },
      {
        ""prizes"": {
          ""quantity"": ""100"",
          ""currency"": ""basic""
        },
        ""expression"": ""friendMVPRank == 2"",
        ""placeDisplay"": ""2nd""
      }
    ],
    ""friendsRequired"": 3
  },
  {
    ""prizes"": [
      {
        ""prizes"": {
          ""quantity"": ""2000"",
          ""currency"": ""basic""
        },
        ""expression"": ""friendMVPRank == 1"",
        ""placeDisplay"": ""1st""
      },
      {
        ""prizes"": {
          ""quantity"": ""500"",
          ""currency"": ""basic""
        },
        ""expression"": ""friendMVPRank == 2"",
        ""placeDisplay"": ""2nd""
      },
      {
        ""prizes"": {
          ""quantity"": ""100"",
          ""currency"": ""basic""
        },
        ""expression"": ""friendMVPRank == 3"",
        ""placeDisplay"": ""3rd""
      }
    ],
    ""friendsRequired"": 4
  },
  {
    ""prizes"": [
      {
        ""prizes"": {
          ""quantity"": ""10"",
          ""currency"": ""premium""
        },
        ""expression"": ""friendMVPRank == 1"",
        ""placeDisplay"": ""1st""
      },
      {
        ""prizes"": {
          ""quantity"": ""2000"",
          ""currency"": ""basic""
        },
        ""expression"": ""friendMVPRank == 2"",
        ""placeDisplay"": ""2nd""
      },
      {
        ""prizes"": {
          ""quantity"": ""500"",
          ""currency"": ""basic""
        },
        ""expression"": ""friendMVPRank == 3"",
        ""placeDisplay"": ""3rd""
      }
    ],
    ""friendsRequired"": 5
  },
  {
    ""prizes"": [
      {
        ""prizes"": {
          ""quantity"": ""50"",
          ""currency"": ""premium""
        },
        ""expression"": ""friendMVPRank == 1"",
        ""placeDisplay"": ""1st""
      },
      {
        ""prizes"": {
          ""quantity"": ""10"",
          ""currency"": ""premium""
        },
        ""expression"": ""friendMVPRank == 2"",
        ""placeDisplay"": ""2nd""
      },
      {
        ""prizes"": {
          ""quantity"": ""2000"",
          ""currency"": ""basic""
        },
        ""expression"": ""friendMVPRank == 3"",
        ""placeDisplay"": ""3rd""
      }
    ],
    ""friendsRequired"": 6
  },
  {
    ""prizes"": [
      {
        ""prizes"": {
          ""quantity"": ""100"",
          ""currency"": ""premium""
        },
        ""expression"": ""friendMVPRank == 1"",
        ""placeDisplay"": ""1st""
      },
      {
        ""prizes"": {
          ""quantity"": ""50"",
          ""currency"": ""premium""
        },
        ""expression"": ""friendMVPRank == 2"",
        ""placeDisplay"": ""2nd""
      },
      {
        ""prizes"": {
          ""quantity"": ""10"",
          ""currency"": ""premium""
        },
        ""expression"": ""friendMVPRank == 3"",
        ""placeDisplay"": ""3rd""
      }
    ],
    ""friendsRequired"": 7
  },
  {
    ""prizes"": [
      {
        ""prizes"": {
          ""quantity"": ""200"",
          ""currency"": ""premium""
        },
        ""expression"": ""friendMVPRank == 1"",
        ""placeDisplay"": ""1st""
      },
      {
        ""prizes"": {
          ""quantity"": ""100"",
          ""currency"": ""premium""
        },
        ""expression"": ""friendMVPRank == 2"",
        ""placeDisplay"": ""2nd""
      },
      {
        ""prizes"": {
          ""quantity"": ""50"",
          ""currency"": ""premium""
        },
        ""expression"": ""friendMVPRank == 3"",
        ""placeDisplay"": ""3rd""
      }
    ],
    ""friendsRequired"": 8
  },
  {
    ""prizes"": [
      {
        ""prizes"": {
          ""quantity"": ""300"",
          ""currency"": ""premium""
        },
        ""expression"": ""friendMVPRank == 1"",
        ""placeDisplay"": ""1st""
      },
      {
        ""prizes"": {
          ""quantity"": ""200"",
          ""currency"": ""premium""
        },
        ""expression"": ""friendMVPRank == 2"",
        ""placeDisplay"": ""2nd""
      },
      {
        ""prizes"": {
          ""quantity"": ""100"",
          ""currency"": ""premium""
        },
        ""expression"": ""friendMVPRank == 3"",
        ""placeDisplay"": ""3rd""
      }
    ],
    ""friendsRequired"": 9
  },
  {
    ""prizes"": [
      {
        ""prizes"": {
          ""quantity"": ""500"",
          ""currency"": ""premium""
        },
        ""expression"": ""friendMVPRank == 1"",
        ""placeDisplay"": ""1st""
      },
      {
        ""prizes"": {
          ""quantity"": ""300"",
          ""currency"": ""premium""
        },
        ""expression"": ""friendMVPRank == 2"",
        ""placeDisplay"": ""2nd""
      },
      {
        ""prizes"": {
          ""quantity"": ""200"",
          ""currency"": ""premium""
        },
        ""expression"": ""friendMVPRank == 3"",
        ""placeDisplay"": ""3rd""
      }
    ],
    ""friendsRequired"": 10
  }
]}")).ToDictionary()["friendMVP"];

        }
        // Reads either the configured list or the inserted one; entries that are not dictionaries
        // are skipped.
        this.friendMVPPrizes = this.LoadFriendMVPPrizes();
      }
      return this.friendMVPPrizes;
		}
	}

	public TelratraTournament(TeamPlaySession session, long tournamentID) : base(session, tournamentID)
	{
	}

	/// <summary>
	/// Chooses the tier with the largest friend requirement not above count: with the built-in
	/// table, 5 friends gives the 5-friend tier and 1 gives null. When two tiers have equal
	/// requirements, the earlier one is kept.
	/// </summary>
	public TeamPlayFriendPrizeGroup GetFriendPrizesForFriendCount(int count)
	{
		if (this.FriendMVPPrizes == null)
		{
			return null;
		}
		TeamPlayFriendPrizeGroup result = null;
		int bestFriendCount = int.MinValue;
		TeamPlayFriendPrizeGroup[] friendMVPPrizes = this.FriendMVPPrizes;
		for (int i = 0; i < friendMVPPrizes.Length; i++)
		{
			TeamPlayFriendPrizeGroup teamPlayFriendPrizeGroup = friendMVPPrizes[i];
			if (teamPlayFriendPrizeGroup.NumberOfFriends <= count && teamPlayFriendPrizeGroup.NumberOfFriends > bestFriendCount)
			{
				bestFriendCount = teamPlayFriendPrizeGroup.NumberOfFriends;
				result = teamPlayFriendPrizeGroup;
			}
		}
		return result;
	}

	/// <summary>
	/// Chooses the tier with the smallest requirement strictly above count, such as the 6-friend
	/// tier for 5 friends; with the built-in table, 10 or more gives null.
	/// </summary>
	public TeamPlayFriendPrizeGroup GetFriendPrizesForFriendCountGreaterThan(int count)
	{
		if (this.FriendMVPPrizes == null)
		{
			return null;
		}
		TeamPlayFriendPrizeGroup result = null;
		int bestFriendCount = int.MaxValue;
		TeamPlayFriendPrizeGroup[] friendMVPPrizes = this.FriendMVPPrizes;
		for (int i = 0; i < friendMVPPrizes.Length; i++)
		{
			TeamPlayFriendPrizeGroup teamPlayFriendPrizeGroup = friendMVPPrizes[i];
			if (teamPlayFriendPrizeGroup.NumberOfFriends > count && teamPlayFriendPrizeGroup.NumberOfFriends < bestFriendCount)
			{
				bestFriendCount = teamPlayFriendPrizeGroup.NumberOfFriends;
				result = teamPlayFriendPrizeGroup;
			}
		}
		return result;
	}

	/// <summary>
	/// Fills the caller's cache field through ref on first use, so each table is read only once.
	/// </summary>
	private TeamPlayPrizeGroup[] GetPrizes(string dictionaryName, ref TeamPlayPrizeGroup[] loadedPrizes)
	{
		if (loadedPrizes == null)
		{
      // A missing key yields the null default, which SelectDictionariesInList turns into an empty
      // array, so the cache is not left null.
      loadedPrizes = this.LoadPrizes(this.TournamentData.Get<List<object>, string, object>(
        dictionaryName, null
      ));
		}
		return loadedPrizes;
	}

	/// <summary>
	/// Shared by the team, team MVP and league MVP tables.
	/// </summary>
	private TeamPlayPrizeGroup[] LoadPrizes(List<object> prizeList)
	{
		return prizeList.SelectDictionariesInList(
			(Dictionary<string, object> dict) => new TeamPlayPrizeGroup(dict)
		).ToArray<TeamPlayPrizeGroup>();
	}

	private TeamPlayFriendPrizeGroup[] LoadFriendMVPPrizes()
	{
    var friendPrizeList = this.TournamentData.Get<List<object>, string, object>(
      "friendMVP", null
    );
    return friendPrizeList.SelectDictionariesInList(
      (Dictionary<string, object> dict) => new TeamPlayFriendPrizeGroup(dict)
    ).ToArray<TeamPlayFriendPrizeGroup>();
  }

	public void InviteUsingFacebook(FacebookDelegate<IAppRequestResult> callback = null)
	{
		string message = "Play a tournament with me!";
		// The request data is a small JSON object with the tournament ID under "trn", for example
		// {"trn":12}.
		string data = "{\"trn\":" + StringUtil.ToStringInvariant(this.TournamentID) + "}";
		string title = "PRITANEX® Hockey Target Smash™";
		// Sends a Facebook app request to at most 40 recipients with no preset, filtered or
		// excluded users; callback receives the result.
		FB.AppRequest(message, null, null, null, new int?(40), data, title, callback);
	}
}
