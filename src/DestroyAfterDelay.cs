using UnityEngine;

public class DestroyAfterDelay : MonoBehaviour {

	public float TimeToDestruction;
	
	// Update is called once per frame
	void Update () {
		// An initial value of zero or less destroys the object on its first Update.
		TimeToDestruction -= Time.deltaTime;
		if (TimeToDestruction <= 0) {
			Destroy(gameObject);
		}
	}
}
