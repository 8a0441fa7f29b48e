/*
 * Lets the player pick a team and set a team-play name, while showing a countdown and a live join
 * price. SetupDialog picks the starting team: first the clan ID in the save, then the saved team,
 * then the default. It also chooses one of three aspects by draft state and compiles the
 * tournament's cost expression to RPN. Each Update refreshes the countdown, handles the countdown
 * date passing, and recomputes Price from the selected team's place and the elapsed fraction of
 * the season. Typed names are reduced to ASCII letters, checked by the swear filter and saved.
 */
using System;
using System.Text;
using Rebar.Sauron.TeamPlay;
using Rebar.Ui;
using Rebar.Util;
using UnityEngine;

using Debug = UnityEngine.Debug;

public class TeamPlaySelectTeamDialog : DialogOld
{
    /// <summary>
    /// One aspect per draft state. Its Countdown and Price boxes may be unset and are tested before
    /// use.
    /// </summary>
    [Serializable]
    public class SelectTeamAspect : GenericAspect<TeamPlayDraftState>
    {
        public TextBox Countdown;
        public TextBox Price;
    }

    public NinePointButton NameButton;
    public EditText NameField;
    public SwearFilter BadWords;
    public TeamSelector TeamSelector;
    public ScrollableGameObjectTransformChildren TeamList;
    public TextBox BackButtonTitle;
    public SelectTeamAspect[] Aspects;

    private SelectTeamAspect selectedAspect;

    public enum TeamPlayDraftState
    {
        DraftDay,
        NotDraftDay,
        NewPlayer
    }

    /// <summary>
    /// Target of the on-screen countdown; once the current time reaches it, TimeUp runs every
    /// frame.
    /// </summary>
    private DateTime countdownDate;

    /// <summary>
    /// Compiled once in SetupDialog and evaluated again on every Update.
    /// </summary>
    private string costRPNExpression;
    private Evaluator evaluator;

    private TeamPlaySceneController SceneController;

    private Tournament Tournament;
    private ScoreList<ClanScore> Rankings;

    private bool RefreshingScores;

    /// <summary>
    /// Keeps the season-over message from being queued more than once, since TimeUp keeps firing
    /// after the end date.
    /// </summary>
    private bool displayedSeasonEndedNotification;

    protected override void Start()
    {
        base.Start();
        // Typed names go through ChangeName; SetupDialog also calls it directly for new players.
        NameField.TextChanged += ChangeName;
    }

    public void SetupDialog(TeamPlaySceneController teamPlaySceneController, Tournament tournament, bool newPlayer, ScoreList<ClanScore> tournamentRankings)
    {
        SceneController = teamPlaySceneController;
        Tournament = tournament;
        Rankings = tournamentRankings;

        TeamSelector.TeamsLoaded(SceneController.TeamLogos);
        // A clan ID of 0 means no clan. The saved PlayerTeamIdentifier is used instead, and -1
        // there falls back to the default team.
        var currentClanID = (int)SceneController.SaveGame.GameData.TeamPlay.ClanID;
        int currentTeamID;
        if (currentClanID == 0)
        {
            currentTeamID = SceneController.SaveGame.GameData.PlayerTeamIdentifier;
            if (currentTeamID == -1)
                currentTeamID = Team.DefaultTeam.Identifier;
        }
        else
        {
            currentTeamID = TeamFactory.ClanIDIdentifierToTelratraTeam((ulong)currentClanID);
        }

        TeamSelector.SelectedTeam = currentTeamID;
        TeamList.ContentPopulated();
        TeamList.SetTransformsForCurrentPosition();

        ChooseAspect(newPlayer);

        // SetupDialog requires a TelratraTournament; the cast throws for any other Tournament
        // type.
        var costExpression = ((TelratraTournament)tournament).Cost;
        costRPNExpression = Evaluator.ConvertInfixToRPN(costExpression);
        evaluator = new Evaluator();
        evaluator.Context = new EvaluatorVariables();

        if (newPlayer)
        {
            //set name automatically based on previous name
            PlayerName = teamPlaySceneController.SaveGame.PreferencesData.PlayerName;
            ChangeName(PlayerName);
        }
    }

    private void ChooseAspect(bool newPlayer)
    {
        TeamPlayDraftState whenToDisplay;
        if (newPlayer)
            whenToDisplay = TeamPlayDraftState.NewPlayer;
        else if (Tournament.StartDate.AddDays(1) > TimeUtil.BestGuessCurrentDateTime)
            whenToDisplay = TeamPlayDraftState.DraftDay;
        else
            whenToDisplay = TeamPlayDraftState.NotDraftDay;

        switch (whenToDisplay)
        {
            case TeamPlayDraftState.DraftDay:
                countdownDate = Tournament.StartDate.AddDays(1);
                break;
            case TeamPlayDraftState.NewPlayer:
                countdownDate = Tournament.EndDate;
                break;
            case TeamPlayDraftState.NotDraftDay:
                countdownDate = Tournament.EndDate;
                break;
        }

        selectedAspect = GenericAspect<TeamPlayDraftState>.FindAspect(Aspects, whenToDisplay);
        selectedAspect.Use();
    }

