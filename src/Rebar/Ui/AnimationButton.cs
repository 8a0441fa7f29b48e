using UnityEngine;

namespace Rebar.Ui
{
    /// <summary>A sub-class of the Rebar Button class that adds support for animated button transitions.</summary>
    /// <remarks>Animation buttons use the same sprite for all button states. Transitions between
    /// the button states are instead controlled by an Animator component in the scene.</remarks>
    public class AnimationButton : Button
    {
        public Animator animator;

        public string downParameter;
        public string selectedParameter;
        public string disabledParameter;
        public string clickedTrigger;

        /// <summary>
        /// Applies the control's current state at start, so the animator matches it before any
        /// state change arrives.
        /// </summary>
        private void Start()
        {
            Control control = GetComponent<Control>();
            if (control != null)
            {
                setupAnimatorForState(control.State);
            }

        }

        private void OnControlStateChanged(Control.ControlStateChangedMessageParameters parameters)
        {
            setupAnimatorForState(parameters.NewState);
        }

        /// <summary>
        /// The state is a set of flags, and each configured parameter follows one flag. Parameters
        /// left empty are skipped, so the animator does not need every one of them.
        /// </summary>
        private void setupAnimatorForState(Control.ControlState state)
        {
            if (animator != null)
            {
                if (downParameter != null && downParameter.Length > 0)
                {
                    animator.SetBool(downParameter, (state & Control.ControlState.Down) == Control.ControlState.Down);
                }
                if (selectedParameter != null && selectedParameter.Length > 0)
                {
                    animator.SetBool(selectedParameter, (state & Control.ControlState.Selected) == Control.ControlState.Selected);
                }
                if (disabledParameter != null && disabledParameter.Length > 0)
                {
                    animator.SetBool(disabledParameter, (state & Control.ControlState.Disabled) == Control.ControlState.Disabled);
                }
            }
        }

        private void OnClick()
        {
            // The trigger is set only when an animator and a trigger name are both present.
            if (animator != null && clickedTrigger != null && clickedTrigger.Length > 0)
            {
                animator.SetTrigger(clickedTrigger);
            }
        }
    }
}
