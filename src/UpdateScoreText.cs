using UnityEngine;
using Rebar.Util;

public class UpdateScoreText : UpdateNumericUiObject {
	
	/// <summary>
	/// The text box that displays the score.
	/// </summary>
	public CharacterArrayTextField TextBox;
	
	/// <summary>
	/// The scene controller.
	/// </summary>
	public GameSceneAdditions Controller;

	public ParticleSystem Particles;

	private int max;

	private Font font;

	private int fontSize;

	/// <summary>
	/// Resets the score to zero after a period is finished.
	/// </summary>
	/// <param name='note'>
	/// Note.
	/// </param>
	private void ResetScoreAfterPeriod(Notification note) {
		FinishCountingImmediately();
	}
	
	/// <summary>
	/// Initialize the display.
	/// </summary>
	/// <param name='currentValue'>
	/// Current value.
	/// </param>
	protected override void InitializeDisplay (int currentValue)
	{
		if (TextBox == null) {
			TextBox = GetComponentInChildren<CharacterArrayTextField>();
		}
		
		// The largest number the boxes can show, e.g. 3 characters give 999.
		max = (int)Mathf.Pow(10, TextBox.Characters.Length) - 1;

		this.font = TextBox.Characters[0].Font;
		// Digit glyphs are requested at four times the scaled font size.
		this.fontSize = (int)(TextBox.Characters[0].FontSize * 4 * LocalAssetBundleLoader.DefaultAssetBundleScale);
		TextBox.Text = FormatValue (currentValue);
		NotificationCenter.DefaultCenter.AddObserver(ResetScoreAfterPeriod, "GameEventPeriodFinished", Controller.Controller.Events);
	}

	protected override void Update () {
		// The digit glyphs are requested every frame so they stay in the font texture.
		this.font.RequestCharactersInTexture("0123456789", this.fontSize);
		base.Update ();
	}
	
	/// <summary>
	/// Gets the current value.
	/// </summary>
	/// <returns>
	/// The get current value.
	/// </returns>
	protected override int CurrentValue {
		get {
			TargetSmashGame game = (TargetSmashGame)Controller.Controller.Game;
			// Reads 0 outside a running period, so the display counts back down once a period
			// ends.
			if (game.PeriodOver || !game.PeriodStarted) {
				return 0;
			}else{
				return game.CurrentPeriodScore;
			}
		}
	}
	
	/// <summary>
	/// Emit the finished change action.
	/// </summary>
	/// <param name='totalChangeAmount'>
	/// Total change amount.
	/// </param>
	protected override void FinishedCountingChange (int totalChangeAmount) {
		// More particles for bigger changes: a change of 1 emits 5, of 12 emits 15, of more than
		// 25 emits 20.
		int amt = Mathf.Abs(totalChangeAmount);
		if (amt <= 1) {
			Particles.Emit(5);
		} else if (amt <= 4) {
			Particles.Emit(8);
		} else if (amt <= 10) {
			Particles.Emit(10);
		} else if (amt <= 25) {
			Particles.Emit(15);
		} else {
			Particles.Emit(20);
		}
	}
	
	/// <summary>
	/// Formats the value for the score text.
	/// </summary>
	/// <returns>
	/// The value.
	/// </returns>
	/// <param name='value'>
	/// Value.
	/// </param>
	protected override string FormatValue (int value) {
		// Values above max are clamped so they fit the boxes, e.g. 1200 shows as 999 in 3 boxes;
		// the result is right-aligned with spaces.
		if (value > max) {
			value = max;
		}
		return value.ToString().PadLeft(TextBox.Characters.Length);
	}
	
	/// <summary>
	/// Updates the display.
	/// </summary>
	/// <param name='currentValue'>
	/// Current value.
	/// </param>
	protected override void UpdateDisplay (int currentValue) {
		TextBox.Text = FormatValue(currentValue);
	}
}
