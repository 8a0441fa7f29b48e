using System.Collections.Generic;
using UnityEngine;
using Rebar.Util;

/// <summary>
/// The target smash game: players shoot from changing spots at plays of targets; goals build a
/// streak that multiplies the score and sets the puck on fire; stick and puck perks change the
/// rules. Every change to a period's stats goes through a GameplayEvent on the player's period info.
/// </summary>
public abstract class TargetSmashGame : Game
{
	private ActivePlayCollection playCollection;
	private readonly List<ActivePlay> activePlays = new List<ActivePlay>();
	private readonly List<BreakTargetEvent> targetsBrokenThisShot = new List<BreakTargetEvent>();
	private readonly List<Perk> activePerks = new List<Perk>();
	private readonly List<PerkOverrideBelvaren> belvarenOverrides = new List<PerkOverrideBelvaren>();
	private readonly Dictionary<TargetType, TargetType> targetStyleOverrides = new Dictionary<TargetType, TargetType>();
	private bool announcedHighScore;
	private bool announcedBestStreak;

	protected TargetSmashGame(SaveGame saveGame) : base(saveGame)
	{
	}

	public abstract PlayerPeriodInfo GetPlayerInfo(int playerIndex, int period);

	/// <summary>Players whose period info is not played locally (computer, practice opponent) sit out.</summary>
	protected override bool SkipPeriod(int playerIndex, int period)
	{
		return !(GetPlayerInfo(playerIndex, period) is LocalPlayerPeriodInfo);
	}

	private PeriodStats CurrentStats { get { return GetPlayerInfo(ActivePlayerIndex, CurrentPeriod).Stats; } }

	private PeriodStats GetLatestStats(int playerIndex)
	{
		return GetPlayerInfo(playerIndex, GetCurrentPeriod(playerIndex)).Stats;
	}

	#region Current period state

	public int CurrentPeriodScore { get { return CurrentStats.Score; } }

	public int CurrentStreakLength { get { return CurrentStats.CurrentStreakLength; } }

	public bool IsPuckOnFire { get { return CurrentStats.OnFire; } }

	public int MultiplierAdjustment { get { return CurrentStats.MultiplierAdjustment; } }

	public int StreakLengthForPuckToStartOnFire { get { return CurrentStats.StreakLengthForPuckToStartOnFire; } }

	public int ShotsMadeThisPeriod { get { return CurrentStats.ShotsMade; } }

	public override PeriodStats.ArmorType CurrentArmor { get { return CurrentStats.Armor; } }

	/// <summary>The multiplier the streak (and fire) gives the next goal.</summary>
	public int CurrentStreakMultiplier { get { return GetCurrentStreakMultiplier(ActivePlayerIndex); } }

	/// <summary>The multiplier the next goal from the current spot scores with.</summary>
	public int CurrentMultiplier
	{
		get {
			PeriodStats stats = CurrentStats;
			int locationMultiplier = ShotLocation.ClampMultiplier(CurrentLocation.Style.GetMultiplier() + stats.MultiplierAdjustment);
			return PeriodStats.GetEffectiveMultiplier((stats.CurrentStreakLength + 1) * locationMultiplier, stats.OnFire, stats.FireMultiplier);
		}
	}

	public int CurrentShotPower { get { return Player.Stick.Power + LastShotType.GetPower(); } }

	public int GetCurrentStreakLength(int playerIndex)
	{
		return GetLatestStats(playerIndex).CurrentStreakLength;
	}

	public int GetCurrentStreakMultiplier(int playerIndex)
	{
		PeriodStats stats = GetLatestStats(playerIndex);
		return PeriodStats.GetEffectiveMultiplier(stats.CurrentStreakLength + 1, stats.OnFire, stats.FireMultiplier);
	}

	public int GetStreakLengthForPuckToStartOnFire(int playerIndex)
	{
		return GetLatestStats(playerIndex).StreakLengthForPuckToStartOnFire;
	}

	public bool UsedNonDefaultPuck { get; private set; }

