/*
 * Keeps the app instance record for this install and persists its server-assigned ID across
 * launches. The constructor takes the current record from the lifecycle handler, then
 * LoadInfoFromFile may replace it with the saved record when the saved device and version fields
 * are equal, carrying over the saved ID. ServerResponse, subscribed to session control responses,
 * stores a newly issued ID and rewrites the file.
 */
using System;
using System.IO;
using Rebar.Util;

namespace Rebar.Analytics {
	public class AppInstanceManager {
		private const string savedInfoFile = "appInstanceManager.csd";

		private const int dataVersion1 = 1;

		private AppInstance currentAppInstance;

		// For testing
		public bool TestConfigMode = false;

		// Initialization



		public AppInstanceManager(string appID, string buildType, AppStore storeType, short appVariationID,
			LifecycleHandler lifecycleHandler) {
			AppVariation = new AppVariation (appID, buildType, storeType, appVariationID);

			currentAppInstance = lifecycleHandler.GetCurrentAppInstance ();
			LoadInfoFromFile ();

			NotificationCenter.DefaultCenter.AddObserver (ServerResponse,
				"SessionControlResponseNotification");
		}

		public AppVariation AppVariation { get; private set; }

		public ulong GetCurrentAppInstanceID() {
			return currentAppInstance.GetAppInstanceID ();
		}

		public AppInstance GetCurrentAppInstance() {
			return currentAppInstance;
		}

		// Main thread handler

		public void ServerResponse(Notification note) {
			var info = note.UserInfo;

			ulong userID = info.Get ("UserIDKey", 0ul);
			ulong appInstanceID = info.Get ("AppInstanceIDKey", 0ul);
			AppConfig appConfig = info.Get ("AppConfigKey", null as AppConfig);

			long appConfigID = appConfig == null ? 0 : appConfig.appConfigID;

			// Server didn't tell us.
			if (userID == 0 || appInstanceID == 0 || appConfigID == 0)
				return;

			// An ID already held is kept, but the file is still rewritten.
			if (currentAppInstance.GetAppInstanceID () == 0)
				currentAppInstance.SetAppInstanceID (appInstanceID);

			SaveInfoToFile ();
		}

		// Saving/Loading

		private void SaveInfoToFile()
		{
			byte[] data;
			
			MemoryStream byteStream = new MemoryStream (24);
			ExtendedDataOutputStream output = new ExtendedDataOutputStream (byteStream);
			// File layout: int data version, the record including its ID, then its check value as
			// a long.
			output.WriteInt (dataVersion1);
			try {
				// Write
				currentAppInstance.Write(output, true);

				long check = Check(currentAppInstance);
				output.WriteLong(check);
				
				output.Flush();
				data = byteStream.ToArray();
				
				string newFilePath = Path.Combine (SaveUtil.PersistentDataPath (), savedInfoFile);
				SaveUtil.WriteAllBytes(newFilePath, data);
				
			} catch (Exception e) {
				AnalyticsLog.E ("Error while saving AppInstanceManager", false, e);
				return;
			}
		}

		private void LoadInfoFromFile()
		{
			string fullFilename = Path.Combine (SaveUtil.PersistentDataPath (), savedInfoFile);
			if (!File.Exists (fullFilename))
				return;
			
			byte[] data = File.ReadAllBytes(fullFilename);
			if (data == null)
				return;
			
			try {
				ExtendedDataInputStream content = new ExtendedDataInputStream(new MemoryStream(data));
				
				int version = content.ReadInt();

				if (version == dataVersion1) {
					AppInstance currentValues = new AppInstance();
					currentValues.Read(content);
					long check = content.ReadLong();
					// A mismatched check value clears the current ID rather than taking the saved
					// one.
					if (check != Check(currentValues)) {
						currentAppInstance.SetAppInstanceID(0);
						AnalyticsLog.E ("checksum failed for AppInstanceManager", false, new Exception("checksum failed for AppInstanceManager"));
						return;
					}
					
					// A saved record for a different version, device type or size is ignored,
					// leaving the current record and its ID unchanged.
					if (!currentValues.EqualsExceptForAppInstanceID(currentAppInstance)) {
						return;
					}
					
					// Copy over
					currentAppInstance = currentValues;
				} else {
					AnalyticsLog.E ("Invalid AppInstanceManager data version: {0}", false, new Exception("Invalid AppInstanceManager data version"), version);
				}
			} catch (Exception e) {
				// Any read failure, such as a truncated file, also clears the current ID.
				Log.TagE("AppInstanceManager", "Unable to read info from file", e);
				currentAppInstance.SetAppInstanceID(0);
			}
		}

		private static long Check(AppInstance currentValues)
		{
			return currentValues.Check(null);
		}
	}
}
