// The engine's part of loading a scene: fills the inspector fields of a scene's components as the
// saved scene would, with blank objects for art and the scene's own components for project types.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Inspector
{
	// Prefab fields by "Class.Field": the project components each prefab carries.
	public static readonly Dictionary<string, Type[]> Prefabs = new Dictionary<string, Type[]>();

	static readonly HashSet<Component> filled = new HashSet<Component>();

	public static T Add<T>(GameObject go) where T : Component
	{
		T c = go.AddComponent<T>();
		Fill(c);
		return c;
	}

	public static T Make<T>(string name, Transform parent = null) where T : Component
	{
		GameObject go = new GameObject(name);
		if (parent != null)
		{
			go.transform.SetParent(parent, false);
		}
		return Add<T>(go);
	}

	// Puts the named fields' objects under a parent, as the scene nests them.
	public static void Place(Component c, Transform parent, params string[] fields)
	{
		foreach (string name in fields)
		{
			FieldInfo f = c.GetType().GetField(name);
			f.SetValue(c, Value(f.FieldType, name, parent, c.GetType().Name + "." + name));
		}
	}

	public static void Fill(Component c)
	{
		if (!filled.Add(c))
		{
			return;
		}
		for (Type t = c.GetType(); t != null && t.Assembly != typeof(Component).Assembly; t = t.BaseType)
		{
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.IsDefined(typeof(HideInInspector)) || f.IsDefined(typeof(NonSerializedAttribute)) || f.IsInitOnly)
				{
					continue;
				}
				object value = f.GetValue(c);
				if (value == null || (value is Object && (Object)value == null))
				{
					f.SetValue(c, Value(f.FieldType, f.Name, c.transform, t.Name + "." + f.Name));
				}
			}
		}
	}

	static object Value(Type type, string name, Transform holder, string key)
	{
		if (type == typeof(string))
		{
			return string.Empty;
		}
		if (type.IsArray)
		{
			return Array.CreateInstance(type.GetElementType(), new int[type.GetArrayRank()]);
		}
		if (type == typeof(GameObject))
		{
			return name.EndsWith("Prefab") ? Prefab(key) : Child(name, holder).gameObject;
		}
		if (typeof(Transform).IsAssignableFrom(type))
		{
			return Child(name, holder);
		}
		if (typeof(Component).IsAssignableFrom(type))
		{
			if (type.Assembly == typeof(Component).Assembly || type.IsAbstract)
			{
				Component blank = Child(name, holder).gameObject.GetComponent(type);
				if (blank is tk2dUIScrollableArea)
				{
					ScrollArea((tk2dUIScrollableArea)blank);
				}
				return blank;
			}
			Object existing = Object.FindObjectOfType(type);
			return existing != null ? existing : Add(Child(name, holder).gameObject, type);
		}
		if (typeof(ScriptableObject).IsAssignableFrom(type) || typeof(Object).IsAssignableFrom(type))
		{
			return null;
		}
		if (type.IsClass && type.IsDefined(typeof(SerializableAttribute)) && type.GetConstructor(Type.EmptyTypes) != null)
		{
			return Activator.CreateInstance(type);
		}
		return null;
	}

	// A scroll area as the scene holds it: its content, and the background item that takes the drags.
	public static tk2dUIScrollableArea ScrollArea(tk2dUIScrollableArea area)
	{
		area.contentContainer = Child("Content", area.transform).gameObject;
		area.backgroundUIItem = Make<tk2dUIItem>("Background", area.transform);
		return area;
	}

	static Component Add(GameObject go, Type type)
	{
		Component c = go.AddComponent(type);
		Fill(c);
		return c;
	}

	static Transform Child(string name, Transform holder)
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(holder, false);
		return go.transform;
	}

	// A prefab made by the scene: its fields filled, then kept as an asset.
	public static GameObject Asset(Component root)
	{
		Fill(root);
		Engine.RegisterResource("Prefabs/" + root.name, root.gameObject);
		return root.gameObject;
	}

	// A prefab asset: registered outside the scene, carrying the components the code takes from it.
	public static GameObject Prefab(string key)
	{
		GameObject go = new GameObject(key.Substring(key.IndexOf('.') + 1));
		Type[] types;
		if (Prefabs.TryGetValue(key, out types))
		{
			foreach (Type t in types)
			{
				Add(go, t);
			}
		}
		Engine.RegisterResource("Prefabs/" + key, go);
		return go;
	}
}
