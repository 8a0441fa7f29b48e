/*
 * Implements the abstract Dialog hooks with Unity UI components. Text and title go into Text
 * components, and on Start the dark backdrop and the box fade and scale in. On dismissal the
 * buttons are made non-interactable, and a parallel fade-out ends by destroying the game object.
 */
using UnityEngine;
using UnityEngine.UI;
using Rebar.Ui;

public class DialogNew : Dialog 
{
	public Text Text;
	public Text Title;
	public UnityEngine.UI.Button[] Buttons;
	public Image DarkLayer;
	public CanvasGroup DialogBox;

	public override string Message { get { return Text.text; } set { Text.text = value; } }
	protected override void SetTitleText(string text) { Title.text = text; }

	protected override void AnimateIn()
	{
		this.GetActionRunner().RunInParallel = true;

		// The target alpha is read here, before the backdrop's alpha is zeroed below, so the
		// backdrop fades back up to its designed opacity.
		this.AddAction(new FadeAction(DarkLayer, 0.25f, 0, DarkLayer.color.a));

		this.AddAction(new FadeAction(DialogBox, 0.25f, 0, 1f));
		// The box scales from 0.75 past 1.25 back to 1, giving an overshoot pop.
		this.AddAction(new ScaleAction(DialogBox.transform, 0.25f, Vector3.one * 0.75f, Vector3.one * 1.25f, Vector3.one));
		DarkLayer.color = new Color(DarkLayer.color.r, DarkLayer.color.g, DarkLayer.color.b, 0.0f);
		DialogBox.transform.localScale = Vector2.one * 0.75f;
		DialogBox.alpha = 0;
	}

	protected override void DisableButtons()
	{
		if (Buttons != null)
		{
			foreach (var button in Buttons)
			{
				if (button != null)
				{
					button.interactable = false;
				}
			}
		}
	}

	protected override void AnimateOutAndDestroy(Result result)
	{
		// Unity's overloaded bool is false once this component is destroyed, so no actions are
		// queued on a dead object.
		if(this)
		{
			this.GetActionRunner().RunInParallel = true;
			if(DarkLayer)
			{
				this.AddAction(new FadeAction(DarkLayer, 0.15f, 0));
			}

			if(DialogBox)
			{
				this.AddAction(new FadeAction(DialogBox, 0.15f, 0));
				this.AddAction(new ScaleAction(DialogBox.transform, 0.15f, Vector3.one * 0.75f).EaseIn());
			}

			// Destruction is queued in the same parallel runner with the 0.15 s length of the
			// fades.
			this.AddAction(new RunnableAction(() => Destroy(gameObject), 0.15f));
		}
	}
}
