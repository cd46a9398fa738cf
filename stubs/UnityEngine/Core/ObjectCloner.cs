// Part of the Unity engine stand-in (not the engine): Instantiate's copy of an object with its children and components.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class ObjectCloner
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
		{
			if (original == null)
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null)
			{
				Object asset = original.CloneAsset();
				asset.name = original.name + "(Clone)";
				return asset;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			bool wasBuilding = Lifecycle.building;
			Lifecycle.building = true;
			GameObject copy;
			try
			{
				copy = CopyTree(source, map);
				foreach (KeyValuePair<Object, Object> p in map)
					if (p.Key is Component)
						CopyFields(p.Key, p.Value, map, 0);
				copy.name = source.name + "(Clone)";
				if (parent != null)
					copy.tf.SetParent(parent, worldPositionStays);
				if (position.HasValue)
					copy.tf.position = position.Value;
				if (rotation.HasValue)
					copy.tf.rotation = rotation.Value;
			}
			finally
			{
				Lifecycle.building = wasBuilding;
			}
			if (!wasBuilding)
				Lifecycle.LiveChanged(copy, false);
			return map[original];
		}

		static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
		{
			GameObject g = src.tf is RectTransform ? new GameObject(src.name, typeof(RectTransform)) : new GameObject(src.name);
			g.tag = src.tag;
			g.layer = src.layer;
			g.isStatic = src.isStatic;
			g.selfActive = src.selfActive;
			g.tf.localPos = src.tf.localPos;
			g.tf.localRot = src.tf.localRot;
			g.tf.localScl = src.tf.localScl;
			map[src] = g;
			map[src.tf] = g.tf;
			foreach (Component c in src.components)
			{
				if (c is Transform || c.destroyed)
					continue;
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.go = g;
				g.components.Add(n);
				if (n is MonoBehaviour)
					Lifecycle.behaviours.Add((MonoBehaviour)n);
				if (c is Behaviour)
					((Behaviour)n).isEnabled = ((Behaviour)c).isEnabled;
				map[c] = n;
			}
			foreach (Transform child in src.tf.children)
			{
				if (child.destroyed)
					continue;
				GameObject cg = CopyTree(child.go, map);
				cg.tf.parentTf = g.tf;
				g.tf.children.Add(cg.tf);
			}
			return g;
		}

		// Unity copies serialized fields: public or [SerializeField], of serializable types; stand-in types copy all theirs but events.
		static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
		{
			for (Type t = src.GetType(); t != null && t != typeof(object); t = t.BaseType)
			{
				if (t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform))
					continue;
				bool stub = t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in t.GetFields(Fields))
				{
					if (f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType))
						continue;
					if (!stub && (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField))) || !Serializable(f.FieldType)))
						continue;
					f.SetValue(dst, Remap(f.GetValue(src), map, depth));
				}
			}
		}

		static bool Serializable(Type t)
		{
			// Any struct passes here, where Unity serializes a custom struct only when it carries
			// [Serializable].
			if (t.IsPrimitive || t.IsEnum || t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
				return true;
			if (t.IsArray)
				return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				return Serializable(t.GetGenericArguments()[0]);
			return t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System") && t.IsClass;
		}

		static object Remap(object value, Dictionary<Object, Object> map, int depth)
		{
			// A null stays null here, where Unity gives a null field of a [Serializable] class a
			// fresh default instance.
			if (value == null)
				return null;
			Object o = value as Object;
			if (o != null)
			{
				Object m;
				return map.TryGetValue(o, out m) ? m : o;
			}
			Type t = value.GetType();
			if (t.IsValueType || value is string || depth > 10)
				return value;
			if (t.IsArray)
			{
				Array a = (Array)((Array)value).Clone();
				for (int i = 0; i < a.Length; i++)
					a.SetValue(Remap(a.GetValue(i), map, depth + 1), i);
				return a;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)value)
					list.Add(Remap(e, map, depth + 1));
				return list;
			}
			if (t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System"))
			{
				object copy = RuntimeHelpers.GetUninitializedObject(t);
				ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
				if (ctor != null)
					ctor.Invoke(copy, null);
				CopyFields(value, copy, map, depth + 1);
				return copy;
			}
			return value;
		}
	}
}
