/*
 * An inventory item type with three reserved IDs. Each static accessor looks up its trophy by ID
 * in the shared inventory, so the result is only as current as that inventory.
 */
using System.Collections.Generic;
using Rebar.Util;

public class Trophy : InventoryItem
{
	public const int StanleyCupID = 10000;
	public const int EasternConferenceTrophyID = 10001;
	public const int WesternConferenceTrophyID = 10002;

	/// <summary>
	/// Only dict and sortOrder are passed on to the base class.
	/// </summary>
	public Trophy(Dictionary<string, object> dict, int sortOrder, Evaluator expressionValidator) : base(dict, sortOrder) {}

	public override int AnalyticsItemType { get { return 4; } }

	public static Trophy StanleyCup { get { return Belvaren.Instance.Inventory.Get<Trophy>(StanleyCupID); } }
	public static Trophy EasternConferenceTrophy { get { return Belvaren.Instance.Inventory.Get<Trophy>(EasternConferenceTrophyID); } }
	public static Trophy WesternConferenceTrophy { get { return Belvaren.Instance.Inventory.Get<Trophy>(WesternConferenceTrophyID); } }
}
