/*
 * Stores the whole save as one string in the record "Main" of the dataset "Main", through the
 * static Cognito class. The constructor subscribes to the sync notifications and installs this
 * instance's conflict, delete and merge handlers. It does this before calling Cognito.Initialize,
 * so the callbacks are in place from the start. Sync outcomes are turned into the base class's
 * success and failure events. Conflicts and merges are resolved through the inherited
 * ConflictHandler. Each public member first checks Cognito.Supported and returns a fixed default
 * when it is false.
 */
using System;
using Rebar.Saving;
using Rebar.Util;
using UnityEngine;

namespace Cognito
{
	public class CognitoPlatformPluginSaveBacking : SaveBacking
	{
		private const string MainDatasetName = "Main";
		private const string MainRecordName = "Main";
		
		/// <summary>
		/// The handlers are static on Cognito, so constructing another instance replaces them and
		/// adds a further pair of notification observers.
		/// </summary>
		public CognitoPlatformPluginSaveBacking(string poolID)
		{
			NotificationCenter.DefaultCenter.AddObserver(CognitoSyncSucceeded, Cognito.SyncSucceededNotification);
			NotificationCenter.DefaultCenter.AddObserver(CognitoSyncFailed, Cognito.SyncFailedNotification);
			Cognito.ConflictHandler = CognitoConflictHandler;
			Cognito.DatasetDeletedHandler = CognitoDeletedHandler;
			Cognito.DatasetMergedHandler = CognitoMergedHandler;
			Cognito.Initialize("YOUR_COGNITO_APP_ID", poolID);
		}

		private void CognitoSyncSucceeded(Notification note)
		{
			OnSyncSucceeded(new SyncSucceededEventArgs());
		}

		private void CognitoSyncFailed(Notification note)
		{
			OnSyncFailed(new SyncFailedEventArgs());
		}
		
		/// <summary>
		/// Only the Main record in the Main dataset is resolved; any other conflict cancels the
		/// whole sync. The label passed on is the remote sync count, for example "sync:12".
		/// </summary>
		private ConflictResolution CognitoConflictHandler(string datasetName, Conflict conflict)
		{
			string recordName = conflict.LocalRecord.Key;
			long localCount = conflict.LocalRecord.SyncCount;
			long remoteCount = conflict.RemoteRecord.SyncCount;
			SaveBacking.DebugLog("HandleConflict: Dataset name = " + datasetName + "; record key = " + recordName + "; local record sync count = " + localCount + "; remote record sync count = " + remoteCount);
			if (recordName != MainRecordName || datasetName != MainDatasetName)
			{
				Debug.LogWarning("Conflict in unexpected data: dataset name: " + datasetName + "; recordName: " + MainRecordName);
				return ConflictResolution.CancelResolution;
			}
			
			return ConflictHandler(conflict.LocalRecord.Value, conflict.RemoteRecord.Value, "sync:" + remoteCount);
		}
		
		/// <summary>
		/// Always accepts the deletion.
		/// </summary>
		private bool CognitoDeletedHandler(string datasetName)
		{
			return true;
		}

		/// <summary>
		/// Folds each source into the destination in turn, with destData holding the current
		/// winner. For destination A and sources [S1, S2]: if A vs S1 resolves Remote, S2 is then
		/// compared against S1. A Cancel returns at once, leaving that source and any later ones
		/// undeleted. Each source that is resolved is deleted and synchronized. The destination's
		/// new value is only written, not synchronized, here.
		/// </summary>
		private void CognitoMergedHandler(string destinationDatasetName, string[] sourceDatasetNames)
		{
			using(Dataset destinationDataset = Cognito.OpenOrCreateDataset(destinationDatasetName))
			{
				string destData = destinationDataset[MainRecordName];
								
				foreach (string sourceDatasetName in sourceDatasetNames)
				{
					using(Dataset sourceDataset = Cognito.OpenOrCreateDataset(sourceDatasetName))
					{
						string sourceData = sourceDataset[MainRecordName];
													
						ConflictResolution resolution = ConflictHandler(destData, sourceData, "record:" + sourceDatasetName);
						switch (resolution.Type)
						{
						case ConflictResolutionType.Cancel:
							return;
							
						case ConflictResolutionType.Local:
							// destination is already resolved with this value
							break;
							
						case ConflictResolutionType.Remote:
							destData = sourceData;
							destinationDataset[MainRecordName] = sourceData;
							break;
							
						case ConflictResolutionType.NewData:
							// destData takes the new value, so the next source is compared with it.
							destData = resolution.NewData;
							destinationDataset[MainRecordName] = resolution.NewData;
							break;
						}
						
						sourceDataset.Delete();
						sourceDataset.Synchronize();
					} // End of using sourceDataset
				}
			}
		}
		
