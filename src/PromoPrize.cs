/*
 * Prize read from promo content whose inventory awards pass 7 as their source.
 */
using UnityEngine;
using System.Collections.Generic;

public class PromoPrize : Prize
{
    public PromoPrize( Dictionary<string, object> config, Belvaren belvaren ) : base(config, belvaren)
    {
    }

    protected override int AwardSource { get { return 7; } }
}
