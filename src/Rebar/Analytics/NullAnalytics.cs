/*
 * Implements Analytics without sending anything anywhere. Each call only writes a line to the
 * Unity log, and the backend always reports Running.
 */
using UnityEngine;

namespace Rebar.Analytics
{
	public class NullAnalytics : Analytics
	{
		public NullAnalytics ()
		{
		}

		#region implemented abstract members of Analytics

		public override void LogEventI (EventMetadata eventMetadata, object[] parameters)
		{
			// The parameter array is appended as an object, so the log line shows its type name
			// rather than the individual values.
			Debug.Log("Null Analytics: " + eventMetadata.EventName + " (" + parameters + ")");
		}
		public override void SetVariableI (long variableID, string variableName, int value, int reasonCode = 0)
		{
			Debug.Log("Null Analytics: " + variableName + " = " + value);
		}
		public override void ChangeVariableI (long variableID, string variableName, int changeAmount, int reasonCode = 0)
		{
			Debug.Log("Null Analytics: " + variableName + " += " + changeAmount);
		}
		public override void SetUserAppInstanceValueI (string name, string value)
		{
			Debug.Log("Null Analytics: " + name + " = " + value);
		}
		public override void SetAppConfigI (long appConfigID)
		{
			Debug.Log("Null Analytics: " + appConfigID);
		}
		public override State GetStateI ()
		{
			// State checks therefore never see this backend as stopped.
			return State.Running;
		}

		#endregion


	}
}
