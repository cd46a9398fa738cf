// Stand-in for Unity's UnityEngine.Application (not the engine): paths from Engine, URL opening and quitting recorded.
namespace UnityEngine
{
	public static class Application
	{
		public static int targetFrameRate = -1;

		public static string persistentDataPath
		{
			get
			{
				System.IO.Directory.CreateDirectory(Engine.DataPath);
				return Engine.DataPath;
			}
		}

		public static string streamingAssetsPath { get { return Engine.StreamingAssetsPath; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static string loadedLevelName { get { return SceneManagement.SceneManager.GetActiveScene().name; } }

		public static void OpenURL(string url)
		{
			Engine.OpenedURLs.Add(url);
		}

		public static void Quit()
		{
			// Only flags the quit and sends OnApplicationQuit; a Unity player would exit.
			Engine.QuitRequested = true;
			Lifecycle.Broadcast("OnApplicationQuit");
		}

		public static AsyncOperation LoadLevelAsync(string name)
		{
			return SceneManagement.SceneManager.LoadSceneAsync(name);
		}
	}
}
