/*
 * Holds the names of game notifications and of the dictionary keys that travel with them, and
 * posts notifications through the default notification center with a GameEvents instance as
 * sender. Observers elsewhere subscribe with an instance such as Game.Events as the sender filter,
 * so only notifications posted through that instance reach them. Names are matched as plain
 * strings, so changing a value breaks any code that spells the same text out literally.
 */
using Rebar.Util;
using System.Collections.Generic;

public class GameEvents {

	public const string PuckCollisionNotification = "GameEventPuckCollision";
	public const string CollisionTypeKey = "collisionType";
	/// <summary>
	/// Its value matches the literal "location" key that PrizeEffectAdder reads from an
	/// IceBlockBroken notification's userInfo.
	/// </summary>
	public const string LocationKey = "location";
	public const string MainContactDetailsKey = "contact";

	public const string GameStartedNotification = "GameEventGameStarted";

	public const string GameFinishedNotification = "GameEventGameFinished";

	public const string GameForfeitNotification = "GameEventGameForfeit";

	public const string PeriodStartedNotification = "GameEventPeriodStarted";
	public const string PeriodStartingSoonNotification = "GameEventPeriodStartingSoon";
	/// <summary>
	/// DestroyOnReset observes this together with ResetNotification, and
	/// IceBlockSmashGameSceneAdditions subscribes using the same text as a literal, so this value
	/// must not change on its own.
	/// </summary>
	public const string PeriodFinishedNotification = "GameEventPeriodFinished";

	public const string PuckShotNotification = "GameEventShoot";
	public const string SpeedKey = "speed";

	public const string GoalScoredNotification = "GameEventGoalScored";

	public const string GoalNotScoredNotification = "GameEventGoalNotScored";
	public const string ShotKey = "Shot";
	public const string TouchedGoalieKey = "TouchedGoalie";
	public const string TouchedPipeKey = "TouchedPipe";
	public const string WentThroughGoaliesLegsKey = "WentThroughGoaliesLegs";
	public const string TouchedWaterBottleKey = "TouchedWaterBottle";
	public const string TouchedIcedTargetKey = "TouchedIcedTarget";
	public const string BrokeTargetsKey = "BrokeTargets";
	public const string LocationInGoalKey = "LocationInGoal";
	public const string PointsKey = "Points";
	public const string ShotLocationKey = "ShotLocation";
	public const string MissedByKey = "MissedBy";
	public const string HitBackWallLocationKey = "BackWallIntersection";
	public const string MaxPuckHeightKey = "MaxHeight";
	public const string FinalPuckLocationKey = "FinalPuckLocation";

	public const string GameStateChangedNotification = "GameEventStateChanged";

	public const string GamePhaseOnlyChangedNotification = "GameEventPhaseChanged";
	public const string OldKey = "old";
	public const string NewKey = "new";

	public const string GamePausedOnlyChangedNotification = "GameEventPauseChanged";
	public const string PausedKey = "paused";

	/// <summary>
	/// DestroyOnReset treats this the same as PeriodFinishedNotification, so objects it is attached
	/// to are removed on either event.
	/// </summary>
	public const string ResetNotification = "GameEventReset";

	public const string StreakLengthChangedNotification = "GameEventStreakLengthChanged";

	public const string MultiplierChangedNotification = "GameEventMultiplierChanged";
	public const string PuckOnFireChangedNotification = "GameEventPuckOnFireChanged";
	public const string PuckOnFireKey = "PuckOnFire";

	public const string ArmorChangedNotification = "GameEventArmorChanged";
	public const string DefenderHitArmorNotification = "GameEventDefenderHitArmor";

	public const string TargetAddedNotification = "GameEventTargetAdded";
	public const string TargetKey = "target";

	public const string TargetHitNotification = "GameEventTargetHit";
	public const string TargetKilledNotification = "GameEventTargetKilled";
	public const string TargetHitPositionKey = "hitPos";

	public const string TimeLowNotification = "GameEventTimeLow";
	public const string TimeRemainingKey = "secondsLeft";

	public const string DistortionEffectTriggeredNotification = "GameEventDistortionEffect";

	public const string TrophyAwardedNotification = "GameEventTrophyAwarded";
	public const string TrophyKey = "trophy";

	public const string NewBestStreakNotification = "GameEventNewBestStreak";

	public const string NewHighScoreNotification = "GameEventNewHighScore";

	public const string PracticeCompleteNotification = "GameEventPracticeComplete";

	public const string PlayerRagdollFinishedNotification = "GameEventPlayerRagdollFinished";

	public const string TeamPlayUnlockedNotification = "TeamPlayUnlocked";

	public const string TeamPlayLoggedInNotification = "TeamPlayLoggedIn";

	public const string PlayerHitNextInSeasonGameDialog = "PlayerHitNextInSeasonGameDialog";
	public const string SmashStreakKey = "SmashStreak";
	public const string SmashMultiplierKey = "SmashMultiplier";
	public const string SmashScoreKey = "SmashScore";
	public const string ScoreKey = "Score";
	public const string CurrentLevelKey = "CurrentLevel";
	/// <summary>
	/// GameInstanceKey, PlayerLogoKey and OpponentLogoKey also serve as scene-load userInfo keys
	/// when IceBlockSmashGameSceneAdditions loads a new smash game scene.
	/// </summary>
	public const string GameInstanceKey = "GameInstance";
	public const string PlayerLogoKey = "PlayerLogo";
	public const string OpponentLogoKey = "OpponentLogo";
	/// <summary>
	/// Scene-load userInfo key holding the GameSceneController; GameSceneAdditions.LoadScene reads
	/// and casts the entry without a check, so the dictionary must contain it.
	/// </summary>
	public const string GameSceneInstanceKey = "GameSceneInstance";
	public const string ExperienceEarnedKey = "ExperienceEarned";

	public const string IntermissionStateChangedNotification = "IntermissionStateChanged";
	/// <summary>
	/// Used with IntermissionStateChangedNotification to carry a HudHider.IntermissionState value,
	/// as posted when a smash game starts after its intro dialog.
	/// </summary>
	public const string IntermissionStateKey = "IntermissionState";

	public const string MenuTickNotification = "MenuTick";
	public const string ButtonClickNotification = "ButtonClick";

	/// <summary>
	/// Posts with this instance as sender, so observers registered against this particular instance
	/// receive it; userInfo may be left null.
	/// </summary>
	public void PostNotification (string notificationName, Dictionary<string, object> userInfo = null)
	{
		NotificationCenter.DefaultCenter.PostNotification(notificationName, this, userInfo);
	}
}
