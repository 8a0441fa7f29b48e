// The scenes and prefabs of the Unity build, for the start (Program) and the tests. Each scene that the code loads by
// name is a builder that makes the scene's controller component(s) and the objects they take from the scene; each
// prefab that the code loads by name carries the component the code takes from it. No scene files and no art: a
// sprite, texture or clip is a blank placeholder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Rebar.Util;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PlayerHost
{
	public static partial class GameScenes
	{
		public const string FirstScene = "LoadingScene";
		/// <summary>The scene that LoadingScene's TelratraLoadMainScreen loads when it is done.</summary>
		public const string LegalScene = "Legal";
		/// <summary>Frames the start may take (at the engine's default step, 120 s of game time).</summary>
		public const int StartFrames = 6000;

		/// <summary>Registers every scene the code loads by name and every prefab it loads by name.</summary>
		public static void Register()
		{
			EngineHost.RegisterScene(FirstScene, () => Scene<TelratraLoadMainScreen>(FirstScene).SceneName = LegalScene);
			EngineHost.RegisterScene(LegalScene, BuildLegal);
			EngineHost.RegisterScene("MainMenu", () => Scene<MainMenuSceneController>("MainMenu", c =>
			{
				c.GameServicePrefab = Prefab("GameServicesMenu", typeof(GameServicesMenu), false).gameObject;
				c.SettingsDisplayer = Part<OpenSettings>(c, "SettingsButton", o => o.SettingsPrefab = SettingsPrefab());
				// the inbox opener is on the menu's own object: opening the inbox tells the menu (InboxOpened) to close the settings
				c.InboxDisplayer = c.gameObject.AddComponent<InboxOpener>();
				c.InboxDisplayer.InboxPrefab = Prefab("Inbox", typeof(Rebar.Sauron.InboxDisplayer), false).gameObject;
				Wire(c.InboxDisplayer, false);
				MainMenuParts(c);
			}));
			EngineHost.RegisterScene("LadderScene", () => Scene<LadderController>("LadderScene", LadderParts));
			EngineHost.RegisterScene("GameScene", () => Scene<GameSceneController>("GameScene", c =>
			{
				// the player sees the game through the game camera; the puck is a rigid body; the HUD hides in play
				c.GameCamera = Part<CameraController>(c, "GameCamera", o => o.gameObject.tag = "MainCamera");
				c.Hud = Part<Hud>(c, "Hud", h => Wire(h.gameObject.AddComponent<HudHider>(), false));
				Part<Rebar.Ui.Button>(c, "button_console", b => b.gameObject.AddComponent<ShowConsole>());   // the design console's cameras and physics tune the game
				c.Puck = Child(c.gameObject, "Puck", false);
				c.Puck.transform.localPosition = new Vector3(0f, 0.0127f, 0f);   // on the ice
				c.Puck.layer = LayerMask.NameToLayer("Puck");
				c.Puck.AddComponent<Rigidbody>();
				var puckCollider = c.Puck.AddComponent<BoxCollider>();
				puckCollider.size = new Vector3(0.0762f, 0.0254f, 0.0762f);   // a puck: 3 in across, 1 in high
				puckCollider.sharedMaterial = c.PuckMaterial = new PhysicMaterial { name = "Puck" };
				c.GoaliePadMaterial = goaliePadMaterial;   // the goalie's pads (in the additions) are of it
				c.PuckCollisions = c.Puck.AddComponent<PuckCollisionMonitor>();   // it sits on the puck: the puck's contacts reach it
				Wire(c.PuckCollisions, false);
				Rink(c);   // the ice, the boards, the goal's pipes and net
				// the UI is seen through its own camera, whose touch dispatcher hands touches to the controls under the UI root
				c.UiRoot = Part<Rebar.Ui.SizeBehavior>(c, "UiRoot", FillScreen).transform;
				Part<Rebar.Ui.TouchDispatcher>(c, "UiCamera", d => d.rootObject = c.UiRoot.gameObject);
				c.ShootControls = Part<GameControlsShoot>(c.UiRoot, "ShootControls", s => FillScreen(s.gameObject.AddComponent<Rebar.Ui.SizeBehavior>()));   // a swipe anywhere shoots
				// the overlay shown over the VS / power-up screens is dismissed through its animator, which fades it and then removes
				// it; it darkens what lies below its sorting order (behind the power-up screen, in front of it while the picker is open)
				c.Overlay = Child(c.gameObject, "Overlay", true);
				var dismiss = Clips(("Dismiss", 0.25f, new (float, string)[0]));
				dismiss.animationClips[0].enables = new[] { typeof(DestroyAfterDelay) };
				c.Overlay.AddComponent<Animator>().runtimeAnimatorController = dismiss;
				var removal = c.Overlay.AddComponent<DestroyAfterDelay>();
				(removal.TimeToDestruction, removal.enabled) = (0.25f, false);
				c.Overlay.AddComponent<SpriteRenderer>().sortingOrder = -1;
			}));
			EngineHost.RegisterScene("LockerRoomScene", () => LockerRoomParts(Scene<LockerRoomController>("LockerRoomScene", depth: WireDepth + 1)));
			EngineHost.RegisterScene("TeamPlay", () => Scene<TeamPlaySceneController>("TeamPlay",
				c => c.Aspects = Aspects<TeamPlaySceneController.TeamPlayAspect, TeamPlayContentScreen.Type>(c,
					t => t <= TeamPlayContentScreen.Type.Profile ? typeof(TeamPlayProfileController) : typeof(TeamPlayLeaderboardController))));
			EngineHost.RegisterScene("TournamentHomeScene", () => Scene<TournamentHomeSceneController>("TournamentHomeScene",
				TournamentHome));
			EngineHost.RegisterScene("TournamentRegistrationScene", () => Scene<TournamentRegistrationSceneController>("TournamentRegistrationScene",
				c => { Part<RegistrationScreenController>(c, "RegistrationScreen"); BackButton(c); }));
			EngineHost.RegisterScene("TournamentStandingsScene", () => Scene<TournamentStandingsSceneController>("TournamentStandingsScene",
				c => { c.Aspects = Aspects<TournamentStandingsSceneController.TournamentAspect, TournamentContentScreen.Type>(c,
					t => t <= TournamentContentScreen.Type.Profile ? typeof(TournamentProfileController) : typeof(TournamentLeaderboardController)); TournamentRewards(c); BackButton(c); StandingsTabs(c);
					c.PlayButton = UiButton(c, "PlayButton", c, nameof(c.Play)); }));
			EngineHost.RegisterScene("TournamentPrizesScene", () => Scene<TournamentPrizesSceneController>("TournamentPrizesScene", TournamentPrizes));
			EngineHost.RegisterScene("VersusScreen", () => Scene<VersusSceneController>("VersusScreen", VersusParts));
			EngineHost.RegisterScene("ConflictScene", () => Scene<ConflictSceneController>("ConflictScene", ConflictParts));
			// the parts of each area, in their own files: they add to the tables below before the prefabs are made
			GameParts();
			BonusGameParts();
			DialogParts();
			MenuParts();
			TournamentParts();
			ServerParts();
			AnimParts();
			IntegrationTestParts();
			RegisterPrefabs();
		}

		static partial void GameParts();
		static partial void BonusGameParts();
		static partial void DialogParts();
		static partial void MenuParts();
		static partial void TournamentParts();
		static partial void ServerParts();
		static partial void AnimParts();

		/// <summary>
		/// Loads the first scene and runs frames until the main menu has loaded and started, or the game quits.
		/// True when the main menu came up.
		/// </summary>
		public static bool StartToMainMenu(int maxFrames = StartFrames)
		{
			bool loaded = false;
			NotificationCenter.DefaultCenter.AddObserver(note => loaded = true, MainMenuSceneController.LoadedNotification);
			EngineHost.LoadFirstScene(FirstScene);
			if (!EngineHost.RunUntil(() => loaded, maxFrames)) return false;
			EngineHost.RunFrames(2);   // its Start and the first Update
			return !EngineHost.QuitRequested;
		}

		// ---- scenes ----

		/// <summary>The legal screen, and the object that initializes the game: every script that takes DoInitialization.</summary>
		static void BuildLegal()
		{
			current = null;
			var legal = new GameObject("LegalScene").AddComponent<LegalSceneController>();
			var init = new GameObject("Initialization");
			init.AddComponent<CrashHandlerInit>();
			init.AddComponent<Rebar.Sauron.SauronBehaviour>();
			legal.InitializationScript = init.AddComponent<TelratraInitializationScript>();
			init.AddComponent<MusicInitialization>();
			init.AddComponent<DialogInitialization>().DialogPrefabs = AlertDialogs();
			init.AddComponent<EvaluatorVariablesInitialization>();
			init.AddComponent<TelratraLocalNotifications>();
			init.AddComponent<RecoveryManager>();
			init.AddComponent<ImmersiveMode>();
			init.AddComponent<TimeWindowedRewardMonitor>();
			LegalParts(init);
			Wire(legal, false);
			Wire(Child(legal.gameObject, "DialogRoot", false).AddComponent<DialogRoot>(), false);
			foreach (var c in init.GetComponents<MonoBehaviour>()) Wire(c, false);
			SauronSettings(init.GetComponent<Rebar.Sauron.SauronBehaviour>());
		}

		/// <summary>
		/// What the scene file gives the Legal scene's SauronBehaviour: the app's ID and build type (analytics starts with
		/// them, Google Analytics and Facebook's too) and the default Android app config, shipped as player/AppConfig/DefaultAndroidAppConfig.bytes: a version
		/// byte, a big-endian length and a plain binary property list (adPoints: an AdMob interstitial between games, the house ad after it, and
		/// AdMob video for each rewarded ad point; app: the ratings prompt on). The config is not encrypted, so there is
		/// no key: with any key, "" too, the config reader first tries to decrypt it.
		/// </summary>
		static void SauronSettings(Rebar.Sauron.SauronBehaviour sauron)
		{
			sauron.AppID = "telratra";
			sauron.BuildType = "release";
			sauron.EnableGoogleAnalyticsAndroid = sauron.EnableFacebookAnalyticsAndroid = true;   // beside the limited concrete analytics
			sauron.encryptionKey = null;
			sauron.defaultAndroidAppConfigFile = new TextAsset(System.IO.File.ReadAllBytes(
				System.IO.Path.Combine(AppContext.BaseDirectory, "AppConfig", "DefaultAndroidAppConfig.bytes")));
		}

		/// <summary>
		/// A scene: a root object named after it holding the controller and the root that dialogs show under; setup gives
		/// the controller what Wire cannot guess, then it is wired (to depth, for scenes whose objects nest deeper).
		/// </summary>
		static T Scene<T>(string name, Action<T> setup = null, int depth = WireDepth) where T : Component
		{
			var controller = new GameObject(name).AddComponent<T>();
			AddCompanions(controller.gameObject, typeof(T));
			(current, currentAsset) = (controller as SceneController, false);
			setup?.Invoke(controller);
			Fill(controller, controller.gameObject, false, depth);
			Wire(Child(controller.gameObject, "DialogRoot", false).AddComponent<DialogRoot>(), false);
			return controller;
		}

		/// <summary>A scene object (or, in an asset, a part of it) under the owner's, holding a T; setup gives it what Wire cannot guess, then it is wired.</summary>
		static T Part<T>(Component owner, string name, Action<T> setup = null, bool asset = false) where T : Component
		{
			var part = (T)Add(Child(owner.gameObject, name, asset), typeof(T), asset);
			setup?.Invoke(part);
			Fill(part, part.gameObject, asset, WireDepth - 1);
			return part;
		}

		/// <summary>One aspect for each value of the enum, each with its own objects and a displayer of the type that shows that content.</summary>
		static A[] Aspects<A, E>(Component owner, Func<E, Type> displayer = null, bool asset = false) where A : GenericAspect<E>, new()
		{
			var values = (E[])Enum.GetValues(typeof(E));
			var aspects = new A[values.Length];
			for (int i = 0; i < values.Length; i++)
			{
				var go = Child(owner.gameObject, values[i].ToString(), asset);
				aspects[i] = new A { WhenToDisplay = values[i] };
				if (displayer != null) typeof(A).GetField("Displayer").SetValue(aspects[i], Make(displayer(values[i]), "Displayer", go, asset, WireDepth));
				Fill(aspects[i], go, asset, WireDepth);
			}
			return aspects;
		}

		// ---- prefabs ----

		/// <summary>Prefabs the code loads by name, with the component it takes from each (null: it takes none).</summary>
		static readonly Dictionary<string, Type> Prefabs = new Dictionary<string, Type>
		{
			{ "SceneLoadSpinner", null }, { "Ratings Prompt", typeof(RatingsPromptController) },
			{ "SeasonGameCountdown", typeof(CountdownController) }, { "AnimatedAwardPucks", typeof(AnimatedAward) },
			{ "AnimatedAwardShields", typeof(AnimatedAward) }, { "BundleTutorialDialog", typeof(BundleTutorial) },
			{ "TeamPlayPointsContributed", typeof(TeamPlayPostGameBanner) }, { "tutorial_experiment", typeof(PeriodEndHint) },
			// game scene additions, by game type
			{ "TargetSmashGameAdditions", typeof(TargetSmashGameSceneAdditions) }, { "SeasonGameAdditions", typeof(SeasonGameSceneAdditions) },
			{ "TutorialGameAdditions", typeof(TutorialGameSceneAdditions) }, { "VersusGameAdditions", typeof(VersusGameSceneAdditions) },
			{ "IceBlockSmashGameAdditions", typeof(IceBlockSmashGameSceneAdditions) }, { "SiegeGameAdditions", typeof(SiegeGameSceneAdditions) },
			{ "SharpShotGameAdditions", typeof(SharpShotGameSceneAdditions) }, { "HardestShotGameAdditions", null },
			{ "OnslaughtGameAdditions", null }, { "BottleBashGameAdditions", null }, { "BullseyeGameAdditions", null },
			// game scene screens (GameSceneController.QueueDeferred, the pause screen, trophies)
			{ "SeasonGamePauseScreen", typeof(PauseScreen) }, { "VersusGamePauseScreen", typeof(PauseScreen) },
			{ "SeasonGamePeriodPowerUpScreen", typeof(PeriodOneTwoOverScreen) }, { "VersusPeriodPowerUpScreen1", typeof(PeriodOneTwoOverScreen) },
			{ "VersusPeriodPowerUpScreen2", typeof(PeriodOneTwoOverScreen) }, { "SeasonGameEndScreen", typeof(SeasonGameOverScreen) },
			{ "VersusGameOverScreen", typeof(VersusGameOverScreen) }, { "BonusGameEndSinglePrize", typeof(BonusGameEndSinglePrizeDialog) },
			{ "DailySmashPrizeDialog", typeof(DailySmashPrizeDialog) }, { TrophyScreen.PrefabName, typeof(TrophyScreen) },
			// dialogs (ScenePrefabDialogMessage takes a Dialog; a plain message one is a DialogOld, or a DialogNew in the new UI)
			{ "WaitDialog", typeof(WaitDialog) }, { "ConfirmDialog", typeof(ConfirmDialog) }, { "Credits", typeof(CreditsDialog) },
			{ "DailySmashCurrentDayDialog", typeof(DailySmashStartDialog) }, { "DownloadResourcesDialog", typeof(DownloadResourcesDialog) },
			{ "MulliganDialog", typeof(MulliganDialog) }, { "StaminaDialogCanRefill", typeof(NoStaminaDialog) },
			{ "StaminaDialogCannotRefill", typeof(NoStaminaDialog) },
			{ "PlayRewardDialog", typeof(PlayRewardDialog) }, { "RedeemDialog", typeof(PromoRedemptionDialog) },
			{ "SignBackInDialog", typeof(SignInErrorDialog) }, { "StaminaTutorialDialog", typeof(StaminaTutorialDialog) },
			{ "1TeamPlayIntro", typeof(TeamPlayIntroDialog) }, { "2TeamPlayRules", typeof(TeamPlayIntroDialog) },
			{ "3TeamPlaySignup", typeof(TeamPlaySelectTeamDialog) }, { "TeamPlayJoinBonusDialog", typeof(TeamPlayJoinBonusDialog) },
			{ "TeamPlayNameChange", typeof(TeamPlayNameChangeDialog) }, { "TeamPlaySummary", typeof(TournamentSummaryDialog) },
			{ "TeamPlayInfo", typeof(TournamentTutorialDialog) }, { "tutorial_payout", typeof(TutorialPayoutDialog) },
			{ "BonusGameDialog", typeof(BonusGameDialog) }, { "NewConnectDialog", typeof(FacebookConnectWithFriendsDialog) },
			{ "NotEnoughDialogBasic", typeof(NotEnoughDialog) }, { "NotEnoughDialogPremium", typeof(NotEnoughDialog) },
			{ "SignInDialog", typeof(DialogOld) }, { "SwitchAccountDialog", typeof(DialogOld) }, { "ShopTutorialDialog", typeof(DialogOld) },
			{ "tutorial_coachintro", typeof(DialogOld) }, { "tutorial_consumables", typeof(DialogOld) }, { "tutorial_ladderintro", typeof(DialogOld) },
			{ "tutorial_bonusgames", typeof(DialogOld) }, { "tutorial_toughteams", typeof(DialogOld) },
			{ "tutorial_stanleycupplayoffs", typeof(DialogOld) }, { "tutorial_stanleycupfinal", typeof(DialogOld) },
			{ "tutorial_changeteams", typeof(DialogOld) }, { "teamplayForeshadow_coach_0", typeof(DialogOld) },
			{ "teamplayForeshadow_coach_2", typeof(DialogOld) }, { "teamplayForeshadow_coach_3", typeof(DialogOld) },
			{ "bonusgame_win", typeof(DialogOld) }, { "bonusgame_lose", typeof(DialogOld) },
		};

		static void RegisterPrefabs()
		{
			foreach (var p in Prefabs) Prefab(p.Key, p.Value);
			MessageDialogButtons();
			StoreScreens((StoreController)Prefab("Store", typeof(StoreController)));
			var logos = (TeamLogos)Prefab("CommonTeamResources", typeof(TeamLogos));
			logos.UILogos = new Sprite[Team.Teams.Length];
			for (int i = 0; i < logos.UILogos.Length; i++) logos.UILogos[i] = Blank<Sprite>("logo" + i);
			foreach (var team in Team.Teams)
			{
				Uniform(team.HomeUniformSceneName, true);   // the road uniforms come with the away-uniform bundle (ServerParts)
				((GoalieResourceScript)Prefab(team.GoalieSceneName, typeof(GoalieResourceScript))).GoaliePadsTexture = Blank<Texture2D>(team.GoalieSceneName);
				((HomeTeamArenaResourcesScript)Prefab(team.ArenaSceneName, typeof(HomeTeamArenaResourcesScript))).IceLogo = Blank<Texture2D>(team.ArenaSceneName);
			}
			// ScenePrefabLoader serves what asset bundles hold: the same prefabs, in a bundle of their own.
			var banner = EngineHost.CreatePrefab("TeamPlayPointsContributed");
			// each banner bursts in, sends its points to the team and tells the banner it may show the next
			banner.AddComponent<Animator>().runtimeAnimatorController = Clips(("pointscontributed", 2f, new[] { (0.2f, "PlayBurstParticle"), (1f, "PlayTransferParticle"), (1.9f, "AnimationFinished") }));
			Wire(banner.AddComponent<TeamPlayPointsContributedBanner>(), true);
			banner.AddComponent<Animator>();   // it plays "pointscontributed"
			ScenePrefabLoader.AddAssetBundle(new AssetBundle(banner, logos.gameObject));
			// the icons of the team-play trophies, one for each count of trophies won
			foreach (var trophy in new[] { "MVP", "LMVP", "Won" })
				for (int i = 0; i < 6; i++) ((ItemResources)Prefab("TrophyIcon" + trophy + i, typeof(ItemResources))).Icon = Blank<Sprite>(trophy + i);
		}

		/// <summary>The store tabs that the code opens (the tab of a store item is its first tag).</summary>
		static readonly string[] StoreTabs = { "puck", "stick", "bundle", "silverpucks", "goldshields", "stamina" };

		/// <summary>One screen for each store tab: its root object holding the tab's scroll view, and the tab's button.</summary>
		static void StoreScreens(StoreController store)
		{
			store.Screens = Array.ConvertAll(StoreTabs, tab =>
			{
				var root = Child(store.gameObject, tab, true).transform;
				if (tab == "stamina") StaminaScreen(store, root);
				return new StoreController.ScreenInfo
				{
					RootScreenObject = root.gameObject,
					ScrollView = Part<DynamicContentStoreScrollView>(root, "ScrollView", null, true),
					Tab = Part<StoreTabButton>(store, tab + "Tab", b => { b.Controller = store; b.TagToDisplay = tab; }, true),
				};
			});
		}

		/// <summary>
		/// The settings menu: a layout without and one with vibration, each switch a toggle button in each and the credits
		/// button, each telling the menu; its animator closes it.
		/// </summary>
		static GameObject SettingsPrefab()
		{
			var menu = (SettingsMenu)Prefab("Settings", typeof(SettingsMenu), false);
			menu.gameObject.AddComponent<Animator>().runtimeAnimatorController = Clips(("close", 0.4f, new[] { (0.35f, "CloseMenu") }));   // it closes, then removes itself
			menu.MenuVariations = new[] { Child(menu.gameObject, "Menu", true), Child(menu.gameObject, "MenuWithVibration", true) };
			Rebar.Ui.Button Switch(int layout, string name) => Part<Rebar.Ui.Button>(menu.MenuVariations[layout].transform, name, b => { b.Toggle = true; RelayClick(b, menu, "Toggle" + name); }, true);
			menu.SFX = new[] { Switch(0, "SFX"), Switch(1, "SFX") };
			menu.Music = new[] { Switch(0, "Music"), Switch(1, "Music") };
			menu.VO = new[] { Switch(0, "VO"), Switch(1, "VO") };
			menu.Vibration = new[] { null, Switch(1, "Vibration") };
			foreach (var layout in menu.MenuVariations) Part<Rebar.Ui.Button>(layout.transform, "Credits", b => RelayClick(b, menu, "ShowCredits"), true);
			return menu.gameObject;
		}

		/// <summary>
		/// The alert dialogs that Dialog.ShowAlert picks by the number of buttons (none, one, two), each button with its label
		/// and relaying its answer, named as LowMemoryIntegrationTest finds them (the one-button dialog and its confirm button).
		/// </summary>
		static GameObject[] AlertDialogs()
		{
			var prefabs = new GameObject[3];
			for (int n = 0; n < prefabs.Length; n++)
			{
				var dialog = (DialogOld)Prefab("genericdialog_" + n + "button", typeof(DialogOld), false);
				dialog.Buttons = new Rebar.Ui.NinePointButton[n];
				for (int i = 0; i < n; i++)
					dialog.Buttons[i] = Part<Rebar.Ui.NinePointButton>(dialog, n == 1 ? "button_confirm" : "Button" + i, b =>
					{
						Part<Rebar.Ui.TextBox>(b, "Label", null, true);
						RelayClick(b, dialog, i == 0 ? "Yes" : "No");   // ShowAlert labels the first with the yes answer, the second with the no
					}, true);
				prefabs[n] = dialog.gameObject;
			}
			return prefabs;
		}

		/// <summary>A prefab served by Resources.Load(name), with the component the code takes from it (if any), wired.</summary>
		static Component Prefab(string name, Type component, bool register = true)
		{
			var prefab = EngineHost.CreatePrefab(name);
			if (register) EngineHost.RegisterAsset(name, prefab);
			if (component is null) return null;
			var outer = (current, currentAsset);
			var c = Add(prefab, component, true);
			Wire(c, true);
			(current, currentAsset) = outer;
			return c;
		}

		/// <summary>Count parts holding a T, named name0, name1...</summary>
		static T[] Parts<T>(Component owner, string name, int count, bool asset) where T : Component
		{
			var parts = new T[count];
			for (int i = 0; i < count; i++) parts[i] = Part<T>(owner, name + i, null, asset);
			return parts;
		}

		/// <summary>The arena's measures (the goal's place and size), as the game scene's ArenaConstants holds them.</summary>
		static ArenaConstants Arena() => EngineHost.CreatePrefab("Arena").AddComponent<ArenaConstants>();

		/// <summary>The goalie in the goal mouth, and the points of his left foot, crotch and right foot (the gap between his legs).</summary>
		static GameObject Goalie(Transform root, bool asset, out TargetSmashPuckAnalyzer.TestPoint[] legs)
		{
			var goalie = Child(root.gameObject, "Goalie", asset);
			goalie.transform.localPosition = Arena().GoalLocation + new Vector3(0.4f, 0f, 0f);
			legs = Array.ConvertAll(new[] { new Vector3(0f, 0f, -0.35f), new Vector3(0f, 0.45f, 0f), new Vector3(0f, 0f, 0.35f) }, p =>
			{
				var point = Child(goalie, "Leg", asset).transform;
				point.localPosition = p;
				return new TargetSmashPuckAnalyzer.TestPoint { Transform = point };
			});
			GoaliePads(goalie, asset);
			return goalie;
		}

		static T Blank<T>(string name) where T : Object
		{
			return (T)Make(typeof(T), name, null, true, 0);
		}

		// ---- wiring, as a scene file does it ----

		const int WireDepth = 2;
		/// <summary>The components that a component, or the code holding it, takes from its object with GetComponent (a scene object carries them).</summary>
		static readonly Dictionary<Type, Type[]> Companions = new Dictionary<Type, Type[]>
		{
			{ typeof(Rebar.Ui.NinePoint), new[] { typeof(MeshFilter), typeof(MeshRenderer) } },
			{ typeof(Rebar.Ui.ScrollController), new[] { typeof(Rebar.Ui.SizeBehavior), typeof(Rebar.Ui.ControlLayer) } },   // a control the touch dispatcher hits ranks by its layer
			{ typeof(LockerRoomPlayerController), new[] { typeof(Rebar.Ui.ScrollController), typeof(Rebar.Ui.SizeBehavior), typeof(Rebar.Ui.ControlLayer) } },
			{ typeof(LadderController), new[] { typeof(Rebar.Ui.ActionRunner) } },
			{ typeof(Rebar.Ui.EditText), new[] { typeof(Rebar.Ui.TextBox) } },
			{ typeof(TeamSelector), new[] { typeof(Rebar.Ui.ScrollController), typeof(Rebar.Ui.SizeBehavior), typeof(Rebar.Ui.ControlLayer) } },
			{ typeof(CameraController), new[] { typeof(Camera), typeof(Animator), typeof(AudioListener) } },
			{ typeof(IndicatorSprite), new[] { typeof(SpriteRenderer) } },
			{ typeof(DefenderController), new[] { typeof(Animator) } },
			{ typeof(CountdownController), new[] { typeof(Animator) } },   // a game pause freezes the countdown's animator
			{ typeof(Rebar.Sauron.InboxMessageDisplayer), new[] { typeof(Rebar.Ui.SizeBehavior) } },   // the inbox lays a message out by its size
			{ typeof(TargetDisplayer), new[] { typeof(BoxCollider) } },   // the puck hits it
		};
		/// <summary>
		/// The controller of the scene being built, or of the prefab being built that carries one (an asset): references
		/// of its type in the same scene or prefab point to it.
		/// </summary>
		static SceneController current;
		static bool currentAsset;
		/// <summary>Fields a scene file leaves empty: what they would name comes with a prefab.</summary>
		static readonly HashSet<(Type, string)> Empty = new HashSet<(Type, string)>
		{
			(typeof(GameSceneController), nameof(GameSceneController.GoalTargetDisplayer)),   // the target smash additions show the targets
			(typeof(TargetDisplayer), nameof(TargetDisplayer.Additions)),   // the sharp shot additions give it to the targets they spawn
		};

		/// <summary>What a scene file gives a component of these types beyond what Wire guesses (done before it is wired).</summary>
		static readonly Dictionary<Type, Action<Component, bool>> Setups = new Dictionary<Type, Action<Component, bool>>
		{
			// each team's page is a copy of the prototype showing the team's logo
			{ typeof(TeamSelector), (c, asset) => ((TeamSelector)c).Prototype = Child(c.gameObject, "Prototype", asset).AddComponent<SpriteRenderer>().gameObject },
			// the cells of a store tab are copies of its store item prototype
			// the inbox's messages are laid out in its container
			// and each shows in a copy of a placeholder (loading or not, with an action or not) that holds its displayer
			{ typeof(Rebar.Sauron.InboxDisplayer), (c, asset) =>
			{
				var inbox = (Rebar.Sauron.InboxDisplayer)c;
				inbox.MessageContainer = Part<Rebar.Ui.SizeBehavior>(c, "MessageContainer", null, asset).gameObject;
				GameObject Placeholder(string name) => Prefab(name, typeof(Rebar.Sauron.InboxMessageDisplayer), false).gameObject;
				inbox.LoadingNoActionPrefab = Placeholder("LoadingNoAction");
				inbox.LoadingActionPrefab = Placeholder("LoadingAction");
				inbox.NoActionPrefab = Placeholder("NoAction");
				inbox.ActionPrefab = Placeholder("Action");
				// the push switch: a toggle telling the inbox
				inbox.PushNotifications = Part<Rebar.Ui.Button>(c, "PushNotifications", b => { b.Toggle = true; RelayClick(b, c, "TogglePushNotifications"); }, asset);
			} },
			{ typeof(DynamicContentStoreScrollView), (c, asset) => ((DynamicContentScrollView)c).DefaultPrototypeContentItem = Part<SimpleDynamicStoreItem>(c, "Item", null, asset) },
			// the target smash additions: the goalie, whose feet and legs the puck analyzer knows, the scoreboard, and the targets in the goal
			{ typeof(TargetSmashGameSceneAdditions), (c, asset) =>
			{
				var additions = (TargetSmashGameSceneAdditions)c;
				additions.Root3D = Child(c.gameObject, "Root3D", asset).transform;
				additions.Goalie = Goalie(additions.Root3D, asset, out var legs);
				additions.PuckAnalyzer = Part<TargetSmashPuckAnalyzer>(additions, "PuckAnalyzer", a =>
				{
					a.Goalie = additions.Goalie;
					a.GoalieLeftFoot = legs[0];
					a.GoalieRightFoot = legs[2];
					a.GoalieLegLoop = legs;
				}, asset);
				additions.ScoreBoardTransform = Part<Rebar.Ui.SizeBehavior>(additions, "ScoreBoard", null, asset).transform;
				Part<GoalTargetDisplayer>(additions.Root3D, "GoalTargetDisplayer", null, asset);
				// the HUD's pause button opens the pause screen; it hides while the screen shows, and in the tutorial
				additions.UiRoot = Child(c.gameObject, "UiRoot", asset).transform;   // its objects go to the scene's UI root
				var pause = Part<Rebar.Ui.Button>(additions.UiRoot, "button_pause", null, asset);
				additions.PauseScreenController = Part<PauseScreenController>(additions, "PauseScreenController", p => p.PauseButton = pause.gameObject, asset);
				RelayClick(pause, additions.PauseScreenController, nameof(PauseScreenController.ShowPauseScreen));
			} },
			// a target prefab for each target style (by its value), and the pop-up of a goal; a target's score pops up over it
			{ typeof(GoalTargetDisplayer), (c, asset) =>
			{
				var displayer = (GoalTargetDisplayer)c;
				displayer.TargetPrefabs = Array.ConvertAll((TargetStyle[])Enum.GetValues(typeof(TargetStyle)), s => Prefab(s + "Target", typeof(TargetBehavior), false).gameObject);
				displayer.GoalEffectPrefab = Prefab("GoalEffect", typeof(TargetTextEffect), false).gameObject;
			} },
			{ typeof(TargetBehavior), (c, asset) =>
			{
				((TargetBehavior)c).ScoreEffectPrefab = Prefab("ScoreEffect", typeof(TargetTextEffect), false).gameObject;
				c.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.1f, 0.4f, 0.4f);   // the puck hits it
			} },
			// the games without a goal ("only targets score") judge no shot: their analyzer follows the puck, the shooter's finish ends a shot
			{ typeof(SiegeGameSceneAdditions), (c, asset) =>
			{
				((SiegeGameSceneAdditions)c).PuckAnalyzer = Part<DailySmashPuckAnalyzer>(c, "PuckAnalyzer", null, asset);
				SiegeParts((SiegeGameSceneAdditions)c, asset);
			} },
			{ typeof(IceBlockSmashGameSceneAdditions), (c, asset) =>
			{
				((IceBlockSmashGameSceneAdditions)c).PuckAnalyzer = Part<DailySmashPuckAnalyzer>(c, "PuckAnalyzer", null, asset);
				IceBlockSmashParts((IceBlockSmashGameSceneAdditions)c, asset);
			} },
			// the sharp shot spawns targets of two kinds in turn (never the same kind twice); a target's score pops up where it is hit
			{ typeof(SharpShotGameSceneAdditions), (c, asset) =>
			{
				var additions = (SharpShotGameSceneAdditions)c;
				additions.PuckAnalyzer = Part<DailySmashPuckAnalyzer>(c, "PuckAnalyzer", null, asset);
				additions.TargetPrefabs = Array.ConvertAll(new[] { "SharpShotTarget0", "SharpShotTarget1" }, name => Prefab(name, typeof(TargetDisplayer), false).gameObject);
				SharpShotParts(additions, asset);
			} },
			{ typeof(TargetDisplayer), (c, asset) => ((TargetDisplayer)c).ScoreEffectPrefab = Prefab("ScoreEffect", typeof(TargetTextEffect), false).gameObject },
			// the days of a streak's week and the day's three smashes, each lit or not
			{ typeof(DailySmashStartDialog), (c, asset) =>
			{
				var dialog = (DailySmashStartDialog)c;
				dialog.Indicators = Parts<IndicatorSprite>(dialog, "Day", 7, asset);
				dialog.SmashesLeftIndicators = Parts<IndicatorSprite>(dialog, "SmashLeft", 3, asset);
			} },
			{ typeof(IndicatorSprite), (c, asset) => ((IndicatorSprite)c).States = new[] { Blank<Sprite>("Off"), Blank<Sprite>("On") } },
			// a sprite naming each period; the puck's and the stick's power-up: its picker, buttons (each opens the picker) and icon
			{ typeof(PeriodOneTwoOverScreen), (c, asset) =>
			{
				var screen = (PeriodOneTwoOverScreen)c;
				screen.PeriodSprites = new[] { Blank<Sprite>("Period1"), Blank<Sprite>("Period2"), Blank<Sprite>("Period3") };
				screen.PowerupItems = Array.ConvertAll(new[] { "Puck", "Stick" }, item => new PeriodOneTwoOverScreen.PowerupUI
				{
					PickerPrefab = Prefab(item + "Picker", typeof(PowerupScreenPickerScreen), false).gameObject,
					SelectButton = MenuButton<Rebar.Ui.SpriteButton>(screen, "Select" + item, screen, "Pick" + item, asset).gameObject,
					ReselectButton = MenuButton<Rebar.Ui.Button>(screen, "Reselect" + item, screen, "Pick" + item, asset).gameObject,
					SelectedIcon = Part<SpriteRenderer>(screen, item + "Icon", null, asset),
				});
			} },
			// the pause screen: both teams' logos and scores (three periods and the total), a sprite naming each period, a background for each side shooting
			{ typeof(PauseScreen), (c, asset) =>
			{
				var screen = (PauseScreen)c;
				screen.Logos = Parts<SpriteRenderer>(screen, "Logo", 2, asset);
				screen.AwayPlayerScores = Parts<Rebar.Ui.TextBox>(screen, "AwayScore", 4, asset);
				screen.HomePlayerScores = Parts<Rebar.Ui.TextBox>(screen, "HomeScore", 4, asset);
				screen.PeriodSprites = new[] { Blank<Sprite>("Period1"), Blank<Sprite>("Period2"), Blank<Sprite>("Period3") };
				screen.Backgrounds = new[] { Blank<Sprite>("Away"), Blank<Sprite>("Home") };
				// its panel, with the button that resumes the game, the forfeit (it asks first) and the game services' buttons
				var panel = Child(screen.gameObject, "pausescreen", asset).transform;
				RelayClick(Part<Rebar.Ui.Button>(panel, "button_resume", null, asset), screen, nameof(PauseScreen.HidePauseScreen));
				MenuButton<Rebar.Ui.Button>(panel, "button_forfeit", screen, nameof(PauseScreen.GotoMainMenu), asset);
				foreach (var handler in new[] { nameof(PauseScreen.Achievements), nameof(PauseScreen.Quests), nameof(PauseScreen.Leaderboards) })
					MenuButton<Rebar.Ui.Button>(panel, "button_" + handler.ToLowerInvariant(), screen, handler, asset);
			} },
			// the bonus game dialog's spinner tells it when it stops
			{ typeof(BonusGameDialog), (c, asset) =>
			{
				((BonusGameDialog)c).Spinner = Part<BonusGameSpinScroller>(c, "Spinner", s => s.Dialog = (BonusGameDialog)c, asset);
				((BonusGameDialog)c).Buttons = new[] { UiButton(c, "Play", c, nameof(BonusGameDialog.Yes), asset) };   // it starts the game picked
			} },
			// the bonus game's end dialog looks as its prize and its outcome ask
			{ typeof(BonusGameEndSinglePrizeDialog), (c, asset) =>
			{
				var dialog = (BonusGameEndSinglePrizeDialog)c;
				dialog.PrizeAspects = Aspects<BonusGameEndSinglePrizeDialog.PrizeAspect, Prize.Type>(dialog, null, asset);
				dialog.DialogAspects = Aspects<BonusGameEndSinglePrizeDialog.DialogAspect, BonusGameEndSinglePrizeDialog.Situation>(dialog, null, asset);
			} },
			// a leaderboard's rows look as the content shown asks
			{ typeof(TeamPlayLeaderboardController), (c, asset) => ((TeamPlayLeaderboardController)c).Aspects = Aspects<TeamPlayLeaderboardController.LeaderboardAspect, TeamPlayContentScreen.Type>(c) },
			// the friends header shows with the friend rankings only (inactive in the scene until then)
			{ typeof(TournamentLeaderboardController), (c, asset) =>
			{
				var board = (TournamentLeaderboardController)c;
				var header = Child(board.gameObject, "FriendsHeader", asset);
				header.SetActive(false);
				board.FriendsHeader = (TournamentFriendsHeaderController)Add(header, typeof(TournamentFriendsHeaderController), asset);
				Fill(board.FriendsHeader, header, asset, WireDepth - 1);
				board.Aspects = Aspects<TournamentLeaderboardController.LeaderboardAspect, TournamentContentScreen.Type>(board);
				foreach (var aspect in board.Aspects)
					if (aspect.WhenToDisplay == TournamentContentScreen.Type.FriendRankings) aspect.ShowWhenUsed = new[] { header };
					else aspect.HideWhenUsed = new[] { header };
			} },
		};

		/// <summary>Adds a component of the type with its companions and its setup.</summary>
		static Component Add(GameObject go, Type type, bool asset)
		{
			var c = go.AddComponent(type);
			AddCompanions(go, type);
			if (asset && c is SceneController own) (current, currentAsset) = (own, true);   // a prefab's controller (Prefab restores the scene's)
			if (Setups.TryGetValue(type, out var setup)) setup(c, asset);
			return c;
		}

		static void AddCompanions(GameObject go, Type type)
		{
			for (var t = type; t != null; t = t.BaseType)
				if (Companions.TryGetValue(t, out var more))
					foreach (var m in more) if (go.GetComponent(m) == null) go.AddComponent(m);
		}
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		static GameObject Child(GameObject parent, string name, bool asset)
		{
			var go = asset ? EngineHost.CreatePrefab(name) : new GameObject(name);
			go.transform.SetParent(parent.transform, false);
			return go;
		}

		/// <summary>
		/// Does for a component what Unity's serializer does for one in a scene: each field that Unity serializes
		/// (public or [SerializeField]) and that is still unset gets a value. A GameObject, Transform or concrete
		/// component type gets a new child object named after the field (a scene controller is never made twice);
		/// a sprite, texture, clip or physic material a blank placeholder; a string ""; an array or list an empty
		/// one; a [Serializable] class a new instance, filled in turn. New components are wired in turn, down to
		/// WireDepth. Text assets stay unset: they are data the build does not have.
		/// </summary>
		public static void Wire(Component component, bool asset)
		{
			Fill(component, component.gameObject, asset, WireDepth);
		}

		static void Fill(object target, GameObject owner, bool asset, int depth)
		{
			for (var t = target.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			{
				if ((t.Namespace ?? "").StartsWith("UnityEngine", StringComparison.Ordinal)) continue;
				foreach (var f in t.GetFields(Fields))
				{
					if (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || Empty.Contains((t, f.Name))) continue;
					object value = f.GetValue(target);
					if (value is Object o ? o != null : value != null) continue;
					value = Make(f.FieldType, f.Name, owner, asset, depth);
					if (value != null) f.SetValue(target, value);
				}
			}
		}

		/// <summary>Physic materials are assets: a scene and a prefab that name the same one share it (the puck tells what it touched by its material).</summary>
		static readonly Dictionary<string, PhysicMaterial> PhysicMaterials = new Dictionary<string, PhysicMaterial>();

		static object Make(Type type, string name, GameObject owner, bool asset, int depth)
		{
			if (type == typeof(string)) return "";
			if (type.IsArray) return type.GetArrayRank() == 1 ? Array.CreateInstance(type.GetElementType(), 0) : null;
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
			if (type == typeof(Sprite)) return Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f), 100f);
			if (type == typeof(Texture2D) || type == typeof(Texture)) return new Texture2D(1, 1);
			if (type == typeof(AudioClip)) return AudioClip.Create(name, 1, 1, 44100, false);
			if (type == typeof(PhysicMaterial)) return PhysicMaterials.TryGetValue(name, out var m) && m != null ? m : PhysicMaterials[name] = new PhysicMaterial { name = name };
			if (type == typeof(Material)) return new Material(Shader.Find("Standard")) { name = name };
			if (type == typeof(Font)) return new Font { name = name };
			if (typeof(SceneController).IsAssignableFrom(type)) return asset == currentAsset && type.IsInstanceOfType(current) ? current : null;
			if (depth <= 0 || type.IsAbstract) return null;
			if (type == typeof(GameObject)) return Child(owner, name, asset);
			if (type == typeof(Transform)) return Child(owner, name, asset).transform;
			if (typeof(Component).IsAssignableFrom(type))
			{
				var c = Add(Child(owner, name, asset), type, asset);
				Fill(c, c.gameObject, asset, depth - 1);
				return c;
			}
			if (typeof(Object).IsAssignableFrom(type) || typeof(Delegate).IsAssignableFrom(type) || !type.IsClass
				|| !type.IsDefined(typeof(SerializableAttribute), false) || type.GetConstructor(Type.EmptyTypes) is null) return null;
			var obj = Activator.CreateInstance(type);
			Fill(obj, owner, asset, depth - 1);
			return obj;
		}
	}
}
