using UnityEngine;
using Rebar.Util;

public class UpdatePeriodDisplay : MonoBehaviour
{
	public TargetSmashGameSceneAdditions Controller;

	/// <summary>
	/// The on sprite.
	/// </summary>
	public Sprite OnSprite;

	/// <summary>
	/// The off sprite.
	/// </summary>
	public Sprite OffSprite;

	/// <summary>
	/// The sprite renderers for the period lights.
	/// </summary>
	public SpriteRenderer[] PeriodLightRenderers;
	
	/// <summary>
	/// Start this instance.
	/// </summary>
	private void Start() {
		UpdatePeriodLights(null);
		// Filled in once at start, then again each time a period starts.
		NotificationCenter.DefaultCenter.AddObserver(UpdatePeriodLights, "GameEventPeriodStarted", Controller.Controller.Events);
	}
	
	/// <summary>
	/// Updates the period lights.
	/// </summary>
	/// <param name='note'>
	/// Note.
	/// </param>
	private void UpdatePeriodLights(Notification note) {
		// The current period is lit too: with 1 period finished, lights 0 and 1 are on.
		int finishedCount = Controller.TargetSmashGame.PeriodsFinished + 1;
		for (int i = 0; i < PeriodLightRenderers.Length; i++) {
			PeriodLightRenderers[i].sprite = i < finishedCount ? OnSprite : OffSprite;
		}
	}
}
