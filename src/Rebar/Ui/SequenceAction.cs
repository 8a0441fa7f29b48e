using System.Collections.Generic;

using UnityEngine;

namespace Rebar.Ui
{
    /// <summary>
    /// Runs its actions one after another. Time left over when one action ends goes on to the next
    /// in the same update, and the Duration is the sum of the child Durations.
    /// </summary>
    public class SequenceAction : DurationAction
    {
        private readonly List<IAction> actions = new List<IAction>();
        private int current;

        public SequenceAction(params IAction[] actions) : base(0)
        {
            foreach (IAction action in actions)
            {
                Then(action);
            }
        }

        /// <summary>Appends an action to the end of the sequence; null is ignored.</summary>
        public SequenceAction Then(IAction next)
        {
            if (next != null)
            {
                actions.Add(next);
                Duration += next.Duration;
            }
            return this;
        }

        public override bool Update(float dt)
        {
            Elapsed += dt;
            while (current < actions.Count)
            {
                IAction action = actions[current];
                float duration = action.Duration;
                // As in ActionRunner: with no time left an action that has a duration waits, and
                // zero-duration actions still finish now.
                if (dt <= 0 && duration > 0) return false;
                float priorElapsed = action.Elapsed;
                if (!action.Update(dt)) return false;
                // Only the time the finished action still needed is used up; the rest carries on.
                dt -= Mathf.Max(duration - priorElapsed, 0);
                current++;
            }
            Elapsed = Duration;
            return true;
        }

        public override void Finish()
        {
            // Children not yet done are finished in order, so their end states apply in sequence.
            for (; current < actions.Count; current++)
            {
                actions[current].Finish();
            }
            base.Finish();
        }

        public override void Rewind()
        {
            base.Rewind();
            // Rewound from the last to the first, so the first child's start state is the one left.
            for (int i = actions.Count - 1; i >= 0; i--)
            {
                actions[i].Rewind();
            }
            current = 0;
        }
    }

    public static class SequenceActionExtensions
    {
        /// <summary>
        /// Runs next after first. A sequence on the left is extended rather than nested.
        /// </summary>
        public static SequenceAction Then(this IAction first, IAction next)
        {
            SequenceAction sequence = first as SequenceAction;
            if (sequence != null)
            {
                return sequence.Then(next);
            }
            return new SequenceAction(first, next);
        }

        /// <summary>Runs first before action; a null first leaves action alone in a sequence.</summary>
        public static SequenceAction ButFirst(this IAction action, IAction first)
        {
            return first == null ? new SequenceAction(action) : first.Then(action);
        }

        public static SequenceAction ThenWait(this IAction first, float time)
        {
            return first.Then(new RunnableAction(null, time));
        }

        public static SequenceAction ThenRun(this IAction first, RunnableAction.DoAction action)
        {
            return first.Then(new RunnableAction(action));
        }
    }
}
