/*
 * Sign-back-in dialog that shows the profile name, the last sync time and a refusal button whose
 * label can be changed.
 */
using UnityEngine;
using System;
using Rebar.Ui;
using Rebar;

public class SignInErrorDialog : DialogOld
{
	public TextBox CurrentProfileNameTextBox;
	public TextBox LastSyncedTextBox;

	public string ProfileName
	{
		get { return CurrentProfileNameTextBox.Text; }
		set { CurrentProfileNameTextBox.Text = value; }
	}

	private DateTime lastSynced;
	public DateTime LastSynced
	{
		get { return lastSynced; }
		set {
			lastSynced = value;
			// default(DateTime) has year 1, so an unset time reads as never; other times use the
			// culture's short date and time format.
			if (lastSynced.Year < 2)
			{
				LastSyncedTextBox.Text = "Last synced: never";
			}
			else
			{
				LastSyncedTextBox.Text = "Last synced: " + lastSynced.ToString("g");
			}
		}
	}

	public string DontLoginOptionTitle
	{
		get { return Buttons [1].ModificationTarget.GetComponent<TextBox> ().Text; }
		set { Buttons [1].ModificationTarget.GetComponent<TextBox> ().Text = value; }
	}
}
