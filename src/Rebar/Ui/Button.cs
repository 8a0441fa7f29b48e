using UnityEngine;

namespace Rebar.Ui
{
    /// <summary>
    /// A control that is pressed by a touch and clicks when the touch is lifted over it. A click
    /// sends the OnClick message to the components on its object; a toggle button flips Selected
    /// first, so handlers read the new value.
    /// </summary>
    public class Button : Control
    {
        /// <summary>When true, each click flips Selected (check boxes, on/off switches).</summary>
        public bool Toggle;

        protected override bool TouchBegan(ConcreteTouch touch)
        {
            if (Disabled) return false;
            Down = true;
            return true;
        }

        protected override bool TouchMoved(ConcreteTouch touch)
        {
            if (Disabled) return false;
            // The button shows pressed only while the finger is over it.
            Down = Contains(touch);
            return true;
        }

        protected override bool TouchEnded(ConcreteTouch touch)
        {
            bool wasDown = Down;
            Down = false;
            if (wasDown && Contains(touch))
            {
                Click();
            }
            return wasDown;
        }

        protected override bool TouchCanceled(ConcreteTouch touch)
        {
            bool wasDown = Down;
            Down = false;
            return wasDown;
        }

        /// <summary>
        /// Clicks the button as a lifted touch does. A disabled button, or one with interaction
        /// off, ignores it.
        /// </summary>
        public void Click()
        {
            if (Disabled || !interactionEnabled) return;
            if (Toggle)
            {
                Selected = !Selected;
            }
            SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
        }
    }
}
