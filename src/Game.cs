using System.Collections.Generic;
using UnityEngine;
using Rebar.Util;

/// <summary>
/// The model of one game: its players, the periods they take turns at, the period clock, the shots
/// and the payouts. The game scene drives it (StartPeriod, Shoot, Scored/GoalNotScored, ShotOver,
/// Update) and listens to the notifications it posts on Events.
/// </summary>
public abstract class Game
{
	// Payout keys; the trophy key doubles as the user info key of the trophy notification.
	public const string PayoutFinishGame = "PayoutFinishGame";
	public const string PayoutGetTrophy = GameEvents.TrophyKey;
	public const string PayoutBreakScoreRecord = "PayoutBreakScoreRecord";
	public const string PayoutBreakStreakRecord = "PayoutBreakStreakRecord";
	public const string PayoutsKey = "Payouts";

	private static readonly int[] TimeLowSeconds = { 10, 5, 3 };

	private Player[] players;
	private int[] periodsFinished = new int[0];
	private GamePhase gamePhase = GamePhase.NewGame;
	private bool paused;
	private bool periodPrepared;
	private bool periodStarted;
	private bool periodOver;
	private bool timeUp;
	private bool gameStarted;
	private bool shotJudged = true;
	private float timeElapsed;
	private Evaluator evaluator;
	private readonly Dictionary<string, CurrencyManager.Payout> payouts = new Dictionary<string, CurrencyManager.Payout>();

	protected Game(SaveGame saveGame)
	{
		SaveGame = saveGame;
		Events = new GameEvents();
	}

	public SaveGame SaveGame { get; private set; }

	public GameEvents Events { get; private set; }

	#region Players

	public Player[] Players
	{
		get { return players; }
		protected set {
			players = value;
			periodsFinished = new int[value == null ? 0 : value.Length];
		}
	}

	public int HomePlayerIndex { get; protected set; }

	public int AwayPlayerIndex { get { return players.Length > 1 ? 1 - HomePlayerIndex : HomePlayerIndex; } }

	public int ActivePlayerIndex { get; private set; }

	public Player Player { get { return players[ActivePlayerIndex]; } }

	/// <summary>
	/// The player of the save game against the team scheduled for the current series; only the
	/// first one plays.
	/// </summary>
	protected void SetupSinglePlayerPlayersArray()
	{
		var prefs = SaveGame.PreferencesData;
		Team team = Team.GetTeam(SaveGame.GameData.PlayerTeamIdentifier);
		Team opponentTeam = SeasonManager.GetSeason(SaveGame).AllGames[SaveGame.GameData.Season.SeriesNumber];
		Players = new Player[] {
			new Player(team, prefs.PlayerName, prefs.PlayerNumber, prefs.SkinColor),
			new Player(opponentTeam, "Computer", "0", 0)
		};
	}

	#endregion

	#region Periods and turns

	public abstract int PeriodsPerGame { get; }

	public int GetPeriodsFinished(int playerIndex)
	{
		return periodsFinished[playerIndex];
	}

	/// <summary>Periods the active player has finished.</summary>
	public int PeriodsFinished { get { return periodsFinished.Length == 0 ? 0 : periodsFinished[ActivePlayerIndex]; } }

	/// <summary>
	/// The period a player is at: the one being prepared or played by the active player, otherwise
	/// the last one the player finished.
	/// </summary>
	public int GetCurrentPeriod(int playerIndex)
	{
		int period = periodsFinished[playerIndex];
		if (playerIndex != ActivePlayerIndex || !(periodPrepared || periodStarted) || periodOver) {
			period--;
		}
		return Mathf.Clamp(period, 0, PeriodsPerGame - 1);
	}

	public int CurrentPeriod { get { return GetCurrentPeriod(ActivePlayerIndex); } }

	/// <summary>Whether the player sits this period out (its score is not shot).</summary>
	protected virtual bool SkipPeriod(int playerIndex, int period)
	{
		return playerIndex != 0;
	}

	/// <summary>Turns go period by period, and in player index order within a period.</summary>
	public int NextPlayer { get { int player, period; FindNextTurn(out player, out period); return player; } }

	public int NextPeriod { get { int player, period; FindNextTurn(out player, out period); return period; } }

	private void FindNextTurn(out int player, out int period)
	{
		for (period = 0; period < PeriodsPerGame; period++) {
			for (player = 0; player < periodsFinished.Length; player++) {
				if (periodsFinished[player] <= period && !SkipPeriod(player, period)) {
					return;
				}
			}
		}
		player = period = -1;
	}

	/// <summary>Marks the skipped turns that come before the next played one as finished.</summary>
	private void PassSkippedTurns()
	{
		for (int period = 0; period < PeriodsPerGame; period++) {
			for (int player = 0; player < periodsFinished.Length; player++) {
				if (periodsFinished[player] == period) {
					if (!SkipPeriod(player, period)) {
						return;
					}
					periodsFinished[player]++;
				}
			}
		}
	}

	public bool GameOver
	{
		get {
			foreach (int finished in periodsFinished) {
				if (finished < PeriodsPerGame) {
					return false;
				}
			}
			return periodsFinished.Length > 0;
		}
	}

