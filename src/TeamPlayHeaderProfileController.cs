/*
 * Keeps the Team Play header showing the local player's name, picture and team logo. It refreshes
 * on enable, on the controller's "TournamentChanged" notice and on any change to the global
 * message queue. A player who is not an existing registered player gets a placeholder name, the
 * generic picture, the unset logo and a disabled profile button.
 */
using UnityEngine;
using Rebar.Ui;
using Rebar.Sauron.TeamPlay;
using Rebar;
using Rebar.Util;

public class TeamPlayHeaderProfileController : MonoBehaviour
{
    public TeamPlaySceneController Controller;

	public TextBox NameTextBox;
	public SpriteRenderer ProfilePicture;
    public SpriteRenderer TeamLogo;
	public Sprite GenericProfilePicture;
    public Sprite UnsetTeamLogo;
	public Button ViewProfileScreenButton;

	int pictureRequest = 0;

	void Awake()
	{
        NotificationCenter.DefaultCenter.AddObserver(TournamentChanged, "TournamentChanged", Controller, false);
		NotificationCenter.DefaultCenter.AddObserver(DialogsChanged, "MessageQueueHasMessagesChanged", MessageQueue.GameMessages, false);
	}
	
	void OnDestroy()
	{
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}

	void TournamentChanged(Notification note)
	{
		UpdateInfo();
	}

	void DialogsChanged(Notification note)
	{
		UpdateInfo();
	}

	void OnEnable()
	{
		UpdateInfo();
	}

	void UpdateInfo()
	{
        LocalPlayer me = Controller.SaveGame.TeamPlay.Session.LocalPlayer;

		ViewProfileScreenButton.Disabled = (me.RegistrationState != LocalPlayerRegistrationState.ExistingPlayer);

		string name = me.Name;
		if(me.RegistrationState != LocalPlayerRegistrationState.ExistingPlayer)
		{
			name = "- NOT SIGNED IN -";
		}
		NameTextBox.Text = name;

		// The generic picture shows until a social picture arrives, and stays when none is
		// requested.
		ProfilePicture.sprite = GenericProfilePicture;
		// Each refresh bumps this counter. A picture reply is applied only if no newer refresh has
		// started and the renderer still exists, so a late reply cannot overwrite newer state.
		pictureRequest++;
        if (me.RegistrationState == LocalPlayerRegistrationState.ExistingPlayer && me.DisplaySocialImage)
		{
			int myRequest = pictureRequest;
			FacebookProfilePicture.GetPicture((sprite) => {
				if(sprite != null && pictureRequest == myRequest && ProfilePicture)
				{
					ProfilePicture.sprite = sprite;
				}
			});
		}

        if (me.RegistrationState != LocalPlayerRegistrationState.ExistingPlayer || Controller.Tournament == null || Controller.Tournament.PlayerClanID == 0)
        {
            TeamLogo.sprite = UnsetTeamLogo;
        }
        else
        {
            int teamID = TeamFactory.ClanIDIdentifierToTelratraTeam(Controller.Tournament.PlayerClanID);
            // The clan ID maps to a team index; values outside the logo array fall back to the
            // unset logo instead of indexing out of range.
            if (teamID >= 0 && teamID < Controller.TeamLogos.UILogos.Length)
            {
                TeamLogo.sprite = Controller.TeamLogos.UILogos[teamID];
            }
            else
            {
                TeamLogo.sprite = UnsetTeamLogo;
            }
        }

		
	}
}
