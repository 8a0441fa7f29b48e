/*
 * Plays goal and target score popups one after another instead of all at once. Callers add a
 * GoalEffectSpawner through one of the Queue methods. Each frame, Update spawns the head entry if
 * it has not spawned yet, adds time to its age, and drops it once its display slot has passed,
 * carrying leftover frame time to the next entry. The slot shrinks as the queue grows, so a
 * backlog drains faster. Remove pulls an entry out early, and the spawner's Destroy tears down
 * whatever it created.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds everything needed to create one effect later; the queue drives age and spawned.
/// </summary>
public class GoalEffectSpawner
{
    public float age;
    public bool spawned;

    private GoalTargetDisplayer displayer;
    private GameObject prefab;
    private Vector3 position;
    private Action<TargetEffect> configure;
    private GameObject rootSpawnedObject;
    private GameSceneController Controller;

    public GoalEffectSpawner(GameSceneController controller, GameObject prefab, Vector3 position, Action<TargetEffect> configure)
    {
        Controller = controller;
        this.prefab = prefab;
        this.position = position;
        this.configure = configure;
    }

    public void Spawn()
    {
        spawned = true;

        GameObject spawnedObject = GameObject.Instantiate(prefab) as GameObject;
        // The instance goes under a new holder object, so Destroy removes both with one call.
        rootSpawnedObject = new GameObject("Target points display holder");
        spawnedObject.transform.SetParent(rootSpawnedObject.transform);
        TargetEffect effect = spawnedObject.GetComponent<TargetEffect>();
        effect.Controller = Controller;
        effect.Origin = position;
        if (configure != null)
        {
            configure(effect);
        }
    }

    public void Destroy()
    {
        // Does nothing before Spawn has run, because the holder is still unset.
        if (rootSpawnedObject)
        {
            GameObject.Destroy(rootSpawnedObject);
        }
    }
}

public class GoalEffectQueue : MonoBehaviour
{
    const float TimeBetweenSpawn = 0.75f;

    private List<GoalEffectSpawner> queue = new List<GoalEffectSpawner>();

    void Update()
    {
        // Starts as this frame's time; after a removal it becomes the overshoot, so the next entry
        // receives only the remainder.
        float timeLeft = Time.deltaTime;

        while (queue.Count > 0)
        {
            if (!queue[0].spawned)
            {
                queue[0].Spawn();
            }
            queue[0].age += timeLeft;

            float timeNeeded = TimeBetweenSpawn;
            int count = queue.Count;
            if (count > 2)
            {
                // The queue length is read again on every loop pass. Example: with 4 entries the
                // slot is 0.75 * 0.5^2 = 0.1875 s; with 1 or 2 entries it stays 0.75 s.
                timeNeeded *= Mathf.Pow(0.5f, count - 2);
            }

            if (queue[0].age > timeNeeded)
            {
                // Example: age 0.8 against 0.75 credits 0.05 s to the next entry. Removal only
                // dequeues; the spawned objects stay in the scene.
                timeLeft = queue[0].age - timeNeeded;
                queue.RemoveAt(0);
            }
            else
            {
                break;
            }
        }
    }

    public void Remove(GoalEffectSpawner spawner)
    {
        queue.Remove(spawner);
    }

    public GoalEffectSpawner QueueEffect(GameSceneController controller, GameObject prefab, Vector3 position, Action<TargetEffect> configure)
    {
        GoalEffectSpawner newSpawner = new GoalEffectSpawner(controller, prefab, position, configure);
        queue.Add(newSpawner);
        return newSpawner;
    }

    public GoalEffectSpawner QueueTextEffect(GameSceneController controller, GameObject prefab, Vector3 position, string text)
    {
        GoalEffectSpawner newSpawner = new GoalEffectSpawner(controller, prefab, position, (TargetEffect effect) =>
        {
            // Throws InvalidCastException if the prefab's TargetEffect is not a TargetTextEffect.
            TargetTextEffect newEffect = (TargetTextEffect)effect;
            newEffect.Text = text;
        });
        queue.Add(newSpawner);
        return newSpawner;
    }

    public GoalEffectSpawner QueueTextEffect(GameSceneController controller, GameObject prefab, Vector3 position, string format, int initialValue, int finalValue)
    {
        GoalEffectSpawner newSpawner = new GoalEffectSpawner(controller, prefab, position, (TargetEffect effect)=>
                                                             {
            TargetTextEffect newEffect = (TargetTextEffect)effect;
            // The effect counts from initialValue up to finalValue, rendered through format.
            newEffect.PlayCountUpAnimation(format, initialValue, finalValue);
        });
        queue.Add(newSpawner);
        return newSpawner;
    }
}
