/*
 * Each frame, turns Unity's raw touches into ConcreteTouch objects slotted by finger id and routes
 * them in two stages. First, each subscriber to the static TouchOccurred event sees the touches of
 * each phase and can mark that phase handled. Touches in non-stationary phases no subscriber
 * handled are hit-tested against the root SizeBehavior when they begin and grouped per Control,
 * which gets one call per phase. A touch keeps its control across frames, and its slot is freed
 * once it ends or is canceled. Disabling the component cancels all live touches and dispatches
 * them once more before dropping them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

namespace Rebar.Ui {
	public class TouchDispatcher : MonoBehaviour {

		public GameObject rootObject;

		private float screenWidth;
		private float screenHeight;
		private float screenScaleAmount;
		private float screenXOffset;
		private float screenYOffset;

		[SerializeField]
		private string[] sortingLayerNames;

		/// <summary>
		/// Set once a cancel has been dispatched; any later dispatch resets it, so repeated
		/// CancelAllTouches calls do nothing until touches flow again.
		/// </summary>
		private bool touchesCanceled;
		/// <summary>
		/// Indexed by fingerId and grown on demand to at most 51 slots; null means no live touch.
		/// </summary>
		private ConcreteTouch[] activeTouches = new ConcreteTouch[4];
		/// <summary>
		/// Groups one dispatch's touches by the control they hit, so each control gets all its
		/// touches of a phase in a single call.
		/// </summary>
		private Dictionary<Control, List<ConcreteTouch>> touchedControlToTouches = new Dictionary<Control, List<ConcreteTouch>>();
		private List<ConcreteTouch> unhandledTouches = new List<ConcreteTouch>();

		#region Initialization
		private void Awake() {
			// Screen size is read only here, while the camera data is refreshed every frame.
			screenWidth = Screen.width;
			screenHeight = Screen.height;
			SizeBehavior.UpdateLayerNames(sortingLayerNames);
		}
		#endregion

		#region Public static fields
		public static event EventHandler<TouchOccurredEventArgs> TouchOccurred;
		#endregion

		#region Public static methods
		public static void SetEnabled(bool touchDispatcherShouldBeEnabled) {
			var dispatcher = FindObjectOfType<TouchDispatcher>();

			if(dispatcher) {
				dispatcher.enabled = touchDispatcherShouldBeEnabled;
			}
		}
		#endregion

		private void UpdateCameraInformation() {
			var camera = GetComponent<Camera>();
			float screenHeightWorldUnits = camera.orthographicSize * 2;

			// World units per pixel, e.g. orthographicSize 5 on a 1000 px screen gives 0.01; the
			// offsets move the origin from the bottom-left pixel to the camera centre, e.g. -8 in
			// x for a 1600 px wide screen and -5 in y.
			screenScaleAmount = screenHeightWorldUnits / screenHeight;
			screenYOffset = -(screenHeightWorldUnits / 2);
			screenXOffset = -(screenWidth * screenScaleAmount/ 2);
		}

		private void OnDisable() {
			CancelAllTouches();
		}

		public void CancelAllTouches() {
			if(touchesCanceled) {
				return;
			}

			// Each live touch is canceled and dispatched once, so listeners and controls receive
			// it before the slots are emptied.
			foreach(var touch in activeTouches) {
				if(touch != null) {
					touch.Cancel();
				}
			}

			handleTouches(activeTouches);

			for(int i = 0; i < activeTouches.Length; i++) {
				activeTouches[i] = null;
			}

			touchesCanceled = true;
		}

		private void Update() {
			UpdateCameraInformation();

			// Relative values are only scaled; absolute positions also get the origin offset.
			var scaler = new ConcreteTouch.CoordinateScaler(
				(Vector2 original, bool relative) => {
					return new Vector2(original.x * screenScaleAmount + (relative ? 0 : screenXOffset),
							original.y * screenScaleAmount + (relative ? 0 : screenYOffset));
				}
			);

			var touches = Input.touches;
			// Local alias so Array.Resize can grow it by ref; activeTouches is then pointed at the
			// new array.
			var concreteTouches = activeTouches;

			foreach(var touch in touches) {
				int id = touch.fingerId;

				if(id > 50) {
					Debug.LogWarning("Way too many touches. Ignoring touch " + id);
					continue;
				}

				if(id >= activeTouches.Length) {
					System.Array.Resize(ref concreteTouches, id + 1);
					activeTouches = concreteTouches;
				}

				// A new ConcreteTouch is made only on Began, so a finger whose slot was cleared,
				// e.g. by a cancel, is ignored until it is lifted and pressed again.
				if(concreteTouches[id] != null) {
					concreteTouches[id].Update(touch, scaler);
				} else if(touch.phase == TouchPhase.Began) {
					concreteTouches[id] = new ConcreteTouch(touch, scaler);
				}
			}

			handleTouches(concreteTouches);

			// Ended and canceled touches were still dispatched above before their slots are freed
			// here.
			for(int i = 0; i < activeTouches.Length; i++) {
				var touch = activeTouches[i];

				if(touch != null) {
					if(touch.Phase == TouchPhase.Ended || touch.Phase == TouchPhase.Canceled) {
						activeTouches[i] = null;
					}
				}
			}
		}

		private void handleTouches(ConcreteTouch[] touches) {
			// If a control calls CancelAllTouches during the loop below, this flag becomes true
			// again and the loop returns early.
			touchesCanceled = false;
			if(touches == null) {
				return;
			}

			// touchesHandled is indexed by the phase cast to int, which works because TouchPhase
			// values run from 0 to 4 without gaps.
			var touchPhases = (TouchPhase[])Enum.GetValues(typeof(TouchPhase));
			var touchesHandled = new bool[touchPhases.Length];

			//we fire this off to any listeners immediately which will decide if they've handled
			//the raw touch or not... this occurs once per phase of the raw touch

			if(TouchOccurred != null) {
				foreach(var phase in touchPhases) {
					int numTouches = countTouchesInPhase(touches, phase);
					if(numTouches > 0) {
						var phaseTouches = new ConcreteTouch[numTouches];
						int n = 0;
						foreach(var phaseTouch in touches) {
							if(phaseTouch != null && phaseTouch.Phase == phase) {
								phaseTouches[n] = phaseTouch;
								n++;
							}
						}
						touchesHandled[(int)phase] = OnTouchOccurred(new TouchEvent(this, phase), phaseTouches);
					}
				}
			}

			foreach(var concreteTouch in touches) {
				// Stationary touches, and any phase a listener handled, never reach controls.
				if(concreteTouch != null && !touchesHandled[(int)concreteTouch.Phase] && concreteTouch.Phase != TouchPhase.Stationary) {
					// Hit testing happens only on Began; later phases reuse the stored control, so
					// a drag stays with the control where it started.
					if(concreteTouch.TouchedControl == null && concreteTouch.Phase == TouchPhase.Began) {
						concreteTouch.TouchedControl = hitTest(concreteTouch);
					}

					//consolidate hit test information into our outgoing data as appropriate

					if(concreteTouch.TouchedControl != null) {
						List<ConcreteTouch> controlTouches;
						touchedControlToTouches.TryGetValue(concreteTouch.TouchedControl, out controlTouches);

						//NOTE: doing this next block instead of using dictionary.GetOrAdd
						// to avoid the allocation if we don't need the new list
						if(controlTouches == null) {
							controlTouches = new List<ConcreteTouch>();
							touchedControlToTouches[concreteTouch.TouchedControl] = controlTouches;
						}

						controlTouches.Add(concreteTouch);
					} else {
						unhandledTouches.Add(concreteTouch);
					}
				}
			}

			//dispatch any fresh, unhandled ones to the touch-specific control handlers

			foreach(var kvp in touchedControlToTouches) {
				var control = kvp.Key;
				var controlTouches = kvp.Value;

				foreach(var phase in touchPhases) {
					if(touchesHandled[(int)phase]) {
						continue;
					}

					int numTouches = countTouchesInPhase(controlTouches, phase);

					if(numTouches > 0) {
						var list = new ConcreteTouch[numTouches];

						int i = 0;
						foreach(var touch in controlTouches) {
							if(touch.Phase == phase) {
								list[i] = touch;
								i++;
							}
						}

						control.TouchEvent(new TouchEvent(this, phase), list);
					}


					// A cancel raised by a control has already dispatched and cleared every touch,
					// so the rest of this pass stops.
					if(touchesCanceled) {
						return;
					}
				}

			}

			unhandledTouches.Clear();
			touchedControlToTouches.Clear();

		}

		public bool TouchIsValid(ConcreteTouch touch) {
			// Checks whether the touch still occupies a live slot; false once it ended, was
			// canceled or was replaced.
			return Array.Exists(activeTouches, obj => obj == touch);
		}

		protected virtual bool OnTouchOccurred(TouchEvent touchEvent, ConcreteTouch[] touches) {
			var handler = TouchOccurred;

			if(handler != null) {
				var eventArgs = new TouchOccurredEventArgs(touchEvent, touches);
				handler(this, eventArgs);
				// All subscribers share one args object, so any of them setting Handled marks the
				// whole phase handled.
				return eventArgs.Handled;
			}

			return false;
		}

		private int countTouchesInPhase(ICollection<ConcreteTouch> list, TouchPhase phase) {
			int count = 0;

			foreach(var touch in list) {
				if(touch != null && touch.Phase == phase) {
					count++;
				}
			}

			return count;
		}

		private Control hitTest(ConcreteTouch touch) {
			// Without a root SizeBehavior no touch gets a control, so controls receive nothing.
			var root = (rootObject == null ? null : rootObject.GetComponent<SizeBehavior>());
			if(root == null) {
				Debug.LogWarning("No root object or no size info on root object; touch events will not work!");
				return null;
			}

			return root.HitTest(touch);
		}

		


		public class TouchOccurredEventArgs : EventArgs {

			public TouchEvent TouchEvent { get; private set; }

			public ConcreteTouch[] Touches { get; private set; }

			public bool Handled { get; set; }

			internal TouchOccurredEventArgs(TouchEvent touchEvent, ConcreteTouch[] touches) {
				TouchEvent = touchEvent;
				Touches = touches;
			}
		}
	}
}
