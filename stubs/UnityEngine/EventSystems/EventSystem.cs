// Stand-in for Unity's UnityEngine.EventSystems.EventSystem (not the engine): the current selection.
namespace UnityEngine.EventSystems
{
	public class EventSystem : MonoBehaviour
	{
		static EventSystem last;
		GameObject selected;

		public static EventSystem current
		{
			get
			{
				if (last == null || !last.isActiveAndEnabled)
					last = Object.FindObjectOfType<EventSystem>();
				return last;
			}
		}

		/// <summary>
		/// Unity's is true during SetSelectedGameObject; this stub's never.
		/// </summary>
		public bool alreadySelecting { get { return false; } }

		public GameObject currentSelectedGameObject { get { return selected; } }

		public void SetSelectedGameObject(GameObject selected)
		{
			this.selected = selected;
		}
	}
}
