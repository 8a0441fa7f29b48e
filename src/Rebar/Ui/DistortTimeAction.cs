using System;

using UnityEngine;

using Rebar.Util;

namespace Rebar.Ui
{
    /// <summary>
    /// Wraps an action and gives it time shaped by an easing curve. The outer action keeps the
    /// inner action's Duration.
    /// </summary>
    public class DistortTimeAction: DurationAction
    {
        public delegate float EaseFunction(float t);

        private EaseFunction easeFunction;
        private IAction action;

        /**
            Construct a DistortTimeAction. An action will also take time to be updated. With a distort time action, transparent to the
            inner action, you can distort how quickly it receives time. For example, to ease an action so that it moves faster at the beginning
            and finishes slower at the end, you can use a DistortTimeAction with an easing function.
        */
        public DistortTimeAction(IAction action, EaseFunction function): base(action.Duration)
        {
            this.action = action;
            this.easeFunction = function;
        }

        public override bool Update(float dt)
        {
            bool result = base.Update(dt);
            float proportionalTime;
            float duration = this.Duration;
            if(duration != 0) proportionalTime = this.Elapsed / duration;
            else proportionalTime = 1;
            // The inner action receives the eased position minus its own Elapsed. Example:
            // Duration 2, Elapsed 1, and ease(0.5)=0.8 gives a target of 1.6, so with inner
            // Elapsed 1.2 the inner action gets 0.4.
            float adjustedTime = (easeFunction(proportionalTime) * duration) - action.Elapsed;
            if(adjustedTime > 0) // Basically, under no circumstance should the time going back.
            {
                // The compositeness should occur on the main action queue, so send all time to the enclosed action
                action.Update(adjustedTime);
            }
            // This is tricky, and there may be a better way to handle this. Our action is timed externally, and we finish once the
            // inner ease time is finished. But... if it is still has more time, we'll pause it there and never get below. So, when
            // it's finished, finish the inner action too.
            if(result)
            {
                action.Finish();
            }
            return result;
        }

        public override void Finish()
        {
            action.Finish();
            base.Finish();
        }

        public override void Rewind()
        {
            base.Rewind();
            action.Rewind();
        }

        public static EaseFunction BezierEaseFunction(float[] controlPoints)
        {
            // This check requires at least 2 control points, so the case for a single point below
            // is never used.
            if(controlPoints.Length < 2) throw new ArgumentException("A distort time action must have an order of at least 2");
            if(controlPoints[0] != 0) throw new ArgumentException("The first element in a distort time action's control points must be 0");
            if(controlPoints[controlPoints.Length - 1] != 1) throw new ArgumentException("The last element in a distort time action's control points must be 1");
            for(int i = 1; i < controlPoints.Length; i++)
            {
                // Equal neighbouring values are allowed, so the curve can stay flat for part of
                // its span.
                if(controlPoints[i - 1] > controlPoints[i]) throw new ArgumentException("The elements in a distort time action's control points must be monotonically increasing");
            }
            return delegate(float t) {
                switch(controlPoints.Length)
                {
                    case 1: return controlPoints[0];
                    // Linear case. With the first point fixed at 0 and the last at 1, this reduces
                    // to t.
                    case 2: return (controlPoints[1] - controlPoints[0]) * t + controlPoints[0];
                    case 3:
                    {
                        float oneMinusT = 1 - t;
                        float oneMinusTSquared = oneMinusT * oneMinusT;
                        // Quadratic Bernstein form. Example: points {0,0.5,1} at t=0.5 give 0.25*0
                        // + 0.5*0.5 + 0.25*1 = 0.5.
                        return (oneMinusTSquared) * controlPoints[0] + 2 * oneMinusT * t * controlPoints[1] + (t * t) * controlPoints[2];
                    }
                    default:
                    {
                        int n = controlPoints.Length - 1;
                        float result = 0;
                        float oneMinusT = 1 - t;
                        for(int i = 0; i <= n; i++)
                        {
                            // General Bernstein term, the binomial of n and i times (1-t)^(n-i)
                            // times t^i. With 4 points, n is 3.
                            float term = Mathf.Pow(oneMinusT, n - i) * Mathf.Pow(t, i) * MathUtilities.Binomial(n, i);
                            result += term * controlPoints[i];
                        }
                        return result;
                    }
                }
            };
        }

        public static EaseFunction PolynomialEaseFunction(float power)
        {
            // Written as not(power > 0) so that NaN is rejected as well as zero and negative
            // values.
            if(! (power > 0))
            {
                throw new ArgumentException("Bad power " + power + "; powers must be positive");
            }
            return delegate(float t) {
                return MathUtilities.TweenTime(t, power);
            };
        }
    }

    public static class DistortTimeExtensions
    {
        public static DistortTimeAction Ease(this DurationAction originalAction, DistortTimeAction.EaseFunction function)
        {
            return new DistortTimeAction(originalAction, function);
        }

        /** Obviously, there are other ways to ease in. This just uses a certain curve that provides a decent easing in for showing
            a new screen, for example. */
        public static DistortTimeAction EaseIn(this DurationAction originalAction)
        {
            // A low second and third point keep the curve near 0 at first and let it catch up
            // late.
            return originalAction.Ease(DistortTimeAction.BezierEaseFunction(new[]{0,0.1f,0.15f,1}));
        }

        public static DistortTimeAction EaseOut(this DurationAction originalAction)
        {
            // A high second and third point make the curve rise quickly and then flatten near the
            // end.
            return originalAction.Ease(DistortTimeAction.BezierEaseFunction(new[]{0,0.85f,0.9f,1}));
        }

        public static DistortTimeAction EaseInEaseOut(this DurationAction originalAction)
        {
            return originalAction.Ease(DistortTimeAction.BezierEaseFunction(new[]{0,0.1f,0.9f,1}));
        }

        public static DistortTimeAction EasePolynomial(this DurationAction originalAction, float power)
        {
            return originalAction.Ease(DistortTimeAction.PolynomialEaseFunction(power));
        }
    }
}
