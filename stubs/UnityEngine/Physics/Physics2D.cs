// Stand-in for Unity's UnityEngine.Physics2D (not the engine): raycasts against the enabled 2D colliders of active objects.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static class Physics2D
	{
		public const int DefaultRaycastLayers = ~(1 << 2);

		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
		{
			RaycastHit2D[] hits = RaycastAll(origin, direction);
			return hits.Length > 0 ? hits[0] : default(RaycastHit2D);
		}

		public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction)
		{
			Vector2 dir = direction.normalized;
			List<RaycastHit2D> hits = new List<RaycastHit2D>();
			foreach (Object o in Lifecycle.FindAll(typeof(Collider2D)))
			{
				Collider2D c = (Collider2D)o;
				if (!c.enabled || (DefaultRaycastLayers & (1 << c.gameObject.layer)) == 0)
					continue;
				float t = c.Intersect(origin, dir);
				// The normal is always the reversed ray direction here, while Unity reports the
				// surface normal of the edge that was hit.
				if (t >= 0f && (t == 0f || dir != Vector2.zero))
					hits.Add(new RaycastHit2D { point = origin + dir * t, normal = -dir, distance = t, collider = c });
			}
			return hits.OrderBy(h => h.distance).ThenBy(h => h.collider.transform.position.z).ToArray();
		}
	}
}
