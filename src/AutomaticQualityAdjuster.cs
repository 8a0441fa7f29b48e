/*
 * Measures the device frame rate once and lowers quality to match. The result is kept in static
 * flags, so later instances of the component skip the measurement. Start clears reflections on GPU
 * vendors other than the two listed. Update smooths the frame rate, collects 60 accepted frames
 * and compares their average to two cutoffs. It then hides the Effects object if needed and
 * removes the component.
 */
using UnityEngine;

public class AutomaticQualityAdjuster : MonoBehaviour {
	public static bool ReflectionsEnabled = true;
	public static bool EffectsEnabled = true;
	
	const string GPUVendorQualcomm = "Qualcomm";
	const string GPUVendorARM = "ARM";
	
	const int HorribleFrameRateCutoff = 35;
	const int BadFrameRateCutoff = 40;
	/// <summary>
	/// Static, so it stays set for later instances of this component.
	/// </summary>
	static bool AlreadyCalculatedFrameRate = false;
	
	public GameSceneController Controller;
	public GameObject Effects;
	
	float totalFrameTime;
	int totalFrameCount;
	float currentApproximateFramerate;
	
	void Start() {
		// A result from an earlier measurement is applied directly.
		if (AlreadyCalculatedFrameRate) {
			ConfigureGameScene();
			Destroy(this);
		}
		
		currentApproximateFramerate = Application.targetFrameRate;
		if (SystemInfo.graphicsDeviceVendor != GPUVendorQualcomm && SystemInfo.graphicsDeviceVendor != GPUVendorARM) {
			//Turn off reflections if you're not Qualcomm or ARM
			ReflectionsEnabled = false;
		}
	}

	void Update() {
		//Calculate frame rate using exponential moving average to filter out short slow frames
		float dt = Time.deltaTime;
		float newFramerate = 1 / dt;
		// Blends in the new reading with weight dt/(dt+1). At 60 fps that weight is about 0.016,
		// so a single slow frame barely moves the average.
		currentApproximateFramerate += dt / (dt + 1) * (newFramerate - currentApproximateFramerate);
		
		//Exclude exceptionally slow frames from this calculation
		if (newFramerate < currentApproximateFramerate * 3 / 4) {
			return;
		}
		
		totalFrameTime += dt;
		totalFrameCount++;
		
		if (totalFrameCount < 60) {
			return;
		}
		
		// Averages over the accepted frames only. A result of 38 fps keeps effects on (38 is not
		// below 35) but turns reflections off.
		float frameRate = totalFrameCount / totalFrameTime;
		Debug.Log("Calculated frame rate " + frameRate + " fps");
		
		if (frameRate < HorribleFrameRateCutoff) {
			EffectsEnabled = false;
		}
		
		if (frameRate < BadFrameRateCutoff) {
			ReflectionsEnabled = false;
		}
		
		AlreadyCalculatedFrameRate = true;
		ConfigureGameScene();
		
		Destroy(this);
	}
	
	/// <summary>
	/// Only ever turns the Effects object off, never back on.
	/// </summary>
	void ConfigureGameScene() {
		if (!EffectsEnabled) {
			Effects.SetActive(false);
		}
	}
}
