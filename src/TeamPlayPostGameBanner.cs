/*
 * Shows a team-play banner over the season game-over screen. The banner holds either a countdown
 * of wins until tournaments unlock, or one row per active tournament with the points earned there.
 * Show loads the banner, parents it and subscribes it to points submissions. Start then either
 * counts down or fetches tournaments into rows cloned from PrototypeRow. Points accumulate per
 * tournament ID, and rows ask the banner for their totals, so they repaint as notifications
 * arrive.
 */
using UnityEngine;
using UnityEngine.UI;
using Rebar.Sauron.TeamPlay;
using Rebar.Util;
using System.Collections.Generic;
using Rebar.Sauron;
using Rebar.Analytics;
using System.Collections;

public class TeamPlayPostGameBanner : MonoBehaviour
{
    public GameObject Countdown;

    public GameObject NoTournaments;

    public GameObject PrototypeRow;

    public GameObject StandingsButton;

    public Text CountdownNumberText;

    public Text CountdownMessageText;

    public Animator Animator;

    public SeasonGameOverScreen GameOverDialog { get; set; }

    public TeamLogos Logos { get; private set; }

    /// <summary>
    /// This is static, so it outlives the banner; only GoToTeamPlay sets it, and only when team
    /// play is unlocked.
    /// </summary>
    public static bool ContinueToTeamPlay = false;

    public bool PointsSubmissionFinished { get; private set; }

    SaveGame SaveGame;

    bool closed = false;

    static public void Show(SaveGame saveGame, SeasonGameOverScreen parentScreen)
    {
        PrefabLoader.Load("TeamPlayPointsContributed", delegate (GameObject go)
        {
            go = Instantiate(go);
            TeamPlayPostGameBanner banner = go.GetComponent<TeamPlayPostGameBanner>();
            banner.SaveGame = saveGame;
            banner.transform.SetParent(parentScreen.Controller.NewUIRoot.transform, false);
            banner.GameOverDialog = parentScreen;
            // These fields are set here, before Unity calls Start on the new instance, and Start
            // reads SaveGame and GameOverDialog.
            NotificationCenter.DefaultCenter.AddObserver(banner.PointsSubmitted, "TeamPlayPointsSubmitted", saveGame.TeamPlay);
        });
    }

    private int GamesRemaining
    {
        get
        {
            // Example: with TeamPlayUnlocked 5 and series 3, two more wins are shown; zero or less
            // means the countdown is over.
            return LadderController.TeamPlayUnlocked - SaveGame.GameData.Season.SeriesNumber;
        }
    }

    Dictionary<long, int> pointsSubmitted = new Dictionary<long, int>();

    void Start()
    {
        // This is a static event; OnDestroy unsubscribes so a destroyed banner is not called.
        Font.textureRebuilt += FontRebuilt;
        NotificationCenter.DefaultCenter.AddObserver(PlayerHitNext, "PlayerHitNextInSeasonGameDialog");

        PrefabLoader.Load("CommonTeamResources", delegate (GameObject obj)
        {
            obj = Instantiate(obj);
            this.Logos = obj.GetComponent<TeamLogos>();
        });
        DetermineIfUINeedsToBeAdjustedForNarrowAspectRatio();
        UpdateDisplay();
    }

