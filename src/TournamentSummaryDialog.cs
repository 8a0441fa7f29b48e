/*
 * Shows an end-of-tournament summary. ConfigureDialog fills in the team name, logo and ranks,
 * chooses one prize group per category by evaluating each group's Condition against the ranks,
 * shows the prizes and trophy icons, and increments the local player's trophy counters at once.
 * The prizes themselves are granted only when the dialog closes with a result other than Dismissed
 * or Destroyed. At that point AwardPrizesAndMarkTournamentAsDisplayed also records the tournament
 * as finished in the save data. ViewSeason closes the dialog and moves to the standings, waiting
 * first when a team, team MVP or league MVP prize was chosen.
 */
using UnityEngine;
using UnityEngine.UI;
using Rebar.Util;
using Rebar.Sauron.TeamPlay;

public class TournamentSummaryDialog : DialogNew
{
	public Text TeamName;
	public Image TeamLogo;
	public Text TeamRank;
	public Text FriendRank;
	public Text TeamMVPRank;
	public Text LeagueMVPRank;
	public TournamentPrizeDisplayer TeamPrize;
	public TournamentPrizeDisplayer FriendPrize;
	public TournamentPrizeDisplayer TeamMVPPrize;
	public TournamentPrizeDisplayer LeaguePrize;
	public Image TeamTrophy;
	public Image TeamMVPTrophy;
	public Image LeagueMVPTrophy;

	private SceneController Controller;
	private TelratraTournament Tournament;
	private SaveGame SaveGame;
	private TeamPlayPrizeGroup teamPrizeGroup;
	private TeamPlayPrizeGroup friendPrizeGroup;
	private TeamPlayPrizeGroup teamMVPPrizeGroup;
	private TeamPlayPrizeGroup leagueMVPPrizeGroup;

    /// <summary>
    /// Counts friends without the player; the displayed denominator adds one.
    /// </summary>
    private int NumberOfFriends;
    private int RankAmongFriends;
    public Text NoFriends;
    public Text NotEnoughFriends;
    public Text TooManyFriends;

	string teamRankFormat;
	/// <summary>
	/// On first read, caches TeamRank's text as the format string, before ConfigureDialog
	/// overwrites that text with the formatted rank.
	/// </summary>
	string TeamRankFormat { get { if (string.IsNullOrEmpty(this.teamRankFormat)) this.teamRankFormat = this.TeamRank.text; return this.teamRankFormat; } }

