/*
 * Shows total play time from the save game's timer, polling it each frame.
 */
using Rebar.Ui;
using UnityEngine;

public class UpdateTimePlayedTextBox : MonoBehaviour
{
    public TextBox TextBox;
    public LockerRoomController Controller;

    private SaveGame saveGame;
    private int displayedSeconds;

    private void Start()
    {
        // Falls back to a TextBox on the same object when none is assigned.
        if(!TextBox)
        {
            TextBox = GetComponent<TextBox>();
        }
        saveGame = Controller.SaveGame;
        UpdateDisplayValue((int)saveGame.GameTimer.Value);
    }

    private void Update()
    {
        int currentSeconds = (int)saveGame.GameTimer.Value;
        // Reformats only when the whole-second value changes, so the text is rebuilt at most once
        // a second while time runs.
        if (currentSeconds != displayedSeconds)
        {
            UpdateDisplayValue(currentSeconds);
        }
    }

    private void UpdateDisplayValue(int newValue)
    {
        displayedSeconds = newValue;
        TextBox.Text = StringFormatting.FormatTotalPlayTime(newValue);
    }
}
