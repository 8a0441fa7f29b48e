/*
 * Gathers per-shot facts for target smash: which target styles were hit, whether the puck touched
 * goalie or water bottle materials, and whether it passed between the goalie's legs. Target hit
 * notifications feed a list, and CheckGoalie tracks the puck while the goalie is active.
 * FillInUserInfoDictionary publishes the results, and Reset clears them for the next shot.
 */
using UnityEngine;


using System.Collections.Generic;


using Rebar.Util;





using Rebar;







public class TargetSmashPuckAnalyzer : GoalPuckAnalyzer 
{
  protected override GameSceneAdditions GameSceneAdditions { get { return AdditionsController; } }

  /// <summary>
  /// Bitmask tested against the puck's touched-material flags.
  /// </summary>
  private const int GoalieMaterialsMask = 480;

  public GameObject Goalie;



  private List<TargetStyle> brokeTargets;

  [System.Serializable]

  public struct TestPoint
  {

    public Transform    Transform;

    public Vector3      Offset;

    /// <summary>
    /// Offset is added in world axes, not rotated with the transform.
    /// </summary>
    public Vector3 Point
    {
      get
      {
        return Transform.position + Offset;
      }
    }

  }



  public TestPoint GoalieLeftFoot;

  public TestPoint GoalieRightFoot;

  public TestPoint[] GoalieLegLoop;

  private bool wentThroughGoaliesLegs;

  public bool TouchedIcedTarget;



  private bool touchedGoalie;

  private bool touchedWaterBottle;



  private bool goalieDetSet;

  private bool lastGoalieLineDetBelow0;

  public bool DetectedPassGoalie;

  public Vector3 BeforePassingGoaliePuckPosition;

  public Vector3 PassingGoalieIntersectionPosition;

  public Vector3 AfterPassingGoaliePuckPosition;



  public bool[] LegLoopSegmentSigns;







  protected override void Start()

  {

    base.Start();

    NotificationCenter.DefaultCenter.AddObserver ((note) => BrokeTarget(note), "GameEventTargetHit", Controller.Events);
    brokeTargets = new List<TargetStyle>();

    LegLoopSegmentSigns = new bool[GoalieLegLoop.Length];



  }



  #region In game event handlers

  private void BrokeTarget(Notification note)

  {

    TargetInstance target = (TargetInstance)note.UserInfo["target"];

    // One entry per hit, so duplicates are kept.
    brokeTargets.Add (target.Target.Type.Style);

  }



  private void CheckForPuckPassingBetweenGoaliesLegs (Vector3 puckPosition)

