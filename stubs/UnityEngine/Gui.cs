// Stand-in for the Unity engine: the immediate-mode GUI (GUI, GUILayout, GUISkin, GUIStyle, GUIContent,
// RectOffset) and the text enums FontStyle and TextAnchor. Nothing is drawn; the player's input is what the host gives
// (EngineHost.PressGuiButton, SetGuiSlider, TypeInGuiField): a press of a text in the next OnGUI pass is taken once, by
// the first button (true), toggle (flipped) or selection grid option (selected) of that text; a slider or text field
// drawn after the label the host named takes its value (a slider's within its range) once; otherwise a button answers
// false and a control the value it was given.
namespace UnityEngine
{
	public enum FontStyle
	{
		Normal = 0,
		Bold = 1,
		Italic = 2,
		BoldAndItalic = 3
	}

	public enum TextAnchor
	{
		UpperLeft = 0,
		UpperCenter = 1,
		UpperRight = 2,
		MiddleLeft = 3,
		MiddleCenter = 4,
		MiddleRight = 5,
		LowerLeft = 6,
		LowerCenter = 7,
		LowerRight = 8
	}

	public class RectOffset
	{
		public int left { get; set; }
		public int right { get; set; }
		public int top { get; set; }
		public int bottom { get; set; }

		public RectOffset() { }

		public RectOffset(int left, int right, int top, int bottom)
		{
			this.left = left;
			this.right = right;
			this.top = top;
			this.bottom = bottom;
		}
	}

	public class GUIContent
	{
		public string text { get; set; }

		public GUIContent(string text)
		{
			this.text = text;
		}
	}

	public class GUIStyle
	{
		// Unity's default font size, used when fontSize is 0.
		private const int DefaultFontSize = 13;

		public int fontSize { get; set; }

		public RectOffset padding { get; set; } = new RectOffset();

		public GUIStyle() { }

		public GUIStyle(GUIStyle other)
		{
			fontSize = other.fontSize;
			padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
		}

		// Estimated from the text without a font: half the font size per character, 1.2 font sizes per line.
		public Vector2 CalcSize(GUIContent content)
		{
			int size = fontSize > 0 ? fontSize : DefaultFontSize;
			string[] lines = (content.text ?? string.Empty).Split('\n');
			int longest = 0;
			foreach (string line in lines)
				longest = Mathf.Max(longest, line.Length);
			return new Vector2(longest * size * 0.5f + padding.left + padding.right,
				lines.Length * size * 1.2f + padding.top + padding.bottom);
		}
	}

	public sealed class GUISkin
	{
		public GUIStyle label { get; set; } = new GUIStyle { padding = new RectOffset(2, 2, 1, 2) };
		public GUIStyle button { get; set; } = new GUIStyle { padding = new RectOffset(6, 6, 3, 3) };
		public GUIStyle textField { get; set; } = new GUIStyle { padding = new RectOffset(3, 3, 3, 3) };
		public GUIStyle window { get; set; } = new GUIStyle { padding = new RectOffset(8, 8, 20, 8) };
	}

	public sealed class GUILayoutOption
	{
		internal GUILayoutOption() { }
	}

	public class GUI
	{
		public delegate void WindowFunction(int id);

		public static GUISkin skin { get; set; } = new GUISkin();

		public static void DragWindow() { }
	}

	public class GUILayout
	{
		// The host's input for the OnGUI pass of frame pressedFrame (slidFrame, typedFrame): the text pressed, the label of
		// the slider moved and its value, the label of the text field typed in and its text. The label drawn last is the one
		// a slider or a text field stands beside.
		internal static string pressed, slid, typed, typedText, lastLabel;
		internal static float slidValue;
		internal static int pressedFrame = -1, slidFrame = -1, typedFrame = -1;

		public static void Label(string text, params GUILayoutOption[] options) { lastLabel = text; }

		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { lastLabel = text; }

		public static void Box(string text, params GUILayoutOption[] options) { }

		public static bool Button(string text, params GUILayoutOption[] options) { return Pressed(text); }

		public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return Pressed(text); }

		static bool Pressed(string text)
		{
			if (pressedFrame != Engine.frameCount || text != pressed) return false;
			pressed = null;
			return true;
		}

		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return Pressed(text) ? !value : value; }

		public static string TextField(string text, params GUILayoutOption[] options) { return Typed(text); }

		public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options) { return Typed(text); }

		// The text is cut to maxLength, as Unity's field does.
		public static string TextField(string text, int maxLength, GUIStyle style, params GUILayoutOption[] options)
		{
			text = Typed(text);
			return text != null && text.Length > maxLength ? text.Substring(0, maxLength) : text;
		}

		static string Typed(string text)
		{
			if (typedFrame != Engine.frameCount || lastLabel != typed) return text;
			typed = null;
			return typedText;
		}

		public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
		{
			if (slidFrame != Engine.frameCount || lastLabel != slid) return value;
			slid = null;
			return Mathf.Clamp(slidValue, Mathf.Min(leftValue, rightValue), Mathf.Max(leftValue, rightValue));
		}

		public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] options)
		{
			int option = System.Array.IndexOf(texts, pressed);
			return option >= 0 && Pressed(pressed) ? option : selected;
		}

		public static void Space(float pixels) { }

		public static void BeginHorizontal(params GUILayoutOption[] options) { }

		public static void EndHorizontal() { }

		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }

		public static void EndScrollView() { }

		public static void BeginArea(Rect screenRect) { }

		public static void EndArea() { }

		public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }

		public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }

		// The window's contents run, as in a layout pass; the window keeps the place it was given.
		public static Rect Window(int id, Rect clientRect, GUI.WindowFunction func, string text, GUIStyle style, params GUILayoutOption[] options)
		{
			func(id);
			return clientRect;
		}
	}
}
