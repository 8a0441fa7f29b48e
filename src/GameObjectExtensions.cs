using UnityEngine.UI;
using System;
using UnityEngine;
using Rebar.Ui;

/// <summary>
/// Extensions to aid in organizing GameObjects.
/// </summary>
public static class GameObjectExtensions
{
	/// <summary>
	/// Sets the layer recursively.
	/// </summary>
	/// <param name="obj">Object.</param>
	/// <param name="layer">Layer.</param>
	public static void SetLayerRecursively(this GameObject obj, int layer)
	{
		// Passing true includes inactive children, and the result contains obj's own transform as
		// well.
		var transforms = obj.GetComponentsInChildren<Transform>(true);
		foreach (var t in transforms)
			t.gameObject.layer = layer;
	}
	
	/// <summary>
	/// Sets the sorting layer recursively.
	/// </summary>
	/// <param name="obj">Object.</param>
	/// <param name="layer">Layer.</param>
	public static void SetSortingLayerRecursively(this GameObject obj, string layerName)
	{
		var renderers = obj.GetComponentsInChildren<Renderer>(true);
		foreach (var r in renderers)
			r.sortingLayerName = layerName;
		
		// ControlLayer components hold their own layer name beside the renderers, so both must be
		// updated to keep UI and renderers in step.
		var layers = obj.GetComponentsInChildren<ControlLayer>(true);
		foreach (var l in layers) 
			l.layerName = layerName;
	}

	/// <summary>
	/// Sets the sorting layer recursively.
	/// </summary>
	/// <param name="obj">Object.</param>
	/// <param name="layer">The <see cref="UnityEngine.SortingLayer.id">Layer ID</see>.</param>
	public static void SetSortingLayerRecursively(this GameObject obj, int layerID) {
		var renderers = obj.GetComponentsInChildren<Renderer>(true);
		foreach (var r in renderers)
			r.sortingLayerID = layerID;
	}

	/// <summary>
	/// Adjusts the sorting order recursively.
	/// </summary>
	/// <param name="obj">Object.</param>
	/// <param name="adjustment">Adjustment.</param>
	public static void AdjustSortingOrderRecursively(this GameObject obj, int adjustment)
	{
		var renderers = obj.GetComponentsInChildren<Renderer>(true);
		foreach (var r in renderers)
			r.sortingOrder += adjustment;
		
		var layers = obj.GetComponentsInChildren<ControlLayer>(true);
		foreach (var l in layers)
			l.orderInLayer += adjustment;
	}
}
