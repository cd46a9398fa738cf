// Stand-in for Unity's UnityEngine.BoxCollider2D (not the engine): a rectangle placed by its transform (position and lossyScale).
using System;

namespace UnityEngine
{
	/// <summary>
	/// The transform's rotation is ignored here, while Unity's box turns with the transform.
	/// </summary>
	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = Vector2.one;

		internal override float Intersect(Vector2 origin, Vector2 direction)
		{
			Vector3 c = transform.TransformPoint(offset);
			Vector3 s = transform.lossyScale;
			float hx = Math.Abs(size.x * s.x) / 2f, hy = Math.Abs(size.y * s.y) / 2f;
			float[] o = { origin.x - c.x, origin.y - c.y }, d = { direction.x, direction.y }, h = { hx, hy };
			float tmin = 0f, tmax = float.PositiveInfinity;
			for (int i = 0; i < 2; i++)
			{
				if (Math.Abs(d[i]) < 1e-8f)
				{
					if (o[i] < -h[i] || o[i] > h[i])
						return -1f;
					continue;
				}
				float t1 = (-h[i] - o[i]) / d[i], t2 = (h[i] - o[i]) / d[i];
				tmin = Math.Max(tmin, Math.Min(t1, t2));
				tmax = Math.Min(tmax, Math.Max(t1, t2));
			}
			return tmin <= tmax ? tmin : -1f;
		}
	}
}
