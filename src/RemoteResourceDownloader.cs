/*
 * Downloads remote asset bundles for scene classifications through RemoteBundleManager and keeps
 * each loaded bundle by file name. LoadResources starts one async fetch per remote classification.
 * Each fetch reports to its own GroupMemberGetContentDelegate, which tags the callback with its
 * identifier and forwards it to one shared GroupGetContentDelegate. That shared delegate merges
 * progress and completion into the GetContentSimpleDelegate given to the download dialog. The
 * singleton's constructor sets the manager's default bucket when the static instance is created.
 */
using UnityEngine;
using Rebar.Util;
using System.Collections.Generic;

public class RemoteResourceDownloader
{
	private const string BucketName = "telratra";
	
	private RemoteResourceDownloader() 
	{
		RemoteBundleManager.Instance.DefaultBucket = BucketName;
	}

	private static RemoteResourceDownloader instance = new RemoteResourceDownloader();
	public static RemoteResourceDownloader Instance
	{
		get { return instance; }
	}
	
	private Dictionary<string, AssetBundle> loadedAssets = new Dictionary<string, AssetBundle>();
	
	/// <summary>
	/// True when every remote classification is either loaded here or cached by the bundle manager;
	/// non-remote ones are skipped, so an empty list gives true.
	/// </summary>
	public bool AreResourcesDownloaded(params SceneClassificationInfo.Classifications[] classifications) 
	{
		foreach (var classification in classifications)
		{
			if (SceneClassificationInfo.IsRemote(classification) && !loadedAssets.ContainsKey(SceneClassificationInfo.GetFileName(classification)))
			{
				var rci = new RemoteContentIdentifier(BucketName, SceneClassificationInfo.GetFileName(classification));
				if (!RemoteBundleManager.Instance.IsCached(rci)) return false;
			}
		}
		return true;
	}
	
	/// <summary>
	/// Registers each bundle with PrefabLoader before passing it up, and stamps every callback with
	/// its own identifier so the group can tell downloads apart.
	/// </summary>
	class GroupMemberGetContentDelegate : IGetContentDelegate
	{
		private readonly GroupGetContentDelegate Parent;
		private RemoteContentIdentifier RCI;
		public GroupMemberGetContentDelegate(GroupGetContentDelegate parent, RemoteContentIdentifier rci)
		{
			Parent = parent;
			RCI = rci;
		}

		#region IGetContentDelegate implementation
		public void ContentRetrieved(AssetBundle bundle, RemoteContentToken cacheToken)
		{
			PrefabLoader.AddAssetBundle(bundle);
			Parent.ContentRetrieved(RCI, bundle, cacheToken);
		}
	
		public void ContentNotRetrieved(string error)
		{
			Parent.ContentNotRetrieved(RCI, error);
		}
		
		public void Progress (float percent, int totalSizeInBytes)
		{
			Parent.Progress(RCI, percent, totalSizeInBytes);
		}
		#endregion
	}
	
	class GroupGetContentDelegate 
	{
		private class RCIInfo
		{
			public RemoteContentIdentifier RCI;
			public int TotalSize;
			public float Percent;
			public string Error;
		}

		private int TotalKeys;
		private int CompletedKeys;
		private int FailedKeys;
		private Dictionary<string, RCIInfo> AllInfo = new Dictionary<string, RCIInfo>();
		private IGetContentDelegate Wrapped;
		
		public GroupGetContentDelegate(int count, IGetContentDelegate wrapped)
		{
			TotalKeys = count;
			Wrapped = wrapped;
		}
		
		/// <summary>
		/// Entries are created on the first progress or failure report and keyed by content name; a
		/// successful retrieval alone adds none.
		/// </summary>
		private RCIInfo GetInfo(RemoteContentIdentifier rci)
		{
			RCIInfo result;
			if (!AllInfo.TryGetValue(rci.ContentName, out result))
			{
				AllInfo[rci.ContentName] = result = new RCIInfo{RCI = rci};
			}
			
			return result;
		}

		public int TotalSizeInBytes
		{
			get 
			{
				int totalSizeInBytes = 0;
				foreach (var info in AllInfo.Values)
				{
					totalSizeInBytes += info.TotalSize;
				}
				return totalSizeInBytes;
			}
		}

