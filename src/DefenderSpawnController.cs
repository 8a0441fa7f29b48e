/*
 * Decides on each game reset whether the two defenders appear, how fast they move and how they are
 * set up, and keeps their animation and physics in step with pausing. Spawn chances and speeds
 * come from Belvaren values for the shot location's zone, scaled by global multipliers. Onslaught
 * games skip the rolls and always use both defenders. The end of a period hides both, and
 * OnDestroy removes the observers that Start registered.
 */
using UnityEngine;
using System;
using Rebar.Util;

public class DefenderSpawnController : MonoBehaviour {
	
	public GameSceneController Controller;
	public DefenderController Defender1, Defender2;
	
	//we have to global "disable" these, as a shooter pre-roll animation can point at the puck and can flash one frame
	public bool SpawnEnabled;
	
	/// <summary>
	/// Set once in Start from the game's type, so the spawn path stays the same for this
	/// controller's lifetime.
	/// </summary>
	private bool IsOnslaught;
	
	void Start() {
		NotificationCenter.DefaultCenter.AddObserver(SpawnDefenders, "GameEventReset", Controller.Events);
		NotificationCenter.DefaultCenter.AddObserver(PauseStateChanged, "PauseGame");
		NotificationCenter.DefaultCenter.AddObserver(GameFinished, "GameEventPeriodFinished", Controller.Events);
		
		IsOnslaught = (Controller.Game is OnslaughtGame);
	}
	
	void PauseStateChanged(Notification note) {
		bool pauseState = note.UserInfo.Get("PauseGameState", false);
		Defender1.paused = pauseState;
		Defender2.paused = pauseState;
		// Animators run only when the game is unpaused and the defender is not ragdolling.
		Defender1.defenderAnimator.enabled = !pauseState && !Defender1.isRagdolling;
		Defender2.defenderAnimator.enabled = !pauseState && !Defender2.isRagdolling;
		// A ragdolling defender's bodies are set kinematic while paused and non-kinematic again
		// when unpaused.
		if(Defender1.isRagdolling) Defender1.SetChildrenKinematic(Defender1.gameObject, pauseState);
		if(Defender2.isRagdolling) Defender2.SetChildrenKinematic(Defender2.gameObject, pauseState);
		// The player object stays kinematic unless the game is unpaused and in the Ragdolling
		// phase; both calls set the same state.
		Defender1.SetChildrenKinematic(Controller.PlayerObject, pauseState || Controller.Game.GamePhase != GamePhase.Ragdolling);
		Defender2.SetChildrenKinematic(Controller.PlayerObject, pauseState || Controller.Game.GamePhase != GamePhase.Ragdolling);
	}
	
