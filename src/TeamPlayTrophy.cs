/*
 * Defines three trophy kinds, each with six icon tiers reached at counts of 0, 1, 3, 5, 10 and 25.
 * GetIconForCount picks the highest tier a count reaches, loads that tier's prefab once and keeps
 * the instance in LoadedIcons, so later calls return its ItemResources icon. UnloadAllIcons
 * destroys those instances and empties the cache.
 */
using Rebar.Util;
using UnityEngine;

public class TeamPlayTrophy
{
  private string[] IconResourceScenes;

	private int[] CountRequiredForIcon;

	private GameObject[] LoadedIcons;

	public static readonly TeamPlayTrophy TeamMVPTrophy = new TeamPlayTrophy(
    "Team MVP",
    new string[] {
      "TrophyIconMVP0",
      "TrophyIconMVP1",
      "TrophyIconMVP2",
      "TrophyIconMVP3",
      "TrophyIconMVP4",
      "TrophyIconMVP5"
    },
    new int[] {
      0,
      1,
      3,
      5,
      10,
      25
    }
  );

	public static readonly TeamPlayTrophy LeagueMVPTrophy = new TeamPlayTrophy(
    "League MVP",
    new string[] {
      "TrophyIconLMVP0",
      "TrophyIconLMVP1",
      "TrophyIconLMVP2",
      "TrophyIconLMVP3",
      "TrophyIconLMVP4",
      "TrophyIconLMVP5"
    },
    new int[] {
      0,
      1,
      3,
      5,
      10,
      25
    }
  );

	public static readonly TeamPlayTrophy WinningTeamTrophy = new TeamPlayTrophy(
    "Winning Team",
    new string[] {
      "TrophyIconWon0",
      "TrophyIconWon1",
      "TrophyIconWon2",
      "TrophyIconWon3",
      "TrophyIconWon4",
      "TrophyIconWon5"
    },
    new int[] {
      0,
      1,
      3,
      5,
      10,
      25
    }
  );

	public string Name { get; protected set; }

	private TeamPlayTrophy(string name, string[] iconResources, int[] trophyCounts)
	{
		this.Name = name;
		this.IconResourceScenes = iconResources;
		this.CountRequiredForIcon = trophyCounts;
		// One cache slot per tier; the icon name and count arrays must be the same length, with
		// counts in ascending order.
		this.LoadedIcons = new GameObject[trophyCounts.Length];
	}

	public Sprite GetIconForCount(int count)
	{
		int iconIndexForCount = this.GetIconIndexForCount(count);
		if (this.LoadedIcons[iconIndexForCount])
		{
			return this.LoadedIcons[iconIndexForCount].GetComponent<ItemResources>().Icon;
		}
		// If the loader runs this callback before returning, the icon is read below; otherwise
		// this call returns null and a later call finds the cached instance.
		PrefabLoader.Load(this.IconResourceScenes[iconIndexForCount], delegate(GameObject go)
		{
			go = (GameObject)UnityEngine.Object.Instantiate(go);
			if (go)
			{
				ItemResources component = go.GetComponent<ItemResources>();
				if (component)
				{
					this.LoadedIcons[iconIndexForCount] = go;
				}
				else
				{
					// An instance without ItemResources is discarded, so its slot stays empty.
					UnityEngine.Object.Destroy(go);
				}
			}
		}, false);
		if (this.LoadedIcons[iconIndexForCount])
		{
			return this.LoadedIcons[iconIndexForCount].GetComponent<ItemResources>().Icon;
		}
		return null;
	}

	private int GetIconIndexForCount(int count)
	{
		int result = 0;
		for (int i = 0; i < this.IconResourceScenes.Length; i++)
		{
			// With ascending thresholds the loop stops at the first one above count: count 4 gives
			// index 2, and any count below 1 gives 0.
			if (this.CountRequiredForIcon[i] <= count)
			{
				result = i;
			}
			else
			{
				break;
			}
		}
		return result;
	}

	public void UnloadAllIcons()
	{
		for (int i = 0; i < this.LoadedIcons.Length; i++)
		{
			if (this.LoadedIcons[i])
			{
				UnityEngine.Object.Destroy(this.LoadedIcons[i]);
			}
			this.LoadedIcons[i] = null;
		}
	}
}
