/*
 * Prize read from config whose inventory awards pass 4 as their source.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayRewardPrize : Prize
{
	public PlayRewardPrize( Dictionary<string, object> config, Belvaren belvaren ) : base(config, belvaren)
	{
	}
	
	protected override int AwardSource { get { return 4; } }
}