	void SpawnDefenders(Notification note) {
		Game g = Controller.Game;
		// No defenders in tutorials, when spawning is disabled, or before the first shot of the
		// period.
		if(!this.SpawnEnabled || Controller.Type == GameType.Tutorial || g.ShotsThisPeriod == 0) {
			Defender1.gameObject.SetActive(false);
			Defender2.gameObject.SetActive(false);
			return;
		}
			
		float chance = 0;
		ShotLocation location = g.CurrentLocation;
		Belvaren belvaren = Belvaren.Instance;
		BelvarenTime time = new BelvarenTime(Controller.SaveGame, g);
		
		if(IsOnslaught) {
			SpawnDefendersForOnslaught(belvaren, time, g);
			return;
		}
		
		float speed = 0;
		
		// First chance of spawning
		float probabilityMultiplier = ((float)belvaren.GetValue("Gameplay.Defender.Global.Probability", time, g, 0));
		float speedMultiplier = ((float)belvaren.GetValue("Gameplay.Defender.Global.Speed", time, g, 0));
		// X3 and X4 share the zone 3 values, and any other style leaves speed and chance at 0.
		// Example: a zone probability of 0.4 and a global multiplier of 0.5 give a 20% spawn
		// chance.
		switch(location.Style)
		{
		case ShotLocationType.X1:
			speed = ((float)belvaren.GetValue("Gameplay.Defender.Zone1.Speed", time, g, 0)) * speedMultiplier;
			chance = ((float)belvaren.GetValue("Gameplay.Defender.Zone1.Probability", time, g, 0)) * probabilityMultiplier;
			break;
		case ShotLocationType.X2:
			speed = ((float)belvaren.GetValue("Gameplay.Defender.Zone2.Speed", time, g, 0)) * speedMultiplier;
			chance = ((float)belvaren.GetValue("Gameplay.Defender.Zone2.Probability", time, g, 0)) * probabilityMultiplier;
			break;
		case ShotLocationType.X3:
		case ShotLocationType.X4:
			speed = ((float)belvaren.GetValue("Gameplay.Defender.Zone3.Speed", time, g, 0)) * speedMultiplier;
			chance = ((float)belvaren.GetValue("Gameplay.Defender.Zone3.Probability", time, g, 0)) * probabilityMultiplier;
			break;
		}
		
		// Passing this first roll spawns at least one defender; a second roll, using its own zone
		// and global values, decides whether there are two.
		if(UnityEngine.Random.value <= chance) {
			float otherSpeed = 0;
			// Second chance of spawning
			probabilityMultiplier = ((float)belvaren.GetValue("Gameplay.Defender.Global.SecondDefenderProbability", time, g, 0));
			speedMultiplier = ((float)belvaren.GetValue("Gameplay.Defender.Global.SecondDefenderSpeed", time, g, 0));
			switch(location.Style)
			{
			case ShotLocationType.X1:
				otherSpeed = ((float)belvaren.GetValue("Gameplay.Defender.Zone1.SecondDefenderSpeed", time, g, 0)) * speedMultiplier;
				chance = ((float)belvaren.GetValue("Gameplay.Defender.Zone1.SecondDefenderProbability", time, g, 0)) * probabilityMultiplier;
				break;
			case ShotLocationType.X2:
				otherSpeed = ((float)belvaren.GetValue("Gameplay.Defender.Zone2.SecondDefenderSpeed", time, g, 0)) * speedMultiplier;
				chance = ((float)belvaren.GetValue("Gameplay.Defender.Zone2.SecondDefenderProbability", time, g, 0)) * probabilityMultiplier;
				break;
			case ShotLocationType.X3:
			case ShotLocationType.X4:
				otherSpeed = ((float)belvaren.GetValue("Gameplay.Defender.Zone3.SecondDefenderSpeed", time, g, 0)) * speedMultiplier;
				chance = ((float)belvaren.GetValue("Gameplay.Defender.Zone3.SecondDefenderProbability", time, g, 0)) * probabilityMultiplier;
				break;
			}
			
			// Each defender rolls separately against this probability for its third setup
			// argument.
			float crossingProbability = (float)belvaren.GetValue("Gameplay.Defender.Behavior.ProbabilityOfCrossingGoal", time, g, 0);
			
			if(UnityEngine.Random.value <= chance) {
				Defender1.gameObject.SetActive(true);
				Defender2.gameObject.SetActive(true);
				// With two defenders, each speed is scaled by a random factor from 0.5 to 1.25,
				// and the second argument is fixed at true for one defender and false for the
				// other.
				Defender1.SetupDefender(speed * UnityEngine.Random.Range(0.5f, 1.25f), true, UnityEngine.Random.value <= crossingProbability);
				Defender2.SetupDefender(otherSpeed * UnityEngine.Random.Range(0.5f, 1.25f), false, UnityEngine.Random.value <= crossingProbability);
			} else {
				// A lone defender gets a random second argument and its zone speed without any
				// random scaling.
				bool side = UnityEngine.Random.value <= 0.5f;
				Defender1.gameObject.SetActive(true);
				Defender1.SetupDefender(speed, side, UnityEngine.Random.value <= crossingProbability);
				Defender2.gameObject.SetActive(false);
			}
		} else {
			Defender1.gameObject.SetActive(false);
			Defender2.gameObject.SetActive(false);
		}
	}
	
	void SpawnDefendersForOnslaught(Belvaren belvaren, BelvarenTime now, Game game) {
		Defender1.gameObject.SetActive(true);
		Defender2.gameObject.SetActive(true);
		
		float globalSpeed = ((float)belvaren.GetValue("Gameplay.Defender.Global.Speed", now, game, 0d));
		// Example: a global speed of 2 gives one range of 12 to 16 and the other 18 to 22.
		float side1Speed = UnityEngine.Random.Range(0.6f, 0.8f) * globalSpeed * 10f;
		float side2Speed = UnityEngine.Random.Range(0.9f, 1.1f) * globalSpeed * 10f;
		
		ShotLocation location = game.CurrentLocation;
		// True when the shot location is farther from DefenderA's point than from DefenderB's. In
		// that case Defender1 takes the slower speed; otherwise Defender2 does. The two defenders
		// always get opposite third arguments.
		bool side = ((Vector2)location.Location - (Vector2)location.DefenderA).sqrMagnitude > ((Vector2)location.Location - (Vector2)location.DefenderB).sqrMagnitude;
		
		Defender1.SetupDefender(side ? side1Speed : side2Speed, true,  side);
		Defender2.SetupDefender(side ? side2Speed : side1Speed, false, !side);
	}
	
	void GameFinished(Notification note) {
		Defender1.gameObject.SetActive(false);
		Defender2.gameObject.SetActive(false);
	}
	
	void OnDestroy() {
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}
}
