using Rebar.Sauron.TeamPlay;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Header for the friend-invite rewards, showing the next friend-count tier and its prizes, or the
/// total once the top tier is reached.
/// </summary>
public class TournamentFriendsHeaderController : MonoBehaviour
{
    public TournamentStandingsSceneController Controller;
    public Text NextTier;
    public Text TotalFriends;
    public GameObject NoPrizes;
    public GameObject[] NotMaxRewards;
    public GameObject[] MaxRewards;
    public TournamentPrizeDisplayer[] NextTierPrizeDisplay;
    /// <summary>
    /// Friend-list reads need this permission; inviting uses FacebookFriendsList's own permission
    /// set instead.
    /// </summary>
    private readonly string[] RequiredPermissions = new string[] { "user_friends" };

    private void CheckAuthorization()
    {
        FacebookSigninDialogManager.AskForPermissionsIfNecessary(this.Controller.SaveGame, MessageQueue.GameMessages, this.RequiredPermissions, () => {
            this.QueryFriends();
        });
    }

    public void InviteFriends()
    {
        FacebookSigninDialogManager.AskForPermissionsIfNecessary(this.Controller.SaveGame, MessageQueue.GameMessages, FacebookFriendsList.RequiredPermissions, () => {
            this.Controller.Tournament.InviteUsingFacebook(null);
        });
    }

    /// <summary>
    /// Hidden on disable so that UpdateDisplay sets it again on the next enable.
    /// </summary>
    private void OnDisable()
    {
        this.NoPrizes.SetActive(false);
    }

    private void OnEnable()
    {
        this.CheckAuthorization();
        this.UpdateDisplay();
    }

    private void QueryFriends()
    {
        // The list is fetched only once; after that, this method does nothing.
        if (FacebookFriendsList.FriendsList == null)
        {
            FacebookFriendsList.RefreshFriendsList(friends => {
                this.Controller.SaveGame.TeamPlay.UpdateProfileIfNecessary((response, player) => {
                    // The controller is re-checked because the callback can run after the user has
                    // left this screen.
                    if ((this.Controller != null) && (this.Controller.DisplayedScreen.ContentType == TournamentContentScreen.Type.FriendRankings))
                    {
                        // A null player counts as a failure even when the response carries no
                        // error.
                        if ((player == null) || ((response != null) && !Rebar.Sauron.TeamPlay.Error.IsNullOrNoError(response.Error)))
                        {
                            this.Controller.DisplayTeamPlayError(response, "Unable to update friends");
                        }
                        else
                        {
                            // Assigning a new screen of the same type forces the friend rankings
                            // to reload with the updated friends.
                            this.Controller.DisplayedScreen = new TournamentContentScreen(TournamentContentScreen.Type.FriendRankings, null);
                        }
                    }
                }, false);
            });
        }
    }

    /// <summary>
    /// Fills up to as many displayers as there are prizes; any remaining slots get null so earlier
    /// prizes don't linger. With three prizes and five slots, slots 3 and 4 are cleared.
    /// </summary>
    private void DisplayPrizes(TeamPlayPrizeGroup[] prizes)
    {
        int num = Mathf.Min((prizes == null) ? 0 : prizes.Length, this.NextTierPrizeDisplay.Length);
        for (int i = 0; i < num; i++)
        {
            this.NextTierPrizeDisplay[i].DisplayPrize(prizes[i]);
        }
        for (int j = num; j < this.NextTierPrizeDisplay.Length; j++)
        {
            this.NextTierPrizeDisplay[j].DisplayPrize(null);
        }
    }

    public void UpdateDisplay()
    {
        int numberOfFriendsRegistered = this.Controller.Tournament.NumberOfFriendsRegistered;
        TeamPlayFriendPrizeGroup friendPrizesForFriendCountGreaterThan = this.Controller.Tournament.GetFriendPrizesForFriendCountGreaterThan(numberOfFriendsRegistered);
        // No higher tier means the top reward tier has been reached; the total is shown in place
        // of the next target.
        if (friendPrizesForFriendCountGreaterThan == null)
        {
            this.DisplayPrizes(null);
            this.TotalFriends.text = numberOfFriendsRegistered + " FRIENDS";
        }
        else
        {
            this.NextTier.text = friendPrizesForFriendCountGreaterThan.NumberOfFriends + " FRIENDS";
            this.DisplayPrizes(friendPrizesForFriendCountGreaterThan.Prizes);
        }
        foreach (GameObject obj2 in this.NotMaxRewards)
        {
            obj2.SetActive(friendPrizesForFriendCountGreaterThan != null);
        }
        foreach (GameObject obj3 in this.MaxRewards)
        {
            obj3.SetActive(friendPrizesForFriendCountGreaterThan == null);
        }
        TeamPlayFriendPrizeGroup group3 = this.Controller.Tournament.GetFriendPrizesForFriendCount(numberOfFriendsRegistered);
        // The no-prizes marker reflects the tier already reached, not the next one, and counts an
        // empty prize list as none.
        this.NoPrizes.SetActive((group3 == null) || ((group3.Prizes == null) || (group3.Prizes.Length == 0)));
    }
}