	public bool UsedNonDefaultStick { get; private set; }

	protected override float ExtraTime { get { return PeriodStarted ? CurrentStats.ExtraTime : 0f; } }

	public override bool IsExtraTime { get { return PeriodStarted && !PeriodOver && TimeElapsed < CurrentStats.ExtraTimeExpiration; } }

	#endregion

	#region Scores over periods

	private delegate int StatValue(PeriodStats stats);

	private int Sum(int playerIndex, int period, bool cumulative, StatValue value)
	{
		int total = 0;
		for (int i = cumulative ? 0 : period; i <= period; i++) {
			total += value(GetPlayerInfo(playerIndex, i).Stats);
		}
		return total;
	}

	private int Best(int playerIndex, int period, bool cumulative, StatValue value)
	{
		int best = 0;
		for (int i = cumulative ? 0 : period; i <= period; i++) {
			best = Mathf.Max(best, value(GetPlayerInfo(playerIndex, i).Stats));
		}
		return best;
	}

	public int GetScore(int playerIndex, int period, bool cumulative)
	{
		int total = 0;
		for (int i = cumulative ? 0 : period; i <= period; i++) {
			total += GetPlayerInfo(playerIndex, i).Score;
		}
		return total;
	}

	public int GetShotsTaken(int playerIndex, int period, bool cumulative) { return Sum(playerIndex, period, cumulative, s => s.ShotsTaken); }

	public int GetShotsMade(int playerIndex, int period, bool cumulative) { return Sum(playerIndex, period, cumulative, s => s.ShotsMade); }

	public int GetTargetsBroken(int playerIndex, int period, bool cumulative) { return Sum(playerIndex, period, cumulative, s => s.TargetsBroken); }

	public int GetWaterBottlesHit(int playerIndex, int period, bool cumulative) { return Sum(playerIndex, period, cumulative, s => s.WaterBottlesBroken); }

	public int GetCheckedDefensemen(int playerIndex, int period, bool cumulative) { return Sum(playerIndex, period, cumulative, s => s.CheckedDefensemen); }

	public int GetFiveHolesScored(int playerIndex, int period, bool cumulative) { return Sum(playerIndex, period, cumulative, s => s.FiveHolesScored); }

	public int GetBestSingleShot(int playerIndex, int period, bool cumulative) { return Best(playerIndex, period, cumulative, s => s.BestSingleShot); }

	public int GetLongestStreakLength(int playerIndex, int period, bool cumulative) { return Best(playerIndex, period, cumulative, s => s.LongestStreakLength); }

	public int GetLongestTargetStreakLength(int playerIndex, int period, bool cumulative) { return Best(playerIndex, period, cumulative, s => s.LongestTargetStreakLength); }

	/// <summary>
	/// Periods in a row in which the puck caught fire: counted from the first period when a streak
	/// carries over from earlier games, otherwise back from the last period.
	/// </summary>
	public int GetFiredPeriodStreak(int playerIndex, bool continuingStreak)
	{
		int count = 0;
		for (int i = 0; i < PeriodsPerGame; i++) {
			int period = continuingStreak ? i : PeriodsPerGame - 1 - i;
			if (!GetPlayerInfo(playerIndex, period).Stats.HadFire) {
				break;
			}
			count++;
		}
		return count;
	}

	/// <summary>The final score of a player, with the bonuses of the mode.</summary>
	protected virtual int CalculateFinalScoreWithBonuses(int playerIndex)
	{
		return GetScore(playerIndex, PeriodsPerGame - 1, true);
	}

	public int GetScoreAfterAllBonuses(int playerIndex)
	{
		return CalculateFinalScoreWithBonuses(playerIndex);
	}

	/// <summary>The player with the highest final score, or -1 on a tie.</summary>
	public int GetWinner()
	{
		int winner = -1;
		int best = int.MinValue;
		for (int i = 0; i < Players.Length; i++) {
			int score = GetScoreAfterAllBonuses(i);
			if (score > best) {
				best = score;
				winner = i;
			} else if (score == best) {
				winner = -1;
			}
		}
		return winner;
	}

