using System.Text;
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using Rebar.Util;

/// <summary>
/// A target pairs what hitting it does with how it moves.
/// </summary>
public sealed class Target 
{
    public readonly TargetType Type;
    public readonly TargetMovement Movement;

    public Target(TargetType type, TargetMovement movement)
    {
        Type = type;
        Movement = movement;
    }

    public override string ToString()
    {
        return string.Format("[Target: Type={0}, Movement={1}]", Type, Movement);
    }
}

public sealed class TargetMovement
{

    /* Note: The Movement in this class was never fully defined, and there are many possible options.
     * For simplicity of implementation, we just have a list of values and let the individual target
     * constructors deal with which ones to use. In the future maybe we could change it so that this
     * class does all the parsing and we don't have to pass a dictionary around. */
    private Dictionary<string, object> MovementInfo;
    public TargetMovement(Dictionary<string, object> movementInfo)
    {
        // Copies the dictionary, so later changes to the caller's dictionary do not affect this
        // movement.
        MovementInfo = new Dictionary<string, object>(movementInfo);
    }

    public TargetMovement(Vector2 fixedPosition)
    {
        // A fixed target has zero size and its centre at the given point on the z = 0 plane.
        MovementInfo = new Dictionary<string, object> { { "type", "Fixed" }, { "size", "0,0,0" }, { "center", string.Format("{0},{1},0", fixedPosition.x, fixedPosition.y) } };
    }

    /// The movement type
    public string Type { get { return MovementInfo.Get("type", "Bounce"); } }

    /// Movement values, TargetMovement passes them on to the targets directly
    public Dictionary<string, object> Properties { get { return MovementInfo; } }

    /// For spinning targets, some of the target data is ignored
    public bool Spins { get { return MovementInfo.ContainsKey("spinSpeed") || MovementInfo.ContainsKey("axis"); } }

    public override string ToString()
    {
        return string.Format("[TargetMovement: Type={0}, Spins={1}, Properties={2}]", Type, Spins, Properties);
    }
}

/// <summary>
/// Negative styles are the three negative sizes plus TimeRemove.
/// </summary>
public static class TargetStyleAdditions
{
    public static bool IsNegative(this TargetStyle style)
    {
        return style == TargetStyle.LargeNegative
            || style == TargetStyle.MediumNegative
            || style == TargetStyle.SmallNegative
            || style == TargetStyle.TimeRemove;
    }
}

public sealed class TargetType
{
    public readonly TargetStyle Style;
    public readonly int HP;
    public readonly int Value;
    public readonly int ValueMaxPower;
    public readonly float TimeValue;
    public readonly SecureValue BasicCurrencyValue;
    public readonly bool IgnitePuck;
    public readonly bool BreakStreak;
    public readonly bool ActivateShield;
    public readonly bool CountsTowardPlayCompletion;
    public readonly bool CompletesPlay;

    /// <summary>
    /// Minimal target: only style and HP are set; points, time and other flags keep their defaults.
    /// </summary>
    public TargetType(string style, int hp)
    {
        Style = ParseStyle(style);
        HP = hp;
        BasicCurrencyValue = 0;
        CountsTowardPlayCompletion = true;
    }

    public TargetType(Dictionary<string, object> dict)
    {
        Style = ParseStyle(dict.Get("style", "Large"));
        HP = dict.Get("hp", 1);
        Value = dict.Get("value", 0);
        // With no max-power value, it equals the normal value, so power makes no difference.
        ValueMaxPower = dict.Get("valueMaxPower", Value);
        TimeValue = dict.Get("timeValue", 0F);
        BasicCurrencyValue = dict.Get("basicCurrencyValue", 0);
        IgnitePuck = dict.Get("ignitePuck", 0) != 0;
        BreakStreak = dict.Get("breakStreak", 0) != 0;
        ActivateShield = dict.Get("activateShield", 0) != 0;
        CountsTowardPlayCompletion = dict.Get("countsTowardPlayCompletion", 1) != 0;
        CompletesPlay = dict.Get("completesPlay", 0) != 0;
    }

    /// <summary>
    /// Names must match the enum exactly (case-sensitive); anything else logs and becomes Large.
    /// </summary>
    private TargetStyle ParseStyle(string style)
    {
        try
        {
            return (TargetStyle)Enum.Parse(typeof(TargetStyle), style);
        }
        catch (Exception err)
        {
            Debug.Log("Style \"" + style + "\" couldn't be parsed: " + err);
            return TargetStyle.Large; // default fallback
        }
    }

    /// The shotPower is the power of the shot that hit this target (callers pass the shot power)
    public int GetValue(int shotPower)
    {
        // A shot power of three or more switches to the max-power value.
        if (shotPower >= 3) {
            return ValueMaxPower;
        } else {
            return Value;
        }
    }

    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();
        if (Value != 0 || ValueMaxPower != 0)
        {
            // The format prints a sign and prints nothing for zero, e.g. 5 gives "+5".
            sb.AppendFormat("{0:+#;-#;}", Value);
            if (Math.Abs(ValueMaxPower) > Math.Abs(Value))
            {
                sb.AppendFormat("({0})", Math.Abs(ValueMaxPower));
            }
            sb.Append(" points ");
        }
        if (TimeValue != 0) sb.AppendFormat("{0:+#;-#;} seconds ", TimeValue);
        if (BasicCurrencyValue != 0) sb.AppendFormat("{0:+#;-#;} currency ", BasicCurrencyValue);
        if (ActivateShield) sb.Append("+shield ");
        if (IgnitePuck) sb.Append("+fire ");
        if (BreakStreak) sb.Append("-streak ");
        if (CompletesPlay) sb.Append("+complete play ");
        if (!CountsTowardPlayCompletion) sb.Append(" not required ");
        // Removes the second-to-last character, i.e. the character just before the trailing space
        // (for example "+5 points " becomes "+5 point "), when at least two characters were written.
        if (sb.Length >= 2) sb.Remove(sb.Length - 2, 1);
        return string.Format("[TargetType: Style={0}, HP={1}, Action={2}]", Style, HP, sb.ToString());
    }
}
