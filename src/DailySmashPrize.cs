using System.Collections.Generic;

/// <summary>A prize hidden in a daily smash ice block, read from the daily smash prize lists.</summary>
public class DailySmashPrize : Prize
{
	public DailySmashPrize(Dictionary<string, object> config, Belvaren belvaren) : base(config, belvaren)
	{
	}

	protected override int AwardSource { get { return InventoryManager.PrizeSourceDailySmash; } }
}
