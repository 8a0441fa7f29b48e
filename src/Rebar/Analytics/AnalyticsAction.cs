using System;
using System.IO;
using Rebar.Util;

namespace Rebar.Analytics
{
	/// <summary>An action in the analytics log.</summary> 
	/// <remarks> 
	/// An action in the analytics log. Actions in the analytics log
	/// are usually specific events that happen in the app . This class is 
	/// serializable / deserializable via <see cref="AnalyticsAction">.ReadAction()</see>.
	/// </remarks>
	public abstract class AnalyticsAction
	{
		/// <summary>
		/// These IDs are written as the first byte of each action in the log. Changing one breaks
		/// reading of existing logs, and 0 is reserved because ReadAction treats it as the end of
		/// the log.
		/// </summary>
		public const byte ActionBatchSummary = 1;
		public const byte ActionStartSession = 2;
		public const byte ActionResumeSession = 3;
		public const byte ActionBackgroundSession = 4;
		public const byte ActionEndSession = 5;
		public const byte ActionSetAppConfig = 6;
        public const byte ActionSetUserAppInstanceValue = 7;
        public const byte ActionEvent = 8;
        public const byte ActionSetVariable = 9;
		public const byte ActionChangeVariable = 10;

		/// <summary>Reads the content of this action from the provided stream.</summary> 
		/// <remarks> 
		/// Reads the content of this action from the provided stream. THis method MUST consume exactly the size of
		/// the action (this is checked via a Segment)
		/// </remarks> 
		/// <param name="input">the input stream</param> 
		/// <exception cref="System.IO.IOException"/>
		/// <returns>
		/// any object that contains information from ReadContent that can be passed to CheckContent
		/// <see cref="AnalyticsAction.CheckContent(object)"/>
		/// </returns>
		protected abstract object ReadContent(ExtendedDataInputStream input);

		/// <summary>Writes the content of this action to the provided stream.</summary> 
		/// <param name="output">the output stream</param>
		/// <exception cref="System.IO.IOException"/> 
		protected abstract object WriteContent(ExtendedDataOutputStream output, long currentTimestamp, bool includeAppInstanceID, string debugString);
		
		/// <summary>
		/// Returns a checksum contribution built from the action's fields; checkInfo is the value
		/// ReadContent or WriteContent returned.
		/// </summary>
		protected abstract long CheckContent(object checkInfo);

		private byte actionTypeID;

		[System.NonSerialized]
		private Timestamp timestamp;

		[System.NonSerialized]
		private System.Exception readError = null;
		
		/// <summary>Represents some information about the action used to check the action log.</summary> 
		/// <remarks>
		/// Represents some information about the action used to check the action log. This object is not serialized and is used
		/// to verify the content of the actions against what is sent back in the batch summary. 
		/// </remarks> 
		[NonSerialized] private System.Object checkObject;

		
		protected AnalyticsAction(byte actionTypeID, AppInstance appInstance)
		{
			this.actionTypeID = actionTypeID;
			this.timestamp = Timestamp.NewElapsedRealtimeTimestamp();
			this.AppInstance = appInstance;
		}

		/// <summary>Gets or Sets the AppInstance of this action.</summary> 
		/// <remarks>Gets or Sets the AppInstance of this action. This variable does not get serialized/deserialized.</remarks> 
		public AppInstance AppInstance { get; set; }

		/// <summary>Gets the type ID of this action.</summary> 
		public byte GetActionTypeID()
		{
			return this.actionTypeID;
		}

		/// <summary>Gets the timestamp of this action.</summary>
		public Timestamp GetTimestamp()
		{
			return this.timestamp;
		}

        public void SetTimestamp(Timestamp timestamp)
        {
            this.timestamp = timestamp;
        }

		/// <summary>Gets the exception representing an error reading the action.</summary> 
		/// <remarks>
		/// Gets the exception representing an error reading the action.
		/// If null, reading the action was successful.
		/// </remarks> 
		public System.Exception GetReadError()
		{
			return this.readError;
		}

		/// <summary>
		/// Gets the check object that represents some information about the action used to check the action log.
		/// </summary>
		/// <remarks>
		/// The check object is not serialized and is used to verify the content of the actions against what is sent 
		/// back in the batch summary. 
		/// </remarks> 
		public System.Object GetReadCheckInfo()
		{
			return checkObject;
		}
		
