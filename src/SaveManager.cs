/// <summary>Non-generic access to the game's save manager for code outside the save system.</summary>
public static class SaveManager
{
	public static SaveGame CurrentSaveGame
	{
		get { return TelratraSaveManager.Instance.CurrentSaveGame; }
	}
}
