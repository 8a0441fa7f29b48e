using UnityEngine;

namespace Rebar.Ui
{
    /// <summary>
    /// Runs an action again and again, rewinding it after each pass. A negative count repeats
    /// forever, and the Duration is then infinite.
    /// </summary>
    public class RepeatAction : DurationAction
    {
        private readonly IAction action;
        private readonly int count;
        private int completed;

        public RepeatAction(IAction action, int count)
            : base(count < 0 ? float.PositiveInfinity : action.Duration * count)
        {
            this.action = action;
            this.count = count;
        }

        private bool Forever
        {
            get { return count < 0; }
        }

        public override bool Update(float dt)
        {
            Elapsed += dt;
            while (Forever || completed < count)
            {
                float duration = action.Duration;
                float priorElapsed = action.Elapsed;
                if (!action.Update(dt)) return false;
                completed++;
                if (!Forever && completed >= count) break;
                action.Rewind();
                // Time left over starts the next pass. A pass that takes no time runs once per
                // update when repeating forever, so the loop always ends.
                dt -= Mathf.Max(duration - priorElapsed, 0);
                if ((dt <= 0 && duration > 0) || (duration <= 0 && Forever)) return false;
            }
            Elapsed = Duration;
            return true;
        }

        /// <summary>
        /// The passes still to come are each run to their end at once; an endless repeat ends
        /// after finishing its current pass.
        /// </summary>
        public override void Finish()
        {
            if (Forever || completed < count)
            {
                action.Finish();
                completed++;
            }
            while (!Forever && completed < count)
            {
                action.Rewind();
                action.Finish();
                completed++;
            }
            base.Finish();
        }

        public override void Rewind()
        {
            base.Rewind();
            action.Rewind();
            completed = 0;
        }
    }

    public static class RepeatActionExtensions
    {
        public static RepeatAction Repeat(this IAction action, int count)
        {
            return new RepeatAction(action, count);
        }

        public static RepeatAction RepeatForever(this IAction action)
        {
            return new RepeatAction(action, -1);
        }
    }
}
