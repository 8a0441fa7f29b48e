/*
 * Shows the local player's name, profile picture and team logo in the tournament header. It
 * refreshes on enable, when the controller posts "TournamentChanged", and when the game message
 * queue changes whether it has messages. Each refresh resets the picture to the generic sprite and
 * starts an asynchronous Facebook picture fetch. A request counter ensures only the latest fetch
 * can apply its result.
 */
using Rebar.Sauron.TeamPlay;
using Rebar.Util;
using UnityEngine;
using UnityEngine.UI;

public class TournamentHeaderProfileController : MonoBehaviour
{
    public TournamentStandingsSceneController Controller;
    public Text NameTextBox;
    public Image ProfilePicture;
    public Image TeamLogo;
    public Sprite GenericProfilePicture;
    public Sprite UnsetTeamLogo;
    public Button ViewProfileScreenButton;
    private int pictureRequest;

    private void Awake()
    {
        NotificationCenter.DefaultCenter.AddObserver(new NotificationCenter.NotificationHandler(this.TournamentChanged), "TournamentChanged", this.Controller, false);
        NotificationCenter.DefaultCenter.AddObserver(new NotificationCenter.NotificationHandler(this.DialogsChanged), "MessageQueueHasMessagesChanged", MessageQueue.GameMessages, false);
    }

    private void OnDestroy()
    {
        NotificationCenter.DefaultCenter.RemoveObserver(this);
    }

    private void OnEnable()
    {
        this.UpdateInfo();
    }

    private void TournamentChanged(Notification note)
    {
        this.UpdateInfo();
    }

    private void DialogsChanged(Notification note)
    {
        this.UpdateInfo();
    }

    private void UpdateInfo()
    {
        LocalPlayer localPlayer = this.Controller.SaveGame.TeamPlay.Session.LocalPlayer;
        // Only an existing player can open the profile screen; anyone else sees a placeholder
        // name.
        this.ViewProfileScreenButton.interactable = localPlayer.RegistrationState == LocalPlayerRegistrationState.ExistingPlayer;
        string name = localPlayer.Name;
        if (localPlayer.RegistrationState != LocalPlayerRegistrationState.ExistingPlayer)
        {
            name = "- NOT SIGNED IN -";
        }
        this.NameTextBox.text = name;
        this.ProfilePicture.sprite = this.GenericProfilePicture;
        // Raising the counter on every refresh makes any fetch still in progress stale. For
        // example, if refresh 3 starts a fetch and refresh 4 runs before it returns, the counter
        // reads 4 and the sprite from request 3 is dropped.
        this.pictureRequest++;
        if ((localPlayer.RegistrationState == LocalPlayerRegistrationState.ExistingPlayer) && localPlayer.DisplaySocialImage)
        {
            int myRequest = this.pictureRequest;
            FacebookProfilePicture.GetPicture(delegate (Sprite sprite) {
                // A null sprite leaves the generic picture in place, and a destroyed Image is
                // skipped.
                if (((sprite != null) && (this.pictureRequest == myRequest)) && this.ProfilePicture)
                {
                    this.ProfilePicture.sprite = sprite;
                }
            });
        }
        if (((localPlayer.RegistrationState == LocalPlayerRegistrationState.ExistingPlayer) && (this.Controller.Tournament != null)) && (this.Controller.Tournament.PlayerClanID != 0))
        {
            // The clan ID is mapped to an index into the logo array; an index out of range falls
            // back to the unset logo.
            int index = TeamFactory.ClanIDIdentifierToTelratraTeam(this.Controller.Tournament.PlayerClanID);
            if ((index >= 0) && (index < this.Controller.TeamLogos.UILogos.Length))
            {
                this.TeamLogo.sprite = this.Controller.TeamLogos.UILogos[index];
            }
            else
            {
                this.TeamLogo.sprite = this.UnsetTeamLogo;
            }
        }
        else
        {
            this.TeamLogo.sprite = this.UnsetTeamLogo;
        }
    }
}
