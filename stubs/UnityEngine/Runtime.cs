// Stand-in for the Unity engine (no Unity here): time, input, logging, application, player prefs,
// resources, scenes, events and the attributes src/ uses, written from what src/ calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine.Events;

namespace UnityEngine
{
	public static class Time
	{
		static float _deltaTime;
		internal static bool inFixedStep;
		public static float timeScale { get; set; } = 1f;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float deltaTime => inFixedStep ? fixedDeltaTime : _deltaTime;
		public static float unscaledDeltaTime { get; private set; }
		public static float time { get; private set; }
		public static float unscaledTime { get; private set; }
		public static int frameCount { get; private set; }

		internal static void Reset()
		{
			timeScale = 1f;
			time = unscaledTime = _deltaTime = unscaledDeltaTime = 0f;
			frameCount = 0;
		}

		internal static void BeginFrame()
		{
			frameCount++;
			unscaledDeltaTime = Host.FrameTime;
			unscaledTime += unscaledDeltaTime;
			// deltaTime here has no upper limit, unlike Unity, which clamps it to
			// Time.maximumDeltaTime after a long frame.
			_deltaTime = unscaledDeltaTime * timeScale;
			time += _deltaTime;
		}
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> _held = new HashSet<KeyCode>(), _previous = new HashSet<KeyCode>();

		internal static void Reset() { _held.Clear(); _previous.Clear(); }

		internal static void BeginFrame(IEnumerable<KeyCode> held)
		{
			_previous.Clear();
			_previous.UnionWith(_held);
			_held.Clear();
			_held.UnionWith(held);
		}

		public static bool GetKey(KeyCode key) => _held.Contains(key);
		public static bool GetKeyDown(KeyCode key) => _held.Contains(key) && !_previous.Contains(key);

		public static float GetAxisRaw(string axisName)
		{
			switch (axisName)
			{
				case "Horizontal": return Axis(KeyCode.D, KeyCode.RightArrow, KeyCode.A, KeyCode.LeftArrow);
				case "Vertical": return Axis(KeyCode.W, KeyCode.UpArrow, KeyCode.S, KeyCode.DownArrow);
				default: throw new ArgumentException($"Input Axis {axisName} is not setup.");
			}
		}

		static float Axis(KeyCode pos, KeyCode pos2, KeyCode neg, KeyCode neg2) =>
			(GetKey(pos) || GetKey(pos2) ? 1f : 0f) - (GetKey(neg) || GetKey(neg2) ? 1f : 0f);
	}

	public enum LogType { Error, Warning, Log, Exception }

	public static class Debug
	{
		static void Write(LogType type, string prefix, object message)
		{
			string text = message?.ToString() ?? "Null";
			Console.WriteLine(prefix + text);
			Application.RaiseLog(text, type);
		}
		/// <summary>
		/// The context argument is ignored in this stub, while Unity uses it to link the console
		/// entry to that object in the Editor.
		/// </summary>
		public static void Log(object message, Object context = null) => Write(LogType.Log, "", message);
		public static void LogWarning(object message, Object context = null) => Write(LogType.Warning, "Warning: ", message);
		public static void LogError(object message, Object context = null) => Write(LogType.Error, "Error: ", message);
		public static void LogException(Exception exception, Object context = null) => Write(LogType.Exception, "Exception: ", exception);
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		/// <summary>
		/// stackTrace is always empty in this stub, while Unity passes the call stack text there
		/// when stack-trace logging is on.
		/// </summary>
		internal static void RaiseLog(string text, LogType type) => logMessageReceived?.Invoke(text, "", type);

		/// <summary>
		/// Fixed at true here, while in Unity it is false in the Editor outside play mode.
		/// </summary>
		public static bool isPlaying => true;
		/// <summary>Ends the run: the host plays no more frames.</summary>
		public static void Quit() => Host.QuitRequested = true;
		/// <summary>True only for scenes the start registered.</summary>
		public static bool CanStreamedLevelBeLoaded(string levelName) => Host.SceneIndex(levelName) >= 0;
	}

