using System.Collections;
using UnityEngine;

/// <summary>
/// Simple death feedback (shockwave ring + sparks) spawned when the player dies.
/// Plays on its own detached root in unscaled time.
/// </summary>
public class PlayerDeathEffect : MonoBehaviour
{
	private static Sprite _shockwaveSprite;
	private SpriteRenderer _shockwaveRenderer;

	/// <summary>
	/// Spawns a detached FX root at position and plays the effect.
	/// The root is not parented to the (destroyed) player, so it still plays
	/// even if the player object is deleted in the same frame.
	/// </summary>
	public static void Play(Vector3 position, Color color)
	{
		GameObject go = new GameObject("PlayerDeathEffect");
		go.transform.position = position;

		PlayerDeathEffect fx = go.AddComponent<PlayerDeathEffect>();
		fx.Build(color);
		// The coroutine runs on the new root, so it keeps going after the player is destroyed.
		fx.StartCoroutine(fx.PlayRoutine());
	}

	private void Build(Color color)
	{
		// Shockwave ring
		GameObject shockwaveGO = new GameObject("DeathShockwave");
		shockwaveGO.transform.SetParent(transform, false);
		_shockwaveRenderer = shockwaveGO.AddComponent<SpriteRenderer>();
		_shockwaveRenderer.sprite = GetShockwaveSprite();
		_shockwaveRenderer.color = new Color(color.r, color.g, color.b, 0.85f);
		_shockwaveRenderer.sortingOrder = 250;

		// Sparks burst (runs in unscaled time so the burst still shows at paused timeScale 0)
		GameObject sparksGO = new GameObject("DeathSparks");
		sparksGO.transform.SetParent(transform, false);
		ParticleSystem ps = sparksGO.AddComponent<ParticleSystem>();
		// A system added in code starts playing at once, and duration can only be set while stopped.
		ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
		ParticleSystem.MainModule main = ps.main;
		main.duration = 0.45f;
		main.loop = false;
		main.startLifetime = new ParticleSystem.MinMaxCurve(0.35f, 0.75f);
		main.startSpeed = new ParticleSystem.MinMaxCurve(1.4f, 3.2f);
		main.startSize = new ParticleSystem.MinMaxCurve(0.04f, 0.12f);
		main.startColor = new ParticleSystem.MinMaxGradient(color, new Color(1f, 0.65f, 0.25f, 1f));
		main.simulationSpace = ParticleSystemSimulationSpace.World;
		// Unscaled time lets the sparks animate while timeScale is 0.
		main.useUnscaledTime = true;

		ParticleSystem.EmissionModule emission = ps.emission;
		// No continuous emission; one burst of 28 sparks at time zero is the whole effect.
		emission.rateOverTime = 0f;
		emission.SetBursts(new[]
		{
			new ParticleSystem.Burst(0f, 28)
		});

		ParticleSystem.ShapeModule shape = ps.shape;
		shape.shapeType = ParticleSystemShapeType.Circle;
		shape.radius = 0.25f;
		shape.arc = 360f;

		ParticleSystemRenderer psr = ps.GetComponent<ParticleSystemRenderer>();
		// Sparks sort above the ring at 250 so they draw on top of it.
		psr.sortingOrder = 260;

		ps.Play();
	}

	private IEnumerator PlayRoutine()
	{
		// Ring runs 0.65s in unscaled time, longer than the 0.45s emission; sparks still alive at
		// the end vanish when the root is destroyed.
		const float duration = 0.65f;
		float elapsed = 0f;

		while (elapsed < duration)
		{
			elapsed += Time.unscaledDeltaTime;
			float t = Mathf.Clamp01(elapsed / duration);
			// Ease-out cubic: the ring is at 87.5% of its size by half time while alpha falls
			// linearly.
			float eased = 1f - Mathf.Pow(1f - t, 3f);

			if (_shockwaveRenderer != null)
			{
				_shockwaveRenderer.transform.localScale = Vector3.one * Mathf.Lerp(0.25f, 2.2f, eased);
				Color c = _shockwaveRenderer.color;
				c.a = Mathf.Lerp(0.85f, 0f, t);
				_shockwaveRenderer.color = c;
			}

			yield return null;
		}

		Destroy(gameObject);
	}

	/// <summary>
	/// The ring texture is built once and cached in a static field for every later death.
	/// </summary>
	private static Sprite GetShockwaveSprite()
	{
		if (_shockwaveSprite != null) return _shockwaveSprite;

		const int size = 96;
		Texture2D tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
		tex.filterMode = FilterMode.Bilinear;
		tex.wrapMode = TextureWrapMode.Clamp;

		// Center of pixel space, 47.5 for 96 pixels, so the ring is symmetric.
		Vector2 center = new Vector2(size * 0.5f - 0.5f, size * 0.5f - 0.5f);
		float outer = size * 0.43f;
		float inner = size * 0.34f;

		for (int y = 0; y < size; y++)
		{
			for (int x = 0; x < size; x++)
			{
				float d = Vector2.Distance(new Vector2(x, y), center);

				// Keep only a ring (soft inner/outer edges for AA).
				float outerFade = Mathf.InverseLerp(outer + 1f, outer - 1f, d);
				float innerFade = Mathf.InverseLerp(inner - 1f, inner + 1f, d);
				float a = Mathf.Clamp01(outerFade * innerFade);

				tex.SetPixel(x, y, new Color(1f, 1f, 1f, a));
			}
		}

		tex.Apply();

		// At 64 pixels per unit the sprite is 1.5 units wide before scaling.
		_shockwaveSprite = Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 64f);
		return _shockwaveSprite;
	}
}
