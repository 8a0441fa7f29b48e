/// <summary>
/// Ice block smash: the daily smash's game of ten ice blocks hiding prizes. Played from the main
/// menu it is the daily smash and moves the day streak on; played as the ladder's bonus game
/// ("Crushed Ice") it leaves the daily smash streak alone.
/// </summary>
public class IceBlockSmashGame : DailySmashGame
{
	public readonly bool isBonusGame;

	public IceBlockSmashGame(SaveGame saveGame)
		: this(saveGame, false)
	{
	}

	public IceBlockSmashGame(SaveGame saveGame, bool isBonusGame)
		: base(saveGame)
	{
		this.isBonusGame = isBonusGame;
	}

	protected override void UpdateDaysPlayed()
	{
		if (!isBonusGame) {
			base.UpdateDaysPlayed();
		}
	}
}
