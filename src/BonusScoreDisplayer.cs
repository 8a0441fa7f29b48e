/*
 * Holds a bonus score string and pushes every change to each assigned TextBox that still exists.
 */
using UnityEngine;
using Rebar.Ui;

public class BonusScoreDisplayer : MonoBehaviour {
	public TextBox[] TextBoxes;

	string text;
	public string Text {
		get { return text; }
		set {
			text = value;
			foreach (TextBox textBox in TextBoxes) {
				// Entries that are destroyed or missing are skipped.
				if (textBox) {
					textBox.Text = value;
				}
			}
		}
	}
	
	void FinishedDisplay() {
		Destroy(gameObject);
	}
}
