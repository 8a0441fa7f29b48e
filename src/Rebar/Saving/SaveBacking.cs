using System;

using UnityEngine;

namespace Rebar.Saving
{
	/// <summary>
	/// Stores and returns the serialized save data as strings.
	/// </summary>
	public abstract class SaveBacking 
	{
        protected SaveBacking() { }

		// Will wipe out the backing's data.
		public abstract void WipeData();

        public abstract void RemoveIdentityProvider(IdentityProvider provider);
        public abstract void AddIdentityProvider(IdentityProvider provider);
        public abstract int ProviderCount { get; }
        public abstract string GetData();

		public abstract void PutData(string toWrite);

		// Backing stores let you know if they can sync at the moment
		public abstract bool CanSync { get; }
		
		/// <summary>
		/// Implementations report the outcome through SyncSucceeded or SyncFailed instead of a
		/// return value.
		/// </summary>
		public abstract void Synchronize();
		
		/// <summary>
		/// True means local data has not been pushed to the remote store.
		/// </summary>
		public abstract bool HasUnsynchronizedData { get; }
		
		// Is the backing supported
		public abstract bool Supported { get; }
		public abstract bool SupportsSyncing { get; }

        public ConflictHandler ConflictHandler { get; set; }
		// Sync has completed
		public event System.EventHandler<SyncSucceededEventArgs> SyncSucceeded;
		// Called when a call to Sync encountered an error.
		public event System.EventHandler<SyncFailedEventArgs> SyncFailed;

		// Dispatch syncronization events
		protected void OnSyncSucceeded(SyncSucceededEventArgs args) {
			// Copying to a local first means a handler unsubscribing on another thread cannot turn
			// the null check into a null call.
			EventHandler<SyncSucceededEventArgs> handler = SyncSucceeded;
			if (handler != null)
				handler(this, args);
		}
        
		protected void OnSyncFailed(SyncFailedEventArgs args) {
			EventHandler<SyncFailedEventArgs> handler = SyncFailed;
			if (handler != null)
				handler(this, args);
		}

		/// <summary>
		/// Static, so subclasses and helper code can log without an instance.
		/// </summary>
		public static void DebugLog(string message) {
			Debug.Log(message);
		}
	}

	public class SyncSucceededEventArgs : EventArgs { public SyncSucceededEventArgs() : base() { } }
	public class SyncFailedEventArgs : EventArgs { public SyncFailedEventArgs() : base() { } }
}
