using UnityEngine;

namespace Rebar.Ui
{
    /// <summary>
    /// A button drawn with a NinePoint. Each state change swaps the sprite of the NinePoint on the
    /// ModificationTarget (the object holding the button's art and label) to the one set for the
    /// new state; a state without a sprite keeps the up sprite.
    /// </summary>
    public class NinePointButton : Button
    {
        public GameObject ModificationTarget;

        public Sprite UpSprite;
        public Sprite DownSprite;
        public Sprite SelectedSprite;
        public Sprite DisabledSprite;

        private void OnControlStateChanged(ControlStateChangedMessageParameters parameters)
        {
            GameObject target = ModificationTarget != null ? ModificationTarget : gameObject;
            NinePoint ninePoint = target.GetComponent<NinePoint>();
            if (ninePoint == null) return;

            // Disabled shows over Down, and Down over Selected.
            ControlState newState = parameters.NewState;
            Sprite sprite = null;
            if ((newState & ControlState.Disabled) != 0) sprite = DisabledSprite;
            else if ((newState & ControlState.Down) != 0) sprite = DownSprite;
            else if ((newState & ControlState.Selected) != 0) sprite = SelectedSprite;
            if (sprite == null) sprite = UpSprite;
            if (sprite != null)
            {
                ninePoint.Sprite = sprite;
            }
        }
    }
}
