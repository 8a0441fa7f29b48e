/*
 * Base component for a player-customization screen. It keeps the name, number, skin color and
 * team, and reads each one lazily from subclass hooks. On every accepted change it pushes the
 * value to the on-screen text field, to the 3D preview on PlayerController and to the subclass
 * save hook. Start fills all widgets from the stored values without going through the setters,
 * then wires the text-field events and listens for the team selector. Team changes flow from the
 * selector to TeamChanged to the TeamIdentifier setter, which also posts TeamChangedNotification;
 * Logos must be assigned before Start.
 */
using System.Text;
using Rebar.Ui;
using Rebar.Util;
using UnityEngine;

public abstract class CharacterEditor : MonoBehaviour
{
    /// <summary>
    /// Posted with this editor as sender each time TeamIdentifier actually changes, so listeners
    /// can filter on that sender.
    /// </summary>
    public const string TeamChangedNotification = "CharacterEditorTeamChanged";

    public SceneController SceneController;
    public TeamSelector PlayerTeamSelector;
    public ScrollableGameObjectTransformChildren TeamList;
    public LockerRoomPlayerController PlayerController;
    public EditText NameField;
    public EditText NumberField;
    public NinePointButton[] SkinColorButtons;
    public NinePointButton NameButton;
    public NinePointButton NumberButton;
    public SwearFilter BadWords;

    /// <summary>
    /// Cached values: null or -1 means not read yet, so the matching getter fetches the value from
    /// the subclass hook on first use.
    /// </summary>
    private string playerName;
    private string number;
    private int skinColorIndex = -1;
    private int teamIdentifier = -1;

    /// <summary>
    /// Storage hooks supplied by subclasses: each Get method returns the saved value and each Save
    /// method persists an accepted change.
    /// </summary>
    protected abstract string GetInitialName();
    protected abstract void SaveName(string value);
    protected abstract string GetInitialNumber();
    protected abstract void SaveNumber(string value);
    protected abstract int GetInitialSkinColorIndex();
    protected abstract void SaveSkinColorIndex(int value);
    protected abstract int GetInitialTeamIdentifier();
    protected abstract void SaveTeamIdentifier(int value);

    public TeamLogos Logos { get; set; }

    public SaveGame SaveGame { get { return SceneController.SaveGame; } }

    public string Name
    {
        get
        {
            if (playerName == null)
            {
                playerName = GetInitialName();
            }
            return playerName;
        }
        set
        {
            // Unchanged text does nothing. Otherwise the swear filter may rewrite value through
            // ref. If it accepts, the name goes to the field, the preview and storage. If it
            // rejects, the field is reset to the last accepted name so the rejected text does not
            // stay on screen.
            if (value != playerName)
            {
                if (BadWords.ValidateName(ref value, false))
                {
                    playerName = value;

                    NameField.GetComponent<TextBox>().Text = value;

                    PlayerController.Name = value;
                    SaveName(value);
                }
                else
                {
                    NameField.GetComponent<TextBox>().Text = playerName;
                }
            }
        }
    }

    public string Number
    {
        get
        {
            if (number == null)
            {
                number = GetInitialNumber();
            }
            return number;
        }
        set
        {
            // ValidateNumber never rejects and only normalizes. The comparison with number
            // therefore uses the raw text, so raw "07" against a stored "7" still passes, and the
            // field is rewritten with the normalized "7" and saved again.
            if (value != number && ValidateNumber(ref value))
            {
                number = value;

                NumberField.GetComponent<TextBox>().Text = value;

                PlayerController.Number = value;
                SaveNumber(value);
            }
        }
    }

    public int SkinColorIndex
    {
        get
        {
            if (skinColorIndex < 0)
            {
                skinColorIndex = GetInitialSkinColorIndex();
            }
            return skinColorIndex;
        }
        set
        {
            if (skinColorIndex != value)
            {
                skinColorIndex = value;
                PlayerController.SkinColor = value;
                SaveSkinColorIndex(value);
            }
        }
    }

