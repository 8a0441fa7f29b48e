/*
 * Places a target at a random fixed spot. Configure picks it inside a box around a configured or
 * default centre, and Start applies the stored position.
 */
using UnityEngine;





using Rebar;


using Rebar.Util;





public class TargetMovementBehaviorFixed : TargetMovementBehavior 

{

  private Vector3 position;



  private void Start()

  {

    Position = position;



  }





  protected override void Configure(TargetMovement targetMovementDefinition)

  {

    Vector3 center;

    Bounds bounds = GetTargetBounds();



    var centerText = targetMovementDefinition.Properties.Get("center", string.Empty);

    if (!centerText.TryParse(out center))

    {

      center = new Vector3(0, 0.5f);

    }



    Vector3 size;

    var sizeText = targetMovementDefinition.Properties.Get("size", string.Empty);

    if (!sizeText.TryParse(out size))

    {

      size = Controller.ArenaConstants.GoalSize;

    }



    // Shrinks the box by the target's extent. Size (3, 2, 0) with bounds z 0.5 and y 0.4 becomes
    // (2.5, 1.6, 0), then (0, 1.6, 2.5) after the swap.
    size.x = Mathf.Max(size.x - bounds.size.z, 0);

    size.y = Mathf.Max(size.y - bounds.size.y, 0);

    SwapXZ(ref size);



    center = ConvertPoint(center);



    position = center + new Vector3(Random.Range(size.x * -.5f, size.x * .5f), 

                                    Random.Range(size.y * -.5f, size.y * .5f),

                                    Random.Range(size.z * -.5f, size.z * .5f));









  }



  private void SwapXZ (ref Vector3 v)

  {

    var temp = v.x;

    v.x = v.z;

    v.z = temp;

  }



}
