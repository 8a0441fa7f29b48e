/*
 * Base for actions that run for a fixed time: Update adds dt to Elapsed and reports done once
 * Elapsed reaches Duration. Rewind moves Elapsed back to 0, and Finish jumps it to Duration. The
 * operators build larger actions from this one: & runs two together, + chains another action, a
 * wait or a callback, and * repeats.
 */
using System.Collections;

using UnityEngine;

namespace Rebar.Ui
{
    public abstract class DurationAction : IAction
    {
        public DurationAction(float duration)
        {
            Duration = duration;
        }

        public float Duration { get; protected set; }
        public float Elapsed { get; protected set; }

        /// <summary>
        /// For example, with Duration 1, Elapsed 0.8 and dt 0.3, Elapsed is clamped to 1 and true
        /// is returned; a zero Duration finishes on the first call even with dt 0.
        /// </summary>
        public virtual bool Update(float dt)
        {
            Elapsed = Elapsed + dt;
            if(Elapsed >= Duration)
            {
                Elapsed = Duration;
                return true;
            } 
            return false;
        }

        public virtual void Rewind()
        {
            Elapsed = 0;
        }

        /// <summary>
        /// A yield follows every step, including the finishing one, so the coroutine ends one frame
        /// after the action does.
        /// </summary>
        public IEnumerator AsCoroutine()
        {
            var finished = false;
            do
            {
                finished = Update(UnityEngine.Time.smoothDeltaTime);
                yield return null;
            }
            while(!finished);
        }

        public virtual void Finish()
        {
            Elapsed = Duration;
        }

        /** Compositing actions is just nice syntactic sugar. */
        public static CompositeAction operator&(DurationAction first, IAction second)
        {
            return CompositeActionExtension.And(first, second);
        }

        public static SequenceAction operator+(DurationAction first, IAction second)
        {
            return first.Then(second);
        }

        public static SequenceAction operator+(DurationAction first, float time)
        {
            return first.ThenWait(time);
        }

        public static SequenceAction operator+(float time, DurationAction action)
        {
            return new RunnableAction(null, time).Then(action);
        }

        public static SequenceAction operator+(DurationAction first, RunnableAction.DoAction action)
        {
            return first.ThenRun(action);
        }

        /// <summary>
        /// A negative count or int.MaxValue means repeat without end.
        /// </summary>
        public static RepeatAction operator*(DurationAction first, int count)
        {
            if(count == int.MaxValue || count < 0)
            {
                return first.RepeatForever();
            }
            return first.Repeat(count);
        }
    }
}