    public int TeamIdentifier
    {
        get
        {
            if (teamIdentifier < 0)
            {
                teamIdentifier = GetInitialTeamIdentifier();
            }
            return teamIdentifier;
        }
        set
        {
            // Order matters here: the preview starts loading the new team's uniform, the value is
            // stored, and the notification goes out last, after storage already holds the new
            // team.
            if (teamIdentifier != value)
            {
                teamIdentifier = value;
                PlayerController.Team = Team.GetTeam(value);
                SaveTeamIdentifier(value);
                NotificationCenter.DefaultCenter.PostNotification(TeamChangedNotification, this);
            }
        }
    }

    /// <summary>
    /// Normalizes a typed jersey number to one or two digits. Non-digits are dropped, only the
    /// first two digits are kept, a leading zero is removed from a two-digit result, and an empty
    /// result becomes "0". Example: "a07b3" becomes "073", then "07", then "7". Always returns
    /// true.
    /// </summary>
    private bool ValidateNumber(ref string value)
    {
        var newString = new StringBuilder();
        foreach (char c in value)
        {
            if (char.IsDigit(c))
            {
                newString.Append(c);
            }
        }

        if (newString.Length > 2)
        {
            newString.Remove(2, newString.Length - 2);
        }

        if (newString.Length == 2 && newString[0] == '0')
        {
            newString.Remove(0, 1);
        }

        if (newString.Length == 0)
        {
            newString.Append('0');
        }
        value = newString.ToString();

        return true;
    }

    /// <summary>
    /// Initial values go straight into the backing fields and widgets instead of through the
    /// setters, so nothing is saved or notified during setup. Event handlers are attached only
    /// after the fields are filled.
    /// </summary>
    virtual protected void Start()
    {
        var name = GetInitialName();
        // The game object is renamed after the player name, which the log line below reports.
        gameObject.name = name;
        NameField.GetComponent<TextBox>().Text = name;
        PlayerController.Name = name;
        NameField.TextChanged += NameChanged;

        var number = GetInitialNumber();
        NumberField.GetComponent<TextBox>().Text = number;
        PlayerController.Number = number;
        NumberField.TextChanged += NumberChanged;

        // The one skin button whose index equals the stored value is marked selected; if the value
        // is out of range, no button is.
        PlayerController.SkinColor = skinColorIndex = GetInitialSkinColorIndex();
        for (int i = 0; i < SkinColorButtons.Length; i++)
        {
            SkinColorButtons[i].Selected = i == skinColorIndex;
        }

        teamIdentifier = GetInitialTeamIdentifier();
        Debug.Log("Character editor " + gameObject.name + " uses team " + teamIdentifier);
        PlayerController.Team = Team.GetTeam(teamIdentifier);

        // A missing Logos is only logged; TeamsLoaded still receives null.
        if (Logos == null)
        {
            Debug.LogError("You need to set the Logos property on each CharacterEditor before Start.");
        }

        this.PlayerTeamSelector.TeamsLoaded(Logos);
        this.PlayerTeamSelector.SelectedTeam = teamIdentifier;

        // The team list's child layout is recorded after the selector has loaded its teams, and
        // then the fade and scale effects are applied for the current scroll position.
        TeamList.ContentPopulated();
        TeamList.SetTransformsForCurrentPosition();

        // Only notifications sent by this editor's own selector are handled.
        NotificationCenter.DefaultCenter.AddObserver(TeamChanged, "TeamSelectorTeamChanged", PlayerTeamSelector);
    }

    private void NameChanged(string text)
    {
        Name = text;
    }

    private void NumberChanged(string text)
    {
        Number = text;
    }

    /// <summary>
    /// A field cannot be opened while the other one is being edited. The preview turns to its back
    /// before the field toggles.
    /// </summary>
    public void EditNumber()
    {
        if (!NameField.IsEditing())
        {
            PlayerController.ShowBack();
            NumberField.ToggleEdit();
        }
    }

    public void EditName()
    {
        if (!NumberField.IsEditing())
        {
            PlayerController.ShowBack();
            NameField.ToggleEdit();
        }
    }

    /// <summary>
    /// Turns the preview to face front before the skin color changes.
    /// </summary>
    public void SetSkinColor(int skinColorIndex)
    {
        PlayerController.ShowFace();
        SkinColorIndex = skinColorIndex;
    }

    private void TeamChanged(Notification note)
    {
        TeamIdentifier = PlayerTeamSelector.SelectedTeam;
    }
}
