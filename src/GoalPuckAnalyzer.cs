/*
 * Decides whether a shot at the goal went in and reports either Scored or GoalNotScored to the
 * game. CrossedGoalLine, overriding the base analyzer, either reports a goal or records how far
 * the puck missed by. Update reports a miss early when the puck's path makes a goal very unlikely,
 * and otherwise when the puck comes to rest. outcomeDetermined keeps one shot from being reported
 * twice, and every report carries whether the puck touched a pipe.
 */
using UnityEngine;
using System.Collections.Generic;
using Rebar.Util;

public class GoalPuckAnalyzer : PuckAnalyzer
{
    public GameSceneAdditions AdditionsController;

    private bool touchedPipe;

    protected override GameSceneAdditions GameSceneAdditions
    {
        get
        {
            return AdditionsController;
        }
    }

    void Update()
    {
        // While paused, neither check runs and nothing is reported.
        if (Controller.Paused)
        {
            return;
        }

        if (!outcomeDetermined) // if a "it probably isn't going in" determination has not been made
        {
            bool probablyNotGoingIn = IsItVeryUnlikelyThatThePuckWillGoInTheGoal();
            if (probablyNotGoingIn)
            {
                outcomeDetermined = true;
                Vector3 finalPuckLocation = EstimateFinalPuckLocation();
                Dictionary<string, object> userInfo = new Dictionary<string, object>()
                {
                    { "FinalPuckLocation", finalPuckLocation },
                    { "MaxHeight", EstimateMaxHeight() },
                    { "Shot", true }
                };

                FillInUserInfoDictionary(userInfo);

                // missedBy is still zero if the puck never crossed the goal line, so
                // EstimateMissedBy gets a chance to fill it in.
                if (missedBy.sqrMagnitude == 0f)
                {
                    EstimateMissedBy();
                }

                // A zero vector means no miss distance is known, so the key is left out.
                if (missedBy.sqrMagnitude > 0f)
                {
                    userInfo.Add("MissedBy", missedBy);
                }

                Vector3 backWallIntersection = EstimatePositionOfPuckOnBackWall();
                // A zero position is treated as no back-wall hit.
                if (backWallIntersection.sqrMagnitude > 0f)
                {
                    userInfo.Add("BackWallIntersection", backWallIntersection);
                }

                AdditionsController.Controller.Game.GoalNotScored(userInfo);
            }
        }

        if (!goalScoredOrPuckStopped)
        {
            Vector3 velocity = Controller.Puck.GetComponent<Rigidbody>().velocity;
            // Each axis is compared with Approximately, so a puck that is only nearly motionless
            // counts as stopped.
            if (Mathf.Approximately(velocity.x, 0f) && Mathf.Approximately(velocity.y, 0f) && Mathf.Approximately(velocity.z, 0f))
            {
                if (!outcomeDetermined)
                {
                    outcomeDetermined = true;
                    Dictionary<string, object> userInfo = new Dictionary<string, object>()
                    {
                        { "FinalPuckLocation", Controller.Puck.transform.position },
                        { "MaxHeight", EstimateMaxHeight() },
                        { "Shot", true }
                    };

                    FillInUserInfoDictionary(userInfo);

                    // This path does not call EstimateMissedBy, so MissedBy appears only if an
                    // earlier goal-line crossing recorded it.
                    if (missedBy.sqrMagnitude > 0f)
                    {
                        userInfo.Add("MissedBy", missedBy);
                    }

                    AdditionsController.Controller.Game.GoalNotScored(userInfo);
                }
                // Set even when the outcome was already reported, so the stop check ends for this
                // shot.
                goalScoredOrPuckStopped = true;
            }
        }
    }

