// Stand-in for Unity's UnityEngine.KeyCode (not the engine): the keys the code reads, with Unity's values.
namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0,
		Escape = 27,
		Space = 32,
		RightShift = 303,
		LeftShift = 304
	}
}
