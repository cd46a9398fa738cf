// Stand-in for Unity's UnityEngine.SceneManagement.Scene (not the engine): a loaded scene, by name.
namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		readonly string sceneName;

		internal Scene(string name)
		{
			sceneName = name;
		}

		public string name { get { return sceneName; } }
	}
}
