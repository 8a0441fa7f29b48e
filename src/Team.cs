/*
 * Holds a fixed table of 30 teams, built the first time Teams is read, with lookups by identifier
 * and a choice of a default team. Building the table also publishes each team's identifier to
 * EvaluatorVariables. DefaultTeam picks a random team once and caches it, and LoadNearestTeam is a
 * Unity coroutine that replaces that pick with the team nearest to the location in a geoIP reply.
 * Both share the static defaultTeam field, so whichever sets it first wins and later calls return
 * it unchanged.
 */
using System;
using System.Collections;

using UnityEngine;

using Rebar.Sauron;
using Rebar.Util;

/// <summary>
/// A read-only team record. Instances come only from the private constructor inside the Teams
/// table.
/// </summary>
public class Team
{
    public enum PRITANEXConference
    {
        East,
        West
    }
    
    /// <summary>
    /// Team identifiers. Each value matches the team's position in Teams, so an identifier also
    /// works as an array index.
    /// </summary>
    public const int AnaheimDucks = 0;
    public const int ArizonaCoyotes = 1;
    public const int BostonBruins = 2;
    public const int BuffaloSabres = 3;
    public const int CalgaryFlames = 4;
    public const int CarolinaHurricanes = 5;
    public const int ChicagoBlackhawks = 6;
    public const int ColoradoAvalanche = 7;
    public const int ColumbusBlueJackets = 8;
    public const int DallasStars = 9;
    public const int DetroitRedWings = 10;
    public const int EdmontonOilers = 11;
    public const int FloridaPanthers = 12;
    public const int LosAngelesKings = 13;
    public const int MinnesotaWild = 14;
    public const int MontrealCanadiens = 15;
    public const int NashvillePredators = 16;
    public const int NewJerseyDevils = 17;
    public const int NewYorkIslanders = 18;
    public const int NewYorkRangers = 19;
    public const int OttawaSenators = 20;
    public const int PhiladelphiaFlyers = 21;
    public const int PittsburghPenguins = 22;
    public const int StLouisBlues = 23;
    public const int SanJoseSharks = 24;
    public const int TampaBayLightning = 25;
    public const int TorontoMapleLeafs = 26;
    public const int VancouverCanucks = 27;
    public const int WashingtonCapitals = 28;
    public const int WinnipegJets = 29;
    
    public readonly string TeamLocation;
    public readonly string TeamName;
    public readonly string Name;
    
    /// <summary>
    /// Prefix of the scene names built below. It has no spaces or punctuation, for example
    /// "StLouisBlues".
    /// </summary>
    private readonly string ResourceName;
    
    /// <summary>
    /// Returns the resource prefix plus a fixed suffix. For example, "StLouisBlues" gives
    /// "StLouisBluesHome", and the properties below give "...Road", "...Goalie" and "...Arena".
    /// </summary>
    public string HomeUniformSceneName {
        get { return ResourceName + "Home"; }
    }
    public string RoadUniformSceneName {
        get { return ResourceName + "Road"; }
    }
    public string GoalieSceneName {
        get { return ResourceName + "Goalie"; }
    }
    public string ArenaSceneName {
        get { return ResourceName + "Arena"; }
    }
    
    public readonly PRITANEXConference Conference;
    public readonly int Identifier;
    /// <summary>
    /// x holds latitude and y holds longitude, in degrees, narrowed from double to float.
    /// </summary>
    public readonly Vector2 GPSLocation;
    
    /// <summary>
    /// Colour with RGBA channels in the 0 to 1 range.
    /// </summary>
    public readonly Color TeamColor;
    
    private Team(string teamLocation, string teamName, string resourceName, PRITANEXConference conference, int id, double latitude, double longitude, Color teamColor)
    {
        this.TeamLocation = teamLocation;
        this.TeamName = teamName;
        // Joins location and name with one space, so "St. Louis" and "Blues" give "St. Louis
        // Blues".
        this.Name = teamLocation + " " + teamName;
        this.ResourceName = resourceName;
        this.Conference = conference;
        this.Identifier = id;
        this.GPSLocation = new Vector2((float) latitude, (float) longitude);

        this.TeamColor = teamColor;
    }
    
