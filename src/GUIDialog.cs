/*
 * Shows a draggable OnGUI window with a message, an optional text field and one or two buttons,
 * added as a component by ShowAlert or ShowTextPrompt. A static list of window IDs tracks every
 * enabled dialog, and while it is non-empty the main camera's TouchDispatcher is disabled. Styles
 * and the starting size are computed on the first OnGUI pass. A button, Escape or destruction
 * calls Dismiss, which reports the result to the callback and removes the component at the end of
 * the frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Simple dialog that displays a message and OK/Cancel buttons in an OnGUI window.
/// </summary>
public class GUIDialog : MonoBehaviour {
	
	public string Title;
	public string Message;
	public string OK;
	
	/// <summary>
	/// Negative means the text field has no length limit.
	/// </summary>
	int maxTextLength = -1;
	public string Cancel;
	
	public string InputText;
	
	Dialog.DialogDismissedCallback callback;

	Rect windowRect;
	bool sizeCalculated;
	bool enteringText;
	
	/// <summary>
	/// Zero marks the styles as not yet built.
	/// </summary>
	float scale = 0;
	
	GUIStyle windowStyle, textStyle, buttonStyle, textboxStyle;
	int windowID;
	/// <summary>
	/// Guards Dismiss against a second call, such as the OnDestroy that follows its own Destroy.
	/// </summary>
	bool dismissed = false;
	
	//
	// Static
	//
	
	static List<int> usedWindowIDs = new List<int>();
	
	/// <summary>
	/// Cancel defaults to null, which hides the second button, so a plain alert has one button.
	/// </summary>
	public static GUIDialog ShowAlert(GameObject parent, string message, string title = "Alert", string ok = "Dismiss", string cancel = null,
		Dialog.DialogDismissedCallback callback = null)
	{
		GUIDialog dialog = parent.AddComponent<GUIDialog>();
		dialog.Message = message;
		dialog.Title = title;
		dialog.OK = ok;
		dialog.Cancel = cancel;
		dialog.callback = callback;
		return dialog;
	}
	
	public static GUIDialog ShowTextPrompt(GameObject parent, string message, string defaultText = "", int maxTextLength = -1, string title = "Alert", string ok = "OK", string cancel = "Cancel",
		Dialog.DialogDismissedCallback callback = null)
	{
		GUIDialog dialog = parent.AddComponent<GUIDialog>();
		dialog.Message = message;
		dialog.Title = title;
		dialog.OK = ok;
		dialog.Cancel = cancel;
		dialog.callback = callback;
		dialog.InputText = defaultText;
		dialog.maxTextLength = maxTextLength;
		dialog.enteringText = true;
		return dialog;
	}
	
	public void OnEnable()
	{
		// Zero means no ID yet; a new ID is one past the last in the list, or 1000 when none are
		// open, so with 1000 and 1001 open the next dialog gets 1002. An ID kept from an earlier
		// enable is reused.
		if (windowID == 0)
			windowID = usedWindowIDs.Count > 0 ? usedWindowIDs[usedWindowIDs.Count - 1] + 1 
				: 1000;
		usedWindowIDs.Add(windowID);
		SetTouchDispatchingEnabled(false);
	}
	
	public void OnDisable()
	{
		usedWindowIDs.Remove(windowID);
		// Touch dispatching comes back only when the last open dialog is disabled.
		SetTouchDispatchingEnabled(usedWindowIDs.Count == 0);
	}
	
	static void SetTouchDispatchingEnabled(bool enabled)
	{
		if (Camera.main == null)
			return;
		
		Rebar.Ui.TouchDispatcher dispatcher = Camera.main.GetComponent<Rebar.Ui.TouchDispatcher>();
		if (dispatcher != null)
			dispatcher.enabled = enabled;
	}
	
	float GetMaxWidth(params string[] texts)
	{
		float max = 0;
		foreach (string text in texts)
		{
			GUIContent content = new GUIContent(text);
			Vector2 size = textStyle.CalcSize(content);
			max = Mathf.Max(max, size.x);
		}
		return max;
	}
	
	void InitializeStyle()
	{
		if (scale != 0)
			return;
		
		// Scales against a 480 by 320 reference using the smaller ratio; on 960 by 640 the scale
		// is 2, giving 28-point titles and buttons and 24-point text.
		scale = Mathf.Min(Screen.width / 480f, Screen.height / 320f);
		
		windowStyle = new GUIStyle(GUI.skin.window);
		windowStyle.fontSize = (int)(14 * scale);
		buttonStyle = new GUIStyle(GUI.skin.button);
		buttonStyle.fontSize = (int)(14 * scale);
		textStyle = new GUIStyle(GUI.skin.label);
		textStyle.fontSize = (int)(12 * scale);
		
		// The text box style is built only for prompts; ShowTextPrompt sets enteringText before
		// the first OnGUI runs.
		if (enteringText)
		{
			textboxStyle = new GUIStyle(GUI.skin.textField);
			textboxStyle.fontSize = (int)(12f  * scale);
		}
	}
	
	public void OnGUI()
	{
		InitializeStyle();

		if (!sizeCalculated)
		{
			// Width fits the widest of message, title and OK label plus window padding, capped at
			// half the screen; Cancel is not measured. Height starts at zero and GUILayout grows
			// it to fit.
			float width = GetMaxWidth(Message, Title, OK);
			RectOffset padding = GUI.skin.window.padding;
			width += padding.left + padding.right;
			width = Mathf.Min(width, Screen.width / 2);
			windowRect = new Rect((Screen.width - width)/2, Screen.height / 2, width, 0);
			sizeCalculated = true;
		}
		
		windowRect = GUILayout.Window(windowID, windowRect, DisplayMessageGUI, Title, windowStyle);
		
		// Keeps the dragged window fully on screen by clamping each edge.
		if (windowRect.x < 0)
			windowRect.x = 0;
		if (windowRect.y < 0)
			windowRect.y = 0;
		if (windowRect.xMax > Screen.width)
			windowRect.x = Screen.width - windowRect.width;
		if (windowRect.yMax > Screen.height)
			windowRect.y = Screen.height - windowRect.height;
	}
	
	void Dismiss(Dialog.Result result)
	{
		if (dismissed)
			return;
		dismissed = true;
		
		// When the dialog is being destroyed, the callback is called immediately.
		if (result == Dialog.Result.Destroyed && callback != null)
			callback(null, result);
		StartCoroutine(WaitAndDismiss(result));
	}
	
	IEnumerator WaitAndDismiss(Dialog.Result result)
	{
		// Waiting for the end of the frame lets the current GUI pass finish before the callback
		// and Destroy run.
		yield return new WaitForEndOfFrame();
		if (callback != null)
			callback(null, result);
		Destroy(this);
	}
	
	void DisplayMessageGUI(int id)
	{
		GUILayout.Label(Message, textStyle);
		
		if (enteringText)
		{
			// A non-negative maxTextLength limits the field; the default -1 leaves it unlimited.
			if (maxTextLength >= 0)
				InputText = GUILayout.TextField(InputText, maxTextLength, textboxStyle);
			else
				InputText = GUILayout.TextField(InputText, textboxStyle);
		}
			
		GUILayout.BeginHorizontal();
		if (GUILayout.Button(OK, buttonStyle))
			Dismiss(Dialog.Result.Yes);
		
		if (Cancel != null && GUILayout.Button(Cancel, buttonStyle))
			Dismiss(Dialog.Result.No);
				
		GUILayout.EndHorizontal();
		
		// Lets the player drag the window by any area not taken by a control.
		GUI.DragWindow();
	}
	
	public virtual void Update()
	{
		// Escape dismisses only when SauronBehaviour.EscapePressedCanContinue allows it.
		if (Input.GetKeyUp(KeyCode.Escape) && Rebar.Sauron.SauronBehaviour.EscapePressedCanContinue())
			Dismiss(Dialog.Result.Escape);
	}
	
	void OnDestroy()
	{
		Dismiss(Dialog.Result.Destroyed);
	}
}
