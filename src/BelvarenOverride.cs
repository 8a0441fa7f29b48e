/*
 * Holds one named override. Its expression is converted to RPN and checked once when the object is
 * built: if the check fails, the value is 0, and if the checker says to store it, the checked
 * value is kept as a constant.
 */
using Rebar.Util;

public class BelvarenOverride {
	
	public BelvarenOverride (string variableName, string expression, Evaluator evaluator) {
		variable = variableName;
		rpnExpression = Evaluator.ConvertInfixToRPN(expression);
		bool shouldStore;
		if(!evaluator.Validate(rpnExpression, out constantValue, out shouldStore)) {
			constantValue = 0;
			rpnExpression = null;
		} else if(shouldStore) {
			rpnExpression = null;
		}
	}
	
	private string variable;
	private string rpnExpression;
	private double constantValue;
	
	/// <summary>Gets the variable name for this override.</summary>
	/// <value>The name of the variable.</value>
	public string Variable { get { return variable; } }
	
	/// <summary>
	/// Only expressions kept in RPN form are evaluated again, using the evaluator passed here.
	/// </summary>
	public double GetValue(Evaluator gameEvaluator) {
		if(rpnExpression == null)
			return constantValue;
		return gameEvaluator.Evaluate(rpnExpression);
	}
}
