/*
 * Siege bonus game. Its constructor reads prizes and per-prize times from the bonus configuration
 * and turns the times into cumulative deadlines. The last deadline is the time limit. GotTreasure
 * marks the game won and picks the prize by elapsed time, and a won game ends its period once it
 * is back in the aiming phase.
 */
using UnityEngine;
using System.Collections.Generic;
using Rebar.Util;

public class SiegeGame : BonusGame
{
	public BonusGamePrize[] Prizes;
	public float[] TimePerPrize;

	public SiegeGame(SaveGame saveGame)
		: base(saveGame, BonusGame.Kind.Siege, "siege")
	{
		var belvaren = Belvaren.Instance;
		var dictionary = BonusGameConfiguration;
		var prizes = dictionary.GetList("prizes");
		var times = dictionary.GetList("times");

		var prizeList = new List<BonusGamePrize>();
		foreach (var item in prizes) {
			// Entries that are not dictionaries are skipped, so there can be fewer prizes than
			// configured entries.
			if (item is Dictionary<string, object>) {
				prizeList.Add(new BonusGamePrize((Dictionary<string, object>)item, belvaren));
			}
		}
		Prizes = prizeList.ToArray();

		TimePerPrize = new float[Prizes.Length];

		// Times are copied up to the prize count. Extra times are ignored, and missing ones stay
		// 0.
		int i = 0;
		foreach (var item in times) {
			TimePerPrize[i] = System.Convert.ToSingle(item);
			i++;
			if (i >= TimePerPrize.Length) {
				break;
			}
		}

		var recentTotalTime = 0.0f;
		for (i = 0; i < TimePerPrize.Length; i++) {
			// Running sum: times of 10, 5 and 5 become deadlines of 10, 15 and 20.
			recentTotalTime = TimePerPrize[i] = TimePerPrize[i] + recentTotalTime;
		}
	}

	protected override float BonusGameTimeAllowed { get { return TimePerPrize[TimePerPrize.Length - 1]; } }

	public override ShotLocation CurrentLocation
	{
		get {
			var location = new ShotLocation();
			location.Location = new Vector2(0f, -20f);
			location.DefenderA = new Vector2(3f, -26f);
			location.DefenderB = new Vector2(3f, -26f);
			location.Style = ShotLocationType.X1;
			return location;
		}
	}

	public override void Update()
	{
		if (Won && GamePhase == GamePhase.Aiming) {
			FinishPeriod();
		} else {
			base.Update();
		}
	}

	private BonusGamePrize prize;

	public override BonusGamePrize Prize { get { return prize; } }

	public void GotTreasure()
	{
		Won = true;

		// Picks the first deadline not yet passed. With deadlines 10, 15 and 20, an elapsed time
		// of 12 gives the second prize. Past every deadline, the last prize applies.
		for (int i = 0; i < Prizes.Length; i++) {
			if (TimeElapsed < TimePerPrize[i]) {
				prize = Prizes[i];
				break;
			}
		}

		if (prize == null) {
			prize = Prizes[Prizes.Length - 1];
		}
	}
}
