/// <summary>
/// Stores the locker room player's name, number and skin color in the save game's preferences and
/// the team in game data. A negative saved team identifier means no team has been chosen yet, so
/// the default team's identifier is returned instead. Saving the team goes through
/// SetPlayerTeamIdentifier rather than a plain field.
/// </summary>
public class LockerRoomCharacterEditor : CharacterEditor
{
    protected override string GetInitialName()
    {
        return SaveGame.PreferencesData.PlayerName;
    }

    protected override void SaveName(string value)
    {
        SaveGame.PreferencesData.PlayerName = value;
    }

    protected override string GetInitialNumber()
    {
        return SaveGame.PreferencesData.PlayerNumber;
    }

    protected override void SaveNumber(string value)
    {
        SaveGame.PreferencesData.PlayerNumber = value;
    }

    protected override int GetInitialSkinColorIndex()
    {
        return SaveGame.PreferencesData.SkinColor;
    }

    protected override void SaveSkinColorIndex(int value)
    {
        SaveGame.PreferencesData.SkinColor = value;
    }

    protected override int GetInitialTeamIdentifier()
    {
        var identifier = SaveGame.GameData.PlayerTeamIdentifier;
        if (identifier < 0)
        {
            identifier = Team.DefaultTeam.Identifier;
        }
        return identifier;
    }

    protected override void SaveTeamIdentifier(int value)
    {
        SaveGame.GameData.SetPlayerTeamIdentifier(value);
    }
}
