using Rebar.Util;

namespace Rebar.Analytics
{
	/// <summary>An action recording setting the app configuration ID for the app instance.</summary> 
	public class SetAppConfigAction : AnalyticsAction
	{
		protected override object ReadContent(ExtendedDataInputStream input)
		{
			appConfigID = input.ReadUnsignedInt();
			return null;
		}
		
		/// <summary>
		/// The ID is stored in an unsigned 32-bit field.
		/// </summary>
		protected override object WriteContent(ExtendedDataOutputStream output, long currentTimestamp, bool includeAppInstanceID, string debugString)
		{
			output.WriteUnsignedInt(appConfigID);
			return null;
		}
		
		private long appConfigID;

		public SetAppConfigAction(AppInstance appInstance)
			: base(ActionSetAppConfig, appInstance)
		{
		}

		public SetAppConfigAction(long appConfigID, AppInstance appInstance)
			: this(appInstance)
		{
			this.appConfigID = appConfigID;
		}
		
		/// <summary>Gets the selected app configuration ID.</summary> 
		/// <returns>the app configuration ID</returns>
		public long GetAppConfigID()
		{
			return this.appConfigID;
		}
		
		public override string ToString()
		{
			return "SetAppConfig: appConfigID=" + appConfigID;
		}
		
		/// <summary>
		/// For example, an appConfigID of 100 contributes 100 % 34 = 32 to the checksum.
		/// </summary>
		protected override long CheckContent(object checkInfo)
		{
			return this.appConfigID % 34;
		}
	}
}
