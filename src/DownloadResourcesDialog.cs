using Rebar.Util;
using UnityEngine;

/// <summary>
/// Shows the progress of a resource download and closes itself when it ends: Dismissed when the
/// resources arrived, Cancel (after telling the player) when they did not. The player may cancel
/// with the dialog's button; the download goes on in the background.
/// </summary>
public class DownloadResourcesDialog : DialogOld
{
	private GetContentSimpleDelegate download;
	private string baseMessage;

	/// <param name="rebuildingCache">The resources were on the device before and are only being loaded again.</param>
	public void Initialize(GetContentSimpleDelegate downloadDelegate, bool rebuildingCache)
	{
		download = downloadDelegate;
		TitleText = rebuildingCache ? "Loading" : "Downloading";
		baseMessage = rebuildingCache ? "Loading resources..." : "Downloading resources...";
		Message = baseMessage;
	}

	public override void Update()
	{
		base.Update();
		if (download == null || Dismissed)
			return;

		if (!download.Done) {
			Message = baseMessage + " " + Mathf.RoundToInt(download.Percent * 100) + "%";
		} else if (download.Error == null) {
			Dismiss();
		} else {
			Debug.LogError("Resource download failed: " + download.Error);
			MessageQueue.GameMessages.QueueMessage(new DialogMessage("The download could not be completed. Please check your internet connection and try again.", "Error", "OK", null, null), null);
			Cancel();
		}
	}
}
