using Rebar.Util;

namespace Rebar.Sauron
{
	/// <summary>
	/// The optional "condition" of a content item: an infix expression over evaluator variables.
	/// An item without one is always shown; one that does not evaluate to a number other than 0
	/// is not.
	/// </summary>
	public class Conditional
	{
		private const string ConditionKey = "condition";
		private static readonly Evaluator evaluator = new Evaluator();

		private readonly string condition;
		private readonly string rpnCondition;

		public Conditional(JSONObject obj)
		{
			if (obj != null && obj.ContainsKey(ConditionKey)) {
				condition = obj.GetString(ConditionKey);
				if (!string.IsNullOrEmpty(condition))
					rpnCondition = Evaluator.ConvertInfixToRPN(condition);
			}
		}

		public bool Evaluate()
		{
			if (rpnCondition == null)
				return true;
			double value = evaluator.Evaluate(rpnCondition);
			return !double.IsNaN(value) && value != 0;
		}

		public JSONObject ToJSON(JSONObject obj = null)
		{
			if (obj == null)
				obj = new JSONObject();
			if (condition != null)
				obj[ConditionKey] = new JSONValue(condition);
			return obj;
		}
	}
}
