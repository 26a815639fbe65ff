// Stand-in for the Unity engine (no Unity here): renderers, camera, canvas, audio, particles, IMGUI,
// UI and TextMeshPro. What would be drawn or played is kept as state; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
	/// <summary>
	/// Holds renderer, camera, particle, UI and TextMeshPro settings as plain fields that scripts
	/// set and the start program can read back, with a little logic where scripts read results, as
	/// in Camera, Slider and the IMGUI label list.
	/// </summary>
	public enum TextureFormat { RGBA32 = 4 }
	public enum FilterMode { Bilinear }
	public enum TextureWrapMode { Clamp }

	public class Texture : Object
	{
		public int width, height;
		public FilterMode filterMode;
		public TextureWrapMode wrapMode;
	}

	public class Texture2D : Texture
	{
		readonly Color[] _pixels;
		public Texture2D(int width, int height, TextureFormat format = TextureFormat.RGBA32, bool mipChain = true)
		{
			this.width = width;
			this.height = height;
			_pixels = new Color[width * height];
		}
		public void SetPixel(int x, int y, Color color) => _pixels[y * width + x] = color;
		public void Apply() { }
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public float pixelsPerUnit { get; private set; }
		/// <summary>
		/// The bounds are always centred on zero because the pivot passed to Create is dropped,
		/// while Unity offsets a sprite's bounds by its pivot; a 200 by 100 rect at 100 pixels per
		/// unit gives a size of 2 by 1.
		/// </summary>
		public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f));
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
			new Sprite { texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit };
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public int sortingOrder;
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
	}

	public class Camera : Behaviour
	{
		public float orthographicSize = 5f;
		public float aspect = 16f / 9f;

		/// <summary>The first enabled camera tagged MainCamera.</summary>
		public static Camera main
		{
			get
			{
				foreach (Camera c in Host.Live<Camera>()) if (c.enabled && c.CompareTag("MainCamera")) return c;
				return null;
			}
		}

		/// <summary>
		/// Only the position, orthographicSize and aspect are used; Unity would also apply the
		/// camera's rotation and, for a perspective camera, its projection.
		/// </summary>
		public Vector3 ViewportToWorldPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			return new Vector3(c.x + (p.x - 0.5f) * 2f * orthographicSize * aspect, c.y + (p.y - 0.5f) * 2f * orthographicSize, c.z + p.z);
		}
	}

	public class Canvas : Behaviour
	{
		public int sortingOrder;
		public static void ForceUpdateCanvases() { }
	}

	public class CanvasGroup : Behaviour
	{
		public float alpha = 1f;
	}

	public class AudioClip : Object { }

	public class AudioSource : Behaviour
	{
		public void PlayOneShot(AudioClip clip) { }
	}

	public static class AudioListener
	{
		public static float volume { get; set; } = 1f;
	}

	public enum ParticleSystemSimulationSpace { World }
	public enum ParticleSystemShapeType { Circle }
	public enum ParticleSystemStopBehavior { StopEmittingAndClear }

	public class ParticleSystemRenderer : Renderer { }

	[RequireComponent(typeof(ParticleSystemRenderer))]
	public class ParticleSystem : Component
	{
		public struct MinMaxCurve
		{
			public float constantMin, constantMax;
			public MinMaxCurve(float constant) { constantMin = constantMax = constant; }
			public MinMaxCurve(float min, float max) { constantMin = min; constantMax = max; }
			public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
		}

		public struct MinMaxGradient
		{
			public Color colorMin, colorMax;
			public MinMaxGradient(Color color) { colorMin = colorMax = color; }
			public MinMaxGradient(Color min, Color max) { colorMin = min; colorMax = max; }
		}

		public struct Burst
		{
			public float time;
			public short count;
			public Burst(float time, short count) { this.time = time; this.count = count; }
		}

		public class MainModule
		{
			public float duration = 5f;
			public bool loop = true, useUnscaledTime;
			public MinMaxCurve startLifetime = 5f, startSpeed = 5f, startSize = 1f;
			public MinMaxGradient startColor = new MinMaxGradient(Color.white);
			public ParticleSystemSimulationSpace simulationSpace;
		}

		public class EmissionModule
		{
			public MinMaxCurve rateOverTime = 10f;
			public Burst[] bursts = new Burst[0];
			public void SetBursts(Burst[] value) => bursts = value;
		}

		public class ShapeModule
		{
			public ParticleSystemShapeType shapeType;
			public float radius = 1f, arc = 360f;
		}

		readonly MainModule _main = new MainModule();
		readonly EmissionModule _emission = new EmissionModule();
		readonly ShapeModule _shape = new ShapeModule();
		public MainModule main => _main;
		public EmissionModule emission => _emission;
		public ShapeModule shape => _shape;
		public bool isPlaying { get; private set; }
		public void Play() => isPlaying = true;
		public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) => isPlaying = false;
	}

	public class GUIStyle { }
	public class GUISkin
	{
		public GUIStyle box = new GUIStyle();
	}

	public static class GUI
	{
		public static GUISkin skin { get; } = new GUISkin();
	}

	public static class GUILayout
	{
		/// <summary>The labels drawn by the last OnGUI pass, for the start to print.</summary>
		public static readonly List<string> labels = new List<string>();
		public static void BeginArea(Rect screenRect, GUIStyle style = null) { }
		public static void EndArea() { }
		public static void Label(string text) => labels.Add(text);
	}

	public static class Gizmos
	{
		public static Color color { get; set; }
		public static void DrawWireSphere(Vector3 center, float radius) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
	}
}

namespace UnityEngine.UI
{
	public class Graphic : MonoBehaviour
	{
		public Color color = Color.white;
		public bool raycastTarget = true;
	}

	public class Image : Graphic
	{
		// Simple stays: it is the default that PlayerHUD turns into Filled.
		public enum Type { Simple, Filled = 3 }
		public enum FillMethod { Horizontal }
		public enum OriginHorizontal { Left }

		public Type type;
		public FillMethod fillMethod;
		public int fillOrigin;
		float _fillAmount = 1f;
		public float fillAmount { get => _fillAmount; set => _fillAmount = Mathf.Clamp01(value); }
	}

	public class Selectable : MonoBehaviour
	{
		public bool interactable = true;
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
	}

	public class Slider : Selectable
	{
		public class SliderEvent : UnityEvent<float> { }
		public float minValue, maxValue = 1f;
		float _value;
		public SliderEvent onValueChanged { get; } = new SliderEvent();
		public float value
		{
			get => _value;
			set
			{
				float v = Mathf.Clamp(value, minValue, maxValue);
				if (v == _value) return;
				_value = v;
				onValueChanged.Invoke(v);
			}
		}
		public void SetValueWithoutNotify(float input) => _value = Mathf.Clamp(input, minValue, maxValue);
	}
}

namespace TMPro
{
	using UnityEngine;

	public class TMP_FontAsset : ScriptableObject { }

	public static class TMP_Settings
	{
		static TMP_FontAsset _default;
		public static TMP_FontAsset defaultFontAsset => _default ?? (_default = new TMP_FontAsset { name = "LiberationSans SDF" });
	}

	public class TMP_Text : UnityEngine.UI.Graphic
	{
		public string text = "";
		public TMP_FontAsset font;
	}

	public class TextMeshProUGUI : TMP_Text { }
}
