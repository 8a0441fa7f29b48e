using UnityEngine;
using System.Collections.Generic;
using Rebar.Util;

/// <summary>
/// Follows the puck through one shot, sampling its position and velocity every physics step, and
/// estimates where the flight ends from those samples (gravity in the air, friction on the ice and
/// the shot's drag, through FlyingPuckPredictor). Subclasses turn the samples into a verdict.
/// A shot is followed from "GameEventShoot" until "GameEventReset"; in between the two flags below
/// are false until a verdict is reached.
/// </summary>
public abstract class PuckAnalyzer : MonoBehaviour
{
	/// <summary>
	/// Distance from the goal a puck at 1 m/s may pass and still be counted as possibly going in;
	/// the allowance grows with the puck's speed.
	/// </summary>
	public float TooFarAwayToEvenBeCloseWhenTravelingAt1ms = 0.1f;

	protected Vector3 lastPuckPosition;
	protected Vector3 lastPuckVelocity;
	/// <summary>Time of the last sample of this shot, 0 before the first one.</summary>
	protected float lastFixedUpdate;
	protected bool outcomeDetermined = true;
	protected bool goalScoredOrPuckStopped = true;
	/// <summary>Horizontal (x) and vertical (y) distance by which the puck missed the goal mouth.</summary>
	protected Vector2 missedBy;

	private float maxHeight;

	protected abstract GameSceneAdditions GameSceneAdditions { get; }

	public GameSceneController Controller { get { return GameSceneAdditions.Controller; } }

	protected virtual void Start()
	{
		NotificationCenter.DefaultCenter.AddObserver(ShotStarted, "GameEventShoot", Controller.Events, false);
		NotificationCenter.DefaultCenter.AddObserver(ShotEnded, "GameEventReset", Controller.Events, false);
	}

	protected virtual void OnDestroy()
	{
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}

	private void ShotStarted(Notification note)
	{
		// Only the analyzer the scene judges shots with follows the puck.
		if (Controller.PuckAnalyzer != this) return;
		outcomeDetermined = false;
		goalScoredOrPuckStopped = false;
		lastFixedUpdate = 0f;
		missedBy = Vector2.zero;
		maxHeight = PuckBody.position.y;
		Reset();
	}

	private void ShotEnded(Notification note)
	{
		outcomeDetermined = true;
		goalScoredOrPuckStopped = true;
		lastFixedUpdate = 0f;
	}

	private Rigidbody PuckBody { get { return Controller.Puck.GetComponent<Rigidbody>(); } }

	protected virtual void FixedUpdate()
	{
		if (goalScoredOrPuckStopped || Controller.Paused) return;

		Rigidbody body = PuckBody;
		Vector3 position = body.position;
		// Both hooks compare the new sample with lastPuckPosition, so they run before it moves on.
		if (lastFixedUpdate > 0f && lastPuckPosition.x > Controller.ArenaConstants.GoalLocation.x && position.x <= Controller.ArenaConstants.GoalLocation.x)
		{
			CrossedGoalLine();
		}
		CheckGoalie();

		maxHeight = Mathf.Max(maxHeight, position.y);
		lastPuckPosition = position;
		lastPuckVelocity = body.velocity;
		lastFixedUpdate = Time.time + Time.fixedDeltaTime;
	}

	/// <summary>Called on the physics step in which the puck passes the goal line (toward -x).</summary>
	protected virtual void CrossedGoalLine()
	{
		// Without a goal to score in, passing the line only records how far outside the mouth it was.
		missedBy = MissedByAt(Vector3.Lerp(lastPuckPosition, PuckBody.position,
			Mathf.InverseLerp(lastPuckPosition.x, PuckBody.position.x, Controller.ArenaConstants.GoalLocation.x)));
	}

	/// <summary>Called every physics step of a shot, after CrossedGoalLine.</summary>
	protected virtual void CheckGoalie()
	{
		// Without a goalie model, any goalie material the puck touched stops the shot being followed
		// for a goal: the puck was saved.
		if (Controller.PuckCollisions != null && (Controller.PuckCollisions.PuckTouched & GoalieMaterials) != 0 && PuckBody.velocity.x > 0f && !outcomeDetermined)
		{
			missedBy = Vector2.zero;
		}
	}

	private const int GoalieMaterials = (1 << (int)MaterialType.GoaliePad) | (1 << (int)MaterialType.GoalieSkate) | (1 << (int)MaterialType.GoalieHelmet) | (1 << (int)MaterialType.GoalieStick);

	protected virtual void FillInUserInfoDictionary(Dictionary<string, object> userInfo)
	{
		userInfo["TouchedGoalie"] = Controller.PuckCollisions != null && (Controller.PuckCollisions.PuckTouched & GoalieMaterials) != 0;
	}

	/// <summary>Clears the subclass's per-shot state when a new shot starts.</summary>
	protected abstract void Reset();

	#region Estimates

