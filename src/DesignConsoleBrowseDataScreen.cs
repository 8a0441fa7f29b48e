/// <summary>
/// Menu for browsing a save game's data. It keeps the save passed in and pushes a child screen for
/// game data or preferences, or a plain screen for identity or merged transactions. The identity
/// and transaction screens are built on the spot from a ToString snapshot taken at push time.
/// </summary>
public class DesignConsoleBrowseDataScreen : DesignConsoleScreen
{
    private SaveGame SaveGame;

    public DesignConsoleBrowseDataScreen(SaveGame saveGame) : base("Browse Data")
    {
        this.SaveGame = saveGame;

        AddButton("Game Data", GotoGameDataScreen);
        AddButton("Preferences Data", GotoPreferencesDataScreen);
        AddButton("Identity Data", GotoIdentitiesDataScreen);
        AddButton("Merged Transaction Data", GotoMergedTransactionDataScreen);
    }

    private void GotoGameDataScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        DesignConsoleBrowseGameDataScreen screen = new DesignConsoleBrowseGameDataScreen(this.SaveGame);
        parameters.Displayer.PushScreen(screen);
    }

    private void GotoPreferencesDataScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        DesignConsoleBrowsePreferencesDataScreen screen = new DesignConsoleBrowsePreferencesDataScreen(this.SaveGame);
        parameters.Displayer.PushScreen(screen);
    }

    private void GotoIdentitiesDataScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        // Each click builds a new screen, so the text reflects the identity as of that click.
        DesignConsoleScreen screen = new DesignConsoleScreen("Identity Data");
        screen.AddText(this.SaveGame.Identity.ToString());
        parameters.Displayer.PushScreen(screen);
    }

    private void GotoMergedTransactionDataScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        DesignConsoleScreen screen = new DesignConsoleScreen("Merged Transaction Data");
        screen.AddText(this.SaveGame.Transactions.ToString());
        // Clears through the transactions object and hands it the save; the text above stays the
        // snapshot taken when the screen was pushed.
        screen.AddButton("Clear Transactions", delegate() { this.SaveGame.Transactions.ClearTransactions(this.SaveGame); });
        parameters.Displayer.PushScreen(screen);
    }
}
