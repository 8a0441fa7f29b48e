/*
 * Moves a target around a looping path of points taken from the "path" list of its movement
 * definition. Configure parses each point and maps it from goal-relative coordinates into world
 * space. It also derives each leg's duration from an explicit time or from distance over speed,
 * and the last leg wraps back to the first point. Each frame, Update advances elapsed time,
 * carries any overflow into the following legs, then places the target on a linear, quadratic or
 * cubic Bezier segment, optionally adding sideways Perlin noise. Start applies startDelta once to
 * offset the phase.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Rebar.Util;

public class TargetMovementBehaviorPatrol : TargetMovementBehavior
{
    /// <summary>
    /// The synchronized type uses time-based defaults, so legs take a fixed time; the plain type
    /// derives leg times from speed.
    /// </summary>
    public const string PatrolType = "Patrol";
	public const string SynchronizedPatrolType = "SynchronizedPatrol";

	/// <summary>
	/// A path point with optional Bezier handles: posthandle shapes the leg leaving this point,
	/// prehandle shapes the leg arriving at it, and timeToNext is the duration of the leg to the
	/// next point.
	/// </summary>
	private struct PatrolPoint
	{
		public Vector3 point;
		public Vector3? prehandle;
		public Vector3? posthandle;
		public float timeToNext;
	};

	private PatrolPoint[] points;
	/// <summary>
	/// step is the index of the current leg's starting point; timeElapsedOnCurrentStep is the time
	/// spent on that leg so far.
	/// </summary>
	private int step;
	private float timeElapsedOnCurrentStep;
	private float totalTime;
	private bool disableUpdates;
	/// <summary>
	/// Reused every frame to hold the two to four control points of the current leg without
	/// allocating.
	/// </summary>
	private Vector3[] controlPointScratch = new Vector3[4];
	private float startDelta;
	private bool addNoise;
	private float noiseIntensity;
	private float noiseSpeed;
	private float noiseSeed;
	private float noiseTime;
	private Vector3 lastPosition;
    
    private void Start()
    {
        // A single advance by startDelta puts the target part-way around the loop before its first
        // frame.
        Update(startDelta);   
    }
    
    private void Update()
    {
		Update(Time.deltaTime * GlobalSpeed);   
    }
    
    private void Update(float dt)
    {
		// disableUpdates is set when the whole loop lasts 0.1 or less, which leaves the target
		// where it is.
		if(disableUpdates || Controller.Paused)
		{
			return;
		}

		// Noise time runs separately from the path so that the noise does not restart at each leg.
		noiseTime += dt;
		// Whole legs are skipped while dt overruns them; for example, with legs of 1 and 2, an
		// elapsed 0.8 and a dt of 0.5, the first pass gives 1.3 > 1, moves to leg 1 with dt 0.3,
		// and the second pass positions at 0.3 into it.
		while(true)
		{
			int nextIndex = (step + 1) % points.Length;
			float currentStepDuration = points[step].timeToNext;
			timeElapsedOnCurrentStep += dt;
			// The comparison is strict, so landing exactly on the end of a leg keeps this leg at t
			// = 1.
			if(timeElapsedOnCurrentStep > currentStepDuration)
			{
				step = nextIndex;
				dt = (timeElapsedOnCurrentStep - currentStepDuration);
				timeElapsedOnCurrentStep = 0;
				continue;
			}
			else
			{
				// The control points are gathered in order: start point, its posthandle, the next
				// point's prehandle, then the next point. The count (2 to 4) picks the curve.
				int controlPointCount = 1;
				controlPointScratch[0] = points[step].point;
				if(points[step].posthandle != null)
				{
					controlPointScratch[1] = points[step].posthandle.Value;
					++controlPointCount;
				}
				if(points[nextIndex].prehandle != null)
				{
					controlPointScratch[controlPointCount] = points[nextIndex].prehandle.Value;
					++controlPointCount;
				}
				controlPointScratch[controlPointCount] = points[nextIndex].point;
				++controlPointCount;
				float interpolated = timeElapsedOnCurrentStep/currentStepDuration;
				switch(controlPointCount)
				{
				case 2: //Linear
					Position = Vector3.Lerp(points[step].point, points[nextIndex].point, interpolated);
					break;
				// With one handle, whichever one exists sits at index 1, so the quadratic curve
				// works for either.
				case 3: //Quadratic Bezier
					{
						float t2 = interpolated * interpolated;
						float inverse = 1 - interpolated;
						float inverse2 = inverse * inverse;
						Position = t2 * controlPointScratch[2] + 2 * inverse * interpolated * controlPointScratch[1] + inverse2 * controlPointScratch[0];
					}
					break;
				case 4: //Cubic Bezier
					{
						float t2 = interpolated * interpolated;
						float t3 = t2 * interpolated;
						float inverse = 1 - interpolated;
						float inverse2 = inverse * inverse;
						float inverse3 = inverse2 * inverse;
						Position = t3 * controlPointScratch[3] + 3 * inverse * t2 * controlPointScratch[2] + 
							3 * inverse2 * interpolated * controlPointScratch[1] + inverse3 * controlPointScratch[0];
					}
					break;
				}
				// Noise pushes the target sideways to its direction of motion, based on how far it
				// moved since the last frame.
				if(addNoise)
				{
					Vector3 delta = Position - lastPosition;
					lastPosition = Position;
					// The z component moves into x and z is cleared, so the 2D vector is (z, y);
					// the result is mapped back below as (0, y, x), keeping the offset in the Y-Z
					// plane.
					delta.x = delta.z;
					delta.z = 0;
					if(delta.sqrMagnitude > 0)
					{
						Vector2 perpendicular = VectorUtilities.Perpendicular((Vector2)delta).normalized;
						Vector3 noisePosition = new Vector3(0f, perpendicular.y, perpendicular.x);
						float noise;
						// Perlin noise, which lies roughly in 0 to 1, is remapped to roughly -1 to
						// 1 and then scaled by noiseIntensity.
						noise = (Mathf.PerlinNoise(noiseTime * noiseSpeed, noiseSeed)-0.5f) * 2f;
						Position += noisePosition * (noise * noiseIntensity);
					}
				}
				dt = 0f;
			}
			break;
		}
    }

	protected override void Configure(TargetMovement targetMovementDefinition)
	{
		// Synchronized paths default to a 1 time and an unset (-1) speed; plain paths default to a
		// 0.3 speed and an unset time.
		bool synchronizedPath = targetMovementDefinition.Type == SynchronizedPatrolType;
		float defaultSpeed = targetMovementDefinition.Properties.Get("speed", synchronizedPath ? -1f : 0.3f);
		float totalTime = targetMovementDefinition.Properties.Get("time", synchronizedPath ? 1f: -1f);
		noiseIntensity = targetMovementDefinition.Properties.Get("noiseIntensity", 0f);
		noiseSpeed = targetMovementDefinition.Properties.Get("noiseSpeed", 5f);
		// Noise is enabled only when both settings are positive; the random seed stops targets
		// from sharing the same wobble.
		if(noiseIntensity > 0f && noiseSpeed > 0f)
		{
			addNoise = true;
			noiseSeed = UnityEngine.Random.Range(-100000, 100000);
		}
		if(defaultSpeed <= 0f && !synchronizedPath)
		{
			defaultSpeed = 0.3f;
		}
		if(totalTime <= 0f && synchronizedPath)
		{
			totalTime = 1f;
		}
		List<object> pathDefinition = targetMovementDefinition.Properties.GetList("path");
		points = new PatrolPoint[pathDefinition.Count];
		int index = 0;
		float lastPointSpeed = 0;

		
		// The ranges below keep the target's bounds inside the goal mouth, not just its origin.
		Bounds bounds = GetTargetBounds();
		Vector3 goalLocation = Controller.ArenaConstants.GoalLocation;
		Vector2 goalSize = Controller.ArenaConstants.GoalSize;
		float minZ = goalSize.x * -0.5f - bounds.min.z;
		float maxZ = goalSize.x * 0.5f - bounds.max.z;
		float minY = -bounds.min.y;
		float maxY = goalSize.y - bounds.max.y;
		// Swaps x and z, then maps input x from -1 to 1 across the goal width and input y from 0
		// to 1 up its height, then offsets by the goal. For example, with width 2 and bounds z
		// from -0.2 to 0.2, the range is -0.8 to 0.8, so input x 0 gives 0 and input x 1 gives
		// 0.8.
		Func<Vector3, Vector3> put = (Vector3 p) => {
			var t = p.x;
			p.x = p.z;
			p.z = t;
			float zPercent = (p.z + 1) * 0.5f;
			p.z = (maxZ - minZ) * zPercent + minZ;
			p.y = (maxY - minY) * p.y + minY;
			p += goalLocation;
			return p;
		};
				
		
		foreach(object o in pathDefinition)
		{
			Vector3 point = Vector3.zero;
			Vector3? prehandle = null;
			Vector3? posthandle = null;
			// A plain string entry is only a position, and its leg uses the path-wide time and
			// speed.
			float timeToNext = totalTime;
			float speedToNext = defaultSpeed;
			if(o is string)
			{
				VectorUtilities.TryParse((string)o, out point);
			}
			else if(o is Dictionary<string, object>)
			{
				Dictionary<string, object> d = (Dictionary<string, object>)o;
				VectorUtilities.TryParse(d.Get("point", string.Empty), out point);
				Vector3 tmp;
				if(VectorUtilities.TryParse(d.Get("prehandle", string.Empty), out tmp))
				{
					prehandle = tmp;
				}
				if(VectorUtilities.TryParse(d.Get("posthandle", string.Empty), out tmp))
				{
					posthandle = tmp;
				}
				// Missing keys give -1, meaning unset; if both are unset, the path default for the
				// mode fills one in.
				timeToNext = d.Get("time", -1f);
				speedToNext = d.Get("speed", -1f);
				if(speedToNext <= 0 && timeToNext <= 0)
				{
					if(synchronizedPath)
					{
						timeToNext = totalTime;
					}
					else
					{
						speedToNext = defaultSpeed;
					}
				}
			}

			points[index].point = put(point);
			if(prehandle != null)
			{
				points[index].prehandle = put(prehandle.Value);
			}
			if(posthandle != null)
			{
				points[index].posthandle = put(posthandle.Value);
			}
			// A leg with an explicit time and no speed uses that time; the previous leg's time,
			// if still unset, is filled from distance and that leg's speed once this point's
			// position is known.
			if(timeToNext > 0 && speedToNext <= 0)
			{
				points[index].timeToNext = timeToNext;
			}
			if(index > 0)
			{
				// The previous leg's length is known only now that this point has been placed, so
				// its time is filled in here from the speed that was stored for it.
				FillInTime(index - 1, index, lastPointSpeed, defaultSpeed);
			}

			// This is the speed for the leg leaving this point, kept for the next iteration; it is
			// always positive, falling back to 0.3.
			lastPointSpeed = speedToNext > 0 ? speedToNext : defaultSpeed > 0 ? defaultSpeed : 0.3f;
			
			index++;
		}

		// Closes the loop with the leg from the last point back to the first.
		FillInTime(points.Length - 1, 0, lastPointSpeed, defaultSpeed);

		// totalTime is reused here to hold the length of the whole loop.
		totalTime = 0;
		foreach(var point in points)
		{
			totalTime += point.timeToNext;
		}
		if(totalTime <= .1f)
		{
			disableUpdates = true;
		}
		// Unless startDelta is given, plain paths start at a random time within the loop and
		// synchronized paths start at zero, so they move together.
		startDelta = targetMovementDefinition.Properties.Get("startDelta", synchronizedPath ? 0f : UnityEngine.Random.value * totalTime);
	}

	/// <summary>
	/// Fills a leg's time only when none was stored, so a leg given both a time and a speed uses
	/// the speed. For example, a distance of 0.6 at a speed of 0.3 gives 2.
	/// </summary>
	private void FillInTime(int indexToFillInIfMissing, int nextIndex, float speed, float defaultSpeed)
	{
		if(points[indexToFillInIfMissing].timeToNext <= 0)
		{
			float distance = (points[indexToFillInIfMissing].point - points[nextIndex].point).magnitude;
			if(speed <= 0f)
			{
				speed = defaultSpeed;
			}
			points[indexToFillInIfMissing].timeToNext = (distance/speed);
		}
	}
}
