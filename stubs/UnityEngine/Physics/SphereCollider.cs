// Stand-in for Unity's UnityEngine.SphereCollider (not the engine): a sphere placed by its transform.
using System;

namespace UnityEngine
{
	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;

		float WorldRadius
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
			}
		}

		public override Bounds bounds
		{
			get { return new Bounds(transform.TransformPoint(center), Vector3.one * (2f * WorldRadius)); }
		}

		internal override float Intersect(Ray ray, out Vector3 normal)
		{
			Vector3 c = transform.TransformPoint(center);
			float r = WorldRadius;
			Vector3 oc = ray.origin - c;
			normal = Vector3.zero;
			float b = Vector3.Dot(oc, ray.direction);
			float disc = b * b - (oc.sqrMagnitude - r * r);
			if (oc.sqrMagnitude <= r * r || disc < 0f)
				return -1f;
			float t = -b - (float)Math.Sqrt(disc);
			if (t < 0f)
				return -1f;
			normal = (ray.GetPoint(t) - c).normalized;
			return t;
		}
	}
}
