/*
 * Controls which save slot console values are autosaved to: a stored slot of -1 means autosave is
 * off, and any other value names the active slot. The status text is rebuilt from PlayerPrefs at
 * construction, after autosave is disabled, and whenever the screen reappears, because slot
 * screens pushed from here can change the setting.
 */
using UnityEngine;

public class DesignConsoleSaveScreen : DesignConsoleScreen
{
    private DesignConsoleTextControl message;

    public DesignConsoleSaveScreen()
        : base("Save Design Console")
    {
        message = new DesignConsoleTextControl(string.Empty);
        UpdateMessage();
        AddControl(message);

        AddButton("Disable Autosave", DisableAutoSave);
        AddButton("Reset To Defaults", ResetToDefaults);
        // Five slot buttons, 0 to 4, each passing its index as context to the slot screen.
        for (int i = 0; i < 5; ++i)
        {
            AddButton("Slot " + i + "...", GotoSaveSlotScreen, i);
        }
    }

    private void UpdateMessage()
    {
        int currentSlot = PlayerPrefs.GetInt(GameplayConfigurationConstants.PlayerPrefsSaveSlotKey, -1);
        if (currentSlot == -1)
        {
            message.Text = "Changes are <b>NOT</b> being autosaved. Console values will revert to their defaults on application launch.";
        }
        else
        {
            message.Text = "Changes are being automatically saved to slot " + currentSlot + ". On application launch, " + currentSlot + " will be automatically loaded.";
        }
    }

    private void DisableAutoSave()
    {
        PlayerPrefs.SetInt(GameplayConfigurationConstants.PlayerPrefsSaveSlotKey, -1);
        UpdateMessage();
    }

    private void ResetToDefaults()
    {
        GameplayConfigurationConstants.ResetToDefaults();
    }

    private void GotoSaveSlotScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        parameters.Displayer.PushScreen(new DesignConsoleSaveSlotScreen((int)parameters.Context));
    }

    public override void OnAppear()
    {
        UpdateMessage();
    }
}
