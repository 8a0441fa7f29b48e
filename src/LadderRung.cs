/*
 * Displays one ladder rung, a matchup, a hidden placeholder or a title row, and drives its
 * Animator between unbeaten, current and beaten states. LadderController sets the teams, scores
 * and mode, and the rung reports the end of its present-to-beaten animation back to that
 * controller. The last mode is kept so OnEnable can restore it.
 */
using UnityEngine;
using Rebar.Ui;
using Rebar;

public class LadderRung : MonoBehaviour
{
    public LadderController Controller { get; set; }

    public bool IsTitle = false;
    public bool IsBonus = false;
    public bool IsTeamPlay = false;

    public TextBox PlayerTeamLabel;
    public GameObject PlayerTeamLogo;

    public TextBox OpposingTeamLabel;
    public GameObject OpposingTeamLogo;

    public GameObject ExpandSprite;
    public TextBox PlayerScore, OpponentScore;
    public TextBox PlayerWins, OpponentWins;

    public int OpposingTeamId;

    public Sprite UnknownOpponentLogo;

    public ParticleSystem FireParticle;

    public enum LadderRungMode
    {
        UnDefined, UnBeaten, Current, Beaten
    }

    /// <summary>
    /// UnDefined means SetRungMode has never run, so OnEnable leaves the animator alone.
    /// </summary>
    LadderRungMode currentMode;

    /// <summary>
    /// Current without animation fires the "skip present" trigger instead of setting the bools.
    /// Whatever the mode, the animator is enabled after its parameters are set. UnDefined sets no
    /// parameters.
    /// </summary>
    public void SetRungMode(LadderRungMode mode, bool animate)
    {
        Animator animator = GetComponent<Animator>();

        currentMode = mode;
        switch (mode)
        {
            case LadderRungMode.UnBeaten:
                animator.SetBool("current", false);
                animator.SetBool("beaten", false);
                break;
            case LadderRungMode.Current:
                if (animate)
                {
                    animator.SetBool("current", true);
                    animator.SetBool("beaten", false);
                }
                else
                {
                    animator.SetTrigger("skip present");
                }
                break;
            case LadderRungMode.Beaten:
                animator.SetBool("current", false);
                animator.SetBool("beaten", true);
                break;
        }
        
        if (!animator.enabled)
        {
            animator.enabled = true;
        }
    }
    
    /// <summary>
    /// Reapplies the stored mode without animation when the rung is enabled again.
    /// </summary>
    void OnEnable()
    {
        if (currentMode != LadderRungMode.UnDefined)
        {
            SetRungMode(currentMode, false);
        }
    }
    
    public void SetPlayerTeam(Team playerTeam, Sprite[] logos)
    {
        PlayerTeamLabel.Text = playerTeam.Name;
        // The logo array is indexed by team Identifier.
        PlayerTeamLogo.GetComponent<SpriteRenderer>().sprite = logos[playerTeam.Identifier];
    }
    
    public void SetOpposingTeam(Team opposingTeam, Sprite logo)
    {
        OpposingTeamLabel.Text = opposingTeam.Name;
        OpposingTeamLogo.GetComponent<SpriteRenderer>().sprite = logo;
      
        OpposingTeamId = opposingTeam.Identifier;
    }

    public void SetHiddenTeamPlaceholderText(string placeholderText)
    {
        OpposingTeamLabel.Text = placeholderText;
        OpposingTeamLogo.GetComponent<SpriteRenderer>().sprite = UnknownOpponentLogo;
    }

	/// <summary>
	/// Reveals the win count fields and writes the player's wins and the opponent's wins.
	/// </summary>
	public void SetWinsLosses(int wins, int losses)
	{
        PlayerWins.gameObject.SetActive(true);
        OpponentWins.gameObject.SetActive(true);

        PlayerWins.Text = wins.ToString();
		OpponentWins.Text = losses.ToString();
	}

	public void SetScore(int playerScore, int opponentScore)
	{
        PlayerScore.gameObject.SetActive(true);
        OpponentScore.gameObject.SetActive(true);

        PlayerScore.Text = playerScore.ToString();
        OpponentScore.Text = opponentScore.ToString();
	}
    
    public void PlayFireParticle()
    {
        FireParticle.Play();
    }

    /// <summary>
    /// Forwards to the controller, which may queue team-play hints.
    /// </summary>
    public void PresentToBeatenAnimationFinished()
    {
        Controller.PresentToBeatenAnimationFinished();
    }
}
