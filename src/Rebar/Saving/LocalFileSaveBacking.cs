/*
 * Keeps the whole save as one UTF-8 text file at FakeCognito/Main/Main under the persistent data
 * folder, and never syncs. GetData and PutData both resolve the path through FilePath. A failed
 * read returns null and a failed write is only logged, so neither throws to the caller.
 * Synchronize raises SyncFailed at once, and adding or removing identity providers does nothing.
 */
using System;
using System.IO;
using System.Text;

using UnityEngine;
using Rebar.Util;

namespace Rebar.Saving
{
	public class LocalFileSaveBacking : SaveBacking 
	{
        public LocalFileSaveBacking() : base() { }

		public override bool Supported
		{
			get
			{
				return true;
			}
		}

		public override bool SupportsSyncing
		{
			get 
			{
				return false;
			}
		}
        
        public override void RemoveIdentityProvider(IdentityProvider provider) { }
        public override void AddIdentityProvider(IdentityProvider provider) { }

		public override void WipeData () 
		{
			if (File.Exists(FilePath))
			{
				File.Delete(FilePath);
			}
		}

		public override string GetData () 
		{
			return LoadStringFromFile(FilePath);
		}

        public override void PutData(string toWrite)
        {
            WriteStringToFile(FilePath, toWrite);
        }

		public override void Synchronize () 
		{
            // Raised synchronously, so SyncFailed handlers run before Synchronize returns.
            OnSyncFailed(new SyncFailedEventArgs());
		}
        public override int ProviderCount { get { return 0; } }
		public override bool CanSync {
			get 
			{
				return false;
			}
		}
		
		public override bool HasUnsynchronizedData 
		{
			get
			{
                // Stays true although CanSync is false, so this flag never clears.
                return true;
			}
		}

		private string FilePath 
		{
			get
			{
				return FakeCognitoFilePath("Main", "Main");
			}
		}

		// Emulation of Amazon Cognito filesystem.
		private string FakeCognitoFilePath(string dataset, string record)
		{
            return Path.Combine(
                Path.Combine(
                    Path.Combine(ApplicationUtils.PersistentDataPath, "FakeCognito"),
                    dataset),
                record);
		}

		private string LoadStringFromFile(string path) {
			try {
				// Any exception, not only a missing file, reaches the catch and yields null.
				return File.ReadAllText(path, Encoding.UTF8);
			}
			catch {	
				DebugLog("Save file " + path + " not found.");
				return null;
			}
		}

		private void WriteStringToFile(string path, string str) {
			try {
                string dirname = Path.GetDirectoryName(path);
                // On a first save the FakeCognito/Main folders may not exist, and WriteAllText
                // does not create them.
                if(!Directory.Exists(dirname))
                {
                    Directory.CreateDirectory(dirname);
                }
				File.WriteAllText(path, str, Encoding.UTF8);
			}
			catch (Exception e) {
				DebugLog("Saving to file " + path + " failed");
                Debug.LogException(e);
			}
		}
	}
}
