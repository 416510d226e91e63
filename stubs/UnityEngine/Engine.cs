// Part of the engine stand-in: a plain replacement for the Unity engine (no rendering).
//
// Engine: the frame loop on simulated time, the life cycle of scripts, scenes, prefabs and the
// input queue. This is the public API the host and the tests drive:
//
//   Engine.Reset()                          everything back to a fresh start (objects, time, input, prefs, scenes)
//   Engine.DataPath = "dir"                 Application.persistentDataPath (PlayerPrefs live there too)
//   Engine.RegisterScene(name, builder)     builder: an Action creating the scene's objects
//   Engine.RegisterPrefab(path, gameObject) a template for Resources.Load(path); kept out of the scene
//   Engine.MakeTemplate(gameObject)         an inactive template kept out of the scene (a prefab a field points at)
//   Engine.Build(action)                    runs action the way a scene is built: Awake after all objects, then blanks
//   Engine.LoadScene(name)                  loads a scene now (Application.LoadLevel waits for the end of the next frame)
//   Engine.Step(n)                          runs n frames of 1/60 s of simulated time
//   Engine.QueueKeys(keys...)               keys held together for one frame
//   Engine.QueueTouch(x, y)                 a touch (and mouse button 0) down for one frame, up the next
//   Engine.Pause(bool) / Engine.Quit()      OnApplicationPause(bool) / OnApplicationQuit to every script
//   Engine.RunOnMainThread(action)          thread safe: the action runs on the frame loop at the next frame
//   Engine.BeginWork()/EndWork()/WaitForWork(timeout)  outstanding background work (e.g. an HTTP request)
//   Engine.Logs, Engine.LogWriter           what Debug.Log* printed; where it prints (null: nowhere)
//   Engine.OpenedURLs                       what Application.OpenURL was asked to open
//   Engine.Roots()                          the scene's root objects in creation order
//   Engine.QuitRequested                    set by Application.Quit
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	public static class Engine
	{
		public const int FramesPerSecond = 60;

		// --- objects ---
		static List<GameObject> objects = new List<GameObject>();
		static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static List<MonoBehaviour> startPending = new List<MonoBehaviour>();
		static List<MonoBehaviour> updaters = new List<MonoBehaviour>();
		static List<MonoBehaviour> lateUpdaters = new List<MonoBehaviour>();
		/// <summary>Live components by their exact type, in creation order (for the Find* searches).</summary>
		static Dictionary<Type, List<Component>> byType = new Dictionary<Type, List<Component>>();
		static int mainThreadId = Thread.CurrentThread.ManagedThreadId;
		static long creationCounter;
		static int buildDepth;
		static List<GameObject> building = new List<GameObject>();
		static List<KeyValuePair<Object, double>> pendingDestroy = new List<KeyValuePair<Object, double>>();

		// --- scenes and prefabs ---
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
		static string pendingScene;

		/// <summary>The name of the scene loaded last.</summary>
		public static string CurrentScene { get; private set; }

		// --- invokes and coroutines ---
		sealed class InvokeEntry
		{
			public MonoBehaviour target; public string method; public double due; public float repeat; public long seq; public bool cancelled;
		}
		static List<InvokeEntry> invokes = new List<InvokeEntry>();
		static long invokeSeq;
		static List<Coroutine> coroutines = new List<Coroutine>();

		// --- threads ---
		static ConcurrentQueue<Action> mainThreadQueue = new ConcurrentQueue<Action>();
		static int pendingWork;

		internal static bool IsMainThread { get { return Thread.CurrentThread.ManagedThreadId == mainThreadId; } }
		internal static readonly object logLock = new object();

		/// <summary>Set by Application.Quit.</summary>
		public static bool QuitRequested { get; internal set; }

		/// <summary>Every Debug.Log* message since the last Reset (type and text).</summary>
		public static readonly List<KeyValuePair<LogType, string>> Logs = new List<KeyValuePair<LogType, string>>();
		/// <summary>The URLs Application.OpenURL was asked to open since the last Reset.</summary>
		public static IReadOnlyList<string> OpenedURLs { get { return Application.openedURLs; } }

		/// <summary>Where Debug.Log* prints; the console by default, null for nowhere.</summary>
		public static System.IO.TextWriter LogWriter = Console.Out;

		/// <summary>Application.persistentDataPath; PlayerPrefs are kept in a file there.</summary>
		public static string DataPath
		{
			get { return Application.dataFolder; }
			set { Application.SetDataFolder(value); PlayerPrefs.Unload(); }
		}

		// ================================================================ setup

		/// <summary>Destroys every object (with OnDisable/OnDestroy) and clears all engine state.</summary>
		public static void Reset()
		{
			// work still in flight from the last game would post its callbacks into the new one
			WaitForWork(10);
			buildDepth = 0;
			Application.ResetState(); // before the destroys: the old game's log handler gets none of their logs
			System.IO.TextWriter writer = LogWriter;
			LogWriter = null;
			try { DestroyAllRoots(); }
			finally { LogWriter = writer; }
			objects = new List<GameObject>();
			behaviours = new List<MonoBehaviour>();
			startPending = new List<MonoBehaviour>();
			updaters = new List<MonoBehaviour>();
			lateUpdaters = new List<MonoBehaviour>();
			byType = new Dictionary<Type, List<Component>>();
			mainThreadId = Thread.CurrentThread.ManagedThreadId;
			building = new List<GameObject>();
			pendingDestroy = new List<KeyValuePair<Object, double>>();
			scenes.Clear();
			prefabs.Clear();
			pendingScene = null;
			CurrentScene = null;
			invokes = new List<InvokeEntry>();
			coroutines = new List<Coroutine>();
			mainThreadQueue = new ConcurrentQueue<Action>();
			Interlocked.Exchange(ref pendingWork, 0);
			QuitRequested = false;
			lock (logLock) Logs.Clear();
			Time.ResetClock();
			Input.ResetState();
			Random.InitState(new System.Random().Next());
			PlayerPrefs.Unload();
			Resources.ResetState();
			Screen.ResetState();
		}

		static void SafeDestroy(Object o)
		{
			try { DestroyNow(o); } catch (Exception e) { Debug.LogException(e); }
		}

		static void DestroyAllRoots()
		{
			foreach (GameObject go in new List<GameObject>(objects))
				if (!go.isDestroyed && go.transformField.parentField == null) SafeDestroy(go);
		}

		public static void RegisterScene(string name, Action builder) { scenes[name] = builder; }

		/// <summary>Makes the object an inactive template kept out of the scene: no life-cycle calls, not found by searches.</summary>
		public static GameObject MakeTemplate(GameObject go)
		{
			if (go.transformField.parentField != null) go.transformField.SetParent(null, false);
			bool before = go.activeInHierarchy;
			go.isTemplate = true;
			ActiveChanged(go, before);
			return go;
		}

		/// <summary>A prefab for Resources.Load(path): an inactive template that survives scene loads.</summary>
		public static void RegisterPrefab(string path, GameObject go)
		{
			MakeTemplate(go);
			go.persistentTemplate = true;
			GameObject old;
			prefabs.TryGetValue(NormalizePath(path), out old);
			prefabs[NormalizePath(path)] = go;
			// a template replaced under its only path is dropped
			if (old != null && old != go && !prefabs.ContainsValue(old)) SafeDestroy(old);
		}

		internal static GameObject FindPrefab(string path)
		{
			GameObject go;
			return prefabs.TryGetValue(NormalizePath(path), out go) && !go.isDestroyed ? go : null;
		}

		static string NormalizePath(string p) { return p.Replace('\\', '/').Trim('/'); }

		/// <summary>
		/// Runs action as a scene is built: objects created meanwhile get no Awake until it ends; then
		/// their null serialized references get blanks (strings, arrays and lists empty ones), then Awake/OnEnable run for the active scripts.
		/// </summary>
		public static void Build(Action action)
		{
			BeginBuild();
			try { action(); }
			catch (Exception e) { Debug.LogException(e); }
			finally { EndBuild(); }
		}

		internal static void BeginBuild() { buildDepth++; }

		internal static void EndBuild()
		{
			if (buildDepth > 1) { buildDepth--; return; }
			// blank fill while still building, so new blanks are collected (and filled) too
			for (int i = 0; i < building.Count; i++)
			{
				GameObject go = building[i];
				if (go.isDestroyed) continue;
				Cloner.FillBlanks(go, go.blankLevel);
			}
			List<GameObject> list = building;
			building = new List<GameObject>();
			buildDepth = 0;
			foreach (GameObject go in list) go.inBuild = false;
			foreach (GameObject go in list)
				if (!go.isDestroyed && go.activeInHierarchy) ActivateComponents(go);
		}

		/// <summary>Loads a scene now: the current scene's objects (not DontDestroyOnLoad ones) are destroyed, then the builder runs.</summary>
		public static void LoadScene(string name)
		{
			Action builder;
			if (!scenes.TryGetValue(name, out builder))
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered.");
				return;
			}
			foreach (GameObject go in new List<GameObject>(objects))
			{
				if (go.isDestroyed || go.transformField.parentField != null) continue;
				if (go.dontDestroyOnLoad || go.persistentTemplate) continue;
				SafeDestroy(go);
			}
			CurrentScene = name;
			Build(builder);
		}

		/// <summary>Application.LoadLevel: the load happens at the end of the (next) frame.</summary>
		internal static void RequestSceneLoad(string name) { pendingScene = name; }

		// ================================================================ registry

		internal static void Register(GameObject go)
		{
			go.creationOrder = ++creationCounter;
			objects.Add(go);
			if (buildDepth > 0) { building.Add(go); go.inBuild = true; }
		}

		internal static IEnumerable<GameObject> LiveObjects()
		{
			foreach (GameObject go in objects.ToArray())
				if (!go.isDestroyed) yield return go;
		}

		/// <summary>Every live scene object's root, in creation order.</summary>
		public static List<GameObject> Roots()
		{
			List<GameObject> list = new List<GameObject>();
			foreach (GameObject go in objects)
				if (!go.isDestroyed && go.transformField.parentField == null && !go.isTemplate) list.Add(go);
			return list;
		}

		/// <summary>Objects of the type on active objects (components: enabled or not), templates left out, in creation order.</summary>
		internal static List<Object> FindAll(Type type)
		{
			List<Object> found = new List<Object>();
			if (type == typeof(GameObject))
			{
				foreach (GameObject go in objects) if (!go.isDestroyed && go.activeInHierarchy) found.Add(go);
				return found;
			}
			if (!typeof(Component).IsAssignableFrom(type) && !type.IsAssignableFrom(typeof(Component)) && !type.IsInterface) return found;
			int sources = 0;
			foreach (KeyValuePair<Type, List<Component>> kv in byType)
			{
				if (!type.IsAssignableFrom(kv.Key)) continue;
				bool any = false, dead = false;
				foreach (Component c in kv.Value)
				{
					if (c.isDestroyed) { dead = true; continue; }
					if (c.gameObjectField.activeInHierarchy) { found.Add(c); any = true; }
				}
				if (dead) kv.Value.RemoveAll(c => c.isDestroyed);
				if (any) sources++;
			}
			if (sources > 1)
				found.Sort((a, b) =>
				{
					GameObject ga = ((Component)a).gameObjectField, gb = ((Component)b).gameObjectField;
					if (ga != gb) return ga.creationOrder.CompareTo(gb.creationOrder);
					return ga.components.IndexOf((Component)a).CompareTo(gb.components.IndexOf((Component)b));
				});
			return found;
		}

		internal static void Index(Component c)
		{
			List<Component> list;
			if (!byType.TryGetValue(c.GetType(), out list)) byType[c.GetType()] = list = new List<Component>();
			list.Add(c);
		}

		internal static bool PathMatches(Transform t, string path, bool rooted)
		{
			string[] parts = path.Split('/');
			Transform cur = t;
			for (int i = parts.Length - 1; i >= 0; i--)
			{
				if (cur == null || cur.gameObjectField.name != parts[i]) return false;
				cur = cur.parentField;
			}
			return !rooted || cur == null;
		}

		// ================================================================ life cycle

		internal static void ComponentAdded(Component c)
		{
			Index(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null) return;
			behaviours.Add(mb);
			startPending.Add(mb);
			ResolveFns(mb);
			if (mb.updateFn != null) updaters.Add(mb);
			if (mb.lateUpdateFn != null) lateUpdaters.Add(mb);
			GameObject go = c.gameObjectField;
			if (buildDepth > 0 && go.inBuild) return;
			if (go.activeInHierarchy) ActivateBehaviour(mb);
		}

		static void ActivateBehaviour(MonoBehaviour mb)
		{
			if (mb.isDestroyed || !mb.gameObjectField.activeInHierarchy) return;
			if (!mb.awoken)
			{
				mb.awoken = true;
				SendLifeCycle(mb, "Awake");
			}
			if (mb.enabledField && !mb.enableCalled && !mb.isDestroyed && mb.gameObjectField.activeInHierarchy)
			{
				mb.enableCalled = true;
				SendLifeCycle(mb, "OnEnable");
			}
		}

		static void ActivateComponents(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
				if (c is MonoBehaviour mb) ActivateBehaviour(mb);
		}

		/// <summary>Objects of the subtree that are active in the hierarchy, parents first.</summary>
		static void CollectActive(GameObject go, List<GameObject> list)
		{
			if (go.isDestroyed || !go.activeSelfField) return;
			list.Add(go);
			foreach (Transform ch in go.transformField.children.ToArray()) CollectActive(ch.gameObjectField, list);
		}

		internal static void ActiveChanged(GameObject go, bool before)
		{
			if (go.inBuild) return;
			bool after = go.activeInHierarchy;
			if (before == after) return;
			List<GameObject> list = new List<GameObject>();
			// the subtree below go whose own flags are on: these changed state together with go
			bool saved = go.activeSelfField;
			go.activeSelfField = true;
			CollectActive(go, list);
			go.activeSelfField = saved;
			if (after)
			{
				foreach (GameObject o in list)
					if (!o.isDestroyed && o.activeInHierarchy) ActivateComponents(o);
			}
			else
			{
				foreach (GameObject o in list)
					foreach (Component c in o.components.ToArray())
					{
						MonoBehaviour mb = c as MonoBehaviour;
						if (mb == null || mb.isDestroyed) continue;
						StopCoroutines(mb, x => true);
						if (mb.enableCalled)
						{
							mb.enableCalled = false;
							SendLifeCycle(mb, "OnDisable");
						}
					}
			}
		}

		internal static void ParentChanged(GameObject go, bool before) { ActiveChanged(go, before); }

		internal static void EnabledChanged(MonoBehaviour mb)
		{
			GameObject go = mb.gameObjectField;
			if (go == null || go.inBuild || mb.isDestroyed) return;
			if (mb.enabledField)
			{
				if (go.activeInHierarchy) ActivateBehaviour(mb);
			}
			else if (mb.enableCalled)
			{
				mb.enableCalled = false;
				SendLifeCycle(mb, "OnDisable");
			}
		}

		// ---- calling script methods by name (private, possibly inherited) ----
		static readonly Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();

		/// <summary>The script's own method of that name taking the given number of parameters (walking up to MonoBehaviour).</summary>
		internal static MethodInfo FindMethod(Type type, string name, int paramCount)
		{
			string key = type.AssemblyQualifiedName + "|" + name + "|" + paramCount;
			MethodInfo found;
			if (methodCache.TryGetValue(key, out found)) return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name || m.GetParameters().Length != paramCount || m.IsGenericMethodDefinition) continue;
					found = m;
					break;
				}
				if (found != null) break;
			}
			methodCache[key] = found;
			return found;
		}

		static bool HasMethodNamed(Type type, string name)
		{
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name) return true;
			return false;
		}

		/// <summary>Calls a method; an exception is logged (as the engine does) and swallowed. Returns what it returned.</summary>
		internal static object CallMethod(Object target, MethodInfo m, object[] args)
		{
			try { return m.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			catch (Exception e) { Debug.LogException(e); }
			return null;
		}

		/// <summary>Calls a life-cycle message if the script has it; a message returning IEnumerator runs as a coroutine.</summary>
		static void SendLifeCycle(MonoBehaviour mb, string name, params object[] args)
		{
			MethodInfo m = FindMethod(mb.GetType(), name, args.Length);
			if (m == null) return;
			object r = CallMethod(mb, m, args.Length == 0 ? null : args);
			if (r is IEnumerator e && !mb.isDestroyed) StartCoroutine(mb, e, null);
		}

		internal static void SendCollision(GameObject go, Collision collision)
		{
			foreach (Component c in go.components.ToArray())
				if (c is MonoBehaviour mb && !mb.isDestroyed && mb.awoken && mb.enabledField) SendLifeCycle(mb, "OnCollisionEnter", collision);
		}

		static void ResolveFns(MonoBehaviour mb)
		{
			mb.updateFn = MakeAction(mb, "Update");
			mb.lateUpdateFn = MakeAction(mb, "LateUpdate");
		}

		static Action MakeAction(MonoBehaviour mb, string name)
		{
			MethodInfo m = FindMethod(mb.GetType(), name, 0);
			if (m == null) return null;
			if (m.ReturnType == typeof(void)) return (Action)Delegate.CreateDelegate(typeof(Action), mb, m);
			return () => SendLifeCycle(mb, name);
		}

		/// <summary>Runs fn as the engine runs a script or an event: an exception is logged, not thrown.</summary>
		public static void RunFn(Action fn)
		{
			try { fn(); }
			catch (Exception e) { Debug.LogException(e); }
		}

		/// <summary>Sends OnApplicationPause(paused) to every script on an active object.</summary>
		public static void Pause(bool paused)
		{
			Broadcast("OnApplicationPause", paused);
		}

		/// <summary>Sends OnApplicationQuit to every script on an active object, saves PlayerPrefs, then destroys everything.</summary>
		public static void Quit()
		{
			Broadcast("OnApplicationQuit");
			PlayerPrefs.Save();
			DestroyAllRoots();
			QuitRequested = true;
		}

		static void Broadcast(string name, params object[] args)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (!mb.isDestroyed && mb.awoken && mb.gameObjectField.activeInHierarchy) SendLifeCycle(mb, name, args);
		}

		// ================================================================ frames

		/// <summary>Runs n frames of 1/60 s each.</summary>
		public static void Step(int n = 1)
		{
			for (int i = 0; i < n; i++) Frame();
		}

		static void Frame()
		{
			Time.Advance(1.0 / FramesPerSecond);
			Input.NextFrame();
			DrainMainThreadQueue();
			RunStarts();
			RunUpdates(false);
			Physics.StepBodies(Time.deltaTime);
			RunInvokes();
			ResumeCoroutines();
			RunUpdates(true);
			ProcessDestroys();
			if (pendingScene != null)
			{
				string s = pendingScene;
				pendingScene = null;
				LoadScene(s);
			}
		}

		static void RunStarts()
		{
			if (startPending.Count == 0) return;
			MonoBehaviour[] list = startPending.ToArray();
			foreach (MonoBehaviour mb in list)
			{
				if (mb.started || !mb.awoken || mb.isDestroyed || !mb.enabledField || !mb.gameObjectField.activeInHierarchy) continue;
				mb.started = true;
				SendLifeCycle(mb, "Start");
			}
			startPending.RemoveAll(mb => mb.started || mb.isDestroyed);
		}

		static void RunUpdates(bool late)
		{
			List<MonoBehaviour> source = late ? lateUpdaters : updaters;
			MonoBehaviour[] list = source.ToArray();
			bool dead = false;
			foreach (MonoBehaviour mb in list)
			{
				if (mb.isDestroyed) { dead = true; continue; }
				if (!mb.started || !mb.enabledField || !mb.gameObjectField.activeInHierarchy) continue;
				RunFn(late ? mb.lateUpdateFn : mb.updateFn);
			}
			if (dead) source.RemoveAll(b => b.isDestroyed);
			if (late && behaviours.Count > 64 && Time.frameCount % 60 == 0) behaviours.RemoveAll(b => b.isDestroyed);
		}

		// ---- invoke ----
		internal static void AddInvoke(MonoBehaviour mb, string method, float time, float repeat)
		{
			invokes.Add(new InvokeEntry { target = mb, method = method, due = Time.timeExact + Math.Max(0f, time), repeat = repeat, seq = ++invokeSeq });
		}

		internal static void CancelInvoke(MonoBehaviour mb, string method)
		{
			foreach (InvokeEntry e in invokes)
				if (e.target == (object)mb && (method == null || e.method == method)) e.cancelled = true;
			invokes.RemoveAll(e => e.cancelled);
		}

		const double Epsilon = 1e-6;

		static void RunInvokes()
		{
			double now = Time.timeExact;
			List<InvokeEntry> due = invokes.FindAll(e => !e.cancelled && e.due <= now + Epsilon);
			due.Sort((a, b) => a.due != b.due ? a.due.CompareTo(b.due) : a.seq.CompareTo(b.seq));
			foreach (InvokeEntry e in due)
			{
				int guard = 0;
				while (!e.cancelled && e.due <= now + Epsilon && guard++ < 1000)
				{
					if (e.target.isDestroyed) { e.cancelled = true; break; }
					if (e.repeat < 0) e.cancelled = true;
					else e.due += e.repeat > 0 ? e.repeat : 1.0 / FramesPerSecond;
					MethodInfo m = FindMethod(e.target.GetType(), e.method, 0);
					if (m == null)
					{
						e.cancelled = true;
						Debug.LogError("Trying to Invoke method: " + e.target.GetType().Name + "." + e.method + " couldn't be called."
							+ (HasMethodNamed(e.target.GetType(), e.method) ? " (Invoke calls parameterless methods only.)" : ""));
						break;
					}
					CallMethod(e.target, m, null);
				}
			}
			invokes.RemoveAll(e => e.cancelled || e.target.isDestroyed);
		}

		// ---- coroutines ----
		internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string methodName)
		{
			if (routine == null) return null;
			if (mb.isDestroyed || !mb.gameObjectField.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
				return null;
			}
			return Launch(mb, routine, methodName);
		}

		static Coroutine Launch(MonoBehaviour mb, IEnumerator routine, string methodName)
		{
			Coroutine c = new Coroutine { owner = mb, routine = routine, methodName = methodName };
			coroutines.Add(c);
			Advance(c);
			return c;
		}

		internal static Coroutine StartCoroutineByName(MonoBehaviour mb, string methodName, object value)
		{
			MethodInfo m = FindMethod(mb.GetType(), methodName, value == null ? 0 : 1) ?? FindMethod(mb.GetType(), methodName, value == null ? 1 : 0);
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			if (mb.isDestroyed || !mb.gameObjectField.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
				return null;
			}
			object[] args = m.GetParameters().Length == 0 ? null : new object[] { value };
			IEnumerator routine = CallMethod(mb, m, args) as IEnumerator;
			return routine == null ? null : Launch(mb, routine, methodName);
		}

		internal static void StopCoroutines(MonoBehaviour mb, Predicate<Coroutine> which)
		{
			foreach (Coroutine c in coroutines)
				if (!c.done && c.owner == (object)mb && which(c)) c.done = true;
		}

		static void Advance(Coroutine c)
		{
			if (c.done) return;
			bool more;
			try { more = c.routine.MoveNext(); }
			catch (Exception e) { Debug.LogException(e); more = false; }
			if (!more || c.done) { c.done = true; return; }
			object y = c.routine.Current;
			c.resumeAt = -1; c.waitFor = null;
			c.readyFrame = Time.frameCount + 1;
			if (y is WaitForSeconds w) c.resumeAt = Time.timeExact + w.seconds;
			else if (y is Coroutine co) c.waitFor = co;
			else if (y is IEnumerator e) c.waitFor = Launch(c.owner, e, null);
		}

		static void ResumeCoroutines()
		{
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.done) continue;
				if (c.owner.isDestroyed) { c.done = true; continue; }
				if (c.readyFrame > Time.frameCount) continue;
				if (c.waitFor != null) { if (!c.waitFor.done) continue; }
				else if (c.resumeAt >= 0 && Time.timeExact + Epsilon < c.resumeAt) continue;
				Advance(c);
			}
			coroutines.RemoveAll(c => c.done);
		}

		// ---- destroy ----
		internal static void QueueDestroy(Object obj, float t)
		{
			if (Object.IsNull(obj)) return;
			pendingDestroy.Add(new KeyValuePair<Object, double>(obj, Time.timeExact + Math.Max(0f, t)));
		}

		static void ProcessDestroys()
		{
			double now = Time.timeExact;
			List<KeyValuePair<Object, double>> list = pendingDestroy;
			pendingDestroy = new List<KeyValuePair<Object, double>>();
			foreach (var p in list)
			{
				if (p.Value <= now + Epsilon) SafeDestroy(p.Key);
				else pendingDestroy.Add(p);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (Object.IsNull(obj)) return;
			if (obj is GameObject go) { DestroyGameObject(go); return; }
			if (obj is Transform)
			{
				Debug.LogError("Destroying the transform component is not allowed; destroy the GameObject instead.");
				return;
			}
			if (obj is Component c)
			{
				if (c is MonoBehaviour mb)
				{
					StopCoroutines(mb, x => true);
					if (mb.enableCalled) { mb.enableCalled = false; SendLifeCycle(mb, "OnDisable"); }
					if (mb.awoken) SendLifeCycle(mb, "OnDestroy");
				}
				c.isDestroyed = true;
				c.gameObjectField?.components.Remove(c);
				return;
			}
			obj.isDestroyed = true;
		}

		static void DestroyGameObject(GameObject go)
		{
			List<GameObject> all = new List<GameObject>();
			CollectAll(go, all);
			foreach (GameObject o in all)
				foreach (Component c in o.components.ToArray())
					if (c is MonoBehaviour mb && !mb.isDestroyed)
					{
						StopCoroutines(mb, x => true);
						if (mb.enableCalled) { mb.enableCalled = false; SendLifeCycle(mb, "OnDisable"); }
					}
			foreach (GameObject o in all)
				foreach (Component c in o.components.ToArray())
					if (c is MonoBehaviour mb && !mb.isDestroyed && mb.awoken)
					{
						mb.awoken = false;
						SendLifeCycle(mb, "OnDestroy");
					}
			if (go.transformField.parentField != null) go.transformField.parentField.children.Remove(go.transformField);
			foreach (GameObject o in all)
			{
				o.isDestroyed = true;
				foreach (Component c in o.components) c.isDestroyed = true;
			}
			objects.RemoveAll(o => o.isDestroyed);
		}

		static void CollectAll(GameObject go, List<GameObject> list)
		{
			if (go.isDestroyed) return;
			list.Add(go);
			foreach (Transform ch in go.transformField.children.ToArray()) CollectAll(ch.gameObjectField, list);
		}

		// ================================================================ threads

		/// <summary>Thread safe: the action runs on the frame loop at the start of the next frame.</summary>
		public static void RunOnMainThread(Action action) { mainThreadQueue.Enqueue(action); }

		/// <summary>Marks background work started (e.g. an HTTP request in flight); pair with EndWork.</summary>
		public static void BeginWork() { Interlocked.Increment(ref pendingWork); }
		public static void EndWork() { Interlocked.Decrement(ref pendingWork); }
		/// <summary>Outstanding background work (BeginWork minus EndWork).</summary>
		public static int PendingWork { get { return Math.Max(0, Volatile.Read(ref pendingWork)); } }

		/// <summary>Blocks (real time, no frames run) until no background work is outstanding or the timeout passes. True when settled.</summary>
		public static bool WaitForWork(double timeoutSeconds)
		{
			DateTime end = DateTime.UtcNow.AddSeconds(timeoutSeconds);
			while (Volatile.Read(ref pendingWork) > 0)
			{
				if (DateTime.UtcNow > end) return false;
				Thread.Sleep(5);
			}
			return true;
		}

		static void DrainMainThreadQueue()
		{
			Action a;
			int n = mainThreadQueue.Count;
			while (n-- > 0 && mainThreadQueue.TryDequeue(out a)) RunFn(a);
		}

		// ================================================================ input

		/// <summary>Keys held together for one frame (down that frame, up the next).</summary>
		public static void QueueKeys(params KeyCode[] keys) { Input.Queue(keys, null); }

		/// <summary>A touch (and mouse button 0) at a screen position: down for one frame, up the next.</summary>
		public static void QueueTouch(float x, float y) { Input.QueueTouch(new Vector2(x, y)); }

		/// <summary>Frames of queued input not yet delivered.</summary>
		public static int PendingInputFrames { get { return Input.PendingFrames; } }
	}
}
