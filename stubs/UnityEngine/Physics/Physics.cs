// Stand-in for Unity's UnityEngine.Physics (not the engine): raycasts against the enabled 3D colliders of active objects.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static class Physics
	{
		public const int DefaultRaycastLayers = ~(1 << 2);

		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			return Raycast(ray, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			RaycastHit[] hits = Cast(ray, maxDistance, layerMask);
			hitInfo = hits.Length > 0 ? hits[0] : default(RaycastHit);
			return hits.Length > 0;
		}

		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction)
		{
			return Cast(new Ray(origin, direction), float.PositiveInfinity, DefaultRaycastLayers);
		}

		static RaycastHit[] Cast(Ray ray, float maxDistance, int layerMask)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (Object o in Lifecycle.FindAll(typeof(Collider)))
			{
				Collider c = (Collider)o;
				if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0)
					continue;
				Vector3 normal;
				float t = c.Intersect(ray, out normal);
				if (t >= 0f && t <= maxDistance)
					hits.Add(new RaycastHit { point = ray.GetPoint(t), normal = normal, distance = t, collider = c });
			}
			// Hits are sorted nearest first here, while Unity's RaycastAll returns them in no set
			// order.
			return hits.OrderBy(h => h.distance).ToArray();
		}
	}
}
