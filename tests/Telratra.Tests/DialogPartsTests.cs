using Rebar.Ui;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The store (J16, J17), the play reward dialog (J21) and the wait dialog (J29) as the start's prefabs hold them.</summary>
public class DialogPartsTests : StartedGameTest
{
	/// <summary>The catalogue with the stick bundle on sale and among the bundles, each store item with an icon the build holds.</summary>
	protected override Dictionary<string, object> Catalogue()
	{
		var catalogue = base.Catalogue();
		foreach (Dictionary<string, object> item in (List<object>)catalogue["store"]) item["icon"] = "TrophyIconWon1";
		((Dictionary<string, object>)((List<object>)catalogue["store"])[0])["tags"] = "bundle,stick";
		catalogue["sale"] = D(("featuredItems", L(StickBundle.ToString())));
		((List<object>)catalogue["promoCodes"]).Add(D(("id", 3), ("name", "FREESHIELDS"), ("content", D(("currency", "premium"), ("quantity", 10)))));
		return catalogue;
	}

	/// <summary>The player opens the store from the HUD's silver pucks.</summary>
	static StoreController OpenStore()
	{
		Tap.On("BasicCurrency", Hud.ActiveHud);
		EngineHost.RunFrames(3);
		return Object.FindObjectOfType<StoreController>();
	}

	static SimpleDynamicStoreItem[] Cells(Component screen) =>
		screen.GetComponentsInChildren<SimpleDynamicStoreItem>().Where(c => c.gameObject.activeInHierarchy).ToArray();

	[Fact]
	public void TheStoreShowsTheSaleAndEachTabsItems()
	{
		var store = OpenStore();
		var sale = Assert.Single(Cells(store.SaleScreen.transform));
		Assert.Equal("Vector Blade x3", sale.Name.Text);
		Assert.Equal("300", sale.Price.Text);

		store.Screens.Single(s => s.Tab.TagToDisplay == "goldshields").Tab.Click();
		EngineHost.RunFrames(2);
		Assert.Equal("Gold pack", Assert.Single(Cells(store.Screens.Single(s => s.Tab.TagToDisplay == "goldshields").ScrollView)).Name.Text);
		Assert.Empty(exceptions);
	}

	[Fact]
	public void TheBundleTutorialEndsWithAPurchaseAndDoesNotComeBack()
	{
		Save.Prefs.PlayedTutorial = true;
		Save.Currency.Basic.AwardInGame(300);
		GameRun.MenuAgain();   // the menu tells of the new bundle ("ShopTutorialDialog"), whose OK opens the store at it
		DialogOld told = null;
		Assert.True(EngineHost.RunUntil(() => (told = Object.FindObjectsOfType<DialogOld>().FirstOrDefault(d => d.name.StartsWith("ShopTutorialDialog"))) != null, 100));
		Tap.On("button_confirm", told);
		EngineHost.RunFrames(3);
		var store = Object.FindObjectOfType<StoreController>();
		Assert.Same(store, Object.FindObjectOfType<BundleTutorial>().Controller);

		Cells(store.Screens.Single(s => s.Tab.TagToDisplay == "bundle").ScrollView)[0].GetComponentInChildren<NinePointButton>().Click();
		Assert.Equal(3, Save.Inventory[VectorBlade]);
		Assert.True(Save.Prefs.GetHasSeenTutorial("ShopTutorialDialog"));
		Tap.On("button_closestore", Hud.ActiveHud);
		EngineHost.RunFrames(2);
		OpenStore();
		Assert.Null(Object.FindObjectOfType<BundleTutorial>());
		Assert.Empty(exceptions);
	}

	[Fact]
	public void TheStaminaTabsDrinkButtonDrinksAnEnergyDrinkUntilStaminaIsFull()
	{
		var store = OpenStore();
		store.Screens.Single(s => s.Tab.TagToDisplay == "stamina").Tab.Click();
		Save.GameData.Stamina.Stamina = Save.GameData.Stamina.MaxStamina - 1;
		EngineHost.RunFrames(2);
		var drink = Object.FindObjectOfType<DrinkButton>().GetComponent<NinePointButton>();
		var count = Object.FindObjectOfType<StaminaScreenController>().DrinkCountDisplayer.Text;
		Assert.Equal("6", count.Text);
		drink.Click();
		EngineHost.RunFrames(2);
		Assert.Equal("5", count.Text);
		Assert.Equal(Save.GameData.Stamina.MaxStamina, Save.GameData.Stamina.Stamina);
		Assert.True(drink.Disabled);
		Assert.Empty(exceptions);
	}

	/// <summary>The prizes that a play reward dialog shows: its objects of each prize type shown, with the quantity.</summary>
	static string[] ShownPrizes(PlayRewardDialog dialog) => dialog.GetComponentsInChildren<TextBox>()
		.Where(t => t.name == "QuantityOrNameAndQuantityTextBox").Select(t => t.transform.parent.name + " " + t.Text).ToArray();

	[Fact]
	public void APlayRewardShowsItsPrizesAspect()
	{
		foreach (var (code, prize) in new[] { ("FREEPUCKS", "CurrencyBasic 500"), ("FREESHIELDS", "CurrencyPremium 10") })
		{
			RedeemCode(code);
			EngineHost.RunFrames(5);
			var dialog = Object.FindObjectOfType<PlayRewardDialog>();
			Assert.Equal(new[] { prize }, ShownPrizes(dialog));   // the second shows only its own
			Tap.On("OK", dialog);
			Assert.True(EngineHost.RunUntil(() => Object.FindObjectOfType<PlayRewardDialog>() == null, 100));
		}
		Assert.Empty(exceptions);
	}

	[Fact]
	public void ARewardedVideoWaitsInTheWaitDialogWhichCanBeCancelled()
	{
		var store = OpenStore();
		Tap.On("button_video", store);
		var wait = Object.FindObjectOfType<WaitDialog>();
		Assert.True(wait.CancelButtonVisible);
		wait.Buttons[1].Click();
		Assert.True(wait.Dismissed);
		EngineHost.RunFrames(30);
		Assert.Null(Object.FindObjectOfType<WaitDialog>());
		Assert.Empty(exceptions);
	}
}