		public override bool Supported
		{
			get
			{
				return Cognito.Supported;
			}
		}
		
		
		public override bool SupportsSyncing
		{
			get
			{
				return true;
			}
		}

		public override void RemoveIdentityProvider(IdentityProvider provider)
		{
			if (!Cognito.Supported)
			{
				return;
			}
			
			Cognito.RemoveIdentityProvider(provider);
		}
		
		/// <summary>
		/// Skips null or empty tokens, which is stricter than Cognito.AddIdentityProvider's
		/// null-only check.
		/// </summary>
		public override void AddIdentityProvider(IdentityProvider provider)
		{
			if (!Cognito.Supported)
			{
				return;
			}
			
			string providerToken = provider.Token;
			if (!string.IsNullOrEmpty(providerToken))
			{
				Cognito.AddIdentityProvider(provider);
			}
		}
		
		public override int ProviderCount
		{
			get
			{
				if (!Cognito.Supported)
				{
					return 0;
				}
				
				return Cognito.IdentityProviders.Count;
			}
		}

		public override void WipeData()
		{
			if (!Cognito.Supported)
			{
				return;
			}
			
			Cognito.Wipe();
		}
		
		/// <summary>
		/// Returns an empty string when unsupported; otherwise the Main record's value is read from
		/// a freshly opened dataset.
		/// </summary>
		public override string GetData()
		{
			if (!Cognito.Supported)
			{
				return string.Empty;
			}
			
			using(Dataset dataset = Cognito.OpenOrCreateDataset(MainDatasetName))
			{
				return dataset[MainRecordName];
			}
		}

		/// <summary>
		/// Only writes the record; pushing it to the remote side needs a separate Synchronize call.
		/// </summary>
		public override void PutData(string toWrite)
		{
			if (!Cognito.Supported)
			{
				return;
			}
			
			using(Dataset dataset = Cognito.OpenOrCreateDataset(MainDatasetName))
			{
				dataset[MainRecordName] = toWrite;
			}
		}

		/// <summary>
		/// Syncing needs both a working bridge and stored credentials.
		/// </summary>
		public override bool CanSync
		{
			get
			{
				if (!Cognito.Supported)
				{
					return false;
				}
				
				if (!Cognito.HasCredentials)
				{
					Debug.Log("Cannot synchronize: no authorization");
					return false;
				}
				return true;
			}
		}

		public void DeleteMainDataset()
		{
			if (!Cognito.Supported)
			{
				return;
			}
			
			using(Dataset dataset = Cognito.OpenOrCreateDataset(MainDatasetName))
			{
				if(dataset != null)
				{
					// Delete followed by Synchronize, the same pair the merge handler applies to
					// each source dataset.
					dataset.Delete();
					dataset.Synchronize();
					SaveBacking.DebugLog("Main dataset deleted");
				}
				else
				{
					SaveBacking.DebugLog("Unable to open dataset " + MainDatasetName);
				}
			}
		}

		public override void Synchronize()
		{
			if (!Cognito.Supported)
			{
				return;
			}
			
			using(Dataset dataset = Cognito.OpenOrCreateDataset(MainDatasetName))
			{
				dataset.Synchronize();
			}
		}

		/// <summary>
		/// Reports true when unsupported, false when the Main record does not exist, and otherwise
		/// the record's Dirty flag.
		/// </summary>
		public override bool HasUnsynchronizedData
		{
			get
			{
				if (!Cognito.Supported)
				{
					return true;
				}
				
				using(Dataset dataset = Cognito.OpenOrCreateDataset(MainDatasetName))
				{
					Record record = dataset.GetRecord(MainRecordName);
					if (record != null)
					{
						return record.Dirty;
					}
				}
				
				return false;
			}
		}


	}
}
