/*
 * Menu screen that gathers the user-data tools of the design console. Each of its four buttons
 * pushes a newly built console screen onto the displayer when pressed. The browse screen receives
 * the save manager's current save game at the moment of the click, not when this menu is built.
 */
using Rebar;

public class DesignConsoleUserDataScreen : DesignConsoleScreen {

    public DesignConsoleUserDataScreen()
        : base("User Data") {
            AddButton("Cognito", GotoCognitoScreen);
            AddButton("Browse Data", GotoBrowseDataScreen);
            AddButton("Facebook Login", GotoFacebookScreen);
            AddButton("Tapjoy Data", GotoTapjoyDataScreen);
        }

        void GotoCognitoScreen( DesignConsoleButtonControl.ButtonClickParameters parameters ) {
            parameters.Displayer.PushScreen(new DesignConsoleCognitoScreen());
        }

        void GotoBrowseDataScreen( DesignConsoleButtonControl.ButtonClickParameters parameters ) {
            parameters.Displayer.PushScreen(new DesignConsoleBrowseDataScreen( TelratraSaveManager.Instance.CurrentSaveGame ));
        }

        void GotoFacebookScreen( DesignConsoleButtonControl.ButtonClickParameters parameters ) {
            parameters.Displayer.PushScreen(new DesignConsoleFacebookScreen( ));
        }

        void GotoTapjoyDataScreen( DesignConsoleButtonControl.ButtonClickParameters parameters ) {
            parameters.Displayer.PushScreen(new DesignConsoleTapjoyDataScreen());
        }
    }
