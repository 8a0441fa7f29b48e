/*
 * Spawns a spark where the puck hits a pipe, listening to puck collision events and ignoring every
 * other material.
 */
using System.Collections;
using System.Collections.Generic;
using Rebar.Util;
using UnityEngine;

public class GoalPostSparkCreator : MonoBehaviour
{
    public GameSceneController Controller;
    public GameObject SparkPrefab;

    private void Start()
    {
        NotificationCenter.DefaultCenter.AddObserver(CreateSparks, "GameEventPuckCollision", Controller.Events, false);
    }

    private void CreateSparks(Notification note)
    {
        IDictionary<string, object> userInfo = note.UserInfo;
        // The note must carry "collisionType" and "contact" with these types; otherwise the lookup
        // or cast throws.
        MaterialType type = (MaterialType) userInfo["collisionType"];
        if (type == MaterialType.Pipe)
        {
            ContactPoint contact = (ContactPoint)userInfo["contact"];
            Vector3 point = contact.point;
            Vector3 normal = contact.normal;
            // LookRotation turns the spark's forward axis along the contact normal.
            Instantiate(SparkPrefab, point, Quaternion.LookRotation(normal));
        }
    }
}
