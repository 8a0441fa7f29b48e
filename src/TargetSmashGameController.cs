/// <summary>
/// The ways the target smash game is played, one per TargetSmashGame mode.
/// </summary>
public static class TargetSmashGameController
{
	public enum GameMode
	{
		Season,
		Tutorial,
		Versus
	}
}
