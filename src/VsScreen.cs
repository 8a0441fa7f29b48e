/*
 * Fills the dialog once at setup: each assigned logo and name field gets the home or away player's
 * team logo from the controller and team name from the game's players.
 */
using UnityEngine;
using Rebar.Ui;

/// <summary>
/// The pre-game "home versus away" screen: both teams' logos and names.
/// </summary>
public class VsScreen : GameSceneDialogScreen
{
	public SpriteRenderer HomeLogo;
	public SpriteRenderer AwayLogo;
	public TextBox HomeName;
	public TextBox AwayName;

	public override string DialogID { get { return "VsScreen"; } }

	protected override void SetupDialog()
	{
		base.SetupDialog();
		Game game = Controller.Game;
		// Each field is checked first, so a prefab may leave out any of the four.
		if (HomeLogo) HomeLogo.sprite = Controller.GetTeamLogo(game.HomePlayerIndex);
		if (AwayLogo) AwayLogo.sprite = Controller.GetTeamLogo(game.AwayPlayerIndex);
		if (HomeName) HomeName.Text = game.Players[game.HomePlayerIndex].Team.Name;
		if (AwayName) AwayName.Text = game.Players[game.AwayPlayerIndex].Team.Name;
	}
}
