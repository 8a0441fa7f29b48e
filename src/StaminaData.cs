using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Rebar.Util;
using UnityEngine;

[Serializable]
public class StaminaData {
	public const int InitialStamina = 5;

	/// <summary>The amount of one stamina piece a player receives per second.</summary>
	private const float BaseStaminaRegenerationPerSecond = 5f / CommonTimes.SecondsPerHour; // 1.3888889E-3f, ~ 1/12 per minute

	/// <summary>
	/// Sorted by ValidUntil through CompareTo, so Array.Sort puts the earliest-expiring multiplier
	/// first.
	/// </summary>
	[Serializable]
	private struct RegenerationRateMultiplier : IComparable<RegenerationRateMultiplier> {
		/// <summary>Multiplier on the base regeneration rate.</summary>
		public float Multiplier;
		/// <summary>The time that the Multiplier applies until.</summary>
		public DateTime ValidUntil;
		public int Tag;

		public int CompareTo(RegenerationRateMultiplier other) {
			return ValidUntil.CompareTo(other.ValidUntil);
		}
	}

	/// <summary>The current stamina value (capped at maxStamina).</summary>
	private float stamina = InitialStamina; // has to start at 5, and have the name exactly like this, because otherwise the initial serialization messes up;

	/// <summary>The date at which the stamina count was last updated.</summary>
	private DateTime timestamp;

	/// <summary>The maximum amount of stamina the player can have (if upgrades).</summary>
	[NonSerialized]
	private int maxStamina = InitialStamina;

    /// <summary>
    /// This is a list of multipliers on stamina recharge rate. Multiple multipliers may be in effect simultaneously.
    /// </summary>
    [OptionalField(VersionAdded = 2)]
    private RegenerationRateMultiplier[] RateMultipliers;

    /// <summary>
    /// Both video fields are OptionalField so saves from before daily video limits load with zero
    /// views.
    /// </summary>
    [OptionalField(VersionAdded = 3)]
    private DateTime lastVideoViewed;

    [OptionalField(VersionAdded = 3)]
    private int dailyVideoViews;

	/// <summary>
	/// This holds the combined result of all the other active regeneration rate multipliers.
	/// It must be calculated only when accessing the property, and not necessarily immediately upon changing any of the other members.
	/// </summary>
	[NonSerialized]
	private RegenerationRateMultiplier[] AbsoluteMultipliers;

	/// <summary>
	/// If the earliest combined multiplier has expired, the stamina is written back to itself so
	/// the earned amount is banked at the old rates, expired entries are pruned, and the cache is
	/// rebuilt before the rate is read.
	/// </summary>
	public float StaminaRegenerationPerSecond {
		get {
			if (AbsoluteMultipliers == null) CalculateMultipliers();
			if (AbsoluteMultipliers[0].ValidUntil <= Now) {
				AbsoluteMultipliers = null;
				Stamina = Stamina; // This will do an internal Timestamp = Now call
				if (AbsoluteMultipliers == null) CalculateMultipliers();
			}
			return BaseStaminaRegenerationPerSecond * AbsoluteMultipliers[0].Multiplier;
		}
	}

	public float StaminaRegenerationPeriod {
		get { return 1f / StaminaRegenerationPerSecond; }
	}

	/// <summary>Returns the stamina value according to the regeneration rate and how long has elapsed since the last value was memorized (not floored).</summary>
	private float GetStaminaWithRegeneration()
	{
		// Integrates regeneration piecewise: each AbsoluteMultipliers step applies its combined
		// rate up to its end time, the last step ending at now. With rate 2 until ten minutes ago
		// and 1 since, an hour-old timestamp gains 50 min at 2x plus 10 min at 1x.
		DateTime now = Now;
		float stamina = this.stamina;
		// This performs exact stamina recharge calculation, which takes into account possible changes in the recharge rate.

		// If absolute multipliers have not been calculated, calculate them now.
		if (AbsoluteMultipliers == null) {
			CalculateMultipliers();
		}

		// prevTimestamp holds the time position we have calculated time up to. Initially it is the stored timestamp.
		DateTime prevTimestamp = timestamp;

		// Run until the time steps reach the present moment (now).
		foreach (RegenerationRateMultiplier absMul in AbsoluteMultipliers) {
			// Determine the time separation between this time-step and the next (if it ends in the future, end it just now).
			bool lastItem = absMul.ValidUntil >= now;
			DateTime nextTimestamp = lastItem ? now : absMul.ValidUntil;
			// Only advance the stamina value by the multiplier we are using in this step.
			stamina += (float)((nextTimestamp - prevTimestamp).TotalSeconds * BaseStaminaRegenerationPerSecond * absMul.Multiplier);
			if (lastItem) break; // Calculation is complete if we have reached the present time.
			prevTimestamp = nextTimestamp;
		}

		// Return the stamina, making sure it is legal at the end.
		return Mathf.Clamp(stamina, 0, maxStamina);
	}

