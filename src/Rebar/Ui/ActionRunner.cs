using System;
using System.Collections.Generic;

using UnityEngine;

namespace Rebar.Ui
{
    /// <summary>
    /// Holds an ordered queue of actions and advances them each frame, either one at a time or all
    /// together when RunInParallel is set.
    /// </summary>
    public class ActionRunner: MonoBehaviour
    {
        #region Character Actions
    
        /**
            <summary>
            Add an action to the end of the queue.
            You can also specify that the new action should be run in parallel with the last
            action in the queue. If so, they will be combined into a CompositeAction with
            the last action before the new action is added.
            </summary>
            <param name="action">Action.</param>
            <param name="compositeWithLastAction">If set to <c>true</c> composite with last action.</param>
        */
        public virtual void AddAction(IAction action, bool compositeWithLastAction = false)
        {
            // With an empty queue the flag is ignored and the action is simply appended.
            if(compositeWithLastAction && actions.Count > 0)
            {
                IAction previousAction = actions[actions.Count - 1];
                // A breakpoint is never merged into a composite, so FinishToNextBreakPoint can
                // still find it as a queue entry of its own.
                if(!(previousAction is BreakPointAction))
                {
                    // The previous entry and the new one become a single entry, so the new action
                    // starts together with the previous one rather than after it.
                    action = new CompositeAction(previousAction, action);
                    actions.RemoveAt(actions.Count - 1);
                }
            }
            actions.Add(action);
        }

        public virtual void AddAction(RunnableAction.DoAction action)
        {
            AddAction(new RunnableAction(action, 0), false);
        }

        /**
            <summary>
            Add an action to the end of the queue that just waits some amount of time.
            </summary>
            <param name="duration">Duration.</param>
        */
        public virtual void AddWait(float duration)
        {
            AddAction(new RunnableAction(null, duration), false);
        }

        /**
            <summary>
            Add a breakpoint into the action chain. Any calls to FinishToNextBreakpoint will stop right before the breakpoint.
            A breakpoint at the very beginning of the queue is effectively ignored.
            </summary>
        */
        public void AddBreakPoint()
        {
            // Only add a bp if the queue is not empty and the first action is not a bp.
            if(actions.Count > 0 && !(actions[0] is BreakPointAction))
            {
                AddAction(new BreakPointAction(), false);
            }
        }

        /**
            <summary>
            Finish execution of actions until a breakpoint is encountered. Finish is a method on the action itself that just
            indicates that the action should end ASAP, so this method won't execute any update AI. The result is that all
            actions and actionrunner will immediately move forward until a breakpoint is reached.
            </summary>
        */
        public void FinishToNextBreakPoint()
        {
            // When Finishable is false this does nothing, and the queue keeps running at normal
            // speed.
            if(actions.Count > 0 && Finishable)
            {
                while(actions.Count > 0)
                {
                    IAction current = actions[0];
                    actions.RemoveAt(0);
                    // The action is taken off the queue before Finish runs, so anything Finish
                    // adds to the queue is not finished in this pass.
                    current.Finish();
                    if (current is BreakPointAction)
                    {
                        // The breakpoint itself is consumed, so the next call runs on to the
                        // breakpoint after it.
                        break;
                    }
                }
            }
        }

        public List<IAction> GetActions()
        {
            // Returns a copy, so changing the returned list does not change the queue.
            return new List<IAction>(actions);
        }

        public virtual bool RemoveAction(IAction action)
        {
            return actions.Remove(action);
        }

        public virtual void RemoveAllActions()
        {
            actions.Clear();
        }

        public int Count
        {
            get { return actions.Count; }
        }

        private List<IAction> actions = new List<IAction>();


        public bool RunInParallel = false;

        public bool DisposeOnFinish = false;
        public bool Finishable = true;
        public bool Destroyed { get; set; }

