/*
 * Gates two UI input paths, TouchDispatcher and the current Unity EventSystem, behind one master
 * flag plus a per-path flag. A path is live only when both its flag and the master are true.
 * Disabling the EventSystem path turns off EventSystem.current and remembers it, and re-enabling
 * restores that remembered instance.
 */
using UnityEngine;
using Rebar.Ui;

public class MixedUIUtil
{
    private static bool enabled = true;
    private static bool oldEnabled = true;
    private static bool newEnabled = true;

    private static UnityEngine.EventSystems.EventSystem disabledEventSystem;

    public static bool InputEnabled
    {
	    set
	    {
            enabled = value;
			
			if(enabled)
            {
                TouchDispatcher.SetEnabled(oldEnabled);
				if(disabledEventSystem && newEnabled)
                {
					disabledEventSystem.enabled = true;
					disabledEventSystem = null;
				}
            }
			else
			{
				UnityEngine.EventSystems.EventSystem cur = UnityEngine.EventSystems.EventSystem.current;
				if(cur)
				{
					// Only one instance is remembered, so a later disable overwrites the reference
					// and an earlier disabled EventSystem is not restored here.
					disabledEventSystem = cur;
					cur.enabled = false;
				}
				TouchDispatcher.SetEnabled(false);
            }
	    }
	    get
	    {
	        return enabled;
	    }
	}

	public static bool OldInputEnabled
	{
	    set
	    {
            oldEnabled = value;
            TouchDispatcher.SetEnabled(oldEnabled && enabled);
	    }
	    get
	    {
	        return oldEnabled;
	    }
	}

	public static bool NewInputEnabled
	{
	    set
	    {
			newEnabled = value;
			bool enable = newEnabled && enabled;
			if(enable && disabledEventSystem)
			{
				disabledEventSystem.enabled = true;
				disabledEventSystem = null;
			}
			else if(!enable)
			{
				UnityEngine.EventSystems.EventSystem cur = UnityEngine.EventSystems.EventSystem.current;
				if(cur)
				{
					disabledEventSystem = cur;
					cur.enabled = false;
				}
	        }
	    }
	    get
	    {
	        return newEnabled;
	    }
	}
}
