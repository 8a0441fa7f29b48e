/*
 * Rotation strategies for the camera. The abstract base supplies empty hooks for refreshing
 * targets, applying rotation, handing over state and shaking. LookAtTarget aims the camera at a
 * target, then rotates it further so the target sits at a chosen screen position, and it can add a
 * decaying roll shake on top.
 */
using UnityEngine;

[System.Serializable]
public abstract class CameraRotationModule
{
    protected CameraRotationModule()
    {
    }

    public virtual void Update(GameSceneController controller, Camera camera, Vector3 lastTargetHit = default(Vector3))
    {
    }

    public virtual void Look(GameSceneController controller, Camera camera)
    {
    }

    public virtual void TransitionFrom(GameSceneController controller, Camera camera, CameraRotationModule previous)
    {
    }
    public virtual void Reset(GameSceneController controller, Camera camera)
    {
    }
    public virtual void Shake()
    {
    }
}

[System.Serializable]
public class CameraRotationModuleLookAtTarget : CameraRotationModule
{
    /// <summary>
    /// Each component scales half the field of view on its axis; a value of 1 turns the view by
    /// half the FOV.
    /// </summary>
    public SerializableVector2 TargetOnScreenLocation;
    public CameraTargetModule Target;
    public int ShakeRange;
    public int ShakeSpeed;
    public int ShakeRotationsBeforeStopping;
    /// <summary>
    /// Remaining passes through level roll. Shake sets it, and Look runs ShakeCamera while it is
    /// positive.
    /// </summary>
    int ShakeRotationCounter;
    public bool RotationDisabled;
    
    public CameraRotationModuleLookAtTarget() : this(new CameraTargetModule(), Vector2.zero, 4, 2, 4, false)
    {
    }
    public CameraRotationModuleLookAtTarget(CameraTargetModule target, Vector2 targetOnScreenLocation, int shakeRange = 4, int shakeSpeed = 2, int shakeRotationsBeforeStopping = 4, bool rotationDisabled = false)
    {
        Target = target;
        TargetOnScreenLocation = targetOnScreenLocation;
        ShakeRange = shakeRange;
        ShakeSpeed = shakeSpeed;
        ShakeRotationsBeforeStopping = shakeRotationsBeforeStopping;
        RotationDisabled = rotationDisabled;
    }

    public override void Update(GameSceneController controller, Camera camera, Vector3 lastTargetHit = default(Vector3))
    {
        Target.Update(controller, lastTargetHit);
    }
    
    public override void Look(GameSceneController controller, Camera camera)
    {
        if(!RotationDisabled)
        {
            // Rotate the camera so that it is always pointing at the target location
            Vector3 targetLocation = Target.Target - camera.transform.position;
            Quaternion rotation = Quaternion.LookRotation(targetLocation);

            float fov = camera.fieldOfView;

            // Rotate the camera by the appropriate amount to move the point to the desired vertical screen location
            float vertical = fov * 0.5f * TargetOnScreenLocation.y;
            // The swaps turn the look vector (x, y, z) into (z, 0, -x), a horizontal axis
            // perpendicular to it; rotating around that axis changes pitch.
            Vector3 axis = targetLocation;
            axis.y = axis.x;
            axis.x = axis.z;
            axis.z = -axis.y;
            axis.y = 0;
            rotation = Quaternion.AngleAxis(vertical, axis) * rotation;

            // Rotate the camera by the appropriate amount to move the point to the desired horizontal screen location
            float horizontal = fov * camera.aspect * 0.5f * TargetOnScreenLocation.x;
            rotation = Quaternion.AngleAxis(horizontal, Vector3.up) * rotation;
            camera.transform.rotation = rotation;
        }

        if (ShakeRotationCounter > 0)
        {
            ShakeCamera(camera);
        }
    }
    public override void Shake()
    {
        ShakeRotationCounter = ShakeRotationsBeforeStopping;
    }

    private void ShakeCamera(Camera camera)
    {
        // eulerAngles reports 0 to 360, so roll above ShakeRange is shifted into the negative
        // range; 358 becomes -2.
        float z = camera.transform.rotation.eulerAngles.z;
        if (z > ShakeRange)
        {
            z -= 360;
        }
        // The next roll is predicted, and the direction flips once it would pass plus or minus
        // ShakeRange.
        z += ShakeSpeed;
        if (z > ShakeRange)
        {
            ShakeSpeed *= -1;
        }
        else if (z < -1 * ShakeRange)
        {
            ShakeSpeed *= -1;
        }
        // Each time the predicted roll lands exactly on 0, one pass is counted off.
        if (z == 0)
        {
            ShakeRotationCounter--;
        }
        if (ShakeRotationCounter > 0)
        {
            // Applies the step as a roll around the camera's own forward axis.
            camera.transform.Rotate(0, 0, ShakeSpeed);
        }
    }
}