    public override void Update()
    {
        base.Update();

        if (selectedAspect.Countdown)
            selectedAspect.Countdown.Text = StringFormatting.FormatCountdown((long)TimeUtil.ToSecondsSince1970(countdownDate), true, null);
        // When draft day ends, TimeUp picks the non-draft aspect with EndDate as the new target.
        // After EndDate the check stays true on every frame.
        if (countdownDate <= TimeUtil.BestGuessCurrentDateTime)
            TimeUp();

        UpdatePriceDisplay();
    }

    private void TimeUp()
    {
        switch (selectedAspect.WhenToDisplay)
        {
            case TeamPlayDraftState.DraftDay:
                // Called once StartDate plus one day has passed, so ChooseAspect now selects
                // NotDraftDay.
                ChooseAspect(false);
                break;
            case TeamPlayDraftState.NotDraftDay:
            case TeamPlayDraftState.NewPlayer:
                if (!displayedSeasonEndedNotification)
                {
                    displayedSeasonEndedNotification = true;
                    MessageQueue.GameMessages.QueueMessage(
                        new DialogMessage(
                            "The current season just ended. The next season will begin within a few minutes.",
                            "Season Over", "OK"), null);
                    No();
                }
                break;
        }
    }

    private void UpdatePriceDisplay()
    {
        if (selectedAspect.Price)
        {
            // Place is the selected clan's Rank if it appears in Rankings, otherwise one more than
            // the number of scores; for example, with 8 scores and no match, place is 9.
            var place = 1;
            var selectedClanID = SelectedClanID;
            foreach (var score in Rankings.Scores)
            {
                if (score.ClanID == selectedClanID)
                {
                    place = score.Rank;
                    break;
                }
                else
                    ++place;
            }
            //percentThroughSeason for evaluator
            var maxContestDuration = 6d * 24 * 3600;
            var percentThroughSeason = 1f;
            var timeRemaining = (float)(Tournament.EndDate - TimeUtil.BestGuessCurrentDateTime).TotalSeconds;
            percentThroughSeason -= (float)(timeRemaining / maxContestDuration);
            var cost = Price = CalculateCost(place, percentThroughSeason);
            // A positive cost is shown as a number in white; zero or a negative cost shows FREE in
            // a gold colour.
            if (cost > 0)
            {
                selectedAspect.Price.Text = cost.ToString();
                selectedAspect.Price.Color = new Color(1.0f, 1.0f, 1.0f);
            }
            else
            {
                selectedAspect.Price.Text = "FREE";
                selectedAspect.Price.Color = new Color(239.0f / 255, 213.0f / 255, 41.0f / 255);
            }
        }
        else
        {
            // Without a price box, Price is reported as 0.
            Price = 0;
        }
    }

    /// <summary>
    /// Both variables are written into the shared context on each call, then the precompiled RPN is
    /// evaluated and the result truncated to int.
    /// </summary>
    private int CalculateCost(int place, float percentThroughSeason)
    {
        evaluator.Context.SetVariable("percentThroughSeason", percentThroughSeason);
        evaluator.Context.SetVariable("teamPlace", place);
        return (int)evaluator.Evaluate(costRPNExpression);
    }

    public int Price
    {
        get; private set;
    }

    public ulong SelectedClanID
    {
        // Recomputed from the selector's current team on every read.
        get { return TeamFactory.TelratraTeamIdentifierToClanID(TeamSelector.SelectedTeam); }
    }

    private void ChangeName(String text)
    {
        // ValidateName rewrites text through ref. For example, "Ann-Marie 2" becomes "AnnMarie". A
        // rejected or empty result puts the last accepted PlayerName back in the box.
        if (ValidateName(ref text) && !String.IsNullOrEmpty(text))
        {
            PlayerName = text;
            NameField.GetComponent<TextBox>().Text = text;
            SceneController.SaveGame.GameData.TeamPlay.TeamPlayName = text;
        }
        else
        {
            NameField.GetComponent<TextBox>().Text = PlayerName;
        }
    }

    private bool ValidateName(ref string value)
    {
        var builder = new StringBuilder();
        foreach (char c in value)
        {
            // 65–90 and 97–122 are ASCII A–Z and a–z, so digits, spaces, punctuation and accented
            // letters are dropped.
            if ((c >= 65 && c <= 90) || (c >= 97 && c <= 122))
                builder.Append(c);
        }
        value = builder.ToString();

        // The lower-cased name is checked. A false result queues an error message and rejects the
        // name.
        if (!BadWords.Check(value.ToLower()))
        {
            MessageQueue.SystemMessages.QueueMessage(
                new DialogMessage("That name is unavailable", "ERROR", "OK"), null);
            return false;
        }
        return true;
    }

    public void EditName()
    {
        NameField.ToggleEdit();
    }

    /// <summary>
    /// Holds the last accepted name; invalid edits revert the text box to it.
    /// </summary>
    public string PlayerName
    {
        get;
        private set;
    }
}
