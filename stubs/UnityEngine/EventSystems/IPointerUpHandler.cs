// Stand-in for Unity's UnityEngine.EventSystems.IPointerUpHandler (not the engine).
namespace UnityEngine.EventSystems
{
	public interface IPointerUpHandler
	{
		void OnPointerUp(PointerEventData eventData);
	}
}
