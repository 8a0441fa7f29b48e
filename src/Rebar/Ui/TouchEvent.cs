/*
 * A read-only pairing of the dispatcher that raised a touch event with the phase reported.
 */
using UnityEngine;

namespace Rebar.Ui
{
	public class TouchEvent
	{
		public readonly TouchDispatcher Dispatcher;
		public readonly TouchPhase Phase;
		
		internal TouchEvent (TouchDispatcher dispatcher, TouchPhase phase)
		{
			this.Dispatcher	= dispatcher;
			this.Phase		= phase;
		}
	}
}