  {

    var a = GoalieLeftFoot.Point;

    var b = GoalieRightFoot.Point;

    var a2 = new Vector2(a.x, a.z);

    var b2 = new Vector2(b.x, b.z);

    var puck2 = new Vector2(puckPosition.x, puckPosition.z);



    var v1 = puck2 - a2;

    var v2 = b2 - a2;

    // 2D cross product of the puck and the foot line on the ice plane; its sign tells which side
    // of the line through the feet the puck is on.
    var xp = v1.x * v2.y - v1.y * v2.x;



    bool goalieLineDetBelow0 = xp < 0;

    // The first check only records the side, so a crossing needs a later change.
    if (!goalieDetSet)

    {

      goalieDetSet = true;

      lastGoalieLineDetBelow0 = goalieLineDetBelow0;

    }

    else if (goalieLineDetBelow0 != lastGoalieLineDetBelow0)

    {

      lastGoalieLineDetBelow0 = goalieLineDetBelow0;



      // Intersects the foot line with the puck's movement since the last position. When no
      // intersection comes back, nothing else is recorded, though the new side is kept.
      var intersection = VectorUtilities.FindIntersection (a2, b2, puck2, new Vector2(lastPuckPosition.x, lastPuckPosition.z));

      if (intersection.HasValue)

      {

        DetectedPassGoalie = true;

        BeforePassingGoaliePuckPosition = lastPuckPosition;

        AfterPassingGoaliePuckPosition = puckPosition;

        var v = intersection.Value;

        float ratio;

        // Interpolates height along the axis the puck moved most, so a tiny span does not skew the
        // ratio: x from 0 to 2 with the intersection at 0.5 gives 0.25.
        if (Mathf.Abs(lastPuckPosition.x - puck2.x) > Mathf.Abs(lastPuckPosition.z - puck2.y))

        {

          ratio = Mathf.InverseLerp(lastPuckPosition.x, puck2.x, v.x);

        }

        else

        {

          ratio = Mathf.InverseLerp(lastPuckPosition.z, puck2.y, v.y);

        }

        var intersection3d = new Vector3(v.x, Mathf.Lerp (lastPuckPosition.y, puckPosition.y, ratio), v.y);

        PassingGoalieIntersectionPosition = intersection3d;





        var origin = a2;

        var unitPoint = b2 - a2;

        // A point one unit from a along the foot line.
        unitPoint = unitPoint.normalized + a2;

        var intersectionRot = ProjectOnLineAboveIce(intersection3d, origin, unitPoint);

        // Starting from the last loop point makes the walk cover the closing edge; GoalieLegLoop
        // needs at least one point.
        var previousRot = ProjectOnLineAboveIce(GoalieLegLoop[GoalieLegLoop.Length-1].Point, origin, unitPoint);

        bool same = true;

        bool allSame = true;

        for (int i=0; i< GoalieLegLoop.Length; i++)

        {

          var currentRot = ProjectOnLineAboveIce(GoalieLegLoop[i].Point, origin, unitPoint);

          var toIntersection = intersectionRot - previousRot;

          var segment = currentRot - previousRot;



          // Gives the side of this edge the intersection is on. Matching signs on every edge put
          // the point inside the loop when the loop is convex.
          bool positiveSign = toIntersection.x * segment.y - segment.x * toIntersection.y < 0;



          LegLoopSegmentSigns[i] = positiveSign;



          if (i == 0)

          {

            same = positiveSign;

          }

          else if (same != positiveSign)

          {

            allSame = false;

          }



          previousRot = currentRot;

        }

        // Each crossing overwrites the result, so the latest one decides.
        wentThroughGoaliesLegs = allSame;



      }



    }

  }



  private void FillInTouchedGoalie()

  {

    touchedGoalie = (Controller.PuckCollisions.PuckTouched & GoalieMaterialsMask) != 0;

    touchedWaterBottle = Controller.PuckCollisions.GetPuckTouched(MaterialType.WaterBottle);

  }

  #endregion



  protected override void CheckGoalie()

  {

    if (Goalie.activeInHierarchy)

    {

      var puckPosition = Controller.Puck.GetComponent<Rigidbody>().position;



      CheckForPuckPassingBetweenGoaliesLegs(puckPosition);

    }

  }



  protected override void FillInUserInfoDictionary(Dictionary<string, object> userInfo)

  {

    base.FillInUserInfoDictionary(userInfo);

    FillInTouchedGoalie();

    userInfo.Put("TouchedGoalie", touchedGoalie);

    userInfo.Put("TouchedWaterBottle", touchedWaterBottle);

    userInfo.Put("TouchedIcedTarget", TouchedIcedTarget);



    userInfo.Put ("BrokeTargets", brokeTargets);



    userInfo.Put ("WentThroughGoaliesLegs", wentThroughGoaliesLegs);

  }

  protected override void Reset ()

  {

    base.Reset();

    touchedGoalie = false;

    touchedWaterBottle = false;

    TouchedIcedTarget = false;

    // Resetting goalieDetSet makes the next shot record its side again instead of comparing with
    // the last shot's.
    brokeTargets.Clear();



    goalieDetSet = false;

    wentThroughGoaliesLegs = false;





  }

}