		/// <exception cref="System.IO.IOException"/>
		private System.Object Read(ExtendedDataInputStream input)
		{
			// The read order is timestamp, then a 16-bit length, then the content. This is the
			// inverse of Write, which emits the type byte, then the timestamp, then the length,
			// then the content.
			this.timestamp = input.ReadTimestamp();
			int segmentLength = input.ReadUnsignedShort();
			// The segment bounds ReadContent to exactly segmentLength bytes, so a mismatched
			// reader is detected instead of corrupting the actions that follow.
			input.BeginSegment(segmentLength);
			object readContentResult = ReadContent(input);
			input.EndSegment();
			return new object[] { this.timestamp, readContentResult };
		}
		
		/// <summary>
		/// Writes the object to a segment that contains the action contents, then 
		/// writes this to a buffer.
		/// </summary>
		/// <exception cref="System.IO.IOException"/>
		/// <returns>
		/// any object that contains information from WriteContent that can be passed to Check
		/// <see cref="AnalyticsAction.Check(object)"/>
		/// </returns>
		public System.Object Write(ExtendedDataOutputStream output, long currentTimestamp, bool includeAppInstanceID, string debugString)
		{
			// Content is written into a segment first so its length is known before the header
			// that precedes it is written.
			output.BeginSegment();

			object writeResult = null;
			
			try
			{
				writeResult = WriteContent(output, currentTimestamp, includeAppInstanceID, debugString);
			}
			finally
			{
				// The segment is ended even if WriteContent throws, so the output stream is not
				// left inside an open segment.
				output.EndSegment();
			}
			output.WriteByte(actionTypeID);

			// The stored timestamp is converted relative to currentTimestamp, and the converted
			// value is what gets written and returned for checking.
			Timestamp thisActionTimestamp = TimeManager.Instance.ConvertAnyTimestamp(timestamp, currentTimestamp, "analytics");
			output.WriteTimestamp(thisActionTimestamp);
			// The length is written as a short, so content longer than 65535 bytes cannot
			// round-trip through ReadUnsignedShort.
			output.WriteShort(output.GetSegmentLength());
			output.WriteSegment();
			return new object[] { thisActionTimestamp, writeResult };
		}
		
		/// <exception cref="System.IO.IOException"/>
		public static AnalyticsAction ReadAction(ExtendedDataInputStream input, AppInstance appInstance)
		{
			byte actionType = input.ReadByte();
			// A zero type byte marks the end of the actions and yields null.
			if (actionType == 0)
			{
				return null;
			}

			AnalyticsAction action = CreateAnalyticsAction(actionType, appInstance);
			try
			{
				action.checkObject = action.Read(input);
			}
			catch (System.Exception ex)
			{
				// I/O errors propagate because the stream position is no longer reliable. Any
				// other error is kept on the action so reading can continue with the next one.
				if (ex is System.IO.IOException)
				{
					throw (System.IO.IOException)ex;
				}
				action.readError = ex;
			}
			return action;
		}
		
		private static AnalyticsAction CreateAnalyticsAction(byte actionType, AppInstance appInstance)
		{
			switch (actionType)
			{
				case ActionBatchSummary:
                    return new BatchSummaryAction(appInstance);
                case ActionStartSession:
                    return new StartSessionAction(appInstance);
                case ActionResumeSession:
                    return new ResumeSessionAction(appInstance);
                case ActionBackgroundSession:
                    return new BackgroundSessionAction(appInstance);
                case ActionEndSession:
                    return new EndSessionAction(appInstance);
                case ActionSetAppConfig:
                    return new SetAppConfigAction(appInstance);
                case ActionSetUserAppInstanceValue:
                     return new SetUserAppInstanceValueAction(appInstance);
                case ActionEvent:
                    return new EventAction(appInstance);
                case ActionSetVariable:
                    return new SetVariableAction(appInstance);
				case ActionChangeVariable:
				    return new ChangeVariableAction(appInstance);
				default:
				{
					// Unrecognised types still consume their segment through UnknownAction, and
					// they carry a read error so callers can tell them apart.
					AnalyticsAction action = new UnknownAction(actionType, appInstance);
					action.readError = new System.Exception("Unknown action " + actionType);
					return action;
				}
			}
		}
		
		/// <summary>
		/// checkInfo is the two-element array from Read or Write: the timestamp, then the content
		/// result. A null timestamp contributes 314. For example, type 5 with a timestamp check of
		/// 100 and content of 3 gives 108.
		/// </summary>
		public long Check(System.Object checkInfo)
		{
			var checkArray = (object[])checkInfo;
			
			Timestamp recordedTimestamp = (Timestamp)checkArray[0];
			
			return actionTypeID + (recordedTimestamp != null ? recordedTimestamp.Check() : 314) + CheckContent(checkArray[1]);
		}
	}
}
