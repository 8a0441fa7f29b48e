/*
 * Hands its GameObject to ScenePrefabLoader.Loaded as soon as it awakes.
 */
using UnityEngine;

public class ScenePrefab : MonoBehaviour
{
    void Awake()
    {
        ScenePrefabLoader.Loaded(gameObject);
    }
}
