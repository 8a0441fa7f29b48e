/*
 * Serializable struct of two floats with implicit conversions to and from Unity's Vector2 that
 * copy x and y in both directions.
 */
using System;
using UnityEngine;

[Serializable]
public struct SerializableVector2 {
    public float x, y;

    public SerializableVector2( float x, float y )
    {
        this.x = x;
        this.y = y;
    }

    public static implicit operator Vector2(SerializableVector2 v)
    {
        return new Vector2( v.x, v.y );
    }

    public static implicit operator SerializableVector2(Vector2 v) {
        return new SerializableVector2( v.x, v.y );
    }
}
