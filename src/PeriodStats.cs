/*
 * Tracks one period's scoring state: score, shot multiplier, streaks, fire state, extra time,
 * armor and event counters. The setters are chained: setting CurrentStreakLength or the fire
 * threshold can switch OnFire on, and both CurrentMultiplier and OnFire recompute BestMultiplier
 * from EffectiveMultiplier. Score is kept in a SecureValue and changes only through ShotScored.
 * The copy constructor assigns backing fields directly, so copying triggers no fire or best-value
 * side effects.
 */
using Rebar;


public class PeriodStats
{
    /// <summary>
    /// With the default threshold, a streak of 6 puts the puck on fire.
    /// </summary>
    private const int InitialStreakLengthForPuckToStartOnFire = 6;

    public PeriodStats()
    { }

    public PeriodStats(PeriodStats otherStats)
    {
        score = otherStats.score;
        currentMultiplier = otherStats.currentMultiplier;
        BestMultiplier = otherStats.BestMultiplier;
        BestSingleShot = otherStats.BestSingleShot;
        currentStreakLength = otherStats.currentStreakLength;
        LongestStreakLength = otherStats.LongestStreakLength;
        ExtraTime = otherStats.ExtraTime;
        ExtraTimeExpiration = otherStats.ExtraTimeExpiration;
        onFire = otherStats.onFire;
        HadFire = otherStats.HadFire;
        streakLengthForPuckToStartOnFire = otherStats.streakLengthForPuckToStartOnFire;
        MultiplierAdjustment = otherStats.MultiplierAdjustment;
        Armor = otherStats.Armor;
        CheckedDefensemen = otherStats.CheckedDefensemen;
        FiveHolesScored = otherStats.FiveHolesScored;
        TargetsBroken = otherStats.TargetsBroken;
        WaterBottlesBroken = otherStats.WaterBottlesBroken;
        ShotsTaken = otherStats.ShotsTaken;
        ShotsMade = otherStats.ShotsMade;
        FireMultiplier = otherStats.FireMultiplier;
    }

    private SecureValue score = (SecureValue)0;
    public int Score { get { return (int)score; } }

    private SecureValue currentMultiplier = (SecureValue)1;
    public int CurrentMultiplier
    {
        get { return (int)currentMultiplier; }
        set {
            // The value is stored before UpdateBestMultiplier runs, so the new multiplier counts;
            // e.g. 3 while on fire with FireMultiplier 2 gives an effective 6, which raises
            // BestMultiplier to at least 6.
            currentMultiplier = (SecureValue) value;
            UpdateBestMultiplier();
        }
    }

    public int BestMultiplier { get; private set; }
    public int BestSingleShot { get; private set; }

    public int MultiplierAdjustment { get; set; }

    private int streakLengthForPuckToStartOnFire = InitialStreakLengthForPuckToStartOnFire;
    public int StreakLengthForPuckToStartOnFire
    {
        get { return streakLengthForPuckToStartOnFire; }
        set {
            streakLengthForPuckToStartOnFire = value;
            // Lowering the threshold to or below the current streak turns fire on at once; raising
            // it never turns fire off.
            if (currentStreakLength >= StreakLengthForPuckToStartOnFire) {
                OnFire = true;
            }
        }
    }

    private int currentTargetStreakLength = 0;
    public int CurrentTargetStreakLength
    {
        get { return currentTargetStreakLength; }
        set {
            currentTargetStreakLength = value;
            if (currentTargetStreakLength > LongestTargetStreakLength)
            {
                LongestTargetStreakLength = currentTargetStreakLength;
            }
        }
    }
    public int LongestTargetStreakLength { get; private set; }
    private int currentStreakLength = 0;
    public int CurrentStreakLength
    {
        get { return currentStreakLength; }
        set {
            currentStreakLength = value;
            // Any assignment at or above the threshold sets OnFire to true again, which leaves
            // HadFire set and refreshes BestMultiplier.
            if (currentStreakLength >= StreakLengthForPuckToStartOnFire) {
                OnFire = true;
            }
            if (currentStreakLength > LongestStreakLength) {
                LongestStreakLength = currentStreakLength;
            }
        }
    }
    public int LongestStreakLength { get; private set; }

    public float ExtraTime = 0f;
    public float ExtraTimeExpiration = 0f;
    public void AddTime(float when, float timeToAdd)
    {
        // Expiration extends from whichever is later, the current expiration or when; e.g.
        // expiration 10, when 4 and 5 added gives max(15, 9) = 15, while expiration 0 and when 20
        // gives 25. ExtraTime sums every addition either way.
        ExtraTimeExpiration = UnityEngine.Mathf.Max(ExtraTimeExpiration+timeToAdd, when+timeToAdd);
        ExtraTime += timeToAdd;
    }

    public int ShotsTaken = 0;
    public int ShotsMade = 0;

    private bool onFire = false;
    public bool OnFire
    {
        get { return onFire; }
        set {
            // HadFire is set only on a false-to-true change and is never cleared here.
            if (!onFire && value) {
                HadFire = true;
            }
            onFire = value;

            // Fire multiplies the effective multiplier, so a change in fire can raise the best
            // value.
            UpdateBestMultiplier();
        }
    }

    public int FireMultiplier = 2;

    public bool HadFire { get; private set; }

    public void BreakStreak()
    {
        CurrentStreakLength = 0;
        CurrentMultiplier = 1;
        // Fire stays on only when the threshold is 0 or below; with the default of 6 this is
        // false.
        OnFire = 0 >= StreakLengthForPuckToStartOnFire;
    }

    public int EffectiveMultiplier {
        get { return GetEffectiveMultiplier(CurrentMultiplier, OnFire, FireMultiplier); }
    }

    /// <summary>
    /// Static, so callers can work out a multiplier for any combination without a PeriodStats
    /// instance.
    /// </summary>
    public static int GetEffectiveMultiplier(int multiplier, bool fire, int fireMultiplier)
    {
        if (fire) {
            return multiplier * fireMultiplier;
        }
        else {
            return multiplier;
        }
    }

    public void ShotScored(int points)
    {
        score = (SecureValue)((int)score + points);
        // Compares the raw points of one shot, so BestSingleShot holds the largest single award.
        if (BestSingleShot < points) {
            BestSingleShot = points;
        }
    }

    private void UpdateBestMultiplier()
    {
        // Takes the larger of the two, so BestMultiplier never decreases here.
        BestMultiplier = UnityEngine.Mathf.Max(EffectiveMultiplier, BestMultiplier);
    }

    // armor

    public enum ArmorType
    {
        NoArmor,
        PerkArmor,
        UnbreakableArmor
    }

    public ArmorType Armor { get; set; }

    public void UpgradeArmor(ArmorType newArmor)
    {
        // Relies on the enum order NoArmor < PerkArmor < UnbreakableArmor, so a lower or equal
        // type is ignored.
        if ((int)newArmor > (int)Armor) {
            Armor = newArmor;
        }
    }

    public int CheckedDefensemen { get; set; }

    public int FiveHolesScored { get; set; }

    public int TargetsBroken { get; set; }

    public int WaterBottlesBroken { get; set; }
}
