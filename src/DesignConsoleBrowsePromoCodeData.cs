/// <summary>
/// Shows a debug console screen with a single button that clears the promo code data on the given
/// save game's game data. The save game reference is kept so the button's handler can reach it when
/// pressed.
/// </summary>
public class DesignConsoleBrowsePromoCodeData : DesignConsoleScreen
{
    #region Data

    private DesignConsoleTextControl playerID;

    private DesignConsoleTextControl activeTournaments;

    private DesignConsoleTextFieldControl newActiveTournament;

    private SaveGame SaveGame;

    #endregion


    #region Constructor

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="saveGame">SaveGame Reference</param>
    public DesignConsoleBrowsePromoCodeData(SaveGame saveGame) : base("Promo Code Data")
    {
        SaveGame = saveGame;
        AddButton("Clear Data", delegate { ClearData(); });
    }

    private void ClearData()
    {
        SaveGame.GameData.PromoCodeData.ClearData();
    }

    #endregion
}
