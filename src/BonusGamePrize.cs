/*
 * A config-built prize whose award source is reported as bonus games.
 */
using UnityEngine;
using System.Collections.Generic;
using Rebar.Util;

public class BonusGamePrize : Prize
{
	public BonusGamePrize(Dictionary<string, object> config, Belvaren belvaren)
		: base(config, belvaren)
	{
	}

	protected override int AwardSource { get { return InventoryManager.PrizeSourceBonuseGames; } }
}
