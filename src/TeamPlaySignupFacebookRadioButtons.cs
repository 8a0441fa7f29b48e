/*
 * Shows the check mark exactly when the button's control state has the Selected flag, both at
 * start and on every state change.
 */
using static Rebar.Ui.Control;
using UnityEngine;

public class TeamPlaySignupFacebookRadioButtons : Rebar.Ui.Button
{
    public GameObject CheckMark;

    private void Start()
    {
        CheckMark.SetActive((State & ControlState.Selected) != 0);
    }

    private void OnControlStateChanged(Rebar.Ui.Control.ControlStateChangedMessageParameters parameters)
    {
        CheckMark.SetActive((parameters.NewState & ControlState.Selected) != 0);
    }
}
