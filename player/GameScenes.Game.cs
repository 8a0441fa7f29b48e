// The game scene's parts (every game mode): what the scene file and the prefabs of GameScene hold beyond the
// controller: the clips whose animation events drive the camera intro and the countdown, the puck's contacts, the
// tutorial modules and dialogs, the game modes' additions, and the screens between and after periods with their buttons.
using System;
using UnityEngine;

namespace PlayerHost
{
	public static partial class GameScenes
	{
		/// <summary>The goalie pads' material, shared by the game scene and the goalie in its additions (an asset both name).</summary>
		static PhysicMaterial goaliePadMaterial;

		static partial void GameParts()
		{
			goaliePadMaterial = new PhysicMaterial { name = "GoaliePad" };
			// the camera's intro tells the scene when it has flown in; the countdown counts three, says "go" and starts the period
			Setups[typeof(CameraController)] = (c, asset) => c.GetComponent<Animator>().runtimeAnimatorController = CameraIntro();
			Setups[typeof(CountdownController)] = (c, asset) => c.GetComponent<Animator>().runtimeAnimatorController = Clips(("countdown", 3.5f,
				new[] { (0f, "PlayCount"), (0f, "PlayFire"), (1f, "PlayCount"), (2f, "PlayCount"), (3f, "PlayGo"), (3.4f, "CountdownFinished") }));

			// the season game's tutorial screen shows the tutorial dialog that the season game loads for the first target,
			// stick or defender of a kind; a level-up screen for each level gained
			Prefabs["SeasonGameTutorialDialog"] = typeof(SeasonGameTutorialDialog);
			Prefabs["SeasonGameLevelUpScreen"] = typeof(SeasonGameLevelUpScreen);
			foreach (var tutorial in new[] { "Defender", "DefenderStick", "ShieldTarget", "ShieldStick", "Goalie", "GoalieStick", "Waterbottle",
				"WaterbottleStick", "CurrencyTarget", "CurrencyStick", "TimeTarget", "NegativeTarget", "NegativeStick", "NegativeTimeTarget",
				"FreezeTargetsStick", "IceTarget", "ArmorTarget", "PowerStick" })
				Prefabs[tutorial + "TutorialDialog"] = typeof(TutorialDialogResources);

			Companions[typeof(Rebar.Ui.TouchDispatcher)] = new[] { typeof(Camera) };   // it scales touches by its camera
			Setups[typeof(Rebar.Ui.TouchDispatcher)] = (c, asset) =>
			{
				c.GetComponent<Camera>().orthographic = true;
				// the sorting layers it ranks the controls it hits by (the shooting controls are in the default one)
				c.GetType().GetField("sortingLayerNames", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(c, new[] { "Default" });
			};
			Companions[typeof(GameControlsShoot)] = new[] { typeof(Rebar.Ui.ControlLayer) };
			// the shooter's ragdoll: its root bone is kinematic while the shooter is animated (nothing makes him fall)
			Setups[typeof(PlayerController)] = (c, asset) => (((PlayerController)c).RootRigidbody = Child(c.gameObject, "RootRigidbody", asset).AddComponent<Rigidbody>()).isKinematic = true;

			// the tutorial's modules, shown in turn (each prefab inactive until shown): any shot, a wrist shot, a slap shot,
			// three targets hit, a streak of three goals, then practice until the clock runs out (five shots hide its hint)
			var modules = new[] { typeof(AnyShotTutorialModule), typeof(WristShotTutorialModule), typeof(SlapShotTutorialModule),
				typeof(HitTargetTutorialModule), typeof(StreakTutorialModule), typeof(PracticeTutorialModule) };
			foreach (var module in modules) Prefabs[module.Name] = module;
			Setups[typeof(TutorialGameSceneAdditions)] = (c, asset) =>
			{
				((TutorialGameSceneAdditions)c).ModuleNames = Array.ConvertAll(modules, m => m.Name);
				((TutorialGameSceneAdditions)c).ShowModuleUnconditionally = true;   // they are the tutorial: no "seen" flag skips one
			};
			foreach (var module in modules) Setups[module] = (c, asset) => c.gameObject.SetActive(false);
			Setups[typeof(HitTargetTutorialModule)] = (c, asset) =>
			{
				var module = (HitTargetTutorialModule)c;
				module.gameObject.SetActive(false);   // as each module
				module.TargetPositions = module.HandPositions = new[] { new Vector2(-0.5f, 0.6f), new Vector2(0.5f, 0.6f), new Vector2(0f, 0.9f) };
				module.HandAnimatorStateOrder = new[] { "Left", "Right", "Top" };
			};
			Setups[typeof(StreakTutorialModule)] = (c, asset) =>
			{
				var module = (StreakTutorialModule)c;
				module.gameObject.SetActive(false);
				module.StreakGoal = 3;
				module.PerShotDialogs = Array.ConvertAll(new int[3], i => Child(c.gameObject, "Streak", asset));
			};
			Setups[typeof(PracticeTutorialModule)] = (c, asset) =>
			{
				c.gameObject.SetActive(false);
				((PracticeTutorialModule)c).shotGoal = 5;
			};

			// the bonus game spinner: an icon, name and description for each bonus game; five icons in its strip; its spin
			// plays as it shows and tells the dialog when it stops
			Companions[typeof(BonusGameSpinScroller)] = new[] { typeof(Animator) };
			Setups[typeof(BonusGameSpinScroller)] = (c, asset) =>
			{
				var spinner = (BonusGameSpinScroller)c;
				spinner.Info = Array.ConvertAll((BonusGame.Kind[])Enum.GetValues(typeof(BonusGame.Kind)), kind => new BonusGameSpinScroller.BonusGameInfo
				{
					Icon = Blank<Sprite>(kind.ToString()), Name = kind.ToString(), Description = "",
				});
				spinner.scrollable = Part<ScrollableGameObjectTransformChildren>(spinner, "Strip", null, asset);
				spinner.Displayers = Parts<SpriteRenderer>(spinner.scrollable, "Icon", 5, asset);
				var spin = Clips(("spin", 3f, new[] { (2.9f, "GameSelected") }));
				spin.entryState = "spin";
				c.GetComponent<Animator>().runtimeAnimatorController = spin;
			};
			// the screens of the game's breaks go on by their buttons: the VS screen's (in the season additions, named as
			// LowMemoryIntegrationTest finds it), the period-over screens' play buttons (the power-up screen's back closes its
			// picker or its hint first), the end screen's next, and the next of the level-up, trophy and tutorial screens
			Setups[typeof(SeasonGameSceneAdditions)] = (c, asset) =>
			{
				var additions = (SeasonGameSceneAdditions)c;
				additions.UiRoot = Child(c.gameObject, "UiRoot", asset).transform;   // its objects go to the scene's UI root
				additions.VsScreen = Part<VsScreen>(additions.UiRoot, "vs_screen", s => MenuButton<Rebar.Ui.Button>(s, "button_smash", s, nameof(VsScreen.Continue), asset), asset);
				additions.VsScreen.gameObject.SetActive(false);   // the game's queue shows it
			};
			Setups[typeof(PeriodOverScreen)] = PlayButtons;
			// the versus end screen's rematch goes on as its next does, and the game after it is a new one of the same two players
			Setups[typeof(VersusGameOverScreen)] = (c, asset) =>
			{
				PlayButtons(c, asset);
				MenuButton<Rebar.Ui.Button>(c, "button_rematch", c, nameof(VersusGameOverScreen.Rematch), asset);
			};
			AlsoSetup(typeof(PeriodOneTwoOverScreen), (c, asset) =>
			{
				PlayButtons(c, asset);
				MenuButton<Rebar.Ui.Button>(c, "button_back", c, nameof(PeriodOneTwoOverScreen.NavigateBack), asset);
			});
			Setups[typeof(SeasonGameOverScreen)] = (c, asset) => MenuButton<Rebar.Ui.Button>(c, "button_next", c, nameof(SeasonGameOverScreen.Next), asset);
			foreach (var screen in new[] { typeof(SeasonGameLevelUpScreen), typeof(TrophyScreen), typeof(SeasonGameTutorialDialog) })
				Setups[screen] = (c, asset) => MenuButton<Rebar.Ui.Button>(c, "button_next", c, nameof(GameSceneDialogScreen.Continue), asset);
			// the power-up picker uses the item on its page, or closes
			Setups[typeof(PowerupScreenPickerScreen)] = (c, asset) =>
			{
				MenuButton<Rebar.Ui.Button>(c, "button_use", c, nameof(PowerupScreenPickerScreen.Use), asset);
				MenuButton<Rebar.Ui.Button>(c, "button_close", c, nameof(PowerupScreenPickerScreen.Close), asset);
			};
			Setups[typeof(DailySmashPrizeDialog)] = (c, asset) =>
			{
				var dialog = (DailySmashPrizeDialog)c;
				dialog.slots = Array.ConvertAll(new int[10], i => Child(dialog.gameObject, "Slot", asset).transform);
				dialog.RemainingTriesIndicators = Parts<SpriteRenderer>(dialog, "TryLeft", 3, asset);
				dialog.PrizeDisplayerPrototype = Part<DailySmashPrizeDialogPrizeDisplayer>(dialog, "PrizePrototype", d =>
					d.Aspects = Aspects<DailySmashPrizeDialogPrizeDisplayer.DailySmashPrizeAspect, Prize.Type>(d, null, asset), asset);
				dialog.PrizeDisplayerPrototype.gameObject.SetActive(false);   // its copies show
				foreach (var aspect in dialog.PrizeDisplayerPrototype.Aspects)   // each prize type shows its own objects
				{
					aspect.ShowWhenUsed = new[] { aspect.QuantityText.transform.parent.gameObject };
					aspect.ShowWhenUsed[0].SetActive(false);
				}
				// smash again (after a video, or paid in pucks), a bonus game's next, and the button that closes it
				dialog.SmashAgain = MenuButton<Rebar.Ui.Button>(dialog, "SmashAgain", dialog, nameof(DailySmashPrizeDialog.Resmash), asset).gameObject;
				dialog.BonusGameNext = MenuButton<Rebar.Ui.Button>(dialog, "BonusGameNext", dialog, nameof(DailySmashPrizeDialog.Continue), asset).gameObject;
				MenuButton<Rebar.Ui.Button>(dialog, "button_close", dialog, nameof(DailySmashPrizeDialog.Continue), asset);
			};
		}

		/// <summary>A period-over screen's play buttons (the middle one, or the right one beside the replay button) go on; the replay button shows the replay.</summary>
		static void PlayButtons(Component c, bool asset)
		{
			var screen = (PeriodOverScreen)c;
			screen.MiddlePlayButton = MenuButton<Rebar.Ui.Button>(screen, "button_next", screen, nameof(PeriodOverScreen.Continue), asset).gameObject;
			screen.RightSidePlayButton = MenuButton<Rebar.Ui.Button>(screen, "button_next", screen, nameof(PeriodOverScreen.Continue), asset).gameObject;
			screen.ReplayButton = MenuButton<Rebar.Ui.Button>(screen, "button_replay", screen, nameof(PeriodOverScreen.ShowReplay), asset).gameObject;
		}

		/// <summary>
		/// A layout of ice blocks (each a body with a box collider, the four models it breaks through and a prize model
		/// for each prize type), placed before the goal; the daily smash's blocks take the game's blocks by index.
		/// </summary>
		static GameObject IceBlocks(Component owner, string name, IceBlockDebrisDisplayer debris, int count, Func<int, Vector3> place, bool asset, bool daily)
		{
			var layout = Child(owner.gameObject, name, asset);
			layout.transform.localPosition = Arena().GoalLocation + new Vector3(1.5f, 0f, 0f);
			var models = Array.ConvertAll(new int[4], i => EngineHost.CreatePrefab("IceBlockModel"));
			var prizes = Array.ConvertAll((Prize.Type[])Enum.GetValues(typeof(Prize.Type)), t => Prefab("IceBlockPrize" + t, typeof(DailySmashPrizeDisplayer), false).gameObject);
			for (int i = 0; i < count; i++)
			{
				var go = Child(layout, "IceBlock" + i, asset);
				go.transform.localPosition = place(i);
				go.AddComponent<Rigidbody>();
				go.AddComponent<BoxCollider>().size = new Vector3(0.564f, 0.35f, 0.6f);
				var block = daily ? go.AddComponent<DailySmashIceBlockDisplayer>() : go.AddComponent<IceBlockDisplayer>();
				if (block is DailySmashIceBlockDisplayer dailyBlock) dailyBlock.Index = i;
				block.DebrisDisplayer = debris;
				block.IceBlockPrefabs = models;
				block.PrizePrefabs = prizes;
				Fill(block, go, asset, WireDepth - 1);
			}
			return layout;
		}

		/// <summary>The sharp shot's own camera intro; two kinds of target (1 and 2 points: twenty win); the score shown in three digits.</summary>
		static void SharpShotParts(SharpShotGameSceneAdditions additions, bool asset)
		{
			additions.CameraAnimationController = CameraIntro();
			for (int i = 0; i < additions.TargetPrefabs.Length; i++) additions.TargetPrefabs[i].GetComponent<TargetDisplayer>().BaseScore = i + 1;
			Part<SharpShotUpdateHud>(additions, "ScoreHud", hud =>
			{
				hud.Controller = additions;
				hud.ScoreCounter = Part<CharacterArrayTextField>(hud, "ScoreCounter", f => f.Characters = Parts<Rebar.Ui.TextBox>(f, "Digit", 3, asset), asset).gameObject;
			}, asset);
		}

		/// <summary>The daily smash's two layouts of its ten ice blocks in front of the goal (one is picked).</summary>
		static void IceBlockSmashParts(IceBlockSmashGameSceneAdditions additions, bool asset)
		{
			additions.IceBlockDebrisDisplayer = Part<IceBlockDebrisDisplayer>(additions, "Debris", null, asset);
			additions.IceBlockConfigurations = new[]
			{
				IceBlocks(additions, "Layout0", additions.IceBlockDebrisDisplayer, 10, i => new Vector3(0f, 0.2f + 0.4f * (i / 5), 0.7f * (i % 5 - 2)), asset, true),
				IceBlocks(additions, "Layout1", additions.IceBlockDebrisDisplayer, 10, i => new Vector3(0.7f * (i / 5), 0.2f, 0.7f * (i % 5 - 2)), asset, true),
			};
		}

		/// <summary>
		/// The siege: the treasure chest in the goal mouth (the puck opens it) behind a wall of ice blocks, in one of two
		/// layouts that the picker chooses from.
		/// </summary>
		static void SiegeParts(SiegeGameSceneAdditions additions, bool asset)
		{
			var debris = Part<IceBlockDebrisDisplayer>(additions, "Debris", null, asset);
			Part<SiegeGameConfigurationPicker>(additions, "Layouts", picker => picker.Configurations = new[]
			{
				IceBlocks(picker, "Wall", debris, 6, i => new Vector3(0f, 0.2f + 0.4f * (i / 3), 0.7f * (i % 3 - 1)), asset, false),
				IceBlocks(picker, "Scattered", debris, 6, i => new Vector3(0.8f * (i % 2), 0.2f, 0.7f * (i / 2 - 1) + 0.35f * (i % 2)), asset, false),
			}, asset);
			// after the layouts: the chest finds the blocks of the one picked
			var chest = Part<SiegeTreasureChestDisplayer>(additions, "TreasureChest", null, asset);
			chest.transform.localPosition = Arena().GoalLocation + new Vector3(0f, 0.3f, 0f);
			chest.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.6f, 0.6f, 1.2f);
		}

