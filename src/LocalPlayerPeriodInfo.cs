/// <summary>
/// A period shot on this device by the player of the save game (a computer or practice opponent
/// has another kind of info, and its periods are not played).
/// </summary>
public class LocalPlayerPeriodInfo : PlayerPeriodInfo
{
	public LocalPlayerPeriodInfo(SaveGame saveGame)
	{
		SaveGame = saveGame;
	}

	/// <summary>The save game of the player shooting this period.</summary>
	public SaveGame SaveGame { get; private set; }
}
