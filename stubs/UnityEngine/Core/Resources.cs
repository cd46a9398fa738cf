// Stand-in for Unity's UnityEngine.Resources (not the engine): registered assets, files under Engine.ResourcesPath, blank art.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine
{
	public static class Resources
	{
		internal static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();
		static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		// The file for a resource path: same folder, file name without its last extension equal to the last part.
		static string FindFile(string path)
		{
			string full = Path.Combine(Engine.ResourcesPath, path);
			string dir = Path.GetDirectoryName(full);
			if (!Directory.Exists(dir))
				return null;
			string name = Path.GetFileName(full);
			return Directory.GetFiles(dir).Where(f => !f.EndsWith(".meta") && string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase))
				.OrderBy(f => Path.GetFileNameWithoutExtension(f) == name ? 0 : 1).ThenBy(f => f).FirstOrDefault();
		}

		static TextAsset ReadText(string file)
		{
			return new TextAsset(Path.GetFileNameWithoutExtension(file), File.ReadAllBytes(file));
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return (T)Load(path, typeof(T));
		}

		public static Object Load(string path, Type type)
		{
			Object asset;
			if (registered.TryGetValue(path, out asset) && type.IsInstanceOfType(asset))
				return asset;
			string key = type.FullName + ":" + path;
			if (loaded.TryGetValue(key, out asset) && asset)
				return asset;
			string file = FindFile(path);
			// A GameObject path always gives a new blank object, whether or not a file exists,
			// where Unity returns null when no prefab is at the path.
			if (type == typeof(GameObject))
			{
				GameObject go = new GameObject(Path.GetFileName(path));
				Engine.RegisterResource(path, go);
				return go;
			}
			if (file != null && type.IsAssignableFrom(typeof(TextAsset)))
				asset = ReadText(file);
			else if (file != null && typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract)
			{
				asset = ScriptableObject.CreateInstance(type);
				JsonConvert.PopulateObject(File.ReadAllText(file), asset);
				asset.name = Path.GetFileName(path);
			}
			else if (type.Assembly == typeof(Object).Assembly && !typeof(Component).IsAssignableFrom(type) && !type.IsAbstract
				&& type != typeof(Object) && type != typeof(TextAsset) && !typeof(ScriptableObject).IsAssignableFrom(type))
			{
				asset = (Object)Activator.CreateInstance(type, true);
				asset.name = Path.GetFileName(path);
			}
			else
				return null;
			loaded[key] = asset;
			return asset;
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			List<T> list = new List<T>();
			string dir = Path.Combine(Engine.ResourcesPath, path);
			if (typeof(T).IsAssignableFrom(typeof(TextAsset)) && Directory.Exists(dir))
				foreach (string f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith(".meta")).OrderBy(f => f))
					list.Add((T)(Object)ReadText(f));
			foreach (KeyValuePair<string, Object> p in registered)
				if (p.Key.StartsWith(path + "/") && p.Value is T)
					list.Add((T)p.Value);
			return list.ToArray();
		}

		public static void UnloadAsset(Object assetToUnload)
		{
			foreach (string key in loaded.Where(p => ReferenceEquals(p.Value, assetToUnload)).Select(p => p.Key).ToList())
				loaded.Remove(key);
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			// Nothing is unloaded here, where Unity frees the assets that are no longer
			// referenced.
			return new AsyncOperation { done = true };
		}

		internal static void Clear()
		{
			registered.Clear();
			loaded.Clear();
		}
	}
}
