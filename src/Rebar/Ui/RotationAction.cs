using UnityEngine;

namespace Rebar.Ui
{
    /// <summary>
    /// Turns a transform about its local z axis, from its angle when the action starts to the
    /// given angle in degrees.
    /// </summary>
    public class RotationAction : BezierAction
    {
        private readonly Transform target;

        public RotationAction(Transform target, float duration, float angle)
            : base(duration, new float[][] { new float[] { 0, angle } })
        {
            this.target = target;
        }

        protected override void PrepareForFirstUpdate()
        {
            // Euler angles read back as 0..360; taking them as -180..180 makes a turn from -15 to
            // 10 go 25 degrees rather than 335.
            float start = target.localEulerAngles.z;
            if (start >= 180) start -= 360;
            ControlPoints[0][0] = start;
        }

        protected override void Update(float[] values)
        {
            Vector3 angles = target.localEulerAngles;
            angles.z = values[0];
            target.localEulerAngles = angles;
        }
    }
}
