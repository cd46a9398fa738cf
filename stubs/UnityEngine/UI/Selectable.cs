// Stand-in for Unity's UnityEngine.UI.Selectable (not the engine): a UI control that can be made non-interactable.
namespace UnityEngine.UI
{
	public class Selectable : MonoBehaviour
	{
		public bool interactable = true;

		public virtual void Select()
		{
			EventSystems.EventSystem es = EventSystems.EventSystem.current;
			if (es != null)
				es.SetSelectedGameObject(gameObject);
		}
	}
}
