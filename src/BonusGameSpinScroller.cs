/*
 * Animates a spinner of bonus game icons driven by AnimatedClicks. Each frame, a change in the
 * whole-click count plays a boop, each even step reassigns icons around the selected game, and the
 * fractional remainder slides the row sideways. GameSelected notifies the dialog, plays particles
 * and shows the selected game's name and description.
 */
using UnityEngine;

public class BonusGameSpinScroller : MonoBehaviour
{
	public ScrollableGameObjectTransformChildren scrollable;
	public AudioClip BoopSound;
	public Rebar.Ui.TextBox GameNameTextBox;
	public Rebar.Ui.TextBox GameDescriptionTextBox;
	public BonusGameDialog Dialog;
	public ParticleSystem[] GameSelectedParticles;

	[System.Serializable]
	public class BonusGameInfo
	{
		public Sprite Icon;
		public string Name;
		public string Description;
	}

	public BonusGameInfo[] Info;
	public SpriteRenderer[] Displayers;

	public float AnimatedClicks;

	/// <summary>
	/// int.MaxValue marks "not yet seen", so the first frame sets icons but plays no sound.
	/// </summary>
	private int lastRotated = int.MaxValue;
	private int lastAnimatedClicks = int.MaxValue;

	private int selectedGame;

	public int SelectedGame
	{
		get { return selectedGame; }
		set { selectedGame = value; }
	}

	void Start()
	{
		GameNameTextBox.Text = string.Empty;
		GameDescriptionTextBox.Text = string.Empty;
		scrollable.ContentPopulated();
	}

	void Update()
	{
		// Rounds to the nearest even count. For example, 3.4 gives round(1.7) = 2, so 4, with an
		// offset of -0.6.
		int roundedClicks = Mathf.RoundToInt(AnimatedClicks / 2) * 2;
		float offset = AnimatedClicks - roundedClicks;

		// 3.4 gives frame 2. A boop plays whenever this frame number changes after the first
		// Update.
		int frame = (int)(AnimatedClicks - 0.99f);

		if (lastAnimatedClicks != frame) {
			if (lastAnimatedClicks != int.MaxValue) {
				SoundPlayer.PlayClip(BoopSound, new Vector3(), 1f, SoundPlayer.ClipType.SoundEffect);
			}

			lastAnimatedClicks = frame;
		}

		if (roundedClicks != lastRotated) {
			lastRotated = roundedClicks;

			for (int i = 0; i < Displayers.Length; i++) {
				// Centres the selected game and shifts by the rounded clicks, wrapping negatives.
				// With 5 displayers, 3 infos, selectedGame 1 and roundedClicks 4, displayer 0 gets
				// -5 % 3 = -2, then +3 = 1.
				int index = (i - Displayers.Length / 2 - roundedClicks + selectedGame) % Info.Length;

				if (index < 0) {
					index += Info.Length;
				}

				Displayers[i].sprite = Info[index].Icon;
			}
		}

		// The offset of -1 to 1 scales to a shift of up to 6 units either way; an offset of -0.6
		// gives x = -3.6.
		scrollable.transform.localPosition = new Vector3(offset * 6, 0, 0);
		scrollable.SetTransformsForCurrentPosition();
	}

	public void GameSelected()
	{
		Dialog.GameSelected();
		foreach (var system in GameSelectedParticles) {
			system.Play();
		}

		GameNameTextBox.Text = Info[selectedGame].Name;
		GameDescriptionTextBox.Text = Info[selectedGame].Description;
	}
}
