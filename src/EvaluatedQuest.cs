/*
 * Turns a quest definition into a condition expression and an amount expression, both converted to
 * RPN once at construction. On evaluation, the event counter is incremented only when the
 * condition is nonzero.
 */
using System.Collections.Generic;
using Rebar.Util;

public class EvaluatedQuest {
	public EvaluatedQuest(Dictionary<string, object> dict, Evaluator evaluator) {
		var expression = dict.Get("expression", string.Empty);
		RPNExpression = Evaluator.ConvertInfixToRPN(expression);
		EventID = dict.Get("event", string.Empty);
		// The amount defaults to "1", so a quest with no amount adds one per matching evaluation.
		expression = dict.Get("amount", "1");
		AmountExpression = Evaluator.ConvertInfixToRPN(expression);
		Evaluator = evaluator;
	}

	public string RPNExpression { get; private set; }

	public string EventID { get; private set; }

	public string AmountExpression { get; private set; }

	public Evaluator Evaluator { get; private set; }

	public void EvaluateQuest(SaveGame game, EvaluatorVariables context) {
		double value;
		bool resultFlag;
		// The evaluation short-circuits: the amount is evaluated only if the condition evaluated
		// and gave a nonzero value. The second call overwrites value, and the cast truncates it
		// toward zero; for example, 2.7 adds 2.
		if (Evaluator.Evaluate(RPNExpression, out value, out resultFlag, context) && NumberUtil.IsNonZero(value) && Evaluator.Evaluate(AmountExpression, out value, out resultFlag, context)) {
			game.Quests.IncrementEvent(EventID, (int)value);
		}
	}
}
