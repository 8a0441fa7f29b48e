using UnityEngine;

public class DisableOnStart : MonoBehaviour {

	// Use this for initialization
	void Start () {
        // The object switches itself off on its first frame, after its own Awake has run.
        gameObject.SetActive(false);
	}
}
