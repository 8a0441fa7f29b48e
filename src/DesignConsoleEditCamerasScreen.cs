/*
 * Three design-console screens edit one camera's entry in
 * GameplayConfigurationConstants.Instance.CameraSettings in place. The rotation screen binds
 * sliders to the look-at-target rotation module. Its Set Target button pushes a target screen that
 * edits that module's CameraTargetModule. The zoom screen binds a single field-of-view slider.
 * Each slider callback captures the module object read at construction and writes straight into
 * it, so changes reach the shared configuration as the slider moves.
 */
using System;
using Rebar;

public class DesignConsoleEditCameraRotationScreen : DesignConsoleScreen
{
    private int cameraIndex;
    public DesignConsoleEditCameraRotationScreen(int cameraIndex)
        : base("Edit " + DesignConsoleEditCameraScreen.GetCameraName(cameraIndex) + " rotation")
    {
        this.cameraIndex = cameraIndex;

        // The cast requires this camera's rotation module to be a
        // CameraRotationModuleLookAtTarget; any other module type makes the constructor throw
        // InvalidCastException.
        CameraSettings settings       = GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex];
        CameraRotationModuleLookAtTarget rotation = (CameraRotationModuleLookAtTarget)settings.Rotation;


        AddButton("Set Target", SetTarget);
        AddSlider("Target Screen X", -1f, 1f, rotation.TargetOnScreenLocation.x,
            delegate(float f) { rotation.TargetOnScreenLocation.x = f; });
        AddSlider("Target Screen Y", -1f, 1f, rotation.TargetOnScreenLocation.y,
            delegate(float f) { rotation.TargetOnScreenLocation.y = f; });
        // The slider value arrives as a float and the cast truncates toward zero, so 12.9 would
        // store 12.
        AddIntSlider("Shake Range", 0, 60, rotation.ShakeRange,
            delegate(float f) { rotation.ShakeRange = (int)f; });
        AddIntSlider("Shake Speed Per Frame", 0, 10, rotation.ShakeSpeed,
            delegate(float f) { rotation.ShakeSpeed = (int)f; });
        AddIntSlider("Shake Rotations Before Stopping", 0, 30, rotation.ShakeRotationsBeforeStopping,
            delegate(float f) { rotation.ShakeRotationsBeforeStopping = (int)f; });
    }

    private void SetTarget(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        // The module is looked up again at click time, so the target screen edits whatever
        // rotation module the camera holds when the button is pressed, with the same cast
        // requirement as the constructor.
        CameraSettings settings       = GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex];
        CameraRotationModuleLookAtTarget rotation = (CameraRotationModuleLookAtTarget)settings.Rotation;

        var screen = new DesignConsoleEditCameraTargetScreen(
            rotation.Target, delegate(CameraTargetModule m) { rotation.Target = m; }
            );
        parameters.Displayer.PushScreen(screen);
    }
}

public class DesignConsoleEditCameraTargetScreen : DesignConsoleScreen
{
    public DesignConsoleEditCameraTargetScreen(CameraTargetModule toEdit, AssignNewCameraTarget toAssign)
        : base("Edit Target")
    {
        // The grid index is cast straight to TargetObject. Since Enum.GetNames lists names in
        // value order, this matches only when the enum's values are consecutive from zero.
        AddSelectionGrid("Target", (int)toEdit.SimpleTarget, Enum.GetNames(typeof(CameraTargetModule.TargetObject)),
            delegate(int i) { toEdit.SimpleTarget = (CameraTargetModule.TargetObject)i; }, 3);
        AddSlider("Offset X", -30f, 30f, toEdit.TargetOffset.x,
            delegate(float f) { toEdit.TargetOffset.x = f; });
        AddSlider("Offset Y", -30f, 30f, toEdit.TargetOffset.y,
            delegate(float f) { toEdit.TargetOffset.y = f; });
        AddSlider("Offset Z", -30f, 30f, toEdit.TargetOffset.z,
            delegate(float f) { toEdit.TargetOffset.z = f; });
    }

    public delegate void AssignNewCameraTarget(CameraTargetModule newModule);
}

public class DesignConsoleEditCameraZoomScreen : DesignConsoleScreen
{
    public DesignConsoleEditCameraZoomScreen(int cameraIndex)
        : base("Edit " + DesignConsoleEditCameraScreen.GetCameraName(cameraIndex) + " zoom")
    {
        CameraSettings settings       = GameplayConfigurationConstants.Instance.CameraSettings[cameraIndex];
        // The cast requires a CameraZoomModuleFixed zoom module; the slider keeps the field of
        // view between 1 and 179 degrees.
        CameraZoomModuleFixed zoom = (CameraZoomModuleFixed)settings.Zoom;
        AddSlider("Field of View", 1f, 179f, zoom.FieldOfViewDegrees,
            delegate(float f) { zoom.FieldOfViewDegrees = f; });
    }
}
