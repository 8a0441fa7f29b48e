using System;
using System.Linq;
using UnityEngine;
using Rebar.Util;

// This effect creates a distortion of the game image around a specific point.
// Similar to Super Mario Bros.' Goomba stomps and such.

[ExecuteInEditMode]
public class ScreenDistortionEffect : ImageEffectBase {

	// Even though the shader's ring size setting goes from 0 to 1,
	// we don't want the ring to be that big.
	const float InitialRingDistance = -1.0f;
	/// <summary>
	/// The ring starts at -1, off the center, and sweeps out to 2.5, so it travels 3.5 units over
	/// EffectTime. At progress 0.5 the distance is 0.75.
	/// </summary>
	const float FinalRingDistance = 2.5f;

	/// <summary>
	/// Supplies both the event source for the trigger notification and the puck whose position
	/// centers the effect.
	/// </summary>
	public GameSceneController Controller;

	[Range(0.0f, 1.0f)]
	public float Intensity = 0.5f;						// The intensity of the image distortion
	[Range(InitialRingDistance, FinalRingDistance)]
	public float RingDistance = 0.5f;					// The distance from the center that the colorful ring must travel to
	[Range(0.0f, 1.0f)]
	public float RingSize = 0.05f;						// How fat is the colorful ring.
	public float EffectTime = 1.0f;						// How long does the distortion take?
	public Color AddedColor;							// A colored tint that is added during the effect (like a white flash at the beginning)
	
	private float effectProgress;						// A value from 0 to 1. Is the distortion over yet?
	private Vector3 effectCenter;						// Where in world space is the distortion effect going to be centered?
	private bool playing;								// Is the distortion occurring?

	/// <summary>
	/// Shader property IDs are cached once in Start so OnRenderImage avoids a string lookup every
	/// frame.
	/// </summary>
	private int RingDistanceID;
	private int RingSizeID;
	private int IntensityID;
	private int AddedColorID;
	private int CenterXID;
	private int CenterYID;

	protected override void Start() {
		
		// Grab pointers to the shader's variables for later use
		RingDistanceID = Shader.PropertyToID("_RingDistance");
		RingSizeID = Shader.PropertyToID("_RingSize");
		IntensityID = Shader.PropertyToID("_Intensity");
		AddedColorID = Shader.PropertyToID("_AddedColor");
		CenterXID = Shader.PropertyToID("_CenterX");
		CenterYID = Shader.PropertyToID("_CenterY");

		// Don't forget to call the parent version!
		base.Start();
	}

	/// <summary>
	/// The observer is only added when CanUseEffect allows it, so without Initialize the effect
	/// never triggers from game events.
	/// </summary>
	public void Initialize() {
		
		// If we aren't on an old device, then we care about the event
		if(CanUseEffect() == true) {
			NotificationCenter.DefaultCenter.AddObserver(DistortionEffectTriggered, "GameEventDistortionEffect", Controller.Events);
		}
	}

	void OnDestroy() {
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}

	void DistortionEffectTriggered(Notification note) {
		
		// Center the effect at the puck's last position
		PlayAtPoint(Controller.Puck.transform.position);
	}

	/// <summary>
	/// Restarting while already playing resets progress to zero, so the ring sweeps again from its
	/// start.
	/// </summary>
	public void PlayAtPoint(Vector3 realWorldPoint) {
		
		// Save the center point so we know where the effect is located.
		effectCenter = realWorldPoint;

		// Turn on the image effect and remember that we are playing now.
		playing = true;
		effectProgress = 0.0f;
		RingDistance = InitialRingDistance;

		// Turn ourselves on to get the rendering hook
		enabled = true;
	}

	/// <summary>
	/// When progress reaches 1 the component is disabled, which also stops OnRenderImage. The
	/// playing flag stays true, and the next PlayAtPoint resets progress.
	/// </summary>
	void Update() {
		
		// We don't always want to run the effect. Only when specified.
		// NOTE: It is very important that OnRenderImage() will not be called
		// if the script is disabled. Otherwise, the system will crash in odd ways.
		if ( playing == true ) {

			// Advance the effect.
			effectProgress += Time.deltaTime / EffectTime;
			
			// Figure out the ring distance to send to the shader
			RingDistance = Mathf.Lerp(InitialRingDistance, FinalRingDistance, effectProgress);

			
			// Are we done?
			if ( effectProgress >= 1.0f ) {
				
				// Disable the effect script
				enabled = false;
			}
		}
	}

	// Called by the camera to apply image effects
	void OnRenderImage (RenderTexture source, RenderTexture destination) {

		// Go!
		
		// The color-dependant setting
		Material mat = material;
		mat.SetFloat(IntensityID, Intensity);
		mat.SetFloat(RingSizeID, RingSize);

		// Handle distance.
		mat.SetFloat(RingDistanceID, RingDistance);

		// Convert to viewport coordinates for the shader
		Vector3 viewportPoint = GetComponent<Camera>().WorldToViewportPoint(effectCenter);

		// The shader takes the center as an offset from the middle of the screen. A point at
		// viewport (0.7, 0.2) becomes (-0.2, 0.3).
		mat.SetFloat(CenterXID, 0.5f - viewportPoint.x);
		mat.SetFloat(CenterYID, 0.5f - viewportPoint.y);

		// Tell the shader to add a color tint if necessary
		mat.SetColor(AddedColorID, AddedColor);

		// Perform the filter
		Graphics.Blit(source, destination, mat);
	}

	bool CanUseEffect() {
		return true;
	}
}
