/*
 * Wraps one touch as a mutable object whose position has been passed through a caller-supplied
 * scaler, with the unscaled position kept alongside. It can be built from a Unity Touch or from
 * explicit values. The internal Update overloads then refresh it in place, so the same instance
 * carries a touch from phase to phase.
 */
using UnityEngine;

namespace Rebar.Ui
{
	public class ConcreteTouch
	{
		private TouchPhase phase;
		private Vector2 position;
		private Vector2 previousPosition;
		private Vector2 rawPosition;
		private int tapCount;

		public delegate Vector2 CoordinateScaler (Vector2 original, bool relative);
		
		public ConcreteTouch (Touch touch, CoordinateScaler scaler)
		{
			phase = touch.phase;
			rawPosition = touch.position;

			// A new touch has no earlier sample, so the previous position starts equal to the
			// scaled current one; the scaler is called with relative set to false.
			this.previousPosition = this.position = scaler( touch.position, false );
			this.tapCount = touch.tapCount;
		}
		
		public ConcreteTouch (TouchPhase phase, Vector2 position, Vector2 previousPosition, Vector2 rawPosition, int tapCount = 1)
		{
			Update (phase, position, previousPosition, rawPosition, tapCount);
		}
		
		public TouchPhase  Phase {
			get { return this.phase; }
		}
		
		public Vector2  Position {
			get { return this.position; }
		}
		
		public Vector2  PreviousPosition {
			get { return this.previousPosition; }
		}
		
		public Vector2  RawPosition {
			get { return this.rawPosition; }
		}
		
		public int  TapCount {
			get { return this.tapCount; }
		}

		private Control touchedControl;
		public Control TouchedControl
		{
			get{ return touchedControl; }
			internal set{ touchedControl = value; }
		}

		internal void Update (Touch touch, CoordinateScaler scaler)
		{
			phase = touch.phase;
			rawPosition = touch.position;

			// The old scaled position is copied before being overwritten, so PreviousPosition
			// holds the last scaled value, never the raw one.
			previousPosition = position;
			position = scaler( touch.position, false );

			tapCount = touch.tapCount;
		}
		
		internal void Update (TouchPhase phase, Vector2 position, Vector2 rawPosition)
		{
			// The stored position becomes the previous one, and the existing tap count is kept.
			Update (phase, position, this.position, rawPosition, tapCount);
		}
		
		internal void Update (TouchPhase phase, Vector2 position, Vector2 previousPosition, Vector2 rawPosition, int tapCount = 1)
		{
			this.phase = phase;
			this.position = position;
			this.previousPosition = previousPosition;
			this.rawPosition = rawPosition;
			this.tapCount = tapCount;
		}
		
		internal void Cancel()
		{
			// Only the phase changes; positions, tap count and touched control are left as they
			// were.
			phase = TouchPhase.Canceled;
		}

		public Vector2 GetPositionInObject( GameObject obj )
		{
			// Position is treated as a world point at z 0; InverseTransformPoint maps it into
			// obj's local space and the z result is dropped.
			Vector3 localPoint = obj.transform.InverseTransformPoint( position.x, position.y, 0 );
			return new Vector2( localPoint.x, localPoint.y );
		}
	}
}
