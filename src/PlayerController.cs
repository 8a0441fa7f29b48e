using UnityEngine;
using Rebar.Util;

/// <summary>
/// The shooter: takes a shot (launching the puck and telling the game), stands on the shot location
/// at each reset facing the goal, and reports "PlayerControllerFinishedShooting" once the shot has
/// had ShotDuration seconds to play out.
/// </summary>
public class PlayerController : MonoBehaviour
{
	public const string FinishedShootingNotification = "PlayerControllerFinishedShooting";

	public GameSceneController Controller;
	/// <summary>Root bone of the ragdoll; the ragdoll camera follows it.</summary>
	public Rigidbody RootRigidbody;
	public GameObject ShieldHitEffectPrefab;
	public float ShotDuration = 2f;

	private ShotType lastShotType;

	public ShotType LastShotType()
	{
		return lastShotType;
	}

	public Rigidbody GetRootRigidbody()
	{
		return RootRigidbody != null ? RootRigidbody : GetComponentInChildren<Rigidbody>();
	}

	public void PlayEffectForHittingShield()
	{
		if (ShieldHitEffectPrefab != null)
		{
			Instantiate(ShieldHitEffectPrefab, transform.position, transform.rotation);
		}
	}

	void Start()
	{
		NotificationCenter.DefaultCenter.AddObserver(StandOnShotLocation, "GameEventReset", Controller.Events, false);
	}

	void OnDestroy()
	{
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}

	/// <summary>
	/// The puck is launched first, so the game is told the speed it actually left the stick with.
	/// </summary>
	public void Shoot(ShotType type, Vector3 puckVelocity, ShotProperties shot)
	{
		lastShotType = type;
		Controller.PuckController.Launch(puckVelocity, shot);
		Controller.Shoot(type);
		CancelInvoke("FinishShooting");
		Invoke("FinishShooting", ShotDuration);
	}

	void FinishShooting()
	{
		NotificationCenter.DefaultCenter.PostNotification(FinishedShootingNotification, this);
	}

	void StandOnShotLocation(Notification note)
	{
		CancelInvoke("FinishShooting");
		Vector2 location = Controller.Game.CurrentLocation.Location;
		Vector3 position = new Vector3(location.y, 0f, location.x);
		Transform player = Controller.PlayerObject != null ? Controller.PlayerObject.transform : transform;
		player.position = position;
		Vector3 toGoal = Controller.ArenaConstants.GoalLocation - position;
		toGoal.y = 0f;
		if (toGoal.sqrMagnitude > 0f) player.rotation = Quaternion.LookRotation(toGoal);
	}
}
