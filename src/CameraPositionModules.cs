/*
 * Three camera placement strategies are defined here. Chase computes a goal point in Update and
 * eases the camera toward it in Move with SmoothDamp. ChaseBehind reuses that result but moves the
 * camera onto the line running from a second target through the chase target. Fixed pins the
 * camera in place, and Orbit circles a target at a constant height. Move reads what Update stored,
 * so Update must run first each frame. TransitionFrom carries velocity or angle over from the
 * previous module, and Reset snaps the camera without easing.
 */
using UnityEngine;

[System.Serializable]
public class CameraPositionModuleChase : CameraPositionModule
{
    /// <summary>
    /// Read only by Reset, and only when StartAtFixedPosition is true.
    /// </summary>
    public SerializableVector3 InitialPosition;
    public bool StartAtFixedPosition;
    public float MaxSpeed;
    public float SmoothTime;
    public float FollowDistance;
    public float IdealCameraHeight;
    public float FixedHeightAboveTarget;
    /// <summary>
    /// Target heights over which the camera height blends from IdealCameraHeight to the target
    /// height plus FixedHeightAboveTarget.
    /// </summary>
    public float TransitionPeriodStart;
    public float TransitionPeriodEnd;
    public CameraTargetModule ChaseTarget;
    /// <summary>
    /// Boundaries.y clamps world x and Boundaries.x clamps world z; a zero vector turns clamping
    /// off.
    /// </summary>
    public SerializableVector2 Boundaries;
    [System.NonSerialized]
    Vector3 velocity;
    [System.NonSerialized]
    protected Vector3 idealPosition;
    public CameraPositionModuleChase() : this(new Vector3(5f, 3f, 0f), true, 100f, 1f, 6f, 2f, 2f, 1000f, 2000f, new CameraTargetModule(), new Vector2(10f, 25f)) { }
    public CameraPositionModuleChase(Vector3 initialPosition, bool startAtFixedPosition, float maxSpeed, float smoothTime, float followDistance, float idealCameraHeight, float fixedHeightAboveTarget, float transitionPeriodStart, float transitionPeriodEnd, CameraTargetModule chaseTarget, Vector2 boundaries)
    {
        InitialPosition = initialPosition;
        StartAtFixedPosition = startAtFixedPosition;
        MaxSpeed = maxSpeed;
        SmoothTime = smoothTime;
        FollowDistance = followDistance;
        IdealCameraHeight = idealCameraHeight;
        FixedHeightAboveTarget = fixedHeightAboveTarget;
        TransitionPeriodStart = transitionPeriodStart;
        TransitionPeriodEnd = transitionPeriodEnd;
        ChaseTarget = chaseTarget;
        Boundaries = boundaries;
    }
    public override void Update(GameSceneController controller, Camera camera, Vector3 lastTargetHit = default(Vector3))
    {
        ChaseTarget.Update(controller, lastTargetHit);
        Vector3 targetPosition = ChaseTarget.Target;
        // The camera-to-target offset is flattened to the target's height, so the camera keeps its
        // current bearing around the target. If the camera is straight above the target the offset
        // is zero, normalized returns zero, and the horizontal position collapses onto the target.
        Vector3 idealDirection = camera.transform.position;
        idealDirection.y = targetPosition.y;
        idealDirection = (idealDirection - targetPosition).normalized;
        
        idealPosition = targetPosition + idealDirection * FollowDistance;
        // With the defaults (start 1000, end 2000, ideal height 2, offset 2), a target at y 1500
        // gives InverseLerp 0.5, so the height is Lerp(2, 1502, 0.5) = 752.
        if (targetPosition.y <= TransitionPeriodStart)
        {
            idealPosition.y = IdealCameraHeight;
        }
        else if (targetPosition.y > TransitionPeriodStart && targetPosition.y < TransitionPeriodEnd)
        {
            idealPosition.y = Mathf.Lerp(IdealCameraHeight, targetPosition.y + FixedHeightAboveTarget, Mathf.InverseLerp(TransitionPeriodStart, TransitionPeriodEnd, targetPosition.y));
        }
        else
        {
            idealPosition.y = targetPosition.y + FixedHeightAboveTarget;
        }

        if (!Boundaries.Equals(Vector2.zero))
        {
            // With the default (10, 25), x stays in [-25, 25] and z stays in [-10, 10].
            idealPosition.x = Mathf.Max(-Boundaries.y, Mathf.Min(Boundaries.y, idealPosition.x));
            idealPosition.z = Mathf.Max(-Boundaries.x, Mathf.Min(Boundaries.x, idealPosition.z));
        }
    }
    public override void Move(GameSceneController controller, Camera camera)
    {
        // The camera eases toward idealPosition over roughly SmoothTime seconds, never faster than
        // MaxSpeed units per second.
        camera.transform.position = Vector3.SmoothDamp(camera.transform.position, idealPosition, ref velocity, SmoothTime, MaxSpeed);
    }
    public override void TransitionFrom(GameSceneController controller, Camera camera, CameraPositionModule previousModule)
    {
        // ChaseBehind also passes this check because it derives from Chase; any other kind of
        // previous module leaves the current velocity in place.
        if (previousModule is CameraPositionModuleChase)
        {
            velocity = ((CameraPositionModuleChase)previousModule).velocity;
        }
    }
    public override void Reset(GameSceneController controller, Camera camera)
    {
        if (StartAtFixedPosition)
        {
            camera.transform.position = InitialPosition;
        }
        else
        {
            // Update measures from the current camera bearing, so the snap keeps that bearing;
            // lastTargetHit defaults to the zero vector here.
            Update(controller, camera);
            camera.transform.position = idealPosition;
        }
        // Clearing velocity stops momentum from an earlier chase carrying into the snapped
        // position.
        velocity = Vector3.zero;
    }
}

