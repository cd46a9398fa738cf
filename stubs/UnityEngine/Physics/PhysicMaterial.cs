// Stand-in for Unity's UnityEngine.PhysicMaterial (not the engine): a named placeholder set on colliders.
namespace UnityEngine
{
	public class PhysicMaterial : Object
	{
	}
}
