// Stand-in for the Unity engine: the player loop (frames, script messages, coroutines, Invoke, Destroy, scene loading),
// Instantiate (the copy owns its serialized values, their references into the original pointing into the copy) and the
// host API that drives it headless.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineHost
	{
		public static float FrameStep { get; set; } = 0.02f;
		public static bool QuitRequested { get { return Engine.quitRequested; } }

		public static void SetDataPath(string folder) { Application.SetDataPath(folder); }
		public static void RegisterScene(string name, Action builder) { Engine.scenes[name] = builder; }
		public static void RegisterAsset(string path, Object asset)
		{
			if (!Engine.assets.TryGetValue(path, out var list)) Engine.assets[path] = list = new List<Object>();
			list.Add(asset);
		}
		/// <summary>
		/// Answers WWW requests to a host in-process, as a server of the game would (the handler takes the URL and the
		/// posted data, null for a GET, and gives an HTTP status and a body); a host without one is asked over the network.
		/// </summary>
		public static void RegisterHost(string hostName, Func<string, byte[], (int status, byte[] body)> handler) { Engine.hosts[hostName] = handler; }
		public static GameObject CreatePrefab(string name) { return new GameObject(name, false); }
		/// <summary>
		/// Gives an event a persistent call to a method of the target (no arguments), as a scene file or prefab holds one
		/// (the editor's UnityEventTools.AddPersistentListener): a copy made by Instantiate calls the copy's target.
		/// </summary>
		public static void AddPersistentListener(Events.UnityEventBase unityEvent, Object target, string methodName) { unityEvent.AddPersistentListener(target, methodName); }
		public static void LoadFirstScene(string name) { Engine.LoadScene(name, false); }
		public static void RunFrame() { Engine.Frame(); }
		public static int RunFrames(int count)
		{
			int n = 0;
			for (; n < count && !QuitRequested; n++) Engine.Frame();
			return n;
		}
		public static bool RunUntil(Func<bool> condition, int maxFrames)
		{
			for (int n = 0; !condition(); n++)
			{
				if (n >= maxFrames || QuitRequested) return false;
				Engine.Frame();
			}
			return true;
		}
		/// <summary>Sends OnApplicationPause(paused) and OnApplicationFocus(!paused), as when the app goes to or comes from the background.</summary>
		public static void SetPaused(bool paused)
		{
			Engine.Broadcast("OnApplicationPause", paused);
			Engine.Broadcast("OnApplicationFocus", !paused);
		}
		/// <summary>The player presses a key and lets go of it: GetKeyUp reports it during one frame.</summary>
		public static void ReleaseKey(KeyCode key) { Input.keyUp = key; try { Engine.Frame(); } finally { Input.keyUp = KeyCode.None; } }
		/// <summary>The player types text on the keyboard last opened and presses done.</summary>
		public static void TypeOnKeyboard(string text) { TouchScreenKeyboard.opened.text = text; TouchScreenKeyboard.opened.finished = true; }
		/// <summary>The link the app was opened with (Android hands it to the app's Java bridge, LaunchFromURL); null when opened from the launcher.</summary>
		public static string LaunchURL { get; set; }
		/// <summary>The player's fingers on the screen (positions in pixels) in the next frame: Input.touches reports them then.</summary>
		public static void Touch(params Touch[] touches) { (Input.given, Input.givenFrame) = (touches, Engine.frameCount + 1); }
		/// <summary>The player presses the IMGUI button, toggle or selection grid option showing that text, once in the next frame's OnGUI pass.</summary>
		public static void PressGuiButton(string text) { (GUILayout.pressed, GUILayout.pressedFrame) = (text, Engine.frameCount + 1); }
		/// <summary>The player moves the IMGUI slider beside that label (the label drawn just before it) to the value in the next frame's OnGUI pass.</summary>
		public static void SetGuiSlider(string label, float value) { (GUILayout.slid, GUILayout.slidValue, GUILayout.slidFrame) = (label, value, Engine.frameCount + 1); }
		/// <summary>The player types that text into the IMGUI text field beside that label (the label drawn just before it) in the next frame's OnGUI pass.</summary>
		public static void TypeInGuiField(string label, string text) { (GUILayout.typed, GUILayout.typedText, GUILayout.typedFrame) = (label, text, Engine.frameCount + 1); }
		/// <summary>Whether the device is one of the maker's test devices, as the app's Java bridge (TestDeviceHelper) tells; a phone from a shop is not.</summary>
		public static bool TestDevice { get; set; }
		/// <summary>The native dialog that the app's Java bridge shows, until the player presses one of its buttons; null when none is up.</summary>
		public static NativeDialogShown Dialog { get; internal set; }
		/// <summary>
		/// The player presses the shown native dialog's button of that text: in the next frame the bridge sends the button's
		/// index (as text) to the listener object and method that the dialog was shown with, once, and the dialog is gone.
		/// </summary>
		public static void PressDialogButton(string text) { (Engine.dialogPress, Engine.dialogPressFrame) = (text, Engine.frameCount + 1); }
		public static void Reset() { Engine.Reset(); }
	}

	internal static class Engine
	{
		const double Epsilon = 1e-5;   // float steps summed: a timer due "now" is not missed by rounding
		const int WaitNone = 0, WaitFrame = 1, WaitTime = 2, WaitEnd = 3, WaitCondition = 4;
		const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		internal static readonly Dictionary<string, List<Object>> assets = new Dictionary<string, List<Object>>(StringComparer.OrdinalIgnoreCase);
		internal static readonly Dictionary<string, Func<string, byte[], (int, byte[])>> hosts = new Dictionary<string, Func<string, byte[], (int, byte[])>>(StringComparer.OrdinalIgnoreCase);
		static readonly List<GameObject> sceneObjects = new List<GameObject>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
		static readonly List<KeyValuePair<Object, double>> destroyQueue = new List<KeyValuePair<Object, double>>();
		static readonly List<KeyValuePair<string, AsyncOperation>> sceneQueue = new List<KeyValuePair<string, AsyncOperation>>();
		static readonly Dictionary<(Type, string, Type), MethodInfo> methods = new Dictionary<(Type, string, Type), MethodInfo>();
		static List<MonoBehaviour> pendingAwake;
		/// <summary>Destroyed while a scene loads (in its Awake): gone after that scene's first Start and Update, as in Unity.</summary>
		static readonly HashSet<Object> loadDestroys = new HashSet<Object>();
		static bool loading;
		internal static bool quitRequested;
		static bool inFrame, quitSent, inFixed;
		internal static double time, fixedTime, realtime, delta;
		internal static int frameCount;
		internal static float timeScale = 1f, fixedDeltaTime = 0.02f;
		internal static string sceneName;
		internal static string dialogPress;
		internal static int dialogPressFrame = -1;

		sealed class InvokeEntry { public MonoBehaviour target; public string method; public double due; public float repeat; }

		internal static GameObject[] SceneObjects() { return sceneObjects.ToArray(); }
		internal static void Register(GameObject go) { sceneObjects.Add(go); }
		internal static int RootIndex(GameObject go) { return sceneObjects.FindAll(o => o.transform.parent is null).IndexOf(go); }
		internal static bool IsLoading { get { return sceneQueue.Count > 0; } }
		internal static float DeltaTime { get { return inFixed ? fixedDeltaTime : (float)delta; } }

		// ---- the frame ----
		internal static void Frame()
		{
			DestroyDue(true);   // a host's call between frames stands for one in the frame before: what it destroyed is gone now
			inFrame = true;
			frameCount++;
			delta = EngineHost.FrameStep * timeScale;
			time += delta;
			realtime += EngineHost.FrameStep;
			StartPending();
			AnswerDialog();
			inFixed = true;
			for (int i = 0; i < 20 && fixedDeltaTime > 0 && fixedTime + fixedDeltaTime <= time + 1e-9; i++)
			{
				fixedTime += fixedDeltaTime;
				foreach (var mb in Live(true)) Message(mb, "FixedUpdate");
				Physics.Step(sceneObjects.ToArray());
			}
			inFixed = false;
			foreach (var mb in Live(true)) Message(mb, "Update");
			foreach (var go in sceneObjects.ToArray())
				if (!go.destroyed && go.activeInHierarchy)
					foreach (var c in go.components.ToArray()) if (c is Animator animator && !c.destroyed) animator.Step((float)delta);
			RunInvokes();
			Resume(c => c.frame < frameCount && (c.waitKind == WaitFrame || (c.waitKind == WaitTime && time + Epsilon >= c.until)
				|| (c.waitKind == WaitCondition && c.condition())));
			foreach (var mb in Live(true)) Message(mb, "LateUpdate");
			foreach (var mb in Live(true)) Message(mb, "OnGUI");
			Resume(c => c.waitKind == WaitEnd);
			EndOfFrame();
			inFrame = false;
		}

		/// <summary>The player's press of the shown native dialog's button, sent on by the bridge as UnitySendMessage does.</summary>
		static void AnswerDialog()
		{
			var dialog = EngineHost.Dialog;
			int index = dialog is null || dialogPressFrame != frameCount ? -1 : Array.IndexOf(dialog.Buttons, dialogPress);
			if (index < 0) return;
			EngineHost.Dialog = null;
			GameObject.Find(dialog.ListenerObject)?.SendMessage(dialog.ListenerMethod, index.ToString());
		}

		static void StartPending()
		{
			for (bool again = true; again;)
			{
				again = false;
				foreach (var mb in Live(false))
				{
					if (mb.started || !mb.enabledCalled) continue;
					mb.started = again = true;
					Message(mb, "Start");
				}
			}
		}

		static void DestroyDue(bool frameStart = false)
		{
			foreach (var d in destroyQueue.ToArray())
				if (d.Value <= time + Epsilon && !(frameStart && loadDestroys.Contains(d.Key))) { destroyQueue.Remove(d); DestroyNow(d.Key); }
		}

		static void EndOfFrame()
		{
			DestroyDue();
			loadDestroys.Clear();
			while (sceneQueue.Count > 0)
			{
				var load = sceneQueue[0];
				sceneQueue.RemoveAt(0);
				LoadScene(load.Key, ((SceneLoad)load.Value).additive);
				load.Value.isDone = true;
			}
			if (quitRequested && !quitSent) SendQuit();
		}

		/// <summary>Enabled, awoken behaviours of active scene objects (started ones only, if asked).</summary>
		static List<MonoBehaviour> Live(bool startedOnly)
		{
			var list = new List<MonoBehaviour>();
			foreach (var go in sceneObjects.ToArray())
				if (!go.destroyed && go.activeInHierarchy)
					foreach (var c in go.components)
						if (c is MonoBehaviour mb && mb.enabledCalled && (mb.started || !startedOnly)) list.Add(mb);
			return list;
		}

		internal static void Broadcast(string message, object arg)
		{
			foreach (var go in sceneObjects.ToArray())
				foreach (var c in go.components.ToArray())
					if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed)
					{
						var m = FindMethod(mb.GetType(), message, arg?.GetType());
						if (m != null) CallMessage(mb, m, arg is null ? null : new[] { arg });
					}
		}

		static void SendQuit()
		{
			quitSent = true;
			Broadcast("OnApplicationQuit", null);
		}

		internal static void RequestQuit()
		{
			quitRequested = true;
			if (!inFrame && !quitSent) SendQuit();
		}

		// ---- messages ----
		/// <summary>Finds a method by name on the script class or its bases: without parameters (argType null) or taking argType.</summary>
		internal static MethodInfo FindMethod(Type type, string name, Type argType)
		{
			var key = (type, name, argType);
			if (methods.TryGetValue(key, out var found)) return found;
			for (var t = type; found is null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (var m in t.GetMethods(AnyInstance))
				{
					if (m.Name != name || m.IsGenericMethodDefinition) continue;
					var ps = m.GetParameters();
					if (argType is null ? ps.Length == 0 : ps.Length == 1 && ps[0].ParameterType.IsAssignableFrom(argType)) { found = m; break; }
				}
			return methods[key] = found;
		}

		internal static object Call(MonoBehaviour target, MethodInfo m, object[] args)
		{
			try { return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null); }
			catch (Exception e) { Debug.LogException(e); return null; }
		}

		/// <summary>Calls a message; one written as a coroutine (returning IEnumerator) is started as Unity does.</summary>
		static void CallMessage(MonoBehaviour target, MethodInfo m, object[] args)
		{
			if (Call(target, m, args) is IEnumerator routine && !target.destroyed && target.gameObject.activeInHierarchy) Start(target, routine);
		}

		static void Message(MonoBehaviour mb, string name)
		{
			if (mb.destroyed) return;
			var m = FindMethod(mb.GetType(), name, null);
			if (m != null) CallMessage(mb, m, null);
		}

		internal static bool SendTo(MonoBehaviour mb, string name, object value)
		{
			var m = (value is null ? null : FindMethod(mb.GetType(), name, value.GetType())) ?? FindMethod(mb.GetType(), name, null);
			if (m is null && value is null)
				for (var t = mb.GetType(); m is null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
					m = Array.Find(t.GetMethods(AnyInstance), x => x.Name == name && x.GetParameters().Length == 1);
			if (m is null) return false;
			var ps = m.GetParameters();
			CallMessage(mb, m, ps.Length == 0 ? null : new[] { value ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) });
			return true;
		}

		// ---- lifecycle ----
		internal static void TryActivate(MonoBehaviour mb)
		{
			if (mb.destroyed || !mb.gameObject.inScene) return;
			if (pendingAwake != null) { pendingAwake.Add(mb); return; }
			if (!mb.awoken)
			{
				mb.awoken = true;
				Message(mb, "Awake");
				if (mb.destroyed || !mb.gameObject.activeInHierarchy) return;
			}
			if (mb.enabled && !mb.enabledCalled)
			{
				mb.enabledCalled = true;
				Message(mb, "OnEnable");
			}
		}

		internal static void Deactivate(MonoBehaviour mb, bool stopCoroutines)
		{
			if (stopCoroutines) StopCoroutines(mb, null);
			if (!mb.enabledCalled) return;
			mb.enabledCalled = false;
			Message(mb, "OnDisable");
		}

		internal static void ActiveChanged(GameObject go, bool nowActive)
		{
			if (!go.inScene) return;
			foreach (var c in go.components.ToArray())
				if (c is MonoBehaviour mb)
				{
					if (nowActive) TryActivate(mb);
					else Deactivate(mb, true);
				}
			foreach (var child in go.transform.children.ToArray())
				if (child.gameObject.activeSelf) ActiveChanged(child.gameObject, nowActive);
		}

		static void Subtree(GameObject go, List<GameObject> into)
		{
			into.Add(go);
			foreach (var child in go.transform.children) Subtree(child.gameObject, into);
		}

		internal static void MoveToAssets(GameObject go)
		{
			var all = new List<GameObject>();
			Subtree(go, all);
			foreach (var g in all) { g.inScene = false; sceneObjects.Remove(g); }
		}

		internal static void QueueDestroy(Object obj, float delay)
		{
			if (obj is null || obj.destroyed) return;
			destroyQueue.Add(new KeyValuePair<Object, double>(obj, time + Math.Max(0f, delay)));
			if (loading) loadDestroys.Add(obj);
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj is null || obj.destroyed) return;
			if (obj is Transform) { Debug.LogError("Can't destroy Transform component of '" + obj.name + "'. Destroy the GameObject instead."); return; }
			if (obj is GameObject go)
			{
				var all = new List<GameObject>();
				Subtree(go, all);
				foreach (var g in all)
					foreach (var c in g.components.ToArray()) if (c is MonoBehaviour mb) Deactivate(mb, true);
				foreach (var g in all)
					foreach (var c in g.components.ToArray())
					{
						if (c is MonoBehaviour mb && mb.awoken && g.inScene) Message(mb, "OnDestroy");
						c.destroyed = true;
					}
				foreach (var g in all) { g.destroyed = true; sceneObjects.Remove(g); }
				go.transform.parentT?.children.Remove(go.transform);
			}
			else if (obj is Component comp)
			{
				if (comp is MonoBehaviour mb)
				{
					Deactivate(mb, true);
					if (mb.awoken && comp.gameObject.inScene) Message(mb, "OnDestroy");
				}
				comp.gameObject.components.Remove(comp);
				comp.destroyed = true;
			}
			else obj.destroyed = true;
		}

		internal static Component MakeRectTransform(GameObject go, Type type)
		{
			var old = go.transform;
			if (type.IsInstanceOfType(old)) return old;
			var rt = (Transform)Activator.CreateInstance(type, true);
			rt.gameObject = go;
			rt.localPosition = old.localPosition; rt.localRotation = old.localRotation; rt.localScale = old.localScale;
			rt.parentT = old.parentT;
			rt.children = old.children;
			foreach (var child in rt.children) child.parentT = rt;
			if (!(old.parentT is null)) old.parentT.children[old.parentT.children.IndexOf(old)] = rt;
			go.components[0] = rt;
			old.destroyed = true;
			return rt;
		}

		// ---- Instantiate ----
		internal static Object Clone(Object original, bool place, Vector3 position, Quaternion rotation)
		{
			if (original is null || original.destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
			var srcGo = original as GameObject ?? (original as Component)?.gameObject;
			if (srcGo is null)
			{
				var copy = original.CloneShallow();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			var made = new List<GameObject>();
			var root = CloneTree(srcGo, null, map, made);
			root.name = srcGo.name + "(Clone)";
			if (place) { root.transform.localPosition = position; root.transform.localRotation = rotation; }
			foreach (var pair in map)
				if (pair.Value is Component c && !(c is Transform)) Remap(c, map);
			foreach (var g in made)
				foreach (var c in g.components.ToArray())
					if (c is MonoBehaviour mb && g.activeInHierarchy) TryActivate(mb);
			return map[original];
		}

		static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<GameObject> made)
		{
			var go = new GameObject(src.name, true) { tag = src.tag, layer = src.layer };
			if (!src.activeSelf) go.SetActive(false);
			map[src] = go;
			made.Add(go);
			var t = go.transform;
			go.components.Clear();
			foreach (var c in src.components)
			{
				var copy = (Component)c.CloneShallow();
				copy.gameObject = go;
				if (copy is MonoBehaviour mb) mb.awoken = mb.enabledCalled = mb.started = false;
				if (copy is Transform ct) { ct.children = new List<Transform>(); ct.parentT = parent; parent?.children.Add(ct); }
				go.components.Add(copy);
				map[c] = copy;
			}
			foreach (var child in src.transform.children) CloneTree(child.gameObject, go.transform, map, made);
			return go;
		}

		/// <summary>
		/// After the memberwise copy: references into the cloned hierarchy point to the clones (arrays, lists, serialized
		/// structs and [Serializable] class values are copied). Fields of game scripts that Unity does not serialize start from a new instance's values, as in Unity.
		/// </summary>
		static void Remap(Component c, Dictionary<Object, Object> map)
		{
			object fresh = null;
			for (var t = c.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				foreach (var f in t.GetFields(AnyInstance))
				{
					var v = f.GetValue(c);
					if (!Serialized(f) && !(t.Namespace ?? "").StartsWith("UnityEngine", StringComparison.Ordinal))
						f.SetValue(c, f.GetValue(fresh ?? (fresh = Activator.CreateInstance(c.GetType(), true))));
					else
					{
						var nv = RemapValue(v, map);
						if (!ReferenceEquals(v, nv)) f.SetValue(c, nv);
					}
				}
		}

		static bool Serialized(FieldInfo f)
		{
			return !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))
				&& !typeof(Delegate).IsAssignableFrom(f.FieldType) && !typeof(IDictionary).IsAssignableFrom(f.FieldType);
		}

		static bool IsSerializedStruct(Type type)
		{
			return type.IsValueType && !type.IsPrimitive && !type.IsEnum && type.IsDefined(typeof(SerializableAttribute), false)
				&& (type.Namespace ?? "") != "UnityEngine";
		}

		/// <summary>A class of the game's (or an event of the engine's) that Unity serializes by value, as a field of its own.</summary>
		static bool IsSerializedClass(Type type)
		{
			var space = type.Namespace ?? "";
			return type.IsClass && type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(type)
				&& !typeof(Delegate).IsAssignableFrom(type) && space != "UnityEngine" && !space.StartsWith("System", StringComparison.Ordinal);
		}

		static object RemapValue(object v, Dictionary<Object, Object> map, int depth = 0)
		{
			if (v is Object o) return map.TryGetValue(o, out var n) ? n : v;
			if (v is Array a && a.Rank == 1)
			{
				var copy = (Array)a.Clone();
				if (!a.GetType().GetElementType().IsValueType || IsSerializedStruct(a.GetType().GetElementType()))
					for (int i = 0; i < copy.Length; i++) copy.SetValue(RemapValue(copy.GetValue(i), map, depth), i);
				return copy;
			}
			var type = v?.GetType();
			if (type != null && IsSerializedStruct(type))
			{
				// a serialized struct is copied with its references remapped, as Unity does
				var copy = System.Runtime.CompilerServices.RuntimeHelpers.GetObjectValue(v);
				foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) f.SetValue(copy, RemapValue(f.GetValue(copy), map));
				return copy;
			}
			if (type != null && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var copy = (IList)Activator.CreateInstance(type, v);
				if (!type.GetGenericArguments()[0].IsValueType)
					for (int i = 0; i < copy.Count; i++) copy[i] = RemapValue(copy[i], map, depth);
				return copy;
			}
			if (type != null && IsSerializedClass(type))
			{
				// the copy owns its own value, made as Unity's serializer makes it (a new instance, its serialized fields
				// written in, references into the original pointing into the copy), to Unity's depth of 10 nested classes
				if (depth >= 10) return null;
				var copy = type.GetConstructor(AnyInstance & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) != null
					? Activator.CreateInstance(type, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
				for (var t = type; t != typeof(object); t = t.BaseType)
					foreach (var f in t.GetFields(AnyInstance))
						if (Serialized(f)) f.SetValue(copy, RemapValue(f.GetValue(v), map, depth + 1));
				return copy;
			}
			return v;
		}

		// ---- coroutines ----
		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
		{
			var co = new Coroutine { owner = owner, routine = routine };
			co.stack.Push(routine);
			coroutines.Add(co);
			Step(co);
			return co;
		}

		static void Step(Coroutine co)
		{
			co.waitKind = WaitNone;
			while (!co.done)
			{
				if (co.stack.Count == 0) { Finish(co); return; }
				var top = co.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); Finish(co); return; }
				if (co.done) return;
				if (!more) { co.stack.Pop(); continue; }
				var y = top.Current;
				co.frame = frameCount;
				if (y is WaitForSeconds w) { co.waitKind = WaitTime; co.until = time + w.seconds; }
				else if (y is WaitForEndOfFrame) co.waitKind = WaitEnd;
				else if (y is Coroutine child)
				{
					if (child.done) continue;
					child.waitingParent = co;
					co.waitKind = WaitCondition;
					co.condition = () => child.done;
				}
				else if (y is AsyncOperation op) { co.waitKind = WaitCondition; co.condition = () => op.isDone; }
				else if (y is IEnumerator nested && !ReferenceEquals(nested, top)) { co.stack.Push(nested); continue; }
				else co.waitKind = WaitFrame;
				return;
			}
		}

		static void Finish(Coroutine co)
		{
			co.done = true;
			coroutines.Remove(co);
			var parent = co.waitingParent;
			if (parent != null && !parent.done && parent.waitKind == WaitCondition && parent.condition()) Step(parent);
		}

		static void Resume(Func<Coroutine, bool> ready)
		{
			foreach (var co in coroutines.ToArray())
				if (!co.done && co.waitKind != WaitNone && ready(co)) Step(co);
		}

		internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine)
		{
			foreach (var co in coroutines.ToArray())
				if (ReferenceEquals(co.owner, owner) && (routine is null || ReferenceEquals(co.routine, routine)))
				{
					co.done = true;
					coroutines.Remove(co);
				}
		}

		// ---- Invoke ----
		internal static void AddInvoke(MonoBehaviour target, string method, float delay, float repeat)
		{
			if (FindMethod(target.GetType(), method, null) is null)
			{
				Debug.LogError("Trying to Invoke method: " + target.GetType().Name + "." + method + " couldn't be called.");
				return;
			}
			invokes.Add(new InvokeEntry { target = target, method = method, due = time + delay, repeat = repeat });
		}

		internal static void CancelInvoke(MonoBehaviour target, string method)
		{
			invokes.RemoveAll(i => ReferenceEquals(i.target, target) && (method is null || i.method == method));
		}

		static void RunInvokes()
		{
			foreach (var inv in invokes.ToArray())
			{
				if (inv.target.destroyed) { invokes.Remove(inv); continue; }
				if (inv.due > time + Epsilon || !invokes.Contains(inv)) continue;
				if (inv.repeat > 0) inv.due += inv.repeat;
				else invokes.Remove(inv);
				Message(inv.target, inv.method);
			}
		}

		// ---- scenes ----
		internal sealed class SceneLoad : AsyncOperation { public bool additive; }

		internal static AsyncOperation QueueScene(string name, bool additive)
		{
			if (!scenes.ContainsKey(name))
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
				return null;
			}
			var op = new SceneLoad { additive = additive };
			sceneQueue.Add(new KeyValuePair<string, AsyncOperation>(name, op));
			return op;
		}

		internal static void LoadScene(string name, bool additive)
		{
			if (!scenes.TryGetValue(name, out var builder))
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			if (!additive)
				foreach (var go in sceneObjects.ToArray())
					if (go.transform.parent is null && !go.keepOnLoad) DestroyNow(go);
			sceneName = name;
			var pending = pendingAwake = new List<MonoBehaviour>();
			loading = true;
			try { builder(); }
			catch (Exception e) { Debug.LogException(e); }
			finally { pendingAwake = null; }
			foreach (var mb in pending)
				if (!mb.destroyed && mb.gameObject.activeInHierarchy) TryActivate(mb);
			loading = false;
		}

		// ---- reset ----
		internal static void Reset()
		{
			foreach (var go in sceneObjects.ToArray())
				if (go.transform.parent is null) DestroyNow(go);
			sceneObjects.Clear(); coroutines.Clear(); invokes.Clear(); destroyQueue.Clear(); sceneQueue.Clear();
			scenes.Clear(); assets.Clear(); hosts.Clear(); methods.Clear();
			pendingAwake = null;
			loadDestroys.Clear(); loading = false;
			quitRequested = quitSent = inFrame = inFixed = false;
			time = fixedTime = realtime = delta = 0;
			frameCount = 0; Input.givenFrame = -1; GUILayout.pressedFrame = GUILayout.slidFrame = GUILayout.typedFrame = -1;
			timeScale = 1f; fixedDeltaTime = 0.02f; EngineHost.FrameStep = 0.02f;
			EngineHost.LaunchURL = null;
			EngineHost.TestDevice = false;
			EngineHost.Dialog = null;
			dialogPressFrame = -1;
			sceneName = null;
			Application.ResetState();
			PlayerPrefs.ClearCache();
		}

		// ---- assets ----
		internal static Object FindAsset(string path, Type type)
		{
			if (path != null && assets.TryGetValue(path, out var list))
				foreach (var a in list) if (type.IsInstanceOfType(a) && !a.destroyed) return a;
			return null;
		}

		internal static AssetBundle FindBundle(string url)
		{
			foreach (var pair in assets)
				if (string.Equals(url, pair.Key, StringComparison.OrdinalIgnoreCase) || url.EndsWith("/" + pair.Key, StringComparison.OrdinalIgnoreCase))
					foreach (var a in pair.Value) if (a is AssetBundle b) return b;
			return null;
		}
	}
}
