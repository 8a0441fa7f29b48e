using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// This component draws a line over the gameplay area to indicate the swipe path
/// </summary>
public class SwipePathDrawer : MonoBehaviour {

	// The renderers used to draw the stroke and highlight
	public LineRenderer StrokeRenderer;
	public LineRenderer HighlightRenderer;

	// A convenience to connect the above LineRenderers together
	LineRenderer[] lineRenderers;

	// The fewest number of units two neighboring points in the line can be
	public float PointSpacing = 0.1f;

	// The collection of all points used to draw the line
	List<Vector2> points = new List<Vector2>();
	Vector2 lastPoint;

	// How many points have been copied to the rendret line
	int previouslyCopied;

	float lineWidth = 1f;
	float strokeOpacity = 1f;
	float highlightOpacity = 1f;
	Color strokeColor = new Color(1f, 1f, 1f, 1f);

	public float LineWidth {
		get {
			return lineWidth;
		}
		set {
			lineWidth = value;

			foreach(var renderer in lineRenderers) {
				renderer.SetWidth(lineWidth, lineWidth);
			}
		}
	}

	public float StrokeOpacity {
		get {
			return strokeOpacity;
		}
		set {
			strokeOpacity = value;
			strokeColor.a = strokeOpacity;
			StrokeRenderer.SetColors(strokeColor, strokeColor);
		}
	}

	public float HighlightOpacity {
		get {
			return highlightOpacity;
		}
		set {
			highlightOpacity = value;
			Color color = new Color(1, 1, 1, highlightOpacity);
			HighlightRenderer.SetColors(color, color);
		}
	}

	public Color StrokeColor {
		get {
			return strokeColor;
		}
		set {
			strokeColor = value;
			strokeColor.a = strokeOpacity;
			StrokeRenderer.SetColors(strokeColor, strokeColor);
		}
	}

	/// <summary>
	/// Built in Awake so the LineWidth setter can loop over both renderers. Setting it before Awake
	/// would fail.
	/// </summary>
	void Awake() {
		lineRenderers = new LineRenderer[] { StrokeRenderer, HighlightRenderer };
	}

	/// <summary>
	/// Adds a point to the collection of points in the line, updating the rendered line to follow it.
	/// Does not add the point if it is too close to the previous point.
	/// </summary>
	/// <param name="point">The 2D location in worldspace to add to the line</param>
	public void AddPoint(Vector2 point) {
		// Comparing squared distances avoids a square root. With spacing 0.1 a point is added only
		// when it is more than 0.1 units from the last one.
		if (points.Count == 0 || (points[points.Count - 1] - point).sqrMagnitude > PointSpacing * PointSpacing) {
			points.Add(point);
			CopyPointsToRenderer();
		}
	}

	/// <summary>
	/// Copies the newest points in the trail to the rendered line
	/// </summary>
	void CopyPointsToRenderer() {
		foreach (var renderer in lineRenderers) {
			renderer.SetVertexCount(points.Count);
			// Only points added since the last copy are written, because earlier positions are
			// already on the renderers. This relies on points only ever growing.
			for (int i = previouslyCopied; i < points.Count; ++i) {
				renderer.SetPosition(i, points[i]);
			}
		}
		previouslyCopied = points.Count;
	}
}
