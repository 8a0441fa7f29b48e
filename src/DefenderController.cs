/*
 * Drives a single defender that, once set up for the current shot location, walks forward and
 * turns toward a point beside the player. On reaching that point it either ragdolls itself against
 * the player's armor or knocks the player into a ragdoll and schedules a reset.
 * SetupDefenderFromConfig runs on the DefenderLocationModified notification, computes a speed from
 * configuration and calls SetupDefender, which places and aims the defender. Update then moves it
 * each frame until it is paused, hidden or ragdolling. SetChildrenKinematic freezes and releases
 * ragdoll rigidbodies, keeping their velocities per parent object in a shared dictionary that
 * SetupDefender clears.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Rebar.Util;
using Rebar.Saving;

public class DefenderController : MonoBehaviour
{
    public GameSceneController Controller;

    /// <summary>
    /// Bodies pushed away from the defender when the player is knocked down.
    /// </summary>
    public Rigidbody[] PlayerImpactBodies;
    /// <summary>
    /// Bodies pushed away from the player when the defender bounces off the player's armor.
    /// </summary>
    public Rigidbody[] DefenderImpactBodies;

    GameObject Defender;
    float Speed;
    bool fromPositionA;
    /// <summary>
    /// Target point the defender turns toward and the spot tested for contact; only SetupDefender
    /// sets it.
    /// </summary>
    Vector3 playerPosition;
    /// <summary>
    /// Turn rate in degrees per second. It is assigned only for a crossing-goal setup and otherwise
    /// keeps its previous value; at zero, RotateTowards leaves the rotation unchanged.
    /// </summary>
    float turnSpeed;

    void Start( )
    {
        Defender = this.gameObject;
        NotificationCenter.DefaultCenter.AddObserver(SetupDefenderFromConfig, "DefenderLocationModified");
        defenderAnimator = Defender.GetComponent<Animator>( );
        // The player starts frozen so its ragdoll cannot fall until a hit releases it. The
        // defender stays hidden until activated, and Update does nothing while it is inactive.
        SetChildrenKinematic(Controller.PlayerObject, true);
        Defender.SetActive(false);
    }

    public bool isRagdolling {
        get; set;
    }

    public bool paused {
        get;
        set;
    }

    public Animator defenderAnimator {
        get; set;
    }

    void Update()
    { 
        if (!paused && Defender.activeSelf && !isRagdolling) {
            GameplayConfigurationConstants config = GameplayConfigurationConstants.Instance;

            // Moves along the defender's own forward axis at Speed units per second.
            Vector3 moveDelta = Vector3.forward * Speed * Time.deltaTime;
            Defender.transform.Translate( moveDelta );

            RotateTowardsPlayer();

            // Contact only counts during aiming. Once the player branch switches the phase to
            // Ragdolling, this block cannot fire again on the same approach.
            if (DetectCollisionWithPlayer() && Controller.Game.GamePhase == GamePhase.Aiming) {
                PlayerController playerController = Controller.PlayerController;
                if (Controller.Game.CurrentArmor != PeriodStats.ArmorType.NoArmor) {
                    Controller.Game.DefenderHitArmor();                                                     //Also broadcasts event

                    Controller.PlayerController.PlayEffectForHittingShield();
                    SetChildrenKinematic(Defender, false);
                    isRagdolling = true;                                                    // The PoV stops following the player (camera controller)
                    defenderAnimator.enabled = false;


                    foreach (Rigidbody impactBody in DefenderImpactBodies) {                //Just to make the ragdoll twitch a little bit
                        Vector3 impactDirection = impactBody.position - Controller.PlayerObject.transform.position;
                        impactDirection.Normalize();
                        // Each axis draws its own random magnitude, and Scale multiplies
                        // component-wise. For example, a direction of (0.6, 0, 0.8) with a scale
                        // of (10, 5, 20), halved to (5, 2.5, 10), becomes a velocity of (3, 0, 8).
                        Vector3 impactScale = new Vector3(UnityEngine.Random.Range(config.MinDefenderImpactForce.x, config.MaxDefenderImpactForce.x),
                                                          UnityEngine.Random.Range(config.MinDefenderImpactForce.y, config.MaxDefenderImpactForce.y),
                                                          UnityEngine.Random.Range(config.MinDefenderImpactForce.z, config.MaxDefenderImpactForce.z));
                        impactDirection.Scale(impactScale * 0.5f);
                        impactBody.velocity = impactDirection;
                   }
               } else {                                                                     //HIT PLAYER
                if (!config.UseDefenderPhysics)
                    SetChildrenPhysicsEnabled(Defender, false);
                    // Runs whether or not the colliders were disabled on the line above.
                    Controller.Game.GamePhase = GamePhase.Ragdolling;
                    // Releases the player's ragdoll, restoring any velocities stored when it was
                    // frozen; the loop below then overwrites the impact bodies' velocities.
                    SetChildrenKinematic(Controller.PlayerObject, false);
                    
                    foreach (Rigidbody impactBody in PlayerImpactBodies) {
                       Vector3 impactDirection = impactBody.position - Defender.transform.position;
                       impactDirection.Normalize();
                       Vector3 impactScale = new Vector3(UnityEngine.Random.Range(config.MinDefenderImpactForce.x, config.MaxDefenderImpactForce.x),
                                                         UnityEngine.Random.Range(config.MinDefenderImpactForce.y, config.MaxDefenderImpactForce.y),
                                                         UnityEngine.Random.Range(config.MinDefenderImpactForce.z, config.MaxDefenderImpactForce.z));
                       impactDirection.Scale( impactScale );
                       impactBody.velocity = impactDirection;
                    }

                    playerController.GetComponent<Animator>().enabled = false;

                    // After RagdollTime, the player's animator and frozen state are restored only
                    // if the defender's animator is still enabled; the scene is reset in every
                    // case.
                    ThreadingUtil.Instance.RunLater(() => {
                        if (defenderAnimator.enabled) {
                            Animator PlayerAnimator = playerController.GetComponent<Animator>();
                            PlayerAnimator.enabled = true;
                            SetChildrenKinematic(Controller.PlayerObject, true); 
                        }
                        Controller.Reset(true);
                    }, config.RagdollTime);
                }
            }
        }
    }
    private bool DetectCollisionWithPlayer() {
        // Contact means the defender is within one unit of the target point, not of the player
        // object itself.
        return Vector3.Distance(playerPosition, this.transform.position) < 1;
    }

    /// <summary>
    /// Velocities saved per parent object by SetChildrenKinematic, keyed by each rigidbody, so a
    /// later release can resume the motion.
    /// </summary>
    Dictionary<GameObject, Dictionary<Rigidbody, Vector3>> velocities = new Dictionary<GameObject, Dictionary<Rigidbody, Vector3>>();

    //Helper that sets all Rigidbody children kinematic.
    public void SetChildrenKinematic(GameObject parent, bool isKinematic)
    {
        // Freezing starts a fresh velocity map for this parent and discards any earlier one.
        if (isKinematic) {
            if (velocities.ContainsKey(parent)) {
                velocities[parent].Clear();
            } else {
                velocities.Add(parent, new Dictionary<Rigidbody, Vector3>());
            }
        }

        Dictionary<Rigidbody, Vector3> storedVelocities;
        velocities.TryGetValue(parent, out storedVelocities);
        Rigidbody[] bodies = parent.GetComponentsInChildren<Rigidbody>();
        foreach (Rigidbody body in bodies) {
            if (isKinematic) {
                storedVelocities.Add(body, body.velocity);
                body.isKinematic = true;
            } else {
                body.isKinematic = false;
                // Without a saved map for this parent, bodies are only woken, so physics resumes
                // from rest.
                if (storedVelocities != null) {
                    body.velocity = storedVelocities[body];
                } else {
                    body.WakeUp();
                }
            }
        }

        // After a release the map is emptied, so the saved velocities are used once.
        if (!isKinematic && storedVelocities != null) {
            storedVelocities.Clear();
        }
    }

    //Helper that turns off or on all Colliders that are children of the parent game object.
    //This prevents us from getting Unity errors about overlapping/intersecting bounding boxes.
    private void SetChildrenPhysicsEnabled(GameObject parent, bool isEnabled)
    {
        Collider[] cols = parent.GetComponentsInChildren<Collider>();
        foreach (Collider col in cols) {
            col.enabled = isEnabled;
        }
    }

	void RotateTowardsPlayer() {
		Vector3 direction = playerPosition - this.transform.position;
		this.transform.rotation = Quaternion.RotateTowards(this.transform.rotation, Quaternion.LookRotation(direction), turnSpeed * Time.deltaTime);
	}

	void OnDestroy()
	{
        NotificationCenter.DefaultCenter.RemoveObserver(this);
    }


    //Sets up defender location and speed from config. 
    //This should be called whenever DefenderLocationModifiedNotification comes in or if you need to set the speed.
    void SetupDefenderFromConfig(Notification note)
	{
        Game game = Controller.Game;
		ShotLocation location = game.CurrentLocation;
		Belvaren belvaren = Belvaren.Instance;
		BelvarenTime time = new BelvarenTime(Controller.SaveGame, game);
		float speed = 0;
		// The final speed is the zone speed times the global multiplier, for example 3 × 1.5 =
		// 4.5. X3 and X4 share the zone 3 value, and any other style leaves speed at 0.
		float globalMultiplier = (float) belvaren.GetValue("Gameplay.Defender.Global.Speed", time, game);

		switch( location.Style )
		{
			case ShotLocationType.X1:
                speed = ((float)belvaren.GetValue("Gameplay.Defender.Zone1.Speed", time, game)) * globalMultiplier;
                break;

			case ShotLocationType.X2:
                speed = ((float)belvaren.GetValue("Gameplay.Defender.Zone2.Speed", time, game)) * globalMultiplier;
                break;

			case ShotLocationType.X3:
			case ShotLocationType.X4:
                speed = ((float)belvaren.GetValue("Gameplay.Defender.Zone3.Speed", time, game)) * globalMultiplier;
                break;
		}

		// The start side is picked at random, A roughly half the time, and this path never
		// requests a crossing-goal setup.
		SetupDefender(speed, UnityEngine.Random.value <= 0.5, false);
	}

	public void SetupDefender(float speed, bool fromPosA, bool isCrossingGoal = false)
	{
        // Dropping every saved map, including the player's, means a later release of either
        // ragdoll wakes the bodies instead of restoring old velocities.
        velocities.Clear();
        Game game = Controller.Game;
        ShotLocation location = game.CurrentLocation;
        defenderAnimator.enabled = true;
		Speed = speed;
        isRagdolling = false;
        SetChildrenPhysicsEnabled(Defender, true);
        // Freezes the defender's rigidbodies so the animator drives it again after an earlier
        // ragdoll.
        SetChildrenKinematic(Defender, true);
        Vector2 xy = fromPosA ? location.DefenderA : location.DefenderB;
		// Configured 2D points are mapped, with x and y swapped, onto the world X and Z axes at
		// ground height.
		Vector3 posA = new Vector3( xy.y, 0, xy.x );
		Defender.transform.position = posA;
		// The target sits one unit to the player's left, since transform.right is a unit vector.
		playerPosition = new Vector3( location.Location.y, 0, location.Location.x ) - Controller.PlayerObject.transform.right;

		Vector3 directionVector = (playerPosition - posA);
		if (isCrossingGoal) {
			// Crossing the goal aims at the mirror of the start point across Z = 0, and the turn
			// rate grows with speed: speed 4 gives 40 + 20 = 60 degrees per second.
			directionVector = new Vector3( posA.x, posA.y, -posA.z ) - posA;
			turnSpeed = (40 + (speed * 5));
		}
		Defender.transform.rotation = Quaternion.LookRotation (directionVector);
	}
}