	public bool PeriodStarted { get { return periodStarted; } }

	public bool PeriodOver { get { return periodOver; } }

	/// <summary>
	/// Hands the ice to the next player and sets the clock for the period. Does nothing when a
	/// period is already prepared or running, or the game is over.
	/// </summary>
	public void PrepareForNextPeriod()
	{
		if (periodPrepared || (periodStarted && !periodOver)) {
			return;
		}
		if (GameplayConfigurationConstants.Instance.StartOnLastPeriod && !gameStarted) {
			for (int i = 0; i < periodsFinished.Length; i++) {
				periodsFinished[i] = Mathf.Max(periodsFinished[i], PeriodsPerGame - 1);
			}
		}
		PassSkippedTurns();
		int next = NextPlayer;
		if (next < 0) {
			return;
		}
		ActivePlayerIndex = next;
		periodPrepared = true;
		periodStarted = false;
		periodOver = false;
		timeUp = false;
		timeElapsed = 0f;
		ShotsThisPeriod = 0;
		shotJudged = true;
		PeriodPrepared();
	}

	/// <summary>Called once the next period's player and clock are set.</summary>
	protected virtual void PeriodPrepared()
	{
		GamePhase = GamePhase.NewGame;
	}

	/// <summary>Starts the clock of the prepared period (preparing it first if needed).</summary>
	public void StartPeriod()
	{
		if (periodStarted && !periodOver) {
			return;
		}
		PrepareForNextPeriod();
		if (!periodPrepared) {
			return;
		}
		periodPrepared = false;
		periodStarted = true;
		if (!gameStarted) {
			gameStarted = true;
			Events.PostNotification(GameEvents.GameStartedNotification, null);
		}
		PeriodStarting();
		Reset();
	}

	/// <summary>The period begins: aiming starts and PeriodStarted is announced.</summary>
	protected virtual void PeriodStarting()
	{
		GamePhase = GamePhase.Aiming;
		Events.PostNotification(GameEvents.PeriodStartedNotification, null);
	}

	/// <summary>
	/// Ends the running period; when it was the last turn the game finishes too.
	/// </summary>
	protected virtual void FinishPeriod()
	{
		if (!periodStarted || periodOver) {
			return;
		}
		periodOver = true;
		periodsFinished[ActivePlayerIndex]++;
		PeriodEnded();
		GamePhase = GamePhase.PeriodOver;
		Events.PostNotification(GameEvents.PeriodFinishedNotification, null);

		if (GameOver) {
			var userInfo = new Dictionary<string, object>();
			PrepareFinishGameNotificationUserInfo(userInfo);
			Events.PostNotification(GameEvents.GameFinishedNotification, userInfo);
		}
	}

	/// <summary>The turn is counted; passes the turns of players who sit out until the next one.</summary>
	protected virtual void PeriodEnded()
	{
		PassSkippedTurns();
	}

	/// <summary>
	/// Adds key/value pairs to be sent with the game finished notification. The payouts entry is
	/// the live record, so payouts awarded while saving the game show on the end screens.
	/// </summary>
	protected virtual void PrepareFinishGameNotificationUserInfo(Dictionary<string, object> userInfo)
	{
		userInfo[PayoutsKey] = payouts;
	}

	#endregion

	#region Phase, pause and clock

	public GamePhase GamePhase
	{
		get { return gamePhase; }
		set {
			if (value == gamePhase) {
				return;
			}
			var userInfo = new Dictionary<string, object> { { GameEvents.OldKey, gamePhase }, { GameEvents.NewKey, value } };
			gamePhase = value;
			Events.PostNotification(GameEvents.GamePhaseOnlyChangedNotification, userInfo);
			Events.PostNotification(GameEvents.GameStateChangedNotification, userInfo);
		}
	}

	public bool Paused
	{
		get { return paused; }
		set {
			if (value == paused) {
				return;
			}
			paused = value;
			var userInfo = new Dictionary<string, object> { { GameEvents.PausedKey, value } };
			Events.PostNotification(GameEvents.GamePausedOnlyChangedNotification, userInfo);
			Events.PostNotification(GameEvents.GameStateChangedNotification, userInfo);
		}
	}

	/// <summary>Seconds a period lasts before any time added during it.</summary>
	public virtual float TimeAllowed
	{
		get {
			return GameplayConfigurationConstants.Instance.TimeAllowed
				+ SkillManager.GetLevel(Skill.MoreTime, SaveGame.GameData.PlayerAttributes.GetAllocatedSkillPoints(Skill.MoreTime));
		}
	}

	/// <summary>Time added during the period (by targets and perks).</summary>
	protected virtual float ExtraTime { get { return 0f; } }

	public virtual bool IsExtraTime { get { return false; } }

	public float TimeElapsed { get { return timeElapsed; } }

	public float TimeLeft { get { return Mathf.Max(0f, TimeAllowed + ExtraTime - timeElapsed); } }

	/// <summary>Holds the clock while true, even with the game running.</summary>
	protected virtual bool PauseClock { get { return false; } }

