/*
 * Runs one game scene. LoadScene takes a Game from userInfo or builds one from Type, then loads
 * the matching additions prefabs. It also fills the static physics-material table and applies
 * configured friction and bounce, and loads team logos and uniforms. Awake hooks the dialog queue,
 * loads the scene from the current save if no Game exists yet, and subscribes to trophy and
 * game-over events. Start adds material, goal-result and pause observers. Goal results schedule
 * FinishShotThenReset, which calls Reset; a Reset while paused is held until unpause. Registered
 * additions receive navigation, visibility and end-of-game calls in registration order.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Rebar;
using Rebar.Sauron;
using Rebar.Util;
using Object = UnityEngine.Object;

/// <summary>
/// Controls a Game Scene.
/// </summary>
public partial class GameSceneController : SceneController {
	public const String CameraIntroFinishedNotification = "GameSceneCameraIntroFinished";
	public const String GameSceneLoadedNotification = "GameSceneLoaded";
	/// <summary>
	/// Key under which LoadScene passes its own userInfo on to the additions.
	/// </summary>
	public const string GameSceneUserInfoKey = "GameSceneUserInfo";
	#region Public members
	public Transform UiRoot;
	public Transform Root3D;

	public GameObject Ice;
	public GameObject Puck;
	public GameObject Goal;
	public GameObject GoalColliders;
	public Canvas NewUIRoot;

	public UniformManager UniformManager;

	public CrowdSounds CrowdSounds;

	public PuckCollisionMonitor PuckCollisions;
	public PuckController PuckController;

	public GameControlsShoot ShootControls;
	public GameObject SkipCountdownControls;

	public GameObject PlayerObject;
	public PlayerController PlayerController;

	public CameraController GameCamera;

	public ArenaConstants ArenaConstants;

	public GameObject DefaultStick;

	public GameSounds VoiceOver;
	public PuckAnalyzer PuckAnalyzer;

	public InputGridRenderer InputGridRenderer;
	public GoalTargetDisplayer GoalTargetDisplayer;
	public ScreenDistortionEffect DistortionEffectRenderer;

	public DefenderSpawnController DefenderSpawnController;

	#region Physics Materials
	public PhysicMaterial PuckMaterial;
	public PhysicMaterial IceMaterial;
	public PhysicMaterial PipeMaterial;
	public PhysicMaterial NetMaterial;
	public PhysicMaterial WallMaterial;
	public PhysicMaterial GoalieHelmetMaterial;
	public PhysicMaterial GoaliePadMaterial;
	public PhysicMaterial GoalieSkateMaterial;
	public PhysicMaterial GoalieStickMaterial;
	public PhysicMaterial WaterBottleMaterial;
	public PhysicMaterial IceBlockMaterial;

	/// <summary>
	/// Indexed by (int)MaterialType and filled in LoadScene, so GetMaterial needs LoadScene to have
	/// run first.
	/// </summary>
	static PhysicMaterial[] materials;

	public static PhysicMaterial GetMaterial(MaterialType type) {
		return materials[(int) type];
	}
	#endregion

	public readonly SoundPlayer SoundPlayer = new SoundPlayer();

	/// <summary>
	/// Valid only after LoadScene has copied Game.Events; before that it throws
	/// InvalidOperationException.
	/// </summary>
	public GameEvents Events {
		get {
			if (events == null) throw new InvalidOperationException("Events accessed before available");
			return events;
		}
	}

	private GameEvents events;
	/// <summary>
	/// Filled by AddAdditions and walked in order by every broadcast to additions.
	/// </summary>
	private List<GameSceneAdditions> additions = new List<GameSceneAdditions>();
	/// <summary>
	/// Frozen and resumed by PauseStateChanged through their speed.
	/// </summary>
	private List<Animator> pausableAnimators = new List<Animator>();
	#endregion

	public GameObject Overlay;
	public GameObject OverlayInstance { get; private set; }

	public GameType Type;
	public Game Game { get; private set; }
	Sprite[] PlayerLogos;
	UniformResourceScript[] uniformResources;
	GoalieResourceScript[] goalieResources;
	HomeTeamArenaResourcesScript homeTeamArenaResources;

	#region Loading other resources

	/// <summary>
	/// Returns null before LoadScene. Afterwards an entry stays null until its LoadTeamResources
	/// callback has filled it.
	/// </summary>
	public UniformResourceScript GetUniformResources(int playerIndex) {
		if (uniformResources == null) return null;
		return uniformResources[playerIndex];
	}

	/// <summary>
	/// Starts a load for a slot only while that slot is empty and returns the slot's current value.
	/// That value is null until the load callback has run, so callers may need to ask again. Only
	/// indices 0 and 1 exist.
	/// </summary>
	public GoalieResourceScript GetGoalieResources(int playerIndex) {
		if (Game == null) return null;
		if (goalieResources == null) goalieResources = new GoalieResourceScript[2];
		if (goalieResources[playerIndex] == null) {
			PrefabLoader.Load(Game.Players[playerIndex].Team.GoalieSceneName, (go) => {
				go = (GameObject) Object.Instantiate(go);
				if (!go) Debug.LogError("Unable to load goalie resources: " + Game.Players[playerIndex].Team.GoalieSceneName);
				goalieResources[playerIndex] = go.GetComponent<GoalieResourceScript>();
			});
		}
		return goalieResources[playerIndex];
	}

	/// <summary>
	/// Same lazy pattern as GetGoalieResources, for the home player's arena.
	/// </summary>
	public HomeTeamArenaResourcesScript HomeTeamArenaResources {
		get {
			if (Game == null) return null;
			if (homeTeamArenaResources == null) {
				PrefabLoader.Load(Game.Players[Game.HomePlayerIndex].Team.ArenaSceneName, (go) => {
					go = (GameObject) Object.Instantiate(go);
					if (!go) Debug.LogError("Unable to load arena resources: " + Game.Players[Game.HomePlayerIndex].Team.ArenaSceneName);
					homeTeamArenaResources = go.GetComponent<HomeTeamArenaResourcesScript>();
				});
			}

			return homeTeamArenaResources;
		}
	}


	/// <summary>
	/// Filled in LoadScene, either from userInfo or from the common resources fallback.
	/// </summary>
	public Sprite GetTeamLogo(int playerIndex) {
		return PlayerLogos[playerIndex];
	}
	#endregion

	/// <summary>
	/// Set while a reset is pending, so a second goal result cannot schedule another one.
	/// </summary>
	bool waitingForShotToFinish;
	public bool WaitingForShotToFinish {
		get { return waitingForShotToFinish; }
		set { waitingForShotToFinish = value; }
	}

	bool paused;
	/// <summary>
	/// Marks a Reset requested while paused; PauseStateChanged runs it after unpausing.
	/// </summary>
	bool ResetOnUnpause = false;

	/// <summary>
	/// Moves each holder's children under this scene's roots. It always takes child 0 because
	/// reparenting removes that child from the holder, which shrinks childCount until the loop
	/// stops.
	/// </summary>
	public void AddAdditions(GameSceneAdditions newAdditions) {
		{
			var holder = newAdditions.UiRoot;
			if (holder) {
				while (holder.childCount > 0) {
					holder.GetChild(0).parent = UiRoot;
				}
			}
		}
		{
			var holder = newAdditions.Root3D;
			if (holder) {
				while (holder.childCount > 0) {
					holder.GetChild(0).parent = Root3D;
				}
			}
		}

		additions.Add(newAdditions);
	}

	/// <summary>
	/// Returns the first registered addition of type T, or null if none matches.
	/// </summary>
	public T GetAdditions<T>() where T : GameSceneAdditions {
		foreach (var additions in additions) {
			if (additions is T) return additions as T;
		}

		return null;
	}

	public bool Paused { get { return paused; } }

	protected override string NotificationName {
		get {
			return GameSceneLoadedNotification;
		}
	}

	/// <summary>
	/// A Game passed as "GameInstance" takes precedence over building one from Type.
	/// </summary>
	public override void LoadScene(SaveGame game, Dictionary<string, object> userInfo) {
		base.LoadScene(game, userInfo);

		if (userInfo != null) Game = (Game) userInfo.Get("GameInstance", (object) null);

		if (Game == null) {
			// DailySmash and IceBlockSmash both build an IceBlockSmashGame and differ only in the
			// flag that is read back further down.
			switch (Type) {
			case GameType.Season:
				Game = new SeasonGame();
				break;
			case GameType.Tutorial:
				Game = new TutorialGame();
				break;
			case GameType.DailySmash: {
					var iceBlockSmashGame = new IceBlockSmashGame(game, false);
					Game = iceBlockSmashGame;
					break;
				}
			case GameType.Versus:
				Game = new VersusGame(game);
				break;
			case GameType.HardestShot:
				Game = new HardestShotGame(game);
				break;
			case GameType.Onslaught:
				Game = new OnslaughtGame(game);
				break;
			case GameType.Siege:
				Game = new SiegeGame(game);
				break;
			case GameType.BottleBash:
				Game = new BottleBashGame(game);
				break;
			case GameType.SharpShot:
				Game = new SharpShotGame(game);
				break;
			case GameType.Bullseye:
				Game = new BullseyeGame(game);
				break;
			case GameType.IceBlockSmash: {
					var iceBlockSmashGame = new IceBlockSmashGame(game, true);
					Game = iceBlockSmashGame;
					break;
				}
			}
		}

		// Cached here so the Events property stops throwing.
		events = Game.Events;

		// Common fields to pass in to additions, so they can get load notifications on their own
		var loadUserInfo = new Dictionary<string, object>() {
			{"GameSceneInstance", this},
			{GameSceneUserInfoKey, userInfo}
		}; 

		// Load additions for this game type.
		if (Game is SeasonGame) {
			// Type is reset from the game's runtime class, so a Game passed in through userInfo
			// ends up with a matching Type. Season, Tutorial and Versus games also load the
			// TargetSmash additions first.
			Type = GameType.Season;

			SceneLoadHelper.RunOnLoad("TargetSmashGameSceneAdditionsLoaded", SaveGame, loadUserInfo);
			PrefabLoader.Load("TargetSmashGameAdditions", (go) => {
				Object.Instantiate(go);
			});

			SceneLoadHelper.RunOnLoad("SeasonGameSceneAdditionsLoaded", SaveGame, loadUserInfo);
			PrefabLoader.Load("SeasonGameAdditions", (go) => {
				Object.Instantiate(go);
			});
		}
		else if (Game is TutorialGame) {
			Type = GameType.Tutorial;

			SceneLoadHelper.RunOnLoad("TargetSmashGameSceneAdditionsLoaded", SaveGame, loadUserInfo);
			PrefabLoader.Load("TargetSmashGameAdditions", (go) => {
				Object.Instantiate(go);
			});

			SceneLoadHelper.RunOnLoad("TutorialGameSceneAdditionsLoaded", SaveGame, loadUserInfo);
			PrefabLoader.Load("TutorialGameAdditions", (go) => {
				Object.Instantiate(go);
			});
		} else if (Game is VersusGame) {
			Type = GameType.Versus;

			SceneLoadHelper.RunOnLoad("TargetSmashGameSceneAdditionsLoaded", SaveGame, loadUserInfo);
			PrefabLoader.Load("TargetSmashGameAdditions", (go) => {
				Object.Instantiate(go);
			});

			SceneLoadHelper.RunOnLoad("VersusGameSceneLoaded", SaveGame, loadUserInfo);
			PrefabLoader.Load("VersusGameAdditions", (go) => {
				Object.Instantiate(go);
			});
		} else if (Game is IceBlockSmashGame) {
			// Maps the bonus flag back to the GameType it was built from.
			Type = ((IceBlockSmashGame) Game).isBonusGame ? GameType.IceBlockSmash : GameType.DailySmash;

			SceneLoadHelper.RunOnLoad("DailySmashGameSceneAdditionsLoaded", SaveGame, loadUserInfo);
			PrefabLoader.Load("IceBlockSmashGameAdditions", (go) => {
				Object.Instantiate(go);
			});
		} else if (Game is HardestShotGame) {
			Type = GameType.HardestShot;

			SceneLoadHelper.RunOnLoad("HardestShotGameSceneLoaded", SaveGame, loadUserInfo);
			PrefabLoader.Load("HardestShotGameAdditions", (go) => {
				Object.Instantiate(go);
			});
		} else if (Game is OnslaughtGame) {
			Type = GameType.Onslaught;

			SceneLoadHelper.RunOnLoad("OnslaughtGameSceneLoaded", SaveGame, loadUserInfo);
			PrefabLoader.Load("OnslaughtGameAdditions", (go) => {
				Object.Instantiate(go);
			});
		} else if (Game is SiegeGame) {
			Type = GameType.Siege;

			SceneLoadHelper.RunOnLoad("SiegeGameSceneLoaded", SaveGame, loadUserInfo);
			PrefabLoader.Load("SiegeGameAdditions", (go) => {
				Object.Instantiate(go);
			});
		} else if (Game is BottleBashGame) {
			Type = GameType.BottleBash;

			SceneLoadHelper.RunOnLoad("BottleBashGameSceneLoaded", SaveGame, loadUserInfo);
			PrefabLoader.Load("BottleBashGameAdditions", (go) => {
				Object.Instantiate(go);
			});
		} else if (Game is SharpShotGame) {
			Type = GameType.SharpShot;

			SceneLoadHelper.RunOnLoad("SharpShotGameSceneLoaded", SaveGame, loadUserInfo);
			PrefabLoader.Load("SharpShotGameAdditions", (go) => {
				Object.Instantiate(go);
			});
		} else if (Game is BullseyeGame) {
			Type = GameType.Bullseye;

			SceneLoadHelper.RunOnLoad("BullseyeGameSceneLoaded", SaveGame, loadUserInfo);
			PrefabLoader.Load("BullseyeGameAdditions", (go) => {
				Object.Instantiate(go);
			});
		} else {
			Debug.LogError("Invalid game instance type.");
		}

		// Load physics materials
		materials = new PhysicMaterial[Enum.GetValues(typeof(MaterialType)).Length];
		// The array is sized to the enum count, and each listed type gets its inspector material.
		// MaterialsModified then applies the configured values at once.
		materials[(int) MaterialType.Puck] = PuckMaterial;
		materials[(int) MaterialType.Ice] = IceMaterial;
		materials[(int) MaterialType.Pipe] = PipeMaterial;
		materials[(int) MaterialType.Net] = NetMaterial;
		materials[(int) MaterialType.Wall] = WallMaterial;
		materials[(int) MaterialType.GoalieHelmet] = GoalieHelmetMaterial;
		materials[(int) MaterialType.GoaliePad] = GoaliePadMaterial;
		materials[(int) MaterialType.GoalieSkate] = GoalieSkateMaterial;
		materials[(int) MaterialType.GoalieStick] = GoalieStickMaterial;
		materials[(int) MaterialType.WaterBottle] = WaterBottleMaterial;
		materials[(int) MaterialType.IceBlock] = IceBlockMaterial;
		MaterialsModified(null);

		var playerIndex = Game.HomePlayerIndex;
		var opponentIndex = Game.AwayPlayerIndex;

		// Load team logos
		PlayerLogos = new Sprite[2];
		// Logos missing from userInfo stay null and are filled by the fallback below.
		PlayerLogos[0] = userInfo.Get("PlayerLogo", (Sprite) null);
		PlayerLogos[1] = userInfo.Get("OpponentLogo", (Sprite) null);

		// Load team resources
		uniformResources = new UniformResourceScript[2];
		// With the away uniforms downloaded, the opponent wears its road uniform and falls back to
		// its home one. Otherwise it wears the home uniform directly. The player always wears the
		// home uniform.
		bool resourcesDownloaded = RemoteResourceDownloader.Instance.AreResourcesDownloaded(SceneClassificationInfo.Classifications.AwayUniforms);
		// Load player uniform
		LoadTeamResources(Game.Players[playerIndex].Team.HomeUniformSceneName, null, playerIndex);

		// Load opponent uniform
		var opponentTeam = Game.Players[opponentIndex].Team;
		if (resourcesDownloaded)
			LoadTeamResources(opponentTeam.RoadUniformSceneName, opponentTeam.HomeUniformSceneName, opponentIndex);
		else
			LoadTeamResources(opponentTeam.HomeUniformSceneName, null, opponentIndex);

		// Either logo being missing replaces both, looked up by each team's identifier in
		// TeamLogos.UILogos.
		if (PlayerLogos[0] == null || PlayerLogos[1] == null) {
			// Load logos from the resources bundle.
			Debug.LogWarning("Team Logo not passed in to game scene. Loading from common resources.");
			PrefabLoader.Load("CommonTeamResources", (obj) => {
				obj = (GameObject) Object.Instantiate(obj);
				var logos = obj.GetComponent<TeamLogos>();
				PlayerLogos[0] = logos.UILogos[Game.Players[0].Team.Identifier];
				PlayerLogos[1] = logos.UILogos[Game.Players[1].Team.Identifier];
			});
		}

		DistortionEffectRenderer.Initialize();
	}

	/// <summary>
	/// If the instance is missing or has no UniformResourceScript, it retries once with backupName.
	/// The retry passes null as the backup, so loading stops there.
	/// </summary>
	private void LoadTeamResources(string resourceName, string backupName, int index) {
		PrefabLoader.Load(resourceName, (obj) => {
			obj = (GameObject) Object.Instantiate(obj);
			if (obj == null || obj.GetComponent<UniformResourceScript>() == null) {
				if (backupName != null) {
					LoadTeamResources(backupName, null, index);
					return;
				}
			}
			uniformResources[index] = obj.GetComponent<UniformResourceScript>();
		});
	}

	#region Object lifecycle

	/// <summary>
	/// Dialog observers are added before base.Awake. The Events observers come only after
	/// LoadScene, since Events throws until a Game exists.
	/// </summary>
	protected override void Awake() {
		NotificationCenter.DefaultCenter.AddObserver(StartingOrStoppingMessages, "MessageQueueHasMessagesChanged", DialogQueue);
		NotificationCenter.DefaultCenter.AddObserver(DidDisplayMessage, "MessageQueueDidDisplayMessage", DialogQueue);

		base.Awake();

		if (Game == null) LoadScene(TelratraSaveManager.Instance.CurrentSaveGame, null);

		NotificationCenter.DefaultCenter.AddObserver(TrophyAwarded, "GameEventTrophyAwarded", Events);
		NotificationCenter.DefaultCenter.AddObserver(GameOver, "GameEventGameFinished", Events);
	}

	void OnDestroy() {
		// Removes every observer this controller registered, including the ones added in Start and
		// EndPregamePhase.
		NotificationCenter.DefaultCenter.RemoveObserver(this);
		// A dialog still queued when the scene goes (a game started from the design console over
		// the end dialog) would otherwise hold the next scene's queue behind it. It is set aside, not
		// cleared: its callbacks (a daily smash start dialog's goes to the main menu) belong to this scene.
		DialogQueue.Disabled = true;
	}

	protected virtual void Start () {
		NotificationCenter.DefaultCenter.AddObserver(MaterialsModified, "PhysicMaterialModified");
		NotificationCenter.DefaultCenter.AddObserver(ResetForGoalScored, "GameEventGoalScored", Events);
		NotificationCenter.DefaultCenter.AddObserver(ResetForGoalNotScored, "GameEventGoalNotScored", Events);
		NotificationCenter.DefaultCenter.AddObserver(PauseStateChanged, "PauseGame");
	}

	public void AddPausableAnimator(Animator pausableAnimator) {
		pausableAnimators.Add(pausableAnimator);
	}

	/// <summary>
	/// Animators are stopped with speed 0 and resumed with speed 1. A reset held back by Reset runs
	/// one frame later through RunLater and then clears the flag.
	/// </summary>
	void PauseStateChanged(Notification note) {
		paused = note.UserInfo.Get("PauseGameState", false);
		foreach (var anim in pausableAnimators) {
			anim.speed = paused ? 0 : 1;
		}
		if (!paused && ResetOnUnpause) {
			// Handle this calculation operation arbitrarily far into the next frame.
			ThreadingUtil.Instance.RunLater(() => {
				Reset(true);
				ResetOnUnpause = false;
			});
		}
	}

	/// <summary>
	/// Game.Update is skipped while paused. Escape triggers NavigateBack only while the HUD is
	/// inactive and SauronBehaviour allows it.
	/// </summary>
	protected override void Update() {
		if (!paused) {
			Game.Update();
		};

		if (!this.Hud.gameObject.activeInHierarchy && Input.GetKeyUp(KeyCode.Escape) && SauronBehaviour.EscapePressedCanContinue()) {
			this.SendMessage("NavigateBack", SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>
	/// Creates at most one overlay at a time.
	/// </summary>
	public void ShowOverlay() {
		if (OverlayInstance == null) {
			OverlayInstance = (GameObject) Object.Instantiate(Overlay);
		}
	}

	/// <summary>
	/// Plays "Dismiss" and drops the reference without destroying the object, so the next
	/// ShowOverlay creates a new instance.
	/// </summary>
	public void HideOverlay() {
		if (OverlayInstance != null) {
			OverlayInstance.GetComponent<Animator>().SetTrigger("Dismiss");
			OverlayInstance = null;
		}
	}

	public void EndPregamePhase() {
		// Subscribes before switching cameras so the intro's finish notification is not missed.
		// EndIntro re-posts it as CameraIntroFinishedNotification.
		NotificationCenter.DefaultCenter.AddObserver(EndIntro, "CameraAnimationFinished", GameCamera);
		GameCamera.SetCameraIndex(GameplayConfigurationConstants.IntroCamera, false);
	}
	void EndIntro(Notification note) {
		NotificationCenter.DefaultCenter.PostNotification(CameraIntroFinishedNotification, this);
	}

	#endregion

	#region Physics material defaults

	/// <summary>
	/// Copies friction and bounce settings from GameplayConfigurationConstants.Materials, indexed
	/// by (int)type, onto the material for each type. It then reassigns that material to every
	/// collider whose sharedMaterial is one of them. It runs from LoadScene and on each
	/// "PhysicMaterialModified".
	/// </summary>
	void MaterialsModified(Notification note)
	{
		// Modify physics materials.
		foreach (MaterialType type in (MaterialType[]) Enum.GetValues(typeof(MaterialType))) {
			var m = MaterialTypeMethods.GetMaterial(type);
			var serializedProps = GameplayConfigurationConstants.Instance.Materials[(int) type];
			m.dynamicFriction = serializedProps.DynamicFriction;
			m.staticFriction = serializedProps.StaticFriction;
			m.frictionCombine = serializedProps.FrictionCombine;
			m.bounciness = serializedProps.Bounciness;
			m.bounceCombine = serializedProps.BounceCombine;
		}

		// Ensure that all colliders are using the correct physics material.
		var colliders = FindObjectsOfType<Collider>();
		foreach (var collider in colliders) {
			foreach (MaterialType type in (MaterialType[]) Enum.GetValues(typeof(MaterialType))) {
				if (collider.sharedMaterial == MaterialTypeMethods.GetMaterial(type)) collider.material = MaterialTypeMethods.GetMaterial(type);
			}
		}
	}
	#endregion

	#region Resetting
	/// <summary>
	/// While paused, Reset only records that it is owed. After a shot it calls Game.ShotOver and
	/// returns to Aiming unless the period ended; a reset without a shot always returns to Aiming.
	/// The game is unpaused and reset only while the period continues.
	/// </summary>
	public void Reset(bool shotOver) {
		if (paused) {
			ResetOnUnpause = true;
			return;
		}
		if (shotOver) {
			Game.ShotOver();
			if (!Game.PeriodOver) {
				Game.GamePhase = GamePhase.Aiming;
			}
		} else {
			Game.GamePhase = GamePhase.Aiming;
		}
		if (!Game.PeriodOver)
		{
			Game.Paused = false;
			Game.Reset();
		}
	}

	public void Shoot(ShotType shotType) {
		if (!Game.PeriodOver) {
			// Passes the puck's current speed, the magnitude of its Rigidbody velocity.
			Game.Shoot(shotType, Puck.GetComponent<Rigidbody>().velocity.magnitude);
		}
	}

	/// <summary>
	/// Delay in seconds before FinishShotThenReset after a goal.
	/// </summary>
	float resetTime = 0.25f;
	public float ResetTime {
		get {
			return resetTime;
		}
		set {
			resetTime = value;
		}
	}

	float resetTimeMissed = 0.5f;
	public float ResetTimeMissed {
		get {
			return resetTimeMissed;
		}
		set {
			resetTimeMissed = value;
		}
	}

	/// <summary>
	/// When the clock is nearly out, the delay is extended. For example, with ResetTime 0.25 and
	/// TimeLeft 0.2, the reset waits 1.0 seconds.
	/// </summary>
	void ResetForGoalScored(Notification note) {
		if (!WaitingForShotToFinish) {
			WaitingForShotToFinish = true;
			var resetTime = ResetTime;
			if (Game.TimeLeft <= resetTime) resetTime += 0.75f;
			Invoke("FinishShotThenReset", resetTime);
		}
	}

	void ResetForGoalNotScored(Notification note) {
		if (!WaitingForShotToFinish) {
			WaitingForShotToFinish = true;
			Invoke("FinishShotThenReset", resetTimeMissed);
		}
	}

	/// <summary>
	/// Called by name through Invoke. It clears the guard before resetting so the next shot can
	/// schedule again.
	/// </summary>
	protected virtual void FinishShotThenReset() {
		WaitingForShotToFinish = false;
		Reset(true);
	}
	#endregion

	public virtual void SkipAnimations() {
	}

	/// <summary>
	/// Hiding mutes the main camera's AudioListener, pauses the crowd, passes the flag to every
	/// addition and disables the dialog queue. The overlay is hidden too, and showing it again
	/// plays its "Skip" trigger.
	/// </summary>
	public override bool MainContentHidden {
		get {
			return base.MainContentHidden;
		}
		set {
			UnityEngine.Camera.main.GetComponent<AudioListener>().enabled = !value;
			CrowdSounds.Paused = value;
			base.MainContentHidden = value;
			additions.ForEach((addition) => {
				addition.MainContentHidden = value;
			});
			DialogQueue.Disabled = value;
			if (OverlayInstance != null) {
				OverlayInstance.SetActive(!value);
				if (!value) {
					OverlayInstance.GetComponent<Animator>().SetTrigger("Skip");
				}
			}

		}
	}

	/// <summary>
	/// Asks each addition in registration order and stops at the first one that handles the back
	/// press.
	/// </summary>
	public override void NavigateBack() {
		// Allow navigating back for game additions, stop when one does. 

		// For example, the pause scene blocks the back navigation.
		foreach (var addition in additions) {
			if (addition.HandleNavigateBack()) break;
		}
	}
}
