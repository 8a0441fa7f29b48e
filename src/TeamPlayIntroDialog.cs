using UnityEngine;
using Rebar;
using Rebar.Ui;


/// <summary>
/// The dialog used to show the introduction informative to the team play feature.
/// </summary>
public class TeamPlayIntroDialog : DialogOld
{
	/// <summary>
	/// Dismisses the dialog with the SignUp (Yes) result.
	/// </summary>
	public void SignUp()
	{
		Yes();
	}
	
	/// <summary>
	/// Dismisses the dialog with the View Standings (No) result.
	/// </summary>
	public void ViewStandings()
	{
		No();
	}
	
	/// <summary>
	/// Dismisses the dialog with the Back (Cancel) result.
	/// </summary>
	public void Back()
	{
		Cancel();
	}

}
