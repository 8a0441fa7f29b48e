/*
 * Keeps one current save game for the app, stores it through a SaveBacking as a text record, and
 * reconciles it with the backing's remote copy. A record is the main data object serialized with
 * BinaryFormatter, gzipped, given a keyed MD5 footer, then encoded as Ascii85 or Base116 behind a
 * five-character "Mk" header; SaveRecord writes that form and LoadRecord reverses it. Synchronize
 * snapshots the local record and starts an asynchronous backing sync, which ends in SyncSucceeded
 * or SyncFailed. When the backing hits a conflict it calls HandleConflict, which may wait for the
 * user to answer through Resolve. The constructor may run only once and publishes the static
 * Instance; subclasses supply game creation, conversion, merge policy and message display through
 * the abstract hooks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using Rebar.Util;
using UnityEngine;
using Debug = UnityEngine.Debug;
using ThreadingUtil = Rebar.Util.ThreadingUtil;
using ICSharpCode.SharpZipLib.GZip;

namespace Rebar.Saving
{
	/// <summary>
	/// Generic over the serializable main data type and the live save game type built from it. The
	/// constructor throws if an instance already exists, so a process has at most one manager per
	/// closed generic type unless ResetInstanceForTest installs one.
	/// </summary>
	public abstract class SaveManager<TMainData, TSaveGame> where TMainData : MainDataBase where TSaveGame : SaveGameBase<TMainData>
	{
		/// <summary>
		/// Keys passed to DisplayMessage; GetMessageFormat and GetMessageTitleFormat map each key
		/// to format strings. The argument order matters, e.g. LinkedToAnotherAccountKnown takes
		/// the localized provider name as {0} and the old account name as {1}.
		/// </summary>
		protected enum Message
		{
			LinkedToAnotherAccountKnown,
			LinkedToAnotherAccountUnknown,
			NotLinked,
			ErrorLoadingData,
			UnknownErrorLoadingData,
			RestoreLoginError,
			ErrorLoadingConflictLocalData,
			ErrorLoadingConflictRemoteData,
			IncompatibleVersionError,
			IncompatibleRecordVersionError
		}

		/// <summary>
		/// Delivered to sync listeners. Success comes from SyncSucceeded, Conflict from a failed
		/// sync while a user decision is pending, Failed from other backing failures, and Error
		/// from local refusals such as an ongoing sync, a timeout, a mismatched or removed account,
		/// or an exception.
		/// </summary>
		public enum SyncResult
		{
			Success,
			Conflict,
			Failed,
			Error,
		}

		/// <summary>
		/// Returned by SaveData; NotRequired covers both "no current game" and "nothing changed
		/// since the last save".
		/// </summary>
		public enum SaveResult
		{
			Success,
			Error,
			NotRequired
		}
		
		/// <summary>How save data is encoded to a text representation.</summary>
		public enum SaveEncoding
		{
			/// <summary>Use Ascii85 encoding.</summary>
			Ascii85,
			/// <summary>Use Base116 encoding.</summary>
			Base116,
		}

		/// <summary>Constant for the ConflictKey passed to the ConflictHandler on recovery.</summary>
		private const string RecoveryDataConflictKey = "RecoveryData";

		/// <summary>
		/// Posted around a replacement of the current game. userInfo holds DataReloadReasonKey set
		/// to DataReloadReasonLogout by SignOutAndResetGame or DataReloadReasonSync by
		/// HandleLoadingGame.
		/// </summary>
		public const string DataWillReloadNotification = "SaveManagerDataWillReload";
		public const string DataDidReloadNotification = "SaveManagerDataDidReload";
		public const string DataReloadReasonKey = "DataReloadReason";
		public const int DataReloadReasonLogout = 1;
		public const int DataReloadReasonSync = 2;

		/// <summary>
		/// Assigned as the constructor's last step, so a constructor that throws leaves it null and
		/// a later construction can be tried.
		/// </summary>
		private static SaveManager<TMainData, TSaveGame> instance;
		public static SaveManager<TMainData, TSaveGame> Instance => instance;

		/// <summary>
		/// With no instance the mock is installed; otherwise the existing instance only drops its
		/// current game, so the next CurrentSaveGame read builds a fresh one.
		/// </summary>
		public static void ResetInstanceForTest(SaveManager<TMainData, TSaveGame> mockedInstance) 
		{
			if (instance == null) {
				instance = mockedInstance;
			} else {
				instance.currentSaveGame = null;
			}
		}

		/// <summary>
		/// Runs the post-sync path without a backing sync: reloads the record from the backing,
		/// merges or replaces the current game, and notifies pending listeners with Success.
		/// </summary>
		public static void LoadDataForTest() 
		{
			SaveManager<TMainData, TSaveGame>.instance.SyncSucceeded (null, null);
		}

		/// <summary>
		/// The single identity provider whose authentication drives linking; the backing keeps its
		/// own provider list, updated by AddIdentityProvider and RemoveIdentityProvider.
		/// </summary>
		private IdentityProvider provider;
		public IdentityProvider IdentityProvider {
			get { return provider; }
			set {
				// An authenticated previous provider is removed from the backing first; its
				// listener argument is null, so no result is reported.
				if (provider != null && provider.Authenticated) {
					Debug.LogWarning("Replacing an authenticated provider. " +
						"This may or may not work correctly");
					RemoveIdentityProvider (provider, null);
				}

				provider = value;

				// Authentication changes of the new provider arrive through
				// IdentityProviderAuthenticationChanged, while an already authenticated provider
				// is linked right away and a PreviouslyAuthenticated one is asked to restore its
				// session, with errors shown by RestorePreviousSessionListener.
				if (provider != null) {
					NotificationCenter.DefaultCenter.AddObserver(IdentityProviderAuthenticationChanged,
							IdentityProvider.AuthenticationChangedNotification, provider);

					if (provider.Authenticated) {
						DebugLog("Identity Provider is already authenticated");
						AddOrRemoveProvider (provider, null);
					}

					if (provider.AuthenticationState == IdentityProvider.State.PreviouslyAuthenticated) {
						DebugLog("Identity provider " + provider + " was previously authenticated; trying to restore that");
						provider.RestorePreviousSession(RestorePreviousSessionListener);
					}
				}
			}
		}

		/// <summary>
		/// Backing field of LastSync; the constructor reads it from PlayerPrefs directly so that
		/// restoring it does not write the values back.
		/// </summary>
		private DateTime lastSync;
		/// <summary>Records whether the backing holds saved data that has not been synchronized yet.</summary>
		private bool hasUnsynchronizedData;
		public SaveBacking Backing
		{
			get;
			private set;
		}

		/// <summary>
		/// Chooses the encoding only for records written by SaveRecord; LoadRecord reads the
		/// encoding from each record's header, so changing this leaves existing records readable.
		/// </summary>
		public SaveEncoding Encoding
		{
			get;
			set;
		}

		/// <summary>
		/// Recovery record accepted by LoadRecoveryData and applied by the next Synchronize before
		/// any backing sync; it stays set if that step is cancelled, so a later Synchronize tries
		/// it again.
		/// </summary>
		private string waitingRecoveryData;

		/// <summary>
		/// When true the waiting recovery record overwrites the local record with no conflict
		/// handling and the sync is reported as succeeded without contacting the remote side.
		/// </summary>
		private bool recoveryDataForSupport;

		/// <summary>
		/// Gets or sets the last sync date.
		/// </summary>
		/// <value>The last sync date.</value>
		public DateTime LastSync {
			get {
				return lastSync;
			}
			// PlayerPrefs only stores 32-bit ints, so the 64-bit tick count is split into a high
			// and a low half. Example: ticks 0x180000000 store 1 and (int)0x80000000, which is
			// negative; the constructor casts both halves through UInt32 before joining, so the
			// sign bit of the low half does not spread.
			private set {
				lastSync = value;

				long syncTicks = value.Ticks;
				PlayerPrefs.SetInt("lastSync1", (int)(syncTicks >> 32));
				PlayerPrefs.SetInt("lastSync2", (int)(syncTicks));
			}
		}

		/// <summary>
		/// Version numbers are packed as major*10000 + minor*100 + patch, as LoadMainRecord unpacks
		/// them; both values go into the Metadata of every saved record, and a record whose
		/// MinAppVersion exceeds CurrentAppVersion is refused.
		/// </summary>
		public readonly int CurrentAppVersion;

		public readonly int MinAppVersion;

		/// <summary>
		/// syncInProgress is true from the call to Backing.Synchronize until SyncSucceeded or
		/// SyncFailed; syncFirstRequested holds the elapsed-realtime stamp of the first non-retry
		/// attempt for the retry timeout; syncListeners wait on the running sync and
		/// nextSyncListeners on the one queued through resyncRequested.
		/// </summary>
		private bool syncInProgress = false;
		private long syncFirstRequested = 0;
		private bool resyncRequested = false;
		private List<Action<SyncResult>> syncListeners = new List<Action<SyncResult>>();
		private List<Action<SyncResult>> nextSyncListeners = new List<Action<SyncResult>>();

		/// <summary>The game data loaded at the start of sync.</summary>
		private string dataAtSyncStart;

		/// <summary>
		/// Read through CurrentSaveGame, which creates a new game on demand, so code going through
		/// the property never sees null while code using the field directly can.
		/// </summary>
		private TSaveGame currentSaveGame;
		public TSaveGame CurrentSaveGame
		{
			get {
				if (currentSaveGame == null) {
					MakeNewSaveGame ();
				}

				return currentSaveGame;
			}
		}

		/// <summary>
		/// pausedTime is in seconds from Time.realtimeSinceStartup, so
		/// PauseSynchronizeTimeThreshold is 900 seconds (15 minutes); the two Millis constants are
		/// in the units of TimeManager.GetElapsedRealtime as compared in RetrySyncLater.
		/// </summary>
		private float pausedTime = 0f;
		private const long TrySyncIntervalMillis = 250;
		private const long AuthorizationTimeoutMillis = 8000;
		private const float PauseSynchronizeTimeThreshold = 900;
		/// <summary>
		/// conflicted is set when a conflict needs the user and blocks SaveData until a synced game
		/// replaces the current one or the user signs out. nextConflictResolution stays Cancel
		/// until Resolve stores Local or Remote together with resolvedConflictKey, and
		/// HandleConflict resets it to Cancel after one use.
		/// </summary>
		private bool conflicted;
		private string resolvedConflictKey;
		private ConflictResolution nextConflictResolution = ConflictResolution.CancelResolution;

		/// <summary>
		/// Static and never cleared in this class: once an incompatible version is reported, every
		/// SaveData call in the process returns Error.
		/// </summary>
		private static bool savingDisabled = false;

		/// <summary>
		/// Fed into HashData before and after the record bytes; changing either one makes every
		/// existing record fail the checksum in LoadRecord.
		/// </summary>
		private readonly byte[] Secret1 = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
		private readonly byte[] Secret2 = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

		/// <summary>
		/// Order matters here: the backing's handlers are attached before the first load, the
		/// initial load runs with fromSync false so any failure falls back to a new game, and the
		/// instance is published only after lifecycle hooks are registered.
		/// </summary>
		public SaveManager(SaveBacking backing, int currentAppVersion, int minAppVersion)
		{
			if (instance != null) {
				throw new InvalidOperationException("Re-initializing SaveManager is not supported.");
			}

			CurrentAppVersion = currentAppVersion;
			MinAppVersion = minAppVersion;

			Encoding = SaveEncoding.Ascii85;

			// Grab the end time of last sync
			long lastSyncTicks = (((Int64)(UInt32)PlayerPrefs.GetInt("lastSync1")) << 32) | ((UInt32)PlayerPrefs.GetInt("lastSync2"));
			// PlayerPrefs.GetInt returns 0 for a missing key, giving ticks 0, which equals
			// DateTime.MinValue; out-of-range values from corrupted prefs fall back to the default
			// date instead of throwing in the DateTime constructor.
			if (lastSyncTicks >= DateTime.MinValue.Ticks && lastSyncTicks <= DateTime.MaxValue.Ticks) {
				lastSync = new DateTime(lastSyncTicks);
			} else {
				lastSync = default(DateTime);
			}

			// Backing
			if (!backing.Supported)
			{
				// An unsupported backing is replaced by a LocalFileSaveBacking, so Backing is
				// never the unsupported instance.
				DebugLog ("Provided backing is not supported. Using a local file backing.");
				this.Backing = new LocalFileSaveBacking ();
			}
			else
			{
				this.Backing = backing;
			}
			// The backing calls HandleConflict to choose between local and remote records and
			// raises these events when its asynchronous sync finishes.
			this.Backing.ConflictHandler = HandleConflict;
			this.Backing.SyncSucceeded += SyncSucceeded;
			this.Backing.SyncFailed += SyncFailed;

			// Load game
			TSaveGame gameFromDisk;
			TMainData dataFromDisk;
			var result = LoadData(out gameFromDisk, out dataFromDisk);
			HandleLoadingGame(false, result, gameFromDisk, dataFromDisk);

			// OnPause runs with PauseSavePriority; OnShutdown and OnResume are plain event
			// subscriptions.
			Aragog.Instance.RunOnPause(OnPause, PauseSavePriority);
			Aragog.Instance.OnResume += OnResume;
			Aragog.Instance.OnShutdown += OnShutdown;

			instance = this;
		}

		/// <summary>
		/// Posts DataWillReload, then, only if a provider is set, unregisters it from the backing,
		/// logs it out when authenticated and wipes the backing data. It then clears the conflict
		/// flag, starts a new game, resets LastSync to tick 0 and posts DataDidReload with the
		/// Logout reason. The provider field itself stays set.
		/// </summary>
		public void SignOutAndResetGame()
		{
			Dictionary<string, object> userInfo = new Dictionary<string, object> {{ DataReloadReasonKey, DataReloadReasonLogout }};
			NotificationCenter.DefaultCenter.PostNotification(DataWillReloadNotification, instance, userInfo);

			if (provider != null) {
				Backing.RemoveIdentityProvider(provider);
				if (provider.Authenticated) {
					provider.Logout(null);
				}
				Backing.WipeData();
			}

			conflicted = false;
			MakeNewSaveGame();
			LastSync = new DateTime(0);

			DataDidReload();
			NotificationCenter.DefaultCenter.PostNotification(DataDidReloadNotification, instance, userInfo);
		}

		/// <summary>
		/// Resigns the old game before the new one becomes current, so at most one game is current
		/// at any moment.
		/// </summary>
		private void MakeNewSaveGame()
		{
			if (currentSaveGame != null)
			{
				currentSaveGame.ResignCurrentGame();
			}

			currentSaveGame = CreateNewSaveGame();
			currentSaveGame.BecomeCurrentGame();
		}

		private void IdentityProviderAuthenticationChanged(Notification note)
		{
			// The sender is the provider that changed, which is the one registered in the
			// IdentityProvider setter.
			IdentityProvider provider = (IdentityProvider)note.Sender;
			DebugLog(
				"IdentityProviderAuthenticationChanged: " + 
				provider.ProviderName + " is now " + 
				(provider.Authenticated ? "authenticated" : "NOT authenticated"));
			AddOrRemoveProvider (provider, null);
		}

		public bool CheckForSigninError ()
		{
			// True when a provider exists but is not currently authenticated while the current
			// game already carries an account ID, i.e. the game is linked but the user is signed
			// out.
			if (provider != null && (provider.AuthenticationState == IdentityProvider.State.NotAuthenticated ||
				provider.AuthenticationState == IdentityProvider.State.PreviouslyAuthenticated)) {
				if (!string.IsNullOrEmpty(currentSaveGame.Identity.ID)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Three outcomes for an authenticated provider: the same provider key and ID as the game
		/// adds the provider; a different account while the game already has a provider shows a
		/// wrong-account message and reports Error; an unlinked game copies the provider's key, ID
		/// and name into its identity and then adds the provider. An unauthenticated provider is
		/// removed from the backing.
		/// </summary>
		private void AddOrRemoveProvider (IdentityProvider provider, Action<SyncResult> resultListener)
		{
			if (provider.Authenticated) {
				string providerKey = provider.ProviderKey;
				string identity = provider.Identity;
				if (CurrentSaveGame.Identity.Provider == providerKey &&
					CurrentSaveGame.Identity.ID == identity) {

					DebugLog(provider.ProviderName +
						" account " + provider.HumanReadableIdentity +
						" (" + provider.Identity + ") is already associated with this game. Safe to use.");

					AddIdentityProvider(provider, resultListener);
				} else {
					// Example: the game stores provider "p" with ID "1" and the user signs in to
					// "p" as "2"; Identity.Provider is non-empty, so linking is refused instead of
					// overwriting the identity.
					bool alreadyLinkedToAnotherAccount = !string.IsNullOrEmpty(CurrentSaveGame.Identity.Provider);
					if (alreadyLinkedToAnotherAccount) {
						var oldIdentityName = CurrentSaveGame.Identity.IdentityName;
						DebugLog(
							"Can't add account because it doesn't match the old account. " +
							"(old ID=" + CurrentSaveGame.Identity.ID + 
							", new ID=" + identity + 
							", old name=" + oldIdentityName + 
							", new name=" + provider.HumanReadableIdentity + ")");

						if (!string.IsNullOrEmpty(oldIdentityName)) {
							DisplayMessage(Message.LinkedToAnotherAccountKnown, provider.LocalizedProviderName, oldIdentityName);
						} else {
							DisplayMessage(Message.LinkedToAnotherAccountUnknown, provider.LocalizedProviderName);
						}

						if (resultListener != null) {
							resultListener(SyncResult.Error);
						}
					} else {
						DebugLog(
							"Linking new " + provider.ProviderName + 
							" account " + provider.HumanReadableIdentity + 
							" (" + provider.Identity + ") because the user explicitly requested it be linked.");

						CurrentSaveGame.Identity.Provider = provider.ProviderKey;
						currentSaveGame.Identity.ID = provider.Identity;
						CurrentSaveGame.Identity.IdentityName = provider.HumanReadableIdentity;

						AddIdentityProvider (provider, resultListener);
					}
				}
			} else {
				RemoveIdentityProvider (provider, resultListener);
			}
		}

		/// <summary>
		/// Always reports Error, because removal never starts a sync.
		/// </summary>
		private void RemoveIdentityProvider (IdentityProvider provider, Action<SyncResult> resultListener)
		{
			Backing.RemoveIdentityProvider(provider);
			if (resultListener != null) {
				resultListener(SyncResult.Error);
			}
		}

		public void LinkAccount (IdentityProvider provider, Action<SyncResult> resultListener)
		{
			AddOrRemoveProvider (provider, resultListener);
			DebugLog("After LinkAccount: Identity in the current game: " + currentSaveGame.Identity);
		}

		/// <summary>
		/// A sync starts only when the backing goes from zero providers to at least one. If
		/// providers already existed, no sync starts and the listener is not called; if the backing
		/// still has none, the listener gets Error.
		/// </summary>
		private void AddIdentityProvider (IdentityProvider provider, Action<SyncResult> resultListener)
		{
			var humanReadableIdentity = provider.HumanReadableIdentity;
			if (humanReadableIdentity != null) {
				CurrentSaveGame.Identity.IdentityName = humanReadableIdentity;
			}

			bool backingsBefore = Backing.ProviderCount > 0;
			Backing.AddIdentityProvider (provider);
			bool backingsAfter = Backing.ProviderCount > 0;

			if (!backingsBefore && backingsAfter) {
				Synchronize(true, resultListener);
			} else if (!backingsAfter && resultListener != null) {
				resultListener(SyncResult.Error);
			}
		}

		/// <summary>
		/// Public entry; the first argument is syncAgainEvenIfAlreadySyncing, and isRetry is always
		/// false here, which restarts the retry timeout.
		/// </summary>
		public void Synchronize(bool syncAgainEvenIfAlreadySyncing = false, Action<SyncResult> resultListener = null) {
			Synchronize(false, syncAgainEvenIfAlreadySyncing, resultListener);
		}

		private void Synchronize(bool isRetry, bool syncAgainEvenIfAlreadySyncing, Action<SyncResult> resultListener) {
			// If we're already syncing, then don't sync
			// In other words, only allow a new Synchronize request to begin when there is no one else syncing.
			if (syncInProgress) {
				// A forced request during a running sync is queued: SyncSucceeded starts it
				// afterwards and its listener waits in nextSyncListeners. Otherwise the request is
				// refused with Error right away.
				if (syncAgainEvenIfAlreadySyncing) {
					DebugLog("Synchronize: Sync requested when sync was already in progress (will restart later)");
					resyncRequested = true;
					if (resultListener != null) {
						nextSyncListeners.Add(resultListener);
					}
				} else {
					DebugLog("Synchronize: Sync requested when sync was already in progress (skipping)");
					if (resultListener != null) {
						resultListener(SyncResult.Error);
					}
				}
				return;
			}
			
			// Added before the recovery step, so a recovery conflict that returns Cancel leaves
			// this listener waiting for a later sync's result.
			if (resultListener != null) {
				syncListeners.Add(resultListener);
			}
			
			// A waiting recovery record is written into the backing before the normal sync; for
			// non-support data it goes through HandleConflict with the recovery key, and a Local
			// result leaves dataToWrite null so the local record is kept.
			if (waitingRecoveryData != null) {
				DebugLog("Applying waiting recovery data instead of synchronizing.");
				string dataToWrite = null;
				if (recoveryDataForSupport) {
					dataToWrite = waitingRecoveryData;
				} else {
					string localRecord = Backing.GetData();
					Debug.Log("local record string: " + localRecord);
					ConflictResolution resolution = HandleConflict (localRecord, waitingRecoveryData, RecoveryDataConflictKey);
					if (resolution.Type == ConflictResolutionType.Cancel) {
						return;
					} else if (resolution.Type == ConflictResolutionType.Remote) {
						dataToWrite = waitingRecoveryData;
					} else if (resolution.Type == ConflictResolutionType.NewData) {
						dataToWrite = resolution.NewData;
					}
				}
				
				if (dataToWrite != null) {
					Backing.PutData(dataToWrite);
				}
				waitingRecoveryData = null;

				// Support recovery ends here: SyncSucceeded reloads the record just written and
				// notifies listeners with Success without a backing sync.
				if (recoveryDataForSupport) {
					recoveryDataForSupport = false;
					SyncSucceeded (null, null);
					return;
				}
			}

			// Actually begin synchronization (retries should have been counted already)
			if (!isRetry) {
				syncFirstRequested = TimeManager.GetElapsedRealtime ();
			}
			
			if (!Backing.CanSync)
			{
				RetrySyncLater();
				return;
			}
			
			DebugLog("Synchronize: Starting sync");
			
			try {
				// About to invoke asynchronous sync
				syncInProgress = true;
				
				// Snapshot of the local record before syncing; HandleLoadingGame compares the
				// synced game with the game rebuilt from it to decide whether to replace or merge.
				dataAtSyncStart = Backing.GetData();
				
				Backing.Synchronize();
			} catch (Exception e) {
				UnityEngine.Debug.LogException(e);
				syncInProgress = false;
				NotifySyncResultListeners(SyncResult.Error);
			}
		}
		
		/// <summary>
		/// Retries every TrySyncIntervalMillis until the next attempt would pass
		/// AuthorizationTimeoutMillis. Example: first request at 0; a check at 7750 gives 7750 +
		/// 250 = 8000, not greater than 8000, so one more retry runs; at 8000 it gives up. The
		/// delay is passed in seconds (250 / 1000 = 0.25), and retries add no listener, so existing
		/// listeners wait for the final result.
		/// </summary>
		private void RetrySyncLater ()
		{
			var now = TimeManager.GetElapsedRealtime ();
			if (now - syncFirstRequested + TrySyncIntervalMillis > AuthorizationTimeoutMillis) {
				DebugLog("Giving up attempt to synchronize (timed out.)");
				NotifySyncResultListeners(SyncResult.Error);
			} else {
				ThreadingUtil.Instance.RunLater(() => {
					Synchronize (true, false, null);
				}, TrySyncIntervalMillis / 1000f);
			}
		}

		/// <summary>
		/// Clears the in-progress and unsynchronized flags, stamps LastSync, reloads the synced
		/// record, and notifies the current listeners before any queued resync starts.
		/// </summary>
		private void SyncSucceeded(object sender, SyncSucceededEventArgs args)
		{
			DebugLog("SyncSucceeded");
			
			// About to stop asynchronous sync
			syncInProgress = false;

			// After an actual complete sync there is no data awaiting sync (we just synced everything)
			hasUnsynchronizedData = false;

			LastSync = DateTime.Now;

			TSaveGame game;
			TMainData mainData;
			Error loadError = LoadData(out game, out mainData);
			HandleLoadingGame(true, loadError, game, mainData);

			NotifySyncResultListeners(SyncResult.Success);

			// NotifySyncResultListeners has just emptied syncListeners, so swapping the lists
			// makes the queued listeners current and leaves an empty list for the next queue.
			if (resyncRequested) {
				DebugLog("Starting another sync because a resync was requested");
				resyncRequested = false;

				// Move the next sync listeners into the current sync listeners list, and invalidate the current
				// sync listeners.
				var cur = nextSyncListeners;
				nextSyncListeners = syncListeners;
				syncListeners = cur;

				Synchronize(false, null);
			}
		}

		private void SyncFailed(object sender, SyncFailedEventArgs args)
		{
			DebugLog("SyncFailed (" + args + ")");

			// About to stop asynchronous sync
			syncInProgress = false;

			// A failure while a user decision is pending is reported as Conflict, otherwise as
			// Failed; both the current and the queued listeners receive it, and ValidateToken runs
			// only in the Failed case.
			if (conflicted && nextConflictResolution.Type == ConflictResolutionType.Cancel)
			{
				NotifySyncResultListeners(SyncResult.Conflict);
				NotifySyncResultListeners(SyncResult.Conflict, nextSyncListeners);
			}
			else
			{
				NotifySyncResultListeners(SyncResult.Failed);
				NotifySyncResultListeners(SyncResult.Failed, nextSyncListeners);

				if (IdentityProvider != null)
				{
					IdentityProvider.ValidateToken();
				}
			}
		}
		
		/// <summary>
		/// Each listener is called once and then removed; an exception from one is logged so the
		/// rest still run.
		/// </summary>
		private void NotifySyncResultListeners(SyncResult result, List<Action<SyncResult>> listeners = null)
		{
			if (listeners == null) {
				listeners = syncListeners;
			}
			
			foreach (var listener in listeners) {
				try {
					listener(result);
				} catch(Exception e) {
					// Prevent exceptions in one listener from affecting other listeners
					UnityEngine.Debug.LogException(e);
				}
			}
			
			listeners.Clear();
		}

		/// <summary>
		/// Must equal the byte length of HashData's result: LoadRecord and SaveRecord cut the
		/// footer at HashLength while comparing and copying computedHash.Length bytes. The default
		/// 16 matches MD5.
		/// </summary>
		protected virtual int HashLength {
			get {
				return 16;
			}
		}
		
		/// <summary>
		/// Computes MD5 over Secret1, then data[start .. start+length), then Secret2, so the footer
		/// depends on those fields as well as the record bytes.
		/// </summary>
		protected virtual byte[] HashData(byte[] data, int start, int length)
		{
			// The hope is that this offers a very slight level of protection against simple modifications of data.
			// It doesn't actually protect against modifications much, because an attacker can just recompute the hash. 
			MD5 md5 = MD5.Create();

			md5.TransformBlock (Secret1, 0, Secret1.Length, Secret1, 0);

			md5.TransformBlock(data, start, length, 
				data, 0);

			md5.TransformFinalBlock (Secret2, 0, Secret2.Length);

			return md5.Hash;
		}

		/// <summary>
		/// Applies a load result. With fromSync false a successful load simply becomes the current
		/// game; with fromSync true the synced game either replaces the current game or is merged
		/// into it. Error codes show a message or a version error, and only the initial load falls
		/// back to a new game.
		/// </summary>
		private void HandleLoadingGame(bool fromSync, Error error, TSaveGame saveGame, TMainData mainData)
		{
			switch (error.Code) {
			case ErrorCode.NoError:
				if (fromSync) {
					if (saveGame != null) {
						// Test whether the local game is still using the data at sync start
						TMainData mainDataAtSyncStart;
						TSaveGame gameAtSyncStart = null;
						// Rebuilds the game as it was at sync start; if that fails,
						// gameAtSyncStart stays null and only the comparison with the current game
						// counts.
						Error recordLoadError = LoadRecord(this.dataAtSyncStart, out mainDataAtSyncStart);
						if (recordLoadError.Code == ErrorCode.NoError) {
							recordLoadError = LoadSaveGameFromMainData(mainDataAtSyncStart, out gameAtSyncStart);
						}
						if (recordLoadError.Code != ErrorCode.NoError) {
							Debug.LogWarning("Couldn't reload data from sync start: " + recordLoadError.Code);
						}

						// The synced game replaces the current one when there is no current game,
						// when a conflict was pending, or when ShouldReplaceCurrentGameWithGame
						// approves it both against the current game and against the game at sync
						// start. Otherwise the remote main data is merged into the current game.
						if (currentSaveGame == null || conflicted || 
							(ShouldReplaceCurrentGameWithGame(currentSaveGame, saveGame) &&
								(gameAtSyncStart == null || ShouldReplaceCurrentGameWithGame(gameAtSyncStart, saveGame)))) {

							Dictionary<string, object> userInfo = new Dictionary<string, object> {{ DataReloadReasonKey, DataReloadReasonSync }};
							NotificationCenter.DefaultCenter.PostNotification(DataWillReloadNotification, this, userInfo);

							// Merge local game into the new game
							if (currentSaveGame != null) {
								// The local game is merged into the incoming one before being
								// resigned, and conflicted is cleared here, which unblocks
								// SaveData.
								saveGame.Merge(currentSaveGame);
								currentSaveGame.ResignCurrentGame();
							}
							conflicted = false;
							currentSaveGame = saveGame;
							if (saveGame != null) {
								saveGame.BecomeCurrentGame();
							}
							DataDidReload();
							NotificationCenter.DefaultCenter.PostNotification(DataDidReloadNotification, this, userInfo);
						} else {
							// Merge remote game into the local game
							currentSaveGame.Merge(mainData);
						}
					}
				} else {
					if (currentSaveGame != null) {
						currentSaveGame.ResignCurrentGame();
					}
					currentSaveGame = saveGame;
					if (saveGame != null) {
						saveGame.BecomeCurrentGame();
					}
				}
				
				DidLoadGame();
				break;
				
			// Missing data leaves the current game untouched; during a sync it is not logged.
			case ErrorCode.NoData:
				if (fromSync) {
					// Sync gets called often; don't report missing data
				} else {
					DebugLog("No existing save game data");
				}
				break;
				
			case ErrorCode.IncomprehensibleData:
			case ErrorCode.BadChecksum:
			case ErrorCode.DeserializationError:
			case ErrorCode.ValidationError:
			case ErrorCode.ForbiddenData:
				Exception exception = error.Exception;
				if (exception != null) {
					UnityEngine.Debug.LogException(exception);
				}
				// Covers unreadable, tampered, forbidden, undeserializable and invalid records
				// with a message built from the error code.
				DisplayMessage(Message.ErrorLoadingData, ErrorCodeExtensions.ToUserFriendlyString(error.Code));
				break;
				
			case ErrorCode.IncompatibleData:
				ReportIncompatibleVersionError(error);
				break;
				
			default:
				UnityEngine.Debug.LogError("Unhandled error: " + error.Code);
				DisplayMessage(Message.UnknownErrorLoadingData, ErrorCodeExtensions.ToUserFriendlyString(error.Code));
				break;
			}
			
			// Only the constructor's initial load creates a fresh game on failure; after a sync
			// the existing game stays in place.
			if (!fromSync && currentSaveGame == null) {
				MakeNewSaveGame();
			}
		}

		private void RestorePreviousSessionListener(IdentityProvider provider, IdentityProviderError? error)
		{
			if (error != null)
			{
				// Matches the RestoreLoginError formats: {0} is the error message in the body and
				// {1} the provider name in the title.
				DisplayMessage(Message.RestoreLoginError, IdentityProviderErrorMethods.GetErrorMessage(error.Value), provider.LocalizedProviderName);
			}
		}
		
		public const int PauseSavePriority = 10;

		/// <summary>
		/// Records the pause time for OnResume, then saves and requests a sync.
		/// </summary>
		private void OnPause()
		{
			pausedTime = Time.realtimeSinceStartup;
			SaveOnLeave ();
		}
		
		private void OnShutdown()
		{
			SaveOnLeave ();
		}

		/// <summary>
		/// Resyncs only after more than 900 seconds away; shorter pauses rely on the sync requested
		/// when pausing.
		/// </summary>
		private void OnResume()
		{
			var elapsed = Time.realtimeSinceStartup - pausedTime;
			if (elapsed > PauseSynchronizeTimeThreshold) {
				// Bring the user's game up to date
				Synchronize (true);
			}
		}

		/// <summary>
		/// The subclass hook runs before SaveData(true), so its changes are part of the saved
		/// record; the sync is queued if one is already running.
		/// </summary>
		private void SaveOnLeave()
		{
			WillSaveForPause();

			// Save local changes and persist the game data immediately.
			SaveData(true);
		}

		/// <summary>Handle a conflict produced by the backing.</summary>
		private ConflictResolution HandleConflict (string localRecord, string remoteRecord, string conflictKey)
		{
			// Order of checks: missing local data takes remote, missing remote data keeps local,
			// any version mismatch cancels, two valid records go through the merge policy, a
			// single valid record wins with a message, and two unreadable records take remote. UI
			// calls go through RunOnUnityMainThread.
			TMainData localMainData;
			TMainData remoteMainData;
			Error localError = LoadMainRecord(localRecord, out localMainData);

			if (localError.Code == ErrorCode.NoData) {
				// Local data is nonexistent
				return ConflictResolution.RemoteResolution;
			}

			Error remoteError = LoadMainRecord(remoteRecord, out remoteMainData);
			if (remoteError.Code == ErrorCode.NoData) {
				// Remote data is nonexistent (keep the local data.)
				return ConflictResolution.LocalResolution;
			}

			if (localError.Code == ErrorCode.IncompatibleData || remoteError.Code == ErrorCode.IncompatibleData) {
				ThreadingUtil.Instance.RunOnUnityMainThread(() => {
					if (localError.Code == ErrorCode.IncompatibleData) {
						ReportIncompatibleVersionError(localError);
					}
					else
					{
						ReportIncompatibleVersionError(remoteError);
					}
				});
				
				DebugLog("Aborting sync due to version error");
				return ConflictResolution.CancelResolution;
			}

			if (localError.Code == ErrorCode.NoError || remoteError.Code == ErrorCode.NoError) {
				if (localError.Code == ErrorCode.NoError && remoteError.Code == ErrorCode.NoError) {

					// Local triviality is checked first, so if both records are trivial the remote
					// one is used.
					if (IsNonmergeableDataTrivial (localMainData)) {
						nextConflictResolution = ConflictResolution.RemoteResolution;
					} else if (IsNonmergeableDataTrivial (remoteMainData)) {
						nextConflictResolution = ConflictResolution.LocalResolution;
					} else if (ConflictResolutionRequiresUserAction (localMainData, remoteMainData)) {
						conflicted = true;
						// A choice made through Resolve applies only to the conflict key it named.
						// Example: Resolve(true, "k1") followed by a conflict under key "k2"
						// resets to Cancel and asks the user again.
						if (conflictKey != resolvedConflictKey) {
							// Set this to Cancel until the user has resolved
							nextConflictResolution = ConflictResolution.CancelResolution;
						}

						// Without a pending Local or Remote choice, the user is shown the conflict
						// and the sync is cancelled; Resolve later restarts it with the choice.
						if (nextConflictResolution.Type != ConflictResolutionType.Local && nextConflictResolution.Type != ConflictResolutionType.Remote) {
							TSaveGame localGame = CreateSaveGameFromData (localMainData);
							localGame.Merge (remoteMainData);
							TSaveGame remoteGame = CreateSaveGameFromData (remoteMainData);
							remoteGame.Merge (localMainData);

							ThreadingUtil.Instance.RunOnUnityMainThread (() => {
								// Inform user of conflict
								PresentConflictToUser (localMainData, remoteMainData, conflictKey);
							});

							DebugLog("Aborting sync to wait for user input on conflict resolution");
							return ConflictResolution.CancelResolution;
						}
					} else {
						// Neither side is trivial and no user action is needed, so local data is
						// used as the base.
						nextConflictResolution = ConflictResolution.LocalResolution;
					}

					TMainData mainToUse;
					TMainData mainToMerge;
					if (nextConflictResolution.Type == ConflictResolutionType.Local)
					{
						mainToUse = localMainData;
						mainToMerge = remoteMainData;
					}
					else
					{
						mainToUse = remoteMainData;
						mainToMerge = localMainData;
					}

					// Reset before merging so the user's choice applies to this one conflict only.
					nextConflictResolution = ConflictResolution.CancelResolution; // reset resolution

					// Merge the non-mergeable data into the "use" item
					TSaveGame merging = CreateSaveGameFromData(mainToUse);
					merging.Merge(mainToMerge);
					
					// Save the merged game
					mainToUse.ClearBytesForMerge();
					string result = SaveRecord (mainToUse);
					if (result == null)
					{
						Debug.LogError("Unable to produce new record when merging data.");
						return ConflictResolution.CancelResolution;
					}
					else
					{
						return ConflictResolution.ResolutionWithValue(result);
					}
				} else {
					// Error loading one of the records => Use the other
					Message message;
					string errorDetail;
					ConflictResolution resolution;
					// Exactly one record loaded, so the readable one wins and the message names
					// which side was lost.
					if (localError.Code != ErrorCode.NoError) {
						message = Message.ErrorLoadingConflictLocalData;
						errorDetail = localError.Code.ToUserFriendlyString();
						resolution = ConflictResolution.RemoteResolution;
					} else {
						message = Message.ErrorLoadingConflictRemoteData;
						errorDetail = remoteError.Code.ToUserFriendlyString();
						resolution = ConflictResolution.LocalResolution;
					}

					ThreadingUtil.Instance.RunOnUnityMainThread(() => {
						DisplayMessage(message, errorDetail);
					});
					return resolution;
				}
			} else {
				// Both are incomprehensible => Use the remote
				return ConflictResolution.RemoteResolution;
			}
		}

		/// <summary>
		/// Disables saving for the rest of the process, then picks the message from the UserInfo
		/// key: "appVersion" comes from LoadMainRecord as a dotted version, "recordVersion" from
		/// LoadRecord as the two header digits.
		/// </summary>
		private void ReportIncompatibleVersionError(Error error) 
		{
			// We don't allow saving because we don't want to ever overwrite the game because of a bug in an old version.
			savingDisabled = true;
			
			string appVersion = error.UserInfo.Get<string, string, object>("appVersion", null);
			string recVersion = error.UserInfo.Get<string, string, object>("recordVersion", null);
			if (appVersion != null) {
				ReportIncompatibleVersion(Message.IncompatibleVersionError, appVersion);
			} else {
				ReportIncompatibleVersion(Message.IncompatibleRecordVersionError, recVersion);
			}
		}

		public bool IsRecoveryConflict (string conflictKey)
		{
			// HandleConflict receives RecoveryDataConflictKey as its key when a recovery record is
			// applied, so this tells those conflicts apart in PresentConflictToUser.
			return conflictKey == RecoveryDataConflictKey;
		}

		/// <summary>
		/// Resolves the conflict using the named resolution. 
		/// </summary>
		/// <param name="useRemoteData">If set to <c>true</c> the remote data is kept, if <c>false</c>, the local data is kept.</param>
		/// <param name="resolveKey">Resolve key.</param>
		/// <param name="resultListener">Result listener.</param>
		public void Resolve(bool useRemoteData, string resolveKey, Action<SyncResult> resultListener)
		{
			// The choice is consumed by the next HandleConflict; the sync is not forced, so if one
			// is already running the listener gets Error and the choice stays pending.
			nextConflictResolution = useRemoteData ? ConflictResolution.RemoteResolution : ConflictResolution.LocalResolution;
			resolvedConflictKey = resolveKey;
			Synchronize(false, resultListener);
		}

		/// <summary>
		/// saveGame stays null on any error; hasUnsynchronizedData is refreshed from the backing so
		/// a save made before a restart is still counted as unsynced.
		/// </summary>
		private Error LoadData(out TSaveGame saveGame, out TMainData mainData)
		{
			saveGame = null;

			string data = Backing.GetData();

			hasUnsynchronizedData = Backing.HasUnsynchronizedData;

			var err = LoadMainRecord(data, out mainData);
			if (err.Code != ErrorCode.NoError) {
				return err;
			}

			return LoadSaveGameFromMainData(mainData, out saveGame);
		}

		private Error LoadSaveGameFromMainData(TMainData mainData, out TSaveGame saveGame)
		{
			saveGame = null;
			// Building the game and validating it fail separately: a throwing build gives
			// DeserializationError, a false or throwing Validate gives ValidationError.
			try {
				saveGame = CreateSaveGameFromData(mainData);
			} catch (Exception e) {
				UnityEngine.Debug.LogError("Deserialization failed");
				UnityEngine.Debug.LogException(e);
				mainData = null;
				return new Error(ErrorCode.DeserializationError, e);
			}
			
			try {
				if (!saveGame.Validate()) {
					UnityEngine.Debug.LogException(new Exception("Validate returned false"));
					return new Error(ErrorCode.ValidationError);
				}
			} catch (Exception e) {
				UnityEngine.Debug.LogException(e);
				return new Error(ErrorCode.ValidationError, e);
			}

			return new Error(ErrorCode.NoError);
		}

		public Error LoadMainRecord (string mainRecordData, out TMainData mainData)
		{
			try {
				var error = LoadRecord(mainRecordData, out mainData);
				if (error.Code != ErrorCode.NoError) {
					return error;
				}
				// Example: MinAppVersion 20305 gives major 2, minor 3 (305 / 100) and patch 5, so
				// the error carries "2.3.5". DeserializeAll runs only after this check passes.
				if (mainData.Metadata.MinAppVersion > CurrentAppVersion) {
					int minVersion = mainData.Metadata.MinAppVersion;
					int major = minVersion / 10000;
					minVersion -= (major * 10000);
					
					int minor = minVersion / 100;
					minVersion -= (minor * 100);
					
					int patch = minVersion;
					
					string minVersionText = major + "." + minor + "." + patch;
					
					mainData = null;
					return new Error(ErrorCode.IncompatibleData, new Dictionary <string, object> { { "appVersion", minVersionText } });
				}
				mainData.DeserializeAll ();
				return error;
			} catch (Exception e) {
				// Loading caused an exception
				// Record may be somehow corrupted
				mainData = null;
				UnityEngine.Debug.LogException(e);
				return new Error(ErrorCode.DeserializationError, e);
			}
		}

		/// <summary>
		/// Guards run in order: disabled saving and a pending conflict return Error, a missing game
		/// returns NotRequired. The save is skipped when the new data matches LastSaveData apart
		/// from metadata, unless forced or unsynced data exists; after writing,
		/// hasUnsynchronizedData stays true until the next successful sync, so every save until
		/// then writes again.
		/// </summary>
		public SaveResult SaveData(bool synchronize=false, bool forceSave=false, Action<SyncResult> syncListener = null)
		{
			if (savingDisabled) {
				DebugLog("Not saving game because saving is disabled");
				return SaveResult.Error;
			}

			if (conflicted) {
				DebugLog("Not saving because there is an unresolved conflict.");
				return SaveResult.Error;
			}

			if (currentSaveGame == null) {
				DebugLog("Not saving because there is no game to save");
				return SaveResult.NotRequired;
			}

			MightSaveData ();

			TMainData mainData = CreateDataFromSaveGame (currentSaveGame, new Metadata(CurrentAppVersion, MinAppVersion));
			if (!forceSave && !hasUnsynchronizedData && mainData.DataIdenticalExceptMetadata (currentSaveGame.LastSaveData)) {
				// Nothing has changed since the last save.
				DebugLog("Not saving because nothing important has changed.");
				return SaveResult.NotRequired;
			}
			DebugLog("Saving game with identity: " + mainData.IdentityData);

			string record = SaveRecord(mainData);
			Backing.PutData(record);
			hasUnsynchronizedData = true;

			if (synchronize) {
				Synchronize(true, syncListener);
			}

			// Recorded only after a write, so a skipped save keeps comparing against the last data
			// actually written.
			currentSaveGame.LastSaveData = mainData;
			
			return SaveResult.Success;
		}

		/// <summary>
		/// Produces a record for any game without touching the backing, the current game or the
		/// unsynced flag.
		/// </summary>
		public string SaveDataToString(TSaveGame saveGame, Metadata metadata=null)
		{
			if (metadata == null) {
				metadata = new Metadata(CurrentAppVersion, MinAppVersion);
			}
			TMainData mainData = CreateDataFromSaveGame (saveGame, metadata);
			return SaveRecord(mainData);
		}

		/// <summary>
		/// The record must load and, unless forSupport, carry the same provider key and ID as the
		/// current provider, which must be non-null here. It is only queued: the next Synchronize
		/// applies it, so NoError means accepted, not yet written.
		/// </summary>
		public Error LoadRecoveryData(string recoveryData, bool forSupport)
		{
			TMainData mainData;
			var error = LoadMainRecord(recoveryData, out mainData);
			if (error.Code != ErrorCode.NoError) {
				return error;
			}

			if (!forSupport) {
				string providerKey = provider.ProviderKey;
				string identity = provider.Identity;
				if (mainData.IdentityData.ID != identity ||
				    mainData.IdentityData.Provider != providerKey) {

					string username = "(Invalid; No user specified)";
					if (!string.IsNullOrEmpty(mainData.IdentityData.IdentityName)) {
						username = mainData.IdentityData.IdentityName;
					}
					return new Error(ErrorCode.InvalidUser, new Dictionary<string, object> { { "requiredUser", username } });
				}
			}

			waitingRecoveryData = recoveryData;
			recoveryDataForSupport = forSupport;

			Synchronize (true);

			return new Error (ErrorCode.NoError);
		}

		/// <summary>
		/// Loads the record: checks the header, decodes the text, verifies the hash, rejects forbidden
		/// data, then deserializes the record with BinaryFormatter. Does not call DeserializeAll on it.
		/// </summary>
		/// <param name="loadedRecord">Loaded record.</param>
		private Error LoadRecord<T>(string stringValue, out T loadedRecord) where T : class
		{
			loadedRecord = null;

			// A null string means nothing was stored and is reported as NoData, which callers
			// treat as "no save" rather than an error.
			if (stringValue == null) {
				return new Error(ErrorCode.NoData);
			}

			if (stringValue.Length < 4) {
				UnityEngine.Debug.LogException(new Exception("Data format unrecognized; too short to be a valid record."));
				return new Error(ErrorCode.IncomprehensibleData);
			}

			// The header is "Mk" plus two version digits; anything else is IncomprehensibleData.
			char c1 = stringValue[2];
			char c2 = stringValue[3];
			if (stringValue[0] != 'M' || stringValue[1] != 'k' || c1 < '0' || c1 > '9' || 
			    c2 < '0' || c2 > '9')
			{
				UnityEngine.Debug.LogException(new Exception("Data format unrecognized; starts with " + stringValue.Substring(0, 4)));
				return new Error(ErrorCode.IncomprehensibleData);
			}

			// Only versions 00 and 01 load. Example: "Mk02..." returns IncompatibleData with
			// recordVersion "02".
			if (c1 != '0' || (c2 != '0' && c2 != '1')) {
				UnityEngine.Debug.LogError ("Record version " + c1 + c2 + " cannot be loaded.");
				return new Error (ErrorCode.IncompatibleData, new Dictionary<string, object> { { "recordVersion", c1.ToString () + c2.ToString () } });
			}

			// Version 00 has no encoding character and is always Base116; version 01 stores 'a' or
			// 'b' at index 4, with the payload starting at 5.
			int pos = 4;
			char encodingChar = 'b';
			if (c2 == '1') {
				if (stringValue.Length < 5) {
					UnityEngine.Debug.LogException (new Exception ("Data format unrecognized; too short to be a valid record. value: " + stringValue));
					return new Error (ErrorCode.IncomprehensibleData);
				}
				encodingChar = stringValue [4];
				pos = 5;
			}

			SaveEncoding encoding;
			if (encodingChar == 'a') {
				encoding = SaveEncoding.Ascii85;
			} else if (encodingChar == 'b') {
				encoding = SaveEncoding.Base116;
			} else {
				UnityEngine.Debug.LogException(new Exception("Data format unrecognized; format byte is neither 'a' nor 'b'."));
				return new Error (ErrorCode.IncomprehensibleData);
			}

			byte[] decoded = null;
			try {
				if (encoding == SaveEncoding.Ascii85) {
					decoded = Ascii85.Decode (stringValue, pos);
				} else {
					decoded = Base116.Decode (stringValue, pos);
				}
				DebugLog("Loaded " + decoded.Length + " bytes");
			} catch (Exception e) {
				UnityEngine.Debug.LogError("Malformed data");
				UnityEngine.Debug.LogException(e);
				return new Error(ErrorCode.IncomprehensibleData, e);
			}

			if (decoded.Length < HashLength) {
				UnityEngine.Debug.LogException(new Exception("Decoded data too short"));
				return new Error(ErrorCode.IncomprehensibleData);
			}

			// The hash covers every decoded byte except the last HashLength bytes, which hold the
			// stored footer.
			byte[] computedHash = HashData (decoded, 0, decoded.Length - HashLength);

			int startHashForFooter = decoded.Length - HashLength;
			for (int i = 0; i < computedHash.Length; i++) {
				byte byte1 = decoded[i + startHashForFooter];
				byte byte2 = computedHash[i];
				if (byte1 != byte2) {
					UnityEngine.Debug.LogError("Data is invalid (modified externally?)");
					return new Error(ErrorCode.BadChecksum);
				}
			}

			// Each forbidden entry is compared on the first computedHash.Length bytes; a full
			// match rejects the record even though its checksum is valid.
			byte[][] forbiddenHashes = ForbiddenHashes;
			if (forbiddenHashes != null) {
				for (int j = 0; j < forbiddenHashes.Length; j++) {
					var forbiddenHash = forbiddenHashes[j];
					bool differsFromForbidden = false;
					for (int i = 0; i < computedHash.Length; i++) {
						if (forbiddenHash[i] != computedHash[i]) {
							differsFromForbidden = true;
							break;
						}
					}
					
					if (!differsFromForbidden) {
						UnityEngine.Debug.LogError("Data is forbidden (cheater)");
						return new Error(ErrorCode.ForbiddenData);
					}
				}
			}

			try {
				// Only the payload before the footer is gunzipped and deserialized, with
				// SaveDataBinder controlling which types the formatter resolves.
				using (var ms = new MemoryStream(decoded, 0, decoded.Length - HashLength)) {
					using (var gz = new GZipInputStream(ms)) {
						var formatter = new BinaryFormatter();
						formatter.Binder = new SaveDataBinder();
						object record = formatter.Deserialize(gz);
						loadedRecord = record as T;
						// A record of any other type is refused rather than cast, since callers
						// rely on T.
						if (loadedRecord == null) {
							UnityEngine.Debug.LogException(new Exception("Expected " + typeof(T) + " but got " + record));
							return new Error(ErrorCode.DeserializationError);
						}
						return new Error(ErrorCode.NoError);
					}
				}
			} catch (Exception e) {
				UnityEngine.Debug.LogError("Deserialization failed");
				UnityEngine.Debug.LogException(e);
				return new Error(ErrorCode.DeserializationError, e);
			}
		}

		private string SaveRecord(object toSerialize)
		{
			using (var ms = new MemoryStream()) {
				// The gzip stream is closed before ms.ToArray so its final block and trailer are
				// in the buffer.
				using (var gz = new GZipOutputStream(ms)) {
					BinaryFormatter formatter = new BinaryFormatter();
					formatter.Serialize(gz, toSerialize);
				}

				byte[] maybeZipped = ms.ToArray();

				int dataEnd = maybeZipped.Length;
				// The array grows by HashLength for the footer; the hash covers only the first
				// dataEnd bytes, matching how LoadRecord checks it.
				Array.Resize(ref maybeZipped, dataEnd + HashLength);

				// Hash goes in the footer
				byte[] fileHash = HashData(maybeZipped, 0, dataEnd);

				Array.Copy(fileHash, 0, maybeZipped, dataEnd, fileHash.Length);

				char[] output = null;
				DebugLog("Saving " + maybeZipped.Length + " bytes");
				if (Encoding == SaveEncoding.Base116) {
					// The encoders leave the first 5 output characters free for the header filled
					// in below.
					Base116.Encode (maybeZipped, 0, maybeZipped.Length, ref output, 5);
				} else {
					Ascii85.Encode (maybeZipped, 0, maybeZipped.Length, ref output, 5);
				}

				output [0] = 'M';
				output [1] = 'k';

				// 2 version digits version 01
				output [2] = '0';
				output [3] = '1';

				output [4] = Encoding == SaveEncoding.Base116 ? 'b' : 'a';

				return new string(output);
			}
		}

		private void DebugLog(string message)
		{
			// All logging goes through the static SaveBacking.DebugLog.
			SaveBacking.DebugLog(message);
		}

		/// <summary>
		/// Virtual so subclasses can localize; placeholders are filled by GetMessage from
		/// DisplayMessage's arguments.
		/// </summary>
		protected virtual string GetMessageFormat(Message message)
		{
			switch (message) {
			case Message.LinkedToAnotherAccountKnown:
				return "Your game is linked to a different {0} account (\"{1}.\") You may only link one account to your game.";
			case Message.LinkedToAnotherAccountUnknown:
				return "Your game is linked to a different {0} account. You may only link one account to your game.";
			case Message.NotLinked:
				return "This account is not linked to your game. You can link this account to your game so that you can access your game from any device by going to the main menu and signing in.";
			case Message.ErrorLoadingData:
				return "Game progress will be lost. ({0})";
			case Message.UnknownErrorLoadingData:
				return "Game progress will be lost. ({0})";
			case Message.RestoreLoginError:
				return "{0}";
			case Message.ErrorLoadingConflictLocalData:
				return "Error in local data detected during sync conflict. ({0}) Local game will be lost, but remote game is usable.";
			case Message.ErrorLoadingConflictRemoteData:
				return "Error in remote data detected during sync conflict. ({0}) Remote game will be lost, but local game is usable.";
			case Message.IncompatibleVersionError:
				return "You must be running at least version {0} to load this game.";
			case Message.IncompatibleRecordVersionError:
				return "You must be running the most recent version. (Data version code {0})";
			}
			return "Unknown message: " + message;
		}

		/// <summary>
		/// NotLinked uses {0} and RestoreLoginError uses {1}, so the title and body read different
		/// arguments from the same array.
		/// </summary>
		protected virtual string GetMessageTitleFormat(Message message)
		{
			switch (message) {
			case Message.LinkedToAnotherAccountKnown:
				return "Wrong Account";
			case Message.LinkedToAnotherAccountUnknown:
				return "Wrong Account";
			case Message.NotLinked:
				return "{0} Account";
			case Message.ErrorLoadingData:
				return "Error Loading Game";
			case Message.UnknownErrorLoadingData:
				return "Unknown Error";
			case Message.RestoreLoginError:
				return "{1} Account";
			case Message.ErrorLoadingConflictLocalData:
				return "Error Loading Game";
			case Message.ErrorLoadingConflictRemoteData:
				return "Error Loading Game";
			case Message.IncompatibleVersionError:
				return "Upgrade Required";
			case Message.IncompatibleRecordVersionError:
				return "Upgrade Required";
			}
			
			return "Unknown title: " + message;
		}

		protected string GetMessage(Message message, object[] formatArguments)
		{
			// string.Format throws FormatException if a placeholder index exceeds the arguments,
			// e.g. LinkedToAnotherAccountKnown needs two.
			return string.Format(GetMessageFormat(message), formatArguments);
		}

		protected string GetMessageTitle(Message message, object[] formatArguments)
		{
			return string.Format(GetMessageTitleFormat(message), formatArguments);
		}

		/// <summary>
		/// Called from sync, load and linking paths with the arguments the message's formats
		/// expect.
		/// </summary>
		protected abstract void DisplayMessage(Message message, params object[] formatArguments);

		/// <summary>
		/// True for local data makes HandleConflict take remote, and true for remote keeps local,
		/// without asking the user.
		/// </summary>
		protected abstract bool IsNonmergeableDataTrivial(TMainData data);

		/// <summary>
		/// Consulted only when both records are valid and neither is trivial; true sets conflicted
		/// and hands the decision to the user.
		/// </summary>
		protected abstract bool ConflictResolutionRequiresUserAction(TMainData local, TMainData remote);

		/// <summary>
		/// Called before the pause and shutdown saves.
		/// </summary>
		protected virtual void WillSaveForPause()
		{
			// Optionally implemented
		}

		/// <summary>
		/// Called with the current game and with the game rebuilt from the sync-start record; both
		/// must approve for the synced game to replace the current one.
		/// </summary>
		protected abstract bool ShouldReplaceCurrentGameWithGame(TSaveGame currentGame, TSaveGame newGame);

		/// <summary>
		/// Called after a sync replacement or a sign-out, before DataDidReloadNotification is
		/// posted.
		/// </summary>
		protected virtual void DataDidReload()
		{
			// Optionally implemented
		}

		/// <summary>
		/// Called after every successful load, including syncs that only merged remote data into
		/// the current game.
		/// </summary>
		protected virtual void DidLoadGame()
		{
			// Optionally implemented
		}

		/// <summary>
		/// Called before the data is built, even when the save then turns out NotRequired.
		/// </summary>
		protected virtual void MightSaveData()
		{
			// Optionally implemented
		}

		/// <summary>
		/// Queued on the main thread; calling Resolve with the same key is what lets the next
		/// HandleConflict apply the user's choice.
		/// </summary>
		protected abstract void PresentConflictToUser(TMainData local, TMainData remote, string resolutionKey);

		/// <summary>
		/// Used by MakeNewSaveGame for the initial game, after sign-out and when CurrentSaveGame
		/// finds none.
		/// </summary>
		protected abstract TSaveGame CreateNewSaveGame();

		protected abstract TSaveGame CreateSaveGameFromData(TMainData data);

		/// <summary>
		/// Its result is serialized by SaveRecord and compared with LastSaveData, so it must carry
		/// all state worth saving.
		/// </summary>
		protected abstract TMainData CreateDataFromSaveGame(TSaveGame game, Metadata metadata);

		/// <summary>
		/// Reports the incompatible version.
		/// </summary>
		/// <param name="message">Message.</param>
		/// <param name="formatArguments">Format arguments.</param>
		protected abstract void ReportIncompatibleVersion(Message message, params object[] formatArguments);

		/// <summary>
		/// null means no hashes are forbidden; each entry must have at least as many bytes as
		/// HashData's result.
		/// </summary>
		protected virtual byte[][] ForbiddenHashes {
			get {
				return null;
			}
		}
	}
}
