/*
 * A base component that subscribes to TouchDispatcher.TouchOccurred while enabled and routes each
 * event to overridable handlers. Each phase goes first to the multi-touch handler. When that one
 * declines, a single tracked touch is passed to the matching single-touch handler. Subclasses
 * override the virtual methods and return true to mark the event handled for listeners that come
 * after.
 */
using System;
using UnityEngine;

namespace Rebar.Ui
{
	public class TouchEventListener : MonoBehaviour
	{
		public bool AutomaticallyHandleTouchBegan = false;

		public bool IgnoreHandledEvent = true;

		private ConcreteTouch singleTouch = null;
		
		#region MonoBehavior
		
		void OnEnable ()
		{
			// Paired with the removal in OnDisable, so a disabled component leaves no handler on
			// the static event.
			TouchDispatcher.TouchOccurred += TouchOccurred;
		}
		
		void OnDisable ()
		{
			TouchDispatcher.TouchOccurred -= TouchOccurred;
		}
		
		#endregion
		
		public void TouchOccurred (object sender, TouchDispatcher.TouchOccurredEventArgs args)
		{
			if (IgnoreHandledEvent && args.Handled)
			{
				//don't process if our event has already been handled
				return;
			}

			bool handled = false;

			TouchEvent touchEvent = args.TouchEvent;
			ConcreteTouch[] touches = args.Touches;
			switch (touchEvent.Phase)
			{
			case TouchPhase.Began:
				handled = this.TouchesBegan( touches );
				break;
			case TouchPhase.Moved:
				handled = this.TouchesMoved( touches );
				break;
			case TouchPhase.Canceled:
				handled = this.TouchesCanceled( touches );
				break;
			case TouchPhase.Ended:
				handled = this.TouchesEnded( touches );
				break;
			case TouchPhase.Stationary:
				break;
			}

			if (touchEvent.Phase == TouchPhase.Began)
			{
				// A Began event tracks its first touch only when nothing is tracked or the
				// dispatcher reports the tracked touch invalid, so a second finger does not
				// replace an ongoing touch.
				if (singleTouch == null || !touchEvent.Dispatcher.TouchIsValid(singleTouch))
				{
					this.singleTouch = touches[0];
				}
			}

				// This runs only when the multi-touch handler declined and the tracked touch's own
				// phase matches the event; e.g. a Moved event while that touch is Stationary skips
				// it.
				if (!handled && this.singleTouch != null && this.singleTouch.Phase == touchEvent.Phase)
				{
					switch (touchEvent.Phase)
					{
					case TouchPhase.Began:
						handled = this.TouchBegan( this.singleTouch );
						break;
					case TouchPhase.Moved:
						handled = this.TouchMoved( this.singleTouch );
						break;
					case TouchPhase.Ended:
						handled = this.TouchEnded( this.singleTouch );
						break;
					case TouchPhase.Canceled:
						handled = this.TouchCanceled( this.singleTouch );
						break;
					case TouchPhase.Stationary:
						break;
					}
				}

			// Tracking is dropped when the tracked touch is in an Ended or Canceled batch, or in a
			// Began batch no handler claimed.
			if (touchEvent.Phase == TouchPhase.Ended || touchEvent.Phase == TouchPhase.Canceled || (touchEvent.Phase == TouchPhase.Began && !handled))
			{
				if (Array.Exists( touches, delegate(ConcreteTouch obj) {
					return this.singleTouch == obj;
				}))
				{
					this.singleTouch = null;
				}
			}

			// OR-ing keeps a true set by an earlier listener from being reset to false.
			args.Handled |= handled;
		}
		
		protected virtual bool TouchesBegan (ConcreteTouch[] touches)
		{
			// The default returns the inspector flag, so a listener can claim began touches
			// without overriding anything.
			return AutomaticallyHandleTouchBegan;
		}
		
		protected virtual bool TouchBegan (ConcreteTouch touch)
		{
			return false;
		}
		
		protected virtual bool TouchesMoved (ConcreteTouch[] touches)
		{
			return false;
		}
		
		protected virtual bool TouchMoved (ConcreteTouch touch)
		{
			return false;
		}
		
		protected virtual bool TouchesCanceled (ConcreteTouch[] touches)
		{
			return false;
		}
		
		protected virtual bool TouchCanceled (ConcreteTouch touch)
		{
			return false;
		}
		
		protected virtual bool TouchesEnded (ConcreteTouch[] touches)
		{
			return false;
		}
		
		protected virtual bool TouchEnded (ConcreteTouch touch)
		{
			return false;
		}
	}
}
