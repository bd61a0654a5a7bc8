// The host's handle on the engine stand-in: settings, scenes, the frame loop with Unity's message order, input feeding and reset.
//   ResourcesRoot          folder that Resources.Load reads (default: 001_Assets/Resources found above the working folder).
//   PlayerPrefsPath        file where PlayerPrefs are kept (default: <PersistentDataPath>/PlayerPrefs.txt).
//   PersistentDataPath     folder returned by Application.persistentDataPath (created on first use).
//   ScreenWidth/Height     Screen.width and Screen.height (default 1280 x 720).
//   Platform               Application.platform (default RuntimePlatform.Android).
//   SystemLanguage         Application.systemLanguage (default English).
//   FileRoot               folder that a relative file:// URL of WWW is read from (default: the working folder).
//   QuietLog               when true, Debug.Log prints nothing (warnings and errors still print).
//   FrameStep              seconds that Time advances each frame (default 1/30).
//   RegisterScene(n, b)    the builder that Application.LoadLevel(Async)(n) calls to make the scene's root objects.
//   Frame()                runs one frame: level load, Start, FixedUpdate, Invoke, Update, coroutines, LateUpdate,
//                          OnBecameVisible/OnBecameInvisible, end of frame, Destroy.
//   RunFrames(n)           runs n frames.
//   Reset()                destroys every object and clears the engine's static state (settings are kept).
//   Roots()                the root objects of the scene, in order.
//   MousePosition          Input.mousePosition.
//   SetMouseButton(b, p)   presses or releases mouse button b; GetMouseButtonDown/Up answer for the next frame.
//   SetTouches(t...)       the touches that Input reports during the next frame.
//   PressKey(k)            Input.GetKeyDown(k) and GetKey(k) answer true during the next frame, GetKeyUp the one after.
//   Exceptions             exceptions thrown by scripts called from the engine (logged, and kept here).
//   OpenedUrls             the URLs given to Application.OpenURL.
//   QuitRequested          true once Application.Quit has been called.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineHost
	{
		static string resourcesRoot;
		static string persistentDataPath;
		static string playerPrefsPath;

		public static string ResourcesRoot
		{
			get { if (resourcesRoot == null) resourcesRoot = DefaultResourcesRoot(); return resourcesRoot; }
			set { resourcesRoot = value; Resources.ClearCache(); }
		}

		public static string PersistentDataPath
		{
			get { if (persistentDataPath == null) persistentDataPath = Path.Combine(Path.GetTempPath(), "game-persistent"); return persistentDataPath; }
			set { persistentDataPath = value; }
		}

		public static string PlayerPrefsPath
		{
			get { return playerPrefsPath ?? Path.Combine(PersistentDataPath, "PlayerPrefs.txt"); }
			set { playerPrefsPath = value; PlayerPrefs.Unload(); }
		}

		public static int ScreenWidth = 1280;
		public static int ScreenHeight = 720;
		public static RuntimePlatform Platform = RuntimePlatform.Android;
		public static SystemLanguage SystemLanguage = SystemLanguage.English;
		public static bool QuietLog;
		public static string FileRoot = "";
		public static float FrameStep { get { return Time.step; } set { Time.step = value; } }

		public static readonly List<Exception> Exceptions = new List<Exception>();
		public static readonly List<string> OpenedUrls = new List<string>();
		public static bool QuitRequested { get; internal set; }

		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static readonly List<string> sceneOrder = new List<string>();
		static readonly List<GameObject> roots = new List<GameObject>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
		static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
		static readonly List<KeyValuePair<string, AsyncOperation>> pendingLevels = new List<KeyValuePair<string, AsyncOperation>>();
		internal static bool loadingAsset;

		class InvokeEntry
		{
			public MonoBehaviour owner;
			public string name;
			public float due;
			public float rate;
			public bool cancelled;
		}

		const int WaitNextFrame = 0, WaitSeconds = 1, WaitEndOfFrame = 2, WaitCoroutine = 3, WaitAsync = 4, WaitCustom = 5;

		static string DefaultResourcesRoot()
		{
			for (DirectoryInfo d = new DirectoryInfo(Directory.GetCurrentDirectory()); d != null; d = d.Parent)
			{
				string p = Path.Combine(d.FullName, "001_Assets", "Resources");
				if (Directory.Exists(p)) return p;
			}
			return Path.Combine(Directory.GetCurrentDirectory(), "Resources");
		}

		public static void RegisterScene(string name, Action build)
		{
			if (!scenes.ContainsKey(name)) sceneOrder.Add(name);
			scenes[name] = build;
		}

		public static GameObject[] Roots() { return RootsSnapshot(); }

		public static Vector3 MousePosition { get { return Input.s_MousePosition; } set { Input.s_MousePosition = value; } }

		public static void SetMouseButton(int button, bool pressed)
		{
			if (pressed && !Input.s_Held[button]) Input.s_Down[button] = true;
			if (!pressed && Input.s_Held[button]) Input.s_Up[button] = true;
			Input.s_Held[button] = pressed;
		}

		public static void SetTouches(params Touch[] touches) { Input.s_Touches = touches ?? new Touch[0]; }

		public static void PressKey(KeyCode key) { Input.s_KeysDown.Add(key); }

		public static void RunFrames(int n) { for (int i = 0; i < n; i++) Frame(); }

		public static void Frame()
		{
			LoadPendingLevels();
			// Time moves by the fixed FrameStep each frame, not by measured real time as in Unity.
			Time.Advance();
			behaviours.RemoveAll(b => b.m_Destroyed);
			MonoBehaviour[] list = behaviours.ToArray();

			foreach (MonoBehaviour mb in list)
			{
				if (mb.m_Started || !Runs(mb)) continue;
				mb.m_Started = true;
				MethodInfo start = Lifecycle(mb.GetType(), "Start");
				if (start == null) continue;
				object r = Call(mb, start, null);
				if (r is IEnumerator && Runs(mb)) mb.StartCoroutine((IEnumerator)r, "Start");
			}
			// FixedUpdate runs exactly once per frame, between Start and Update; Unity runs it
			// zero or more times per frame, once for each fixed time step that has passed.
			RunPhase(list, "FixedUpdate");
			RunInvokes();
			RunPhase(list, "Update");
			RunCoroutines(false);
			RunPhase(list, "LateUpdate");
			SendVisibility();
			RunCoroutines(true);
			RunDestroyQueue();
			coroutines.RemoveAll(c => c.done);
			Input.EndFrame();
		}

		public static void Reset()
		{
			foreach (GameObject root in RootsSnapshot()) DestroyNow(root);
			roots.Clear();
			behaviours.Clear();
			coroutines.Clear();
			invokes.Clear();
			destroyQueue.Clear();
			pendingLevels.Clear();
			scenes.Clear();
			sceneOrder.Clear();
			Exceptions.Clear();
			visibleRenderers.Clear();
			OpenedUrls.Clear();
			QuitRequested = false;
			Time.Reset();
			Random.Reset();
			Input.Reset();
			Resources.ClearCache();
			PlayerPrefs.Unload();
			Application.ResetState();
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
		}

		static bool Runs(MonoBehaviour mb)
		{
			return !mb.m_Destroyed && mb.m_Enabled && mb.m_Awoken && mb.m_GameObject != null && mb.m_GameObject.activeInHierarchy;
		}

		static void RunPhase(MonoBehaviour[] list, string message)
		{
			foreach (MonoBehaviour mb in list)
			{
				if (!mb.m_Started || !Runs(mb)) continue;
				MethodInfo m = Lifecycle(mb.GetType(), message);
				if (m != null) Call(mb, m, null);
			}
		}

		// Rendering: a renderer counts as seen while it is enabled on an active object in a camera's view (Renderer.isVisible);
		// the scripts on its object get OnBecameVisible when it starts to be, and OnBecameInvisible when it stops while they
		// still run.
		static readonly HashSet<Renderer> visibleRenderers = new HashSet<Renderer>();

		// Whether one of these cameras that draws that layer has some of the box around these world points in its screen
		// rectangle (cameras here cut by neither depth nor occlusion).
		public static bool InView(Camera[] cameras, int layer, Vector3[] points)
		{
			foreach (Camera c in cameras)
			{
				if ((c.cullingMask & (1 << layer)) == 0) continue;
				Vector2 min = new Vector2(float.MaxValue, float.MaxValue), max = new Vector2(float.MinValue, float.MinValue);
				foreach (Vector3 point in points)
				{
					Vector3 v = c.WorldToViewportPoint(point);
					min = Vector2.Min(min, v);
					max = Vector2.Max(max, v);
				}
				if (max.x >= 0f && min.x <= 1f && max.y >= 0f && min.y <= 1f) return true;
			}
			return false;
		}

		static void SendVisibility()
		{
			Renderer.renderers.RemoveAll(r => r.m_Destroyed || (r.m_GameObject != null && r.m_GameObject.m_IsAsset));
			visibleRenderers.RemoveWhere(r => r.m_Destroyed);
			Camera[] cameras = Camera.allCameras;
			foreach (Renderer r in Renderer.renderers.ToArray())
			{
				if (r.m_Destroyed || r.m_GameObject == null || !r.m_GameObject.m_InScene) continue;
				bool visible = r.SeenBy(cameras);
				if (visible == visibleRenderers.Contains(r)) continue;
				if (visible) visibleRenderers.Add(r);
				else visibleRenderers.Remove(r);
				string message = visible ? "OnBecameVisible" : "OnBecameInvisible";
				foreach (Component c in r.m_GameObject.m_Components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null && Runs(mb)) CallLifecycle(mb, message);
				}
			}
		}

		// Objects and the hierarchy.
		internal static GameObject[] RootsSnapshot()
		{
			roots.RemoveAll(g => g.m_Destroyed);
			return roots.ToArray();
		}

		internal static int RootIndex(GameObject go) { return roots.IndexOf(go); }
		internal static void RemoveRoot(GameObject go) { roots.Remove(go); }
		internal static void AddRoot(GameObject go) { if (go.m_InScene && !roots.Contains(go)) roots.Add(go); }

		internal static void AttachNew(GameObject go)
		{
			if (loadingAsset) { go.m_IsAsset = true; return; }
			go.m_InScene = true;
			roots.Add(go);
		}

		internal static void AttachClone(GameObject go)
		{
			Transform parent = go.transform.m_Parent;
			bool inScene = parent == null || parent.gameObject.m_InScene;
			MarkTree(go, inScene, loadingAsset || (parent != null && parent.gameObject.m_IsAsset));
			if (!inScene) return;
			if (parent == null) roots.Add(go);
			RegisterTree(go);
			if (go.activeInHierarchy) Activate(go);
		}

		static void MarkTree(GameObject go, bool inScene, bool asset)
		{
			go.m_InScene = inScene;
			go.m_IsAsset = asset;
			foreach (Transform child in go.transform.m_Children) MarkTree(child.gameObject, inScene, asset);
		}

		static void RegisterTree(GameObject go)
		{
			foreach (Component c in go.m_Components)
				if (c is MonoBehaviour) behaviours.Add((MonoBehaviour)c);
			foreach (Transform child in go.transform.m_Children) RegisterTree(child.gameObject);
		}

		internal static void ComponentAdded(Component c)
		{
			GameObject go = c.m_GameObject;
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null || !go.m_InScene) return;
			behaviours.Add(mb);
			if (!go.activeInHierarchy) return;
			mb.m_Awoken = true;
			CallLifecycle(mb, "Awake");
			if (mb.m_Enabled && !mb.m_EnableCalled && !mb.m_Destroyed && go.activeInHierarchy)
			{
				mb.m_EnableCalled = true;
				CallLifecycle(mb, "OnEnable");
			}
		}

		internal static void ActiveChanged(GameObject go, bool nowActive)
		{
			if (!go.m_InScene) return;
			if (nowActive) Activate(go);
			else Deactivate(go);
		}

		static void Activate(GameObject go)
		{
			foreach (Component c in go.m_Components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.m_Destroyed || !go.activeInHierarchy) continue;
				if (!mb.m_Awoken)
				{
					mb.m_Awoken = true;
					CallLifecycle(mb, "Awake");
				}
				if (mb.m_Enabled && !mb.m_EnableCalled && !mb.m_Destroyed && go.activeInHierarchy)
				{
					mb.m_EnableCalled = true;
					CallLifecycle(mb, "OnEnable");
				}
			}
			foreach (Transform child in go.transform.m_Children.ToArray())
				if (child.gameObject.activeInHierarchy && !child.gameObject.m_Destroyed) Activate(child.gameObject);
		}

		static void Deactivate(GameObject go)
		{
			foreach (Component c in go.m_Components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.m_Destroyed) continue;
				StopCoroutines(mb, null, null, null);
				if (mb.m_EnableCalled)
				{
					mb.m_EnableCalled = false;
					CallLifecycle(mb, "OnDisable");
				}
			}
			foreach (Transform child in go.transform.m_Children.ToArray())
				if (child.gameObject.m_ActiveSelf) Deactivate(child.gameObject);
		}

		internal static void EnabledChanged(MonoBehaviour mb)
		{
			GameObject go = mb.m_GameObject;
			if (go == null || !go.m_InScene || !go.activeInHierarchy || mb.m_Destroyed) return;
			if (mb.m_Enabled && !mb.m_EnableCalled)
			{
				mb.m_EnableCalled = true;
				CallLifecycle(mb, "OnEnable");
			}
			else if (!mb.m_Enabled && mb.m_EnableCalled)
			{
				mb.m_EnableCalled = false;
				CallLifecycle(mb, "OnDisable");
			}
		}

		// Destroy.
		internal static void ScheduleDestroy(Object obj, float t)
		{
			GameObject go = obj as GameObject ?? (obj is Component ? ((Component)obj).m_GameObject : null);
			if (go != null && go.m_IsAsset)
			{
				Debug.LogError("Destroying assets is not permitted to avoid data loss.");
				return;
			}
			destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + Mathf.Max(0f, t)));
		}

		static void RunDestroyQueue()
		{
			for (int guard = 0; guard < 100; guard++)
			{
				List<KeyValuePair<Object, float>> due = destroyQueue.FindAll(e => e.Value <= Time.time + 1E-06f);
				if (due.Count == 0) return;
				destroyQueue.RemoveAll(e => e.Value <= Time.time + 1E-06f);
				foreach (KeyValuePair<Object, float> e in due) DestroyNow(e.Key);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (ReferenceEquals(obj, null) || obj.m_Destroyed) return;
			GameObject go = obj as GameObject;
			if (go != null)
			{
				if (go.m_InScene && go.activeInHierarchy) Deactivate(go);
				Transform parent = go.transform.m_Parent;
				if (parent != null) parent.m_Children.Remove(go.transform);
				else roots.Remove(go);
				DestroyTree(go);
				return;
			}
			if (obj is Transform)
			{
				Debug.LogError("Destroying the Transform component is not permitted. Destroy the GameObject instead.");
				return;
			}
			Component c = obj as Component;
			if (c != null)
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null) EndBehaviour(mb, true);
				if (c.m_GameObject != null) c.m_GameObject.m_Components.Remove(c);
				c.m_Destroyed = true;
				return;
			}
			obj.m_Destroyed = true;
		}

		static void DestroyTree(GameObject go)
		{
			foreach (Component c in go.m_Components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null) EndBehaviour(mb, false);
				c.m_Destroyed = true;
			}
			foreach (Transform child in go.transform.m_Children.ToArray()) DestroyTree(child.gameObject);
			go.m_Destroyed = true;
			go.m_InScene = false;
		}

		static void EndBehaviour(MonoBehaviour mb, bool disable)
		{
			if (mb.m_Destroyed) return;
			StopCoroutines(mb, null, null, null);
			CancelInvoke(mb, null);
			if (disable && mb.m_EnableCalled)
			{
				mb.m_EnableCalled = false;
				CallLifecycle(mb, "OnDisable");
			}
			if (mb.m_Awoken && mb.m_GameObject != null && mb.m_GameObject.m_InScene) CallLifecycle(mb, "OnDestroy");
			mb.m_Destroyed = true;
		}

		// Levels.
		internal static AsyncOperation QueueLevel(string name)
		{
			AsyncOperation op = new AsyncOperation();
			pendingLevels.Add(new KeyValuePair<string, AsyncOperation>(name, op));
			return op;
		}

		internal static int SceneIndex(string name) { return sceneOrder.IndexOf(name); }
		internal static string SceneName(int index) { return index >= 0 && index < sceneOrder.Count ? sceneOrder[index] : null; }

		static void LoadPendingLevels()
		{
			while (pendingLevels.Count > 0)
			{
				KeyValuePair<string, AsyncOperation> next = pendingLevels[0];
				if (!next.Value.allowSceneActivation)
				{
					next.Value.m_Progress = 0.9f;
					return;
				}
				pendingLevels.RemoveAt(0);
				LoadLevelNow(next.Key);
				// An asynchronous load is done in one step at the start of the frame after it was
				// queued: progress stays 0 until then (0.9 while activation is held back) and
				// jumps to 1, where Unity advances it across frames.
				next.Value.Finish();
			}
		}

		static void LoadLevelNow(string name)
		{
			Action build;
			if (!scenes.TryGetValue(name, out build))
			{
				Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			foreach (GameObject root in RootsSnapshot())
				if (!root.m_DontDestroyOnLoad) DestroyNow(root);
			destroyQueue.RemoveAll(e => e.Key.m_Destroyed);
			Application.s_LoadedLevelName = name;
			Application.s_LoadedLevel = sceneOrder.IndexOf(name);
			Time.levelLoadTime = Time.time;
			List<GameObject> kept = new List<GameObject>(RootsSnapshot());
			try { build(); }
			catch (Exception e) { Exceptions.Add(e); Debug.LogException(e); }
			foreach (GameObject root in kept)
				if (!root.m_Destroyed) root.BroadcastMessage("OnLevelWasLoaded", Application.s_LoadedLevel, SendMessageOptions.DontRequireReceiver);
		}

		internal static void SendToAll(string message, object value)
		{
			foreach (GameObject root in RootsSnapshot())
				if (!root.m_Destroyed) root.BroadcastMessage(message, value, SendMessageOptions.DontRequireReceiver);
		}

		// Coroutines.
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			Coroutine co = new Coroutine();
			co.owner = owner;
			co.routine = routine;
			co.methodName = methodName;
			coroutines.Add(co);
			Step(co);
			return co;
		}

		static void Step(Coroutine co)
		{
			while (!co.done)
			{
				if (co.owner.m_Destroyed || co.owner.m_GameObject == null || !co.owner.m_GameObject.activeInHierarchy) { co.done = true; return; }
				bool more;
				try { more = co.routine.MoveNext(); }
				catch (Exception e)
				{
					Exceptions.Add(e);
					Debug.LogException(e);
					more = false;
				}
				if (co.done) return;
				if (!more)
				{
					co.done = true;
					foreach (Coroutine waiter in coroutines.ToArray())
						if (!waiter.done && waiter.wait == WaitCoroutine && waiter.waitOn == co) Step(waiter);
					return;
				}
				object y = co.routine.Current;
				co.waitOn = null;
				if (y == null || y is WaitForFixedUpdate) { co.wait = WaitNextFrame; co.yieldFrame = Time.frameCount; return; }
				// The wait is checked against Time.time only, so a wait that is already due when
				// yielded from Start or Update resumes in that same frame's coroutine pass; Unity
				// resumes a WaitForSeconds on a later frame at the earliest.
				if (y is WaitForSeconds) { co.wait = WaitSeconds; co.resumeAt = Time.time + ((WaitForSeconds)y).m_Seconds; return; }
				if (y is WaitForEndOfFrame) { co.wait = WaitEndOfFrame; return; }
				if (y is Coroutine)
				{
					if (((Coroutine)y).done) continue;
					co.wait = WaitCoroutine; co.waitOn = y; return;
				}
				if (y is AsyncOperation || y is WWW) { co.wait = WaitAsync; co.waitOn = y; return; }
				if (y is CustomYieldInstruction) { co.wait = WaitCustom; co.waitOn = y; return; }
				if (y is IEnumerator)
				{
					Coroutine child = StartCoroutine(co.owner, (IEnumerator)y, null);
					if (child.done) continue;
					co.wait = WaitCoroutine; co.waitOn = child; return;
				}
				co.wait = WaitNextFrame; co.yieldFrame = Time.frameCount;
				return;
			}
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.done) continue;
				bool ready;
				if (endOfFrame) ready = co.wait == WaitEndOfFrame;
				else switch (co.wait)
				{
					case WaitNextFrame: ready = Time.frameCount > co.yieldFrame; break;
					case WaitSeconds: ready = Time.time >= co.resumeAt - 1E-06f; break;
					case WaitAsync: ready = co.waitOn is WWW ? ((WWW)co.waitOn).isDone : ((AsyncOperation)co.waitOn).isDone; break;
					case WaitCustom: ready = !((CustomYieldInstruction)co.waitOn).keepWaiting; break;
					default: ready = false; break;
				}
				if (ready) Step(co);
			}
		}

		internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine, Coroutine which, string methodName)
		{
			foreach (Coroutine co in coroutines)
			{
				if (co.owner != owner || co.done) continue;
				if (routine != null && co.routine != routine) continue;
				if (which != null && co != which) continue;
				if (methodName != null && co.methodName != methodName) continue;
				co.done = true;
			}
		}

		// Invoke.
		internal static void AddInvoke(MonoBehaviour owner, string name, float time, float rate)
		{
			InvokeEntry e = new InvokeEntry();
			e.owner = owner;
			e.name = name;
			e.due = Time.time + Mathf.Max(0f, time);
			e.rate = rate;
			invokes.Add(e);
		}

		internal static void CancelInvoke(MonoBehaviour owner, string name)
		{
			foreach (InvokeEntry e in invokes)
				if (e.owner == owner && (name == null || e.name == name)) e.cancelled = true;
			invokes.RemoveAll(e => e.cancelled);
		}

		internal static bool IsInvoking(MonoBehaviour owner, string name)
		{
			foreach (InvokeEntry e in invokes)
				if (!e.cancelled && e.owner == owner && (name == null || e.name == name)) return true;
			return false;
		}

		static void RunInvokes()
		{
			foreach (InvokeEntry e in invokes.ToArray())
			{
				if (e.cancelled) continue;
				if (e.owner.m_Destroyed) { e.cancelled = true; continue; }
				if (Time.time < e.due - 1E-06f) continue;
				if (e.rate > 0f) e.due += e.rate;
				else e.cancelled = true;
				MethodInfo m = Lifecycle(e.owner.GetType(), e.name);
				if (m == null) Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.name + " couldn't be called.");
				else Call(e.owner, m, null);
			}
			invokes.RemoveAll(e => e.cancelled);
		}

		// Reflection: messages and lifecycle methods, private ones and those of base classes included.
		static readonly Dictionary<string, MethodInfo[]> messageCache = new Dictionary<string, MethodInfo[]>();

		static MethodInfo[] Candidates(Type type, string name)
		{
			string key = type.AssemblyQualifiedName + "|" + name;
			MethodInfo[] found;
			if (messageCache.TryGetValue(key, out found)) return found;
			List<MethodInfo> list = new List<MethodInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length <= 1 && !m.ContainsGenericParameters) list.Add(m);
			found = list.ToArray();
			messageCache[key] = found;
			return found;
		}

		internal static MethodInfo Lifecycle(Type type, string name)
		{
			foreach (MethodInfo m in Candidates(type, name))
				if (m.GetParameters().Length == 0) return m;
			return null;
		}

		internal static MethodInfo FindMessageMethod(Type type, string name, object value)
		{
			MethodInfo[] all = Candidates(type, name);
			if (value != null)
				foreach (MethodInfo m in all)
				{
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == 1 && ps[0].ParameterType.IsInstanceOfType(value)) return m;
				}
			foreach (MethodInfo m in all)
				if (m.GetParameters().Length == 0) return m;
			if (value == null)
				foreach (MethodInfo m in all) return m;
			return null;
		}

		static void CallLifecycle(MonoBehaviour mb, string name)
		{
			MethodInfo m = Lifecycle(mb.GetType(), name);
			if (m == null) return;
			object r = Call(mb, m, null);
			// Any lifecycle message that returns an IEnumerator is run as a coroutine here, Awake
			// included; Unity does not run Awake as a coroutine.
			if (r is IEnumerator && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy) mb.StartCoroutine((IEnumerator)r, name);
		}

		internal static object Call(MonoBehaviour mb, MethodInfo m, object[] args)
		{
			try { return m.Invoke(mb, args); }
			catch (TargetInvocationException e)
			{
				Exception inner = e.InnerException ?? e;
				Exceptions.Add(inner);
				Debug.LogException(inner);
				return null;
			}
		}
	}
}
