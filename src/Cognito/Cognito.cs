/*
 * Wraps a native bridge library behind a static class, passing strings as UTF-16 (LPWStr) and
 * native arrays as pointers that NativeUtil decodes. Initialize must run first: it registers five
 * managed callbacks and then initializes the native side, and its result decides whether every
 * later call goes through or returns an empty default. During a sync the native side calls back
 * into this class. Conflicts go to the configurable ConflictHandler, whose answers are encoded as
 * short strings. Merges and deletions go to optional handlers. Sync success or failure is posted
 * as a NotificationCenter notification.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Rebar.Saving;
using Rebar.Util;
using UnityEngine;
using AOT;

namespace Cognito
{	
	/// <summary>
	/// Chooses how one local/remote record pair is resolved; returning a Cancel resolution cancels
	/// the whole sync.
	/// </summary>
	public delegate ConflictResolution ConflictHandler(string datasetName, Conflict conflict);
	/// <summary>
	/// The handler's result becomes the native deleted-dataset callback's return value; a null
	/// handler counts as true.
	/// </summary>
	public delegate bool DatasetDeletedHandler(string datasetName);
	public delegate void DatasetMergedHandler(string destinationDatasetName, string[] sourceDatasetNames);


	public static class Cognito
	{
		internal const string DllName = "CognitoBridge";

		public const string SyncSucceededNotification = "CognitoSyncSucceeded";
		public const string SyncFailedNotification = "CognitoSyncFailed";


		#region Private Static Members
		
		/// <summary>
		/// Set by Initialize whether or not native initialization succeeded, so Disabled stops
		/// logging its warning after that first call.
		/// </summary>
		private static bool initialized;

		/// <summary>
		/// The returned string is the encoded resolution built in OniOSConflict.
		/// </summary>
		[return: MarshalAs(UnmanagedType.LPWStr)]
		private delegate string ConflictCallback([MarshalAs(UnmanagedType.LPWStr)] string datasetName, IntPtr conflictRecords);
		private delegate bool DatasetDeletedCallback([MarshalAs(UnmanagedType.LPWStr)] string datasetName);
		private delegate void DatasetMergedCallback([MarshalAs(UnmanagedType.LPWStr)] string destinationDatasetName, IntPtr sourceDatasetNames);
		private delegate void SyncSuccessCallback([MarshalAs(UnmanagedType.LPWStr)] string datasetName);
		private delegate void SyncFailedCallback([MarshalAs(UnmanagedType.LPWStr)] string errorMsg);

		/// <summary>
		/// The delegates are kept in static fields so they stay reachable for as long as native
		/// code holds the function pointers made from them; if they were collected, a later
		/// callback would call into freed memory.
		/// </summary>
		private static readonly ConflictCallback conflictCallback = OniOSConflict;
		private static readonly DatasetDeletedCallback datasetDeletedCallback = OnDatasetDeleted;
		private static readonly DatasetMergedCallback datasetMergedCallback = OnDatasetsMerged;
		private static readonly SyncSuccessCallback syncSuccessCallback = OnSyncSucceeded;
		private static readonly SyncFailedCallback syncFailedCallback = OnSyncFailed;

		/// <summary>
		/// Must be called before CognitoBridgeInitialize, which Initialize does.
		/// </summary>
		[DllImport(DllName, EntryPoint = "CognitoBridgeSetCallbacks")]
		private static extern void CognitoBridgeSetCallbacks(ConflictCallback conflict, DatasetDeletedCallback datasetDeleted,
			DatasetMergedCallback datasetMerged, SyncSuccessCallback syncSucceeded, SyncFailedCallback syncFailed);

		[DllImport(DllName, EntryPoint = "CognitoBridgeInitialize")]
		private static extern bool CognitoBridgeInitialize(string cognitoAppID, string cognitoPoolID);

		[DllImport(DllName, EntryPoint = "CognitoBridgeWipe")]
		private static extern void CognitoBridgeWipe();

		[DllImport(DllName, EntryPoint = "CognitoBridgeRefreshDatasetMetadata")]
		private static extern bool CognitoBridgeRefreshDatasetMetadata();

		[DllImport(DllName, CharSet = CharSet.Unicode, EntryPoint = "CognitoBridgeOpenOrCreateDataset")]
		private static extern IntPtr CognitoBridgeOpenOrCreateDataset([MarshalAs(UnmanagedType.LPWStr)] string key);

		/// <summary>
		/// Returns a native pointer array that ListDatasets decodes with NativeUtil.ToIntPtrArray;
		/// ListDatasetNames decodes its string array with ToStringArray.
		/// </summary>
		[DllImport(DllName, EntryPoint = "CognitoBridgeListDatasets")]
		private static extern IntPtr CognitoBridgeListDatasets();

		[DllImport(DllName, EntryPoint = "CognitoBridgeListDatasetNames")]
		private static extern IntPtr CognitoBridgeListDatasetNames();

		[DllImport(DllName, CharSet = CharSet.Unicode, EntryPoint = "CognitoBridgeAddIdentityProvider")]
		private static extern bool CognitoBridgeAddIdentityProvider([MarshalAs(UnmanagedType.LPWStr)] string providerKey, [MarshalAs(UnmanagedType.LPWStr)] string token);

		[DllImport(DllName, CharSet = CharSet.Unicode, EntryPoint = "CognitoBridgeRemoveIdentityProvider")]
		private static extern bool CognitoBridgeRemoveIdentityProvider([MarshalAs(UnmanagedType.LPWStr)] string providerKey);

		[DllImport(DllName, CharSet = CharSet.Unicode, EntryPoint = "CognitoBridgeGetIdentityID")]
		[return: MarshalAs(UnmanagedType.LPWStr)]
		private static extern string CognitoBridgeGetIdentityID();
		
		/// <summary>Action codes for CognitoBridgePerformDebugActions besides the bridge's own actions, which count from 0.</summary>
		public enum CognitoDebugAction
		{
			GetActionsCount = -1
		}

		// For using with the Debug Menu only
		[DllImport(DllName, CharSet = CharSet.Unicode, EntryPoint = "CognitoBridgePerformDebugActions")]
		[return: MarshalAs(UnmanagedType.LPWStr)]
		public static extern string CognitoBridgePerformDebugActions(int action);
		
		// This is very important:
		// Even if we support Cognito (the native dll),
		// we may not have any data at all, in which case we are not really "using" Cognito
		[DllImport(DllName, CharSet = CharSet.Unicode, EntryPoint = "CognitoBridgeGetHasCredentials")]
		private static extern bool CognitoBridgeGetHasCredentials();

		#endregion


		#region Static Properties
		
		/// <summary>
		/// Starts true so Initialize attempts native setup, and is replaced by the native
		/// initialization result. Before Initialize runs, Supported reads true.
		/// </summary>
		private static bool supported = true;
		public static bool Supported
		{
			get
			{
				return supported;
			}
		}

		/// <summary>
		/// Holds only providers that were added with a non-null token. Contains is checked before
		/// adding, so the same provider appears at most once.
		/// </summary>
		public static readonly List<IdentityProvider> IdentityProviders = new List<IdentityProvider>();
		
		/// <summary>
		/// Before Initialize this logs and returns true. Afterwards it is true only if native
		/// initialization failed. Every public operation below checks it and returns an empty
		/// default.
		/// </summary>
		internal static bool Disabled
		{
			get
			{
				if (!initialized)
				{
					Debug.Log("Call Initialize before using Cognito!");
					return true;
				}
				
				return !Supported;
			}
		}
		
		// If not set, will use the default conflict handler implementation, which will take the greater of the
		// two LastModified fields.
		public static ConflictHandler ConflictHandler { get; set; }
		/// <summary>
		/// Optional. When null, a merge is decoded but nothing else happens.
		/// </summary>
		public static DatasetMergedHandler DatasetMergedHandler { get; set; }
		public static DatasetDeletedHandler DatasetDeletedHandler { get; set; }
		
		#endregion

		#region Private Static Methods

		/// <summary>
		/// The local record wins ties. With equal LastModified values the strict less-than fails
		/// and the local record is kept; remote wins only when it is strictly newer.
		/// </summary>
		private static ConflictResolution DefaultConflictHandlerImplementation(string datasetName, Conflict conflict)
		{
			if (conflict.LocalRecord.LastModified < conflict.RemoteRecord.LastModified)
			{
				return conflict.ResolveWithRemoteRecord();
				
			}
			else
			{
				return conflict.ResolveWithLocalRecord();
			}
		}

		/// <summary>
		/// Reads only the first resolution. "L" and "R" pass through unchanged. For "V", the new
		/// value itself (resolutions[1]) is returned, not the letter. A null or empty array, which
		/// results from a cancel or an exception, yields an empty string.
		/// </summary>
		[MonoPInvokeCallback(typeof(ConflictCallback))]
		[return: MarshalAs(UnmanagedType.LPWStr)]
		private static string OniOSConflict([MarshalAs(UnmanagedType.LPWStr)] string datasetName, IntPtr conflictRecords)
		{
			string[] resolutions = OnConflict(datasetName, conflictRecords);
			if (resolutions != null && resolutions.Length > 0)
			{
				switch (resolutions[0])
				{
				case "L":
					return "L";
				case "R":
					return "R";
				case "V":
					return resolutions[1];
				}
			}

			return string.Empty;
		}

		/// <summary>
		/// The native array alternates local and remote record pointers. For example, six pointers
		/// make three conflicts from the pairs (0,1), (2,3) and (4,5). Each conflict adds "L" or
		/// "R", or adds "V" followed by the new value, so the result is a flat list. A Cancel from
		/// any conflict discards everything, posts the sync-failed notification and returns null.
		/// An exception returns null without posting that notification.
		/// </summary>
		private static string[] OnConflict(string datasetName, IntPtr conflictRecords)
		{
			try
			{
				IntPtr[] conflictRecordArray = NativeUtil.ToIntPtrArray(conflictRecords);
				// Integer division. An odd pointer count would make i+1 index past the array, and
				// that exception lands in the catch.
				Conflict[] conflicts = new Conflict[conflictRecordArray.Length/2];
				for (int i = 0; i < conflictRecordArray.Length; i+=2)
				{
					conflicts[i/2] = new Conflict(new Record(conflictRecordArray[i + 0]), new Record(conflictRecordArray[i + 1]));
				}

				List<string> resolutions = new List<string>();
				// Falls back to the newer-wins default when no handler has been assigned.
				ConflictHandler conflictHandler = ConflictHandler ?? new ConflictHandler(DefaultConflictHandlerImplementation);
				foreach (Conflict conflict in conflicts)
				{
					ConflictResolution resolution = conflictHandler.Invoke(datasetName, conflict);
					switch (resolution.Type)
					{
					case ConflictResolutionType.Local:
						resolutions.Add("L");
						break;
					case ConflictResolutionType.Remote:
						resolutions.Add("R");
						break;
					case ConflictResolutionType.NewData:
						resolutions.Add("V");
						// A null value still writes "V" plus an empty string, so the "V" is always
						// followed by a value entry.
						if (resolution.NewData == null)
						{
							Debug.LogError("Invalid conflict resolution. Must specify non-null new data when resolving a conflict with a new value.");
							resolutions.Add(string.Empty);
						}
						else
						{
							resolutions.Add(resolution.NewData);
						}
						break;
					case ConflictResolutionType.Cancel:
						// Setting the list to null also acts as the flag that ends the loop below.
						resolutions = null;
						break;
					}

					if (resolutions == null)
					{
						break;
					}
				}

				// The array is taken before the conflicts are disposed, so it does not depend on
				// the records that Dispose releases.
				string[] resolutionArray = resolutions == null ? null : resolutions.ToArray();
				foreach (Conflict conflict in conflicts)
				{
					conflict.Dispose();
				}

				if (resolutions == null)
				{
					// The "canceled" text is not forwarded, because OnSyncFailed ignores its
					// argument.
					OnSyncFailed("canceled");
				}

				return resolutionArray;
			}
			catch (Exception e)
			{
				Debug.LogError("Exception during conflict handler. Canceling sync.");
				Debug.LogException(e);
				return null;
			}
		}

		/// <summary>
		/// Exceptions from the handler are logged and swallowed here, so none propagate back into
		/// the native caller.
		/// </summary>
		[MonoPInvokeCallback(typeof(DatasetMergedCallback))]
		private static void OnDatasetsMerged([MarshalAs(UnmanagedType.LPWStr)] string destinationDatasetName, IntPtr sourceDatasetNames)
		{
			try 
			{
				string[] sourceDatasets = NativeUtil.ToStringArray(sourceDatasetNames);

				DatasetMergedHandler mergeCallback = DatasetMergedHandler;
				if (mergeCallback != null)
				{
					mergeCallback(destinationDatasetName, sourceDatasets);
				}
			}
			catch (Exception e)
			{
				Debug.LogError("Exception during OnDatasetsMerged handler.");
				Debug.LogException(e);
			}
		}

		/// <summary>
		/// Returns false only when a handler exists and returns false. A missing handler or a
		/// throwing handler both yield true.
		/// </summary>
		[MonoPInvokeCallback(typeof(DatasetDeletedCallback))]
		private static bool OnDatasetDeleted([MarshalAs(UnmanagedType.LPWStr)] string datasetName)
		{
			try
			{
				DatasetDeletedHandler callback = DatasetDeletedHandler;
				if (callback != null && !callback(datasetName))
				{
					return false;
				}
				
				return true;
			}
			catch (Exception e)
			{
				Debug.LogError("Exception during OnDatasetDeleted handler. deleting dataset anyway.");
				Debug.LogException(e);
				return true;
			}
		}

		/// <summary>
		/// The dataset name is dropped, and the notification is posted with a null payload through
		/// PostNotificationOnMainThread.
		/// </summary>
		[MonoPInvokeCallback(typeof(SyncSuccessCallback))]
		private static void OnSyncSucceeded([MarshalAs(UnmanagedType.LPWStr)] string datasetName)
		{
			NotificationCenter.DefaultCenter.PostNotificationOnMainThread(SyncSucceededNotification, null);
		}
		
		/// <summary>
		/// The error message is dropped, so observers cannot tell a cancel from any other failure.
		/// </summary>
		[MonoPInvokeCallback(typeof(SyncFailedCallback))]
		private static void OnSyncFailed([MarshalAs(UnmanagedType.LPWStr)] string errorMsg)
		{
			NotificationCenter.DefaultCenter.PostNotificationOnMainThread(SyncFailedNotification, null);
		}

		
		#endregion

		/// <summary>
		/// Callbacks are registered before native initialization. If Supported is already false,
		/// the native side is skipped entirely. initialized is set on both paths, so Disabled then
		/// depends only on supported.
		/// </summary>
		public static void Initialize (string cognitoAppID, string cognitoPoolID)
		{
			if (!Supported)
			{
				Debug.Log("Cognito is not supported on this platform.");
			}
			else
			{
				CognitoBridgeSetCallbacks(conflictCallback, datasetDeletedCallback, datasetMergedCallback, syncSuccessCallback, syncFailedCallback);
				// A false result here disables every later call for the rest of the session.
				supported = CognitoBridgeInitialize(cognitoAppID, cognitoPoolID);
				if (!supported)
				{
					Debug.LogError("Error initializing cognito. Cognito will be disabled.");
				}
			}

			initialized = true;
		}

		/// <summary>
		/// Returns null when disabled or when the native side returns a zero pointer. Otherwise the
		/// caller owns the Dataset and should dispose it.
		/// </summary>
		public static Dataset OpenOrCreateDataset(string datasetName)
		{
			if (Disabled)
			{
				return null;
			}
			
			IntPtr datasetPointer = CognitoBridgeOpenOrCreateDataset(datasetName);
			if (datasetPointer == IntPtr.Zero)
			{
				return null;
			}
			
			return new Dataset(datasetPointer);
		}

		public static void RefreshDatasetMetadata()
		{
			if (Disabled)
			{
				return;
			}

			CognitoBridgeRefreshDatasetMetadata();
		}

		/// <summary>
		/// Returns an empty array when disabled, whereas ListDatasetNames returns null in the same
		/// case.
		/// </summary>
		public static DatasetMetadata[] ListDatasets()
		{
			if (Disabled)
			{
				return new DatasetMetadata[0];
			}
			
			IntPtr datasetMetadataPointer = CognitoBridgeListDatasets();
			IntPtr[] datasetMetadataPointers = NativeUtil.ToIntPtrArray(datasetMetadataPointer);
			DatasetMetadata[] datasetMetadata = new DatasetMetadata[datasetMetadataPointers.Length];
			for(int i = 0; i < datasetMetadataPointers.Length; i++)
			{
				datasetMetadata[i] = new DatasetMetadata(datasetMetadataPointers[i]);
			}
			
			return datasetMetadata;
		}
		
		public static string[] ListDatasetNames()
		{
			if (Disabled)
			{
				return null;
			}
			
			IntPtr datasetNamesPointer = CognitoBridgeListDatasetNames();
			return NativeUtil.ToStringArray(datasetNamesPointer);
		}
		
		public static void Wipe()
		{
			if (Disabled)
			{
				return;
			}
			
			CognitoBridgeWipe();
		}

		/// <summary>
		/// Null when disabled; otherwise the string marshalled from the native call.
		/// </summary>
		public static string IdentityID
		{
			get
			{
				if (Disabled)
				{
					return null;
				}
				
				return CognitoBridgeGetIdentityID();
			}
		}

		// Even if we support Cognito (the native dll),
		// we may not have any user data at all, in which case we are not really "using" Cognito
		public static bool HasCredentials
		{
			// False when disabled, so a disabled bridge never reports credentials.
			get
			{
				if (Disabled)
				{
					return false;
				}
				
				return CognitoBridgeGetHasCredentials();
			}
		}

		// If the token is set, stores the provider key and token together
		public static void AddIdentityProvider(IdentityProvider provider)
		{
			// Only a null token is skipped here; an empty token still reaches the native side.
			// Re-adding a provider with a new token updates the native side without duplicating
			// the list entry.
			if (Disabled)
			{
				return;
			}
			
			string token = provider.Token;
			bool hasToken = token != null;
			if (hasToken)
			{
				CognitoBridgeAddIdentityProvider(provider.ProviderKey, token);
			}
			

			if (hasToken && !IdentityProviders.Contains(provider))
			{
				IdentityProviders.Add(provider);
			}
		}

		// Removes the provider and the token (if any)
		public static void RemoveIdentityProvider(IdentityProvider provider)
		{
			// The provider is removed from the list, and the native removal runs, even if the
			// provider was never added.
			if (Disabled)
			{
				return;
			}
			
			IdentityProviders.Remove(provider);

			CognitoBridgeRemoveIdentityProvider(provider.ProviderKey);
		}
	}	// End of static class Cognito
}
