/*
 * Shows the targets of a target-smash round and the score popups they produce. A target-added
 * event instantiates the prefab for the target's style and keys it by target instance. A hit or
 * kill destroys and forgets that object, and a hit also queues a popup showing points, time or
 * currency on the shared GoalEffectQueue. A goal queues a count-up to the current multiplier
 * unless a points target has been hit. Hitting a points target cancels a pending goal popup, and
 * reset clears both pieces of state.
 */
using System.Collections.Generic;
using Rebar.Util;
using UnityEngine;

public class GoalTargetDisplayer : MonoBehaviour
{
    /// <summary>
    /// Vertical lift above a target, or above the goal point, where popups appear.
    /// </summary>
    private const float PointsSpawnHieghtOffset = 2.5f;

    public TargetSmashGameSceneAdditions Controller;

    public GameObject[] TargetPrefabs;

    public Font TextEffectPreloadFont;

    public GameObject GoalEffectPrefab;

    public GoalEffectQueue Queue;

    /// <summary>
    /// Only targets still on screen have entries; a hit or kill removes them.
    /// </summary>
    private Dictionary<TargetInstance, GameObject> displayers = new Dictionary<TargetInstance, GameObject>();
    /// <summary>
    /// True once a target with a nonzero points value has been hit since the last reset.
    /// </summary>
    private bool hitPointTargets;

    private GoalEffectSpawner goalEffectSpawner;

    private void Start()
    {
        NotificationCenter.DefaultCenter.AddObserver(TargetAdded, "GameEventTargetAdded", Controller.Controller.Events, false);
        NotificationCenter.DefaultCenter.AddObserver(TargetHit, "GameEventTargetHit", Controller.Controller.Events, false);
        NotificationCenter.DefaultCenter.AddObserver(GoalScored, "GameEventGoalScored", Controller.Controller.Events, false);
        NotificationCenter.DefaultCenter.AddObserver(TargetKill, "GameEventTargetKilled", Controller.Controller.Events, false);
        NotificationCenter.DefaultCenter.AddObserver(Reset, "GameEventReset", Controller.Controller.Events, false);    
    }

    void Update()
    {
        // Keeps the characters the popups use rendered into the dynamic font texture at popup
        // sizes, scaled by the asset bundle scale.
        TextEffectPreloadFont.RequestCharactersInTexture("GOAL", (int)(100 * LocalAssetBundleLoader.DefaultAssetBundleScale));
        TextEffectPreloadFont.RequestCharactersInTexture("+-:0123456789", (int)(180 * LocalAssetBundleLoader.DefaultAssetBundleScale));
    }

    private void TargetAdded(Notification note)
    {
        TargetInstance target = (TargetInstance)note.UserInfo["target"];
        // The style's enum value indexes TargetPrefabs, so the array order must follow the enum.
        GameObject alreadyInstantiated = GameObject.Instantiate(TargetPrefabs[(int)target.Target.Type.Style]) as GameObject;
        displayers[target] = alreadyInstantiated;
        alreadyInstantiated.transform.SetParent(transform);

        TargetBehavior behavior = alreadyInstantiated.GetComponent<TargetBehavior>();
        if (behavior == null)
        {
            Debug.LogError("No target behavior for target " + 
                TargetPrefabs[ (int)target.Target.Type.Style] + " (" +
                target.Target.Type.Style + "). This won't work properly.");
            // The object stays in the map and under this transform, so a later hit or kill still
            // destroys it.
            return;
        }
        behavior.Controller = Controller;
        behavior.Target = target;

        TargetMovementBehavior.Create(alreadyInstantiated, target, Controller);
    }
    
