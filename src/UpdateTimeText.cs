using UnityEngine;
using Rebar.Util;

public class UpdateTimeText : MonoBehaviour {
	/// <summary>
	/// The controller.
	/// </summary>
	public GameSceneAdditions Controller;

	/// <summary>
	/// The critical time, when the timer turns red.
	/// </summary>
	public float CriticalTime = 5;
	/// <summary>
	/// The critical color, when in critical time.
	/// </summary>
	public Color CriticalTimeColor = new Color(1, 0, 0);

	/// <summary>
	/// The overtime color.
	/// </summary>
	public Color ExtraTimeColor = new Color(0, 1, 1);
	
	/// <summary>
	/// The normal color.
	/// </summary>
	public Color NormalColor = new Color(1, 1, 1);

	/// <summary>
	/// The text box that displays the remaining time.
	/// </summary>
	private CharacterArrayTextField textBox;

	/// <summary>
	/// The last seconds displayed.
	/// </summary>
	private int lastSeconds = -1;

	public SpriteRenderer[] TintSprites;

	private Font font;

	private int fontSize;
	/// <summary>
	/// Start the instance.
	/// </summary>
	private void Start () {
		textBox = GetComponent<CharacterArrayTextField>();

		this.font = textBox.Characters[0].Font;
		this.fontSize = (int)(textBox.Characters[0].FontSize * 4 * LocalAssetBundleLoader.DefaultAssetBundleScale);
		UpdateText();
	}
	
	/// <summary>
	/// Update this instance.
	/// </summary>
	private void Update () {
		this.font.RequestCharactersInTexture("0123456789", this.fontSize);
		UpdateText();
		
		float time = Controller.Controller.Game.TimeLeft;
		// The color is worked out every frame as well as in UpdateText, because extra time can
		// start without the shown second changing.
		Color nextColor = time <= CriticalTime ? CriticalTimeColor : NormalColor;
		if (Controller.Controller.Game.IsExtraTime) {
			nextColor = ExtraTimeColor;
		}
		textBox.Color = nextColor;
	}
	
	/// <summary>
	/// Updates the text.
	/// </summary>
	private void UpdateText () {
		float time = Controller.Controller.Game.TimeLeft;
		// Rounded up, so 4.2 seconds left shows as 5 and 0 shows only once time is out.
		int seconds = (int)Mathf.Ceil(time);
		// The text and sprite tints change only when the shown second changes.
		if (seconds != lastSeconds) {
			lastSeconds = seconds;

			textBox.Text = StringFormatting.FormatTime("{0:D2}{1:D2}", seconds);
			Color nextColor = time <= CriticalTime ? CriticalTimeColor : NormalColor;
			// Extra time takes the extra-time color over the critical color.
			if (Controller.Controller.Game.IsExtraTime) {
				nextColor = ExtraTimeColor;
			}
			textBox.Color = nextColor;
			foreach (SpriteRenderer sr in TintSprites) {
				sr.color = nextColor;
			}
		}
	}
}
