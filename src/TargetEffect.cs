/*
 * Base for effects placed in a screen space centred on zero: it converts a world Origin through
 * the game camera and clamps the result so an effect of Width by Height stays visible.
 * TargetHitEffect only carries impact data.
 */
using UnityEngine;




using Rebar;




public class TargetEffect : MonoBehaviour

{

  public GameSceneController Controller;

  public Vector3 Origin { get; set; }

  public float Width = 2;

  public float Height = 2;



  private Camera gameCamera;


  protected Camera GameCamera
  {
    get 
    {
      if (gameCamera == null)
      {
        gameCamera = Controller.GameCamera.GetComponent<Camera>();
      }
      return gameCamera;
    }
  }


  protected Vector3 OriginOnScreen
  {
    get
    {
      return WorldToScreen(Origin);
    }
  }



  protected Vector3 WorldToScreen(Vector3 world)
  {
    var mainCamera = Camera.main;



    var size = mainCamera.orthographicSize;
    var screen = GameCamera.WorldToScreenPoint(world);
    // Width in the same units as size, keeping the screen's aspect: 1920x1080 with size 5 gives
    // about 8.89.
    var width = Screen.width * size / (float)Screen.height;


    // The screen centre maps to (0, 0) and the right edge to +width/2.
    screen.x = (screen.x/Screen.width - 0.5f) * width;
    screen.y = (screen.y/Screen.height - 0.5f) * size;
    screen.z = 0;

    // Clamp the effect onscreen
    var widthLimit = (width - Width) * .5f;
    var heightLimit = (size - Height) * .5f;
    // The negated test also sends NaN to the upper limit.
    if (!(screen.x < widthLimit))
    {
      screen.x = widthLimit;
    }
    else if (screen.x < -widthLimit)
    {
      screen.x = -widthLimit;
    }
    if (!(screen.y < heightLimit))
    {
      screen.y = heightLimit;
    }
    else if (screen.y < -heightLimit)
    {
      screen.y = -heightLimit;
    }

    return screen;
  }
}




public class TargetHitEffect : MonoBehaviour
{
  public GameSceneController Controller;

  public Vector3 ImpactPoint;
  public Vector3 Velocity;
}
