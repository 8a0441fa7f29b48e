using Rebar.Util;
using System;
using System.Collections.Generic;

namespace Rebar.Sauron
{
	/// <summary>
	/// Base class for all interstitial ad adapters.  Subclasses should be created by the Sauron.AdList to avoid
	/// unnecessary instanting and should go through all of the provided ad partners.
	/// </summary>
	public abstract class InterstitialAdAdapter : AdAdapter
	{
		private Action runOnClose;

		#region Interstitial Methods
		internal abstract void LoadAd();

		/// <summary>
		/// A subclass should implement this method.  It is called when an ad is serving and the client
		/// wishes to show it.
		/// </summary>
		protected abstract void ShowInterstitial();
		#endregion

		protected InterstitialAdAdapter(Dictionary<string, object> config) : base(config) 
		{
			// In this case, we want to trigger the interstitial close
			// callback. Some ads do not trigger the will/did disappear
			// callbacks when interrupted by a phone call or physical home
			// button, and will, in fact, never return so that we can react
			// to the callback at all. We account for this case by using
			// aragog's on resume callback, which will fire once the
			// application re-becomes visible, whether it was the cause
			// of the interruption or not. This way, we can resume ad loading
			Aragog.Instance.OnResume += () => {
				if (runOnClose != null){
					DidHideModalView();
				}
			};
		}

		#region Overridden Methods & Properties
		protected override void DidHideModalView()
		{
			if (runOnClose != null){
				ThreadingUtil.Instance.RunOnUnityMainThread(runOnClose);
				// Cleared after queueing, so the close callback runs once even if both resume and
				// a real hide arrive.
				runOnClose = null;
			}

			base.DidHideModalView();
		}
		#endregion

		#region Methods used by subscribers
		internal void DoShowInterstitial(Action runWhenDone)
		{
			if (AdReady){
				if (AdReady == true){
					// AdReady is cleared before showing, so the same ad cannot be shown twice.
					AdReady = false;
					runOnClose = runWhenDone;
					ShowInterstitial();
				}else if (runWhenDone != null){
					ThreadingUtil.Instance.RunOnUnityMainThread(runWhenDone);
				}
			}else if (runWhenDone != null){
				runWhenDone();	// In this case, we want the callback to happen on the current
								// thread, because really, we thought we had an ad but we didn't,
								// so we want to respond as we were expecting to on this thread.
			}
		}
		#endregion
	}
}
