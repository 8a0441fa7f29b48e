/*
 * A character editor for versus player two. Its name, number, skin color and team are read from
 * and saved to the player-two preferences; unlike player one, it adds no away-uniform handling at
 * Start.
 */
using Rebar.Ui;
using Rebar.Util;
using UnityEngine;

public class VsPlayerTwoCharacterEditor : CharacterEditor
{
    protected override string GetInitialName()
    {
        return this.SaveGame.PreferencesData.VersusPlayer2Name;
    }

    protected override void SaveName(string value)
    {
        this.SaveGame.PreferencesData.VersusPlayer2Name = value;
    }

    protected override string GetInitialNumber()
    {
        return this.SaveGame.PreferencesData.VersusPlayer2Number;
    }

    protected override void SaveNumber(string value)
    {
        this.SaveGame.PreferencesData.VersusPlayer2Number = value;
    }

    protected override int GetInitialSkinColorIndex()
    {
        return this.SaveGame.PreferencesData.VersusPlayer2SkinColor;
    }

    protected override void SaveSkinColorIndex(int value)
    {
        this.SaveGame.PreferencesData.VersusPlayer2SkinColor = value;
    }

    protected override int GetInitialTeamIdentifier()
    {
        // Negative stored teams, such as -1, fall back to Team.DefaultTeam.Identifier, as they do
        // for player one.
        int value = this.SaveGame.PreferencesData.VersusPlayer2TeamIdentifier;
        if (value < 0)
        {
            value = Team.DefaultTeam.Identifier;
        }
        return value;
    }

    protected override void SaveTeamIdentifier(int value)
    {
        this.SaveGame.PreferencesData.VersusPlayer2TeamIdentifier = value;
    }
}
