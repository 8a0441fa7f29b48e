using Rebar.Sauron;
using Rebar.Util;
using TapjoyUnity;

/// <summary>
/// The Tapjoy offer wall placement. Load requests its content ahead of time; Show presents it
/// when it is ready and otherwise falls back to Tapjoy's plain offer list.
/// </summary>
public static class CSTapjoyOfferwallDisplayer
{
	private const string PlacementName = "Offerwall";

	private static TJPlacement placement;
	private static bool requesting;
	private static bool observing;

	public static void Load()
	{
		if (requesting || (placement != null && placement.IsContentAvailable()))
			return;
		if (!Tapjoy.IsConnected)
			return;

		TapjoyPlacementNotifier.Instance.EnsureInitialized();
		if (!observing) {
			observing = true;
			NotificationCenter.DefaultCenter.AddObserver(RequestEnded, TapjoyPlacementNotifier.RequestSucceeded, null, false);
			NotificationCenter.DefaultCenter.AddObserver(RequestEnded, TapjoyPlacementNotifier.RequestFailed, null, false);
		}
		placement = TJPlacement.CreatePlacement(PlacementName);
		requesting = true;
		placement.RequestContent();
	}

	public static void Show()
	{
		if (placement != null && placement.IsContentAvailable())
			placement.ShowContent();
		else
			CSTapjoyUtil.ShowOffers();
	}

	/// <summary>Ends the wait for this placement's answer, whether it brought content or not.</summary>
	private static void RequestEnded(Notification note)
	{
		if (note.Sender == placement)
			requesting = false;
	}
}
