/*
 * Shows a string one character per TextBox across a fixed row, right-aligned, and keeps only the
 * trailing characters when the string is longer than the row.
 */
using Rebar.Ui;
using UnityEngine;

public class CharacterArrayTextField : MonoBehaviour
{
    public TextBox[] Characters;

    private string text;
    private Color color;

    public string Text
    {
        get { return text; }
        set
        {
            text = value;
            string showText = text;
            // The last characters are kept: "1234567" in 5 boxes shows "34567".
            if (showText.Length > Characters.Length)
            {
                showText = showText.Substring(showText.Length - Characters.Length);
            }
            // The text is right-aligned: "42" in 5 boxes leaves boxes 0 to 2 empty, with '4' in
            // box 3 and '2' in box 4.
            int toSkip = Characters.Length - showText.Length;
            for (int i = 0; i < toSkip; ++i)
            {
                Characters[i].Text = string.Empty;
            }
            for (int i = toSkip; i < Characters.Length; ++i)
            {
                Characters[i].Text = showText.Substring(i - toSkip, 1);
            }
        }
    }

    public Color Color
    {
        get {return color;}
        set
        {
            // The boxes are repainted only when the colour actually changes.
            if (color != value)
            {
                color = value;
                foreach (TextBox box in Characters)
                {
                    box.Color = value;
                }
            }
        }
    }
}
