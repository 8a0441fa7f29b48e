/*
 * Component exposing a public PrefabHoldingScript array, assignable in Unity's Inspector.
 */
using UnityEngine;

public class PrefabCollection : MonoBehaviour {
    public PrefabHoldingScript[] PrefabHolders;
}
