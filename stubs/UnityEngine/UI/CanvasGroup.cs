// Stand-in for Unity's UnityEngine.CanvasGroup (not the engine): alpha and interactable flags for a UI subtree.
namespace UnityEngine
{
	public class CanvasGroup : Behaviour
	{
		public float alpha = 1f;
		public bool interactable = true;
	}
}
