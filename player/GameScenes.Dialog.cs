// The dialogs' and the store's parts, as their prefabs hold them: the wait dialog's cancel button, the word list that
// the swear filter loads, the store's cells, sale screen, stamina tab and bundle tutorial, the play reward's prize
// aspects; and the relay by which a button (the settings menu's and the inbox's switches too) tells its handler.
using System;
using System.IO;
using Rebar.Ui;
using UnityEngine;

namespace PlayerHost
{
	public static partial class GameScenes
	{
		static partial void DialogParts()
		{
			// a wait dialog has nothing to confirm: only the second button of a dialog's pair, which cancels the wait
			Setups[typeof(WaitDialog)] = (c, asset) =>
				((WaitDialog)c).Buttons = new NinePointButton[] { null, Part<NinePointButton>(c, "Cancel", b => RelayClick(b, c, "Cancel"), asset) };
			// the names a player may not take, one a line (SwearFilter loads the "swearfilter" text resource)
			EngineHost.RegisterAsset("swearfilter", new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "swearfilter.txt"))));
			// a store cell lays out by its size, shows a sprite for each currency (in CurrencyType's order) and has a buy button
			Companions[typeof(SimpleDynamicStoreItem)] = new[] { typeof(SizeBehavior) };
			Setups[typeof(SimpleDynamicStoreItem)] = (c, asset) =>
			{
				((SimpleDynamicStoreItem)c).CurrencySprites = Array.ConvertAll(Enum.GetNames(typeof(CurrencyType)), Blank<Sprite>);
				Part<NinePointButton>(c, "BuyButton", b => RelayClick(b, c, "Buy"), asset);
			};
			Setups[typeof(DynamicContentSaleScrollView)] = Setups[typeof(DynamicContentStoreScrollView)];
			// the sale screen, shown by StoreController.Initialize (inactive until then): the sale's items in their scroll view
			Setups[typeof(StoreController)] = (c, asset) =>
			{
				var store = (StoreController)c;
				store.SaleScreen = Part<SaleController>(store, "SaleScreen", s =>
				{
					s.gameObject.SetActive(false);
					s.StoreController = store;
					s.ScrollView = Part<DynamicContentSaleScrollView>(s, "ScrollView", null, asset);
				}, asset).gameObject;
			};
			// out of stamina: a light for each of the day's three videos, and the button that watches one
			Setups[typeof(NoStaminaDialog)] = (c, asset) =>
			{
				((NoStaminaDialog)c).videoLights = Parts<SpriteRenderer>(c, "VideoLight", 3, asset);
				Part<NinePointButton>(c, "WatchVideo", b => RelayClick(b, c, nameof(NoStaminaDialog.WatchVideo)), asset);
			};
			// the bundle tutorial belongs to the store that shows it (StoreController sets it)
			Empty.Add((typeof(BundleTutorial), nameof(BundleTutorial.Controller)));
			// each prize type shows its own objects
			Setups[typeof(PlayRewardDialog)] = (c, asset) =>
			{
				var dialog = (PlayRewardDialog)c;
				dialog.Aspects = Aspects<PlayRewardDialog.PrizeAspect, Prize.Type>(dialog, null, asset);
				foreach (var aspect in dialog.Aspects)
				{
					var objects = aspect.Icon.transform.parent.gameObject;
					objects.SetActive(false);
					aspect.ShowWhenUsed = new[] { objects };
				}
			};
		}

		/// <summary>The store's stamina tab: the player's energy drinks, counted, and the button that drinks one.</summary>
		static void StaminaScreen(StoreController store, Transform root)
		{
			Part<StaminaScreenController>(root, "StaminaScreen", s =>
			{
				s.Controller = store;
				s.DrinkCountDisplayer = Part<InventoryCountDisplayer>(s, "DrinkCount", d => d.InventoryItemID = StaminaItem.EnergyDrinkID, true);
			}, true);
			Part<NinePointButton>(root, "DrinkButton", b => b.gameObject.AddComponent<DrinkButton>().Controller = store, true);
		}

		/// <summary>
		/// The plain message dialogs shown by name: each has its OK button (a question, Yes and No), relaying to the dialog,
		/// so a player can answer it.
		/// </summary>
		static void MessageDialogButtons()
		{
			foreach (var p in Prefabs)
			{
				if (p.Value != typeof(DialogOld)) continue;
				var dialog = Resources.Load<GameObject>(p.Key).GetComponent<DialogOld>();
				var answers = p.Key == "SignInDialog" || p.Key == "SwitchAccountDialog" ? new[] { "Yes", "No" } : new[] { "Yes" };
				dialog.Buttons = Array.ConvertAll(answers, answer =>
				{
					var button = Part<NinePointButton>(dialog, answer == "Yes" ? "button_confirm" : "button_cancel", null, true);
					RelayClick(button, dialog, answer);
					return button;
				});
			}
		}

		/// <summary>A button's click sent on to a handler of the target (with an int argument, if any), as SendMessageOnClick does in a scene.</summary>
		static void RelayClick(Component button, Component target, string handler, int argument = 0)
		{
			var send = button.gameObject.AddComponent<SendMessageOnClick>();
			(send.Target, send.MethodName, send.IntArgument) = (target, handler, argument);
		}

		/// <summary>A uGUI button's click calling a handler of the target: the persistent listener a scene file gives its onClick.</summary>
		static void OnClick(UnityEngine.UI.Button button, Component target, string handler)
		{
			EngineHost.AddPersistentListener(button.onClick, target, handler);
		}
	}
}