[System.Serializable]
public class CameraPositionModuleChaseBehind : CameraPositionModuleChase
{
    /// <summary>
    /// The second target, which the camera keeps behind the chase target.
    /// </summary>
    public CameraTargetModule TargetBehindChaseTarget;
    public CameraPositionModuleChaseBehind()
    {
        // The implicit base default constructor keeps Boundaries at (10, 25); the other
        // constructor passes zero and so disables clamping.
        TargetBehindChaseTarget = new CameraTargetModule(Vector3.zero, CameraTargetModule.TargetObject.Goal);
    }
    public CameraPositionModuleChaseBehind(Vector3 initialPosition, bool startAtFixedPosition, float maxSpeed, float smoothTime, float followDistance, float idealCameraHeight, float fixedHeightAboveTarget, float transitionPeriodStart, float transitionPeriodEnd, CameraTargetModule chaseTarget, CameraTargetModule targetBehindChaseTarget) : 
        base(initialPosition, startAtFixedPosition, maxSpeed, smoothTime, followDistance, idealCameraHeight, fixedHeightAboveTarget, transitionPeriodStart, transitionPeriodEnd, chaseTarget, Vector2.zero)
    {
        TargetBehindChaseTarget = targetBehindChaseTarget;
    }
    public override void Update(GameSceneController controller, Camera camera, Vector3 lastTargetHit = default(Vector3))
    {
        // Perform the standard chase calculation
        base.Update(controller, camera, lastTargetHit);

        // Modify the final result to place the camera behind the target position
        TargetBehindChaseTarget.Update(controller);
        Vector3 targetPosition = TargetBehindChaseTarget.Target;
        Vector3 chasePosition = ChaseTarget.Target;
        Vector3 targetToChase = chasePosition - targetPosition;
        float mag = targetToChase.magnitude;
        // The base height is saved because the replacement below recomputes y from the two
        // targets. The base x/z clamping is discarded whenever mag > 0.
        float height = idealPosition.y;
        // This scales the second-target-to-chase vector so the camera sits FollowDistance beyond
        // the chase target. For example, a distance of 4 with FollowDistance 6 gives a factor of
        // 10/4. If the two targets coincide, mag is 0 and the base chase position is kept.
        if (mag > 0f)
        {
            idealPosition = (mag + FollowDistance) / mag * targetToChase + targetPosition;
        }
        // The height from the base chase logic is restored in every case.
        idealPosition.y = height;
    }
}


[System.Serializable]
public class CameraPositionModuleFixed : CameraPositionModule
{
    public SerializableVector3 FixedLocation;
    
    public CameraPositionModuleFixed() : this(new Vector3(5f, 3f, 0f))
    {
    }
    public CameraPositionModuleFixed(Vector3 location)
    {
        FixedLocation = location;
    }

    public override void Move(GameSceneController controller, Camera camera)
    {
        // Runs every frame with no easing, so the camera cannot be moved by anything else while
        // this module is active.
        camera.transform.position = FixedLocation;
    }
}


[System.Serializable]
public class CameraPositionModuleOrbit : CameraPositionModule
{
    public float OrbitSpeed;
    public float CameraHeight;
    public float OrbitDistance;
    public CameraTargetModule OrbitCenter;
    [System.NonSerialized]
    float angle;
    public CameraPositionModuleOrbit() : this(0.4f, 2f, 1.5f, new CameraTargetModule(Vector3.zero, CameraTargetModule.TargetObject.Player))
    {
    }
    public CameraPositionModuleOrbit(float orbitSpeed, float cameraHeight, float orbitDistance, CameraTargetModule orbitCenter)
    {
        OrbitSpeed = orbitSpeed;
        CameraHeight = cameraHeight;
        OrbitDistance = orbitDistance;
        OrbitCenter = orbitCenter;
    }

    public override void Update(GameSceneController controller, Camera camera, Vector3 lastTargetHit = default(Vector3))
    {
        // Only the centre is refreshed here; all movement happens in Move.
        OrbitCenter.Update(controller);
    }
    public override void Move(GameSceneController controller, Camera camera)
    {
        // OrbitSpeed is in radians per second; the default 0.4 takes about 15.7 s per full circle.
        angle += Time.deltaTime * OrbitSpeed;
        Vector3 desiredPosition;
        Vector3 orbitCenter = OrbitCenter.Target;
        desiredPosition.x = orbitCenter.x + Mathf.Cos(angle) * OrbitDistance;
        desiredPosition.y = orbitCenter.y + CameraHeight;
        desiredPosition.z = orbitCenter.z + Mathf.Sin(angle) * OrbitDistance;
        camera.transform.position = desiredPosition;
    }

    public override void TransitionFrom(GameSceneController controller, Camera camera, CameraPositionModule previousModule)
    {
        OrbitCenter.Update(controller);
        Vector3 orbitCenter = OrbitCenter.Target;
        // Atan2(z, x) matches the cos/sin use in Move, so the orbit resumes at the camera's
        // current bearing. The radius and height still jump to OrbitDistance and CameraHeight.
        Vector3 direction = camera.transform.position - orbitCenter;
        direction.y = 0;
        // A camera directly above the centre has no bearing, so angle 0 (the +x side) is used.
        if (!Mathf.Approximately(direction.sqrMagnitude, 0))
        {
            angle = Mathf.Atan2(direction.z, direction.x);
        }
        else
        {
            angle = 0;
        }
    }

    public override void Reset(GameSceneController controller, Camera camera)
    {
        // The next Move places the camera on the +x side of the centre.
        angle = 0;
    }
}
