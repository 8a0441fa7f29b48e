/*
 * Records a signed change to a numeric variable along with a reason code. The payload is three
 * fixed fields inside the base class's segment, and a small checksum over them feeds the batch
 * verification.
 */
using System.IO;
using Rebar.Util;

namespace Rebar.Analytics
{
    public class ChangeVariableAction : AnalyticsAction
    {
        private long variableID;
        private int change;
        private int reasonCode;

        public ChangeVariableAction(AppInstance appInstance)
            : base(ActionChangeVariable, appInstance)
        {
        }

        public ChangeVariableAction(long variableID, int change, int reasonCode, AppInstance appInstance)
            : this(appInstance)
        {
            this.variableID = variableID;
            this.change = change;
            this.reasonCode = reasonCode;
        }

        /// <exception cref="System.IO.IOException"/>
        protected override object ReadContent(ExtendedDataInputStream input)
        {
            // The read order must mirror WriteContent exactly: unsigned ID, then change, then
            // reason code. The base class requires ReadContent to consume the whole segment.
            variableID = input.ReadUnsignedInt();
            change = input.ReadInt();
            reasonCode = input.ReadInt();

            return null;
        }

        /// <exception cref="System.IO.IOException"/>
        protected override object WriteContent(ExtendedDataOutputStream output, long currentTimestamp, bool includeAppInstanceID, string debugString)
        {
            output.WriteUnsignedInt(variableID);
            output.WriteInt(change);
            output.WriteInt(reasonCode);

            return null;
        }

        public override string ToString()
        {
            return "ChangeVariable: " + variableID + " to " + change + " for reasonCode=" + reasonCode;
        }

        protected override long CheckContent(object checkInfo)
        {
            // Example: ID 23, change 40 and reason 100 give 4 + 6 + 7 = 17. A negative change
            // gives a negative remainder, so -20 % 17 is -3.
            return variableID / 5 + change % 17 + reasonCode % 93;
        }
    }
}
