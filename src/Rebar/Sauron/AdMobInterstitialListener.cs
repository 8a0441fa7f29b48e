/*
 * Declares the six interstitial ad event callbacks a listener implements; only FailedToReceiveAd
 * carries data.
 */
namespace Rebar.Sauron
{
	public interface AdMobInterstitialListener
	{
		void ReceivedAd();
		void FailedToReceiveAd(string errorMessage);
		void WillPresentScreen();
		void DidDismissScreen();
		void WillDismissScreen();
		void WillLeaveApplication();
	}
}
