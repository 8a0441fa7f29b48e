/*
 * Runs an integration test checking that each target type can be broken by the puck without the
 * puck bouncing back. Start loads GameScene with a TutorialGame and prebuilt plays. Update then
 * polls GameSceneSetupComplete until the scene controller is found and the tutorial additions are
 * removed; after that, during the aiming phase, it spawns one play per target type and feeds one
 * simulated swipe step per frame. HandleTargetAdded and EnsureTargetBroken are notification
 * callbacks that set Flags fields, which Update reads on later frames, and FixedUpdate records the
 * puck position they compare against. The test passes when the broken-target count equals the
 * number of target types.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Rebar;
using Rebar.Ui;
using Rebar.Util;
using System.Linq;
using Rebar.Analytics;

public class TargetBreakIntegrationTest : MonoBehaviour
{

    /// <summary>
    /// Hand-off flags shared by Update, GenerateNextTouchEvent and the notification callbacks,
    /// which communicate with each other only through these fields across frames.
    /// </summary>
    class Flags
    {
        public bool RegisteredTestAsObserver;
        public bool RemovedTutorialAdditions;
        public bool SetupComplete;
        public bool ProceedToNextPlay;
        public bool TargetAddedAndObserved;
        public bool TargetDoesNotCountToCompletePlay;
        public bool BeginGeneratingTouch;
        public bool EndGeneratingTouch;
        public bool AttemptingHit;
        public bool CurrentTargetBroken;
    }

    Flags TestFlags;
    GameSceneController gameSceneController;
    /// <summary>
    /// Index of the next targetPlays entry to spawn; once it reaches the count, the next proceed
    /// runs the pass/fail check instead.
    /// </summary>
    int nextPlayIndex;
    List<ActivePlay> targetPlays;
    ActivePlay streakPlay;

    // Touch simulation variables
    Vector2 previousPosition;
    Vector2 startSwipe;
    Vector2 endSwipeMiss;
    Vector2 endSwipeHit;
    ConcreteTouch currentTouch;
    float time;
    Vector3 lastPuckPosition;
    /// <summary>
    /// Incremented by EnsureTargetBroken for each break where the puck's x did not grow, then
    /// compared with the number of target types at the end.
    /// </summary>
    int brokenTargetCount;

    private SaveGame GenerateEmptySaveGame()
    {
        GameData gameData = new GameData();
        PreferencesData preferencesData = new PreferencesData();
        Rebar.Saving.IdentityData identityData = new Rebar.Saving.IdentityData();
        MergedTransactionData transactionData = new MergedTransactionData();
        return new SaveGame(gameData, preferencesData, identityData, transactionData);
    }

    private Dictionary<string, object> GenerateUserInfo(Game game)
    {
        Dictionary<string, object> userInfo = new Dictionary<string, object>();
        userInfo["GameInstance"] = game;
        return userInfo;
    }

    private void GenerateTargetPlays()
    {
        List<ActivePlay> plays = new List<ActivePlay>();
        var belvaren = Belvaren.Instance;
        List<TargetType> targetTypes = belvaren.TargetTypes;
        int streakLength = new PeriodStats().StreakLengthForPuckToStartOnFire;
        // Each target play lasts streakLength + 1. A streak length of 3 gives a duration of 4, and
        // with 5 target types the streak play below gets (3 + 1) * 5 = 20.
        Dictionary<string, object> properties = new Dictionary<string, object>
        {
            {"disableWithShield", false},
            {"requireFire", false},
            {"duration", streakLength+1}
        };
        
        // Add a series of hits for each target type which won't generate any more puck hits off the board
        for (int i = 0; i < targetTypes.Count; i++) {
            // The same properties dictionary is reused for every play, so both lists are
            // reassigned at the top of each pass; this drops entries added in the previous pass.
            properties["movementIDs"] = new List<object>{0};
            properties["targetIDs"] = new List<object>{i};
            // The loop index serves as both the play identifier and the target id.
            Play play = Play.CreatePlay(i, properties, belvaren);
            // If the play we created doesn't count towards play completion, add a play prop that will make it count
            if (!play.Targets.ToList().ElementAt(0).Type.CountsTowardPlayCompletion) {
                (properties["targetIDs"] as List<object>).Add(0);
                (properties["movementIDs"] as List<object>).Add(6);
                play = Play.CreatePlay(i, properties, belvaren);
            }
            ActivePlay targetPlay = new ActivePlay(play, false);
            plays.Add(targetPlay);
        }
        targetPlays = plays;

        // Create a play that will guarantee the puck is on fire after first hit so we don't generate a touch on the streak spawned by the tutorial
        properties["duration"] = (streakLength + 1) * targetTypes.Count;
        properties["movementIDs"] = new List<object>{ 21 };
        properties["targetIDs"] = new List<object>{ 0 };
        // Uses targetTypes.Count + 1 as its identifier, outside the 0..Count-1 range taken by the
        // target plays.
        Play play1 = Play.CreatePlay(targetTypes.Count + 1, properties, belvaren);
        streakPlay = new ActivePlay(play1, false);
    }

    void Start()
    {
        Debug.LogWarning("Remove NullReferenceException expectation when it is no longer needed!");
        IntegrationTestHelper.DontDestroyTestRunner();
        IntegrationTestHelper.DontDestroyTestObject("Tests");

        // Noop analytics
        Rebar.Analytics.Analytics.SetAnalytics(new Rebar.Analytics.NullAnalytics());

        // Make like Belvaren manager and initialize self
        Belvaren.Initialize();
        TestFlags = new Flags();
        // Swipes start at (0,-6). A hit swipe runs straight up to (0,-2), while a miss swipe veers
        // left to (-4,-2).
        startSwipe = new Vector2(0, -6);
        endSwipeMiss = new Vector2(-4, -2);
        endSwipeHit = new Vector2(0, -2);

        GenerateTargetPlays();

        // Tutorial Game will force a targeted play, we want to manually input game info to force targets
        TutorialGame game = new TutorialGame();
        game.ManualShotOverHandling = false;

        SaveGame saveGame = GenerateEmptySaveGame();
        Dictionary<string, object> userInfo = GenerateUserInfo(game);

        SceneLoadHelper.LoadWithBusyIndicator("GameScene", "GameSceneLoaded", saveGame, userInfo);
    }

    /// <summary>
    /// Polled every frame from Update, it returns false until setup finishes. The first call only
    /// locates the GameSceneController, so observer registration happens on a later frame. Once
    /// SetupComplete is set, later calls return true at once.
    /// </summary>
    bool GameSceneSetupComplete()
    {
        if (TestFlags.SetupComplete) {
            return TestFlags.SetupComplete;
        }
        if (gameSceneController == null) {
            gameSceneController = FindObjectOfType<GameSceneController>();
        }
        else {
            if (!TestFlags.RegisteredTestAsObserver) {
                // Register for target added events sent by the scene controller's game events
                NotificationCenter.DefaultCenter.AddObserver(HandleTargetAdded, "GameEventTargetAdded", gameSceneController.Events, false);
                TestFlags.RegisteredTestAsObserver = true;
            }
            if (!TestFlags.RemovedTutorialAdditions) {
                // Retried every frame until the tutorial's added object exists. When found, it is
                // destroyed, shooting is re-enabled, a period is started and the streak play is
                // spawned.
                GameObject gameSceneAdditions = GameObject.Find("TutorialGameAdditions(Clone)");
                if (gameSceneAdditions != null) {
                    Destroy(gameSceneAdditions);
                    TestFlags.RemovedTutorialAdditions = true;
                    gameSceneController.ShootControls.InteractionEnabled = true;
                    // We're forcing the correct Active Play in here
                    gameSceneController.Game.PrepareForNextPeriod();
                    gameSceneController.Game.StartPeriod();
                    ((TutorialGame)gameSceneController.Game).ManuallySpawnPlay(streakPlay);
                }
            }
            if (TestFlags.RegisteredTestAsObserver && TestFlags.RemovedTutorialAdditions) {
                // ProceedToNextPlay is raised here so that the first target play spawns on the
                // next aiming frame.
                TestFlags.SetupComplete = true;
                TestFlags.ProceedToNextPlay = true;
                return TestFlags.SetupComplete;
            }
        }
        return false;
    }

    void GenerateNextTouchEvent()
    {
        if (TestFlags.BeginGeneratingTouch) {
            // A new swipe always restarts at time 0.
            time = 0.0f;
        }
        TouchDispatcher dispatcher = FindObjectOfType<TouchDispatcher>();
        if (dispatcher) {
            // Swipe in steps of 0.1 from (0,-6) to (-4,-2) or (0,-2)
            if (time <= 1f) {
                Vector2 pos;
                if (TestFlags.AttemptingHit) {
                    pos = Vector2.Lerp(startSwipe, endSwipeHit, time);
                }
                else {
                    pos = Vector2.Lerp(startSwipe, endSwipeMiss, time);
                }
                // Swipe events would correspond to TouchPhase.Moved.  The first is signified with TouchPhase.Began and last is TouchPhase.Ended
                TouchPhase phase;
                if (TestFlags.BeginGeneratingTouch) {
                    phase = TouchPhase.Began;
                    TestFlags.BeginGeneratingTouch = false;
                }
                else if (time == 1f) {
                    phase = TouchPhase.Ended;
                }
                else {
                    phase = TouchPhase.Moved;
                }
                TouchEvent e = new TouchEvent(dispatcher, phase);
                ConcreteTouch[] touches = new ConcreteTouch[1];
                // A single ConcreteTouch is created on first use and reused for every later swipe.
                if (currentTouch == null) {
                    Vector2 origin = new Vector2(0, 0);
                    currentTouch = new ConcreteTouch(phase, origin, origin, origin);
                }
                // A Began event uses its own position as the previous one, so no movement is
                // reported on the first step.
                if (phase != TouchPhase.Began) {
                    currentTouch.Update(phase, pos, previousPosition, new Vector2(0, 0));
                } else {
                    currentTouch.Update(phase, pos, pos, new Vector2(0, 0));
                }
                currentTouch.TouchedControl = gameSceneController.ShootControls;
                touches[0] = currentTouch;
                gameSceneController.ShootControls.TouchEvent(e, touches);
                previousPosition = pos;
                time = Mathf.Round((time + 0.1f) * 10f) / 10f;   // whole tenths, so the last step is exactly 1
            } else {
                // The call after the 1.0 step ends the swipe; while the target is still observed,
                // Update turns EndGeneratingTouch into a fresh BeginGeneratingTouch.
                TestFlags.EndGeneratingTouch = true;
                time = 0f;
            }
        } else {
            Debug.LogError("Cannot simulate touches. TouchDispatcher does not exist on scene.");
        }
    }

    void Update()
    {
        // Block update until test is set up
        if (GameSceneSetupComplete() && gameSceneController.Game.GamePhase == GamePhase.Aiming) {
            TutorialGame tut = (TutorialGame)gameSceneController.Game;
            // Spawn a fresh instance of next target type
            if (TestFlags.ProceedToNextPlay && nextPlayIndex < targetPlays.Count) {
                TestFlags.ProceedToNextPlay = false;
                TestFlags.CurrentTargetBroken = false;
                tut.ManuallySpawnPlay(targetPlays[nextPlayIndex++]);
            } else if (TestFlags.ProceedToNextPlay) {
                // Validate that test was successful
                if (brokenTargetCount != Belvaren.Instance.TargetTypes.Count) {
                    Debug.LogError("Number of broken targets does not match expected value.  Check console output for inconsistencies.");
                    IntegrationTest.Fail();
                } else {
                    IntegrationTest.Pass();
                }
            }
            if (TestFlags.TargetAddedAndObserved) {
                if (TestFlags.EndGeneratingTouch) {
                    TestFlags.EndGeneratingTouch = false;
                    TestFlags.BeginGeneratingTouch = true;
                }
                // The hit-or-miss choice is made only at the start of a swipe: the miss path is
                // used while the puck is not on fire, and the straight hit path once it is.
                if (!tut.IsPuckOnFire && TestFlags.BeginGeneratingTouch) {
                    TestFlags.AttemptingHit = false;
                } else if (tut.IsPuckOnFire && TestFlags.BeginGeneratingTouch) {
                    TestFlags.AttemptingHit = true;
                }
                GenerateNextTouchEvent();
            }
            // When the broken target was flagged as not counting toward play completion, all plays
            // are killed and the streak play is respawned before the next target play.
            if (TestFlags.CurrentTargetBroken) {
                if (TestFlags.TargetDoesNotCountToCompletePlay) {
                    tut.KillAllPlays();
                    tut.ManuallySpawnPlay(streakPlay);
                }
                TestFlags.ProceedToNextPlay = true;
            }
        }   
    }

    public void HandleTargetAdded(Notification note)
    {
        // Only targets whose movement center is the string "0,0,0" are treated as under test. A
        // target at "-1,0,0" only gets a respawn observer, and any other target is ignored.
        TargetInstance target = (TargetInstance)note.UserInfo["target"];
        // Register for death notification from Target Model
        if (target.Target.Movement.Properties["center"] as string == "0,0,0") {
            // Observes break notifications from this target instance only and routes them to
            // EnsureTargetBroken.
            NotificationCenter.DefaultCenter.AddObserver(EnsureTargetBroken, "TargetInstanceBroken", target, false);
            Debug.Log("Target under test: " + target.Target.ToString());
            if (!target.Target.Type.CountsTowardPlayCompletion) {
                TestFlags.TargetDoesNotCountToCompletePlay = true;
            }
            TestFlags.TargetAddedAndObserved = true;
            // Marking the target observed and starting a new swipe lets Update begin sending
            // touches on its next aiming frame.
            TestFlags.BeginGeneratingTouch = true;
        }
        else if (target.Target.Movement.Properties["center"] as string == "-1,0,0")
        {
            // Respawn the streak target when it breaks
            NotificationCenter.DefaultCenter.AddObserver(ReplaceStreakTarget, "TargetInstanceBroken", target, false);
        }
    }

    /// <summary>
    /// Spawns streakPlay again whenever an observed streak target breaks, so that the streak target
    /// comes back.
    /// </summary>
    public void ReplaceStreakTarget(Notification note)
    {
        ((TutorialGame)gameSceneController.Game).ManuallySpawnPlay(streakPlay);
    }

    /// <summary>
    /// After setup, records the puck's Rigidbody position at each physics step, giving
    /// EnsureTargetBroken the last position before a break.
    /// </summary>
    void FixedUpdate()
    {
        if (TestFlags.SetupComplete) {
            // Track puck position
            lastPuckPosition = gameSceneController.Puck.GetComponent<Rigidbody>().position;
        }
    }

    /// <summary>
    /// Fails the test if the puck's x is now larger than at the last physics step. Otherwise it
    /// counts the break, clears the observed flag and sets CurrentTargetBroken so that Update moves
    /// on.
    /// </summary>
    public void EnsureTargetBroken(Notification note)
    {
        // Incredibly hacky way to make sure the puck didn't reflect
        if (gameSceneController.Puck.GetComponent<Rigidbody>().position.x > lastPuckPosition.x) {
            Debug.LogError("Puck reflected off a broken target!");
            IntegrationTest.Fail();
        } else {
            brokenTargetCount++;
            // Setup for next target
            TestFlags.TargetAddedAndObserved = false;
            TestFlags.CurrentTargetBroken = true;
            Debug.Log("Target broken successfully! (" + ((TargetInstance)note.Sender).Target.ToString() + ")");
        }
    }
}
