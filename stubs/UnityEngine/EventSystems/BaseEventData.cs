// Stand-in for Unity's UnityEngine.EventSystems.BaseEventData (not the engine).
namespace UnityEngine.EventSystems
{
	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem)
		{
		}
	}
}