	private FlyingPuckPredictor Predictor()
	{
		float halfHeight = 0f;
		var collider = Controller.Puck.GetComponent<Collider>();
		if (collider != null) halfHeight = collider.bounds.extents.y;
		float drag = Controller.PuckController != null ? Controller.PuckController.Drag : 0f;
		return new FlyingPuckPredictor(lastPuckVelocity, lastPuckPosition, drag, halfHeight, GetFrictionBetweenIceAndPuck());
	}

	/// <summary>
	/// Steps the predicted flight from the last sample until stop returns true or the predictor's
	/// horizon is reached; returns false in the second case.
	/// </summary>
	private bool Predict(System.Func<Vector3, Vector3, bool> stop, out Vector3 position)
	{
		var predictor = Predictor();
		Vector3 velocity;
		position = lastPuckPosition;
		for (float t = 0f; t <= predictor.MaxTime; t += Time.fixedDeltaTime)
		{
			if (!predictor.GetValues(t, out velocity, out position)) break;
			if (stop(position, velocity)) return true;
		}
		return false;
	}

	/// <summary>Where the puck comes to rest, or where it reaches the back wall first.</summary>
	protected Vector3 EstimateFinalPuckLocation()
	{
		Vector3 position;
		float backWall = Controller.ArenaConstants.BackWallX;
		Predict((p, v) => v.sqrMagnitude < 0.0001f || p.x <= backWall, out position);
		if (position.x < backWall) position.x = backWall;
		return position;
	}

	/// <summary>Highest point of the shot so far, or of its rise still to come.</summary>
	protected float EstimateMaxHeight()
	{
		float apex = lastPuckPosition.y;
		if (lastPuckVelocity.y > 0f)
		{
			// Free rise: v² / 2g above the last sample.
			apex += lastPuckVelocity.y * lastPuckVelocity.y / (-2f * Physics.gravity.y);
		}
		return Mathf.Max(maxHeight, apex);
	}

	/// <summary>Fills missedBy from the predicted crossing of the goal line, if the puck gets there.</summary>
	protected void EstimateMissedBy()
	{
		Vector3 position;
		float goalX = Controller.ArenaConstants.GoalLocation.x;
		if (Predict((p, v) => p.x <= goalX || v.sqrMagnitude < 0.0001f, out position) && position.x <= goalX)
		{
			missedBy = MissedByAt(position);
		}
	}

	private Vector2 MissedByAt(Vector3 p)
	{
		Vector2 goalSize = Controller.ArenaConstants.GoalSize;
		float z = p.z - Controller.ArenaConstants.GoalLocation.z;
		var result = new Vector2(Mathf.Max(Mathf.Abs(z) - goalSize.x * 0.5f, 0f) * (z < 0f ? -1f : 1f), Mathf.Max(p.y - goalSize.y, 0f));
		return result;
	}

	/// <summary>Where the predicted flight meets the back wall below its top, or zero if it does not.</summary>
	protected Vector3 EstimatePositionOfPuckOnBackWall()
	{
		Vector3 position;
		var arena = Controller.ArenaConstants;
		if (Predict((p, v) => p.x <= arena.BackWallX || v.sqrMagnitude < 0.0001f, out position) && position.x <= arena.BackWallX && position.y <= arena.BackWallHeight)
		{
			position.x = arena.BackWallX;
			return position;
		}
		return Vector3.zero;
	}

	/// <summary>
	/// Coordinates of point in the upright plane through the ice line from origin toward
	/// unitPoint (both on the ice, as x,z): distance along that line, and height.
	/// </summary>
	protected Vector2 ProjectOnLineAboveIce(Vector3 point, Vector2 origin, Vector2 unitPoint)
	{
		Vector2 along = unitPoint - origin;
		return new Vector2(Vector2.Dot(new Vector2(point.x, point.z) - origin, along), point.y);
	}

	/// <summary>
	/// Friction between puck and ice as the physics engine combines the two materials: the
	/// stronger combine mode of the two wins (Average, Minimum, Multiply, Maximum).
	/// </summary>
	public float GetFrictionBetweenIceAndPuck()
	{
		PhysicMaterial puck = MaterialType.Puck.GetMaterial();
		PhysicMaterial ice = MaterialType.Ice.GetMaterial();
		if (puck == null || ice == null) return puck != null ? puck.dynamicFriction : (ice != null ? ice.dynamicFriction : 0f);
		PhysicMaterialCombine mode = CombinePriority(puck.frictionCombine) >= CombinePriority(ice.frictionCombine) ? puck.frictionCombine : ice.frictionCombine;
		float a = puck.dynamicFriction, b = ice.dynamicFriction;
		switch (mode)
		{
		case PhysicMaterialCombine.Minimum: return Mathf.Min(a, b);
		case PhysicMaterialCombine.Multiply: return a * b;
		case PhysicMaterialCombine.Maximum: return Mathf.Max(a, b);
		default: return (a + b) * 0.5f;
		}
	}

	private static int CombinePriority(PhysicMaterialCombine mode)
	{
		switch (mode)
		{
		case PhysicMaterialCombine.Minimum: return 1;
		case PhysicMaterialCombine.Multiply: return 2;
		case PhysicMaterialCombine.Maximum: return 3;
		default: return 0;
		}
	}

	#endregion
}
