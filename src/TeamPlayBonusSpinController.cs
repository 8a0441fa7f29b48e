/*
 * Shows a spinning strip of join-bonus prizes whose result is fixed before it moves. Prizes come
 * in through AddPrizeBonus. LoadIconsAndRandomizeList then shuffles them, loads item icons and
 * picks SelectedPrize. Each frame Update turns the float AnimatedClicks into which prizes the
 * displayers show, a sideways shift of the strip and a click per step. Spin swaps the Spin button
 * for a disabled Continue button and fires the Animator's "spin" trigger. GameSelected hands the
 * chosen prize to the dialog, plays the particles, enables Continue and fills in the name and
 * description.
 */
using UnityEngine;
using System.Collections.Generic;
using Rebar.Ui;
using Rebar;
using Rebar.Saving;
using System;

public class TeamPlayBonusSpinController : MonoBehaviour
{
	public ScrollableGameObjectTransformChildren scrollable;
	public AudioClip BoopSound;
	public TextBox GameNameTextBox;
	public TextBox GameDescriptionTextBox;
	public TeamPlayJoinBonusDialog Dialog;
	public ParticleSystem[] GameSelectedParticles;
	public Sprite PremiumIcon;
	public Sprite BasicIcon;
	public enum PrizeType
	{
		Item,
		PremiumCurrency,
		BasicCurrency
	}
	/// <summary>
	/// One prize. Type decides which members count: Item is read only for Item prizes, while
	/// Quantity is the amount awarded for every type.
	/// </summary>
	public class TeamPlayEntryPrizeBonus
	{
		public InventoryItem Item;
		public int Quantity;
		public PrizeType Type;

		public string GetDescription()
		{
			if(Type == PrizeType.Item)
			{
				return Item.Description;
			}
			else
			{
				return "Spend this to get better gear this season!";
			}
		}

		public string GetName()
		{
			if(Type == PrizeType.Item)
			{
				return "6-pack: " + Item.Name;
			}
			else if(Type == PrizeType.BasicCurrency)
			{
				return this.Quantity + " silver pucks!";
			}
			return this.Quantity + " gold shields!";
		}
		
		public void Award(SaveGame saveGame)
		{
			if(Type == PrizeType.Item)
			{
				// Item prizes are awarded through the inventory. The final argument, 6, is the
				// actionID reported to analytics as the award source; it is unrelated to the "6-pack" name.
				saveGame.Inventory.AwardInGame(Item.ID, Quantity,  0, 6);
			}
			else if(Type == PrizeType.BasicCurrency)
			{
				saveGame.Currency.Basic.AwardInGame(this.Quantity);
			}
			else
			{
				saveGame.Currency.Premium.AwardInGame(this.Quantity);
			}
		}
	}

	public SpriteRenderer[] Displayers;
	public float AnimatedClicks = 0;
	bool spinning = false;
	List<TeamPlayEntryPrizeBonus> Info = new List<TeamPlayEntryPrizeBonus>();
	
	public void AddPrizeBonus(TeamPlayEntryPrizeBonus bonus)
	{
		Info.Add(bonus);
	}


	/// <summary>
	/// int.MaxValue stands for nothing shown yet, so the first Update always fills the displayers;
	/// for lastAnimatedClicks it also lets the first frame record a value without playing the
	/// sound.
	/// </summary>
	int lastRotated = int.MaxValue;
	int lastAnimatedClicks = int.MaxValue;


	public Button SpinButton;
	public Button ContinueButton;

	int selectedPrize;
	public int SelectedPrize
	{
		get { return selectedPrize; }
		set { selectedPrize = value; }
	}

	void Start()
	{
		GameNameTextBox.Text = string.Empty;

		scrollable.ContentPopulated();
		SpinButton.gameObject.SetActive (true);
		ContinueButton.gameObject.SetActive (false);
	}

	public void LoadIconsAndRandomizeList()
	{
		// Fisher-Yates shuffle: each slot swaps with a random slot at or after it, since the int
		// overload of Random.Range excludes its upper bound.
		for (int i = 0; i < Info.Count; i++)
		{
			TeamPlayEntryPrizeBonus old = Info[i];
			int other = UnityEngine.Random.Range(i, Info.Count);
			Info[i] = Info[other];
			Info[other] = old;
		}

		foreach (TeamPlayEntryPrizeBonus prize in Info)
		{
			Debug.Log(prize.Type.ToString());
			if(prize.Type == PrizeType.Item)
			{
				prize.Item.LoadIcon();
			}
		}

		// Chosen after the shuffle, so it indexes the shuffled list that Update and GameSelected
		// read.
		SelectedPrize = UnityEngine.Random.Range(0, Info.Count);
	}

	void Update()
	{
		// Rounds to an even step, with the remainder in offset: 3.4 gives rotate 4 and offset
		// -0.6, so sprites change two clicks at a time while the strip slides between steps.
		int rotate = Mathf.RoundToInt(AnimatedClicks/2)*2;
		float offset = AnimatedClicks - rotate;

		// Truncates toward zero: 1.0 and 1.5 give 0 and 2.0 gives 1, and a boop plays on each
		// change.
		int newAnimatedClicks = (int)(AnimatedClicks- 0.99f);
		if(lastAnimatedClicks != newAnimatedClicks)
		{
			if(lastAnimatedClicks != int.MaxValue)
			{
				SoundPlayer.PlayClip(BoopSound);
			}
			lastAnimatedClicks = newAnimatedClicks;
		}

		if(rotate != lastRotated)
		{
			lastRotated = rotate;
			for(int i = 0; i < Displayers.Length; i++)
			{
				// With 5 displayers, 8 prizes, SelectedPrize 3 and rotate 0, the middle displayer
				// (i = 2) shows Info[3]. With rotate 4 the sum is -1, which C# % keeps negative,
				// so the next line wraps it to 7.
				int rotatedPosition = (i - Displayers.Length/2 - rotate+ SelectedPrize) % Info.Count;
				if (rotatedPosition < 0) rotatedPosition += Info.Count;
				Displayers[i].sprite = GetSprite(Info[rotatedPosition]);
			}
		}

		scrollable.transform.localPosition = new Vector3(offset*6, 0, 0);
		scrollable.SetTransformsForCurrentPosition();
	}

	public Sprite GetSprite(TeamPlayEntryPrizeBonus prize)
	{
		if(prize.Type == PrizeType.Item)
		{
			return prize.Item.Icon;
		}
		else if(prize.Type == PrizeType.BasicCurrency)
		{
			return BasicIcon;
		}
		else
		{
			return PremiumIcon;
		}
	}

	public void GameSelected()
	{
		Dialog.PrizeSelected(Info[SelectedPrize]);
		foreach(ParticleSystem particles in GameSelectedParticles)
		{
			particles.Play();
		}
		ContinueButton.Disabled = false;
		GameNameTextBox.Text = Info[SelectedPrize].GetName();
		GameDescriptionTextBox.Text = Info[SelectedPrize].GetDescription();
	}

	public void Spin()
	{
		SpinButton.gameObject.SetActive (false);
		ContinueButton.gameObject.SetActive (true);
		ContinueButton.Disabled = true;
		GetComponent<Animator>().SetTrigger("spin");
		spinning = true;
	}
}
