// The menu scenes' parts: what the Legal, MainMenu, LadderScene, LockerRoomScene and VersusScreen scene files hold
// beyond their controllers (see GameScenes.cs): the kept initialization object and its button sounds, the main menu's
// buttons, reward notifier, daily smash button and design console openers, the ladder's rungs, the locker room's
// skills, stats and text fields, and the character editors wired to their render parts, their team selectors taking
// swipes through the scene's touch dispatcher.
using System;
using System.Collections.Generic;
using Rebar.Ui;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PlayerHost
{
	public static partial class GameScenes
	{
		/// <summary>The scenes the profiling controls' prefab test loads.</summary>
		static string[] PrefabScenes;

		static partial void MenuParts()
		{
			// a ladder rung shows its state through its animator; the daily smash button plays its own
			Companions[typeof(LadderRung)] = new[] { typeof(Animator) };
			Companions[typeof(DailySmashButtonController)] = new[] { typeof(Animator) };
			// a rung's logos are sprites; its scores show once it has them
			Setups[typeof(LadderRung)] = (c, asset) =>
			{
				var rung = (LadderRung)c;
				rung.PlayerTeamLogo = Part<SpriteRenderer>(rung, "PlayerTeamLogo", null, asset).gameObject;
				rung.OpposingTeamLogo = Part<SpriteRenderer>(rung, "OpposingTeamLogo", null, asset).gameObject;
				TextBox Hidden(string name) { var box = Part<TextBox>(rung, name, null, asset); box.gameObject.SetActive(false); return box; }
				(rung.PlayerScore, rung.OpponentScore, rung.PlayerWins, rung.OpponentWins) = (Hidden("PlayerScore"), Hidden("OpponentScore"), Hidden("PlayerWins"), Hidden("OpponentWins"));
			};
			// the profiling screens instantiate these prefabs; the physics test sets their bodies and colliders and the dynamic
			// body's DontGoThroughThings, the draw-call stress test its simple objects' renderers
			Setups[typeof(ShowProfilingControls)] = (c, asset) =>
			{
				foreach (var f in typeof(ShowProfilingControls).GetFields())
				{
					if (f.FieldType != typeof(GameObject)) continue;
					var prefab = EngineHost.CreatePrefab(f.Name);
					if (f.Name.EndsWith("PhysicsObject", StringComparison.Ordinal)) prefab.AddComponent<Rigidbody>();
					else if (f.Name.EndsWith("Collider", StringComparison.Ordinal)) prefab.AddComponent<BoxCollider>();
					else if (f.Name.StartsWith("Simple", StringComparison.Ordinal)) prefab.AddComponent<SpriteRenderer>();
					if (f.Name == nameof(ShowProfilingControls.DynamicPhysicsObject)) prefab.AddComponent<DontGoThroughThings>();
					f.SetValue(c, prefab);
				}
				((ShowProfilingControls)c).PrefabScenes = PrefabScenes;
			};
			// the prefab test's scenes, each holding one of the first team's resources as PrefabInScene: its uniform, goalie
			// and arena, under the scene names the team gives them
			var team = Team.Teams[0];
			foreach (var scene in PrefabScenes = new[] { team.HomeUniformSceneName, team.GoalieSceneName, team.ArenaSceneName })
				EngineHost.RegisterScene(scene, () => Object.Instantiate(Resources.Load<GameObject>(scene)).name = "PrefabInScene");
			// a text field scrolls the page it is on (the locker room's) into view, where a scene has one
			Empty.Add((typeof(EditText), nameof(EditText.Scroller)));
		}

		/// <summary>
		/// The Legal scene's initialization object: kept for the whole game, as the observers its scripts add (the
		/// time-windowed rewards) and Aragog's calls to them expect; and the button sounds, one clip per sound (none for None).
		/// </summary>
		static void LegalParts(GameObject init)
		{
			Object.DontDestroyOnLoad(init);
			var sounds = (ButtonSoundClassification[])Enum.GetValues(typeof(ButtonSoundClassification));
			init.AddComponent<ButtonSoundInitializationScript>().InstanceButtonSounds =
				Array.ConvertAll(sounds, s => s == ButtonSoundClassification.None ? null : Blank<AudioClip>(s.ToString()));
		}

		/// <summary>A button on the object, whose click (OnClick) reaches the object's script.</summary>
		static void MenuClickable(Component script)
		{
			Wire(Add(script.gameObject, typeof(Button), false), false);
		}

		/// <summary>A button (of a scene or a prefab) whose click calls the target's method, as its SendMessageOnClick does.</summary>
		static T MenuButton<T>(Component owner, string name, Component target, string method, bool asset = false, int argument = 0) where T : Button
		{
			return Part<T>(owner, name, b => RelayClick(b, target, method, argument), asset);
		}

		/// <summary>A scene's back button: it goes where the device's back key goes (NavigateBack).</summary>
		static void BackButton(SceneController scene)
		{
			MenuButton<Button>(scene, "button_back", scene, nameof(SceneController.NavigateBack));
		}

		/// <summary>
		/// The main menu's buttons (named as LowMemoryIntegrationTest finds them), the game services' menu, the reward
		/// notifier, the daily smash button, and the design console's opener with the profiling controls' under it (hidden
		/// while the console is off).
		/// </summary>
		static void MainMenuParts(MainMenuSceneController menu)
		{
			menu.SettingsDisplayer.name = "button_settings";
			MenuClickable(menu.SettingsDisplayer);   // its click opens or closes the settings
			menu.SettingsDisplayer.SettingsPrefab.name = "menu_settings";
			MenuButton<Button>(menu, "inbox_hitarea", menu.InboxDisplayer, nameof(InboxOpener.OpenInbox));
			var inbox = menu.InboxDisplayer.InboxPrefab.GetComponent<Rebar.Sauron.InboxDisplayer>();
			MenuButton<Button>(inbox, "Close", inbox, nameof(Rebar.Sauron.InboxDisplayer.Close), true);
			MenuButton<Button>(inbox, "Contact", inbox, "Contact", true);   // the opener sends the save with the player's feedback
			MenuButton<Button>(menu, "button_lockerroom", menu, nameof(MainMenuSceneController.GotoLockerRoomScene));
			MenuButton<Button>(menu, "button_play", menu, nameof(MainMenuSceneController.GotoCareer));
			menu.VersusModeButton = MenuButton<Button>(menu, "button_versus", menu, nameof(MainMenuSceneController.GotoVersusScreen));
			menu.TeamPlayButton = MenuButton<Button>(menu, "button_teamplay", menu, nameof(MainMenuSceneController.GotoTeamPlay));
			menu.SignInButton = MenuButton<Button>(menu, "button_signin", menu, nameof(MainMenuSceneController.FacebookSignIn));
			// signed in, the same flow offers to switch accounts; team play locked, the coach tells how to unlock it
			menu.SwitchAccountButton = MenuButton<Button>(menu, "button_switchaccount", menu, nameof(MainMenuSceneController.FacebookSignIn));
			menu.TeamPlayWarningButton = MenuButton<Button>(menu, "button_teamplaywarning", menu, nameof(MainMenuSceneController.GotoTeamPlay));
			// the game services' menu, with a button for each service and its close button
			MenuButton<Button>(menu, "button_gameservices", menu, nameof(MainMenuSceneController.ViewGameServices));
			var services = menu.GameServicePrefab.GetComponent<GameServicesMenu>();
			foreach (var handler in new[] { "Leaderboards", "Achievements", "Quests", "CloseMenu" }) MenuButton<Button>(services, handler, services, handler, true);
			var smash = MenuButton<NinePointButton>(menu, "button_dailysmash", menu, nameof(MainMenuSceneController.DailySmash));
			var smashController = (DailySmashButtonController)Add(smash.gameObject, typeof(DailySmashButtonController), false);
			(smashController.Controller, smashController.Button, smashController.Animator) = (menu, smash, smash.GetComponent<Animator>());
			Part<RewardNotifier>(menu, "RewardNotifier", n => n.Controller = menu);
			var console = Part<Button>(menu, "button_console", b => b.gameObject.AddComponent<ShowConsole>());
			Part<Button>(console, "button_profiling", b => Wire(Add(b.gameObject, typeof(ShowProfilingControls), false), false));
		}

		/// <summary>
		/// The ladder: its scroller's content holds a rung for each series of the season from the bottom (a bonus rung
		/// before each series with a bonus game), the team-play rung at its place, the play button and the back button.
		/// </summary>
		static void LadderParts(LadderController ladder)
		{
			ladder.Scroller = Part<ScrollController>(ladder, "Scroller");
			ladder.ScrollerContent = Part<SizeBehavior>(ladder.Scroller, "Content", c => c.gameObject.AddComponent<ScrollableGameObject>());
			var rungs = new List<LadderRung>();
			for (int series = 0; series < Season.TotalLength; series++)
			{
				if (Season.HasBonusGame(series)) rungs.Add(Part<LadderRung>(ladder.ScrollerContent, "Bonus" + series, r => r.IsBonus = true));
				rungs.Add(Part<LadderRung>(ladder.ScrollerContent, "Series" + series));
			}
			rungs.Insert(LadderController.TeamPlayUnlockedLadderRungIndex, Part<LadderRung>(ladder.ScrollerContent, "TeamPlay", r => r.IsTeamPlay = true));
			for (int i = 0; i < rungs.Count; i++) rungs[i].transform.localPosition = new Vector3(0f, i, 0f);
			ladder.RungsInOrderFromBottomToTop = rungs.ToArray();
			MenuButton<Button>(ladder, "button_smash", ladder, nameof(LadderController.StartGame));
			BackButton(ladder);
		}

		/// <summary>
		/// The locker room (the career screen LowMemoryIntegrationTest waits for): a skill bar for each skill, each a
		/// button; the stats page; the name and number fields on the page its scroller scrolls; the buttons to the ladder and back.
		/// </summary>
		static void LockerRoomParts(LockerRoomController room)
		{
			room.name = "CareerScene";
			room.Skills = Array.ConvertAll((Skill[])Enum.GetValues(typeof(Skill)), skill => Part<SkillBar>(room, skill.ToString(), b =>
			{
				b.Skill = skill;
				MenuClickable(b);
			}));
			Part<LockerRoomStatsController>(room, "Stats", s => s.Controller = room);
			var page = Part<ScrollableGameObject>(room.scrollController, "Page");
			foreach (var field in new[] { room.CharacterEditor.NameField, room.CharacterEditor.NumberField })
			{
				field.Scroller = room.scrollController;
				field.transform.SetParent(page.transform, false);
			}
			CharacterEditorParts(room.CharacterEditor, 1f);
			MenuButton<Button>(room, "button_next", room, nameof(LockerRoomController.GotoLadderScene));
			BackButton(room);
			TouchUi(room);
		}

		/// <summary>The versus screen: a character editor for each player, the button that starts the game and the back button.</summary>
		static void VersusParts(VersusSceneController versus)
		{
			versus.CharacterEditors = new CharacterEditor[] { Editor<VsPlayerOneCharacterEditor>(versus, "PlayerOne", -1f), Editor<VsPlayerTwoCharacterEditor>(versus, "PlayerTwo", 1f) };
			MenuButton<Button>(versus, "button_smash", versus, nameof(VersusSceneController.StartGame));
			BackButton(versus);
			TouchUi(versus);
		}

		/// <summary>
		/// A menu scene's UI is seen through its own camera, whose touch dispatcher hands touches to the controls under the
		/// scene's object (the whole screen), as the game scene's does: a swipe across a team selector pages it.
		/// </summary>
		static void TouchUi(SceneController scene)
		{
			FillScreen(scene.gameObject.AddComponent<SizeBehavior>());
			Part<TouchDispatcher>(scene, "UiCamera", d => d.rootObject = scene.gameObject);
		}

		/// <summary>A character editor on its half of the screen (side -1 left, 1 right) with its team selector, render parts and fields, wired to their depth.</summary>
		static T Editor<T>(Component owner, string name, float side) where T : CharacterEditor
		{
			var editor = (T)Add(Child(owner.gameObject, name, false), typeof(T), false);
			Fill(editor, editor.gameObject, false, WireDepth);
			CharacterEditorParts(editor, 0.5f);
			editor.transform.localPosition = new Vector3(side * editor.GetComponent<SizeBehavior>().Size.x / 2f, 0f, 0f);
			return editor;
		}

		/// <summary>
		/// The editor takes its share of the screen's width; its team selector is a strip across it below the player, a
		/// logo high, paging a team (a logo's spacing) a page and settling on the nearest; the team list scrolls with the
		/// team selector and holds the team pages (copies of the prototype); the name and number buttons open their fields;
		/// a button for each skin color (0 to 3, as the design console offers) picks it.
		/// </summary>
		static void CharacterEditorParts(CharacterEditor editor, float share)
		{
			var area = editor.gameObject.AddComponent<SizeBehavior>();
			FillScreen(area);
			area.Size = new Vector2(area.Size.x * share, area.Size.y);
			var strip = editor.PlayerTeamSelector.GetComponent<SizeBehavior>();
			(strip.Anchor, strip.Size) = (new Vector2(0.5f, 0.5f), new Vector2(area.Size.x, 1f));
			strip.transform.localPosition = new Vector3(0f, -3f, 0f);
			editor.PlayerTeamSelector.GetComponent<ScrollController>().PagingEnabled = true;
			editor.TeamList.transform.SetParent(editor.PlayerTeamSelector.transform, false);
			editor.PlayerTeamSelector.Prototype.transform.SetParent(editor.TeamList.transform, false);
			RelayClick(editor.NameButton, editor, nameof(CharacterEditor.EditName));
			editor.NameField.DefaultText = new PreferencesData().PlayerName;   // an empty entry gives the default name
			RelayClick(editor.NumberButton, editor, nameof(CharacterEditor.EditNumber));
			editor.SkinColorButtons = new NinePointButton[4];
			for (int i = 0; i < editor.SkinColorButtons.Length; i++)
				editor.SkinColorButtons[i] = MenuButton<NinePointButton>(editor, "SkinColor" + i, editor, nameof(CharacterEditor.SetSkinColor), argument: i);
		}
	}
}
