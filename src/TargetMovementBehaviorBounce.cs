/*
 * Keeps a target bouncing inside the goal opening. Start places it at a random point at the goal's
 * x with a random diagonal velocity. Update moves it each unpaused frame and, whenever it leaves
 * the opening, gives that axis a fresh random speed.
 */
using UnityEngine;





using Rebar;


using Rebar.Util;





public class TargetMovementBehaviorBounce : TargetMovementBehavior 

{

  public float MinSpeed = .1f;





  public float MaxSpeed = .3f;



  private Vector3 position;
  private Vector3 velocity;
  private Bounds bounds;

  private void Start()
  {
    bounds = GetTargetBounds();

    var goalLocation = Controller.ArenaConstants.GoalLocation;
    var goalSize = Controller.ArenaConstants.GoalSize;

    var x = goalLocation.x;
    // The bounds offsets keep the target's whole extent inside the opening; goalSize.x spans z.
    var y0 = 0 - bounds.min.y;
    var y1 = goalSize.y - bounds.max.y;
    var z0 = goalLocation.z - goalSize.x*.5f - bounds.min.z;
    var z1 = goalLocation.z + goalSize.x*.5f - bounds.max.z;

    Position = position = new Vector3(x, Random.Range(y0, y1), Random.Range(z0, z1));

	// Random.Range(0, 2) returns 0 or 1, picking a sign for each axis; x speed stays 0.
	velocity = new Vector3(0, (Random.Range(0, 2) > 0 ? -1 : 1) * Random.Range(MinSpeed, MaxSpeed), (Random.Range(0, 2) > 0 ? -1 : 1) * Random.Range(MinSpeed, MaxSpeed));
  }



  private void Update()
  {
    if (Controller.Paused) return;



    var goalLocation = Controller.ArenaConstants.GoalLocation;
    var goalSize = Controller.ArenaConstants.GoalSize;

    var limitMinY = 0 - bounds.min.y;
    var limitMaxY = goalSize.y - bounds.max.y;
    var limitMinZ = goalLocation.z - goalSize.x*.5f - bounds.min.z;
    var limitMaxZ = goalLocation.z + goalSize.x*.5f - bounds.max.z;

    position += velocity * Time.deltaTime * GlobalSpeed;
    // Clamps, then picks a speed pointing back inward: y at 1.05 past a limit of 1.0 becomes 1.0,
    // moving down.
    if (position.y < limitMinY)
    {
      position.y = limitMinY;
      velocity.y = Random.Range(MinSpeed, MaxSpeed);
    }
    else if (position.y > limitMaxY)
    {
      position.y = limitMaxY;
      velocity.y = -Random.Range(MinSpeed, MaxSpeed);
    }

    if (position.z < limitMinZ)
    {
      position.z = limitMinZ;
      velocity.z = Random.Range(MinSpeed, MaxSpeed);
    }
    else if (position.z > limitMaxZ)
    {
      position.z = limitMaxZ;
      velocity.z = -Random.Range(MinSpeed, MaxSpeed);
    }

    Position = position;
  }

 




  protected override void Configure(TargetMovement targetMovementDefinition)

  {

    // Defaults match the field initialisers.
    MinSpeed = targetMovementDefinition.Properties.Get("minSpeed", .1f);

    MaxSpeed = targetMovementDefinition.Properties.Get("maxSpeed", .3f);

  }





}
