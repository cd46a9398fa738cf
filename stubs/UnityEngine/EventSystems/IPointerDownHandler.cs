// Stand-in for Unity's UnityEngine.EventSystems.IPointerDownHandler (not the engine).
namespace UnityEngine.EventSystems
{
	public interface IPointerDownHandler
	{
		void OnPointerDown(PointerEventData eventData);
	}
}
