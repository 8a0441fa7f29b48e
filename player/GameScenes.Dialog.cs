// The dialogs' and the store's parts, as their prefabs hold them: the wait dialog's cancel button, the word list that
// the swear filter loads, the store's cells, sale screen, stamina tab, redeem and video buttons and bundle tutorial, the
// HUD's currency counters and store close, the play reward's prize aspects, each dialog's answer buttons (the redeem
// dialog's code field, the ratings prompt's answers), the conflict scene's keep buttons, the post-game banner's rows and
// standings button, the tournament summary's format labels and buttons, the Facebook connect dialog's buttons; and the
// relay by which a button (the settings menu's and the inbox's switches too) tells its handler.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
				((WaitDialog)c).Buttons = new NinePointButton[] { null, MenuButton<NinePointButton>(c, "Cancel", c, "Cancel", asset) };
			// the names a player may not take, one a line (SwearFilter loads the "swearfilter" text resource)
			EngineHost.RegisterAsset("swearfilter", new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "swearfilter.txt"))));
			// a store cell lays out by its size, shows a sprite for each currency (in CurrencyType's order) and has a buy button
			Companions[typeof(SimpleDynamicStoreItem)] = new[] { typeof(SizeBehavior) };
			Setups[typeof(SimpleDynamicStoreItem)] = (c, asset) =>
			{
				((SimpleDynamicStoreItem)c).CurrencySprites = Array.ConvertAll(Enum.GetNames(typeof(CurrencyType)), Blank<Sprite>);
				MenuButton<NinePointButton>(c, "BuyButton", c, "Buy", asset);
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
				// its buttons: redeem a code, watch a video for a reward
				MenuButton<NinePointButton>(store, "button_redeem", store, nameof(StoreController.RedeemCode), asset);
				MenuButton<NinePointButton>(store, "button_video", store, nameof(StoreController.WatchVideo), asset);
			};
			// the HUD's currency counters open the store on their currency's tab (the source: the scene they are in); the store
			// opens over the scene, below the HUD, whose close button closes it
			Setups[typeof(Hud)] = (c, asset) =>
			{
				var hud = (Hud)c;
				GameObject Counter(string name, string handler) => Part<Button>(hud, name, b =>
				{
					var send = b.gameObject.AddComponent<SendMessageOnClick>();
					(send.Target, send.MethodName, send.UseStringArgument, send.StringArgument) = (hud, handler, true, hud.transform.root.name);
				}, asset).gameObject;
				hud.BasicCurrency = Counter("BasicCurrency", nameof(Hud.AddBasicCurrency));
				hud.PremiumCurrency = Counter("PremiumCurrency", nameof(Hud.AddPremiumCurrency));
				MenuButton<Button>(hud, "button_closestore", hud, nameof(Hud.CloseStore), asset);
			};
			// out of stamina: a light for each of the day's three videos, and the button that watches one
			Setups[typeof(NoStaminaDialog)] = (c, asset) =>
			{
				((NoStaminaDialog)c).videoLights = Parts<SpriteRenderer>(c, "VideoLight", 3, asset);
				MenuButton<NinePointButton>(c, "WatchVideo", c, nameof(NoStaminaDialog.WatchVideo), asset);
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
			DialogButtons();
		}

		/// <summary>A dialog's button under the owner (the dialog, or a part of it), with its label, relaying its answer to the dialog's handler.</summary>
		static NinePointButton Answer(Component owner, string name, Component dialog, string handler, bool asset) =>
			Part<NinePointButton>(owner, name, b => { b.ModificationTarget = Part<TextBox>(b, "Label", null, asset).gameObject; RelayClick(b, dialog, handler); }, asset);

		/// <summary>
		/// The buttons of the dialogs shown by name, as their handlers take them: a dialog's buttons answer it in their order
		/// (OK is Yes, then No; a code, a name or a streak each with its field or choice).
		/// </summary>
		static void DialogButtons()
		{
			var yesNo = new[] { ("button_confirm", "Yes"), ("button_cancel", "No") };
			var answers = new Dictionary<Type, (string, string)[]>
			{
				{ typeof(NoStaminaDialog), yesNo }, { typeof(StaminaTutorialDialog), yesNo }, { typeof(MulliganDialog), yesNo },
				{ typeof(ConfirmDialog), yesNo }, { typeof(SignInErrorDialog), yesNo }, { typeof(PromoRedemptionDialog), yesNo },
				{ typeof(NotEnoughDialog), yesNo }, { typeof(TutorialPayoutDialog), new[] { ("button_confirm", "Yes") } },
				{ typeof(CreditsDialog), new[] { ("button_close", "Yes") } }, { typeof(DownloadResourcesDialog), new[] { ("button_cancel", "Cancel") } },
				{ typeof(TeamPlayNameChangeDialog), new[] { ("button_confirm", nameof(TeamPlayNameChangeDialog.AttemptChangeName)), ("button_cancel", "No") } },
				{ typeof(TeamPlayIntroDialog), new[] { ("button_confirm", nameof(TeamPlayIntroDialog.SignUp)), ("button_cancel", nameof(TeamPlayIntroDialog.ViewStandings)) } },
			};
			foreach (var a in answers) AlsoSetup(a.Key, (c, asset) => ((DialogOld)c).Buttons = Array.ConvertAll(a.Value, b => Answer(c, b.Item1, c, b.Item2, asset)));
			// short of gold shields, the player may watch a video instead (Cancel: PurchaseResultError plays one)
			AlsoSetup(typeof(NotEnoughDialog), (c, asset) =>
			{
				if (c.name == "NotEnoughDialogPremium") ((DialogOld)c).Buttons = ((DialogOld)c).Buttons.Append(Answer(c, "button_video", c, "Cancel", asset)).ToArray();
			});
			// a promo code is typed in its field: a tap opens the keyboard
			AlsoSetup(typeof(PromoRedemptionDialog), (c, asset) => ((PromoRedemptionDialog)c).InputTextBox = Part<TextBox>(c, "InputTextBox", box =>
			{
				var edit = Add(box.gameObject, typeof(EditText), asset);
				Wire(edit, asset);
				RelayClick(Add(box.gameObject, typeof(Button), asset), edit, nameof(EditText.ToggleEdit));
			}, asset));
			AlsoSetup(typeof(TeamPlayNameChangeDialog), (c, asset) =>
				((TeamPlayNameChangeDialog)c).NameButton = MenuButton<NinePointButton>(c, "NameButton", c, nameof(TeamPlayNameChangeDialog.EditName), asset));
			AlsoSetup(typeof(CreditsDialog), (c, asset) => MenuButton<Button>(c, "Logo", c, "LogoClick", asset));
			// the day's smash: Smash! when it needs no video, a video for another smash or to keep a missed day's streak, or a
			// new streak; closed, it leaves for the main menu
			AlsoSetup(typeof(DailySmashStartDialog), (c, asset) =>
			{
				var dialog = (DailySmashStartDialog)c;
				GameObject State(string name) => Child(c.gameObject, name, asset);
				(dialog.NoNeedToWatchVideo, dialog.AdditionalAttempt, dialog.MissedDay) = (State("NoNeedToWatchVideo"), State("AdditionalAttempt"), State("MissedDay"));
				dialog.Buttons = new[]
				{
					Answer(dialog.NoNeedToWatchVideo.transform, "button_smash", dialog, "Yes", asset), Answer(dialog, "button_close", dialog, "No", asset),
					Answer(dialog.AdditionalAttempt.transform, "button_video", dialog, nameof(DailySmashStartDialog.WatchVideoForDailySmash), asset),
					Answer(dialog.MissedDay.transform, "button_video", dialog, nameof(DailySmashStartDialog.WatchVideoForKeepingStreak), asset),
					Answer(dialog.MissedDay.transform, "button_reset", dialog, nameof(DailySmashStartDialog.ResetStreak), asset),
				};
			});
			// the bonus game's end: on; each outcome shows its own objects, a lost game the tries left, with another try
			// for a video while tries are left
			AlsoSetup(typeof(BonusGameEndSinglePrizeDialog), (c, asset) =>
			{
				var dialog = (BonusGameEndSinglePrizeDialog)c;
				Answer(dialog, "button_continue", dialog, nameof(GameSceneDialogScreen.Continue), asset);
				foreach (var aspect in dialog.DialogAspects)
				{
					var objects = aspect.ItemName.transform.parent;
					objects.gameObject.SetActive(false);
					aspect.ShowWhenUsed = new[] { objects.gameObject };
					if (aspect.WhenToDisplay == BonusGameEndSinglePrizeDialog.Situation.Won) continue;
					aspect.RetryIndicators = Parts<IndicatorSprite>(objects, "TryLeft", 3, asset);
					if (aspect.WhenToDisplay == BonusGameEndSinglePrizeDialog.Situation.LostTryAgain)
						Answer(objects, "button_retry", dialog, nameof(BonusGameEndSinglePrizeDialog.WatchVideoAndTryAgain), asset);
				}
			});
			// the ratings prompt: how the player likes the game, then, liking it, whether he rates it (0), declines (1) or will later
			Setups[typeof(RatingsPromptController)] = (c, asset) =>
			{
				var prompt = (RatingsPromptController)c;
				(prompt.dialog1, prompt.dialog2) = (Child(c.gameObject, "dialog1", asset), Child(c.gameObject, "dialog2", asset));
				prompt.dialog2.SetActive(false);
				foreach (RatingsPromptController.RatingsPromptResults answer in Enum.GetValues(typeof(RatingsPromptController.RatingsPromptResults)))
					MenuButton<NinePointButton>(prompt.dialog1.transform, answer.ToString(), prompt, nameof(RatingsPromptController.Answer1Submitted), asset, (int)answer);
				foreach (var (name, response) in new[] { ("Rate", 0), ("NoThanks", 1), ("Later", 2) })
					MenuButton<NinePointButton>(prompt.dialog2.transform, name, prompt, nameof(RatingsPromptController.Answer2Submitted), asset, response);
			};
			// the post-game banner's rows are copies of its prototype, each telling the banner's points for a tournament
			Setups[typeof(TeamPlayPostGameBanner)] = (c, asset) => ((TeamPlayPostGameBanner)c).PrototypeRow =
				Part<TournamentPostGameRow>(c, "PrototypeRow", r => r.Banner = (TeamPlayPostGameBanner)c, asset).gameObject;
			// its standings button goes on to team play with the end screen, whose animator it skips
			Companions[typeof(SeasonGameOverScreen)] = new[] { typeof(Animator) };
			AlsoSetup(typeof(TeamPlayPostGameBanner), (c, asset) => ((TeamPlayPostGameBanner)c).StandingsButton =
				UiButton(c, "StandingsButton", c, nameof(TeamPlayPostGameBanner.GoToTeamPlay), asset).gameObject);
			// its standings button (team play unlocked), its countdown (team play still locked) and its note of no tournaments
			// are hidden until it shows one of them
			AlsoSetup(typeof(TeamPlayPostGameBanner), (c, asset) =>
			{
				var banner = (TeamPlayPostGameBanner)c;
				(banner.Countdown, banner.NoTournaments) = (Child(c.gameObject, "Countdown", asset), Child(c.gameObject, "NoTournaments", asset));
				banner.StandingsButton.SetActive(false);
				banner.Countdown.SetActive(false);
				banner.NoTournaments.SetActive(false);
			});
			// the summary's team rank is a format in its label ("1st PLACE"), as are the friends still needed for a prize; the
			// friends' notes show as they apply
			Setups[typeof(TournamentSummaryDialog)] = (c, asset) =>
			{
				var summary = (TournamentSummaryDialog)c;
				summary.TeamRank = Part<UnityEngine.UI.Text>(c, "TeamRank", t => t.text = "{0} PLACE", asset);
				summary.NotEnoughFriends = Part<UnityEngine.UI.Text>(c, "NotEnoughFriends", t => t.text = "INVITE {0} MORE {1} FOR A PRIZE", asset);
				summary.NoFriends = Part<UnityEngine.UI.Text>(c, "NoFriends", null, asset);
				summary.TooManyFriends = Part<UnityEngine.UI.Text>(c, "TooManyFriends", null, asset);
				foreach (var note in new[] { summary.NotEnoughFriends, summary.NoFriends, summary.TooManyFriends }) note.gameObject.SetActive(false);
				// on to the season's standings, invite friends, or close (No): closed either way, it awards the prizes
				summary.Buttons = new[] { ("ViewSeasonButton", nameof(summary.ViewSeason)), ("InviteButton", nameof(summary.InviteFriends)), ("CloseButton", "No") }
					.Select(b => UiButton(c, b.Item1, c, b.Item2, asset)).ToArray();
			};
			// connecting with Facebook to play with friends: Connect (Yes) signs in, No Thanks declines
			Setups[typeof(FacebookConnectWithFriendsDialog)] = (c, asset) => ((DialogNew)c).Buttons = new[] { ("ConnectButton", "Yes"), ("NoThanksButton", "No") }
				.Select(b => UiButton(c, b.Item1, c, b.Item2, asset)).ToArray();
		}

		/// <summary>The conflict scene: the games in conflict, each with its keep button (the local game's 0, the other's 1).</summary>
		static void ConflictParts(ConflictSceneController conflict)
		{
			conflict.LocalDisplayer = Part<ConflictGameDisplayer>(conflict, "LocalDisplayer");
			conflict.RemoteDisplayer = Part<ConflictGameDisplayer>(conflict, "RemoteDisplayer");
			MenuButton<NinePointButton>(conflict.LocalDisplayer, "button_keep", conflict, nameof(ConflictSceneController.ChooseGame), argument: 0);
			MenuButton<NinePointButton>(conflict.RemoteDisplayer, "button_keep", conflict, nameof(ConflictSceneController.ChooseGame), argument: 1);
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
