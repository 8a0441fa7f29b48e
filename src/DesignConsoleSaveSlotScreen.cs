/*
 * Manages one numbered save slot: use it for autosave, save to it, load from it or clear it. Each
 * action group shows only while its predicate holds, and the predicates read PlayerPrefs and the
 * save files each time they are checked, so they follow changes made by the buttons. Every action
 * rebuilds the status line and puts the action's outcome in front of it.
 */
using UnityEngine;

public class DesignConsoleSaveSlotScreen : DesignConsoleScreen
{
    private DesignConsoleTextControl message;
    private int slot;

    public DesignConsoleSaveSlotScreen(int slot)
        : base("Save Slot " + slot)
    {
        this.slot = slot;

        message = new DesignConsoleTextControl(string.Empty);
        UpdateMessage();
        AddControl(message);

        AddGroup(CanUseSlot,
            new DesignConsoleButtonControl("Use slot", Use),
            new DesignConsoleTextControl("Using a slot saves the current configuration to it immediately (overwriting existing values, if any.) Changes are automatically saved to this slot and this slot is used automatically on the next launch")
        );
        AddGroup(CanSaveSlot,
            new DesignConsoleButtonControl("Save current configuration to slot", Save),
            new DesignConsoleTextControl("Saving the current configuration writes the current configuration to another slot you are not using")
        );
        AddGroup(CanLoadSlot,
            new DesignConsoleButtonControl("Load configuration from slot", Load),
            new DesignConsoleTextControl("Loads the configuration in this slot, but does not automatically save to this slot or load it on a future launch. If you are already using a different save slot, pressing this button will copy the data from this slot to that slot.")
        );
        AddGroup(CanDeleteSlot,
            new DesignConsoleButtonControl("Clear this slot", Delete),
            new DesignConsoleTextControl("Deletes all saved data for this slot.")
        );
    }

    /// <summary>
    /// True when this slot is not the autosave slot; every group depends on it, so the active slot
    /// shows only its status message.
    /// </summary>
    private bool CanUseSlot()
    {
        return PlayerPrefs.GetInt(GameplayConfigurationConstants.PlayerPrefsSaveSlotKey, -1) != slot;
    }

    /// <summary>
    /// Loading and clearing also need a save file to exist for this slot.
    /// </summary>
    private bool CanLoadSlot()
    {
        return CanUseSlot() && GameplayConfigurationConstants.GetSaveFileExists(slot);
    }

    private bool CanDeleteSlot()
    {
        return CanLoadSlot();
    }

    private bool CanSaveSlot()
    {
        return CanUseSlot();
    }

    /// <summary>
    /// The slot key is set before saving, so the status line reports this as the active slot, and
    /// saving right away gives the slot data at once.
    /// </summary>
    private void Use()
    {
        PlayerPrefs.SetInt(GameplayConfigurationConstants.PlayerPrefsSaveSlotKey, slot);
        Save();
        UpdateMessage();
    }

    private void Save()
    {
        string action = GameplayConfigurationConstants.SaveFile(slot) ? "Saved." : "Error saving.";
        UpdateMessage(action);
    }

    private void Load()
    {
        string action = GameplayConfigurationConstants.LoadFile(slot) ? "Loaded." : "Error loading.";
        UpdateMessage(action);
    }

    private void Delete()
    {
        string action = GameplayConfigurationConstants.DeleteFile(slot) ? "Deleted." : "Error deleting.";
        UpdateMessage(action);
    }

    /// <summary>
    /// Status priority is active slot, then an existing file with its modification time, then no
    /// data. An outcome such as "Saved." is put in front, giving "Saved. Data last saved in this
    /// slot on ..." followed by the file's time.
    /// </summary>
    private void UpdateMessage(string extraText = null)
    {
        int currentSlot = PlayerPrefs.GetInt(GameplayConfigurationConstants.PlayerPrefsSaveSlotKey, -1);
        if (currentSlot == slot)
        {
            message.Text = "Changes are being saved automatically to this slot and it will be reloaded on application launch";
        }
        else if (GameplayConfigurationConstants.GetSaveFileExists(slot))
        {
            message.Text = "Data last saved in this slot on " + GameplayConfigurationConstants.GetSaveFileModificationTime(slot);
        }
        else
        {
            message.Text = "No data exists in this file.";
        }
        if (extraText != null)
        {
            message.Text = extraText + " " + message.Text;
        }
    }
}
