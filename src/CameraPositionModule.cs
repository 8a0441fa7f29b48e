/*
 * Base class for camera positioning strategies. Every hook is an empty virtual method, so a
 * subclass overrides only the ones it needs.
 */
using UnityEngine;

[System.Serializable]
public abstract class CameraPositionModule {
	/// <summary>
	/// lastTargetHit defaults to the zero vector.
	/// </summary>
	public virtual void Update(GameSceneController controller, Camera camera, Vector3 lastTargetHit = new Vector3()) {}
	
	public virtual void Move(GameSceneController controller, Camera camera) {}
	
	public virtual void TransitionFrom(GameSceneController controller, Camera camera, CameraPositionModule previousModule) {}
	
	public virtual void Reset(GameSceneController controller, Camera camera) {}
}
