using UnityEngine;

/// <summary>
/// Locks an object's transform to a rotation
/// </summary>
public class LockRotation : MonoBehaviour
{
    /// <summary>
    /// Reapplied every frame so it overrides any rotation from parents or animation.
    /// </summary>
    public Quaternion rotation;

    private void Update ()
    {
        transform.rotation = rotation;
    }
}