    /// <summary>
    /// Null until Teams is first read. After that it holds the same array for the life of the
    /// program.
    /// </summary>
    private static Team[] teams;
    
    public static Team[] Teams {
        get {
            // The table is built on first access only, so the variable registration below also
            // runs just once.
            if (teams == null) {
                teams = new Team[] {
                    new Team("Anaheim", "Ducks", "AnaheimDucks", Team.PRITANEXConference.West, Team.AnaheimDucks, 33.8078150628187, -117.87654161453247, new Color(0.14f, 0.12f, 0.13f, 1f)),
                    new Team("Arizona", "Coyotes", "ArizonaCoyotes", Team.PRITANEXConference.West, Team.ArizonaCoyotes, 33.53171403984821, -112.26128339767456, new Color(0.6f, 0f, 0.18f, 1f)),
                    new Team("Boston", "Bruins", "BostonBruins", Team.PRITANEXConference.East, Team.BostonBruins, 42.366281167807934, -71.06226593255997, new Color(0.13f, 0.12f, 0.12f, 1f)),
                    new Team("Buffalo", "Sabres", "BuffaloSabres", Team.PRITANEXConference.East, Team.BuffaloSabres, 42.87494984499334, -78.87632131576538, new Color(0f, 0.17f, 0.38f, 1f)),
                    new Team("Calgary", "Flames", "CalgaryFlames", Team.PRITANEXConference.West, Team.CalgaryFlames, 51.03745752757153, -114.05205488204956, new Color(0.9f, 0.09f, 0.21f, 1f)),
                    new Team("Carolina", "Hurricanes", "CarolinaHurricanes", Team.PRITANEXConference.East, Team.CarolinaHurricanes, 35.803320112371956, -78.72194677591324, new Color(0.9f, 0.09f, 0.21f, 1f)),
                    new Team("Chicago", "Blackhawks", "ChicagoBlackhawks", Team.PRITANEXConference.West, Team.ChicagoBlackhawks, 41.88058924492546, -87.67414927482605, new Color(0.89f, 0.09f, 0.21f, 1f)),
                    new Team("Colorado", "Avalanche", "ColoradoAvalanche", Team.PRITANEXConference.West, Team.ColoradoAvalanche, 39.74856961976832, -105.00763803720474, new Color(0.52f, 0f, 0.21f, 1f)),
                    new Team("Columbus", "Blue Jackets", "ColumbusBlueJackets", Team.PRITANEXConference.East, Team.ColumbusBlueJackets, 39.96927220845562, -83.00610780715942, new Color(0f, 0.17f, 0.38f, 1f)),
                    new Team("Dallas", "Stars", "DallasStars", Team.PRITANEXConference.West, Team.DallasStars, 32.790420054007754, -96.81029230356216, new Color(0f, 0.44f, 0.29f, 1f)),
                    new Team("Detroit", "Red Wings", "DetroitRedWings", Team.PRITANEXConference.East, Team.DetroitRedWings, 42.32514033170812, -83.05145859718323, new Color(0.9f, 0.09f, 0.21f, 1f)),
                    new Team("Edmonton", "Oilers", "EdmontonOilers", Team.PRITANEXConference.West, Team.EdmontonOilers, 53.571294635376056, -113.45601975917816, new Color(0f, 0.24f, 0.49f, 1f)),
                    new Team("Florida", "Panthers", "FloridaPanthers", Team.PRITANEXConference.East, Team.FloridaPanthers, 26.15837033358863, -80.32539546489716, new Color(0.9f, 0.09f, 0.21f, 1f)),
                    new Team("Los Angeles", "Kings", "LosAngelesKings", Team.PRITANEXConference.West, Team.LosAngelesKings, 34.04303865743706, -118.26711416244507, new Color(0.14f, 0.12f, 0.13f, 1f)),
                    new Team("Minnesota", "Wild", "MinnesotaWild", Team.PRITANEXConference.West, Team.MinnesotaWild, 44.94488683641523, -93.10120761394501, new Color(0.76f, 0.06f, 0.18f, 1f)),
                    new Team("Montréal", "Canadiens", "MontrealCanadiens", Team.PRITANEXConference.East, Team.MontrealCanadiens, 45.49591319297404, -73.56908798217773, new Color(0.76f, 0.07f, 0.18f, 1f)),
                    new Team("Nashville", "Predators", "NashvillePredators", Team.PRITANEXConference.West, Team.NashvillePredators, 36.15911963214768, -86.77848190069199, new Color(0.99f, 0.73f, 0.18f, 1f)),
                    new Team("New Jersey", "Devils", "NewJerseyDevils", Team.PRITANEXConference.East, Team.NewJerseyDevils, 40.733611, -74.171111, new Color(0.89f, 0.09f, 0.21f, 1f)),
                    new Team("New York", "Islanders", "NewYorkIslanders", Team.PRITANEXConference.East, Team.NewYorkIslanders, 40.7228416889373, -73.59057247638702, new Color(0f, 0.32f, 0.6f, 1f)),
                    new Team("New York", "Rangers", "NewYorkRangers", Team.PRITANEXConference.East, Team.NewYorkRangers, 40.750481718523844, -73.9935502409935, new Color(0f, 0.36f, 0.67f, 1f)),
                    new Team("Ottawa", "Senators", "OttawaSenators", Team.PRITANEXConference.East, Team.OttawaSenators, 45.2968034780928, -75.92723786830902, new Color(0.9f, 0.09f, 0.21f, 1f)),
                    new Team("Philadelphia", "Flyers", "PhiladelphiaFlyers", Team.PRITANEXConference.East, Team.PhiladelphiaFlyers, 39.90112133861436, -75.17172664403915, new Color(0.95f, 0.47f, 0.21f, 1f)),
                    new Team("Pittsburgh", "Penguins", "PittsburghPenguins", Team.PRITANEXConference.East, Team.PittsburghPenguins, 40.439444, -79.989167, new Color(0.14f, 0.12f, 0.13f, 1f)),
                    new Team("St. Louis", "Blues", "StLouisBlues", Team.PRITANEXConference.West, Team.StLouisBlues, 38.62677200283504, -90.20258724689484, new Color(0.12f, 0.25f, 0.49f, 1f)),
                    new Team("San Jose", "Sharks", "SanJoseSharks", Team.PRITANEXConference.West, Team.SanJoseSharks, 37.33274407376185, -121.90135449171066, new Color(0f, 0.47f, 0.55f, 1f)),
                    new Team("Tampa Bay", "Lightning", "TampaBayLightning", Team.PRITANEXConference.East, Team.TampaBayLightning, 27.94266136819524, -82.45185881853104, new Color(0f, 0.24f, 0.49f, 1f)),
                    new Team("Toronto", "Maple Leafs", "TorontoMapleLeafs", Team.PRITANEXConference.East, Team.TorontoMapleLeafs, 43.64329216093772, -79.37907457351685, new Color(0f, 0.24f, 0.49f, 1f)),
                    new Team("Vancouver", "Canucks", "VancouverCanucks", Team.PRITANEXConference.West, Team.VancouverCanucks, 49.276586305613904, -123.11197221279144, new Color(0f, 0.24f, 0.49f, 1f)),
                    new Team("Washington", "Capitals", "WashingtonCapitals", Team.PRITANEXConference.East, Team.WashingtonCapitals, 38.898007404102145, -77.02102392911911, new Color(0.89f, 0.09f, 0.21f, 1f)),
                    new Team("Winnipeg", "Jets", "WinnipegJets", Team.PRITANEXConference.West, Team.WinnipegJets, 49.892892, -97.143836, new Color(0f, 0.17f, 0.38f, 1f)),
                };
                
                // Registers a variable per team. Dots and spaces are removed from the location and
                // spaces from the name. For example, "St. Louis" and "Blues" give
                // "Team.StLouisBlues.Identifier" with the value 23.0.
                foreach (Team team in teams) {
                    EvaluatorVariables.Instance.SetVariable("Team." + team.TeamLocation.Replace(".", string.Empty).Replace(" ", string.Empty) + team.TeamName.Replace(" ", string.Empty) + ".Identifier", (double) team.Identifier);
                }
            }
            
            return teams;
        }
    }

