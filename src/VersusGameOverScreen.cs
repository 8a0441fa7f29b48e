/// <summary>
/// The versus game's end screen: the period-over screen of both players, with a rematch button beside
/// its next button.
/// </summary>
public class VersusGameOverScreen : PeriodOverScreen
{
	/// <summary>
	/// The Rematch button. It goes on as Next does; once the screen is done, the versus additions
	/// start a new game with the same players instead of returning to the main menu.
	/// </summary>
	public void Rematch()
	{
		// While the scores still count up, a tap only finishes them, as Next's does.
		if (!(ActionRunner.Count > 0 && ActionRunner.Finishable)) {
			Controller.GetAdditions<VersusGameSceneAdditions>().Rematch();
		}
		Continue();
	}
}
