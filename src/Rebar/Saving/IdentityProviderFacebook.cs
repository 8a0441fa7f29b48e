using System;
using System.Collections.Generic;
using System.Linq;
using Rebar.Ui;
using UnityEngine;
using Facebook.Unity;
using Rebar.Util;

namespace Rebar.Saving
{
	public class IdentityProviderFacebook : IdentityProvider
	{
		/// <summary>
		/// The constructor is private and reached only through Instance, so FB.Init is started once
		/// per process.
		/// </summary>
		private IdentityProviderFacebook() : base("Facebook", "Facebook", "graph.facebook.com")
		{
			FB.Init(FacebookInitFinished);
		}

		public static IdentityProviderFacebook Instance
		{
			get
			{
				if (instance == null)
					instance = new IdentityProviderFacebook();
				return instance;
			}
		}

		public IEnumerable<string> LoginPermissions { get; set; }

		private void FacebookInitFinished()
		{
			initialized = true;
			FB.ActivateApp();
			if (runOnInitialized != null)
			{
				runOnInitialized();
				// just in case something DOES come in later and call the FB.init delegate again (seems unlikely) its method won't have been called
				runOnInitialized = null;
			}
		}

        

		protected override void Login()
		{
			RunWhenInitialized(delegate
			{
				// Disable the touch dispatcher while the login dialog is up
				var disabledDispatcher = UnityEngine.Object.FindObjectOfType<TouchDispatcher>();
				// Only a dispatcher found here in the enabled state is re-enabled later. Otherwise
				// the variable is nulled so nothing is touched.
				if (disabledDispatcher && disabledDispatcher.enabled)
					disabledDispatcher.enabled = false;
				else
					disabledDispatcher = null;
				
				// Save a timeout watcher so we can detect responses that never finish
				bool timedOut = false;
				// Cleared as soon as the SDK callback arrives. The timer reads it to decide
				// whether to give up.
				bool timeoutPermitted = true; // iOS doesn't actually call the completion handler, ever. Presumably because we do a FB.LogOut() around the same time users might see this dialog and tap cancel to dismiss, and no completion handler was given because logout just quietly finished. Everyone on the internebs seems to have had this exact problem, and there's no discernable fix, thus the timedOut hackaround.
				FB.LogInWithReadPermissions(LoginPermissions, (result) =>
				{
					timeoutPermitted = false;
					// The timer has already reported UserCanceled, so LoginFinished must not run a
					// second time.
					if (timedOut)
						return; // it didn't ACTUALLY time out but it did on the other thread, so don't refire the completion listener
						
					if (disabledDispatcher)
						disabledDispatcher.enabled = true;
					
					// A successful sign-in still needs the id and name before LoginFinished is
					// called.
					if (FB.IsLoggedIn)
						FetchUserInfo(LoginFinished);
					else
						LoginFinished(IdentityProviderError.UserCanceled);
				});
				// The nested delays add up to 0.1 + 0.3 = 0.4 of RunLater's time unit. If no
				// result has arrived by then, login ends as UserCanceled.
				ThreadingUtil.Instance.RunLater(() => {
					ThreadingUtil.Instance.RunLater(() => {
						if (timeoutPermitted)
						{
							timedOut = true;
							if (disabledDispatcher)
								disabledDispatcher.enabled = true;
							LoginFinished(IdentityProviderError.UserCanceled);
							
							// This makes sure the server side registers this as a failed login
							FB.LogOut();
						}
					}, 0.3f);
				}, 0.1f);
			});
		}

		protected override void RestorePreviousSession()
		{
			RunWhenInitialized(delegate
			{
				// A missing session is an AuthenticationError, so the base class moves to
				// NotAuthenticated instead of PreviouslyAuthenticated.
				if (!FB.IsLoggedIn)
					RestorePreviousSessionFinished(IdentityProviderError.AuthenticationError);
				else
					FetchUserInfo(RestorePreviousSessionFinished);
			});
		}

		protected override void Logout()
		{
			RunWhenInitialized(delegate
			{
				FB.LogOut();
				// Cleared before LogoutFinished so that listeners see no identity.
				this.identity = null;
				this.humanReadableIdentity = null;
				LogoutFinished(null);
			});
		}

		public override string Identity { get { return identity; } }

		public override string HumanReadableIdentity { get { return humanReadableIdentity; } }

		internal override string Token { get { return AccessToken.CurrentAccessToken.TokenString; } }

		public System.DateTime TokenExpiration { get { return AccessToken.CurrentAccessToken.ExpirationTime; } }

		/// <summary>
		/// Before initialization only one pending action is held. A later call replaces an earlier
		/// one.
		/// </summary>
		private void RunWhenInitialized(Action runNowIfInitializedOrAfterInitializationIfNotYetInitialized)
		{
			if (initialized)
				runNowIfInitializedOrAfterInitializationIfNotYetInitialized();
			else
				runOnInitialized = runNowIfInitializedOrAfterInitializationIfNotYetInitialized;
		}

		private void FetchUserInfo(Action<IdentityProviderError?> reportResultTo)
		{
			FB.API("/me?fields=id,name", HttpMethod.GET, (response) => {
				// Errors starting with "400" or the Java FileNotFoundException text count as
				// authentication errors. All others count as network errors, which keeps a
				// restored session in PreviouslyAuthenticated.
				if (!string.IsNullOrEmpty(response.Error))
				{
					Debug.Log("Facebook returned an error: " + response.Error);
					// It's hard to tell what error we get back. Still usually set the result to a network error because that's our fallback.
					if (response.Error.StartsWith("400") || response.Error.StartsWith("java.io.FileNotFoundException"))
						reportResultTo(IdentityProviderError.AuthenticationError); // this happens when using an expired token
					else
						reportResultTo(IdentityProviderError.NetworkError);
					return;
				}
				
				var resultDictionary = response.ResultDictionary;
				if (resultDictionary == null)
				{
					Debug.Log("Facebook returned unreadable text: " + response.RawResult);
					reportResultTo(IdentityProviderError.NetworkError); // Probably network-related - for instance, a server proxy that's not working, or a spotty connection
					return;
				}
				
				identity = resultDictionary.Get("id", string.Empty);
				humanReadableIdentity = resultDictionary.Get("name", string.Empty);
				// Success needs both a non-empty id and a non-empty name.
				if (string.IsNullOrEmpty(identity) || string.IsNullOrEmpty(humanReadableIdentity)) {
					Debug.Log("Failed to fetch user ID/name from Facebook result");
					reportResultTo(IdentityProviderError.NetworkError);
				} else {
					reportResultTo(null);
				}
			});
		}

		public override void ValidateToken()
		{
			FetchUserInfo(delegate(IdentityProviderError? error) {
				// Only an AuthenticationError logs out. Network failures leave the session as it
				// is.
				if (error != null && error == IdentityProviderError.AuthenticationError)
				{
					Debug.LogWarning("ValidateToken(): Facebook appears to no longer be authenticated.");
					LogOutDueToError();
				}
			});
		}

		private static IdentityProviderFacebook instance;
		private static bool initialized;
		private Action runOnInitialized;
		private string identity;
		private string humanReadableIdentity;

	}
}
