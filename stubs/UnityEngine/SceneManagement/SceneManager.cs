// Stand-in for Unity's UnityEngine.SceneManagement.SceneManager (not the engine): scene loads asked by scripts run at the end of the frame.
namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		public static Scene GetActiveScene()
		{
			return new Scene(Engine.activeScene);
		}

		public static void LoadScene(string sceneName)
		{
			Engine.QueueSceneLoad(sceneName);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName)
		{
			return Engine.QueueSceneLoad(sceneName);
		}
	}
}
