/*
 * Marks a session resume with an empty payload, so its segment length is zero and its check value
 * comes only from the type ID and timestamp added by the base class.
 */
using Rebar.Util;

namespace Rebar.Analytics
{
	public class ResumeSessionAction : AnalyticsAction
	{
		protected override object ReadContent(ExtendedDataInputStream input)
		{
			// NO CONTENT for this event
			return null;
		}
		
		protected override object WriteContent(ExtendedDataOutputStream output, long currentTimestamp, bool includeAppInstanceID, string debugString)
		{
			return null;
		}
		
		public ResumeSessionAction(AppInstance appInstance)
			: base(ActionResumeSession, appInstance)
		{
		}
		
		public override string ToString()
		{
			return "ResumeSession";
		}
		
		protected override long CheckContent(object checkInfo)
		{
			// no content
			return 0;
		}
	}
}
