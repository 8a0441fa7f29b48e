/*
 * Sets the SpriteRenderer's sprite to match the button state when a control-state message arrives,
 * and does nothing when there is no SpriteRenderer.
 */
using UnityEngine;

namespace Rebar.Ui
{
	public class SpriteButton : Button
	{
		public Sprite UpSprite			= null;
		public Sprite DownSprite		= null;
		public Sprite SelectedSprite	= null;
		public Sprite DisabledSprite	= null;

		public Sprite DownSelectedSprite		= null;
		public Sprite DisabledSelectedSprite	= null;

		void OnControlStateChanged(ControlStateChangedMessageParameters parameters)
		{
			SpriteRenderer renderer = GetComponent<SpriteRenderer>( );
			if (renderer == null) return;

			// Each branch needs the state to equal its exact value and its sprite to be set; if no
			// branch matches, the renderer keeps its current sprite.
			if (	state == ControlState.Up
			   &&	UpSprite != null	)
			{
				renderer.sprite = UpSprite;
			}
			else if (	state == ControlState.Down
			   		&&	DownSprite != null	)
			{
				renderer.sprite = DownSprite;
			}
			else if (	state == ControlState.Selected
						&&	SelectedSprite != null	)
			{
				renderer.sprite = SelectedSprite;
			}
			else if (	state == ControlState.Disabled
			        &&	DisabledSprite != null	)
			{
				renderer.sprite = DisabledSprite;
			}
			else if (	state == (ControlState.Down | ControlState.Selected)
			         &&	DownSelectedSprite != null	)
			{
				renderer.sprite = DownSelectedSprite;
			}
			else if (	state == (ControlState.Selected | ControlState.Disabled)
			         &&	DisabledSelectedSprite != null	)
			{
				renderer.sprite = DisabledSelectedSprite;
			}
		}
	}
}