		/// <summary>The goalie's two leg pads, either side of the gap between his legs: the puck bounces off them.</summary>
		static void GoaliePads(GameObject goalie, bool asset)
		{
			foreach (float z in new[] { -0.35f, 0.35f })
			{
				var pad = Child(goalie, "Pad", asset).AddComponent<BoxCollider>();
				pad.transform.localPosition = new Vector3(0f, 0.4f, z);
				pad.size = new Vector3(0.3f, 0.8f, 0.3f);
				pad.sharedMaterial = goaliePadMaterial;
			}
		}

		/// <summary>
		/// The rink's colliders, of the scene's physic materials: the ice (its top at y 0), the boards round it (a rink 26 m
		/// wide, its ends at the back walls) and the goal on its line: two posts and a crossbar round the mouth and the net
		/// a metre behind, under GoalColliders (the games without a goal turn them off).
		/// </summary>
		static void Rink(GameSceneController c)
		{
			var arena = Arena();
			float length = -arena.BackWallX, width = 13f, height = arena.BackWallHeight, mouth = arena.GoalSize.x / 2, bar = arena.GoalSize.y, pipe = 0.06f;
			Vector3 goal = arena.GoalLocation;
			c.Ice = Child(c.gameObject, "Ice", false);
			Box(c.Ice, "Ice", new Vector3(0f, -0.5f, 0f), new Vector3(2 * length, 1f, 2 * width), "IceMaterial");
			var boards = Child(c.gameObject, "Boards", false);
			c.GoalColliders = Child(c.gameObject, "GoalColliders", false);
			foreach (float side in new[] { -1f, 1f })
			{
				Box(boards, "EndBoards", new Vector3(side * (length + 0.5f), height / 2, 0f), new Vector3(1f, height, 2 * width + 2f), "WallMaterial");
				Box(boards, "SideBoards", new Vector3(0f, height / 2, side * (width + 0.5f)), new Vector3(2 * length, height, 1f), "WallMaterial");
				Box(c.GoalColliders, "Post", goal + new Vector3(0f, (bar + pipe) / 2, side * (mouth + pipe / 2)), new Vector3(pipe, bar + pipe, pipe), "PipeMaterial");
			}
			Box(c.GoalColliders, "Crossbar", goal + new Vector3(0f, bar + pipe / 2, 0f), new Vector3(pipe, pipe, 2 * mouth), "PipeMaterial");
			Box(c.GoalColliders, "Net", goal + new Vector3(-1f, bar / 2, 0f), new Vector3(pipe, bar, 2 * mouth), "NetMaterial");
		}

