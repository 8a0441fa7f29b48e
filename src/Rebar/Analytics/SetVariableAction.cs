/*
 * Records an absolute value assigned to a variable, with a reason code, as three fixed fields
 * whose read order mirrors the write order.
 */
using Rebar.Util;

namespace Rebar.Analytics
{
	/// <summary>
	/// <p>
	/// The action that records setting a variable to a value, together with
	/// the reason code for the change.
	/// </p>
	/// </summary> 
    public class SetVariableAction : AnalyticsAction
	{
		/// <summary>
		/// ReadContent must consume the whole segment, so these three reads must match
		/// WriteContent's three writes field for field.
		/// </summary>
		protected override object ReadContent(ExtendedDataInputStream input)
		{
            variableID = input.ReadUnsignedInt();
            this.value = input.ReadInt();
            reasonCode = input.ReadInt();

			return null;
		}
		
		protected override object WriteContent(ExtendedDataOutputStream output, long currentTimestamp, bool includeAppInstanceID, string debugString)
		{
            output.WriteUnsignedInt(variableID);
            output.WriteInt (value);
            output.WriteInt(reasonCode);

			return null;
		}

        private long variableID;
        private int value;
        private int reasonCode;

        public SetVariableAction(AppInstance appInstance)
			: base(ActionSetVariable, appInstance)
		{
		}

        public SetVariableAction(long variableID, int value, int reasonCode, AppInstance appInstance)
			: this(appInstance)
		{
			this.variableID = variableID;
			this.value = value;
            this.reasonCode = reasonCode;
		}

		public override string ToString()
		{
            return "SetVariable: " + variableID + " to " + value + " for reasonCode=" + reasonCode;
		}

		protected override long CheckContent(object checkInfo)
		{
            // Example: ID 10, value 50 and reason 3 give 2 + 6 + 3 = 11. A negative value or
            // reason gives a negative remainder under C#'s % operator.
            return variableID / 5 + value % 44 + reasonCode % 71;
		}
	}
}
