using PlayerHost;
using Rebar.Util;
using UnityEngine;
using Xunit;

/// <summary>
/// Base of the economy, progress and locker-room tests: the game started as the program starts it (a new launch
/// in the test's own data folder, so a fresh save) and a small catalogue loaded into Belvaren through its
/// unit-test hook (the real configuration is signed data that the build does not have).
/// </summary>
public abstract class StartedGameTest : EngineTest
{
	protected const int VectorBlade = 1001, SkillPoint = 9000, StickBundle = 10, GoldPack = 11, SkillPointOffer = 9000;
	protected readonly SaveGame Save;
	protected readonly List<string> Shown = new List<string>();

	protected StartedGameTest()
	{
		GameScenes.Register();
		Assert.True(GameScenes.StartToMainMenu());
		Belvaren.Instance.LoadTestData(Catalogue());
		Save = TelratraSaveManager.Instance.CurrentSaveGame;
		// Without the signed configuration the start shows "No Game Data"; the player closes it (and anything
		// still queued: the queues are the process's, as on a device).
		MessageQueue.SystemMessages.Clear();
		MessageQueue.GameMessages.Clear();
		NotificationCenter.DefaultCenter.AddObserver(n => Shown.Add(((IQueueableMessage)n.UserInfo[MessageQueue.MessageKey]).ID), MessageQueue.WillDisplayMessageNotification);
	}

	public override void Dispose()
	{
		TimeUtil.TimeOffset = TimeSpan.Zero;
		base.Dispose();
	}

	/// <summary>The player opens the store from the HUD's silver pucks, taps redeem, types the code in the redeem dialog's field and taps OK.</summary>
	protected static void RedeemCode(string code)
	{
		if (!Hud.ActiveHud.StoreIsOpen) Tap.On("BasicCurrency", Hud.ActiveHud);
		EngineHost.RunFrames(3);
		Tap.On("button_redeem");
		EngineHost.RunFrames(3);
		var dialog = UnityEngine.Object.FindObjectOfType<PromoRedemptionDialog>();
		Tap.On("InputTextBox", dialog);
		EngineHost.TypeOnKeyboard(code);
		EngineHost.RunFrame();
		Tap.On("button_confirm", dialog);
	}

	protected static List<object> L(params object[] items) => new List<object>(items);
	protected static Dictionary<string, object> D(params (string, object)[] pairs) => pairs.ToDictionary(p => p.Item1, p => p.Item2);
	static Dictionary<string, object> Unlocked(params int[] ids) => ids.ToDictionary(id => id.ToString(), id => (object)D(("Unlocked", Beat("1"))));

	static List<object> Beat(string value) => L(D(("level", 0), ("value", value)));

	protected virtual Dictionary<string, object> Catalogue()
	{
		var values = D(("StoreItem", Unlocked(StickBundle, GoldPack, SkillPointOffer)), ("Payouts", D(("Win", D(("Basic", Beat("250")))))));
		var inventory = L(D(("id", 1), ("name", "Energy Drink"), ("type", "stamina")),
			D(("id", 1000), ("name", "The Benchwarmer"), ("type", "stick"), ("power", 1), ("gameResources", "StickBenchwarmer"), ("fullIcon", "StickIconFullBenchwarmer")),
			D(("id", VectorBlade), ("name", "Vector Blade"), ("type", "stick"), ("power", 2), ("gameResources", "StickVector"), ("fullIcon", "StickIconFullVector")),
			D(("id", SkillPoint), ("name", "Skill Point"), ("type", "generic")));
		var store = L(D(("id", StickBundle), ("name", "Vector Blade x3"), ("type", "bundle"), ("price", 300), ("currency", "basic"), ("tags", "stick"), ("contents", L(D(("item", VectorBlade), ("quantity", 3))))),
			D(("id", GoldPack), ("name", "Gold pack"), ("type", "bundle"), ("iap", 1), ("tags", "goldshields"), ("contents", L(D(("currency", "premium"), ("quantity", 100))))),
			D(("id", SkillPointOffer), ("name", "Skill point"), ("type", "bundle"), ("price", 5), ("currency", "premium"), ("tags", "skill"), ("contents", L(D(("item", SkillPoint), ("quantity", 1))))));
		var promoCodes = L(D(("id", 1), ("name", "FREEPUCKS"), ("content", D(("currency", "basic"), ("quantity", 500)))),
			D(("id", 2), ("name", "STICKSALE"), ("content", D(("sale", "yes"), ("discount", 25), ("items", "10")))));
		return D(("values", values), ("events", D()), ("inventory", inventory), ("store", store), ("promoCodes", promoCodes),
			("iap", L(D(("id", 1), ("name", "Gold pack"), ("ProductID", "gold_pack")))),
			("expirables", L(D(("id", 2), ("name", "Infinite Energy"), ("duration", 3600)))),
			("targets", D(("styles", L()), ("movements", L()))), ("plays", L()), ("games", L()));
	}
}

public class EconomyTests : StartedGameTest
{
	StoreItem Item(int id) => Belvaren.Instance.Store.Get(id);

