/*
 * Provides a debug console screen for stamina: sliders for maximum stamina, current stamina and
 * the time left until the next regeneration, a button that strips all recharge multipliers, and a
 * text line showing the stamina object's string form on each draw. The recharge slider reads the
 * remaining seconds from the next regeneration time and the best-guess current time, and writes
 * through SetSecondsUntilNextRegeneration.
 */
using UnityEngine;
using Rebar.Util;
using System.Collections.Generic;

public class DesignConsoleBrowseStaminaDataScreen : DesignConsoleScreen
{
    #region Private fields

    private SaveGame SaveGame;

    #endregion

    #region Constructor

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="saveGame">SaveGame Reference</param>
    public DesignConsoleBrowseStaminaDataScreen(SaveGame saveGame) : base("Stamina Data")
    {
        this.SaveGame = saveGame;

        StaminaData stamina = this.SaveGame.GameData.Stamina;

        AddIntSlider("Max Stamina", 1, 10, stamina.MaxStamina, (float f) => { stamina.MaxStamina = (int)f; });
        // Uses a getter rather than a fixed value, so the slider shows the live stamina each time
        // it is drawn.
        AddControl(new DesignConsoleSliderControl("Stamina", 0, 10, () => { return stamina.Stamina; }, (float f) => { stamina.Stamina = (int)f; }, DesignConsoleSliderControl.IntDisplayer));
        AddControl(
            new DesignConsoleSliderControl("Time to recharge", 0, stamina.StaminaRegenerationPeriod,
                delegate { return (float)(stamina.NextRegeneration - TimeUtil.BestGuessCurrentDateTime).TotalSeconds; },
                SetSecondsUntilNextRegeneration,
                f => StringFormatting.FormatTime((int)f)));
        AddButton("Remove All Recharge Multipliers", RemoveStaminaMultipliers);
    }

    #endregion

    #region Implementation

    public override void OnGUI(DesignConsoleDisplayer displayer)
    {
        base.OnGUI(displayer);
        
        DesignConsoleTextControl.DisplayOnce("Internal:", this.SaveGame.GameData.Stamina.ToString());
    }
    
    private void RemoveStaminaMultipliers()
    {
        StaminaData stamina = this.SaveGame.GameData.Stamina;
        IEnumerable<int> tags = stamina.GetRechargeMultiplierTags();
        if(tags != null)
        {
            // Copies the tags into a new list first, since removing multipliers while enumerating
            // the collection they come from could invalidate the enumeration.
            foreach(int tag in new List<int>(tags))
            {
                stamina.RemoveStaminaRechargeMultiplier(tag);
            }
        }
    }

    private void SetSecondsUntilNextRegeneration(float newValue)
    {
        StaminaData stamina = this.SaveGame.GameData.Stamina;
        // Remaining time shrinks continuously, so a value within one second of the current
        // remaining time is ignored; only a real move of the slider resets the timer.
        if(Mathf.Abs(newValue - (float)(stamina.NextRegeneration - TimeUtil.BestGuessCurrentDateTime).TotalSeconds) > 1)
        {
            stamina.SetSecondsUntilNextRegeneration(newValue);
        }
    }
    
    #endregion
}
