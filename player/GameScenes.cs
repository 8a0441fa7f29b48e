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

namespace Player
{
	public static class GameScenes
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
			EngineHost.RegisterScene("MainMenu", () => Scene<MainMenuSceneController>("MainMenu"));
			EngineHost.RegisterScene("LadderScene", () => Scene<LadderController>("LadderScene"));
			EngineHost.RegisterScene("GameScene", () => Scene<GameSceneController>("GameScene"));
			EngineHost.RegisterScene("LockerRoomScene", () => Scene<LockerRoomController>("LockerRoomScene"));
			EngineHost.RegisterScene("TeamPlay", () => Scene<TeamPlaySceneController>("TeamPlay"));
			EngineHost.RegisterScene("TournamentHomeScene", () => Scene<TournamentHomeSceneController>("TournamentHomeScene"));
			EngineHost.RegisterScene("TournamentRegistrationScene", () => Scene<TournamentRegistrationSceneController>("TournamentRegistrationScene"));
			EngineHost.RegisterScene("TournamentStandingsScene", () => Scene<TournamentStandingsSceneController>("TournamentStandingsScene"));
			EngineHost.RegisterScene("TournamentPrizesScene", () => Scene<TournamentPrizesSceneController>("TournamentPrizesScene"));
			EngineHost.RegisterScene("VersusScreen", () => Scene<VersusSceneController>("VersusScreen"));
			EngineHost.RegisterScene("ConflictScene", () => Scene<ConflictSceneController>("ConflictScene"));
			RegisterPrefabs();
		}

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
			var legal = Scene<LegalSceneController>(LegalScene);
			var init = Child(legal.gameObject, "Initialization", false);
			init.AddComponent<CrashHandlerInit>();
			init.AddComponent<Rebar.Sauron.SauronBehaviour>();
			legal.InitializationScript = init.AddComponent<TelratraInitializationScript>();
			init.AddComponent<MusicInitialization>();
			init.AddComponent<DialogInitialization>();
			init.AddComponent<EvaluatorVariablesInitialization>();
			init.AddComponent<TelratraLocalNotifications>();
			init.AddComponent<RecoveryManager>();
			init.AddComponent<ImmersiveMode>();
			init.AddComponent<TimeWindowedRewardMonitor>();
			foreach (var c in init.GetComponents<MonoBehaviour>()) Wire(c, false);
		}

		/// <summary>A scene: a root object named after it holding the controller, wired.</summary>
		static T Scene<T>(string name) where T : Component
		{
			var controller = new GameObject(name).AddComponent<T>();
			Wire(controller, false);
			return controller;
		}

		// ---- prefabs ----

		static void RegisterPrefabs()
		{
		}

		/// <summary>A prefab served by Resources.Load(name), with the component the code takes from it, wired.</summary>
		static T Prefab<T>(string name) where T : Component
		{
			var prefab = EngineHost.CreatePrefab(name);
			var c = prefab.AddComponent<T>();
			Wire(c, true);
			EngineHost.RegisterAsset(name, prefab);
			return c;
		}

		// ---- wiring, as a scene file does it ----

		const int WireDepth = 2;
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
					if (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))) continue;
					object value = f.GetValue(target);
					if (value is Object o ? o != null : value != null) continue;
					value = Make(f.FieldType, f.Name, owner, asset, depth);
					if (value != null) f.SetValue(target, value);
				}
			}
		}

		static object Make(Type type, string name, GameObject owner, bool asset, int depth)
		{
			if (type == typeof(string)) return "";
			if (type.IsArray) return type.GetArrayRank() == 1 ? Array.CreateInstance(type.GetElementType(), 0) : null;
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
			if (type == typeof(Sprite)) return Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f), 100f);
			if (type == typeof(Texture2D) || type == typeof(Texture)) return new Texture2D(1, 1);
			if (type == typeof(AudioClip)) return AudioClip.Create(name, 1, 1, 44100, false);
			if (type == typeof(PhysicMaterial)) return new PhysicMaterial { name = name };
			if (depth <= 0 || type.IsAbstract) return null;
			if (type == typeof(GameObject)) return Child(owner, name, asset);
			if (type == typeof(Transform)) return Child(owner, name, asset).transform;
			if (typeof(Component).IsAssignableFrom(type))
			{
				if (typeof(SceneController).IsAssignableFrom(type)) return null;
				var c = Child(owner, name, asset).AddComponent(type);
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
