/*
 * Shows the remaining prize count in a fixed-width character field. Each frame it asks the font to
 * keep the digit glyphs it may need in its texture, and only then lets the base class update the
 * display.
 */
using UnityEngine;

public class UpdateRemainingPrizesText : UpdateNumericUiObject {

	public CharacterArrayTextField TextBox;
	public IceBlockSmashGameSceneAdditions Additions;

	private Font font;
	private int fontSize;
	private string requiredCharactersString;

	override protected void InitializeDisplay(int currentValue) {
		if(TextBox == null) {
			TextBox = GetComponentInChildren<CharacterArrayTextField>();
		}

		font = TextBox.Characters[0].Font;
		fontSize = (int)(TextBox.Characters[0].FontSize * 4 * Rebar.Util.LocalAssetBundleLoader.DefaultAssetBundleScale);
		ResetRequiredCharactersString(currentValue);
		TextBox.Text = FormatValue(currentValue);
	}

	private void ResetRequiredCharactersString(int currentValue) {
		string numbers = "0123456789";
		// Only digits up to the current count are requested; for example, 3 gives "0123", and 12
		// or more gives all ten digits.
		requiredCharactersString = numbers.Substring(0, Mathf.Min(currentValue + 1, numbers.Length));
	}

	override protected void Update() {
		font.RequestCharactersInTexture(requiredCharactersString, fontSize);
		base.Update();
	}

	override protected int CurrentValue {
		get { return Additions.DailySmashGame.PrizesRemaining; }
	}

	override protected string FormatValue(int value) {
		// Pads on the left to the field's character count; for example, 7 in a three-character
		// field becomes two spaces followed by 7.
		return value.ToString().PadLeft(TextBox.Characters.Length);
	}

	override protected void UpdateDisplay(int currentValue) {
		TextBox.Text = FormatValue(currentValue);
	}
}
