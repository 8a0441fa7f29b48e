using UnityEngine;
using Rebar.Ui;

/// <summary>
/// The swipe area of the game scene. A swipe upward while aiming takes a shot: its sideways slant
/// aims across the goal as seen from behind the shooter, its height picks the height at the goal
/// (MinSwipeLength is on the ice, SwipeLengthForCrossbar or more the crossbar), and a fast swipe is
/// a slap shot, a slower one a wrist shot. The shot's speed, drag and tumble come from the
/// configuration, between its weakest and strongest entry by the player's stick power.
/// </summary>
public class GameControlsShoot : Control
{
	public GameSceneController Controller;
	/// <summary>Swipe speed, in touch units per second, from which a swipe is a slap shot.</summary>
	public float SlapShotSwipeSpeed = 20f;
	public float SwipeLengthForCrossbar = 6f;

	private bool tracking;
	private Vector2 swipeStart;
	private float swipeStartTime;

	private bool CanShoot
	{
		get
		{
			return InteractionEnabled && !Controller.Paused && Controller.Game.GamePhase == GamePhase.Aiming && !Controller.Game.PeriodOver;
		}
	}

	protected override bool TouchBegan(ConcreteTouch touch)
	{
		if (!CanShoot) return false;
		tracking = true;
		swipeStart = touch.Position;
		swipeStartTime = Time.time;
		return true;
	}

	protected override bool TouchMoved(ConcreteTouch touch)
	{
		return tracking;
	}

	protected override bool TouchCanceled(ConcreteTouch touch)
	{
		bool wasTracking = tracking;
		tracking = false;
		return wasTracking;
	}

	protected override bool TouchEnded(ConcreteTouch touch)
	{
		if (!tracking) return false;
		tracking = false;

		Vector2 swipe = touch.Position - swipeStart;
		float minLength = GameplayConfigurationConstants.Instance.MinSwipeLength;
		if (swipe.y <= 0f || swipe.magnitude < minLength || !CanShoot) return true;

		float duration = Time.time - swipeStartTime;
		ShotType type = swipe.magnitude >= SlapShotSwipeSpeed * duration ? ShotType.Slap : ShotType.Wrist;
		ShotProperties shot = ShotPropertiesFor(type);

		Vector3 puck = Controller.Puck.GetComponent<Rigidbody>().position;
		ArenaConstants arena = Controller.ArenaConstants;
		float distance = Mathf.Abs(arena.GoalLocation.x - puck.x);
		Vector3 aim = new Vector3(arena.GoalLocation.x,
			arena.GoalLocation.y + arena.GoalSize.y * Mathf.InverseLerp(minLength, SwipeLengthForCrossbar, swipe.y),
			puck.z + distance * swipe.x / swipe.y);

		// Straight line to the aim point at the shot's speed, lifted so gravity brings it down there. The puck flies
		// with the shot's drag (v' = -Drag v), so it covers the line along the ice in the longer time t for which
		// 1 - e^(-Drag t) = Drag * flightTime, and is lifted for that time; and as each physics step moves it by its
		// velocity after that step's gravity, by half a step's gravity more.
		Vector3 toAim = aim - puck;
		float flightTime = toAim.magnitude / Mathf.Max(shot.Speed, 0.01f);
		Vector3 velocity = toAim / Mathf.Max(flightTime, 0.0001f);
		float slowing = shot.Drag * flightTime;
		if (slowing > 0.0001f && slowing < 1f)
			velocity.y -= Physics.gravity.y * (-Mathf.Log(1f - slowing) / shot.Drag - flightTime) / slowing;
		else
			velocity.y -= 0.5f * Physics.gravity.y * flightTime;
		velocity.y -= 0.5f * Physics.gravity.y * Time.fixedDeltaTime;

		Controller.PlayerController.Shoot(type, velocity, shot);
		return true;
	}

	private ShotProperties ShotPropertiesFor(ShotType type)
	{
		var config = GameplayConfigurationConstants.Instance;
		ShotProperties weakest = config.ShotPropertiesArray[GameplayConfigurationConstants.ShotPowerMinIndex][(int)type];
		ShotProperties strongest = config.ShotPropertiesArray[GameplayConfigurationConstants.ShotPowerMaxIndex][(int)type];
		float power = Controller.Game.Player.Stick.PowerFrom0To1;
		return weakest + (strongest - weakest) * power;
	}
}
