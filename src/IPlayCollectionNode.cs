/*
 * Contract for a node that returns a PlayCollection for a given IndexPath.
 */
using UnityEngine;

public interface IPlayCollectionNode {
	PlayCollection GetPlays(IndexPath path);
}