    public void ConfigureDialog(SceneController controller, TelratraTournament tournament, int numberOfFriends, int friendRank)
	{
		this.Controller = controller;
		this.Tournament = tournament;
		this.SaveGame = Controller.SaveGame;
        NumberOfFriends = numberOfFriends;
        RankAmongFriends = friendRank;

		// When no team matches the clan, a placeholder name shows and no logo is set.
		var team = Team.GetTeam(TeamFactory.ClanIDIdentifierToTelratraTeam(tournament.PlayerClanID));
		this.TeamName.text = team == null ? "- NO TEAM -" : team.Name;

        this.Message = tournament.Name;

		PrefabLoader.Load("CommonTeamResources", delegate (GameObject go)
		{
			if (go != null)
			{
				// The logo arrives asynchronously and uses team.Identifier as the index into
				// UILogos.
				var repository = go.GetComponent<TeamLogos>();
				if (repository != null && team != null)
					this.TeamLogo.sprite = repository.UILogos[team.Identifier];
			}
		});

		var teamScore = tournament.ClanScore;
		var playerScore = tournament.PlayerScore;

		// Ranks stay 0 when scores are missing, and 0 still goes to the ordinal formatting and the
		// prize conditions.
		var teamRankNumber = 0;
		var teamMVPRankNumber = 0;
		var leagueMVPRankNumber = 0;
		if (teamScore != null)
		    teamRankNumber = teamScore.Rank;
		if (playerScore != null)
		{
			teamMVPRankNumber = playerScore.ClanRank;
		    leagueMVPRankNumber = playerScore.OverallRank;
		}

		this.TeamRank.text = string.Format(this.TeamRankFormat, StringFormatting.GetOrdinal(teamRankNumber));
		// Rank 2 with 5 friends shows "2/6", since the player is counted too.
		if(NumberOfFriends > 0)
            FriendRank.text = RankAmongFriends.ToString() + "/" + (NumberOfFriends + 1).ToString();
        else
            FriendRank.text = "NO FRIENDS";
		this.TeamMVPRank.text = StringFormatting.GetOrdinal(teamMVPRankNumber);
		this.LeagueMVPRank.text = StringFormatting.GetOrdinal(leagueMVPRankNumber);

		// These variable names are what prize Conditions can refer to.
		var eval = new Evaluator();
		var vars = new EvaluatorVariables();
		eval.Context = vars;
		vars.SetVariable("teamRank", teamRankNumber);
        vars.SetVariable("friendMVPRank", RankAmongFriends);
        vars.SetVariable("numberOfFriends", NumberOfFriends);
		vars.SetVariable("teamMVPRank", teamMVPRankNumber);
		vars.SetVariable("leagueMVPRank", leagueMVPRankNumber);

		this.teamPrizeGroup = SelectPrize(eval, tournament.TeamPrizes);
        // The friend tier is chosen by friend count; with no tier there is no friend prize.
        TeamPlayFriendPrizeGroup friendTier = tournament.GetFriendPrizesForFriendCount(NumberOfFriends);
        if (friendTier != null)
            this.friendPrizeGroup = SelectPrize(eval, friendTier.Prizes);
        else
            this.friendPrizeGroup = null;

        this.teamMVPPrizeGroup = SelectPrize(eval, tournament.TeamMVPPrizes);
		this.leagueMVPPrizeGroup = SelectPrize(eval, tournament.LeagueMVPPrizes);

		this.TeamPrize.DisplayPrize(this.teamPrizeGroup);
		this.FriendPrize.DisplayPrize(this.friendPrizeGroup);
		this.TeamMVPPrize.DisplayPrize(this.teamMVPPrizeGroup);
		this.LeaguePrize.DisplayPrize(this.leagueMVPPrizeGroup);

        // Explains a missing friend prize: no friends; no tier for this count, so it shows how
        // many more friends are needed; or a tier existed but none of its conditions matched.
        if (this.friendPrizeGroup == null)
        {
            if (NumberOfFriends == 0)
            {
                NoFriends.gameObject.SetActive(true);
            }
            else if (friendTier == null)
            {
                TeamPlayFriendPrizeGroup nextPrize = tournament.GetFriendPrizesForFriendCountGreaterThan(NumberOfFriends);
                // With 3 friends and a next tier needing 5, the text gets 2 and "FRIENDS"; with no
                // larger tier, the target is 13, so 10 is shown.
                int numFriendsNeeded;
                if (nextPrize != null)
                    numFriendsNeeded = nextPrize.NumberOfFriends;
                else
                    numFriendsNeeded = NumberOfFriends + 10;

                string formatString = NotEnoughFriends.text;
                NotEnoughFriends.text = string.Format(formatString, numFriendsNeeded - NumberOfFriends,
                                                           (numFriendsNeeded - NumberOfFriends == 1 ? "FRIEND" : "FRIENDS"));
                NotEnoughFriends.gameObject.SetActive(true);
            }
            else
            {
                TooManyFriends.gameObject.SetActive(true);
            }
        }

		// The win counter rises only for first place, while the MVP counters rise whenever a prize
		// group matched.
		if (teamRankNumber == 1)
			this.Controller.SaveGame.TeamPlay.Session.LocalPlayer.IncrementClanWinTrophies();
		this.TeamTrophy.sprite = TeamPlayTrophy.WinningTeamTrophy.GetIconForCount(teamRankNumber == 1 ? 1 : 0);

		if (this.teamMVPPrizeGroup != null)
			this.Controller.SaveGame.TeamPlay.Session.LocalPlayer.IncrementClanMVPTrophies();
		this.TeamMVPTrophy.sprite = TeamPlayTrophy.TeamMVPTrophy.GetIconForCount(this.teamMVPPrizeGroup == null ? 0 : 1);

		if (this.leagueMVPPrizeGroup != null)
			this.Controller.SaveGame.TeamPlay.Session.LocalPlayer.IncrementOverallMVPTrophies();
		this.LeagueMVPTrophy.sprite = TeamPlayTrophy.LeagueMVPTrophy.GetIconForCount(this.leagueMVPPrizeGroup == null ? 0 : 1);
	}

