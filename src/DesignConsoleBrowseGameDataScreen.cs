/// <summary>
/// Hub for one save game's GameData. Ten buttons each push a dedicated browse screen; nine of those
/// screens are built from the stored save. Below the buttons, seven text lines show the ToString of
/// the stats, stamina, season, currency, inventory, player attributes and achievements data. These
/// lines are added once in the constructor, so they show values as of the screen's creation, and
/// edits made on child screens appear only on a newly built hub. Each navigation handler constructs
/// its child screen and pushes it onto the displayer passed with the click.
/// </summary>
public class DesignConsoleBrowseGameDataScreen : DesignConsoleScreen
{
    private SaveGame SaveGame;

    public DesignConsoleBrowseGameDataScreen(SaveGame saveGame) : base("Game Data")
    {
        this.SaveGame = saveGame;

        GameData gameData = this.SaveGame.GameData;
        AddButton("Stats", GotoStatsDataScreen);
        AddButton("Stamina", GotoStaminaDataScreen);
        AddButton("Season", GotoSeasonDataScreen);
        AddButton("Currency", GotoCurrencyDataScreen);
        AddButton("Inventory", GotoInventoryDataScreen);
        AddButton("PlayerAttributes", GotoPlayerAttributesDataScreen);
        // The Achievements/Quest button opens the game services screen, which also holds the quest
        // and achievement simulation buttons.
        AddButton("Achievements/Quest", GotoGameServicesDataScreen);
        AddButton("DailySmash", GotoDailySmashDataScreen);
        AddButton("Team Play", GotoTeamPlayDataScreen);
        AddButton("Promo Codes", GotoPromoCodeDataScreen);
        // DailySmash, Team Play and Promo Codes get buttons but no summary line.
        AddText("Stats = " + gameData.Stats);
        AddText("Stamina = " + gameData.Stamina);
        AddText("Season = " + gameData.Season);
        AddText("Currency = " + gameData.Currency);
        AddText("Inventory = " + gameData.Inventory);
        AddText("PlayerAttributes = " + gameData.PlayerAttributes);
        AddText("Achievements = " + gameData.Achievements);

    }

    /// <summary>
    /// Each click builds a fresh child screen, so the child reads the save's values as they are
    /// when it opens.
    /// </summary>
    private void GotoStatsDataScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        DesignConsoleBrowseStatsDataScreen screen = new DesignConsoleBrowseStatsDataScreen(this.SaveGame);
        parameters.Displayer.PushScreen(screen);
    }

    private void GotoStaminaDataScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        DesignConsoleBrowseStaminaDataScreen screen = new DesignConsoleBrowseStaminaDataScreen(this.SaveGame);
        parameters.Displayer.PushScreen(screen);
    }
    private void GotoSeasonDataScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        DesignConsoleBrowseSeasonDataScreen screen = new DesignConsoleBrowseSeasonDataScreen(this.SaveGame);
        parameters.Displayer.PushScreen(screen);
    }

    private void GotoCurrencyDataScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        DesignConsoleBrowseCurrencyDataScreen screen = new DesignConsoleBrowseCurrencyDataScreen(this.SaveGame);
        parameters.Displayer.PushScreen(screen);
    }

    private void GotoInventoryDataScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        DesignConsoleBrowseInventoryDataScreen screen = new DesignConsoleBrowseInventoryDataScreen(this.SaveGame);
        parameters.Displayer.PushScreen(screen);
    }

    private void GotoPlayerAttributesDataScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        DesignConsoleBrowsePlayerAttributeDataScreen screen = new DesignConsoleBrowsePlayerAttributeDataScreen(this.SaveGame);
        parameters.Displayer.PushScreen(screen);
    }

    private void GotoGameServicesDataScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        DesignConsoleBrowseGameServicesDataScreen screen = new DesignConsoleBrowseGameServicesDataScreen(this.SaveGame);
        parameters.Displayer.PushScreen(screen);
    }

    private void GotoDailySmashDataScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        DesignConsoleBrowseDailySmashDataScreen screen = new DesignConsoleBrowseDailySmashDataScreen(this.SaveGame);
        parameters.Displayer.PushScreen(screen);
    }

    private void GotoTeamPlayDataScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        DesignConsoleBrowseTeamPlayDataScreen screen = new DesignConsoleBrowseTeamPlayDataScreen(this.SaveGame);
        parameters.Displayer.PushScreen(screen);
    }
    
    private void GotoPromoCodeDataScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        // Unlike the other handlers, this one reads the save from
        // TelratraSaveManager.Instance.CurrentSaveGame instead of the SaveGame field.
        DesignConsoleBrowsePromoCodeData screen = new DesignConsoleBrowsePromoCodeData(TelratraSaveManager.Instance.CurrentSaveGame);
        parameters.Displayer.PushScreen(screen);
    }
}
