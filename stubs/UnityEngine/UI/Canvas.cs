// Stand-in for Unity's UnityEngine.Canvas (not the engine): the root of a UI; holds its camera.
namespace UnityEngine
{
	public class Canvas : Behaviour
	{
		public Camera worldCamera;
		public RenderMode renderMode;
	}
}