		static void Box(GameObject parent, string name, Vector3 center, Vector3 size, string material)
		{
			var box = Child(parent, name, false).AddComponent<BoxCollider>();
			box.transform.localPosition = center;
			box.size = size;
			box.sharedMaterial = (PhysicMaterial)Make(typeof(PhysicMaterial), material, null, false, 0);
		}

		/// <summary>A UI part as big as the screen seen through the UI camera (10 units high), about its middle.</summary>
		static void FillScreen(Rebar.Ui.SizeBehavior size)
		{
			size.Anchor = new Vector2(0.5f, 0.5f);
			size.Size = new Vector2(10f * Screen.width / Screen.height, 10f);
		}

		static RuntimeAnimatorController CameraIntro() => Clips(("intro", 2f, new[] { (1.9f, "CameraAnimationFinished") }));

		/// <summary>An animator controller: clips by state name, each with its length and its animation events.</summary>
		static RuntimeAnimatorController Clips(params (string name, float length, (float time, string function)[] events)[] clips)
		{
			return new RuntimeAnimatorController
			{
				animationClips = Array.ConvertAll(clips, clip => new AnimationClip
				{
					name = clip.name,
					length = clip.length,
					events = Array.ConvertAll(clip.events, e => new AnimationEvent { time = e.time, functionName = e.function }),
				}),
			};
		}
	}
}