	/// <summary>Kept in a small file, so a saved value is there at the next start.</summary>
	public static class PlayerPrefs
	{
		public static string FilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "topdown-survival", "playerprefs.txt");
		static Dictionary<string, string> _values;

		internal static void Reload() => _values = null;

		static Dictionary<string, string> Values()
		{
			if (_values != null) return _values;
			_values = new Dictionary<string, string>();
			if (File.Exists(FilePath))
				foreach (string line in File.ReadAllLines(FilePath))
				{
					int eq = line.IndexOf('=');
					if (eq > 0) _values[line.Substring(0, eq)] = line.Substring(eq + 1);
				}
			return _values;
		}

		public static float GetFloat(string key, float defaultValue = 0f) =>
			Values().TryGetValue(key, out string v) && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : defaultValue;

		public static void SetFloat(string key, float value)
		{
			Values()[key] = value.ToString("R", CultureInfo.InvariantCulture);
			// Each SetFloat writes the whole file at once, unlike Unity, which keeps the change in
			// memory until Save or a normal quit.
			Save();
		}

		public static void Save()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
			var lines = new List<string>();
			foreach (KeyValuePair<string, string> kv in Values()) lines.Add(kv.Key + "=" + kv.Value);
			File.WriteAllLines(FilePath, lines);
		}
	}

	public static class Resources
	{
		/// <summary>Assets registered by path (Host.Resource); none gives null.</summary>
		public static T Load<T>(string path) where T : Object =>
			Host.resources.TryGetValue(path, out Object o) ? o as T : null;
	}

	public struct LayerMask
	{
		int m_Mask;
		public int value { get => m_Mask; set => m_Mask = value; }
		public static implicit operator int(LayerMask mask) => mask.m_Mask;
		public static implicit operator LayerMask(int mask) => new LayerMask { m_Mask = mask };
		public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(Host.Layers, layerName);
		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (string n in layerNames)
			{
				int layer = NameToLayer(n);
				if (layer >= 0) mask |= 1 << layer;
			}
			return mask;
		}
	}

	public enum RuntimeInitializeLoadType { AfterSceneLoad }

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
	{
		public RuntimeInitializeLoadType loadType { get; }
		public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
	}

	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	/// <summary>
	/// These attributes drop their arguments, and in Unity they only change how the Inspector shows
	/// a field, so play runs the same either way.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class TextAreaAttribute : Attribute { public TextAreaAttribute(int minLines, int maxLines) { } }
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class MinAttribute : Attribute { public MinAttribute(float min) { } }
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class CreateAssetMenuAttribute : Attribute
	{
		public string fileName { get; set; }
		public string menuName { get; set; }
	}
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single }

	public struct Scene
	{
		public string name { get; }
		public int buildIndex { get; }
		internal Scene(string name, int buildIndex) { this.name = name; this.buildIndex = buildIndex; }
	}

	public static class SceneManager
	{
		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
		internal static void RaiseSceneLoaded(Scene scene) => sceneLoaded?.Invoke(scene, LoadSceneMode.Single);
		public static Scene GetActiveScene() => Host.activeScene;
		/// <summary>The load happens at the end of the frame: the old scene goes, the new one is built.</summary>
		public static void LoadScene(string sceneName) => Host.RequestLoad(Host.SceneIndex(sceneName));
		public static void LoadScene(int sceneBuildIndex) => Host.RequestLoad(sceneBuildIndex);
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	public class UnityEvent
	{
		readonly List<UnityAction> _calls = new List<UnityAction>();
		public void AddListener(UnityAction call) => _calls.Add(call);
		public void RemoveAllListeners() => _calls.Clear();
		public void Invoke()
		{
			foreach (UnityAction call in _calls.ToArray()) call();
		}
	}

	public class UnityEvent<T0>
	{
		readonly List<UnityAction<T0>> _calls = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) => _calls.Add(call);
		public void RemoveListener(UnityAction<T0> call) => _calls.Remove(call);
		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> call in _calls.ToArray()) call(arg0);
		}
	}
}
