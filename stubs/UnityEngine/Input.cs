// Stand-in for the Unity engine: input (Input, Touch, TouchPhase, KeyCode, TouchScreenKeyboard). There is no
// screen or keyboard here: a touch is reported only in the frame the host gives it for (EngineHost.Touch: the
// player's fingers on the screen), a key goes up only when the host lets go of it (EngineHost.ReleaseKey: the device's
// back key is Escape); an opened keyboard keeps its text and stays open until the host types on it
// (EngineHost.TypeOnKeyboard: the player enters text and presses done).
namespace UnityEngine
{
	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3,
		Canceled = 4
	}

	public enum KeyCode
	{
		None = 0,
		Escape = 27
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	public class Input
	{
		internal static Touch[] given = new Touch[0];
		internal static int givenFrame = -1;

		public static Touch[] touches
		{
			get { return Time.frameCount == givenFrame ? given : new Touch[0]; }
		}

		/// <summary>The key let go of in this frame (EngineHost.ReleaseKey), if any.</summary>
		internal static KeyCode keyUp;

		public static bool GetKeyUp(KeyCode key)
		{
			return key != KeyCode.None && key == keyUp;
		}
	}

	public enum TouchScreenKeyboardType
	{
		Default = 0,
		ASCIICapable = 1,
		NumbersAndPunctuation = 2,
		URL = 3,
		NumberPad = 4,
		PhonePad = 5,
		NamePhonePad = 6,
		EmailAddress = 7
	}

	public class TouchScreenKeyboard
	{
		private string content;
		internal static TouchScreenKeyboard opened;
		internal bool finished;

		private TouchScreenKeyboard(string text)
		{
			content = text ?? string.Empty;
		}

		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection,
			bool multiline, bool secure, bool alert, string textPlaceholder)
		{
			return opened = new TouchScreenKeyboard(text);
		}

		public string text
		{
			get { return content; }
			set { content = value ?? string.Empty; }
		}

		public bool done
		{
			get { return finished; }
		}

		public bool wasCanceled
		{
			get { return false; }
		}
	}
}
