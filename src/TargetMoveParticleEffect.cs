/*
 * Moves the effect from its origin's clamped screen position to Destination over Duration seconds,
 * easing in, then destroys itself.
 */
using UnityEngine;




using Rebar;






public class TargetMoveParticleEffect : TargetEffect

{

  public float               Duration = 1;

  public Vector2             Destination;



  private float              elapsed;



  private void Update()

  {

    var origin = OriginOnScreen;

    var destination = Destination;



    elapsed += Time.deltaTime;



    var t = elapsed / Duration;

    // Squaring t starts slow and speeds up.
    transform.position = Vector3.Lerp(origin, destination, t * t);

    if (t >= 1)

    {

      Destroy(gameObject);

    }

  }

}
