using System.Collections.Generic;

/// <summary>
/// The ladder's bonus game dialog: the spinner turns to the bonus game of this series, and once it
/// has stopped the player starts that game.
/// </summary>
public class BonusGameDialog : DialogNew
{
	public BonusGameSpinScroller Spinner;

	private SaveGame saveGame;
	private Dictionary<string, object> gameParameters;

	/// <summary>
	/// Sets the spinner on the game (its number in BonusGame.Kind order) and keeps the scene
	/// parameters (game instance and logos) for starting it; the buttons wait for the spin.
	/// </summary>
	public void SelectGame(int game, SaveGame saveGame, Dictionary<string, object> parameters)
	{
		this.saveGame = saveGame;
		gameParameters = parameters;
		Spinner.Dialog = this;
		Spinner.SelectedGame = game;
		CanCloseWithEscape = false;
		SetButtonsInteractable(false);
	}

	/// <summary>Called by the spinner when it stops on the game.</summary>
	public void GameSelected()
	{
		SetButtonsInteractable(true);
	}

	private void SetButtonsInteractable(bool interactable)
	{
		if (Buttons != null) {
			foreach (var button in Buttons) {
				if (button != null) {
					button.interactable = interactable;
				}
			}
		}
	}

	/// <summary>Starts the selected bonus game.</summary>
	public override void Yes()
	{
		base.Yes();
		SceneLoadHelper.LoadWithBusyIndicator("GameScene", "GameSceneLoaded", saveGame, gameParameters);
	}
}
