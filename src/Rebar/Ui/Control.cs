using System;

using UnityEngine;

namespace Rebar.Ui
{
    /// <summary>
    /// Base of everything the TouchDispatcher can hit. It keeps the control's state flags, tells
    /// the components on its object when they change (the OnControlStateChanged message), and
    /// hands each dispatched touch to the TouchBegan/Moved/Ended/Canceled methods.
    /// </summary>
    public class Control : MonoBehaviour
    {
        /// <summary>State flags; Up (no flag) is the plain state, the others combine.</summary>
        [Flags]
        public enum ControlState
        {
            Up = 0,
            Down = 1,
            Selected = 2,
            Disabled = 4
        }

        /// <summary>Sent with the OnControlStateChanged message.</summary>
        public class ControlStateChangedMessageParameters
        {
            public readonly Control Control;
            public readonly ControlState OldState;
            public readonly ControlState NewState;

            public ControlStateChangedMessageParameters(Control control, ControlState oldState, ControlState newState)
            {
                Control = control;
                OldState = oldState;
                NewState = newState;
            }
        }

        /// <summary>When false, hit testing skips this control and everything under it.</summary>
        public bool interactionEnabled = true;

        [SerializeField]
        protected ControlState state = ControlState.Up;

        public bool InteractionEnabled
        {
            get { return interactionEnabled; }
            set { interactionEnabled = value; }
        }

        public ControlState State
        {
            get { return state; }
            set
            {
                if (state == value) return;
                ControlState oldState = state;
                state = value;
                SendMessage("OnControlStateChanged", new ControlStateChangedMessageParameters(this, oldState, value),
                    SendMessageOptions.DontRequireReceiver);
            }
        }

        public bool Down
        {
            get { return (state & ControlState.Down) != 0; }
            set { SetFlag(ControlState.Down, value); }
        }

        public bool Selected
        {
            get { return (state & ControlState.Selected) != 0; }
            set { SetFlag(ControlState.Selected, value); }
        }

        public bool Disabled
        {
            get { return (state & ControlState.Disabled) != 0; }
            set { SetFlag(ControlState.Disabled, value); }
        }

        private void SetFlag(ControlState flag, bool on)
        {
            State = on ? (state | flag) : (state & ~flag);
        }

        /// <summary>
        /// Called by the TouchDispatcher with this control's touches of one phase. True when any of
        /// them was handled.
        /// </summary>
        public bool TouchEvent(TouchEvent touchEvent, ConcreteTouch[] touches)
        {
            bool handled = false;
            foreach (ConcreteTouch touch in touches)
            {
                switch (touchEvent.Phase)
                {
                    case TouchPhase.Began: handled |= TouchBegan(touch); break;
                    case TouchPhase.Moved: handled |= TouchMoved(touch); break;
                    case TouchPhase.Ended: handled |= TouchEnded(touch); break;
                    case TouchPhase.Canceled: handled |= TouchCanceled(touch); break;
                }
            }
            return handled;
        }

        // A plain control takes no part in touches; subclasses return true for those they handle.
        protected virtual bool TouchBegan(ConcreteTouch touch) { return false; }
        protected virtual bool TouchMoved(ConcreteTouch touch) { return false; }
        protected virtual bool TouchEnded(ConcreteTouch touch) { return false; }
        protected virtual bool TouchCanceled(ConcreteTouch touch) { return false; }

        /// <summary>
        /// Whether the touch lies inside this object's SizeBehavior bounds (anchor-relative, as
        /// the hit test measures them). Without a SizeBehavior every touch counts as inside.
        /// </summary>
        protected bool Contains(ConcreteTouch touch)
        {
            SizeBehavior size = GetComponent<SizeBehavior>();
            if (size == null) return true;
            Vector2 pos = touch.GetPositionInObject(gameObject);
            Vector2 min = -Vector2.Scale(size.Anchor, size.Size);
            return pos.x >= min.x && pos.y >= min.y && pos.x <= min.x + size.Size.x && pos.y <= min.y + size.Size.y;
        }
    }
}
