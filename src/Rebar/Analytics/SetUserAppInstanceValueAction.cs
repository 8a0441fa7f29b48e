/*
 * Records a named string value for the app instance as two UTF strings, name then value. It writes
 * a debug log line whenever the name is "referrer", on construction, write or read.
 */
using Rebar.Util;
using System;
using Rebar.Sauron;

namespace Rebar.Analytics
{
	public class SetUserAppInstanceValueAction : AnalyticsAction
	{
		protected override object ReadContent(ExtendedDataInputStream input)
		{
			name = input.ReadUTF();
			value = input.ReadUTF();

			if (name.Equals ("referrer")) 
			{
				SauronBehaviour.LogReferrerDebug("Reading content for SetUserAppInstanceValueAction with name of referrer and value of " + value);
			}

			return null;
		}
		
		protected override object WriteContent(ExtendedDataOutputStream output, long currentTimestamp, bool includeAppInstanceID, string debugString)
		{
			output.WriteUTF(name);
			output.WriteUTF(value);

			if (name.Equals ("referrer")) 
			{
				SauronBehaviour.LogReferrerDebug("Writing Content for SetUserAppInstanceValueAction with name of referrer and value of " + value);
			}

			return null;
		}
		
		private string name;
		private string value;

		public SetUserAppInstanceValueAction(AppInstance appInstance)
			: base(ActionSetUserAppInstanceValue, appInstance)
		{
		}


		/// <summary>
		/// The name must not be null, since name.Equals is called on it directly.
		/// </summary>
		public SetUserAppInstanceValueAction(string name, string value, AppInstance appInstance)
			: this(appInstance)
		{
			this.name = name;
			this.value = value;

			if (name.Equals ("referrer")) 
			{
				SauronBehaviour.LogReferrerDebug("Created SetUserAppInstanceValueAction with name of referrer and value of " + value);
			}
		}
		
		public override string ToString()
		{
			return "SetUserAppInstanceValue: " + name + " to " + value;
		}

		protected override long CheckContent(object checkInfo)
		{
			// Each string contributes its hash divided by 101 or 87, with 298 and 876 used for a
			// null name or value. Integer division drops the remainder.
			return (name!=null ? (long)name.GetHashCode()/101 : 298) + (value!=null ? (long)value.GetHashCode()/87 : 876);
		}
	}
}
