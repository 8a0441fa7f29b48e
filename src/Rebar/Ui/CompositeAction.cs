/*
 * Runs several actions side by side as one action. Each Update passes the same dt to every child
 * that is still running and packs the unfinished ones to the front of the array, so the composite
 * reports done once all children have. Its Duration is the longest child Duration, and And can
 * raise it when appending more children.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Rebar.Ui
{
    public class CompositeAction: DurationAction
    {
        /// <summary>
        /// Children are copied in enumeration order and all start out active.
        /// </summary>
        public CompositeAction(ICollection<IAction> actionsList): base(0)
        {
            actions = new IAction[actionsList.Count];
            activeActionCount = 0;
            foreach(IAction a in actionsList)
            {
                actions[activeActionCount++] = a;
            }
            actionCount = activeActionCount;
            SetDuration();
        }

        public CompositeAction(params IAction[] actions): base(0)
        {
            this.actions = actions;
            activeActionCount = actions.Length;
            actionCount = activeActionCount;
            SetDuration();
        }

        /// <summary>
        /// Counts every child ever added, including ones that have already finished.
        /// </summary>
        public int Count
        {
            get { return actionCount; }
        }

        /// <summary>
        /// Duration becomes the largest child Duration, or 0 with no children; for example,
        /// children of 0.5 and 2 give 2.
        /// </summary>
        private void SetDuration()
        {
            Duration = 0;
            for(int i = 0; i < activeActionCount; i++)
            {
                float duration = actions[i].Duration;
                if(Duration < duration) Duration = duration;
            }
        }

        /// <summary>
        /// Unfinished children are compacted in place: with A, B and C where only B finishes, B is
        /// written at slot 1 but not counted, then C overwrites it, leaving 2 active.
        /// </summary>
        public override bool Update(float dt)
        {
            Elapsed += dt;
            int actionToChange = 0;
            for(int i = 0; i < activeActionCount; i++)
            {
                IAction a = actions[i];
                bool result = a.Update(dt);
                actions[actionToChange] = a;
                if(!result) actionToChange++;
            }
            activeActionCount = actionToChange;
            return activeActionCount == 0;
        }

        public override void Finish()
        {
            base.Finish();
            for(int i = 0; i < activeActionCount; i++)
            {
                actions[i].Finish();
            }
            activeActionCount = 0;
        }

        public override void Rewind()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// A null argument adds nothing. A full array doubles, or becomes length 2 when empty, and
        /// the same instance is returned for chaining.
        /// </summary>
        public CompositeAction And(IAction with)
        {
            if(Elapsed > 0)
            {
                UnityEngine.Debug.Log("Adding an action to a CompositeAction that has already started. This is bad juju.");
            }
            if(with == null) return this;
            if(activeActionCount == actions.Length)
            {
                var newActions = new IAction[Math.Max(actions.Length, 1) * 2];
                Array.Copy(actions, newActions, actions.Length);
                actions = newActions;
            }
            actions[activeActionCount++] = with;
            actionCount++;
            float duration = with.Duration;
            if(duration > Duration) Duration = duration;
            return this;
        }

        private IAction[] actions;
        private int actionCount;
        private int activeActionCount;
    }
}
