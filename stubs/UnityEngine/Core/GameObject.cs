// Stand-in for Unity's UnityEngine.GameObject (not the engine): active flags, components by type, Find with blank fallbacks.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		// Types of components the code destroyed: GetComponent makes no blank one for them.
		internal readonly List<Type> destroyedTypes = new List<Type>();
		internal Transform tf;
		internal bool selfActive = true;
		internal bool isAsset;
		internal bool keepOnLoad;
		internal bool blank;

		public string tag = "Untagged";
		public int layer;
		public bool isStatic;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, null)
		{
		}

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			bool rect = components != null && Array.IndexOf(components, typeof(RectTransform)) >= 0;
			tf = rect ? new RectTransform() : new Transform();
			tf.go = this;
			this.components.Add(tf);
			Lifecycle.objects.Add(this);
			if (components != null)
				foreach (Type t in components)
					AddComponent(t);
		}

		public Transform transform { get { return tf; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return selfActive; } }

		public bool activeInHierarchy
		{
			get { return selfActive && (tf.parentTf == null || tf.parentTf.go.activeInHierarchy); }
		}

		// Active in a scene: the object's callbacks run.
		internal bool IsLive
		{
			get { return !destroyed && activeInHierarchy && !tf.root.go.isAsset; }
		}

		public void SetActive(bool value)
		{
			if (value == selfActive)
				return;
			bool was = IsLive;
			selfActive = value;
			Lifecycle.LiveChanged(this, was);
		}

		public bool CompareTag(string tag)
		{
			return this.tag == tag;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			if (typeof(Transform).IsAssignableFrom(type))
				return type == typeof(RectTransform) ? tf.ToRect() : tf;
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type need in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
					if (need != null && Existing(need) == null)
						AddComponent(Lifecycle.Concrete(need) ?? need);
			Component c = (Component)Activator.CreateInstance(type, true);
			c.go = this;
			components.Add(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
			{
				Lifecycle.behaviours.Add(mb);
				if (IsLive && !Lifecycle.building)
					Lifecycle.Awaken(mb);
			}
			return c;
		}

		internal Component Existing(Type type)
		{
			foreach (Component c in components)
				if (!c.destroyed && type.IsInstanceOfType(c))
					return c;
			return null;
		}

		public Component GetComponent(Type type)
		{
			Component c = Existing(type);
			if (c != null)
				return c;
			// A missing RectTransform gives tf.ToRect() here; Unity returns null.
			if (type == typeof(RectTransform))
				return tf.ToRect();
			Type make = Lifecycle.Concrete(type);
			// A missing type that Lifecycle.Concrete maps to a class gets a blank component added,
			// unless one of that type was destroyed before; Unity returns null.
			return make != null && !destroyedTypes.Exists(type.IsAssignableFrom) ? AddComponent(make) : null;
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			Collect(this, typeof(T), true, false, list);
			return list.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			T[] all = GetComponentsInChildren<T>(includeInactive);
			return all.Length > 0 ? all[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			Collect(this, typeof(T), includeInactive, true, list);
			return list.ToArray();
		}

		public T[] GetComponentsInParent<T>()
		{
			return GetComponentsInParent<T>(false);
		}

		public T[] GetComponentsInParent<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			for (Transform t = tf; t != null; t = t.parentTf)
				if (includeInactive || t.go.activeInHierarchy)
					Collect(t.go, typeof(T), true, false, list);
			return list.ToArray();
		}

		static void Collect<T>(GameObject go, Type type, bool includeInactive, bool deep, List<T> list)
		{
			if (!includeInactive && !go.activeInHierarchy)
				return;
			foreach (Component c in go.components)
				if (!c.destroyed && type.IsInstanceOfType(c))
					list.Add((T)(object)c);
			if (deep)
				foreach (Transform child in go.tf.children.ToArray())
					Collect(child.go, type, includeInactive, true, list);
		}

		// An active object by name or path; a blank one is made (and found again) when the scene holds none.
		public static GameObject Find(string name)
		{
			string[] parts = name.TrimStart('/').Split('/');
			string rest = parts.Length > 1 ? string.Join("/", parts, 1, parts.Length - 1) : null;
			GameObject blank = null;
			bool exists = false;
			foreach (GameObject go in Lifecycle.objects.ToArray())
			{
				if (go.destroyed || go.name != parts[0] || go.tf.root.go.isAsset || (name.StartsWith("/") && go.tf.parentTf != null))
					continue;
				Transform t = rest != null ? go.tf.FindExisting(rest) : go.tf;
				if (t == null)
					continue;
				exists = true;
				if (!t.go.activeInHierarchy)
					continue;
				if (!t.go.blank)
					return t.go;
				if (blank == null)
					blank = t.go;
			}
			// A match that is only inactive gives null as in Unity; with no match at all a blank
			// root (and its path below) is made, where Unity returns null.
			if (blank != null || exists)
				return blank;
			GameObject root = new GameObject(parts[0]);
			root.blank = true;
			return rest != null ? root.tf.Find(rest).go : root;
		}
	}
}