	public virtual bool PlayerWon()
	{
		return GetWinner() == HomePlayerIndex;
	}

	protected override void PrepareFinishGameNotificationUserInfo(Dictionary<string, object> userInfo)
	{
		base.PrepareFinishGameNotificationUserInfo(userInfo);
		userInfo[GameEvents.ScoreKey] = GetScoreAfterAllBonuses(HomePlayerIndex);
	}

	#endregion

	#region Gameplay events

	/// <summary>Applies an event to the active player's period and announces what it changed.</summary>
	public void AddGameplayEvent(GameplayEvent gameplayEvent)
	{
		PeriodStats stats = CurrentStats;
		int oldStreak = stats.CurrentStreakLength;
		bool oldFire = stats.OnFire;
		var oldArmor = stats.Armor;

		GetPlayerInfo(ActivePlayerIndex, CurrentPeriod).AddGameplayEvent(gameplayEvent);

		if (stats.CurrentStreakLength != oldStreak) {
			Events.PostNotification(GameEvents.StreakLengthChangedNotification, new Dictionary<string, object> {
				{ GameEvents.OldKey, oldStreak }, { GameEvents.NewKey, stats.CurrentStreakLength } });
		}
		if (stats.OnFire != oldFire) {
			Events.PostNotification(GameEvents.PuckOnFireChangedNotification, new Dictionary<string, object> { { GameEvents.PuckOnFireKey, stats.OnFire } });
		}
		if (stats.Armor != oldArmor) {
			Events.PostNotification(GameEvents.ArmorChangedNotification, null);
		}
	}

	public override void DefenderHitArmor()
	{
		AddGameplayEvent(new ArmorHitEvent());
		base.DefenderHitArmor();
	}

	#endregion

	#region Shots

	public int LocationIndex { get; set; }

	public override ShotLocation CurrentLocation
	{
		get { return GameplayConfigurationConstants.Instance.ShotLocations[LocationIndex]; }
	}

	/// <summary>The spot of the next shot.</summary>
	protected virtual int NextShotLocation()
	{
		return UnityEngine.Random.Range(0, GameplayConfigurationConstants.Instance.ShotLocations.Length);
	}

	public override void Scored(Dictionary<string, object> userInfo)
	{
		if (ShotJudged) {
			return;
		}
		JudgeShot(true, userInfo);
		CheckPerks(PerkTiming.Event.GoalScored);
		base.Scored(userInfo);
	}

	public override void GoalNotScored(Dictionary<string, object> userInfo)
	{
		if (ShotJudged) {
			return;
		}
		JudgeShot(false, userInfo);
		CheckPerks(PerkTiming.Event.GoalNotScored);
		base.GoalNotScored(userInfo);
	}

	private void JudgeShot(bool scoredGoal, Dictionary<string, object> userInfo)
	{
		var shot = new ShotInfo {
			Location = CurrentLocation,
			ScoredGoal = scoredGoal,
			ThroughGoaliesLegs = scoredGoal && userInfo.Get(GameEvents.WentThroughGoaliesLegsKey, false),
			ShotType = LastShotType,
			Stick = Player.Stick
		};
		shot.TargetsBroken.AddRange(targetsBrokenThisShot);
		targetsBrokenThisShot.Clear();

		int scoreBefore = CurrentPeriodScore;
		AddGameplayEvent(shot);
		userInfo[GameEvents.PointsKey] = CurrentPeriodScore - scoreBefore;
		userInfo[GameEvents.ShotLocationKey] = shot.Location;
		CheckRecords();
	}

