/*
 * The base zoom module has only no-op hooks. The fixed variant writes a constant field of view, 60
 * degrees by default.
 */
using UnityEngine;

[System.Serializable]
public class CameraZoomModule
{
    public CameraZoomModule()
    {
    }

    public virtual void Update(GameSceneController controller, Camera camera)
    {
    }

    public virtual void Zoom(GameSceneController controller, Camera camera)
    {
    }

    public virtual void TransitionFrom(GameSceneController controller, Camera camera, CameraZoomModule previous)
    {
    }
    public virtual void Reset(GameSceneController controller, Camera camera)
    {
    }
}

[System.Serializable]
public class CameraZoomModuleFixed : CameraZoomModule
{
    public float FieldOfViewDegrees;
    public CameraZoomModuleFixed() : this(60)
    {
    }
    public CameraZoomModuleFixed(float degrees)
    {
        FieldOfViewDegrees = degrees;
    }
    
    public override void Zoom(GameSceneController controller, Camera camera)
    {
        // Reapplied on every Zoom call, which overrides any other change to fieldOfView.
        camera.fieldOfView = FieldOfViewDegrees;
    }
}
