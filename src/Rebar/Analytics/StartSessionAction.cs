using Rebar.Util;

namespace Rebar.Analytics
{
    public class StartSessionAction : AnalyticsAction
    {
        protected override object ReadContent(ExtendedDataInputStream input)
        {
            // The session ID round-trips through an unsigned 32-bit field.
            sessionID = input.ReadUnsignedInt();
            return null;
        }

        protected override object WriteContent(ExtendedDataOutputStream output, long currentTimestamp, bool includeAppInstanceID, string debugString)
        {
            output.WriteUnsignedInt(sessionID);
            return null;
        }

		/// <summary>ID of the session.</summary>
        private long sessionID;

		/// <summary>
		/// Constructs an instance with a zero session ID - you should probaby NOT use this constructor as it breaks
		/// analytics validation unless you know what you're doing
		/// </summary>
        public StartSessionAction(AppInstance appInstance) : 
            base (ActionStartSession, appInstance)
        {
        }

        /// <summary>Constructs a new instance of this class with the provided session ID.</summary>
        public StartSessionAction (long sessionID, AppInstance appInstance) : 
            this (appInstance)
        {
			this.sessionID = sessionID;
        }
		
        public override string ToString()
        {
            return "StartSession: " + sessionID;
        }

        /// <summary>
        /// For example, a session ID of 1000 contributes 1000 % 611 = 389 to the checksum.
        /// </summary>
        protected override long CheckContent(object checkInfo)
        {
            return sessionID % 611;
        }
    }
}
