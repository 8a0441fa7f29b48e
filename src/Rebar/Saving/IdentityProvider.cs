/*
 * Provides an abstract base for sign-in providers that runs an authentication state machine. The
 * public Login, Logout and RestorePreviousSession check the current state under a lock, move it to
 * a transitional state and then call the matching abstract hook. Derived classes end the operation
 * through the Finished methods, which set the final state and call the stored listener on the main
 * thread. Every state change is queued to the main thread, where it updates a PlayerPrefs flag and
 * posts notifications. Only one listener is stored, and the checkers accept only resting states,
 * so a second request made during an operation is rejected.
 */
using System;
using UnityEngine;
using Rebar.Util;
using UnityEngine.Assertions;

namespace Rebar.Saving
{
	public abstract class IdentityProvider
	{
		/// <summary>
		/// The error is null on success.
		/// </summary>
		public delegate void ResultListener(IdentityProvider provider, IdentityProviderError? error);
		/// <summary>
		/// NotAuthenticated, PreviouslyAuthenticated and Authenticated are resting states; the
		/// other three last only while a derived hook is running.
		/// </summary>
		public enum State
		{
			NotAuthenticated,
			PreviouslyAuthenticated,
			Authenticated,
			RestoringSession,
			SigningIn,
			SigningOut
		}

		/// <summary>
		/// Posted only when the state moves into or out of Authenticated, while the state-changed
		/// notification is posted on every change.
		/// </summary>
		public const string AuthenticationChangedNotification = "IdentityProviderAuthenticationChangedNotification";
		public const string AuthenticationStateChangedNotification = "IdentityProviderLoginStateChangedNotification";

		private string providerName;
		private string localizedProviderName;
		public bool Authenticated { get { return authenticationState == State.Authenticated; } }
		public State AuthenticationState { get { return authenticationState; } }

		/// <summary>
		/// Listener of the operation in progress; ChangeStateIfValid sets it and FinishedOperation
		/// clears it.
		/// </summary>
		private ResultListener currentResultListener;
		private State authenticationState;
		private object stateLock = new object();
		

		protected IdentityProvider(string theProviderName, string humanReadableProviderName, string providerKey)
		{
			providerName = theProviderName;
			localizedProviderName = humanReadableProviderName;
			ProviderKey = providerKey;

			// PlayerPrefs.GetInt returns 0 for a missing key, so on first run the provider starts
			// NotAuthenticated. The key includes providerName, so each provider keeps its own
			// flag.
			if (PlayerPrefs.GetInt(WasAuthenticatedKey) != 0)
				authenticationState = State.PreviouslyAuthenticated;
			else
				authenticationState = State.NotAuthenticated;
				// Elsewhere authenticationState is changed only under stateLock, so as not to conflict with the synchronization
		}

		public string ProviderName { get { return providerName; } }
		public string LocalizedProviderName { get { return localizedProviderName; } }
		public string ProviderKey { get; private set; }
		public abstract string Identity { get; }
		public abstract string HumanReadableIdentity { get; }
		internal abstract string Token { get; }

		public void RestorePreviousSession(ResultListener resultListener)
		{
			// A session can only be restored from PreviouslyAuthenticated, the state restored from
			// the saved flag.
			if (ChangeStateIfValid(State.RestoringSession, s => s == State.PreviouslyAuthenticated, resultListener))
				RestorePreviousSession();
		}

		public void Login(ResultListener resultListener)
		{
			if (ChangeStateIfValid(State.SigningIn, s => s == State.NotAuthenticated || s == State.PreviouslyAuthenticated, resultListener))
				Login();
		}
		
		public void Logout(ResultListener resultListener)
		{
			if (ChangeStateIfValid(State.SigningOut, s => s == State.Authenticated, resultListener))
				Logout();
		}

		/// <summary>Checks whether the current session is authenticated or not, and updates the
		/// authentication status accordingly.</summary>
		public virtual void ValidateToken()
		{
			// nothing by default
		}

		protected void LogOutDueToError()
		{
			// Drops straight to NotAuthenticated without calling the derived Logout and without
			// any listener.
			ChangeStateIfValid(State.NotAuthenticated, s => s == State.Authenticated, null);
		}

		/// <summary>
		/// For example, calling Login while SigningIn makes the checker return false. The listener
		/// then receives InvalidStateError, the derived Login is not called, and
		/// currentResultListener still holds the listener of the running operation.
		/// </summary>
		private bool ChangeStateIfValid(State newState, Func<State, bool> checker, ResultListener resultListener)
		{
			// returns true if the state is valid, yielding control back to the derived class
			bool valid;
			State oldState;
			lock (stateLock)
			{
				oldState = authenticationState;
				valid = checker(oldState);
				if (valid)
				{
					QueueChangedState(oldState, newState); // must be enqueued in the lock but performed outside, as it
					// is unsafe to call PostNotificationOnMainThread within the lock
					authenticationState = newState;
				}
			}
			// A rejection calls the listener on the caller's thread, whereas completions are sent
			// to the main thread.
			if (!valid && resultListener != null)
				resultListener(this, IdentityProviderError.InvalidStateError);
			else if (valid)
				currentResultListener = resultListener;

			return valid;
		}

