using UnityEngine;

namespace Rebar.Ui
{
    /// <summary>
    /// Moves a transform along a Bezier curve through its control points, in local space unless
    /// local is false.
    /// </summary>
    public class MoveAction : BezierAction
    {
        private readonly Transform target;
        private readonly bool local;
        private readonly bool resetFirstPoint;

        /// <summary>Moves in a straight line from wherever the transform is when the action starts.</summary>
        public MoveAction(Transform target, float duration, Vector3 end, bool local = true)
            : base(duration, Channels(Vector3.zero, end))
        {
            this.target = target;
            this.local = local;
            resetFirstPoint = true;
        }

        /// <summary>Moves along the quadratic curve from start through control to end.</summary>
        public MoveAction(Transform target, float duration, Vector3 start, Vector3 control, Vector3 end, bool local = true)
            : base(duration, Channels(start, control, end))
        {
            this.target = target;
            this.local = local;
        }

        /// <summary>One channel per axis, each holding that axis of every point.</summary>
        internal static float[][] Channels(params Vector3[] points)
        {
            var channels = new float[3][];
            for (int axis = 0; axis < 3; axis++)
            {
                channels[axis] = new float[points.Length];
                for (int i = 0; i < points.Length; i++)
                {
                    channels[axis][i] = points[i][axis];
                }
            }
            return channels;
        }

        protected override void PrepareForFirstUpdate()
        {
            if (resetFirstPoint)
            {
                Vector3 start = local ? target.localPosition : target.position;
                for (int axis = 0; axis < 3; axis++)
                {
                    ControlPoints[axis][0] = start[axis];
                }
            }
        }

        protected override void Update(float[] values)
        {
            var position = new Vector3(values[0], values[1], values[2]);
            if (local)
            {
                target.localPosition = position;
            }
            else
            {
                target.position = position;
            }
        }
    }
}