	/// <summary>Announces, once a game, a season game passing the player's best score or streak.</summary>
	private void CheckRecords()
	{
		if (!(this is SeasonGame)) {
			return;
		}
		StatsData stats = SaveGame.Stats.Data;
		if (!announcedHighScore && stats.BestGameScore > 0 && GetScore(ActivePlayerIndex, CurrentPeriod, true) > stats.BestGameScore) {
			announcedHighScore = true;
			Events.PostNotification(GameEvents.NewHighScoreNotification, null);
		}
		if (!announcedBestStreak && stats.LongestStreak > 0 && GetLongestStreakLength(ActivePlayerIndex, CurrentPeriod, true) > stats.LongestStreak) {
			announcedBestStreak = true;
			Events.PostNotification(GameEvents.NewBestStreakNotification, null);
		}
	}

	public override void ShotOver()
	{
		base.ShotOver();
		if (PeriodStarted && !PeriodOver) {
			StartShot();
		}
	}

	/// <summary>Moves the shooter to the next spot and brings on the targets for the shot.</summary>
	protected void StartShot()
	{
		LocationIndex = NextShotLocation();
		CreateTargets();
	}

	/// <summary>
	/// Clears finished plays, continues the period's play collection and may bring on a special
	/// play, then counts the shot against every play on the ice.
	/// </summary>
	protected virtual void CreateTargets()
	{
		foreach (ActivePlay play in activePlays.ToArray()) {
			if (play.IsDone) {
				KillPlay(play);
			}
		}

		var specialPlays = Belvaren.Instance.SpecialPlays;
		if (specialPlays != null) {
			var time = new BelvarenTime(SaveGame, this);
			for (int i = 0; i < specialPlays.Count; i++) {
				if (UnityEngine.Random.value < Belvaren.Instance.GetValue("SpecialPlays." + i + ".Probability", time, this, 0)) {
					if (specialPlays[i].Override) {
						KillAllPlays();
					}
					AddPlay(new ActivePlay(specialPlays[i].Play, true));
				}
			}
		}

		foreach (ActivePlay play in activePlays) {
			if (playCollection == null || play != playCollection.CurrentPlay) {
				play.BeginShot();
			}
		}
		if (playCollection != null) {
			playCollection.BeginShot(this);
			if (!activePlays.Contains(playCollection.CurrentPlay)) {
				activePlays.Add(playCollection.CurrentPlay);
			}
		}
	}

	#endregion

	#region Plays and targets

	public IEnumerable<ActivePlay> AllPlays { get { return activePlays; } }

	/// <summary>Sets up the period's plays from the live configuration.</summary>
	protected virtual void InitializePlays()
	{
		var plays = Belvaren.Instance.Games.GetPlays(new IndexPath(new BelvarenTime(SaveGame, this)));
		playCollection = new ActivePlayCollection(plays);
		playCollection.Start(this);
	}

	/// <summary>Puts another play on the ice, next to those already there.</summary>
	public void AddPlay(ActivePlay play)
	{
		play.Start(this);
		activePlays.Add(play);
	}

	private void KillPlay(ActivePlay play)
	{
		foreach (TargetInstance target in new List<TargetInstance>(play.Targets)) {
			play.DestroyTarget(target);
			Events.PostNotification(GameEvents.TargetKilledNotification, new Dictionary<string, object> { { GameEvents.TargetKey, target } });
		}
		activePlays.Remove(play);
	}

	/// <summary>
	/// Takes the finished plays off the ice (the tutorial's shot over: a target missed stays up for
	/// the next shot); their remaining targets are killed, not broken.
	/// </summary>
	protected void KillPlays()
	{
		foreach (ActivePlay play in activePlays.ToArray()) {
			if (play.IsDone) KillPlay(play);
		}
	}

	/// <summary>Takes every play off the ice.</summary>
	public void KillAllPlays()
	{
		foreach (ActivePlay play in activePlays.ToArray()) {
			KillPlay(play);
		}
	}

