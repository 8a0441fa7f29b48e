using UnityEngine;
using Rebar.Ui;

public class ResizingDialog : DialogOld 
{
	/**
	 * Designed to grow to fit prefill content up to a max height, and then act as a FixedDialog after that
	 **/
	
	// The text comfortable fits in 4.2 units of height
	private const float MaxHeightOfTextNotRequiringResizing = 4.2f;
	// Grow up to 13f
	private const float MaxHeightToAddToDialog = 9f;
	
	protected override void Start()
	{
		// Resize as much as Unity says we should, but not higher than request by max height content off dialogs
		float neededTextHeight = text.TextHeight;
		// Grows only by the overflow beyond 4.2 and at most by 9. For example, text 6.0 high gives
		// +1.8, text 20 high gives +9, and text 3.0 high gives no resize.
		float heightToAdd = Mathf.Min(neededTextHeight - ResizingDialog.MaxHeightOfTextNotRequiringResizing, 
									  ResizingDialog.MaxHeightToAddToDialog);
		if (heightToAdd > 0)
			this.GetComponent<SizeBehavior>().Resize(new Vector2(0, heightToAdd), Vector2.zero);
		
		// Finish and allow our dear superclass to do its Tween work on top of what we've done
		base.Start();
	}
}