	/// <summary>Runs the period clock; called every frame the scene is not paused.</summary>
	public virtual void Update()
	{
		if (!periodStarted || periodOver || timeUp || paused || PauseClock) {
			return;
		}
		float before = TimeLeft;
		timeElapsed += Time.deltaTime;
		float after = TimeLeft;
		foreach (int seconds in TimeLowSeconds) {
			if (before > seconds && after <= seconds) {
				Events.PostNotification(GameEvents.TimeLowNotification, new Dictionary<string, object> { { GameEvents.TimeRemainingKey, seconds } });
			}
		}
		if (after <= 0f) {
			TimesUp();
		}
	}

	/// <summary>The clock ran out: the period ends now, or once the shot in flight is over.</summary>
	protected virtual void TimesUp()
	{
		timeUp = true;
		if (GamePhase != GamePhase.Shooting) {
			FinishPeriod();
		}
	}

	#endregion

	#region Shots

	public int ShotsThisPeriod { get; private set; }

	public ShotType LastShotType { get; private set; }

	public float LastShotSpeed { get; private set; }

	public virtual ShotLocation CurrentLocation
	{
		get { return GameplayConfigurationConstants.Instance.ShotLocations[0]; }
	}

	public virtual void Shoot(ShotType shotType, float shotSpeed)
	{
		LastShotType = shotType;
		LastShotSpeed = shotSpeed;
		ShotsThisPeriod++;
		shotJudged = false;
		GamePhase = GamePhase.Shooting;
		Events.PostNotification(GameEvents.PuckShotNotification, new Dictionary<string, object> { { GameEvents.SpeedKey, shotSpeed } });
	}

	/// <summary>True once the current shot has been judged a goal or a miss.</summary>
	protected bool ShotJudged { get { return shotJudged; } }

	public virtual void Scored(Dictionary<string, object> userInfo)
	{
		if (shotJudged) {
			return;
		}
		shotJudged = true;
		Events.PostNotification(GameEvents.GoalScoredNotification, userInfo);
	}

	public virtual void GoalNotScored(Dictionary<string, object> userInfo)
	{
		if (shotJudged) {
			return;
		}
		shotJudged = true;
		Events.PostNotification(GameEvents.GoalNotScoredNotification, userInfo);
	}

	/// <summary>The puck has been reset after a shot; a clock that ran out meanwhile ends the period.</summary>
	public virtual void ShotOver()
	{
		shotJudged = true;
		if (timeUp) {
			FinishPeriod();
		}
	}

	/// <summary>Puts everything back for the next shot.</summary>
	public virtual void Reset()
	{
		Events.PostNotification(GameEvents.ResetNotification, null);
	}

	#endregion

	#region Defenders

	public virtual PeriodStats.ArmorType CurrentArmor { get { return PeriodStats.ArmorType.NoArmor; } }

	public virtual void DefenderHitArmor()
	{
		Events.PostNotification(GameEvents.DefenderHitArmorNotification, null);
	}

	#endregion

	#region Live configuration

	/// <summary>Evaluates configuration expressions with this game's variables in scope.</summary>
	public Evaluator Evaluator
	{
		get {
			if (evaluator == null) {
				var context = new EvaluatorVariables();
				SetEvaluatorVariables(context);
				evaluator = new Evaluator { Context = context };
			}
			return evaluator;
		}
	}

	protected virtual void SetEvaluatorVariables(EvaluatorVariables variables)
	{
		variables.SetVariable("Period.Number", () => (double)(CurrentPeriod + 1));
		variables.SetVariable("Period.TimeLeft", () => (double)TimeLeft);
		variables.SetVariable("Period.TimeElapsed", () => (double)TimeElapsed);
		variables.SetVariable("Period.Shots", () => (double)ShotsThisPeriod);
	}

	/// <summary>Lets the game change a configuration value it reads.</summary>
	public virtual double ApplyBelvarenOverride(string variableName, double value)
	{
		return value;
	}

	/// <summary>
	/// Lets the game move the moment its configuration is read at. A game that is over still reads
	/// its last period.
	/// </summary>
	public virtual void OverrideBelvarenTime(ref int season, ref int series, ref int game, ref int period, ref int shot, ref int level)
	{
		period = Mathf.Min(period, PeriodsPerGame - 1);
	}

	#endregion

	#region Payouts

	/// <summary>Awards a standard payout and records it under the given key (amounts add up).</summary>
	protected void AwardPayout(string awardType, string payoutKey)
	{
		var payout = SaveGame.Currency.AwardStandardPayout(awardType, new BelvarenTime(SaveGame, this));
		CurrencyManager.Payout earlier;
		if (payouts.TryGetValue(payoutKey, out earlier)) {
			payout = new CurrencyManager.Payout(earlier.Basic + payout.Basic, earlier.Premium + payout.Premium);
		}
		payouts[payoutKey] = payout;
	}

	/// <summary>Records the results in the save game once the game is over.</summary>
	public virtual void SaveDataAfterFinishingGame()
	{
		TelratraSaveManager.Instance.SaveData(false, false);
	}

	#endregion
}
