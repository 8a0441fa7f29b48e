using UnityEngine;

/// <summary>
/// Shows a number that follows a game value: when the value changes, the display counts to it
/// over CountDuration seconds, and FinishedCountingChange reports the whole change when it gets
/// there.
/// </summary>
public abstract class UpdateNumericUiObject : MonoBehaviour
{
    public float CountDuration = 0.5f;

    private int displayed;
    private float shown;
    private int countingTo;
    private int changeStart;
    private float rate;
    private bool counting;

    protected abstract int CurrentValue { get; }
    protected abstract void InitializeDisplay(int currentValue);
    protected abstract string FormatValue(int value);
    protected abstract void UpdateDisplay(int currentValue);

    /// <summary>Hook for effects once a change has been counted out; nothing by default.</summary>
    protected virtual void FinishedCountingChange(int totalChangeAmount) { }

    protected virtual void Start()
    {
        displayed = countingTo = CurrentValue;
        shown = displayed;
        InitializeDisplay(displayed);
    }

    protected virtual void Update()
    {
        int target = CurrentValue;
        if (target != countingTo)
        {
            // A change arriving mid-count extends the running count, so it is reported as one.
            if (!counting) changeStart = displayed;
            countingTo = target;
            counting = true;
            rate = CountDuration > 0 ? Mathf.Abs(target - shown) / CountDuration : float.MaxValue;
        }
        if (!counting) return;

        float step = rate * Time.deltaTime;
        if (Mathf.Abs(countingTo - shown) <= step) shown = countingTo;
        else shown += countingTo > shown ? step : -step;
        int value = Mathf.RoundToInt(shown);
        if (value != displayed)
        {
            displayed = value;
            UpdateDisplay(displayed);
        }
        if (shown == countingTo)
        {
            counting = false;
            FinishedCountingChange(countingTo - changeStart);
        }
    }

    /// <summary>Shows the current value at once, without reporting a change.</summary>
    protected void FinishCountingImmediately()
    {
        counting = false;
        displayed = countingTo = CurrentValue;
        shown = displayed;
        UpdateDisplay(displayed);
    }
}
