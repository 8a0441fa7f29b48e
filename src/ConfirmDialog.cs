/*
 * A dialog whose CriticalMessage property reads and writes the text of the CriticalMessageBox
 * assigned to it.
 */
using Rebar;
using UnityEngine;
using Rebar.Ui;
using UnityEngine.UI;

public class ConfirmDialog : DialogOld {

    public TextBox CriticalMessageBox;

    public string CriticalMessage { get { return CriticalMessageBox.Text; } set { CriticalMessageBox.Text = value; } }
}
