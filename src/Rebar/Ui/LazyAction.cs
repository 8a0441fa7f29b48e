using UnityEngine;

namespace Rebar.Ui
{
    /** LazyActions are a nice way to create an action whose inner workings are not pre-created, but built when
        the action is first used. */
    public class LazyAction : IAction
    {
        public delegate IAction ActionEvaluator();
        private ActionEvaluator evaluator;
        private IAction innerAction;

        /** Create a LazyAction, but don't evaluate the inner dynamic action until the first time the action is updated. */
        public LazyAction(ActionEvaluator evaluator)
        {
            this.evaluator = evaluator;
        }

        public float Duration
        {
            // Before the first Update or Finish, Duration and Elapsed are 0. A runner therefore
            // treats a lazy action as having no duration until it is first evaluated.
            get { return (innerAction == null) ? 0 : innerAction.Duration; }
        }

        public float Elapsed
        {
            get { return (innerAction == null) ? 0 : innerAction.Elapsed; }
        }

        public bool Update(float dt)
        {
            if (innerAction == null) innerAction = evaluator();
            // If the evaluator returns null, the action completes at once.
            return (innerAction != null) ? innerAction.Update(dt) : true;
        }

        public void Finish()
        {
            // Finish builds the inner action first if needed, so the action's final state is still
            // applied even if it never ran.
            if (innerAction == null) innerAction = evaluator();
            if (innerAction != null)
            {
                innerAction.Finish();
            }
        }

        public void Rewind()
        {
            if(innerAction != null)
            {
                innerAction.Rewind();
                // Clearing the inner action makes the next use call the evaluator again and build
                // a new one.
                innerAction = null;
            }
        }
    }
}
