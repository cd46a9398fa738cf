// Stand-in for Unity's UnityEngine.MeshRenderer (not the engine): a renderer placeholder.
namespace UnityEngine
{
	public class MeshRenderer : Renderer
	{
	}
}
