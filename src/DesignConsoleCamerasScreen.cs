
/// <summary>
/// Builds a "Cameras" console screen with one button per gameplay camera scene type. Each button
/// stores its SceneType as an int context, and EditCamera opens an edit screen for that scene type.
/// </summary>
public class DesignConsoleCamerasScreen : DesignConsoleScreen
{
    public DesignConsoleCamerasScreen() : base("Cameras")
    {
        AddButton("Pre-Game Camera", EditCamera, (int)CameraController.SceneType.Gameplay_PreGame);
        AddButton("Intro Camera", EditCamera, (int)CameraController.SceneType.Gameplay_Intro);
        AddButton("Main Camera", EditCamera, (int)CameraController.SceneType.Gameplay);
        AddButton("Main Camera After Shooting", EditCamera, (int)CameraController.SceneType.Gameplay_Shot);
        AddButton("Game Over Camera", EditCamera, (int)CameraController.SceneType.Gameplay_GameOver);
        AddButton("Water Bottle Hit Camera", EditCamera, (int)CameraController.SceneType.Gameplay_WaterBottleHit);
    }

    private void EditCamera(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        // The button's Context holds the SceneType int given to AddButton, so it is cast back to
        // int for the edit screen.
        parameters.Displayer.PushScreen(new DesignConsoleEditCameraScreen((int)parameters.Context));
    }
}
