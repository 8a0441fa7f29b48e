/*
 * Shows a TextAsset's text in the sibling TextBox on Awake and whenever Contents is set, or a
 * placeholder message when no asset is assigned.
 */
using UnityEngine;
using Rebar.Ui;

[RequireComponent(typeof(TextBox))]
public class SetTextFromResource : MonoBehaviour {
	
	[SerializeField]
	private TextAsset textAsset;
	
	public TextAsset Contents {
		get { return textAsset; }
		set {
			textAsset = value;
			LoadTextFile();
		}
	}
	
	private void Awake()
	{
		LoadTextFile();	
	}
	
	private void LoadTextFile() {
		var tb = GetComponent<TextBox>();
		
		if (tb != null) {
			if (textAsset == null) tb.Text = "Invalid text asset reference";
			else tb.Text = textAsset.text;
		}
	}
}