    /// <summary>
    /// Returns the array position of the team with that identifier, or -1 if none matches. The
    /// table is listed in identifier order, so ids 0 to 29 map to themselves and 30 gives -1.
    /// </summary>
    public static int GetIndexOfTeam(int teamID) {
        for(int i = 0; i < Teams.Length; i++) {
            var team = Teams[i];
            if(team.Identifier == teamID) {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Does a linear search by identifier and returns null when nothing matches.
    /// </summary>
    public static Team GetTeam(int identifier)
    {
        foreach (Team team in Teams)
            if (team.Identifier == identifier)
                return team;
        return null;
    }

    /// <summary>
    /// Gives only the team name without its location, for example "Blues". It returns "Unset" for
    /// -1 and "Unknown Team 42" for an unmatched id such as 42.
    /// </summary>
    public static string GetTeamName(int identifier)
    {
        if(identifier == -1) {
            return "Unset";
        }

        Team team = GetTeam(identifier);
        return (team != null) ? team.TeamName : "Unknown Team " + identifier;
    }
    
    /// <summary>
    /// Shared by DefaultTeam and LoadNearestTeam. Once it is non-null, neither one replaces it
    /// except through the nearest-team search below.
    /// </summary>
    private static Team defaultTeam;
    
    public static Team DefaultTeam {
        get {
            // Picks a random index by scaling Random.value by 29 and rounding. A value of 0.5
            // gives 14.5, which Mathf.RoundToInt rounds to the even 14.
            if (defaultTeam == null)
                defaultTeam = Team.Teams[Mathf.RoundToInt(UnityEngine.Random.value * (Team.Teams.Length - 1))];
                
            return defaultTeam;
        }
    }
    /// <summary>
    /// Must be run as a coroutine. It returns at once if a default team already exists, including
    /// while an earlier run is still waiting on its request.
    /// </summary>
    public static IEnumerator LoadNearestTeam()
    {
        if (defaultTeam != null)
            yield break;
        
        // Sets the random default before the request, so every early exit below still leaves a
        // team chosen.
        defaultTeam = Team.DefaultTeam;
        
        // Sends an HTTPS request to the host given by Sauron.HostName. The coroutine then resumes
        // when the download completes.
        WWW data = new WWW("https://" + Sauron.HostName + "/geoIP");
        yield return data;
        
        // On a network error, or a reply that does not parse, the random default stays in place.
        if (data.error != null)
            yield break;
        
        JSONObject obj = JSONObject.Parse(data.text);
        if (obj == null)
            yield break;
        
        // Only a reply that names a country other than "US" or "CA" stops the search. A reply with
        // no country_code goes on to the location check.
        if (obj.ContainsKey("country_code"))
        {
            string country = obj.GetString("country_code");
            if (!country.Equals("US") && !country.Equals("CA"))
                yield break;
        }
        
        // Both coordinates must be present. Otherwise the random default is kept.
        if (obj.ContainsKey("latitude") && obj.ContainsKey("longitude"))
        {
            double lat = obj.GetNumber("latitude");
            double lon = obj.GetNumber("longitude");
            Vector2 location = new Vector2((float) lat, (float) lon);
            
            // Starts at positive infinity so the first team always becomes the best so far.
            double bestDistSq = double.PositiveInfinity;
            Team bestTeam = null;
            
            foreach (Team team in Team.Teams)
            {
                // Compares squared planar distance in degrees of latitude and longitude, not true
                // ground distance. Squaring keeps the ordering without a square root.
                double distSq = (location - team.GPSLocation).sqrMagnitude;
                // The strict less-than keeps the earlier team when two distances are equal.
                if (distSq < bestDistSq)
                {
                    bestTeam = team;
                    bestDistSq = distSq;
                }
            }
            
            // Overwrites the random pick made at the start of this coroutine.
            defaultTeam = bestTeam;
        }
    }
}