		private void QueueChangedState(State oldState, State newState)
		{
			// A transition to the same state writes nothing and posts no notification.
			if (oldState != newState)
				ThreadingUtil.Instance.RunOnUnityMainThread(() => ChangedState(oldState, newState));
		}

		private string WasAuthenticatedKey { get { return "IdentityProvider" + providerName + "WasAuthenticated"; } }

		private void ChangedState(State oldState, State newState)
		{
			// Transitional states leave the saved flag as it is.
			if (newState == State.Authenticated)
				PlayerPrefs.SetInt(WasAuthenticatedKey, 1);
			else if (newState == State.NotAuthenticated) // PreviouslyAuthenticated is ignored as it indicates automatic authentication
				PlayerPrefs.SetInt(WasAuthenticatedKey, 0);

			NotificationCenter.DefaultCenter.PostNotificationOnMainThread(AuthenticationStateChangedNotification, this);
			// Authenticated to SigningOut posts both notifications; SigningOut to NotAuthenticated
			// posts only the state-changed one.
			if ((oldState == State.Authenticated) != (newState == State.Authenticated))
				NotificationCenter.DefaultCenter.PostNotificationOnMainThread(AuthenticationChangedNotification, this);
		}

		protected void LoginFinished(IdentityProviderError? error)
		{
			FinishedOperation(error, State.Authenticated, State.NotAuthenticated);
		}

		protected void RestorePreviousSessionFinished(IdentityProviderError? error)
		{
			// A network failure returns the provider to PreviouslyAuthenticated so the restore can
			// be retried; every other error clears it to NotAuthenticated.
			FinishedOperation(
				error,
				State.Authenticated,
				error == IdentityProviderError.NetworkError ? State.PreviouslyAuthenticated : State.NotAuthenticated // allow the user to respond to network errors but probably not others, like expired tokens (really we should determine this based on the actual provider error code)
				);
		}

		protected void LogoutFinished(IdentityProviderError? error)
		{
			// A failed logout leaves the user signed in.
			FinishedOperation(error, State.NotAuthenticated, State.Authenticated);
		}

		private void FinishedOperation(IdentityProviderError? error, State successState, State failureState)
		{
			// The ordering of these two lines is suspect but is not expected to be an issue
			ResultListener listener = currentResultListener;
			currentResultListener = null;
			
			State oldState = authenticationState;
			// Only a null error counts as success; any error, UserCanceled included, takes the
			// failure state.
			State finalState = error == null ? successState : failureState;
			lock (stateLock)
			{
				authenticationState = finalState;
				
				QueueChangedState(oldState, finalState); // enqueued inside the lock for ordering, but executed outside because it might execute arbitrary code
			}

			if (listener != null)
			{
				Action runner = () => listener(this, error); // execute the listener on the main thread
				// On the main thread the listener runs inline, so it already sees the final state.
				if (ThreadingUtil.Instance.IsMainThread)
					runner();
				else
					ThreadingUtil.Instance.RunOnUnityMainThread(runner);
			}
		}

		protected static IdentityProviderError? GetErrorFromErrorCode(int code)
		{
			// Zero means success. Codes between ConfigurationError and InvalidStateError are cast
			// directly, which requires those enum values to be contiguous. Anything else, such as
			// -1, is logged and becomes InternalError.
			if (code == 0)
				return null;
			else if (code >= (int)IdentityProviderError.ConfigurationError && code <= (int)IdentityProviderError.InvalidStateError) // the range of IdentityProviderError values
				return ((IdentityProviderError?)code);
			Debug.Log("Uknown error code " + code + "; using InternalError");
			return (IdentityProviderError.InternalError);
		}

		/// <summary>
		/// Each hook runs after the state has moved to its transitional value and must end with the
		/// matching Finished call. Otherwise the state stays transitional and every later request
		/// is rejected.
		/// </summary>
		protected abstract void Login();
		protected abstract void RestorePreviousSession();
		protected abstract void Logout();
	}

	public static class IdentityProviderErrorMethods
	{
		/// <summary>
		/// Returns fixed English text for each known error. Any other value produces a generic
		/// message that includes the value itself.
		/// </summary>
		public static string GetErrorMessage(this IdentityProviderError error)
		{
			return
				error == IdentityProviderError.ConfigurationError ? "The application is configured incorrectly. Please contact technical support at support@helpdesk.example and describe the circumstances that lead to this error." :
				error == IdentityProviderError.UserCanceled ? "The operation was canceled by the user." :
				error == IdentityProviderError.NetworkError ? "A network operation failed. Please check your internet connection and try again later." :
				error == IdentityProviderError.UsageError ? "The operation failed due to a program error. Please contact technical support at support@helpdesk.example and describe the circumstances that lead to this error." :
				error == IdentityProviderError.InternalError ? "An internal error occurred. Please try again. If you continue to experience problems, restart the application and/or your device and try again." :
				error == IdentityProviderError.AuthenticationError ? "An authentication error occurred. Please try signing in again." :
				error == IdentityProviderError.InvalidStateError ? "A method was called in an invalid state. Please contact technical support at support@helpdesk.example and describe the circumstances that lead to this error." :
				("An unknown error (" + error + ") has occurred.");
		}
	}
}
