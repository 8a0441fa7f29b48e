using UnityEngine;

/// <summary>
/// An implementation of the IPuckPredictor that calculates multiple timesteps using a simulation
/// Has interface to query the puck state at given times, without
/// having to calculate the whole prediction
/// </summary>
public abstract class IterativePuckPredictor : IPuckPredictor
{
    /// <summary>
    /// Caps the buffer at 1000 steps, so MaxTime is 999 fixed steps (19.98 s at 0.02 s).
    /// </summary>
    private int MaxEntries = 1000;
    protected readonly float dt;

    private int validCount;

    private Vector3[] predictedVelocities;
    private Vector3[] predictedPositions;

    private float timeOffset;

    protected IterativePuckPredictor(Vector3 v0, Vector3 p0)
    {
        // The step matches the physics tick so predictions stay in step with simulated frames.
        dt = Time.fixedDeltaTime;

        // Buffers start small and grow on demand up to MaxEntries.
        predictedVelocities = new Vector3[11];
        predictedPositions = new Vector3[11];

        predictedVelocities[0] = v0;
        predictedPositions[0] = p0;

        validCount = 1;
    }

    /// <summary>
    /// The span of time already computed
    /// </summary>
    public float ComputedTime
    {
        get
        {
            return ((float)validCount - 1) * dt;
        }
    }

    /// <summary>
    /// Upper bound on computation queries
    /// </summary>
    public float MaxTime
    {
        get
        {
            return ((float)MaxEntries - 1) * dt;
        }
    }

    /// <summary>
    /// Shifts the computed linear data so that the t=0 = newStartTime
    /// </summary>
    /// <param name="newStartTime"></param>
    public void ResetTimeZeroTo(float newStartTime)
    {
        // Offsets add up; stored entries are only dropped later when a query runs past the buffer.
        timeOffset += newStartTime;
    }

    /// <summary>
    /// Gets the position and velocity of a timestep, computing the position and velocity if not already computed
    /// </summary>
    /// <param name="t">time</param>
    /// <param name="v">velocty of puck</param>
    /// <param name="p">position of puck</param>
    /// <returns></returns>
    public bool GetValues(float t, out Vector3 v, out Vector3 p)
    {
        // Example: t 0.05, offset 0.02, dt 0.02 gives frame 3.5, the midpoint between entries 3
        // and 4.
        float frame = (t + timeOffset) / dt;

        int prevFrame = (int)frame;
        float interp = frame - prevFrame;

        if (prevFrame + 1 >= MaxEntries)
        {
            // Past the cap, dropping consumed entries can bring the frame back into range; with no
            // offset there is nothing to drop and the query fails with zeros.
            if (timeOffset > 0f && OverwriteObsoleteEntries() > 0)
            {
                return GetValues(t, out v, out p);
            }

            v = Vector3.zero;
            p = Vector3.zero;
            return false;
        }

        if (Mathf.Approximately(interp, 0f))
        {
            prevFrame = EnsureComputed(prevFrame);

            v = predictedVelocities[prevFrame];
            p = predictedPositions[prevFrame];
        }
        else
        {
            // Entry frame+1 must exist before interpolating; subtracting 1 recovers the lower
            // index after any shift.
            prevFrame = EnsureComputed(prevFrame + 1) - 1;

            v = Vector3.Lerp(predictedVelocities[prevFrame], predictedVelocities[prevFrame + 1], interp);
            p = Vector3.Lerp(predictedPositions[prevFrame], predictedPositions[prevFrame + 1], interp);
        }
        return true;
    }

    /// <summary>
    /// Ensures the timestep is computed
    /// </summary>
    /// <param name="frame"></param>
    /// <returns></returns>
    private int EnsureComputed(int frame)
    {
        // Returns the index to use, which may be lower than asked if obsolete entries were shifted
        // out.
        if (validCount <= frame)
        {
            if (predictedVelocities.Length <= frame)
            {
                frame -= OverwriteObsoleteEntries();

                if (predictedVelocities.Length <= frame)
                {
                    // Doubles capacity but at least enough for the frame and never above
                    // MaxEntries.
                    var newSize = Mathf.Clamp(predictedVelocities.Length * 2, frame + 1, MaxEntries);

                    System.Array.Resize(ref predictedVelocities, newSize);
                    System.Array.Resize(ref predictedPositions, newSize);
                }
            }

            // Each step depends on the previous one, so entries are filled strictly in order.
            while (validCount <= frame)
            {
                Step(predictedVelocities[validCount - 1], predictedPositions[validCount - 1], out predictedVelocities[validCount], out predictedPositions[validCount]);
                validCount++;
            }
        }

        return frame;
    }

    /// <summary>
    /// Get rid of timesteps that we've already passed
    /// </summary>
    /// <returns>The amount to get rid of</returns>
    private int OverwriteObsoleteEntries()
    {
        // Rounded because the offset is a float sum of step multiples.
        int sectionsToMove = Mathf.RoundToInt(timeOffset / dt);
        if (sectionsToMove > 0)
        {
            if (sectionsToMove >= validCount)
            {
                // Steps beyond the computed span are run without storing; only the state at the new zero is kept.
                Vector3 v = predictedVelocities[validCount - 1];
                Vector3 p = predictedPositions[validCount - 1];
                for (int i = validCount; i <= sectionsToMove; i++)
                {
                    Step(v, p, out v, out p);
                }

                predictedVelocities[0] = v;
                predictedPositions[0] = p;
                validCount = 1;
            }
            else
            {
                System.Array.Copy(predictedVelocities, sectionsToMove, predictedVelocities, 0, validCount - sectionsToMove);
                System.Array.Copy(predictedPositions, sectionsToMove, predictedPositions, 0, validCount - sectionsToMove);

                validCount -= sectionsToMove;
            }

            // Offset is cleared as the kept entries now start at the new time zero.
            timeOffset = 0f;
        }

        return sectionsToMove;
    }

    protected abstract void Step(Vector3 vStart, Vector3 pStart, out Vector3 vEnd, out Vector3 pEnd);
}
