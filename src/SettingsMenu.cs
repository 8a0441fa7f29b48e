/*
 * Shows the settings layout that fits the device, index 1 when vibration is supported and 0
 * otherwise, and syncs its toggle buttons with the stored sound and haptic settings. Each toggle
 * handler logs the old and new value and then stores the button's new state. Every button array is
 * indexed by that same layout index.
 */
using Rebar;
using Rebar.Ui;
using UnityEngine;

public class SettingsMenu : MonoBehaviour
{
	public Button[] SFX;  // sound effects button on/off
	public Button[] Music; // music on/off
	public Button[] VO; // vo on/off
	public Button[] Vibration; // vibration on/off

	private int menuIndex;

    public GameObject[] MenuVariations; // different menu configurations to display

    void Start()
    {
        menuIndex = 0;
        if (SystemInfo.supportsVibration)
            menuIndex = 1;

        SetupMenu();
    }

    void SetupMenu()
    {
        for (int x = 0; x < MenuVariations.Length; x++)
        {
            MenuVariations[x].SetActive(x == menuIndex);
        }

        // Toggle on/off before actual value so animations are shown
        if (SFX[menuIndex] != null)
        {
            // Setting the opposite value and then flipping it leaves the button matching the
            // setting while still playing its toggle animation; with sounds enabled, it goes false
            // and then true.
            SFX[menuIndex].Selected = !SoundSettings.SoundsEnabled;
            SFX[menuIndex].Selected = !SFX[menuIndex].Selected;
        }
        if (Music[menuIndex] != null)
        {
            Music[menuIndex].Selected = !SoundSettings.MusicEnabled;
            Music[menuIndex].Selected = !Music[menuIndex].Selected;
        }
        if (VO[menuIndex] != null)
        {
            VO[menuIndex].Selected = !SoundSettings.VOEnabled;
            VO[menuIndex].Selected = !VO[menuIndex].Selected;
        }
        if (Vibration[menuIndex] != null)
        {
            Vibration[menuIndex].Selected = !TouchSense.instance.hapticsEnabled;
            Vibration[menuIndex].Selected = !Vibration[menuIndex].Selected;
        }

    }

    /// <summary>
    /// Selected is read after the button has toggled, so it holds the new value while SoundSettings
    /// still holds the old one for the analytics call.
    /// </summary>
    void ToggleSFX()
    {
        AnalyticsEvents.SettingChanged("sfx", SoundSettings.SoundsEnabled ? "on" : "off", SFX[menuIndex].Selected ? "on" : "off");
        SoundSettings.SoundsEnabled = SFX[menuIndex].Selected;
    }
    void ToggleMusic()
    {
        AnalyticsEvents.SettingChanged("music", SoundSettings.MusicEnabled ? "on" : "off", Music[menuIndex].Selected ? "on" : "off");
        SoundSettings.MusicEnabled = Music[menuIndex].Selected;
    }

    void ToggleVO()
    {
        AnalyticsEvents.SettingChanged("vo", SoundSettings.VOEnabled ? "on" : "off", VO[menuIndex].Selected ? "on" : "off");
        SoundSettings.VOEnabled = VO[menuIndex].Selected;
    }

    void ToggleVibration()
    {
        AnalyticsEvents.SettingChanged("vibration", TouchSense.instance.hapticsEnabled ? "on" : "off", Vibration[menuIndex].Selected ? "on" : "off");
		TouchSense.instance.hapticsEnabled = Vibration[menuIndex].Selected;
		// The haptic controller is switched on or off to match the setting just stored.
		HapticController.Instance.SetActive(TouchSense.instance.hapticsEnabled);
    }

    void ShowCredits()
    {
	    GetComponent<Animator>().SetTrigger("close");
	    // The credits dialog goes to the system message queue while this menu plays its close
	    // animation.
	    MessageQueue.SystemMessages.QueueMessage(new ScenePrefabDialogMessage("Credits", ignored => {}));
    }

    void CloseMenu()
    {
        Destroy(gameObject);
    }
}
