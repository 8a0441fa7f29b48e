using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A class that rotates the gameobject continuously it is attached to.
/// </summary>
public class Spinner : MonoBehaviour
{
    public float speed;
	// Use this for initialization
	void Start() {}
	
	// Update is called once per frame
	void Update ()
	{
	    // With speed 90, the object turns 90 degrees about Z each second, whatever the frame rate.
	    transform.Rotate(new Vector3(0, 0, Time.deltaTime * speed));
	}
}
