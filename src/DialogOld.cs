/*
 * Implements the Dialog hooks for the Rebar.Ui widgets. TextBox holds text and title, nine-point
 * images serve as buttons and backdrop, and a Transform-based box fades and scales in, then out
 * before being destroyed. The title backing is resized to fit the title text, keeping the padding
 * that was measured when a title was first set.
 */
using Rebar.Ui;
using UnityEngine;

public class DialogOld : Dialog 
{
	public TextBox text;
	public NinePointButton[] Buttons;
	public TextBox Title;
	public NinePoint TitleBack;
	public NinePoint DarkLayer;
	public Transform DialogBox;

	// Contents of the alert
	public override string Message { get { return text.Text; } set { text.Text = value; } }

	// Set the title bar text
	protected override void SetTitleText(string text)
	{
		if(Title)
		{
			Title.Text = text;
		}

		if(TitleBack)
		{
			// The padding is measured once, from the prefab layout. For example, a backing 200
			// wide around a title 150 wide gives an offset of 50, and a later title with text
			// width 90 then gets a backing 140 wide.
			if(!measuredTitleBackInitialOffset)
			{
				measuredTitleBackInitialOffset = true;
				titleBackInitialOffset = TitleBack.DesiredSize.x - Title.Size.x;
			}
			// An empty or null title hides the backing entirely.
			TitleBack.gameObject.SetActive(!string.IsNullOrEmpty(text));
			var size = TitleBack.DesiredSize;
			size.x = Title.TextWidth + titleBackInitialOffset;
			TitleBack.DesiredSize = size;
		}
	}

	private bool measuredTitleBackInitialOffset = false;
	private float titleBackInitialOffset;

	// Animate the dialog in
	protected override void AnimateIn()
	{
		this.GetActionRunner().RunInParallel = true;
		
		// The target alpha is read before it is zeroed below, so the backdrop fades back to its
		// original opacity.
		this.AddAction(new FadeAction(DarkLayer, 0.25f, 0, DarkLayer.Color.a));

		this.AddAction(DialogBox.gameObject.Fade(0.25f, 0, 1));
		this.AddAction(new ScaleAction(DialogBox, 0.25f, Vector3.one * 0.75f, Vector3.one * 1.25f, Vector3.one));
		DarkLayer.Color = new Color(DarkLayer.Color.r, DarkLayer.Color.g, DarkLayer.Color.b, 0.0f);
		DialogBox.localScale = Vector2.one * 0.75f;
		// A zero-length fade, finished at once, makes the box fully transparent immediately, so
		// the queued fade starts from invisible.
		DialogBox.gameObject.FadeTo(0, 0).Finish();
	}

	// Disable any buttons, and lock any other dialog elements
	protected override void DisableButtons()
	{
		if (Buttons != null)
		{
			foreach (var button in Buttons)
			{
				if (button != null)
				{
					button.InteractionEnabled = false;
				}
			}
		}
	}

	// Animate the dialog out.
	protected override void AnimateOutAndDestroy(Result result)
	{
		if(this)
		{
			this.GetActionRunner().RunInParallel = true;
			if(DarkLayer)
			{
				this.AddAction(new FadeAction(DarkLayer, 0.15f, 0));
			}

			if(DialogBox)
			{
				this.AddAction(DialogBox.gameObject.FadeTo(0.15f, 0));
				this.AddAction(new ScaleAction(DialogBox, 0.15f, Vector3.one * 0.75f).EaseIn());

			}

			// Destruction is queued alongside the fades with the same 0.15 s length.
			this.AddAction(new RunnableAction(() => Destroy(gameObject), 0.15f));
		}
	}
}
