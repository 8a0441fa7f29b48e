/*
 * Drives the friends rankings header. It shows how many friends are needed for the next prize tier
 * and that tier's prizes; once no higher tier exists, it shows the registered friend count
 * instead. On enable it asks for the Facebook friends permission. If no friends list is cached, it
 * then fetches one and refreshes the player's profile. On success it puts the FriendRankings
 * screen back; on failure it shows an error. Prize slots are filled in order, and any unused slots
 * are cleared.
 */
using Rebar.Sauron.TeamPlay;
using UnityEngine;
using UnityEngine.UI;

public class TournamentFriendsHeaderController : MonoBehaviour
{
    public TournamentStandingsSceneController Controller;
    public Text NextTier;
    public Text TotalFriends;
    public GameObject NoPrizes;
    public GameObject[] NotMaxRewards;
    public GameObject[] MaxRewards;
    public TournamentPrizeDisplayer[] NextTierPrizeDisplay;
    private readonly string[] RequiredPermissions = new string[] { "user_friends" };

    private void CheckAuthorization()
    {
        // QueryFriends runs in the callback passed to the permission check.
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

    private void OnDisable()
    {
        // Hidden on disable; UpdateDisplay sets it again on the next enable.
        this.NoPrizes.SetActive(false);
    }

    private void OnEnable()
    {
        this.CheckAuthorization();
        this.UpdateDisplay();
    }

    private void QueryFriends()
    {
        // A fetch happens only when no list is cached; with a cached list, nothing is refreshed
        // here.
        if (FacebookFriendsList.FriendsList == null)
        {
            FacebookFriendsList.RefreshFriendsList(friends => {
                this.Controller.SaveGame.TeamPlay.UpdateProfileIfNecessary((response, player) => {
                    // Checked again inside the asynchronous callback, because by then the
                    // controller or the displayed screen may no longer be the friends rankings.
                    if ((this.Controller != null) && (this.Controller.DisplayedScreen.ContentType == TournamentContentScreen.Type.FriendRankings))
                    {
                        // An error shows when no player came back, or when the response carries a
                        // real error. A null response that comes with a player counts as success.
                        if ((player == null) || ((response != null) && !Rebar.Sauron.TeamPlay.Error.IsNullOrNoError(response.Error)))
                        {
                            this.Controller.DisplayTeamPlayError(response, "Unable to update friends");
                        }
                        else
                        {
                            this.Controller.DisplayedScreen = new TournamentContentScreen(TournamentContentScreen.Type.FriendRankings, null);
                        }
                    }
                }, false);
            });
        }
    }

    private void DisplayPrizes(TeamPlayPrizeGroup[] prizes)
    {
        // The number shown is the smaller of the prize count and the slot count. For example, 2
        // prizes with 3 slots fills slots 0 and 1 and clears slot 2; null prizes clears every
        // slot.
        int shownCount = Mathf.Min((prizes == null) ? 0 : prizes.Length, this.NextTierPrizeDisplay.Length);
        for (int i = 0; i < shownCount; i++)
        {
            this.NextTierPrizeDisplay[i].DisplayPrize(prizes[i]);
        }
        for (int j = shownCount; j < this.NextTierPrizeDisplay.Length; j++)
        {
            this.NextTierPrizeDisplay[j].DisplayPrize(null);
        }
    }

    public void UpdateDisplay()
    {
        int numberOfFriendsRegistered = this.Controller.Tournament.NumberOfFriendsRegistered;
        TeamPlayFriendPrizeGroup nextTier = this.Controller.Tournament.GetFriendPrizesForFriendCountGreaterThan(numberOfFriendsRegistered);
        // No higher tier means every tier has been reached. Only then is TotalFriends written;
        // NextTier is written only when a tier exists.
        if (nextTier == null)
        {
            this.DisplayPrizes(null);
            this.TotalFriends.text = numberOfFriendsRegistered + " FRIENDS";
        }
        else
        {
            this.NextTier.text = nextTier.NumberOfFriends + " FRIENDS";
            this.DisplayPrizes(nextTier.Prizes);
        }
        foreach (GameObject notMaxReward in this.NotMaxRewards)
        {
            notMaxReward.SetActive(nextTier != null);
        }
        foreach (GameObject maxReward in this.MaxRewards)
        {
            maxReward.SetActive(nextTier == null);
        }
        TeamPlayFriendPrizeGroup reachedTier = this.Controller.Tournament.GetFriendPrizesForFriendCount(numberOfFriendsRegistered);
        // NoPrizes shows when the tier reached at the current friend count has no prizes, and also
        // when no tier has been reached at all.
        this.NoPrizes.SetActive((reachedTier == null) || ((reachedTier.Prizes == null) || (reachedTier.Prizes.Length == 0)));
    }
}
