/*
 * Prize built from a config dictionary that reports award source 6 to its base class.
 */
using Rebar.Sauron.TeamPlay;
using System.Collections.Generic;

public class TeamPlayPrize : Prize
{
	protected override int AwardSource
	{
		get
		{
			return 6;
		}
	}

	public TeamPlayPrize(Dictionary<string, object> config, Belvaren belvaren) : base(config, belvaren)
	{
	}
}
