/// <summary>
/// Exposes the save game's preferences data, reading it through the save game on every access.
/// PlayedTutorial writes only on a real change and posts a notification when it turns true.
/// Per-tutorial seen flags are looked up by parsing a name into TutorialPrefs and indexing the flag
/// array with its numeric value.
/// </summary>
public class Prefs {
    public const string TutorialPlayedNotification = "PrefsTutorialPlayed";
    private readonly SaveGame Game;

    public Prefs(SaveGame game) {
        Game = game;
    }

    public PreferencesData Data {
        get { return Game.PreferencesData; }
    }

    public bool PlayedTutorial {
        get { return Data.PlayedTutorial; }
        set {
            // Skipping unchanged values keeps repeated true assignments from posting again.
            if (Data.PlayedTutorial != value) {
                Data.PlayedTutorial = value;
                if (value) {
                    Rebar.Util.NotificationCenter.DefaultCenter.PostNotification(
                        TutorialPlayedNotification, this);
                }
            }
        }
    }

    public bool GetHasSeenTutorial(string tutorialPref) {
        // Enum.Parse throws for a name that is not a member, and the enum value must lie within
        // the flag array.
        TutorialPrefs pref = (TutorialPrefs)System.Enum.Parse(typeof(TutorialPrefs), tutorialPref);
        return Data.HasSeenTutorial[(int)pref];
    }

    public void SetHasSeenTutorial(string tutorialPref, bool value) {
        TutorialPrefs pref = (TutorialPrefs)System.Enum.Parse(typeof(TutorialPrefs), tutorialPref);
        Data.HasSeenTutorial[(int)pref] = value;
    }
}
