/*
 * Holds a team's textures, colors and sprite font, and turns text into a matching row of font
 * sprites.
 */
using System;
using UnityEngine;

public class TeamResourceScript : MonoBehaviour
{
    /// <summary>
    /// The position of each character here is its index into fontCharacters.
    /// </summary>
    public const String CharacterOrder = "abcdefghijklmnopqrstuvwxyz0123456789";
    public Texture2D IceLogo;

    public Texture2D UniformTexture;
    public Texture2D HelmetTexture;
    public Texture2D GoaliePadsTexture;

    public Sprite NameBackground;
    public Color  NameBackgroundColor;
    public Sprite NameBorder;
    public Color  NameBorderColor;

    public Color CrowdColor;

    [SerializeField]
    private Sprite[] fontCharacters;
    public Sprite[] FontCharacters
    {
        get { return fontCharacters; }
        set { fontCharacters = value; }
    }

    public Sprite[] SpritesForString(String text)
    {
        if (text == null)
        {
            // Null text gives an empty array.
            return new Sprite[] { };
        }
        // Lowercased so capital letters use the same sprites. For example, "Ab1" becomes a, b and
        // 1, which give indices 0, 1 and 27.
        Char[] chars = text.ToLower().ToCharArray();
        Int32 number = chars.Length;

        Sprite[] sprites = new Sprite[number];
        for (Int32 index = 0; index < number; ++index)
        {
            Char character = chars[index];
            Int32 fontOrderIndex = CharacterOrder.IndexOf(character);
            // Unknown characters, or indices past the sprite array, get a new blank Sprite, so the
            // result is always as long as the text.
            if (fontOrderIndex < 0 || fontCharacters == null || fontOrderIndex >= fontCharacters.Length)
            {
                sprites[index] = new Sprite();
            }
            else
            {
                sprites[index] = fontCharacters[fontOrderIndex];
            }
        }
        return sprites;
    }
}
