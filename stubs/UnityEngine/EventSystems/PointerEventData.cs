// Stand-in for Unity's UnityEngine.EventSystems.PointerEventData (not the engine): a pointer event passed to the handlers.
namespace UnityEngine.EventSystems
{
	public class PointerEventData : BaseEventData
	{
		public PointerEventData(EventSystem eventSystem) : base(eventSystem)
		{
		}
	}
}
