// Stand-in for Unity's UnityEngine.Rigidbody (not the engine): a placeholder; there is no physics simulation.
namespace UnityEngine
{
	public class Rigidbody : Component
	{
	}
}
