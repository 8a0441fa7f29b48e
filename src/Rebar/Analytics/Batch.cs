/*
 * Holds up to MaxActionsPerBatch analytics actions under one batch ID and stores them in a file
 * named by that ID. WriteToFile writes a version number, then each action followed by its check
 * value, then a zero byte; LoadFromFile reads that layout back and verifies every action's check
 * value. DeleteFileIfExists removes a file by ID alone, with no instance needed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Rebar.Util;

namespace Rebar.Analytics {

	public class Batch {

		public Batch (long batchID) {
			actions = new List<AnalyticsAction> ();
			this.batchID = batchID;
		}

		#region Variables
		/// <summary>
		/// Static and writable, so a change affects every batch, both when adding and when loading.
		/// </summary>
		public static int MaxActionsPerBatch = 500;

		private const string filenameFormat = "analyticsBatch{0}.csd";

		private List<AnalyticsAction> actions;
		private long batchID;
		#endregion

		#region Methods

		/// <summary>
		/// Returns the internal list itself, so callers see and change the batch's contents
		/// directly.
		/// </summary>
		public List<AnalyticsAction> GetActions() {
			return actions;
		}

		/// <summary>
		/// Actions past the cap are dropped with a warning, not moved to another batch.
		/// </summary>
		public void AddAction(AnalyticsAction action) {
			if (actions.Count < MaxActionsPerBatch)
				actions.Add (action);
			else
				AnalyticsLog.W ("Batch already had too many actions, this shouldn't have been the open batch.", false);
		}

		/// <summary>
		/// Returns true when the file is absent or loads without error, and false on a bad version,
		/// unknown action, read error, check mismatch or exception; actions read before a failure
		/// stay in the list.
		/// </summary>
		public bool LoadFromFile(AppInstance appInstance) {
			string filename = string.Format(filenameFormat, this.batchID);
			string fullFilename = Path.Combine (SaveUtil.PersistentDataPath (), filename);
			
			if (File.Exists (fullFilename)) {
				byte[] data = File.ReadAllBytes(fullFilename);
				if (data != null){
					
					try {
						ExtendedDataInputStream content = new ExtendedDataInputStream(new MemoryStream(data));
						
						int version = content.ReadInt();
						
						if (version != 1) {
							AnalyticsLog.E ("Invalid Batch data version: {0} for file {1}", false, new Exception("Invalid Batch data version"), version, filename);
							return false;
						}
						
						// Loading stops at the cap or when ReadAction returns null.
						for (int i = 0; i < MaxActionsPerBatch; i++) {
							AnalyticsAction loadedAction = AnalyticsAction.ReadAction (content, appInstance);
							
							if (loadedAction == null)
								break; // Done loading
							
							if (loadedAction is UnknownAction) {
								AnalyticsLog.E ("Tried to load analytics action, but read an unknown action {0}", false, new Exception("Tried to load analytics action, but read an unknown action"), loadedAction.ToString());
								return false;
							}
							
							if (loadedAction.GetReadError () != null) {
								AnalyticsLog.E ("Initialization error wile loading analytics action {0}", false, loadedAction.GetReadError (), loadedAction.GetReadError ());
								return false; // something went wrong
							}
							
							// Check the checksum
							if (loadedAction.Check(loadedAction.GetReadCheckInfo()) != content.ReadLong()) {
								AnalyticsLog.E ("Action checksum wasn't correct {0}", false, new Exception("Action checksum wasn't correct"), loadedAction.ToString ());
								return false;
							}
							
							actions.Add (loadedAction);
						}
					} catch (Exception e) {
						AnalyticsLog.E ("Unable to read Batch from file {0} {1}", false, e, filename, e.ToString ());
						return false;
					}
				}
			}

			return true;
		}

		public void WriteToFile() {
			string filename = string.Format(filenameFormat, this.batchID);
			string fullFilename = Path.Combine (SaveUtil.PersistentDataPath (), filename);
			
			try {
				MemoryStream byteStream = new MemoryStream(32);
				ExtendedDataOutputStream output = new ExtendedDataOutputStream(byteStream);
				
				output.WriteInt(1);
				// One timestamp is shared by every action in this write and handed to each
				// action's Write.
				long checkTime = TimeManager.GetElapsedRealtime();
				
				foreach (AnalyticsAction action in actions) {
					// Write returns the data that Check needs for the value stored right after the
					// action.
					object checkInfo = action.Write(output, checkTime, true, null);
					output.WriteLong(action.Check(checkInfo));
				}
				
				// Signal done
				output.WriteByte(0);
				
				output.Flush();
				byte[] data = byteStream.ToArray();
				SaveUtil.WriteAllBytes(fullFilename, data);
			} catch (Exception e) {
				AnalyticsLog.E ("Unable to write data for batch file {0} {1}", false, e, filename, e.ToString ());
			}
		}

		/// <summary>
		/// Returns true whenever the file existed, even if the delete threw.
		/// </summary>
		public static bool DeleteFileIfExists(long batchID) {
			string filename = string.Format(filenameFormat, batchID);
			string fullFilename = Path.Combine (SaveUtil.PersistentDataPath (), filename);
			
			if (!File.Exists (fullFilename))
				return false;
			
			try {
				File.Delete(fullFilename);
			} catch (Exception) {
			}

			return true;
		}

		public AnalyticsAction GetMostRecentAnalyticsAction() {
			if (actions != null && actions.Count > 0)
				return actions [actions.Count - 1];
			return null;
		}

		public long UnitTestGetBatchID() {
			return batchID;
		}
		#endregion
	}
}
