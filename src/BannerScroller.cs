/*
 * Cycles several material textures vertically by one banner height at a time. Each entry waits
 * PauseTime, slides over ScrollTime and then steps to the next banner. The entries sit in a struct
 * array and are modified through their index, so the changes stay in the array.
 */
using UnityEngine;

public class BannerScroller : MonoBehaviour {
	/// <summary>
	/// One fifth of the texture height, so the texture holds five banners.
	/// </summary>
	const float OffsetPerBanner = 1.0f / 5f;

	[System.Serializable]
	public struct Properties {
		public Material MaterialToScroll;
		public float ScrollTime;
		public float PauseTime;
		/// <summary>
		/// Starting phase within the cycle, which lets banners move out of step with each other.
		/// </summary>
		public float InitialTime;
		public float InitialOffset;
		
		[HideInInspector]
		public float CurrentTime;
		[HideInInspector]
		public float CurrentOffset;
	}
	
	public Properties[] BannerProperties;
	
	void Start() {
		for (int i = 0; i < BannerProperties.Length; i++) {
			BannerProperties[i].CurrentTime = BannerProperties[i].InitialTime;
			BannerProperties[i].CurrentOffset = BannerProperties[i].InitialOffset;
			BannerProperties[i].MaterialToScroll.mainTextureOffset = new Vector2(0, BannerProperties[i].InitialOffset);
		}
	}
	
	// Update is called once per frame
	void Update () {
		for (int i = 0; i < BannerProperties.Length; i++) {
			Update(i);
		}
	}
	
	void Update(int i) {
		// The cycle lasts ScrollTime plus PauseTime. When it ends, the leftover time carries over
		// and the base offset moves up by 0.2.
		BannerProperties[i].CurrentTime += Time.deltaTime;
		float totalTime = BannerProperties[i].ScrollTime + BannerProperties[i].PauseTime;
		if (BannerProperties[i].CurrentTime > totalTime) {
			BannerProperties[i].CurrentTime -= totalTime;
			BannerProperties[i].CurrentOffset += OffsetPerBanner;
			// The offset steps through 0, 0.2, 0.4, 0.6 and 0.8. The next step is about 1.0, which
			// is at least 0.9, so it wraps to 0.
			if (BannerProperties[i].CurrentOffset >= 0.9f) {
				BannerProperties[i].CurrentOffset = 0;
			}
			BannerProperties[i].MaterialToScroll.mainTextureOffset = new Vector2(0, BannerProperties[i].CurrentOffset);
		}
		if (BannerProperties[i].CurrentTime > BannerProperties[i].PauseTime) {
			// After the pause, the offset moves smoothly toward the next banner. Halfway through
			// ScrollTime it sits at the base offset plus 0.1.
			BannerProperties[i].MaterialToScroll.mainTextureOffset = new Vector2(0, BannerProperties[i].CurrentOffset + (BannerProperties[i].CurrentTime - BannerProperties[i].PauseTime) / BannerProperties[i].ScrollTime * OffsetPerBanner);
		}
	}
}