    private void TargetHit(Notification note)
    {
        TargetInstance target = (TargetInstance)note.UserInfo["target"];
        GameObject pointsObject = displayers.Get<GameObject, TargetInstance, GameObject>(target, null);
        if (pointsObject != null)
        {
            TargetBehavior behavior = pointsObject.GetComponent<TargetBehavior>();
            if (behavior != null)
            {
                if (behavior.ScoreEffectPrefab)
                {
                    // With a sign argument this formats to that sign followed by a literal "{0}",
                    // e.g. "+{0}", which then serves as the count-up format.
                    string formatString = "{0}{{0}}";
                    
                    int pointsValue = 0;
                    int finalValue = 0;
                    bool dontCountUp = false;

                    int power = target.Target.Type.GetValue(Controller.TargetSmashGame.CurrentShotPower);
                    if (power != 0)
                    {
                        pointsValue = power;
                        if (!hitPointTargets)
                        {
                            hitPointTargets = true;
                            pointsValue += 1; // IMPORTANT:: THIS IS +1 CAUSE THE TARGETSMASH GAME HAS NOT REGISTERED THIS POINT YET!!!
                        }

                        // A pending goal popup is destroyed and dequeued, so only this popup
                        // shows.
                        if (goalEffectSpawner != null)
                        {
                            goalEffectSpawner.Destroy();
                            Queue.Remove(goalEffectSpawner);
                            goalEffectSpawner = null;
                        }

                        // Example: power 3 on the first hit gives 4, and with multiplier 2 the
                        // popup counts from 4 to 8.
                        finalValue = pointsValue * Controller.TargetSmashGame.CurrentMultiplier;
                    }

                    float timeValue = target.Target.Type.TimeValue;
                    if (timeValue != 0)
                    {
                        // A time value overrides points and disables the count-up. Example: 5
                        // formats as "+:05".
                        pointsValue = Mathf.RoundToInt(timeValue);
                        formatString = "{0}:{1:D2}";
                        dontCountUp = true;
                    }

                    int currencyValue = (int)target.Target.Type.BasicCurrencyValue;
                    // Currency is checked last, so it overrides both. Example: 10 formats as
                    // "+10".
                    if (currencyValue > 0)
                    {
                        formatString = "{0}{1}";
                        pointsValue = currencyValue;
                        dontCountUp = true;
                    }

                    Vector3 position = pointsObject.transform.position;
                    position.y += PointsSpawnHieghtOffset;
                    
                    if (dontCountUp)
                    {
                        // Negative values get no "+" because the number carries its own minus
                        // sign.
                        Queue.QueueTextEffect(Controller.Controller, behavior.ScoreEffectPrefab, position, string.Format(formatString, (pointsValue >= 0 ? "+" : string.Empty), pointsValue));
                    }
                    else
                    {
                        // If neither power nor time nor currency applied, both values are 0 and
                        // the count-up runs from 0 to 0.
                        Queue.QueueTextEffect(Controller.Controller, behavior.ScoreEffectPrefab, position, string.Format(formatString, (pointsValue >= 0 ? "+" : string.Empty), pointsValue), pointsValue, finalValue);
                    }
                }
            }
            else
            {
                Debug.Log("No target info");
            }

            // Runs whether or not a behavior was found, so the hit target always leaves the scene.
            GameObject.Destroy(pointsObject);
            displayers.Remove(target);
        }
    }

    private void TargetKill(Notification note)
    {
        TargetInstance target = (TargetInstance)note.UserInfo["target"];
        GameObject pointsObject = displayers.Get<GameObject, TargetInstance, GameObject>(target, null);
        if (pointsObject != null)
        {
            GameObject.Destroy(pointsObject);
            displayers.Remove(target);
        }
    }

    public Vector3 TargetPosition(TargetInstance target)
    {
        GameObject targetObject = displayers.Get<GameObject, TargetInstance, GameObject>(target, null);
        if (targetObject != null)
        {
            return targetObject.transform.position;
        }
        else
        {
            // A target with no displayed object yields the origin.
            return Vector3.zero;
        }
    }

    private void GoalScored(Notification note)
    {
        Vector2 locationInGoal = (Vector2) note.UserInfo["LocationInGoal"];
        Vector2 goalSize = Controller.Controller.ArenaConstants.GoalSize;
        Vector3 goalLocation = Controller.Controller.ArenaConstants.GoalLocation;
        // Turns the normalised goal location back into world space. Example: (0.75, 0.5) with size
        // (2, 1) gives z +0.5 and y 0.5 + 2.5 = 3.0 above GoalLocation.
        Vector3 location = goalLocation + new Vector3(0f, locationInGoal.y * goalSize.y + PointsSpawnHieghtOffset, (locationInGoal.x - 0.5f) * goalSize.x);
        if (!hitPointTargets)
        {
            // The popup counts from 1 to the multiplier. The spawner is kept so a later points hit
            // can cancel it.
            goalEffectSpawner = Queue.QueueTextEffect(Controller.Controller, GoalEffectPrefab, location, "+{0}", 1, Controller.TargetSmashGame.CurrentMultiplier);
        }
    }

    private void Reset(Notification note)
    {
        hitPointTargets = false;
        // Drops only the reference; an entry still queued keeps playing.
        goalEffectSpawner = null;
    }
}
