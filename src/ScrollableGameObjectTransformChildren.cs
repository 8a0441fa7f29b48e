/*
 * Gives a horizontally scrolling row of child sprites a carousel look: each child fades, darkens
 * and narrows the further its x position is from the container's origin. ContentPopulated records
 * each child's original local position and renderer size, and must run before the effects apply.
 * After that, every scroll update, or an explicit SetTransformsForCurrentPosition, recomputes
 * color, width and position for each child from those stored origins.
 */
using System.Collections.Generic;
using Rebar.Ui;
using UnityEngine;

public class ScrollableGameObjectTransformChildren : ScrollableGameObject
{
    /// <summary>
    /// Original position and size per child, keyed by the child's Transform.
    /// </summary>
    private Dictionary<object, SimpleTransform> contentOrigins = new Dictionary<object, SimpleTransform>();
    private Vector3 originalScale;

    public float FadeFrom;
    public float FadeTo;
    public float LightenFrom;
    public float LightenTo;
    public float ScaleFrom;
    public float ScaleTo;

    public void ContentPopulated()
    {
        foreach (Transform child in transform)
        {
            SimpleTransform t;
            t.Position = child.localPosition;
            Bounds bounds = child.GetComponent<Renderer>().bounds;
            t.Size = bounds.size;
            // A single scale is kept, the last child's, and it is used for every child.
            originalScale = child.localScale;

            contentOrigins[child] = t;
        }
    }

    public override void SetScrollLocation(ScrollController scrollController, float x, float y)
    {
        base.SetScrollLocation(scrollController, x, y);
        SetTransformsForPosition(transform.localPosition);
    }

    private void SetTransformsForPosition(Vector2 newPosition)
    {
        foreach (Transform child in transform)
        {
            // Stops at the first child that was not recorded in ContentPopulated.
            if (!contentOrigins.ContainsKey(child))
                return;

            var adjusted = contentOrigins[child];

            var globalX = adjusted.Position.x + newPosition.x;
            var alpha = AlphaForAxis(globalX);
            var lightness = LightnessForAxis(globalX);
            var scale = ScaleForAxis(globalX);

            child.GetComponent<SpriteRenderer>().color = new Color(lightness, lightness, lightness, alpha);
            child.localScale = new Vector3(originalScale.x * scale, originalScale.y, originalScale.z);

            // Shifts the child so its edge nearer the middle stays put as it narrows; a child of
            // width 2 at scale 0.5 moves its center 0.5 toward the middle.
            int sign = globalX < 0 ? 1 : -1;
            child.localPosition = new Vector3(adjusted.Position.x + adjusted.Size.x * 0.5f * (1f - scale) * sign, adjusted.Position.y, adjusted.Position.z);
        }
    }

    public void SetTransformsForCurrentPosition()
    {
        SetTransformsForPosition(transform.localPosition);
    }

    private float AlphaForAxis(float axis)
    {
        return ValueForAxisWithLimits(axis, FadeFrom, FadeTo);
    }

    private float LightnessForAxis(float axis)
    {
        return ValueForAxisWithLimits(axis, LightenFrom, LightenTo);
    }

    private float ScaleForAxis(float axis)
    {
        return ValueForAxisWithLimits(axis, ScaleFrom, ScaleTo);
    }

    /// <summary>
    /// Piecewise ramp: 1 within ±outFrom, 0 beyond ±outTo, linear in between. Example with outFrom
    /// 1 and outTo 3: axis 2 gives 1 - 1/2 = 0.5, and axis -2 gives |1/2| = 0.5.
    /// </summary>
    private float ValueForAxisWithLimits(float axis, float outFrom, float outTo)
    {
        // Out of very radius
        if (axis < -outTo || outTo < axis)
        {
            return 0;
        }
        // Normal and full
        if (-outFrom < axis && axis < outFrom)
        {
            return 1;
        }
        // Fade in negative range
        if (-outTo <= axis && axis <= -outFrom)
        {
            return Mathf.Abs((axis + outTo) / (-outFrom + outTo));
        }
        // Fade in positive range
        if (outFrom <= axis && axis <= outTo)
        {
            return 1 - Mathf.Abs((axis - outFrom) / (outTo - outFrom));
        }
        return 0;
    }

    public struct SimpleTransform
    {
        public Vector3 Position;
        public Vector3 Size;
    }
}
