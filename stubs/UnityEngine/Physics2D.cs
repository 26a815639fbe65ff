// Stand-in for the Unity engine's 2D physics (no Unity here): bodies move by their velocity each
// step, overlapping circles and boxes raise trigger and collision messages; nothing is pushed apart.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode2D { Force, Impulse }

	public class Rigidbody2D : Component
	{
		public Vector2 linearVelocity;
		/// <summary>
		/// gravityScale is stored but Step never reads it, so no gravity acts here, unlike Unity,
		/// which pulls each dynamic body every step by gravity times this scale.
		/// </summary>
		public float gravityScale = 1f, mass = 1f;
		public bool freezeRotation;
		public Vector2 position { get => transform.position; set => transform.position = new Vector3(value.x, value.y, transform.position.z); }

		public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force) =>
			linearVelocity += force / mass * (mode == ForceMode2D.Impulse ? 1f : Time.fixedDeltaTime);
	}

	public abstract class Collider2D : Behaviour
	{
		public bool isTrigger;
		public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
		internal Vector2 Center => transform.position;
		internal abstract Vector2 HalfExtents { get; }
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius = 0.5f;
		internal float WorldRadius
		{
			get { Vector3 s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y)); }
		}
		internal override Vector2 HalfExtents => new Vector2(WorldRadius, WorldRadius);
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = Vector2.one;
		internal override Vector2 HalfExtents
		{
			get { Vector3 s = transform.lossyScale; return new Vector2(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y)) * 0.5f; }
		}
	}

	/// <summary>
	/// This stub's Collision2D holds only the other collider, while Unity's also reports contact
	/// points, relative velocity and the bodies involved.
	/// </summary>
	public class Collision2D
	{
		/// <summary>The other object's collider.</summary>
		public Collider2D collider { get; internal set; }
	}

	public static class Physics2D
	{
		public const int DefaultRaycastLayers = ~(1 << 2);
		internal static readonly HashSet<(Collider2D, Collider2D)> contacts = new HashSet<(Collider2D, Collider2D)>();

		public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
		{
			var hits = new List<Collider2D>();
			foreach (Collider2D c in Host.Live<Collider2D>())
				if (c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && CircleTouches(point, radius, c)) hits.Add(c);
			return hits.ToArray();
		}

		static bool CircleTouches(Vector2 p, float r, Collider2D c)
		{
			if (c is CircleCollider2D circle)
			{
				float rr = r + circle.WorldRadius;
				return (c.Center - p).sqrMagnitude <= rr * rr;
			}
			Vector2 h = c.HalfExtents, d = p - c.Center;
			Vector2 closest = new Vector2(Mathf.Clamp(d.x, -h.x, h.x), Mathf.Clamp(d.y, -h.y, h.y));
			return (d - closest).sqrMagnitude <= r * r;
		}

		static bool Touches(Collider2D a, Collider2D b)
		{
			if (a is CircleCollider2D ca) return CircleTouches(ca.Center, ca.WorldRadius, b);
			if (b is CircleCollider2D cb) return CircleTouches(cb.Center, cb.WorldRadius, a);
			Vector2 d = a.Center - b.Center, h = a.HalfExtents + b.HalfExtents;
			return Mathf.Abs(d.x) <= h.x && Mathf.Abs(d.y) <= h.y;
		}

		/// <summary>One physics step: move the bodies, then send Enter/Stay/Exit for every touching pair.</summary>
		internal static void Step(float dt)
		{
			foreach (Rigidbody2D rb in Host.Live<Rigidbody2D>())
				rb.position += rb.linearVelocity * dt;

			var colliders = new List<Collider2D>();
			var bodies = new List<Rigidbody2D>();
			foreach (Collider2D c in Host.Live<Collider2D>())
				if (c.enabled)
				{
					colliders.Add(c);
					bodies.Add(c.attachedRigidbody);
				}
			var now = new HashSet<(Collider2D, Collider2D)>();
			for (int i = 0; i < colliders.Count; i++)
				for (int j = i + 1; j < colliders.Count; j++)
				{
					Collider2D a = colliders[i], b = colliders[j];
					Rigidbody2D ra = bodies[i], rb = bodies[j];
					if ((ra == null && rb == null) || (ra != null && ra == rb)) continue;
					if (Touches(a, b)) now.Add((a, b));
				}
			foreach ((Collider2D a, Collider2D b) in now)
				Notify(a, b, contacts.Contains((a, b)) ? "Stay2D" : "Enter2D");
			foreach ((Collider2D a, Collider2D b) in contacts)
				if (!now.Contains((a, b)) && a && b) Notify(a, b, "Exit2D");
			contacts.Clear();
			contacts.UnionWith(now);
		}

		static void Notify(Collider2D a, Collider2D b, string phase)
		{
			bool trigger = a.isTrigger || b.isTrigger;
			Deliver(a, b, trigger, phase);
			Deliver(b, a, trigger, phase);
		}

		static void Deliver(Collider2D self, Collider2D other, bool trigger, string phase)
		{
			object arg = trigger ? other : (object)new Collision2D { collider = other };
			string message = (trigger ? "OnTrigger" : "OnCollision") + phase;
			var targets = new List<GameObject> { self.gameObject };
			Rigidbody2D body = self.attachedRigidbody;
			if (body != null && body.gameObject != self.gameObject) targets.Add(body.gameObject);
			foreach (GameObject go in targets)
				foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
					if (mb.awoken && !mb.destroyed && go.activeInHierarchy) Host.Send(mb, message, arg);
		}
	}
}
