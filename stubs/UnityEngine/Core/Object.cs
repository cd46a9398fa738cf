// Stand-in for Unity's UnityEngine.Object (not the engine): names, Instantiate, Destroy and the null test of destroyed objects.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;

namespace UnityEngine
{
	public class Object
	{
		static int lastId;
		int instanceId = Interlocked.Decrement(ref lastId);
		internal bool destroyed;
		string objectName = "";

		public virtual string name { get { return objectName; } set { objectName = value; } }

		public int GetInstanceID()
		{
			return instanceId;
		}

		// A copy of a non-scene object (Mesh, Material, ScriptableObject...): a shallow copy; Mesh and Material copy their data.
		internal virtual Object CloneAsset()
		{
			Object copy = (Object)MemberwiseClone();
			copy.destroyed = false;
			copy.instanceId = Interlocked.Decrement(ref lastId);
			return copy;
		}

		static bool Alive(Object o)
		{
			return !ReferenceEquals(o, null) && !o.destroyed;
		}

		public static implicit operator bool(Object o)
		{
			return Alive(o);
		}

		public static bool operator ==(Object a, Object b)
		{
			if (ReferenceEquals(a, null))
				return !Alive(b);
			if (ReferenceEquals(b, null))
				return !Alive(a);
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public override bool Equals(object other)
		{
			if (other == null)
				return !Alive(this);
			return ReferenceEquals(this, other);
		}

		public override int GetHashCode()
		{
			return RuntimeHelpers.GetHashCode(this);
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		public static Object Instantiate(Object original)
		{
			return ObjectCloner.Clone(original, null, false, null, null);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)ObjectCloner.Clone(original, null, false, null, null);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (T)ObjectCloner.Clone(original, parent, false, null, null);
		}

		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
		{
			return (T)ObjectCloner.Clone(original, parent, worldPositionStays, null, null);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)ObjectCloner.Clone(original, null, true, position, rotation);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			return (T)ObjectCloner.Clone(original, parent, true, position, rotation);
		}

		public static void Destroy(Object obj)
		{
			Lifecycle.DestroyLater(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			Lifecycle.DestroyLater(obj, t);
		}

		public static void DestroyObject(Object obj)
		{
			Lifecycle.DestroyLater(obj, 0f);
		}

		public static void DestroyImmediate(Object obj)
		{
			Lifecycle.DestroyNow(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			// For a child object this marks its root, where Unity keeps only root objects and, for
			// a child, logs a warning and keeps nothing.
			if (go != null)
				go.transform.root.gameObject.keepOnLoad = true;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> list = new List<T>();
			foreach (Object o in Lifecycle.FindAll(typeof(T)))
				list.Add((T)o);
			return list.ToArray();
		}

		public static Object FindObjectOfType(Type type)
		{
			List<Object> all = Lifecycle.FindAll(type);
			return all.Count > 0 ? all[0] : null;
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			return Lifecycle.FindAll(type).ToArray();
		}
	}
}
