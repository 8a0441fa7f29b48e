using UnityEngine;

namespace Rebar.Ui
{
    /// <summary>
    /// Changes a transform's local scale along a Bezier curve through its control points.
    /// </summary>
    public class ScaleAction : BezierAction
    {
        private readonly Transform target;
        private readonly bool resetFirstPoint;

        /// <summary>Scales from whatever scale the transform has when the action starts.</summary>
        public ScaleAction(Transform target, float duration, Vector3 end)
            : base(duration, MoveAction.Channels(Vector3.zero, end))
        {
            this.target = target;
            resetFirstPoint = true;
        }

        /// <summary>Scales along the quadratic curve from start through control to end, e.g. a pop that overshoots.</summary>
        public ScaleAction(Transform target, float duration, Vector3 start, Vector3 control, Vector3 end)
            : base(duration, MoveAction.Channels(start, control, end))
        {
            this.target = target;
        }

        protected override void PrepareForFirstUpdate()
        {
            if (resetFirstPoint)
            {
                Vector3 start = target.localScale;
                for (int axis = 0; axis < 3; axis++)
                {
                    ControlPoints[axis][0] = start[axis];
                }
            }
        }

        protected override void Update(float[] values)
        {
            target.localScale = new Vector3(values[0], values[1], values[2]);
        }
    }
}
