/// <summary>
/// Implementations must assign both out vectors v and p for time t and also return a bool.
/// </summary>
public interface IPuckPredictor {

	bool GetValues(float t, out UnityEngine.Vector3 v, out UnityEngine.Vector3 p);
}
