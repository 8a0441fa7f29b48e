/*
 * Holds the prizes offered once a player has at least a given number of friends, read from a
 * config dictionary.
 */
using Rebar.Util;
using System.Collections.Generic;
using System.Linq;

public class TeamPlayFriendPrizeGroup
{
	public int NumberOfFriends { get; private set; }

	public TeamPlayPrizeGroup[] Prizes { get; private set; }

	public TeamPlayFriendPrizeGroup(Dictionary<string, object> dictionary)
	{
		// friendsRequired defaults to 1, and each dictionary in prizes becomes a
		// TeamPlayPrizeGroup.
		this.NumberOfFriends = dictionary.Get<int, string, object>("friendsRequired", 1);
    var prizeList = dictionary.GetList<string>("prizes");
    this.Prizes = prizeList.SelectDictionariesInList(
      (Dictionary<string, object> dict) => new TeamPlayPrizeGroup(dict)
    ).ToArray<TeamPlayPrizeGroup>();
  }
}
