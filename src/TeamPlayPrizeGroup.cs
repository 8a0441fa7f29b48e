/*
 * Describes one placement tier: its display text, a condition expression, and the prizes awarded
 * when that condition holds.
 */
using Rebar.Util;
using System.Collections.Generic;
using System.Linq;

public class TeamPlayPrizeGroup
{
	private string condition;

	public string Display { get; private set; }

	public string RawCondition { get; private set; }

	/// <summary>
	/// Evaluator converts the condition to RPN on first read and the result is cached; RawCondition
	/// is fixed after construction, so the cache stays valid.
	/// </summary>
	public string Condition
	{
		get
		{
			if (this.condition == null)
			{
				this.condition = Evaluator.ConvertInfixToRPN(this.RawCondition);
			}
			return this.condition;
		}
	}

	public TeamPlayPrize[] Prizes { get; private set; }

	public TeamPlayPrizeGroup(Dictionary<string, object> dictionary)
	{
		this.Display = dictionary.Get<string, string, object>("placeDisplay", string.Empty);
    // A missing expression defaults to "0".
    this.RawCondition = dictionary.Get<string, string, object>(
      "expression", "0"
    );
    var prizeList = dictionary.GetList<string>("prizes");
    var belvaren = Belvaren.Instance;
    this.Prizes = prizeList.SelectDictionariesInList(
      (Dictionary<string, object> dict) => new TeamPlayPrize(dict, belvaren)
    ).ToArray<TeamPlayPrize>();
  }
}