    private void FontRebuilt(Font font)
    {
        // Clearing each string and then restoring it makes every Text register a change and
        // rebuild against the regenerated font texture. Assigning the same string alone would not
        // register a change.
        var texts = GetComponentsInChildren<Text>();
        foreach (var text in texts)
        {
            string value = text.text;
            text.text = string.Empty;
            text.text = value;
        }
    }
    List<TournamentPostGameRow> createdRows = new List<TournamentPostGameRow>();
    void PointsSubmitted(Notification note)
    {
        this.PointsSubmissionFinished = true;
        var tournamentsToPoints = (Dictionary<Tournament, int>)note.UserInfo[TeamPlay.TournamentsToPointsKey];
        foreach (var entry in tournamentsToPoints)
        {
            int previousPoints;
            // New points add to any earlier total: submissions of 30 and then 20 for one
            // tournament leave 50.
            if (this.pointsSubmitted.TryGetValue(entry.Key.TournamentID, out previousPoints))
                previousPoints += entry.Value;
            else
                previousPoints = entry.Value;

            this.pointsSubmitted[entry.Key.TournamentID] = previousPoints;
        }

        foreach (var row in this.createdRows)
        {
            row.UpdatePointsDisplay();
        }
    }
    public int GetPointsForTournament(Tournament tournament)
    {
        int points;
        // -1 means nothing has been submitted for that tournament yet; rows read it as a status,
        // not a score.
        if (!this.pointsSubmitted.TryGetValue(tournament.TournamentID, out points))
            return -1;

        return points;
    }

    void DetermineIfUINeedsToBeAdjustedForNarrowAspectRatio()
    {
        // Width and height are taken in landscape terms, so a portrait screen is measured as if it
        // were rotated.
        bool isLandscape = Screen.width > Screen.height;
        float width = isLandscape ? Screen.width : Screen.height;
        float height = isLandscape ? Screen.height : Screen.width;
        // Example: 1920x1080 gives 0.5625 and does nothing; 1024x768 gives 0.75 and moves the
        // game-over dialog left.
        if (IsNarrowAspectRatio(width, height))
            GameOverDialog.GetComponent<Animator>().SetTrigger("MoveToLeft");
    }

    void OnDestroy()
    {
        NotificationCenter.DefaultCenter.RemoveObserver(this);
        Font.textureRebuilt -= FontRebuilt;
    }

    void UpdateDisplay()
    {
        this.PrototypeRow.SetActive(false);
        // Tournaments show once team play is unlocked or the win countdown has run out; otherwise
        // only the countdown appears.
        if (SaveGame.GameData.TeamPlay.UnlockedTeamPlay || GamesRemaining <= 0)
        {
            this.StandingsButton.SetActive(true);
            var coordinator = new CoroutineCoordinator();
            coordinator.RunOperation(CoordinateFetchingTournaments(coordinator));
        }
        else
        {
            Countdown.SetActive(true);
            CountdownNumberText.text = GamesRemaining.ToString();
            if (GamesRemaining == 1)
            {
                CountdownMessageText.text = "Win until tournaments are unlocked!";
            }
            else
            {
                CountdownMessageText.text = "Wins until tournaments are unlocked!";
            }
        }
    }

    private IEnumerator CoordinateFetchingTournaments(CoroutineCoordinator coordinator)
    {
        var activeTournaments = new List<Tournament>();
        foreach (long tournamentID in this.SaveGame.GameData.TeamPlay.KnownTournaments)
        {
            if (this.SaveGame.GameData.TeamPlay.IsInTournament(tournamentID))
            {
                // Each request raises the coordinator's count and its callback lowers it, on
                // success or failure, so every fetch is accounted for.
                coordinator.OperationCount++;
                SaveGame.TeamPlay.Session.TournamentFactory.Get(tournamentID,
                    TeamPlaySession.NoTimeRequirement,
                    null,
                    delegate (Response<Tournament> response, Tournament tournament)
                    {
                        if (tournament != null)
                            activeTournaments.Add(tournament);
                        else
                            Debug.Log("Couldn't fetch tournament: " + response);
                        coordinator.OperationCount--;
                    });
            }
        }

        yield return null;
        // Stops if the banner was destroyed during the fetch, since a destroyed Unity object
        // compares as false.
        if (!this)
            yield break;

        if (activeTournaments.Count > 0)
        {
            // Clones go right after the prototype in fetch order: with the prototype at index 4,
            // rows land at 5, 6 and so on.
            int siblingIndex = PrototypeRow.transform.GetSiblingIndex();
            foreach (Tournament tournament in activeTournaments)
            {
                GameObject newRowGO = Instantiate(this.PrototypeRow);
                TournamentPostGameRow newRow = newRowGO.GetComponent<TournamentPostGameRow>();

                newRow.transform.SetParent(PrototypeRow.transform.parent, false);
                siblingIndex++;
                newRow.transform.SetSiblingIndex(siblingIndex);
                createdRows.Add(newRow);

                // Rows need the TelratraTournament subtype; any other tournament type throws here.
                newRow.Tournament = (TelratraTournament)tournament;
                newRowGO.SetActive(true);
            }
        }
        else
        {
            this.StandingsButton.SetActive(false);
            this.NoTournaments.SetActive(true);
        }
    }

