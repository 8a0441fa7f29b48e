/*
 * Static Tapjoy helpers: ShowOffers opens the offer wall only when the network is reachable and
 * otherwise queues a dialog, and SetupAudioManagement hooks view events so audio volume drops to
 * zero while any view is open.
 */
using UnityEngine;
using UnityEngine.UI;
using TapjoyUnity;
using static MessageQueue;

public class CSTapjoyUtil
{
	private static int showing = 0;

	public static void ShowOffers() {
		if (Application.internetReachability == NetworkReachability.NotReachable) {
			SystemMessages.QueueMessage(new DialogMessage("You must be connected to the internet to view offers for Gold Shields.", "No Internet", "OK"), null);
		} else {
			Tapjoy.ShowOffers();
		}
	}

	public static void SetupAudioManagement() {
		// Opening is counted on the will-open event, so audio is muted before the view appears.
		Tapjoy.OnViewWillOpen += ViewOpened;
		Tapjoy.OnViewDidClose += ViewClosed;
	}

	private static void ViewOpened(int type) {
		if (showing == 0) {
			PauseMusic();
		}
		Debug.Log("TAPJOY------------------- VIEW OPENED");
		showing++;
	}

	private static void ViewClosed(int type) {
		showing--;
		if (showing == 0) {
			PlayMusic();
		}
		Debug.Log("TAPJOY------------------- VIEW CLOSED");
	}

	private static void PlayMusic() {
		AudioListener.volume = 1.0f;
	}

	private static void PauseMusic() {
		AudioListener.volume = 0.0f;
	}
}
