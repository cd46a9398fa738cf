// Stand-in for Unity's UnityEngine.Space (not the engine): world or local coordinates.
namespace UnityEngine
{
	public enum Space
	{
		World = 0,
		Self = 1
	}
}
