// Stand-in for Unity's UnityEngine.Collider2D (not the engine): a 2D shape raycasts test, in the x-y plane.
namespace UnityEngine
{
	public abstract class Collider2D : Behaviour
	{
		public Vector2 offset;

		// Distance along a unit direction from the origin to the shape, 0 when the origin is inside, or -1.
		internal abstract float Intersect(Vector2 origin, Vector2 direction);
	}
}
