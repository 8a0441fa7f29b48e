/*
 * Resolves a world point for the camera to track and adds a fixed offset. The point comes from
 * whichever scene object SimpleTarget names, looked up on the game controller in Update, or from a
 * supplied last target hit.
 */
using UnityEngine;

[System.Serializable]
public class CameraTargetModule
{
    public enum TargetObject { Puck, Goal, Player, PlayerPhysics, TargetHit }

    [System.NonSerialized]
    protected Vector3 TargetLocation;
    public SerializableVector3 TargetOffset;
    public TargetObject SimpleTarget;
    public CameraTargetModule() : this(Vector3.zero, TargetObject.Puck)
    {
    }
    public CameraTargetModule(Vector3 targetOffset, TargetObject target)
    {
        TargetOffset = targetOffset;
        SimpleTarget = target;
    }

    public Vector3 Target
    {
        // Reads the position cached by the last Update plus the offset, so it is only current
        // after Update has run.
        get { return TargetLocation + (Vector3)TargetOffset; }
    }

    public virtual void Update(GameSceneController controller, Vector3 lastTargetHit = default(Vector3))
    {
        switch (SimpleTarget)
        {
            case TargetObject.Goal:
                TargetLocation = controller.ArenaConstants.GoalLocation;
                break;
            case TargetObject.Player:
                TargetLocation = controller.PlayerObject.transform.position;
                break;
            case TargetObject.PlayerPhysics:
                TargetLocation = controller.PlayerController.GetRootRigidbody().position;
                break;
            case TargetObject.Puck:
                TargetLocation = controller.Puck.transform.position;
                break;
            case TargetObject.TargetHit:
                // Callers that omit lastTargetHit pass the zero vector, so the target becomes the
                // offset alone.
                TargetLocation = lastTargetHit;
                break;
        }
    }
    public virtual void TransitionFrom(CameraTargetModule previousModule)
    {
    }
}
