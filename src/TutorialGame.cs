/*
 * A one-period practice game in which the local player faces a "Computer" opponent taken from the
 * current season's schedule. Plays start only after BeginPracticing, and the clock stays paused
 * until then. By default targets are not spawned automatically and each finished shot at once
 * starts another, so a tutorial driver can add plays with ManuallySpawnPlay. It can also clear
 * these flags to restore the base behavior and limit where shots go through
 * PermitableShotLocationTypes.
 */
using System;
using UnityEngine;

public class TutorialGame : TargetSmashGame
{
    /// <summary>
    /// Uses the current save game from TelratraSaveManager.
    /// </summary>
    public TutorialGame()
        : this(TelratraSaveManager.Instance.CurrentSaveGame)
    { }

    private LocalPlayerPeriodInfo localPeriodInfo;
    private DefaultPlayerPeriodInfo opponentPeriodInfo = new DefaultPlayerPeriodInfo();

    private bool Practicing;

    private bool manualTargetSpawning = true;
    private bool manualShotOverHandling = true;

    private ShotLocationType[] permitableShotLocationTypes;
    private int[] permitableShotLocations = new int[0];

    public TutorialGame(SaveGame saveGame)
        : base(saveGame)
    {
        localPeriodInfo = new LocalPlayerPeriodInfo(saveGame);
        
        Team team = Team.GetTeam(saveGame.GameData.PlayerTeamIdentifier);
        string name = saveGame.PreferencesData.PlayerName;
        string number = saveGame.PreferencesData.PlayerNumber;
        int skinColor = saveGame.PreferencesData.SkinColor;
        Player player = new Player(team, name, number, skinColor);

        Season season = SeasonManager.GetSeason(saveGame);
        // The opponent is the team scheduled for the save's current series number in the season's
        // AllGames.
        Team opponentTeam = season.AllGames[saveGame.GameData.Season.SeriesNumber];
        string opponentName = "Computer";
        string opponentNumber = "0";
        // The opponent gets skin color 0 and the default stick and puck.
        Player opponent = new Player(opponentTeam, opponentName, opponentNumber, 0);

        // Index 0 is the local player and index 1 the opponent; GetPlayerInfo follows this order.
        Players = new Player[] { player, opponent };
    }

    public bool ManualTargetSpawning
    {
        get { return manualTargetSpawning; }
        set { manualTargetSpawning = value; }
    }

    public bool ManualShotOverHandling
    {
        get { return manualShotOverHandling; }
        set { manualShotOverHandling = value; }
    }

    public override PlayerPeriodInfo GetPlayerInfo(int playerIndex, int period) {
        // Any index other than 0 gets the opponent's info, and the period is ignored, so every
        // period shares one info object per player.
        if (playerIndex == 0) {
            return localPeriodInfo;
        }
        else {
            return opponentPeriodInfo;
        }
    }

    protected override void TimesUp()
    {
        // The phase is set before the notification so listeners already see the period as over.
        GamePhase = GamePhase.PeriodOver;

        Events.PostNotification("GameEventPracticeComplete", null);

        base.TimesUp();
    }

    public void BeginPracticing()
    {
        // The flag must be set first, because InitializePlays does nothing while not practicing.
        Practicing = true;

        InitializePlays();
    }

    protected override bool PauseClock
    {
        get {
            // The clock is paused until BeginPracticing is called.
            return Practicing != true;
        }
    }

    protected override int NextShotLocation()
    {
        // Until PermitableShotLocationTypes is set the list is empty, and location 0 is used.
        if (permitableShotLocations.Length == 0) {
            return 0;
        }

        // Unity's integer Range excludes the maximum, so each listed location has an equal chance.
        int randomIndex = UnityEngine.Random.Range(0, permitableShotLocations.Length);

        return permitableShotLocations[randomIndex];
    }

    /// <summary>
    /// In manual mode each finished shot clears the finished plays and starts a new shot at once, so
    /// the base end-of-shot flow never runs.
    /// </summary>
    public override void ShotOver()
    {
        if (ManualShotOverHandling) {
            KillPlays();

            StartShot();
        }
        else {
            base.ShotOver();
        }
    }

    protected override void InitializePlays()
    {
        if (Practicing) {
            base.InitializePlays();
        }
    }

    protected override void CreateTargets()
    {
        if (!ManualTargetSpawning) {
            base.CreateTargets();
        }
    }

    public void ManuallySpawnPlay(ActivePlay play)
    {
        AddPlay(play);
    }

    public ShotLocationType[] PermitableShotLocationTypes
    {
        get { return permitableShotLocationTypes; }
        set {
            permitableShotLocationTypes = value;

            ShotLocation[] shotLocations = GameplayConfigurationConstants.Instance.ShotLocations;
            System.Collections.Generic.List<int> permitableShotLocationsList = new System.Collections.Generic.List<int>();
            for (int shotLocationIndex = 0; shotLocationIndex < shotLocations.Length; shotLocationIndex++) {
                ShotLocation shotLocation = shotLocations[shotLocationIndex];

                // An index is added once per matching entry, so a type given twice doubles that
                // location's chance.
                foreach (ShotLocationType permitableShotLocationType in permitableShotLocationTypes) {
                    if (shotLocation.Style == permitableShotLocationType) {
                        permitableShotLocationsList.Add(shotLocationIndex);
                    }
                }
            }

            permitableShotLocations = permitableShotLocationsList.ToArray();
        }
    }

    public override int PeriodsPerGame
    {
        // A tutorial is a single period.
        get { return 1; }
    }
}
