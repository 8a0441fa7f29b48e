using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A message that can be placed in a queue, shown by it, and require
/// the queue to tell it when it finishes showing. Takes control of several
/// per-app event functions.
/// </summary>
public interface IQueueableMessage
{
	/// <summary>
	/// The ID of this message when placing it in a queue.
	/// </summary>
    string ID
    {
        // Get-only, so each implementation fixes its own ID.
        get;
    }
	
	/// <summary>
	/// The queue to report when the message stops being shown.
	/// </summary>
    IQueueableMessageDisplayer Queue
    {
        get;
        // Settable so whoever places the message in a queue can attach the displayer it must
        // report its dismissal to.
        set;
    }

	/// <summary>
	/// Requests the message display itself.
	/// </summary>
	void Show();
	
	/// <summary>
	/// Requests the message no longer appear.
	/// </summary>
	void Hide();

	/// <summary>
	/// Indicates to the Dialog class whether this is an old or new style
	/// dialog.
	/// </summary>
	bool UsesNewUI {
		// Get-only; each implementation fixes which dialog style it uses.
		get;
	}
}

/// <summary>
/// A message queue that gets told when a message in the queue
/// has finished being shown.
/// </summary>
public interface IQueueableMessageDisplayer 
{
	/// <summary>
	/// Callback when a message finishes being shown, either
	/// by its button being pressed or by the queue hiding it.
	/// </summary>
	/// <param name="closedMessage">The IQueueableMessage that has 
	/// finished being shown.</param>
    void MessageDismissed(
        IQueueableMessage               closedMessage,
        Dialog.Result                   result,
        Dictionary<string, object>      userInfo = null
        );
}
