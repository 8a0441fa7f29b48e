/*
 * Bundles three float shot parameters into a serializable value type with field-by-field
 * arithmetic, so shot settings can be added, subtracted, multiplied, divided or scaled by a float
 * from either side; every operator returns a new value.
 */
using System;
using UnityEngine;

// Shot is basically just a POD
[Serializable]
public struct ShotProperties
{
    public float Speed;
    public float Drag;
    public float PuckTumbleSpeed;

    public static ShotProperties operator +(ShotProperties s1, ShotProperties s2)
    {
        return new ShotProperties { 
            Speed=s1.Speed+s2.Speed,
            Drag=s1.Drag+s2.Drag,
            PuckTumbleSpeed=s1.PuckTumbleSpeed+s2.PuckTumbleSpeed};
    }
    public static ShotProperties operator -(ShotProperties s1, ShotProperties s2)
    {
        return new ShotProperties { 
            Speed=s1.Speed-s2.Speed,
            Drag=s1.Drag-s2.Drag,
            PuckTumbleSpeed=s1.PuckTumbleSpeed-s2.PuckTumbleSpeed};
    }
    /// <summary>
    /// Multiplies field by field rather than as a dot product, e.g. Speed 10 times Speed 0.5 gives
    /// Speed 5.
    /// </summary>
    public static ShotProperties operator *(ShotProperties s1, ShotProperties s2)
    {
        return new ShotProperties { 
            Speed=s1.Speed*s2.Speed,
            Drag=s1.Drag*s2.Drag,
            PuckTumbleSpeed=s1.PuckTumbleSpeed*s2.PuckTumbleSpeed};
    }
    public static ShotProperties operator *(ShotProperties s1, float f2)
    {
        return new ShotProperties { 
            Speed=s1.Speed*f2,
            Drag=s1.Drag*f2,
            PuckTumbleSpeed=s1.PuckTumbleSpeed*f2};
    }
    /// <summary>
    /// Divides field by field with float rules, so a zero field in s2 yields infinity or NaN there
    /// instead of throwing.
    /// </summary>
    public static ShotProperties operator /(ShotProperties s1, ShotProperties s2)
    {
        return new ShotProperties { 
            Speed=s1.Speed/s2.Speed,
            Drag=s1.Drag/s2.Drag,
            PuckTumbleSpeed=s1.PuckTumbleSpeed/s2.PuckTumbleSpeed};
    }
    /// <summary>
    /// Reuses the shot-times-float overload so scaling gives the same result in either operand
    /// order.
    /// </summary>
    public static ShotProperties operator *(float f1, ShotProperties s2)
    {
        return s2 * f1;
    }
}
