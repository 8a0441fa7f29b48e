/*
 * Holds a player's saved preferences: names, numbers, skin colours and team ids for a single
 * player and two versus players, hint and tutorial flags, play time and a sign-in choice. The
 * class is [Serializable], and fields added later carry OptionalField with a VersionAdded number
 * so that data saved before them can still be read. After loading, Validate restores null strings
 * and grows the tutorial flag array to the current TutorialPrefs count. CollectDifferences then
 * compares an instance field by field against an earlier copy.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[Serializable]
public class PreferencesData
{
    public string PlayerName = "Player";
    public string PlayerNumber = "0";
    public int SkinColor = 0;
	/// <summary>
	/// VersionAdded numbers in this class run from 2 to 5, marking the order in which optional
	/// fields joined the saved data.
	/// </summary>
	[System.Runtime.Serialization.OptionalField(VersionAdded = 3)]
	public int VersusPlayer1SkinColor = 0;
	[System.Runtime.Serialization.OptionalField(VersionAdded = 3)]
	public int VersusPlayer2SkinColor = 0;
    [System.Runtime.Serialization.OptionalField(VersionAdded = 4)]
    public bool ViewedTeamPlayHintOne = false;
    [System.Runtime.Serialization.OptionalField(VersionAdded = 4)]
    public bool ViewedTeamPlayHintTwo = false;
	[System.Runtime.Serialization.OptionalField(VersionAdded = 4)]
	public bool ViewedTeamPlayHintThree = false;
    [System.Runtime.Serialization.OptionalField(VersionAdded = 4)]
    public bool ViewedTeamPlayLostGameHint = false;
	/// <summary>
	/// One flag per TutorialPrefs name, indexed by the enum's int value; it is sized from the enum
	/// when the object is built, but a loaded array keeps the length it was saved with until
	/// Validate resizes it.
	/// </summary>
	public bool[] HasSeenTutorial = new bool[Enum.GetNames(typeof(TutorialPrefs)).Length];
    public bool PlayedTutorial = false;
	public bool SeenPuckStickHint = false;
	[System.Runtime.Serialization.OptionalField(VersionAdded = 2)]
	public int GreatStreakHintCounter = 0;
    public int TotalPlayTime = 0;

    [System.Runtime.Serialization.OptionalField(VersionAdded = 3)]
    public string VersusPlayer1Name = "Player";

    [System.Runtime.Serialization.OptionalField(VersionAdded = 3)]
    public string VersusPlayer1Number = "1";

    [System.Runtime.Serialization.OptionalField(VersionAdded = 3)]
    public int VersusPlayer1TeamIdentifier = -1; // default to invalid

    [System.Runtime.Serialization.OptionalField(VersionAdded = 3)]
    public string VersusPlayer2Name = "Player";

    [System.Runtime.Serialization.OptionalField(VersionAdded = 3)]
    public string VersusPlayer2Number = "2";

    [System.Runtime.Serialization.OptionalField(VersionAdded = 3)]
    public int VersusPlayer2TeamIdentifier = -1;   // default to invalid

    [System.Runtime.Serialization.OptionalField(VersionAdded = 5)]
    public bool GoogleAutoSignIn = true; // auto login by default

    /// <summary>
    /// Repairs data read from storage and reports whether the tutorial array now has exactly one
    /// flag per TutorialPrefs name; it returns false when the saved array is longer than the enum,
    /// since the array is only ever grown, never shrunk.
    /// </summary>
    public bool Validate()
    {
        // Each null string is reset to the same default its initializer gives, for loaded data in
        // which that field came back null.
        if (PlayerName == null) PlayerName = "Player";
        if (PlayerNumber == null) PlayerNumber = "0";

        if (VersusPlayer1Name == null) VersusPlayer1Name = "Player";
        if (VersusPlayer1Number == null) VersusPlayer1Number = "1";
        if (VersusPlayer2Name == null) VersusPlayer2Name = "Player";
        if (VersusPlayer2Number == null) VersusPlayer2Number = "2";
		int savedFlagCount = HasSeenTutorial.Length;
		int numTutorialEnums = Enum.GetNames(typeof(TutorialPrefs)).Length;

		// Array.Resize keeps the saved flags at their indices and fills the added slots with
		// false. Example: 3 saved flags and 5 enum names give a 5-long array whose indices 3 and 4
		// are false, so those tutorials count as unseen.
		if (savedFlagCount < numTutorialEnums) {
			Array.Resize(ref HasSeenTutorial, numTutorialEnums);
			// resizing an existing array, so need to handle values for existing indices properly
			// explicitly set new Player2 hints tutorial values to true so they don't appear unexpectedly
			if (savedFlagCount == (int) TutorialPrefs.OLD_COUNT) {
				// Only an array saved with exactly OLD_COUNT flags gets these six set; an array of
				// any other shorter length keeps false in every added slot.
				HasSeenTutorial[(int) TutorialPrefs.PasserNotAvailable] = true;
				HasSeenTutorial[(int) TutorialPrefs.ReceiverLockingOnToPlayer2] = true;
				HasSeenTutorial[(int) TutorialPrefs.FunctionalityLock] = true;
				HasSeenTutorial[(int) TutorialPrefs.OnlyOneReceiverCanBeLockedOn] = true;
				HasSeenTutorial[(int) TutorialPrefs.OnlyTeamMatesCanBeLockedOn] = true;
				HasSeenTutorial[(int) TutorialPrefs.DefenderCanInterceptPass] = true;
			}
		}

		return HasSeenTutorial != null && HasSeenTutorial.Length == Enum.GetNames(typeof(TutorialPrefs)).Length;
    }

    // Collect PreferencesData differences
    public void CollectDifferences(PreferencesData originalPreferencesData, List<Difference> differences, string prefix)
    {
        // Each call passes the prefix, the field name as a string, the original value and then
        // this instance's value; the string is only the label recorded, so renaming a field means
        // updating it here too.
        Difference.AddNewIfDifferent(differences, prefix, "PlayerName", originalPreferencesData.PlayerName, PlayerName);
        Difference.AddNewIfDifferent(differences, prefix, "PlayerNumber", originalPreferencesData.PlayerNumber, PlayerNumber);
        Difference.AddNewIfDifferent(differences, prefix, "SkinColor", originalPreferencesData.SkinColor, SkinColor);
        Difference.AddNewIfDifferent(differences, prefix, "PlayedTutorial", originalPreferencesData.PlayedTutorial, PlayedTutorial);
        Difference.AddNewIfDifferent(differences, prefix, "SeenPuckStickHint", originalPreferencesData.SeenPuckStickHint, SeenPuckStickHint);
        Difference.AddNewIfDifferent(differences, prefix, "GreatStreakHintCounter", originalPreferencesData.GreatStreakHintCounter, GreatStreakHintCounter);

        Difference.AddNewIfDifferent(differences, prefix, "VersusPlayer1Name", originalPreferencesData.VersusPlayer1Name, VersusPlayer1Name);
        Difference.AddNewIfDifferent(differences, prefix, "VersusPlayer1Number", originalPreferencesData.VersusPlayer1Number, VersusPlayer1Number);
        Difference.AddNewIfDifferent(differences, prefix, "VersusPlayer1SkinColor", originalPreferencesData.VersusPlayer1SkinColor, VersusPlayer1SkinColor);
        Difference.AddNewIfDifferent(differences, prefix, "VersusPlayer1TeamIdentifier", originalPreferencesData.VersusPlayer1TeamIdentifier, VersusPlayer1TeamIdentifier);

        Difference.AddNewIfDifferent(differences, prefix, "VersusPlayer2Name", originalPreferencesData.VersusPlayer2Name, VersusPlayer2Name);
        Difference.AddNewIfDifferent(differences, prefix, "VersusPlayer2Number", originalPreferencesData.VersusPlayer2Number, VersusPlayer2Number);
        Difference.AddNewIfDifferent(differences, prefix, "VersusPlayer2SkinColor", originalPreferencesData.VersusPlayer2SkinColor, VersusPlayer2SkinColor);
        Difference.AddNewIfDifferent(differences, prefix, "VersusPlayer2TeamIdentifier", originalPreferencesData.VersusPlayer2TeamIdentifier, VersusPlayer2TeamIdentifier);

        Difference.AddNewIfDifferent(differences, prefix, "TotalPlayTime", originalPreferencesData.TotalPlayTime, TotalPlayTime);

        Difference.AddNewIfDifferent(differences, prefix, "ViewedTeamPlayHintOne", originalPreferencesData.ViewedTeamPlayHintOne, ViewedTeamPlayHintOne);
        Difference.AddNewIfDifferent(differences, prefix, "ViewedTeamPlayHintTwo", originalPreferencesData.ViewedTeamPlayHintTwo, ViewedTeamPlayHintTwo);
		Difference.AddNewIfDifferent(differences, prefix, "ViewedTeamPlayHintThree", originalPreferencesData.ViewedTeamPlayHintThree, ViewedTeamPlayHintThree);

        Difference.AddNewIfDifferent(differences, prefix, "GoogleAutoSignIn", originalPreferencesData.GoogleAutoSignIn, GoogleAutoSignIn);
        // The tutorial flags go through the per-item helper, with the original array first,
        // instead of being compared as one value like the fields above.
        Difference.AddForEachListItemDifferent(differences, prefix, "HasSeenTutorial", originalPreferencesData.HasSeenTutorial, HasSeenTutorial);
    }
}