        public virtual void Update()
        {
            if(actions.Count > 0)
            {
                // smoothDeltaTime is used instead of deltaTime, so a single slow frame is spread
                // out rather than jumping all actions at once.
                float dt = Time.smoothDeltaTime;
                if(RunInParallel)
                {
                    // The removal decrements i and actionsCount together. Entries added during
                    // this loop are not updated until the next frame.
                    for(int i = 0, actionsCount = actions.Count; i < actionsCount; i++)
                    {
                        var action = actions[i];
                        if (action.Update(dt))
                        {
                            actions.RemoveAt(i--);
                            actionsCount--;
                        }
                    }
                }
                else
                {
                    // Limits how many actions can finish in one frame to the number queued at the
                    // start. Actions added during the frame wait until a later frame.
                    int actionsUpdated = actions.Count;
                    if(actionsUpdated > 0)
                    {
                        while(actionsUpdated > 0)
                        {
                            var action = actions[0];
                            var duration = action.Duration;
                            // With no time left, an action that has a duration waits.
                            // Zero-duration actions still finish in the same frame.
                            if(dt <= 0 && duration > 0) break;
                            var priorElapsed = action.Elapsed;
                            var updateStatus = action.Update(dt);
                            // An unfinished head entry blocks everything behind it in the queue.
                            if(!updateStatus) break;

                            // Only the time the finished action still needed is subtracted, and
                            // the rest carries over to the next action. Example: dt 0.1 and 0.04
                            // remaining leaves 0.06.
                            dt -= Mathf.Max(duration - priorElapsed, 0);
                            actions.Remove(action);
                            // Capped by Count in case the update removed other entries from the
                            // queue.
                            actionsUpdated = Math.Min(actionsUpdated - 1, actions.Count);
                        }
                    }
                }
            }

            // Runners created on demand by GetActionRunner remove themselves once they empty. The
            // Destroyed flag tells later lookups to skip this runner while the component is still
            // present.
            if(DisposeOnFinish && actions.Count == 0)
            {
                Destroyed = true;
                Destroy(this);
            }
        }
    #endregion

        /// <summary>
        /// Takes no time, and Finish and Update do nothing, so it only marks a stopping point in
        /// the queue.
        /// </summary>
        private class BreakPointAction: IAction
        {
            public BreakPointAction() 
            {
            }

            public float Duration
            {
                get { return 0; }
            }

            public float Elapsed
            {
                get { return 0; }
            }

            public void Finish()
            {
            }

            public bool Update(float dt)
            {
                return true;
            }

            public void Rewind()
            {
            }
        }
    }

    public static class UnityObjectActionRunnerAdditions
    {
        public static ActionRunner GetActionRunner(this GameObject obj)
        {
            // Of the runners that are not Destroyed, the last one in component order is used.
            var allRunners = obj.GetComponents<ActionRunner>();
            ActionRunner result = null;
            foreach(var runner in allRunners)
            {
                if(!runner.Destroyed)
                {
                    result = runner;
                }
            }
            // A runner created here removes itself once its queue is empty.
            if(result == null)
            {
                result = obj.AddComponent<ActionRunner>();
                result.DisposeOnFinish = true;
            }
            return result;
        }

        public static ActionRunner GetActionRunner(this Component obj)
        {
            var allRunners = obj.GetComponents<ActionRunner>();
            ActionRunner result = null;
            foreach(var runner in allRunners)
            {
                if(!runner.Destroyed)
                {
                    result = runner;
                }
            }
            if(result == null)
            {
                result = obj.gameObject.AddComponent<ActionRunner>();
                result.DisposeOnFinish = true;
            }
            return result;
        }

        /**
        <summary>
        Add an action to this object's action queue.
        You can also specify that the new action should be run in parallel with
        the last action in the queue.
        </summary>
        <param name="obj">The Unity object you want to queue the action on.</param>
        <param name="action">The action you want to run on the object.</param>
        <param name="compositeWithLastAction">Whether to run this action and the last action on the queue together</param>
        */
        public static void AddAction(this GameObject obj, IAction action, bool compositeWithLastAction = false)
        {
            obj.GetActionRunner().AddAction(action, compositeWithLastAction);
        }

        public static void AddAction(this Component obj, IAction action, bool compositeWithLastAction = false)
        {
            obj.GetActionRunner().AddAction(action, compositeWithLastAction);
        }

        public static void AddAction(this GameObject obj, RunnableAction.DoAction action)
        {
            obj.AddAction(new RunnableAction(action, 0), false);
        }

        public static void AddAction(this Component obj, RunnableAction.DoAction action)
        {
            obj.AddAction(new RunnableAction(action, 0), false);
        }

        public static void AddWait(this GameObject obj, float duration)
        {
            obj.GetActionRunner().AddWait(duration);
        }

        public static void AddWait(this Component obj, float duration)
        {
            obj.GetActionRunner().AddWait(duration);
        }

        public static void AddBreakPoint(this GameObject obj)
        {
            obj.GetActionRunner().AddBreakPoint();
        }

        public static void AddBreakPoint(this Component obj)
        {
            obj.GetActionRunner().AddBreakPoint();
        }
    }
}
