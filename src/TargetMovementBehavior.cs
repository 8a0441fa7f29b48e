using UnityEngine;
using Rebar.Util;

/// <summary>
/// Base of the target movements. Create adds the behaviour named by the target's movement type
/// (plus a spin when the movement has one) and configures it. Positions given by a movement are
/// goal-relative: x from -1 to 1 across the goal mouth, y from 0 to 1 up to the crossbar, z in
/// metres behind (+) or in front of the goal line.
/// </summary>
public class TargetMovementBehavior : MonoBehaviour
{
	protected GameSceneController Controller { get; private set; }
	protected TargetInstance Target { get; private set; }

	/// <summary>Belvaren value scaling every target's motion (a perk can override it).</summary>
	public const string GlobalSpeedKey = "Gameplay.Target.Global.Speed";

	public static void Create(GameObject targetObject, TargetInstance target, TargetSmashGameSceneAdditions additions)
	{
		TargetMovement movement = target.Target.Movement;
		switch (movement.Type)
		{
		case "Fixed": Add<TargetMovementBehaviorFixed>(targetObject, target, additions); break;
		case "Sit": Add<TargetMovementBehaviorSit>(targetObject, target, additions); break;
		case "Swing": Add<TargetMovementBehaviorSwing>(targetObject, target, additions); break;
		case "Patrol":
		case TargetMovementBehaviorPatrol.SynchronizedPatrolType: Add<TargetMovementBehaviorPatrol>(targetObject, target, additions); break;
		default: Add<TargetMovementBehaviorBounce>(targetObject, target, additions); break;
		}
		if (movement.Spins) Add<TargetMovementBehaviorSpin>(targetObject, target, additions);
	}

	private static void Add<T>(GameObject targetObject, TargetInstance target, TargetSmashGameSceneAdditions additions) where T : TargetMovementBehavior
	{
		T behavior = targetObject.AddComponent<T>();
		behavior.Controller = additions.Controller;
		behavior.Target = target;
		behavior.Configure(target.Target.Movement);
	}

	/// <summary>Where the target is; setting it moves the target and what the game knows of it.</summary>
	public Vector3 Position
	{
		get { return transform.position; }
		set
		{
			transform.position = value;
			if (Target != null) Target.Position = value;
		}
	}

	public float GlobalSpeed
	{
		get
		{
			Game game = Controller.Game;
			return (float)Belvaren.Instance.GetValue(GlobalSpeedKey, new BelvarenTime(game.SaveGame, game), game, 1.0);
		}
	}

	/// <summary>Reads the movement's settings; the base places the target at its "center", if any.</summary>
	protected virtual void Configure(TargetMovement targetMovementDefinition)
	{
		Vector3 center;
		if (VectorUtilities.TryParse(targetMovementDefinition.Properties.Get("center", string.Empty), out center))
		{
			Position = ConvertPoint(center);
		}
	}

	protected Vector3 ConvertPoint(Vector3 goalRelative)
	{
		Vector3 goal = Controller.ArenaConstants.GoalLocation;
		Vector2 goalSize = Controller.ArenaConstants.GoalSize;
		return goal + new Vector3(goalRelative.z, goalRelative.y * goalSize.y, goalRelative.x * goalSize.x * 0.5f);
	}

	/// <summary>The target's extent around its own position, from its renderers.</summary>
	protected Bounds GetTargetBounds()
	{
		Vector3 origin = transform.position;
		var bounds = new Bounds(origin, Vector3.zero);
		foreach (var renderer in GetComponentsInChildren<Renderer>())
		{
			bounds.Encapsulate(renderer.bounds.min);
			bounds.Encapsulate(renderer.bounds.max);
		}
		bounds.center -= origin;
		return bounds;
	}
}
