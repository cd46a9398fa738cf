// Stand-in for Unity's UnityEngine.PlayerPrefs (not the engine): kept in <Engine.DataPath>/prefs.json, written on every change.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> data;

		static string FilePath { get { return Path.Combine(Engine.DataPath, "prefs.json"); } }

		static Dictionary<string, object> Data
		{
			get
			{
				if (data == null)
					Reload();
				return data;
			}
		}

		internal static void Reload()
		{
			data = new Dictionary<string, object>();
			if (!File.Exists(FilePath))
				return;
			foreach (KeyValuePair<string, JToken> p in JObject.Parse(File.ReadAllText(FilePath)))
			{
				if (p.Value.Type == JTokenType.Integer)
					data[p.Key] = p.Value.Value<int>();
				else if (p.Value.Type == JTokenType.Float)
					data[p.Key] = p.Value.Value<float>();
				else
					data[p.Key] = p.Value.Type == JTokenType.String ? p.Value.Value<string>() : p.Value.ToString();
			}
		}

		/// <summary>
		/// Every set rewrites the whole file at once, where Unity holds changes in memory until
		/// Save is called or the application quits.
		/// </summary>
		static void Set(string key, object value)
		{
			Data[key] = value;
			Save();
		}

		static T Get<T>(string key, T defaultValue)
		{
			object v;
			return Data.TryGetValue(key, out v) && v is T ? (T)v : defaultValue;
		}

		public static void Save()
		{
			Directory.CreateDirectory(Engine.DataPath);
			File.WriteAllText(FilePath, JsonConvert.SerializeObject(Data, Formatting.Indented));
		}

		public static bool HasKey(string key) { return Data.ContainsKey(key); }
		public static void SetString(string key, string value) { Set(key, value); }
		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static string GetString(string key) { return Get(key, ""); }
		public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }
		public static int GetInt(string key) { return Get(key, 0); }
		public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
		public static float GetFloat(string key) { return Get(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
	}
}