	/// <summary>
	/// The getter floors to whole pieces; the setter keeps the fractional progress already earned,
	/// so 3.7 set to 2 becomes 2.7.
	/// </summary>
	public int Stamina {
		get {
			return (int)GetStaminaWithRegeneration();
		}
		set {
			float currentStamina = GetStaminaWithRegeneration();

            // Set the full stamina value. Make sure stamina stays in the legal range, but keep any stamina that's been "earned" so far.
			// Set the amount, making sure it stays within the legal range. Try to keep fractional stamina according to the recharge rate.
			this.stamina = Mathf.Clamp(value + currentStamina - Mathf.Floor(currentStamina), 0, maxStamina);

			// Update the time stamp because we already wrote the new amounts in it.
			timestamp = Now;

            // Clean up the multiplier expiration rates in a natural way.
            if (RateMultipliers != null)
            {
                // Clear the cached absolute multipliers so they are recalculated on next use.
                AbsoluteMultipliers = null;

                // If none of the values held in RateMultipliers needs to do any work because all have expired, then clear the RateMultipliers.
                if (RateMultipliers.Length == 0)
                {
                    RateMultipliers = null;
                }
                else if (RateMultipliers[0].ValidUntil <= timestamp)
                {
                    // If the last, latest entry has expired, every entry has.
                    if (RateMultipliers[RateMultipliers.Length - 1].ValidUntil <= timestamp)
                    {
                        RateMultipliers = null;
                    }
                    else
                    {
                        // Find the first item in the array whose duration has not yet expired.
                        // This can be found by walking the list and finding the first item that has a duration after timestamp (the present time until which all calculation is valid).
                        for (int i = 0; i < RateMultipliers.Length; ++i)
                        {
                            if (RateMultipliers[i].ValidUntil > timestamp)
                            {
                                // Copy the items forward in the array from i to the front.
                                Array.Copy(RateMultipliers, i, RateMultipliers, 0, RateMultipliers.Length - i);
                                // Shorten the array.
                                Array.Resize(ref RateMultipliers, RateMultipliers.Length - i);
                                break;
                            }
                        }
                    }
                }
            }
		}
	}

	/// <summary>
	/// Builds cumulative rates: step i is the product of multipliers i onward, because all those
	/// are still active until entry i expires. Multipliers 2 (to t1) and 3 (to t2) give steps 6
	/// until t1, 3 until t2, then 1 forever.
	/// </summary>
	private void CalculateMultipliers() {
		if (RateMultipliers == null || RateMultipliers.Length == 0 || RateMultipliers[RateMultipliers.Length - 1].ValidUntil < timestamp) {
			// With no live multipliers the single slot is filled below with the default rate 1.
			AbsoluteMultipliers = new RegenerationRateMultiplier[1];
		} else {
			double combinedMultiplier = 1;
			for (int i = 0; i < RateMultipliers.Length; i++) {
				combinedMultiplier *= RateMultipliers[i].Multiplier;
			}

			AbsoluteMultipliers = new RegenerationRateMultiplier[RateMultipliers.Length + 1];
			for (int i = 0; i < RateMultipliers.Length; i++) {
				AbsoluteMultipliers[i] = new RegenerationRateMultiplier() { Multiplier = (float)combinedMultiplier, ValidUntil = RateMultipliers[i].ValidUntil };
				// Dividing out the multiplier that expires at this step leaves the product for the
				// next one.
				combinedMultiplier /= RateMultipliers[i].Multiplier;
			}
		}
		// When all multipliers have expired, tack on the default multiplier.
		AbsoluteMultipliers[AbsoluteMultipliers.Length - 1] = new RegenerationRateMultiplier() { Multiplier = 1, ValidUntil = DateTime.MaxValue };
	}

