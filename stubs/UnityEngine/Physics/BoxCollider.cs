// Stand-in for Unity's UnityEngine.BoxCollider (not the engine): a box placed by its transform (position, rotation and lossyScale).
using System;

namespace UnityEngine
{
	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		public override Bounds bounds
		{
			get
			{
				Vector3 s = Vector3.Scale(size, transform.lossyScale);
				return new Bounds(transform.TransformPoint(center), new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)));
			}
		}

		internal override float Intersect(Ray ray, out Vector3 normal)
		{
			// The ray is tested in the box's own frame, turned with its transform.
			Quaternion rot = transform.rotation, inv = Quaternion.Inverse(rot);
			Vector3 origin = inv * (ray.origin - transform.TransformPoint(center)), dir = inv * ray.direction;
			Vector3 s = Vector3.Scale(size, transform.lossyScale);
			normal = Vector3.zero;
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			int axis = -1;
			for (int i = 0; i < 3; i++)
			{
				float o = origin[i], d = dir[i], hi = Math.Abs(s[i]) / 2f, lo = -hi;
				if (Math.Abs(d) < 1e-8f)
				{
					if (o < lo || o > hi)
						return -1f;
					continue;
				}
				float t1 = (lo - o) / d, t2 = (hi - o) / d;
				if (t1 > t2)
				{
					float tmp = t1;
					t1 = t2;
					t2 = tmp;
				}
				if (t1 > tmin)
				{
					tmin = t1;
					axis = i;
				}
				tmax = Math.Min(tmax, t2);
			}
			if (tmin > tmax || tmin < 0f || axis < 0)
				return -1f;
			normal[axis] = dir[axis] > 0 ? -1f : 1f;
			normal = rot * normal;
			return tmin;
		}
	}
}
