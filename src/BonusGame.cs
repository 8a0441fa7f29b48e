using System;
using System.Collections.Generic;
using Rebar.Util;

/// <summary>
/// A one-period bonus game of the season ladder, set up by its entry in the live configuration's
/// "bonusGames". Winning earns a prize; the ladder allows a few tries.
/// </summary>
public abstract class BonusGame : Game
{
	/// <summary>The bonus games in ladder order (the ladder picks them by number).</summary>
	public enum Kind
	{
		HardestShot,
		Onslaught,
		Siege,
		BottleBash,
		SharpShot,
		Bullseye,
		IceBlockSmash
	}

	private const int DefaultRetryCost = 2000;

	private BonusGamePrize[] configuredPrizes;
	private BonusGamePrize randomPrize;

	protected BonusGame(SaveGame saveGame, Kind kind, string configurationName)
		: base(saveGame)
	{
		BonusGameKind = kind;
		var bonusGames = Belvaren.Instance.BonusGames;
		BonusGameConfiguration = bonusGames == null ? new Dictionary<string, object>() : bonusGames.GetChildDictionary(configurationName);
		SetupSinglePlayerPlayersArray();
	}

	public static Game NewInstance(Kind kind, SaveGame saveGame)
	{
		switch (kind) {
		case Kind.HardestShot:
			return new HardestShotGame(saveGame);
		case Kind.Onslaught:
			return new OnslaughtGame(saveGame);
		case Kind.Siege:
			return new SiegeGame(saveGame);
		case Kind.BottleBash:
			return new BottleBashGame(saveGame);
		case Kind.SharpShot:
			return new SharpShotGame(saveGame);
		case Kind.Bullseye:
			return new BullseyeGame(saveGame);
		default:
			return new IceBlockSmashGame(saveGame, true);
		}
	}

	public Kind BonusGameKind { get; private set; }

	protected Dictionary<string, object> BonusGameConfiguration { get; private set; }

	public override int PeriodsPerGame { get { return 1; } }

	/// <summary>Seconds the game lasts, from the configuration's "time".</summary>
	protected virtual float BonusGameTimeAllowed
	{
		get { return Convert.ToSingle(BonusGameConfiguration.Get("time", (object)GameplayConfigurationConstants.Instance.TimeAllowed)); }
	}

	public override float TimeAllowed { get { return BonusGameTimeAllowed; } }

	public virtual bool Won { get; protected set; }

	/// <summary>Silver pucks a retry costs when no video can be watched.</summary>
	public int RetryCost
	{
		get { return Convert.ToInt32(BonusGameConfiguration.Get("retryCost", (object)DefaultRetryCost)); }
	}

	/// <summary>What a win earns: one of the configured prizes, drawn once.</summary>
	public virtual BonusGamePrize Prize
	{
		get {
			if (!Won || ConfiguredPrizes.Length == 0) {
				return null;
			}
			if (randomPrize == null) {
				randomPrize = ConfiguredPrizes[UnityEngine.Random.Range(0, ConfiguredPrizes.Length)];
			}
			return randomPrize;
		}
	}

	/// <summary>The configuration's "prizes", in order.</summary>
	protected BonusGamePrize[] ConfiguredPrizes
	{
		get {
			if (configuredPrizes == null) {
				var prizes = new List<BonusGamePrize>();
				var list = BonusGameConfiguration.GetList("prizes");
				if (list != null) {
					foreach (var item in list) {
						var dictionary = item as Dictionary<string, object>;
						if (dictionary != null) {
							prizes.Add(new BonusGamePrize(dictionary, Belvaren.Instance));
						}
					}
				}
				configuredPrizes = prizes.ToArray();
			}
			return configuredPrizes;
		}
	}

	/// <summary>
	/// The prize of the highest threshold reached, the thresholds being the configuration's list
	/// under the key, matched to the prizes by position (e.g. "goals" 3, 5, 8: 6 goals win the
	/// second prize). Null when the first threshold is not reached.
	/// </summary>
	protected BonusGamePrize PrizeForProgress(string thresholdsKey, float progress)
	{
		var thresholds = BonusGameConfiguration.GetList(thresholdsKey);
		BonusGamePrize prize = null;
		if (thresholds != null) {
			for (int i = 0; i < thresholds.Count && i < ConfiguredPrizes.Length; i++) {
				if (progress >= Convert.ToSingle(thresholds[i])) {
					prize = ConfiguredPrizes[i];
				}
			}
		}
		return prize;
	}

	/// <summary>Uses up a try; the ladder goes on unless the player asks to try again.</summary>
	public override void SaveDataAfterFinishingGame()
	{
		SeasonData season = SaveGame.GameData.Season;
		season.BonusGameTries++;
		season.FinishedBonusGame = true;
		base.SaveDataAfterFinishingGame();
	}
}