	/// <summary>
	/// A target was broken: it leaves its play and counts for the shot (one broken between shots, for the next), but not
	/// when its shot's puck broke it after the shot was judged.
	/// </summary>
	public void HitTarget(TargetInstance target, Vector3 hitPosition)
	{
		foreach (ActivePlay play in activePlays) {
			if (play.DestroyTarget(target)) {
				if (!(ShotJudged && GamePhase == GamePhase.Shooting)) targetsBrokenThisShot.Add(new BreakTargetEvent(target.Target, TimeElapsed));
				Events.PostNotification(GameEvents.TargetHitNotification, new Dictionary<string, object> {
					{ GameEvents.TargetKey, target }, { GameEvents.TargetHitPositionKey, hitPosition } });
				CheckPerks(PerkTiming.Event.TargetHit);
				return;
			}
		}
	}

	public void AddTargetStyleOverride(TargetType original, TargetType replacement)
	{
		targetStyleOverrides[original] = replacement;
	}

	public void RemoveTargetStyleOverride(TargetType original)
	{
		targetStyleOverrides.Remove(original);
	}

	public Dictionary<TargetType, TargetType> GetTargetStyleOverrides()
	{
		return targetStyleOverrides.Count == 0 ? null : targetStyleOverrides;
	}

	#endregion

	#region Periods

	protected override void PeriodPrepared()
	{
		base.PeriodPrepared();
		CheckPerks(PerkTiming.Event.BeforePeriodStart);
	}

	protected override void PeriodStarting()
	{
		UsedNonDefaultPuck |= Player.Puck != Puck.DefaultPuck;
		UsedNonDefaultStick |= Player.Stick != Stick.DefaultStick;
		InitializePlays();
		CheckPerks(PerkTiming.Event.PeriodStart);
		StartShot();
		base.PeriodStarting();
	}

	protected override void PeriodEnded()
	{
		KillAllPlays();
		foreach (Perk perk in activePerks.ToArray()) {
			perk.Deactivate(this);
		}
		activePerks.Clear();
		base.PeriodEnded();
	}

	#endregion

	#region Perks and live configuration

	private IEnumerable<Perk> PlayerPerks
	{
		get {
			if (Player.Stick != null && Player.Stick.Perks != null) {
				foreach (Perk perk in Player.Stick.Perks) yield return perk;
			}
			if (Player.Puck != null && Player.Puck.Perks != null) {
				foreach (Perk perk in Player.Puck.Perks) yield return perk;
			}
		}
	}

	/// <summary>Activates the active player's perks that this moment triggers and ends those it stops.</summary>
	private void CheckPerks(PerkTiming.Event timingEvent)
	{
		foreach (Perk perk in new List<Perk>(PlayerPerks)) {
			if (activePerks.Contains(perk)) {
				if (perk.CheckDeactivated(timingEvent, this)) {
					activePerks.Remove(perk);
					perk.Deactivate(this);
				}
			} else if (perk.CheckActivated(timingEvent, this)) {
				perk.Activate(this);
				if (!perk.Instantaneous) {
					activePerks.Add(perk);
				}
			}
		}
	}

	public void AddBelvarenOverride(PerkOverrideBelvaren perk)
	{
		belvarenOverrides.Add(perk);
	}

	public void RemoveBelvarenOverride(PerkOverrideBelvaren perk)
	{
		belvarenOverrides.Remove(perk);
	}

	/// <summary>The latest perk override of the variable wins.</summary>
	public override double ApplyBelvarenOverride(string variableName, double value)
	{
		for (int i = belvarenOverrides.Count - 1; i >= 0; i--) {
			BelvarenOverride valueOverride = belvarenOverrides[i].BelvarenOverride;
			if (valueOverride.Variable == variableName) {
				return valueOverride.GetValue(Evaluator);
			}
		}
		return base.ApplyBelvarenOverride(variableName, value);
	}

	protected override void SetEvaluatorVariables(EvaluatorVariables variables)
	{
		base.SetEvaluatorVariables(variables);
		variables.SetVariable("Period.Score", () => (double)CurrentPeriodScore);
		variables.SetVariable("Period.Streak", () => (double)CurrentStreakLength);
		variables.SetVariable("Period.OnFire", () => IsPuckOnFire ? 1.0 : 0.0);
		variables.SetVariable("Period.Multiplier", () => (double)CurrentMultiplier);
	}

	#endregion
}
