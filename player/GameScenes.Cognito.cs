// The parts that the Cognito area's jobs use: the wait dialog that switching account shows while the game saves and
// syncs, with the cancel button that lets the player stop waiting.
using Rebar.Ui;

namespace PlayerHost
{
	public static partial class GameScenes
	{
		static partial void CognitoParts()
		{
			// a wait dialog has only the second button of a dialog's pair, which cancels the wait (as the dialogs' parts give it, if they do)
			Setups.TryAdd(typeof(WaitDialog), (c, asset) => ((WaitDialog)c).Buttons = new NinePointButton[] { null, Part<NinePointButton>(c, "Cancel", b =>
			{
				var send = b.gameObject.AddComponent<SendMessageOnClick>();
				send.Target = c;
				send.MethodName = "Cancel";
			}, asset) });
		}
	}
}