	/// <summary>
	/// Returns the first group whose Condition evaluates to a nonzero value, so array order sets
	/// priority; returns null when none matches.
	/// </summary>
	private TeamPlayPrizeGroup SelectPrize(Evaluator evaluator, TeamPlayPrizeGroup[] prizes)
	{
		foreach (var prizeGroup in prizes)
		{
			if (evaluator.Evaluate(prizeGroup.Condition) != 0)
				return prizeGroup;
		}
		return null;
	}

	public void ViewSeason()
	{
		this.Yes();
		if (this.teamMVPPrizeGroup == null && this.teamPrizeGroup == null && this.leagueMVPPrizeGroup == null)
		{
			this.GoToStandings();
		}
		else
		{
			// Input stays off during the 1.9 s wait before GoToStandings runs.
			MixedUIUtil.InputEnabled = false;
			ThreadingUtil.Instance.RunLater(delegate
			{
				this.GoToStandings();
			}, 1.9f);
		}
	}

	/// <summary>
	/// From the standings scene it only turns input back on; from anywhere else it loads that scene
	/// for this tournament.
	/// </summary>
	private void GoToStandings()
	{
		if (this.Controller is TournamentStandingsSceneController)
		{
			MixedUIUtil.InputEnabled = true;
			return;
		}
		SceneLoadHelper.LoadWithBusyIndicator("TournamentStandingsScene", "TournamentStandingsSceneLoaded", this.SaveGame, TournamentStandingsSceneController.Settings(this.Tournament));
	}
	
	protected override void AnimateOutAndDestroy(Result result)
	{
		// && short-circuits, so Dismissed or Destroyed skip both awarding and marking the
		// tournament finished. The close waits 1 s when an award animation started.
		var prizeAwarded = result != Result.Dismissed && result != Result.Destroyed && this.AwardPrizesAndMarkTournamentAsDisplayed();
		if (prizeAwarded)
		{
			ThreadingUtil.Instance.RunLater(delegate
			{
		        base.AnimateOutAndDestroy(result);
			}, 1.0f);
		}
		else
		{
			base.AnimateOutAndDestroy(result);
		}
	}
	
	public bool AwardPrizesAndMarkTournamentAsDisplayed()
	{
		var prizeAwarded = Award(this.teamPrizeGroup, this.TeamPrize);
		// Award is placed left of || so that every category is granted; with prizeAwarded first, a
		// true value would skip the remaining awards.
		prizeAwarded = Award(this.friendPrizeGroup, this.FriendPrize) || prizeAwarded;
		prizeAwarded = Award(this.teamMVPPrizeGroup, this.TeamMVPPrize) || prizeAwarded;
		prizeAwarded = Award(this.leagueMVPPrizeGroup, this.LeaguePrize) || prizeAwarded;

        // Runs whether or not any prize was given.
        this.SaveGame.GameData.TeamPlay.NotificationKey = this.SaveGame.TeamPlay.Session.TournamentNotificationKey;
		this.SaveGame.GameData.TeamPlay.FinishTournament(this.Tournament.TournamentID);
		return prizeAwarded;
	}

	/// <summary>
	/// Grants every prize in the group and starts an animation for each from the displayer's
	/// position; returns true if any animation started.
	/// </summary>
	private bool Award(TeamPlayPrizeGroup prizeGroup, TournamentPrizeDisplayer prizeDisplayer)
	{
		var awarded = false;
		if (prizeGroup != null)
		{
			foreach (var prize in prizeGroup.Prizes)
			{
				prize.Award(this.SaveGame);
				awarded = AnimatedAward.AnimateAward(prize.PrizeType, this.Controller.Hud, (Vector2)prizeDisplayer.transform.position, (int)prize.Quantity) || awarded;
			}
		}
		return awarded;
	}

    public void InviteFriends()
    {
		this.Tournament.InviteUsingFacebook();
    }
}