    protected override void CrossedGoalLine()
    {
        Vector3 goalLocation = Controller.ArenaConstants.GoalLocation;
        Vector3 puckLocation = Controller.Puck.GetComponent<Rigidbody>().position;
        // InverseLerp on x finds how far through the last step the puck reached the goal plane.
        // Example: last x 1.0, current x 0.6, goal x 0.8 gives 0.5, the midpoint.
        float percentInBetweenPosition = Mathf.InverseLerp(lastPuckPosition.x, puckLocation.x, goalLocation.x);
        Vector3 positionBetween = Vector3.Lerp(lastPuckPosition, puckLocation, percentInBetweenPosition);
        Vector2 goalSize = Controller.ArenaConstants.GoalSize;

        // The mouth is centred on z = 0 with half-width goalSize.x / 2 and spans y below
        // goalSize.y; y has no lower bound check.
        if (Mathf.Abs(positionBetween.z) < goalSize.x * 0.5f && positionBetween.y < goalSize.y)
        {
            // Normalised so x runs from 0 to 1 across the mouth and y from 0 to 1 up to the goal
            // height. Example: z = 0.25 with width 2 gives x = 0.625.
            Vector2 locationInGoal = new Vector2((positionBetween.z / goalSize.x) + 0.5f, positionBetween.y / goalSize.y);
            Dictionary<string, object> userInfo = new Dictionary<string, object>()
            {
                { "LocationInGoal", locationInGoal }
            };

            FillInUserInfoDictionary(userInfo);

            AdditionsController.Controller.Game.Scored(userInfo);
            goalScoredOrPuckStopped = true;

            outcomeDetermined = true;
        }
        else
        {
            // Distance past the nearer post, signed like z. Example: width 2 puts the posts at ±1,
            // so z = 1.3 gives 0.3 and z = -1.4 gives -0.4.
            missedBy.x = positionBetween.z + (positionBetween.z < 0 ? 1 : -1) * Controller.ArenaConstants.GoalSize.x * 0.5f;
            // A sign flip means the puck passed between the posts and missed only high, so there
            // is no horizontal miss. Example: z = 0.5 gives -0.5, which becomes 0.
            if ((missedBy.x < 0) != (positionBetween.z < 0))
            {
                missedBy.x = 0;
            }
            missedBy.y = Mathf.Max(positionBetween.y - Controller.ArenaConstants.GoalSize.y, 0f); // if the puck hits the loop, we still consider it as not missing vertically
        }
    }

    private void FillInTouchedPipe()
    {
        touchedPipe = Controller.PuckCollisions.GetPuckTouched(MaterialType.Pipe);
    }

    protected override void FillInUserInfoDictionary(Dictionary<string, object> userInfo)
    {
        FillInTouchedPipe();
        userInfo.Put("TouchedPipe", touchedPipe);
    }

    protected override void Reset()
    {
        touchedPipe = false;
    }

    private bool IsItVeryUnlikelyThatThePuckWillGoInTheGoal()
    {
        // No physics sample has been recorded yet, so nothing can be judged.
        if (lastFixedUpdate == 0f)
        {
            return false;
        }

        Vector3 hoopPosition = Controller.ArenaConstants.GoalLocation;
        Vector3 puckPosition = lastPuckPosition;
        Vector3 puckVelocity = lastPuckVelocity;

        // A puck whose x is more than 0.3 below the goal's x counts as already past it.
        if (puckPosition.x < hoopPosition.x - 0.2f - 0.1f)
        {
            return true;
        }

        // The segment end lies ten seconds ahead at the current velocity. It is clamped to y = 0
        // so the path never dips below that plane.
        Vector3 directionOfShot = puckPosition + puckVelocity * 10f;

        if (directionOfShot.y < 0)
        {
            directionOfShot.y = 0;
        }

        // The allowed distance scales with speed. Example: at 2 m/s it is twice the 1 m/s
        // constant.
        float tooFarAway = TooFarAwayToEvenBeCloseWhenTravelingAt1ms * puckVelocity.magnitude;

        if (VectorUtilities.DistanceFromPointToSegment(puckPosition, directionOfShot, hoopPosition) > tooFarAway)
        {
            return true;
        }

        return false;
    }
}
