/*
 * Shows the Facebook identity provider's state and the actions that fit it. The constructor builds
 * a status text control, then three button groups each paired with a check on one authentication
 * state. It also registers for the provider's login-state notification so the status text is
 * rebuilt when the state changes. The Permissions button pushes the permissions screen.
 */
using System;
using Facebook.Unity;
using Rebar.Saving;
using Rebar.Util;

public class DesignConsoleFacebookScreen : DesignConsoleScreen
{
    private DesignConsoleTextControl facebookStatus;

    public DesignConsoleFacebookScreen() : base("Facebook")
    {
        // The control must exist before UpdateFacebookStatus runs, since that method writes to its
        // Text.
        facebookStatus = new DesignConsoleTextControl(String.Empty);
        UpdateFacebookStatus();
        AddControl(facebookStatus);

        AddGroup(
            delegate { return IdentityProviderFacebook.Instance.AuthenticationState == IdentityProvider.State.Authenticated; },
            new DesignConsoleButtonControl("Logout", delegate { IdentityProviderFacebook.Instance.Logout(null); }),
            new DesignConsoleButtonControl("Validate Token", delegate { IdentityProviderFacebook.Instance.ValidateToken(); }),
            new DesignConsoleButtonControl("Permissions", GotoFacebookPermissionsScreen)
        );
        AddGroup(
            delegate { return IdentityProviderFacebook.Instance.AuthenticationState == IdentityProvider.State.NotAuthenticated; },
            new DesignConsoleButtonControl("Login (and link FB to Cognito)", delegate
            {
                // On success the provider is linked to the save manager's account; on failure the
                // error is shown in a dialog with an OK button and no link is made.
                IdentityProviderFacebook.Instance.Login(
                    delegate(IdentityProvider provider, IdentityProviderError? error)
                    {
                        if (error == null)
                        {
                            TelratraSaveManager.Instance.LinkAccount(provider, null);
                        }
                        else
                        {
                            MessageQueue.SystemMessages.QueueMessage(
                                new DialogMessage(error.Value.GetErrorMessage(),
                                                  error.Value.ToString(), "OK"));
                        }
                    }
                    );
            }),
            new DesignConsoleButtonControl("Login (do not link)", delegate { IdentityProviderFacebook.Instance.Login(null); })
        );
        AddGroup(
            delegate { return IdentityProviderFacebook.Instance.AuthenticationState == IdentityProvider.State.PreviouslyAuthenticated; },
            new DesignConsoleButtonControl("Restore session", delegate { IdentityProviderFacebook.Instance.RestorePreviousSession(null); })
        );

        // Registers for the login-state notification with the Facebook provider instance as the
        // object, so UpdateFacebookStatus runs again on state changes.
        NotificationCenter.DefaultCenter.AddObserver(FacebookAuthenticationStateChanged,
            "IdentityProviderLoginStateChangedNotification", IdentityProviderFacebook.Instance);
    }

    private void FacebookAuthenticationStateChanged(Notification note)
    {
        UpdateFacebookStatus();
    }

    private void UpdateFacebookStatus()
    {
        IdentityProvider.State facebookState = IdentityProviderFacebook.Instance.AuthenticationState;
        switch (facebookState)
        {
            case IdentityProvider.State.Authenticated:
                // Authenticated shows the display name, ID, token and token expiration on separate
                // lines.
                facebookStatus.Text = "Signed in as "
                                    + IdentityProviderFacebook.Instance.HumanReadableIdentity + ".\nID: "
                                    + IdentityProviderFacebook.Instance.Identity + "\nToken: "
                                    + IdentityProviderFacebook.Instance.Token + "\nToken Expiration: "
                                    + IdentityProviderFacebook.Instance.TokenExpiration;
                break;

            default:
                // Any other state shows just its enum name, for example State: NotAuthenticated.
                facebookStatus.Text = "State: " + facebookState;
                break;
        }
    }

    private void GotoFacebookPermissionsScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        parameters.Displayer.PushScreen(new DesignConsoleFacebookPermissionsScreen());
    }
}
