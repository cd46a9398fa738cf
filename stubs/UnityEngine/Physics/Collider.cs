// Stand-in for Unity's UnityEngine.Collider (not the engine): a 3D shape raycasts test; no simulation.
namespace UnityEngine
{
	public abstract class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;
		public PhysicMaterial sharedMaterial;

		// World axis-aligned box of the shape (rotation ignored).
		public abstract Bounds bounds { get; }

		// Distance along a unit ray to the shape, or -1 (rays starting inside hit nothing, as in Unity).
		internal abstract float Intersect(Ray ray, out Vector3 normal);
	}
}
