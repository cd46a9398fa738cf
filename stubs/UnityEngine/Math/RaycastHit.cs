// Stand-in for Unity's UnityEngine.RaycastHit (not the engine): what a 3D raycast found, filled by the physics stand-in.
namespace UnityEngine
{
	public struct RaycastHit
	{
		public Vector3 point;
		public Vector3 normal;
		public float distance;
		public Collider collider;

		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}
}
