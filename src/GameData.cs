/*
 * Holds a player's whole save state as one serializable object: a map of seasons keyed by team,
 * plus one section each for stats, stamina, inventory, currency, player attributes, achievements,
 * daily smash, play rewards, team play and promo codes. DiffersFrom, HasNontrivialData, Validate
 * and CollectDifferences pass the work on to the matching methods of the sections. DiffersFrom and
 * HasNontrivialData ignore season entries that hold only trivial data. Before serializing, such
 * trivial entries are dropped; after deserializing, sections missing from older saves are
 * recreated. The constructor and the deserialization hook both end by calling Awake.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Reserialized game save data format.</summary>
[Serializable]
public class GameData
{
	/// <summary>The player's team.</summary>
	public int PlayerTeamIdentifier = -1;
	
	/// <summary>Overall career stats of the player.</summary>
	public StatsData Stats;

	/// <summary>Seasons that the player has played, potentially with different teams.</summary>
	public SerializableDictionary<int,SeasonData> Seasons;

	/// <summary>Stamina remaining for play.</summary>
	public StaminaData Stamina;

	/// <summary>Things in the Equipment Shed.</summary>
	internal InventoryData Inventory;

	/// <summary>Premium and basic currency.</summary>
	internal CurrencyData Currency;

	/// <summary>Attributes of the player that affect the physics engine, and the score.</summary>
	public PlayerAttributeData PlayerAttributes;
	
	/// <summary>
	/// Achievements that have been unlocked.
	/// </summary>
	public AchievementsData Achievements;

	/// <summary>
	/// Data for the Daily Smash game.
	/// </summary>
	[OptionalField(VersionAdded = 2)]
	public DailySmashData DailySmash;

	/// <summary>
	/// Data on daily play rewards.
	/// </summary>
	[OptionalField(VersionAdded = 3)]
	public PlayRewardData PlayRewards;
	
	/// <summary>
	/// Team Play specific data.
	/// </summary>
	[OptionalField(VersionAdded = 4)]
	public TeamPlayData TeamPlay;
	
	/// <summary>
	/// Added in the same version as TeamPlay, so older saves load it as null until
	/// SetValuesOnDeserialized replaces it.
	/// </summary>
	[OptionalField(VersionAdded = 4)]
	public PromoCodeData PromoCodeData;

	/// <summary>Creates new instnace with defaults.</summary>
	public GameData()
	{
		// Every section is created here so that none is null on a fresh object.
		Stats = new StatsData();
		Seasons = new SerializableDictionary<int, SeasonData>();
		Stamina = new StaminaData();
		Currency = new CurrencyData();
		Inventory = new InventoryData();
		PlayerAttributes = new PlayerAttributeData();
		Achievements = new AchievementsData();
		DailySmash = new DailySmashData();
		PlayRewards = new PlayRewardData();
		TeamPlay = new TeamPlayData();
		PromoCodeData = new PromoCodeData();

		// Awake runs last because it passes this object to PlayerAttributes, which must already
		// exist.
		Awake();
	}
	
	/// <summary>Magic properties to get the right season for the player.</summary>
	public SeasonData Season 
	{
		get {
			int effectiveIdentifier = PlayerTeamIdentifier;
			if (effectiveIdentifier < 0) {
				effectiveIdentifier = 0;
			}
				
			SeasonData ret;
			// The lookup uses the raw PlayerTeamIdentifier. If that team has no entry, an empty
			// SeasonData is created and stored, so reading Season can add to Seasons.
			// SetValuesOnSerializing drops the entry again if it stays trivial.
			if(!Seasons.TryGetValue(PlayerTeamIdentifier, out ret)) 
				 {
					 Seasons[PlayerTeamIdentifier] = ret = new SeasonData();
				 }
			return ret;
		}
	}

	public void SetPlayerTeamIdentifier (int newIdentifier)
	{
		PlayerTeamIdentifier = newIdentifier;
	}
	
	/// <summary>
	/// Determines whether this object has all its fields equal to another object's.
	/// </summary>
	/// <param name="other">The other object to compare for equality.</param>
	public bool DiffersFrom (GameData other)
	{
		// Only seasons with nontrivial data count, so an empty entry present on one side only does
		// not make the objects differ.
		HashSet<int> teamsWithData = new HashSet<int>();
		int otherTeamsWithData = 0;
		foreach (KeyValuePair<int, SeasonData> kvp in Seasons) {
			if (kvp.Value.HasNontrivialData())
			{
				teamsWithData.Add(kvp.Key);
			}
		}
		foreach (KeyValuePair<int, SeasonData> kvp in other.Seasons) {
			if (kvp.Value.HasNontrivialData())
			{
				// A team with real data in other but none here is a difference, returned at once.
				if(!teamsWithData.Contains(kvp.Key)) 
				{
					return true;
				}
				otherTeamsWithData ++;
				if(otherTeamsWithData > teamsWithData.Count)
				{
					return true;
				}
			}
		}
		// Every team counted in other is already known to be in the set, so equal counts mean both
		// sides hold real data for the same teams. For example, {1, 3} here and only {1} in other
		// gives 2 against 1 and returns true.
		if(teamsWithData.Count != otherTeamsWithData)
		{
			return true;
		}

		foreach(int identifier in teamsWithData) {
			// The set check above ensures other.Seasons has each of these keys.
			if(Seasons[identifier].DiffersFrom(other.Seasons[identifier])) {
				return true;
			}
		}
		
		return
			Stats.DiffersFrom (other.Stats) ||
			Stamina.DiffersFrom (other.Stamina) ||
			Currency.DiffersFrom (other.Currency) ||
			Inventory.DiffersFrom (other.Inventory) ||
			PlayerAttributes.DiffersFrom (other.PlayerAttributes) ||
			Achievements.DiffersFrom (other.Achievements) ||
			DailySmash.DiffersFrom (other.DailySmash) ||
			PlayRewards.DiffersFrom (other.PlayRewards) ||
			TeamPlay.DiffersFrom(other.TeamPlay);
	}
	
	/// <summary>
	/// Determines whether this instance has any changes that differ from publish values.
	/// </summary>
	public bool HasNontrivialData ()
	{
		foreach (SeasonData season in Seasons.Values) {
			if (season.HasNontrivialData())
			{
				return true;
			}
		}
		
		return
			Stats.HasNontrivialData () ||
			Stamina.HasNontrivialData () ||
			Currency.HasNontrivialData () ||
			Inventory.HasNontrivialData () ||
			PlayerAttributes.HasNontrivialData () ||
			Achievements.HasNonTrivialData () ||
			DailySmash.HasNonTrivialData () ||
			PlayRewards.HasNonTrivialData () ||
			TeamPlay.HasNonTrivialData();
	}
	
#region Testing

	/// <summary>
	/// Validates the content of this object (used to test json file correctness).
	/// </summary>
	public bool Validate() {
		if(Seasons == null)
		{
			return false;
		}
		foreach (SeasonData season in Seasons.Values) {
			if(!season.Validate())
			{
				return false;
			}
		}
		// Season.Validate goes through the Season getter, which may add an empty entry for the
		// current team.
		return Stats.Validate () &&
			Season.Validate () &&
			Stamina.Validate () &&
			Inventory.Validate () &&
			Currency.Validate () &&
			PlayerAttributes.Validate () &&
			Achievements.Validate () && 
			DailySmash.Validate () && 
			PlayRewards.Validate () &&
			TeamPlay.Validate();
	}

#endregion
	
	[OnSerializing]
	private void SetValuesOnSerializing(StreamingContext context)
	{
		// Keys are gathered first and removed in a second loop so Seasons is not changed while it
		// is being enumerated.
		List<int> teamsWithoutMeaningfulData = new List<int>();
		foreach (KeyValuePair<int, SeasonData> kvp in Seasons) {
			if(!kvp.Value.HasNontrivialData())
			{
				teamsWithoutMeaningfulData.Add(kvp.Key);
			}
		}
		foreach(int team in teamsWithoutMeaningfulData) {
			Seasons.Remove(team);
		}
	}
	
	[OnDeserialized]
	private void SetValuesOnDeserialized(StreamingContext context)
	{
		// OptionalField sections are absent from saves written before they were added and load as
		// null. They get fresh defaults here before Awake runs.
		if (DailySmash == null) {
			DailySmash = new DailySmashData();
		}
		if (PlayRewards == null) {
			PlayRewards = new PlayRewardData();
		}
		
		if (TeamPlay == null) {
			TeamPlay = new TeamPlayData();
		}

		if (PromoCodeData == null) {
			PromoCodeData = new PromoCodeData();
		}
		
		Awake ();
	}
	
	/// <summary>
	/// Shared by the constructor and SetValuesOnDeserialized, so both fresh and loaded objects
	/// reach PlayerAttributes.Awake.
	/// </summary>
	private void Awake() {
		PlayerAttributes.Awake (this);
	}

	public void CollectDifferences(GameData originalGameData, List<Difference> differences, string prefix)
	{
		Stats.CollectDifferences (originalGameData.Stats, differences, prefix + ".Stats");

		// Seasons are matched by team key. A team present only here is recorded with a null
		// original and its ToString as the new value, and the next loop records teams present only
		// in the original the other way round. Paths read as prefix + ".Seasons." + team name.
		foreach (KeyValuePair<int, SeasonData> currentEntry in Seasons) {
			SeasonData originalEntry;
			string typePrefix = prefix + ".Seasons." + Team.GetTeam(currentEntry.Key).TeamName;
			if (originalGameData.Seasons.TryGetValue (currentEntry.Key, out originalEntry)) {
				currentEntry.Value.CollectDifferences (originalEntry, differences, typePrefix);
			} else {
				differences.Add (new Difference (typePrefix, null, currentEntry.Value.ToString ()));
			}
		}
		foreach (KeyValuePair<int, SeasonData> originalEntry in originalGameData.Seasons) {
			if (!Seasons.ContainsKey(originalEntry.Key)) {
				string typePrefix = prefix + ".Seasons." + Team.GetTeam(originalEntry.Key).TeamName;
				differences.Add (new Difference (typePrefix, originalEntry.Value.ToString (), null));
			}
		}

		if (originalGameData.PlayerTeamIdentifier != PlayerTeamIdentifier) {
			differences.Add(new Difference(
				prefix + ".PlayerTeamIdentifier",
				Team.GetTeamName(originalGameData.PlayerTeamIdentifier),
				Team.GetTeamName(PlayerTeamIdentifier)));
		}

		// Each section gets the prefix extended by its own name; for example, "Game" becomes
		// "Game.Stamina".
		Stamina.CollectDifferences (originalGameData.Stamina, differences, prefix + ".Stamina");

		Inventory.CollectDifferences (originalGameData.Inventory, differences, prefix + ".Inventory");
		
		Currency.CollectDifferences (originalGameData.Currency, differences, prefix + ".Currency");
		
		PlayerAttributes.CollectDifferences (originalGameData.PlayerAttributes, differences, prefix + ".PlayerAttributes");
		
		Achievements.CollectDifferences (originalGameData.Achievements, differences, prefix + ".Achievements");

		DailySmash.CollectDifferences (originalGameData.DailySmash, differences, prefix + ".DailySmash");

		PlayRewards.CollectDifferences (originalGameData.PlayRewards, differences, prefix + ".PlayRewards");

		TeamPlay.CollectDifferences (originalGameData.TeamPlay, differences, prefix + ".TeamPlay");
	}
}
