using UnityEngine;
using Rebar;
using Rebar.Ui;
using Rebar.Util;
using Rebar.Sauron;

public abstract class Dialog : MonoBehaviour
{
	public enum Result
	{
		Yes,
		No,
		Cancel,
		Escape,
		Dismissed,
		Destroyed
	};

    public delegate void DialogDismissedCallback(Dialog dialog, Result result);

	private string titleText;
	private bool dismissed;

	// Controls whether you can close this dialog using the "Back" key on Android
	// if false, you can still close the dialog by yes / no / close
	// Set CanCloseWithEscape to false if you need to interact with the menu and *do not
	// want* to be able to close it the dialog box with the Back key.
	// Need to do it in children dialog controller start. 
	public bool CanCloseWithEscape = true;

	// Contents of the alert
	public abstract string Message { get; set; }

	// Set the title bar text
	protected abstract void SetTitleText(string text);

	// Animate the dialog in
	protected abstract void AnimateIn();

	// Disable any buttons, and lock any other dialog elements
	protected abstract void DisableButtons();

	// Animate the dialog out.
	protected abstract void AnimateOutAndDestroy(Result result);

	public string TitleText
	{
		get { return titleText; }
		set { titleText = (value ?? string.Empty).ToUpper(); SetTitleText(titleText); }
	}

	public DialogDismissedCallback Callback;

	//
	// Dialog
	//

	// Call this before using any of the dialog functions
	private static GameObject[] DialogPrefabs;

	public static void InitializeWithDialogPrefab(params GameObject[] prefabs)
	{
		DialogPrefabs = prefabs;
	}

	// Shows an alert box using the prefab whose list index matches the number of buttons.
	// Returns the Dialog instance on that game object
	public static Dialog ShowAlert(GameObject parent, string message, string title = "Alert", string yes = "Yes", string no = "No", DialogDismissedCallback callback = null)
	{
		int prefabIndex = 2;
		if (yes == null) --prefabIndex;
		if (no == null) --prefabIndex;

		if (DialogPrefabs == null || DialogPrefabs.Length <= prefabIndex || DialogPrefabs[prefabIndex] == null)
		{
			Debug.Log("Cannot show custom dialog since it has not been initialized. Using GUI dialog instead");
			GUIDialog.ShowAlert(parent, message, title, yes, no, callback);
			return null;
		}

		var dialog = Object.Instantiate(DialogPrefabs[prefabIndex]);
		var d = dialog.GetComponent<DialogOld>();
		d.text.Text = message;

		// Always manipulate index 0 first
		if (prefabIndex > 0)
		{
			d.Buttons[0].GetComponentInChildren<TextBox>().Text = yes;
		}

		if (prefabIndex > 1)
		{
			d.Buttons[1].GetComponentInChildren<TextBox>().Text = no;
		}

		if (d.Title)
		{
			d.TitleText = title;
		}
		d.transform.SetParent(parent.transform);
		d.Callback = callback;
		return d;
	}

	//
	// MonoBehaviour
	//

	// Dismiss this dialog in response to a click on the yes button
	public virtual void Yes()
	{
		Dismiss(Result.Yes);
	}

	// Dismiss this dialog in response to a click on the no button
	public virtual void No()
	{
		Dismiss(Result.No);
	}

	// Dismiss, but return "Cancel" signal to the dialog callback function
	public virtual void Cancel()
	{
		Dismiss(Result.Cancel);
	}

	// Dismiss this dialog in response to any reason not covered by the above
	// Use for messages without meaningful responses
	public virtual void Dismiss()
	{
		Dismiss(Result.Dismissed);
	}

	// Initiate a dialog with some text
	protected virtual void Start()
	{
		AnimateIn();
		NotificationCenter.DefaultCenter.AddObserver(ConflictSceneShown, "DelayedConflictSceneLoaded");
	}

	// Cleanup from a dialog. Calls callback if provided.
	// OnDestroy is called within. Asynchronous dismissals will still need to do
	// things like clean up parent dialog references in the callback
	public bool Dismissed { get { return dismissed; } }

	private void Dismiss(Result result)
	{
		if (dismissed)
		{
			Debug.Log("Ignoring attempt to dismiss dialog a second time with result " + result);
			return;
		}

		dismissed = true;

		if (result != Result.Destroyed)
		{
			DisableButtons();
			AnimateOutAndDestroy(result);
		}

		if (Callback != null)
		{
			Callback(this, result);
		}
	}

	public virtual void Update()
	{
#if UNITY_ANDROID || UNITY_WP8
		if (CanCloseWithEscape && Input.GetKeyUp(KeyCode.Escape) && SauronBehaviour.EscapePressedCanContinue())
		{
			Dismiss(Result.Escape);
		}
#endif
	}

	// When we're destroyed abruptly, treat it like a "dismiss" because our dependent objects might be awaiting results
	private void OnDestroy()
	{
		if (!dismissed)
		{
			Dismiss(Result.Destroyed);
		}
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}

	//
	// Callbacks
	//

	private void ConflictSceneShown(Notification note)
	{
		No();		
	}
}
