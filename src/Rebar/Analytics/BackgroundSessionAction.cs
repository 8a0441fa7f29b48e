using Rebar.Util;

namespace Rebar.Analytics
{
    /// <summary>Used by the analytics log to track backgrounding the session.</summary>
    public class BackgroundSessionAction : AnalyticsAction
	{
		protected override object ReadContent(ExtendedDataInputStream input)
		{
            // The value is stored as an unsigned 32-bit int, so values outside 0..4294967295 do
            // not survive the write and read.
            timeUserActive = input.ReadUnsignedInt();

            return null;
		}
		
		protected override object WriteContent(ExtendedDataOutputStream output, long currentTimestamp, bool includeAppInstanceID, string debugString)
		{
            output.WriteUnsignedInt(timeUserActive);
			return null;
		}
		
		/// <summary>Time the user was active in the time units of the action log.</summary> 
		private long timeUserActive;
		
		public BackgroundSessionAction(AppInstance appInstance)
			: base(ActionBackgroundSession, appInstance)
		{	
		}
		
		/// <summary>Constructs a BackgroundSessionAction with the provided timeUserActive.</summary> 
		/// <param name="timeUserActive">
		/// Time the user was active in the time units of the action log,
		/// this should be the time since the last action.
		/// </param>
		public BackgroundSessionAction(long timeUserActive, AppInstance appInstance) : this(appInstance)
		{
			this.timeUserActive = timeUserActive;
		}
		
		public override string ToString()
		{
			return "BackgroundSession: timeUserActive=" + timeUserActive;
		}
		
		/// <summary>
		/// For example, a timeUserActive of 40 contributes 40 % 19 = 2 to the checksum.
		/// </summary>
		protected override long CheckContent(object checkInfo)
		{
			return timeUserActive % 19;
		}
	}
}
