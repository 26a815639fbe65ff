// Stand-in for the Unity engine (no Unity here): objects, GameObjects, components and transforms,
// written from what src/ calls. Lifetimes and messages follow the engine; nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	[Flags] public enum HideFlags { HideAndDontSave = 61 }
	public enum FindObjectsSortMode { None }

	public class Object
	{
		static int _nextId;
		internal readonly int id = ++_nextId;
		internal bool destroyed;
		string m_Name = "";
		public HideFlags hideFlags;

		public virtual string name { get => m_Name; set => m_Name = value; }
		public override string ToString() => name;
		public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
		public override int GetHashCode() => id;

		/// <summary>A destroyed object compares equal to null, as in the engine.</summary>
		public static bool operator ==(Object a, Object b)
		{
			bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
			Cloner.Instantiate(original, position, rotation);

		/// <summary>Takes effect at the end of the frame, or once t seconds of game time have passed.</summary>
		public static void Destroy(Object obj, float t = 0f) => Host.QueueDestroy(obj, t);
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			// Unity keeps only root objects and warns when given a child; this stub instead marks
			// the child's root persistent.
			if (go != null) go.transform.root.gameObject.persistent = true;
		}

		public static T FindFirstObjectByType<T>() where T : Object
		{
			foreach (T t in Host.Live<T>()) return t;
			return null;
		}
		public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => new List<T>(Host.Live<T>()).ToArray();
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool asset, persistent;
		bool _active = true;
		/// <summary>
		/// Any string is accepted here, and FindGameObjectWithTag gives null for it; Unity throws
		/// both when an undefined tag is set and when one is searched for.
		/// </summary>
		public string tag = "Untagged";
		public int layer;

		public GameObject(string name)
		{
			this.name = name;
			Attach(new Transform());
			Host.objects.Add(this);
		}

		public Transform transform { get; private set; }
		public bool activeSelf => _active;
		public bool activeInHierarchy => _active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
		/// <summary>True for a prefab asset and everything under it: outside every scene.</summary>
		internal bool IsAsset => transform.root.gameObject.asset;

		internal Component Attach(Component c)
		{
			c.go = this;
			if (c is Transform t)
			{
				if (transform != null)
				{
					t.CopyFrom(transform);
					components[0] = t;
				}
				else components.Add(t);
				transform = t;
			}
			else components.Add(c);
			return c;
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			foreach (RequireComponent req in type.GetCustomAttributes<RequireComponent>(true))
				if (!req.m_Type0.IsAbstract && GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
			Component c = Attach((Component)Activator.CreateInstance(type, true));
			if (c is MonoBehaviour mb && activeInHierarchy && !IsAsset && !Host.loading) Host.Wake(mb);
			return c;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components) if (type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T GetComponent<T>()
		{
			foreach (Component c in components) if (c is T t) return t;
			return default;
		}
		public T[] GetComponents<T>()
		{
			var list = new List<T>();
			foreach (Component c in components) if (c is T t) list.Add(t);
			return list.ToArray();
		}
		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			T[] all = GetComponentsInChildren<T>(includeInactive);
			return all.Length > 0 ? all[0] : default;
		}
		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var list = new List<T>();
			Collect(this, includeInactive, list);
			return list.ToArray();
		}
		static void Collect<T>(GameObject go, bool inactive, List<T> list)
		{
			if (!inactive && !go.activeInHierarchy) return;
			foreach (Component c in go.components) if (c is T t) list.Add(t);
			foreach (Transform child in go.transform.children) Collect(child.gameObject, inactive, list);
		}
		public T GetComponentInParent<T>()
		{
			for (Transform t = transform; t != null; t = t.parent)
			{
				T c = t.gameObject.GetComponent<T>();
				if (c != null) return c;
			}
			return default;
		}

		public void SetActive(bool value)
		{
			if (_active == value) return;
			bool was = activeInHierarchy;
			_active = value;
			if (IsAsset || Host.loading) return;
			if (was && !value) Host.Deactivate(this);
			else if (!was && activeInHierarchy) Host.Activate(this);
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			foreach (GameObject go in Host.Live<GameObject>()) if (go.tag == tag) return go;
			return null;
		}
	}

	public class Component : Object
	{
		internal GameObject go;
		public GameObject gameObject => go;
		public Transform transform => go.transform;
		public override string name { get => go.name; set => go.name = value; }
		public bool CompareTag(string t) => go.tag == t;
		public T GetComponent<T>() => go.GetComponent<T>();
		public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
	}

	public class Behaviour : Component
	{
		[SerializeField] bool m_Enabled = true;
		public bool enabled
		{
			get => m_Enabled;
			set
			{
				if (m_Enabled == value) return;
				m_Enabled = value;
				if (this is MonoBehaviour mb) Host.EnabledChanged(mb);
			}
		}
		public bool isActiveAndEnabled => m_Enabled && go.activeInHierarchy;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started, live;

		public Coroutine StartCoroutine(IEnumerator routine) => Host.StartCoroutine(this, routine);
		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null) routine.done = true;
		}
	}

	public class ScriptableObject : Object
	{
		/// <summary>
		/// Only constructs the object; Unity's CreateInstance also calls the new instance's Awake
		/// and OnEnable.
		/// </summary>
		public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
	}

	public class Transform : Component
	{
		Vector3 _localPosition;
		Quaternion _localRotation = Quaternion.identity;
		Vector3 _localScale = Vector3.one;
		Transform _parent;
		internal readonly List<Transform> children = new List<Transform>();

		internal void CopyFrom(Transform old)
		{
			_localPosition = old._localPosition;
			_localRotation = old._localRotation;
			_localScale = old._localScale;
			_parent = old._parent;
			children.AddRange(old.children);
			foreach (Transform c in children) c._parent = this;
			if (_parent != null) _parent.children[_parent.children.IndexOf(old)] = this;
		}

		public Transform parent { get => _parent; set => SetParent(value, true); }
		public Transform root => _parent == null ? this : _parent.root;
		public void SetAsFirstSibling()
		{
			if (_parent == null) return;
			_parent.children.Remove(this);
			_parent.children.Insert(0, this);
		}

		public Vector3 localPosition { get => _localPosition; set => _localPosition = value; }
		public Quaternion localRotation { get => _localRotation; set => _localRotation = value; }
		public Vector3 localScale { get => _localScale; set => _localScale = value; }
		public Vector3 lossyScale => _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);
		public Quaternion rotation
		{
			get => _parent == null ? _localRotation : _parent.rotation * _localRotation;
			set => _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
		}
		public Vector3 position
		{
			get => _parent == null ? _localPosition : _parent.TransformPoint(_localPosition);
			set => _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
		}

		public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 l = Quaternion.Inverse(rotation) * (p - position), s = lossyScale;
			return new Vector3(Div(l.x, s.x), Div(l.y, s.y), Div(l.z, s.z));
		}
		static float Div(float a, float b) => b != 0f ? a / b : 0f;

		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			_parent?.children.Remove(this);
			_parent = newParent;
			newParent?.children.Add(this);
			if (!worldPositionStays) return;
			position = pos;
			rotation = rot;
			Vector3 ps = newParent != null ? newParent.lossyScale : Vector3.one;
			_localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
		}
	}

	public class RectTransform : Transform
	{
		/// <summary>
		/// Only stores anchors and offsets; unlike Unity, nothing computes a rect or lays out UI
		/// from them.
		/// </summary>
		public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f);
		public Vector2 offsetMin, offsetMax;
	}

	/// <summary>Instantiate: copies a hierarchy the way the engine's serializer would.</summary>
	static class Cloner
	{
		internal static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			// Unlike Unity, a ScriptableObject or any other object that is neither a GameObject
			// nor a component cannot be instantiated here; it throws.
			if (source == null) throw new ArgumentException("Only GameObjects and components can be instantiated here.");
			var map = new Dictionary<Object, Object>();
			GameObject clone = CloneTree(source, null, map);
			foreach (KeyValuePair<Object, Object> pair in map)
				if (pair.Key is Component from && !(from is Transform)) CopyFields(from, pair.Value, map);
			clone.name = source.name + "(Clone)";
			clone.transform.position = position;
			clone.transform.rotation = rotation;
			if (clone.activeInHierarchy && !Host.loading) Host.Activate(clone);
			return (T)map[original];
		}

		static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
		{
			var go = new GameObject(src.name) { tag = src.tag, layer = src.layer };
			if (src.transform is RectTransform) go.Attach(new RectTransform());
			go.transform.SetParent(parent, false);
			go.transform.localPosition = src.transform.localPosition;
			go.transform.localRotation = src.transform.localRotation;
			go.transform.localScale = src.transform.localScale;
			if (!src.activeSelf) go.SetActive(false);
			map[src] = go;
			map[src.transform] = go.transform;
			foreach (Component c in src.components)
				if (!(c is Transform)) map[c] = go.Attach((Component)Activator.CreateInstance(c.GetType(), true));
			foreach (Transform child in src.transform.children) CloneTree(child.gameObject, go.transform, map);
			return go;
		}

		/// <summary>Public and [SerializeField] fields; private state and events keep their initial values.</summary>
		static void CopyFields(object from, object to, Dictionary<Object, Object> map)
		{
			for (Type t = from.GetType(); t != null && t != typeof(Object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && Serializable(f.FieldType))
						f.SetValue(to, Copy(f.GetValue(from), map));
		}

		static bool Serializable(Type t) =>
			t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
			|| (t.IsArray && Serializable(t.GetElementType()))
			|| (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0]))
			|| (t.IsClass && t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t));

		static object Copy(object v, Dictionary<Object, Object> map)
		{
			switch (v)
			{
				case null: return null;
				case Object o: return map.TryGetValue(o, out Object c) ? c : o;
				case string _: return v;
				case Array a:
					Array na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
					for (int i = 0; i < a.Length; i++) na.SetValue(Copy(a.GetValue(i), map), i);
					return na;
				case IList l:
					var nl = (IList)Activator.CreateInstance(v.GetType());
					foreach (object e in l) nl.Add(Copy(e, map));
					return nl;
			}
			if (v.GetType().IsValueType) return v;
			object copy = Activator.CreateInstance(v.GetType(), true);
			CopyFields(v, copy, map);
			return copy;
		}
	}
}
