/*
 * Animates one or more float channels along a Bezier curve over a duration. Each Update advances
 * the base timer, turns elapsed time into a fraction, evaluates every channel's control points at
 * that fraction into a shared output buffer, and hands the buffer to the subclass's
 * Update(float[]). A one-shot PrepareForFirstUpdate hook runs before the first evaluation and
 * again after each Rewind, so subclasses can adjust control points from live state.
 */
using System;
using Rebar.Util;

namespace Rebar.Ui
{
    public abstract class BezierAction : DurationAction
    {
        public enum OffsetType
        {
            Absolute = 0,
            FirstPointUnknown = 1,
            Relative = 2
        }

        /// <summary>
        /// Indexed [channel][point]. The constructor checks that every channel has the same nonzero
        /// point count, and that count picks the curve degree.
        /// </summary>
        protected float[][] ControlPoints;
        /// <summary>
        /// Holds one slot per channel and is overwritten on each update.
        /// </summary>
        private float[] outputValues;
        private bool firstUpdate = true;

        public BezierAction(float duration, float[][] controlPoints) : base(duration)
        {
            if (controlPoints.Length == 0)
            {
                throw new ArgumentException("Bezier actions must have at least one array to animate over.");
            }

            var controlPointsCount = controlPoints[0].Length;
            if (controlPointsCount == 0)
            {
                throw new ArgumentException("Bezier action control arrays must have at least one value.");
            }

            for (int i = 1; i < controlPoints.Length; ++i)
            {
                if (controlPoints[i].Length != controlPointsCount)
                {
                    throw new ArgumentException("Bezier action control arrays must all be the same length.");
                }
            }
            ControlPoints = controlPoints;
            outputValues = new float[controlPoints.Length];
        }

        public override bool Update(float dt)
        {
            var result = base.Update(dt);

            if (firstUpdate)
            {
                firstUpdate = false;
                PrepareForFirstUpdate();
            }

            // A zero duration gives f = 1, so the curve jumps straight to its last point instead
            // of dividing by zero.
            var f = Duration != 0 ? Elapsed / Duration : 1;
            UpdateValues(f);
            // This resolves to the abstract float[] overload, not this float overload.
            Update(outputValues);

            return result;
        }

        public override void Finish()
        {
            base.Finish();
            // Runs one zero-time pass so the subclass receives values for whatever state the base
            // Finish leaves.
            Update(0);
        }

        public override void Rewind()
        {
            firstUpdate = true;
            base.Rewind();
        }

        protected virtual void PrepareForFirstUpdate() { }
        protected abstract void Update(float[] values);

        private void UpdateValues(float t)
        {
            switch (ControlPoints[0].Length)
            {
                // A single point is a constant, so every channel outputs it regardless of t.
                case 1:
                    {
                        for (int i = 0; i < ControlPoints.Length; ++i)
                        {
                            outputValues[i] = ControlPoints[i][0];
                        }
                    }
                    break;
                case 2:
                    {
                        // linear
                        for (int i = 0; i < ControlPoints.Length; ++i)
                        {
                            // For example, points 10 and 20 at t = 0.25 give (20 - 10) * 0.25 + 10
                            // = 12.5.
                            outputValues[i] = (ControlPoints[i][1] - ControlPoints[i][0]) * t + ControlPoints[i][0];
                        }
                    }
                    break;
                case 3:
                    {
                        // quadratic
                        var f = 1 - t;
                        var ff = f * f;
                        for (int i = 0; i < ControlPoints.Length; ++i)
                        {
                            // At t = 0.5 the three weights are 0.25, 0.5 and 0.25.
                            outputValues[i] = ff * ControlPoints[i][0] + 2f * f * t * ControlPoints[i][1] + t * t * ControlPoints[i][2];
                        }
                    }
                    break;
                default:
                    {
                        // pure bezier
                        var n = ControlPoints[0].Length - 1;
                        for (int i = 0; i < ControlPoints.Length; ++i)
                        {
                            outputValues[i] = 0;
                        }

                        var f = 1 - t;
                        for (int j = 0; j <= n; ++j)
                        {
                            // The weight for point j is (1 - t)^(n - j) * t^j times
                            // MathUtilities.Binomial(n, j). The channels are zeroed above because
                            // these weighted terms are summed.
                            var ff = (float)Math.Pow(f, n - j) * (float)Math.Pow(t, j) * MathUtilities.Binomial(n, j);
                            for (int i = 0; i < ControlPoints.Length; ++i)
                            {
                                outputValues[i] += ff * ControlPoints[i][j];
                            }
                        }
                    }
                    break;
            }
        }
    }
}