	protected override Dictionary<string, object> Catalogue()
	{
		var catalogue = base.Catalogue();
		foreach (Dictionary<string, object> item in (List<object>)catalogue["store"]) item["icon"] = "TrophyIconWon1";   // an icon the build holds
		return catalogue;
	}

	[Fact]
	public void BuyingWithCurrencyLowersTheBalanceAndAddsTheItemUntilTheBalanceFallsShort()
	{
		Save.Currency.Basic.AwardInGame(500);
		bool paid = false;
		Item(StickBundle).Purchase(Save, "store").HandlePurchaseResult(Save, () => paid = true);
		Assert.True(paid);
		Assert.Equal(200, Save.Currency.Basic.Balance);
		Assert.Equal(3, Save.Inventory[VectorBlade]);

		var refused = Assert.IsType<PurchaseResultError>(Item(StickBundle).Purchase(Save, "store"));
		Assert.Equal(100, refused.Shortage);
		Assert.Equal(200, Save.Currency.Basic.Balance);
		Assert.Equal(3, Save.Inventory[VectorBlade]);
	}

	[Fact]
	public void AnInAppPurchaseEndsUnpaidThroughTheBillingStandInAndGrantsNothing()
	{
		bool paid = false;
		Item(GoldPack).Purchase(Save, "store").HandlePurchaseResult(Save, () => paid = true);
		EngineHost.RunFrames(5);
		Assert.False(paid);
		Assert.Equal(0, Save.Currency.Premium.Balance);
		Assert.Empty(Shown);   // a purchase the player did not pay is no error to show
	}

	/// <summary>Redeems the code in the store and closes what it shows.</summary>
	void Redeem(string code)
	{
		RedeemCode(code);
		EngineHost.RunFrames(5);
		MessageQueue.GameMessages.Clear();
	}

	[Fact]
	public void APromoCodeIsRedeemedOnceAndABadOrUsedOneIsRefused()
	{
		Redeem("freepucks");
		Assert.Equal(new[] { "RedeemDialog", "PlayRewardDialog" }, Shown);
		Assert.Equal(500, Save.Currency.Basic.Balance);
		Redeem("FREEPUCKS");
		Redeem("NOSUCHCODE");
		Assert.Equal(500, Save.Currency.Basic.Balance);
		Assert.Equal(new[] { "PlayRewardDialog", "thanks for trying, but you already used this code", "thanks for trying, but that code is invalid" }, Shown.Where(s => s != "RedeemDialog"));
	}

	[Fact]
	public void ASaleCodePutsTheStoreItemOnSaleAndTheSalePriceIsWhatIsSpent()
	{
		Save.Currency.Basic.AwardInGame(300);
		Redeem("sticksale");
		Assert.True(Item(StickBundle).OnSale);
		Assert.Equal("stick", UnityEngine.Object.FindObjectOfType<StoreController>().Tab);   // the open store shows the item on sale
		Item(StickBundle).Purchase(Save, "store");
		Assert.Equal(300 - 225, Save.Currency.Basic.Balance);
		Assert.Equal(3, Save.Inventory[VectorBlade]);
	}

	[Fact]
	public void StandardPayoutsExperienceLevelsAndSkillUpgradesFollowTheirRules()
	{
		var payout = Save.Currency.AwardStandardPayout("Win");
		Assert.Equal(250, payout.Basic);
		Assert.Equal(250, Save.Currency.Basic.Balance);
		Assert.Equal(0, Save.Currency.Premium.Balance);
		Assert.False(Save.Currency.Basic.Spend(251, 0, 1, Save, "test"));

		Assert.Equal(1, ExperienceManager.LevelForExperience(909));
		Assert.Equal(2, ExperienceManager.LevelForExperience(910));
		Assert.Equal(3, ExperienceManager.LevelForExperience(ExperienceManager.TotalExperienceForLevel(3)));
		Assert.Equal(600, ExperienceManager.LevelForExperience(int.MaxValue / 2));

		// Skill points are bought in the store and put into a skill in the locker room's skill bar.
		Save.Currency.Premium.AwardInGame(25);
		for (int i = 0; i < 5; i++) Item(SkillPointOffer).Purchase(Save, "store");
		Tap.On("button_lockerroom");
		Assert.True(EngineHost.RunUntil(() => UnityEngine.Object.FindObjectOfType<LockerRoomController>() != null, 300));
		var bar = UnityEngine.Object.FindObjectOfType<LockerRoomController>().Skills.Single(s => s.Skill == Skill.MoreStamina);
		for (int i = 0; i < 6; i++) bar.GetComponent<Rebar.Ui.Button>().Click();
		Assert.Equal(5, Save.GameData.PlayerAttributes.GetAllocatedSkillPoints(Skill.MoreStamina));
		Assert.Equal(0, Save.Inventory[SkillPoint]);
		Assert.Equal(1, SkillManager.GetLevel(Skill.MoreStamina, 5));
		Assert.Equal(StaminaData.InitialStamina + 1, Save.GameData.Stamina.MaxStamina);
	}
}
