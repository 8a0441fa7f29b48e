/*
 * Holds a reference to one prefab GameObject.
 */
using UnityEngine;

public class PrefabHoldingScript : MonoBehaviour
{
    public GameObject Prefab;
}
