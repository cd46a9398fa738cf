// Part of the Unity engine stand-in (not the engine): the object registry and the script callbacks in Unity's order.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class Lifecycle
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<MonoBehaviour> toStart = new List<MonoBehaviour>();
		static readonly List<KeyValuePair<Object, float>> toDestroy = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
		internal static bool building;

		static readonly Dictionary<Type, Type> abstractFallback = new Dictionary<Type, Type>
		{
			{ typeof(Renderer), typeof(MeshRenderer) },
			{ typeof(Collider), typeof(BoxCollider) },
			{ typeof(Collider2D), typeof(BoxCollider2D) },
		};

		// The type a blank component is made of when GetComponent finds none: stand-in component types only.
		internal static Type Concrete(Type t)
		{
			if (!typeof(Component).IsAssignableFrom(t) || t.Assembly != typeof(Object).Assembly)
				return null;
			if (t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || typeof(Transform).IsAssignableFrom(t))
				return null;
			if (!t.IsAbstract)
				return t;
			Type f;
			if (abstractFallback.TryGetValue(t, out f))
				return f;
			return t.Assembly.GetTypes().Where(x => x.BaseType == t && !x.IsAbstract).OrderBy(x => x.Name.Length).ThenBy(x => x.Name).FirstOrDefault();
		}

		// A private or public instance method declared by the script or its base classes.
		internal static MethodInfo FindMethod(Type type, string name, int argCount)
		{
			var key = (type, name, argCount);
			MethodInfo found;
			if (methods.TryGetValue(key, out found))
				return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length == argCount)
					{
						found = m;
						break;
					}
			methods[key] = found;
			return found;
		}

		internal static void Send(MonoBehaviour mb, string message)
		{
			// Only a method with no parameters is called here, so a callback that Unity passes an
			// argument to, such as OnApplicationPause(bool), never runs.
			MethodInfo m = FindMethod(mb.GetType(), message, 0);
			if (m == null)
				return;
			try
			{
				object result = m.Invoke(mb, null);
				if (result is System.Collections.IEnumerator && message == "Start")
					mb.StartCoroutine((System.Collections.IEnumerator)result);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
		}

		internal static void Awaken(MonoBehaviour mb)
		{
			if (mb.awoken || mb.destroyed)
				return;
			mb.awoken = true;
			toStart.Add(mb);
			Send(mb, "Awake");
			if (mb.isEnabled && !mb.enableSent && mb.go.IsLive && !mb.destroyed)
			{
				mb.enableSent = true;
				Send(mb, "OnEnable");
			}
		}

		static void Activate(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.destroyed || !go.IsLive)
					continue;
				if (!mb.awoken)
					Awaken(mb);
				else if (mb.isEnabled && !mb.enableSent)
				{
					mb.enableSent = true;
					Send(mb, "OnEnable");
				}
			}
			foreach (Transform child in go.tf.children.ToArray())
				if (child.go.selfActive && go.IsLive)
					Activate(child.go);
		}

		static void Deactivate(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null)
					continue;
				CoroutineRunner.StopAll(mb);
				if (mb.enableSent)
				{
					mb.enableSent = false;
					Send(mb, "OnDisable");
				}
			}
			foreach (Transform child in go.tf.children.ToArray())
				Deactivate(child.go);
		}

		// Called after anything that may change whether an object is live (active, in a scene).
		internal static void LiveChanged(GameObject go, bool wasLive)
		{
			bool now = go.IsLive;
			if (now && !wasLive && !building)
				Activate(go);
			else if (!now && wasLive)
				Deactivate(go);
		}

		internal static void EnabledChanged(MonoBehaviour mb)
		{
			if (!mb.awoken || !mb.go.IsLive)
				return;
			if (mb.isEnabled && !mb.enableSent && !building)
			{
				mb.enableSent = true;
				Send(mb, "OnEnable");
			}
			else if (!mb.isEnabled && mb.enableSent)
			{
				mb.enableSent = false;
				Send(mb, "OnDisable");
			}
		}

		// Awake/OnEnable for everything a scene build made.
		internal static void ActivateAll()
		{
			foreach (GameObject go in objects.ToArray())
				if (go.tf.parentTf == null && go.IsLive)
					Activate(go);
		}

		internal static void RunStarts()
		{
			bool any = true;
			while (any)
			{
				any = false;
				foreach (MonoBehaviour mb in toStart.ToArray())
				{
					if (mb.destroyed || mb.started)
					{
						toStart.Remove(mb);
						continue;
					}
					if (!mb.isEnabled || !mb.go.IsLive)
						continue;
					mb.started = true;
					toStart.Remove(mb);
					any = true;
					Send(mb, "Start");
				}
			}
		}

		internal static void RunUpdates(string message)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (mb.started && mb.isEnabled && !mb.destroyed && mb.go.IsLive)
					Send(mb, message);
		}

		internal static void Broadcast(string message)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (mb.awoken && !mb.destroyed && mb.go.IsLive)
					Send(mb, message);
		}

		internal static List<Object> FindAll(Type type)
		{
			List<Object> list = new List<Object>();
			foreach (GameObject go in objects.ToArray())
			{
				if (!go.IsLive)
					continue;
				if (type.IsInstanceOfType(go))
					list.Add(go);
				foreach (Component c in go.components)
					if (!c.destroyed && type.IsInstanceOfType(c))
						list.Add(c);
			}
			return list;
		}

		internal static void DestroyLater(Object obj, float delay)
		{
			if (obj == null)
				return;
			toDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}

		// End of frame: objects whose Destroy time has come go.
		internal static void RunDestroys()
		{
			foreach (KeyValuePair<Object, float> p in toDestroy.ToArray())
				if (p.Value <= Time.time)
				{
					toDestroy.Remove(p);
					DestroyNow(p.Key);
				}
		}

		internal static void DestroyNow(Object obj)
		{
			if (ReferenceEquals(obj, null) || obj.destroyed)
				return;
			GameObject go = obj as GameObject;
			Component comp = obj as Component;
			if (go != null)
			{
				if (go.IsLive)
					Deactivate(go);
				DestroyTree(go);
				if (go.tf.parentTf != null)
					go.tf.parentTf.children.Remove(go.tf);
			}
			else if (comp is Transform)
				Debug.LogError("Destroying the transform component is not allowed.");
			else if (comp != null)
			{
				MonoBehaviour mb = comp as MonoBehaviour;
				if (mb != null)
				{
					CoroutineRunner.StopAll(mb);
					if (mb.enableSent)
					{
						mb.enableSent = false;
						Send(mb, "OnDisable");
					}
					if (mb.awoken)
						Send(mb, "OnDestroy");
					behaviours.Remove(mb);
				}
				comp.destroyed = true;
				comp.go.components.Remove(comp);
				comp.go.destroyedTypes.Add(comp.GetType());
			}
			else
				obj.destroyed = true;
		}

		static void DestroyTree(GameObject go)
		{
			foreach (Transform child in go.tf.children.ToArray())
				DestroyTree(child.go);
			foreach (Component c in go.components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null)
				{
					CoroutineRunner.StopAll(mb);
					if (mb.awoken)
						Send(mb, "OnDestroy");
					behaviours.Remove(mb);
				}
				c.destroyed = true;
			}
			go.destroyed = true;
			objects.Remove(go);
		}

		internal static void Clear()
		{
			foreach (GameObject go in objects.ToArray())
				if (go.tf.parentTf == null)
					DestroyNow(go);
			objects.Clear();
			behaviours.Clear();
			toStart.Clear();
			toDestroy.Clear();
			building = false;
		}
	}
}
