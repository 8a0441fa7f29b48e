using Rebar.Util;

namespace Rebar.Analytics
{
	public class EndSessionAction : AnalyticsAction
	{
		protected override object ReadContent(ExtendedDataInputStream input)
		{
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

		public EndSessionAction(AppInstance appInstance)
			: base(ActionEndSession, appInstance)
		{
		}

        /// <summary>Constructs an EndSessionAction with the provided timeUserActive.</summary> 
        /// <param name="timeUserActive">
        /// Time the user was active in the time units of the action log,
        /// this should be the time since the last action.
        /// </param>
        public EndSessionAction(long timeUserActive, AppInstance appInstance) : this(appInstance)
        {
            this.timeUserActive = timeUserActive;
        }
		
		public override string ToString()
		{
			return "EndSession: " + "timeUserActive=" + timeUserActive;
		}
		
		protected override long CheckContent(object checkInfo)
		{
            // For example, a timeUserActive of 40 contributes 40 % 9 = 4 to the checksum.
            return timeUserActive % 9;
		}
    }
    
}
