// Host side of the Unity engine stand-in (not the engine): scenes, resources and the frame loop that the start and tests drive.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		public static float FrameTime = 1f / 60f;
		public static string DataPath = Environment.GetEnvironmentVariable("UNITY_DATA_PATH") ?? Path.Combine(AppContext.BaseDirectory, "data");
		public static string ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
		public static string StreamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
		public static bool Echo;
		public static readonly List<string> Log = new List<string>();
		public static readonly List<string> OpenedURLs = new List<string>();
		public static bool QuitRequested;
		public static readonly List<string> LoadedScenes = new List<string>();

		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static readonly List<KeyValuePair<string, AsyncOperation>> sceneLoads = new List<KeyValuePair<string, AsyncOperation>>();
		static bool firstLoadDone;
		internal static string activeScene = "";

		public static void RegisterScene(string name, Action build)
		{
			scenes[name] = build;
		}

		// A GameObject asset (a prefab) leaves the scene: its scripts stop running until it is instantiated.
		public static void RegisterResource(string path, Object asset)
		{
			GameObject go = asset as GameObject;
			if (go != null && !go.isAsset)
			{
				bool was = go.IsLive;
				go.tf.SetParent(null, false);
				go.isAsset = true;
				Lifecycle.LiveChanged(go, was);
			}
			Resources.registered[path] = asset;
		}

		public static void LoadScene(string name)
		{
			Action build;
			if (!scenes.TryGetValue(name, out build))
				throw new ArgumentException("Scene '" + name + "' is not registered.");
			bool first = !firstLoadDone;
			firstLoadDone = true;
			if (first)
				RunInitializers(RuntimeInitializeLoadType.BeforeSceneLoad);
			foreach (GameObject go in Lifecycle.objects.ToArray())
				if (go.tf.parentTf == null && !go.isAsset && !go.keepOnLoad)
					Lifecycle.DestroyNow(go);
			activeScene = name;
			LoadedScenes.Add(name);
			if (Echo)
				Console.WriteLine("Scene: " + name);
			Lifecycle.building = true;
			try
			{
				build();
			}
			finally
			{
				Lifecycle.building = false;
			}
			Lifecycle.ActivateAll();
			if (first)
				RunInitializers(RuntimeInitializeLoadType.AfterSceneLoad);
		}

		// Assemblies that use the stand-in: those loaded, and those they reference (the game may not be loaded yet).
		static List<Assembly> ScriptAssemblies()
		{
			string stubs = typeof(Engine).Assembly.GetName().Name;
			List<Assembly> found = new List<Assembly>();
			HashSet<string> seen = new HashSet<string>();
			Queue<Assembly> queue = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
			while (queue.Count > 0)
			{
				Assembly a = queue.Dequeue();
				if (a.IsDynamic || !seen.Add(a.GetName().Name))
					continue;
				AssemblyName[] refs = a.GetReferencedAssemblies();
				if (a.GetName().Name != stubs && !Array.Exists(refs, n => n.Name == stubs))
					continue;
				found.Add(a);
				foreach (AssemblyName n in refs)
					if (!seen.Contains(n.Name) && !n.Name.StartsWith("System") && !n.Name.StartsWith("Microsoft") && n.Name != "netstandard" && n.Name != "mscorlib")
					{
						try
						{
							queue.Enqueue(Assembly.Load(n));
						}
						catch (Exception)
						{
						}
					}
			}
			return found;
		}

		static void RunInitializers(RuntimeInitializeLoadType when)
		{
			foreach (Assembly a in ScriptAssemblies())
			{
				Type[] types;
				try
				{
					types = a.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					types = Array.FindAll(e.Types, t => t != null);
				}
				foreach (Type t in types)
				{
					if (t.ContainsGenericParameters)
						continue;
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						RuntimeInitializeOnLoadMethodAttribute attr = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
						if (attr == null || attr.loadType != when)
							continue;
						try
						{
							m.Invoke(null, null);
						}
						catch (TargetInvocationException e)
						{
							Debug.LogException(e.InnerException ?? e);
						}
					}
				}
			}
		}

		// A scene load asked for by the game: done at the end of the frame; an unknown scene is an error, as in Unity.
		internal static AsyncOperation QueueSceneLoad(string name)
		{
			if (!scenes.ContainsKey(name))
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered.");
				return null;
			}
			AsyncOperation op = new AsyncOperation();
			sceneLoads.Add(new KeyValuePair<string, AsyncOperation>(name, op));
			return op;
		}

		public static void Step()
		{
			WWW.Settle(10);
			// The clock moves by FrameTime every Step whatever real time passed, unlike Unity,
			// which measures each frame.
			Time.Advance(FrameTime);
			Lifecycle.RunStarts();
			// Step sends only Update and LateUpdate through RunUpdates and runs one Fixed
			// coroutine phase per frame; Unity also runs FixedUpdate as many times as the fixed
			// timestep fits the elapsed time.
			CoroutineRunner.Tick(CoroutineRunner.Phase.Fixed);
			Lifecycle.RunUpdates("Update");
			CoroutineRunner.Tick(CoroutineRunner.Phase.Normal);
			Lifecycle.RunUpdates("LateUpdate");
			CoroutineRunner.Tick(CoroutineRunner.Phase.EndOfFrame);
			Lifecycle.RunDestroys();
			foreach (KeyValuePair<string, AsyncOperation> load in sceneLoads.ToArray())
			{
				sceneLoads.Remove(load);
				LoadScene(load.Key);
				load.Value.done = true;
			}
		}

		public static void Run(float seconds)
		{
			int frames = (int)Math.Ceiling(seconds / FrameTime - 1e-4);
			for (int i = 0; i < frames; i++)
				Step();
		}

		public static bool RunUntil(Func<bool> condition, float maxSeconds)
		{
			float end = Time.unscaledTime + maxSeconds;
			while (!condition())
			{
				if (Time.unscaledTime >= end - 1e-4f)
					return false;
				Step();
			}
			return true;
		}

		public static void Reset()
		{
			Lifecycle.Clear();
			CoroutineRunner.Clear();
			WWW.Clear();
			Resources.Clear();
			scenes.Clear();
			sceneLoads.Clear();
			Time.Reset();
			Input.Clear();
			PlayerPrefs.Reload();
			Log.Clear();
			OpenedURLs.Clear();
			LoadedScenes.Clear();
			QuitRequested = false;
			firstLoadDone = false;
			activeScene = "";
		}
	}
}