	public void AddStaminaRechargeMultiplier(float multiplier, DateTime expirationDate, int tag)
	{
		// A multiplier of 0 or 1 or an already past expiry removes any entry with this tag instead
		// of storing it.
		if (multiplier == 0 || multiplier == 1 || expirationDate < Now)
		{
			// If the Multiplier is 1, it has no effect and can be ignored, and
			// if the ValidUntil is in the past, then the multiplier will avoid calculation and would have had no (practical) effect anyway.
			RemoveStaminaRechargeMultiplier(tag);
			return;
		}

		int insertIndex = 0;

        if (RateMultipliers == null)
        {
			// Starts with one blank slot that the assignment below fills at index 0.
			RateMultipliers = new RegenerationRateMultiplier[] { new RegenerationRateMultiplier() };
        }
		else
		{
			for (insertIndex = 0; insertIndex < RateMultipliers.Length; insertIndex++)
			{
				RegenerationRateMultiplier val = RateMultipliers[insertIndex];
				if (val.Tag == tag)
				{
					break;
				}
			}
			// No entry has this tag, so the array grows by one; an existing tag is replaced in
			// place.
			if (insertIndex == RateMultipliers.Length)
			{
				Array.Resize<RegenerationRateMultiplier>(ref RateMultipliers, RateMultipliers.Length + 1);
			}
		}

		RateMultipliers[insertIndex] = new RegenerationRateMultiplier { Multiplier = multiplier, ValidUntil = expirationDate, Tag = tag };
		// Since we really insert it into the middle of the list, we must sort it.
		// We need to keep the list sorted because many optimizations depend on the first entry being the earliest to expire.
		Array.Sort(RateMultipliers); // This uses the IComparable interface, sorting in-place.

        // This will write this new value through the system to set all of the necessary caching values on properties so that the regeneration rate is immediately updated.
        Stamina = Stamina; 
	}

	public void RemoveStaminaRechargeMultiplier(int tag) {
		if (RateMultipliers == null)  return;

		for (int i = 0; i < RateMultipliers.Length; i++) {
			RegenerationRateMultiplier val = RateMultipliers[i];
			if (val.Tag == tag) {
				if (i < RateMultipliers.Length - 1) {
					Array.Copy(RateMultipliers, i + 1, RateMultipliers, i, RateMultipliers.Length - i - 1);
				}
				Array.Resize<RegenerationRateMultiplier>(ref RateMultipliers, RateMultipliers.Length - 1);

				Stamina = Stamina; // Write the stamina through the system to set all of the necessary caching values on properties so that the regeneration rate is immediately updated.
				break;
			}
		}
	}

    public IEnumerable<int> GetRechargeMultiplierTags() {
        // Returns null rather than an empty sequence when no multipliers exist.
        if (RateMultipliers == null) return null;
        return RateMultipliers.Select(m => m.Tag);
    }

	public int MaxStamina {
		get {
			return maxStamina;
		}
		set {
			maxStamina = value;
		}
	}

    public DateTime NextRegeneration {
        get {
            // Full stamina never regenerates further, so the result is DateTime.MaxValue.
            if (Stamina >= MaxStamina) return DateTime.MaxValue;

			DateTime now = Now;

			if (AbsoluteMultipliers[0].ValidUntil <= now) {
				AbsoluteMultipliers = null;
				Stamina = Stamina; // This will do an internal Timestamp = Now call
			}

			// Get the amount of stamina remaining to generate until we can reach the next stamina level integer.
			float partialStamina = Stamina + 1 - GetStaminaWithRegeneration();

			return now.AddSeconds(partialStamina / StaminaRegenerationPerSecond); 
		}
    }

    /// <summary>
    /// Sets the partial progress so that the next piece arrives newValue seconds from now, by
    /// backdating the timestamp as if one full period had passed.
    /// </summary>
    public void SetSecondsUntilNextRegeneration(float newValue) {
        stamina = Stamina; 
        timestamp = Now.AddSeconds(newValue - StaminaRegenerationPeriod);
    }

    private DateTime Now {
        get { return TimeUtil.BestGuessCurrentDateTime; }
    }

    public bool DiffersFrom(StaminaData other) {
        return timestamp != other.timestamp
            || stamina != other.stamina
            || maxStamina != other.maxStamina;
    }

    public bool HasNontrivialData() {
        return timestamp != default(DateTime);
    }

    public void CollectDifferences(StaminaData originalStamina, List<Difference> differences, string prefix) {
        Difference.AddNewIfDifferent<DateTime>(differences, prefix, "Timestamp", originalStamina.timestamp, timestamp, null);
        Difference.AddNewIfDifferent<float>(differences, prefix, "Stamina", originalStamina.stamina, stamina, null);
    }

    public bool Validate() {
        return true;
    }

    public void ViewedVideo() {
        // Views reset when the stored day differs from today.
        if (!lastVideoViewed.Equals(TimeUtil.CurrentDate.Date)) {
            dailyVideoViews = 0;
        }
        dailyVideoViews++;
        lastVideoViewed = TimeUtil.CurrentDate.Date;
    }

    public int RemainingVideoViews() {
        // An unset date is treated as today, so a fresh save reports the full 3 views.
        if (lastVideoViewed == default(DateTime)) {
            lastVideoViewed = TimeUtil.CurrentDate.Date;
        }

        if (lastVideoViewed.Equals(TimeUtil.CurrentDate.Date)) {
            return 3 - dailyVideoViews;
        }
        return 3;
    }

	public override string ToString() {
		return string.Format("[StaminaData: stamina={0}, timestamp={1}, MaxStamina={2}]", stamina, timestamp, maxStamina);
	}

}
