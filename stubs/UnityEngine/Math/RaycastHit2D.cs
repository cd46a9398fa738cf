// Stand-in for Unity's UnityEngine.RaycastHit2D (not the engine): what a 2D raycast found; true when it hit.
namespace UnityEngine
{
	public struct RaycastHit2D
	{
		public Vector2 point;
		public Vector2 normal;
		public float distance;
		public Collider2D collider;

		public Transform transform { get { return collider != null ? collider.transform : null; } }

		public static implicit operator bool(RaycastHit2D hit)
		{
			return hit.collider != null;
		}
	}
}