    void PlayerHitNext(Notification note)
    {
        if (!closed)
        {
            // Set before closing, so repeated next notifications close the banner and continue the
            // dialog only once.
            closed = true;
            Animator.SetTrigger("Close");
            GameOverDialog.Continue();
        }
    }

    public void GoToTeamPlay()
    {
        if (!closed)
        {
            if (SaveGame.GameData.TeamPlay.UnlockedTeamPlay)
            {
                // The flag is set only when team play is unlocked, but the banner and dialog close
                // either way, and the dialog's animator also receives Skip.
                ContinueToTeamPlay = true;
            }
            Animator.SetTrigger("Close");
            GameOverDialog.GetComponent<Animator>().SetTrigger("Skip");
            GameOverDialog.Continue();
        }
    }

    public static bool IsNarrowAspectRatio(float width, float height)
    {
        // The caller passes landscape dimensions. A ratio of 0.6 or more counts as narrow, so 5:3
        // (exactly 0.6) is narrow and 16:9 is not.
        return (height / width) >= 0.60f;
    }
}

public class TournamentPostGameRow : MonoBehaviour
{
    public TeamPlayPostGameBanner Banner;

    public Image TeamLogo;

    public Text TournamentName;

    public Text PointsStatus;

    TelratraTournament tournament;

    public TelratraTournament Tournament
    {
        get { return this.tournament; }
        set
        {
            this.tournament = value;
            // The clan ID maps to a team index. The logo changes only if that index falls inside
            // UILogos and holds a sprite; otherwise the row keeps its current image.
            int teamID = TeamFactory.ClanIDIdentifierToTelratraTeam(this.tournament.PlayerClanID);
            Sprite teamLogo = null;
            if (teamID >= 0 && teamID < Banner.Logos.UILogos.Length)
                teamLogo = Banner.Logos.UILogos[teamID];

            if (teamLogo != null)
                this.TeamLogo.sprite = teamLogo;

            this.TournamentName.text = this.tournament.ShortName;

            UpdatePointsDisplay();
        }
    }

    public void UpdatePointsDisplay()
    {
        int points = Banner.GetPointsForTournament(this.Tournament);
        // With no points, statuses are checked in order: the tournament has ended, the player's
        // team differs from the tournament's, submission finished without points, or it is still
        // submitting.
        if (points == -1)
        {
            if (this.tournament.EndDate < TimeUtil.BestGuessCurrentDateTime)
                PointsStatus.text = "ENDED";
            else if (TeamFactory.ClanIDIdentifierToTelratraTeam(this.tournament.PlayerClanID) != Banner.GameOverDialog.Controller.SaveGame.GameData.PlayerTeamIdentifier)
                PointsStatus.text = "WRONG TEAM";
            else if (Banner.PointsSubmissionFinished)
                PointsStatus.text = "ERROR";
            else
                PointsStatus.text = "SUBMITTING...";
        }
        else
        {
            // N0 adds group separators and no decimals, so 1234 shows as +1,234 in an English
            // culture.
            PointsStatus.text = "+" + points.ToString("N0");
        }
    }
}
