using System;
using System.IO;
using Rebar.Util;

namespace Rebar.Analytics
{
	/// <summary>
	/// <p>
	/// The beginning of a batch from the device. A batch
	/// summary action and its contents / children must end
	/// with a segment.
	/// </p>
	/// </summary> 
	public class BatchSummaryAction : AnalyticsAction
	{
		/// <exception cref="System.Exception"/>
		protected override object ReadContent(ExtendedDataInputStream input)
		{
			// Never used
			throw new System.Exception("BatchSummaryAction should never be read");
		}
		
		/// <exception cref="System.IO.IOException"/>
		protected override object WriteContent(ExtendedDataOutputStream output, long currentTimestamp, bool includeAppInstanceID, string debugString)
		{
			// The batch summary is written nested inside this action's segment; the false argument
			// is passed straight through to BatchSummary.Write.
			return batchSummary.Write(output, currentTimestamp, false, includeAppInstanceID, debugString);
		}

		/// <summary>
		/// When there is no summary, a fixed 127 is used so the checksum stays defined.
		/// </summary>
		protected override long CheckContent(object checkInfo)
		{
			return (batchSummary!=null ? batchSummary.Check(checkInfo) : 127);
		}

		private BatchSummary batchSummary;

		public BatchSummaryAction(AppInstance appInstance)
			: base(ActionBatchSummary, appInstance)
		{
		}

		/// <summary>Constructs a new action with the provided batch summary.</summary> 
		public BatchSummaryAction(BatchSummary batchSummary, AppInstance appInstance) : this(appInstance)
		{
			this.batchSummary = batchSummary;
		}
	}
}
