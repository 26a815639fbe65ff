// Stand-in for the Unity engine (no Unity here): the player loop, scene loading and coroutines.
// The start program registers a builder for each scene and runs frames of 1/60 s through Host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	/// <summary>
	/// Runs the imitated player loop. Boot clears all static state and builds a registered scene.
	/// Each frame of Run starts pending scripts, then runs FixedUpdate and Physics2D steps from an
	/// accumulator, then Update, coroutines, LateUpdate and OnGUI, and finally due destroys and any
	/// requested scene load. Scripts get messages by reflection on their method names, with lookups
	/// cached per type, and a Coroutine records when a yielded routine may resume.
	/// </summary>
	public sealed class Coroutine
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal bool done;
		internal int yieldFrame;
		internal float resumeAt, resumeRealtimeAt;
	}

	public class YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public sealed class WaitForSecondsRealtime : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSecondsRealtime(float seconds) { this.seconds = seconds; }
	}

	public static class Host
	{
		public const float FrameTime = 1f / 60f;

		/// <summary>The layer table, filled by the start as the project's settings would.</summary>
		public static readonly string[] Layers = new string[32];
		/// <summary>The keys held during the next frames, set by the start.</summary>
		public static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
		public static bool QuitRequested { get; internal set; }

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<(string name, Action build)> scenes = new List<(string, Action)>();
		internal static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
		internal static bool loading;
		internal static Scene activeScene;
		static readonly List<Coroutine> _coroutines = new List<Coroutine>();
		static readonly List<(Object obj, float at)> _destroyQueue = new List<(Object, float)>();
		static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();
		static int _pendingScene = -1;
		static bool _afterFirstLoad;
		static float _fixedAccumulator;

		public static void RegisterScene(string name, Action build)
		{
			scenes.RemoveAll(s => s.name == name);
			scenes.Add((name, build));
		}

		/// <summary>Makes a prefab asset: outside every scene, it gets no messages and scene loads leave it.</summary>
		public static GameObject Prefab(string name) => new GameObject(name) { asset = true };

		/// <summary>Registers an asset that Resources.Load finds by path.</summary>
		public static void Resource(string path, Object asset) => resources[path] = asset;

		/// <summary>A fresh run: every object, clock and key state dropped, then the scene loaded.</summary>
		public static void Boot(string scene)
		{
			DestroyRoots(keepPersistent: false);
			_coroutines.Clear();
			_destroyQueue.Clear();
			Physics2D.contacts.Clear();
			GUILayout.labels.Clear();
			Held.Clear();
			Input.Reset();
			Time.Reset();
			PlayerPrefs.Reload();
			_fixedAccumulator = 0f;
			_pendingScene = -1;
			_afterFirstLoad = false;
			QuitRequested = false;
			int index = SceneIndex(scene);
			if (index < 0) throw new ArgumentException($"No scene '{scene}'; the scenes are {string.Join(", ", scenes.ConvertAll(s => s.name))}.");
			Load(index);
		}

		public static void Run(int frames)
		{
			for (int i = 0; i < frames && !QuitRequested; i++) Frame();
		}

		static void Frame()
		{
			Time.BeginFrame();
			Input.BeginFrame(Held);
			StartPending();
			_fixedAccumulator += Time.deltaTime;
			while (_fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
			{
				_fixedAccumulator -= Time.fixedDeltaTime;
				Time.inFixedStep = true;
				Broadcast("FixedUpdate");
				Physics2D.Step(Time.fixedDeltaTime);
				Time.inFixedStep = false;
				StartPending();
			}
			Broadcast("Update");
			StepCoroutines();
			Broadcast("LateUpdate");
			GUILayout.labels.Clear();
			// OnGUI is sent once per frame here, whereas Unity sends it once for each GUI event,
			// which is at least a layout pass and a repaint pass per frame.
			Broadcast("OnGUI");
			ProcessDestroys();
			if (_pendingScene >= 0)
			{
				int index = _pendingScene;
				_pendingScene = -1;
				Load(index);
			}
		}

		// ---------- scenes ----------

		internal static int SceneIndex(string name) => scenes.FindIndex(s => s.name == name);

		internal static void RequestLoad(int index)
		{
			if (index < 0 || index >= scenes.Count)
				Debug.LogError("Scene couldn't be loaded because it has not been added to the build settings.");
			else _pendingScene = index;
		}

		/// <summary>Destroys every scene object at the root, with its children; assets stay.</summary>
		static void DestroyRoots(bool keepPersistent)
		{
			foreach (GameObject go in objects.ToArray())
				if (!go.destroyed && !go.IsAsset && !(keepPersistent && go.persistent) && go.transform.parent == null) DestroyNow(go);
		}

		static void Load(int index)
		{
			DestroyRoots(keepPersistent: true);
			activeScene = new Scene(scenes[index].name, index);
			loading = true;
			try { scenes[index].build(); }
			finally { loading = false; }
			foreach (GameObject go in objects.ToArray())
				if (!go.destroyed && !go.IsAsset && go.transform.parent == null && go.activeInHierarchy) Activate(go);
			SceneManager.RaiseSceneLoaded(activeScene);
			if (!_afterFirstLoad)
			{
				_afterFirstLoad = true;
				RunInitializeMethods();
			}
			ProcessDestroys();
		}

		/// <summary>
		/// Only methods marked for AfterSceneLoad run, and only once after the first scene; Unity
		/// also runs BeforeSceneLoad and its other load types at their own points, which this stub
		/// never calls.
		/// </summary>
		static void RunInitializeMethods()
		{
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (a.IsDynamic || a.FullName.StartsWith("System") || a.FullName.StartsWith("Microsoft")) continue;
				Type[] types;
				try { types = a.GetTypes(); }
				catch (ReflectionTypeLoadException e) { types = Array.FindAll(e.Types, t => t != null); }
				foreach (Type t in types)
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()?.loadType == RuntimeInitializeLoadType.AfterSceneLoad)
							Call(m, null, null);
			}
		}

		// ---------- queries ----------

		/// <summary>Components (or GameObjects) of live, active scene objects, in creation order.</summary>
		internal static IEnumerable<T> Live<T>() where T : Object
		{
			foreach (GameObject go in objects.ToArray())
			{
				if (go.destroyed || !go.activeInHierarchy || go.IsAsset) continue;
				if (go is T g) yield return g;
				foreach (Component c in go.components.ToArray())
					if (c is T t && !c.destroyed) yield return t;
			}
		}

		// ---------- messages and lifetimes ----------

		static void Call(MethodInfo m, object target, object[] args)
		{
			try { m.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
		}

		internal static void Send(MonoBehaviour mb, string message, object arg = null)
		{
			Type type = mb.GetType();
			if (!_methods.TryGetValue((type, message), out MethodInfo m))
			{
				for (Type t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
					foreach (MethodInfo c in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (c.Name == message && c.GetParameters().Length <= 1) { m = c; break; }
				_methods[(type, message)] = m;
			}
			if (m == null) return;
			object[] args = m.GetParameters().Length == 1 ? new[] { arg } : null;
			if (m.ReturnType == typeof(IEnumerator))
			{
				try { mb.StartCoroutine((IEnumerator)m.Invoke(mb, args)); }
				catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
			}
			else Call(m, mb, args);
		}

		/// <summary>Awake once, then OnEnable while the script is enabled and its object active.</summary>
		internal static void Wake(MonoBehaviour mb)
		{
			if (mb.destroyed) return;
			if (!mb.awoken)
			{
				mb.awoken = true;
				Send(mb, "Awake");
			}
			if (mb.enabled && !mb.live && mb.gameObject.activeInHierarchy && !mb.destroyed)
			{
				mb.live = true;
				Send(mb, "OnEnable");
			}
		}

		static void Sleep(MonoBehaviour mb)
		{
			if (!mb.live) return;
			mb.live = false;
			Send(mb, "OnDisable");
		}

		internal static void EnabledChanged(MonoBehaviour mb)
		{
			if (mb.gameObject == null || mb.gameObject.IsAsset || loading) return;
			if (mb.enabled) { if (mb.awoken && mb.gameObject.activeInHierarchy) Wake(mb); }
			else Sleep(mb);
		}

		static void Each(GameObject go, bool activeOnly, Action<MonoBehaviour> action)
		{
			if (activeOnly && !go.activeInHierarchy) return;
			foreach (Component c in go.components.ToArray())
				if (c is MonoBehaviour mb) action(mb);
			foreach (Transform child in go.transform.children.ToArray()) Each(child.gameObject, activeOnly, action);
		}

		internal static void Activate(GameObject go) => Each(go, true, Wake);

		internal static void Deactivate(GameObject go) => Each(go, false, mb =>
		{
			Sleep(mb);
			StopCoroutines(mb);
		});

		internal static void QueueDestroy(Object obj, float t)
		{
			if (obj is null || obj.destroyed) return;
			_destroyQueue.Add((obj, Time.time + t));
		}

		static void ProcessDestroys()
		{
			for (int i = 0; i < _destroyQueue.Count; i++)
			{
				(Object obj, float at) = _destroyQueue[i];
				if (at > Time.time + 1e-5f) continue;
				_destroyQueue.RemoveAt(i--);
				DestroyNow(obj);
			}
		}

		static void DestroyNow(Object obj)
		{
			if (obj.destroyed) return;
			if (obj is GameObject go)
			{
				Each(go, false, mb => { Sleep(mb); StopCoroutines(mb); });
				Each(go, false, mb => { if (mb.awoken) Send(mb, "OnDestroy"); });
				go.transform.parent?.children.Remove(go.transform);
				MarkDestroyed(go);
			}
			else if (obj is Component c && !(c is Transform))
			{
				if (c is MonoBehaviour mb)
				{
					Sleep(mb);
					StopCoroutines(mb);
					if (mb.awoken) Send(mb, "OnDestroy");
				}
				c.gameObject.components.Remove(c);
				c.destroyed = true;
			}
			else obj.destroyed = true;
		}

		static void MarkDestroyed(GameObject go)
		{
			go.destroyed = true;
			foreach (Component c in go.components) c.destroyed = true;
			objects.Remove(go);
			foreach (Transform child in go.transform.children) MarkDestroyed(child.gameObject);
		}

		// ---------- the loop ----------

		static List<MonoBehaviour> Running()
		{
			var list = new List<MonoBehaviour>();
			foreach (MonoBehaviour mb in Live<MonoBehaviour>())
				if (mb.live && mb.started) list.Add(mb);
			return list;
		}

		static void Broadcast(string message)
		{
			foreach (MonoBehaviour mb in Running())
				if (mb.live && !mb.destroyed) Send(mb, message);
		}

		static void StartPending()
		{
			foreach (MonoBehaviour mb in Live<MonoBehaviour>())
			{
				if (!mb.live || mb.started) continue;
				mb.started = true;
				Send(mb, "Start");
			}
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError($"Coroutine couldn't be started because the game object '{owner.name}' is inactive!");
				return null;
			}
			var co = new Coroutine { owner = owner, routine = routine };
			Step(co);
			if (!co.done) _coroutines.Add(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine co in _coroutines) if (co.owner == (object)owner) co.done = true;
		}

		static void Step(Coroutine co)
		{
			try
			{
				if (!co.routine.MoveNext()) { co.done = true; return; }
			}
			catch (Exception e)
			{
				co.done = true;
				Debug.LogException(e);
				return;
			}
			co.yieldFrame = Time.frameCount;
			co.resumeAt = co.routine.Current is WaitForSeconds w ? Time.time + w.seconds : 0f;
			co.resumeRealtimeAt = co.routine.Current is WaitForSecondsRealtime r ? Time.unscaledTime + r.seconds : 0f;
		}

		static void StepCoroutines()
		{
			foreach (Coroutine co in _coroutines.ToArray())
			{
				if (co.done || co.yieldFrame >= Time.frameCount) continue;
				if (Time.time < co.resumeAt - 1e-5f || Time.unscaledTime < co.resumeRealtimeAt - 1e-5f) continue;
				Step(co);
			}
			_coroutines.RemoveAll(c => c.done);
		}
	}
}
