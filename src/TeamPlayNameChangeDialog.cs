using Rebar;
using Rebar.Ui;
using Rebar.Util;

/// This dialog is a stand-alone dialog to allow the user to change their name for Team Play.
public class TeamPlayNameChangeDialog : DialogOld {
    /// The name of a notification that this dialog posts if the name changed successfully.
    public const string NameChangedNotification = "TeamPlayNameChangeDialogNameChanged";

    /// This textbox holds the cost of changing the name.
    public TextBox CostLabel;

    public NinePointButton NameButton;

    /// This text field holds the new name after the user chooses.
    public EditText NameField;

    /// The filter of bad words to check
    public SwearFilter BadWords;

    /// The save game file we save things to
    private SaveGame SaveGame;

    /// The cost of changing a player name
    private SecureValue ChangeNamePrice;

    public void Setup(SaveGame saveGame) {
        SaveGame = saveGame;
        
        // Get the cost
        ChangeNamePrice = (SecureValue) (int) Belvaren.Instance.GetValue("NameChange",
            new BelvarenTime(SaveGame, 0), null, 25d);
        CostLabel.Text = ChangeNamePrice.ToString();

        // Starts from the server-side name, so leaving the name unchanged costs nothing.
        PlayerName = SaveGame.TeamPlay.Session.LocalPlayer.Name;

        NameField.GetComponent<TextBox>().Text = PlayerName;
        NameField.GetComponent<EditText>().DefaultText = PlayerName;
        NameField.TextChanged += ChangeNameLocal;
    }

    /// If the name changed, pays for the change and asks the server to apply it. If the player
    /// can't afford it, the purchase error is handled instead.
    public void AttemptChangeName() {
        // An unchanged name does nothing and spends nothing.
        if (PlayerName != SaveGame.TeamPlay.Session.LocalPlayer.Name) {
            // The balance is checked before Spend, so the purchase error is shown both for a low
            // balance and for a failed spend.
            if (SaveGame.Currency.Premium.Balance >= (int) ChangeNamePrice
                    && SaveGame.Currency.Premium.Spend((int) ChangeNamePrice,
                        -4, 1, SaveGame, "NameChange")) {
                ChangeName();
            } else {
                new PurchaseResultError(CurrencyType.Premium,
                        (int) ChangeNamePrice
                            - SaveGame.Currency.GetCurrency(CurrencyType.Premium).Balance,
                        "NameChange").
                            HandlePurchaseResult(SaveGame, null, null, null);
            }
        }
    }

    private void ChangeName() {
        // The name is changed locally before the server answers, and the dialog closes at once.
        SaveGame.TeamPlay.Session.LocalPlayer.Name = PlayerName;
        SaveGame.GameData.TeamPlay.TeamPlayName = PlayerName;
        SaveGame.TeamPlay.Session.LocalPlayer.ProfileDataDirty = true;
        SaveGame.TeamPlay.UpdateProfileIfNecessary(delegate(
                Rebar.Sauron.TeamPlay.Response<Rebar.Sauron.TeamPlay.LocalPlayer> response,
                Rebar.Sauron.TeamPlay.LocalPlayer player) {
            // The notice is posted whatever the server response is.
            NotificationCenter.DefaultCenter.PostNotification(NameChangedNotification, this);
        });
        Yes();
    }

    public void ChangeNameLocal(string text) {
        // A rejected or emptied name keeps the previous name and resets the field to it.
        if (BadWords.ValidateName(ref text, true) && !string.IsNullOrEmpty(text)) {
            PlayerName = text;
        }

        NameField.GetComponent<TextBox>().Text = PlayerName;
    }

    public void EditName() {
        NameField.ToggleEdit();
    }

    /// Gets or sets the player name
    public string PlayerName { get; private set; }
}