		public float PercentComplete
		{
			get
			{
				// Overall progress stays 0 until every download has an entry, since the combined
				// size is unknown before then.
				if (AllInfo.Count != TotalKeys) return 0.0f;
				
				long totalSize = 0;
				long weightedPercent = 0;
				
				foreach (var info in AllInfo.Values)
				{
					totalSize += info.TotalSize;
					// Progress is weighted by size and truncated to whole bytes: 100 bytes at 0.5
					// and 300 bytes at 1.0 give (50 + 300) / 400 = 0.875.
					weightedPercent += (long)(info.TotalSize * info.Percent);
				}
				
				if (totalSize > 0) return (weightedPercent / (float)(totalSize));
				
				return 0.0f;
			}
		}
		
		public void ContentRetrieved(RemoteContentIdentifier rci, AssetBundle bundle, RemoteContentToken cacheToken)
		{
			CompletedKeys++;
			
			Instance.loadedAssets[rci.ContentName] = bundle;
			
			// Only the last completion notifies the wrapped delegate, passing that final
			// download's bundle and token, or a null error if any earlier download failed.
			if (CompletedKeys == TotalKeys)
			{
				if (FailedKeys > 0) Wrapped.ContentNotRetrieved(null);
				else Wrapped.ContentRetrieved(bundle, cacheToken);
			}
		}

		public void ContentNotRetrieved(RemoteContentIdentifier rci, string error)
		{
			CompletedKeys++;
			FailedKeys++;
			
			GetInfo(rci).Error = error;
			
			// A failure that finishes last passes its own error to the wrapped delegate.
			if (CompletedKeys == TotalKeys) Wrapped.ContentNotRetrieved(error);
		}

		public void Progress(RemoteContentIdentifier rci, float percent, int totalSizeInBytes)
		{
			var info = GetInfo(rci);
			info.Percent = percent;
			info.TotalSize = totalSizeInBytes;
			Wrapped.Progress(PercentComplete, TotalSizeInBytes);
		}
	}
	
	/// <summary>
	/// Returns null if every remote classification is already loaded. Otherwise it requests every
	/// remote bundle, loaded or not, and returns a dialog message that binds the shared delegate
	/// when the dialog loads.
	/// </summary>
	public IQueueableMessage LoadResources(params SceneClassificationInfo.Classifications[] classifications)
	{
		var loadedAll = true;
		
		foreach (var classification in classifications)
		{
			if (SceneClassificationInfo.IsRemote(classification) && !loadedAssets.ContainsKey(SceneClassificationInfo.GetFileName(classification))) {
				loadedAll = false;
				break;
			}
		}
		
		if (loadedAll) return null;

		// Read before any request starts; true means every missing bundle is already in the
		// manager's cache, and the dialog receives this as rebuildingCache.
		var rebuildingCache = AreResourcesDownloaded(classifications);
		
		var remoteCount = 0;
		foreach (var classification in classifications)
		{
			if (SceneClassificationInfo.IsRemote(classification)) remoteCount++;
		}
		
		var downloadDelegate = new GetContentSimpleDelegate();
		var parentDelegate = new GroupGetContentDelegate(remoteCount, downloadDelegate);
		
		foreach (var classification in classifications)
		{			
			if (SceneClassificationInfo.IsRemote(classification)) 
			{
				var rci = new RemoteContentIdentifier(BucketName, SceneClassificationInfo.GetFileName(classification));
				RemoteBundleManager.Instance.GetContentAsync(rci, new GroupMemberGetContentDelegate(parentDelegate, rci), 30.0f);
			}
		}

		var dialogMessage = new ScenePrefabDialogMessage("DownloadResourcesDialog", delegate(GameObject loadedObject)
			{
				var dialog = loadedObject.GetComponent<DownloadResourcesDialog>();
				dialog.Initialize(downloadDelegate, rebuildingCache);
			}, false);
		
		return dialogMessage;
	}	
	
	public void CheckContent(params SceneClassificationInfo.Classifications[] classifications) 
	{
		foreach (var classification in classifications) 
		{
			if (SceneClassificationInfo.IsRemote(classification)) 
			{
				var rci = new RemoteContentIdentifier(BucketName, SceneClassificationInfo.GetFileName(classification));
				RemoteBundleManager.Instance.RecheckTokenForContent(rci);
			}
		}
	}
}
