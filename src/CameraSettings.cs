/*
 * Bundles one position, one rotation and one zoom module, or an animation module in their place.
 * When Animation is set, the three modules are bypassed in every method, and Animation is started
 * on both transition and reset.
 */
using UnityEngine;

[System.Serializable]
public class CameraSettings
{
    public CameraPositionModule Position;
    public CameraRotationModule Rotation;
    public CameraZoomModule Zoom;
    public CameraAnimationModule Animation;

    public CameraSettings()
    {
        // The default is a chase camera looking at its target with a fixed 60 degree zoom, and no
        // animation.
        Position = new CameraPositionModuleChase();
        Rotation = new CameraRotationModuleLookAtTarget();
        Zoom = new CameraZoomModuleFixed();
    }

    public CameraSettings(CameraPositionModule position, CameraRotationModule rotation, CameraZoomModule zoom)
    {
        Position = position;
        Rotation = rotation;
        Zoom = zoom;
    }

    public CameraSettings(CameraAnimationModule animation)
    {
        // This leaves the three modules null; every method checks Animation first, so they are
        // never touched.
        Animation = animation;
    }

    public void TransitionFrom(GameSceneController controller, Camera camera, CameraSettings oldSettings)
    {
        // Each module receives its counterpart from the old settings. The camera's Animator is
        // disabled so it stops driving the transform; the camera must carry an Animator component.
        if (oldSettings != null && Animation == null)
        {
            Position.TransitionFrom(controller, camera, oldSettings.Position);
            Rotation.TransitionFrom(controller, camera, oldSettings.Rotation);
            Zoom.TransitionFrom(controller, camera, oldSettings.Zoom);
            DisableAnimator(camera);
        }
        if(Animation != null)
        {
            Animation.Start(controller, camera);
        }
    }

    public void Reset(GameSceneController controller, Camera camera)
    {
        if (Animation == null)
        {
            Position.Reset(controller, camera);
            Rotation.Reset(controller, camera);
            Zoom.Reset(controller, camera);
            DisableAnimator(camera);
        }
        else
        {
            Animation.Start(controller, camera);
        }
    }
    private void DisableAnimator(Camera camera)
    {
        Animator animator = camera.GetComponent<Animator>();
        animator.enabled = false;
    }

    public void UpdateAndChangeCamera(GameSceneController controller, Camera camera, Vector3 lastTargetHit = default(Vector3))
    {
        if (Animation == null)
        {
            // All three modules refresh their targets before any of them moves. Look runs after
            // Move so it aims from the new position.
            Position.Update(controller, camera, lastTargetHit);
            Rotation.Update(controller, camera, lastTargetHit);
            Zoom.Update(controller, camera);
        
            Position.Move(controller, camera);
            Rotation.Look(controller, camera);
            Zoom.Zoom(controller, camera);
        }
    }
}
