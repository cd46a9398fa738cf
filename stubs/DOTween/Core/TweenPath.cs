// Stand-in for DOTween's path plugin (not the library): a path through waypoints, walked at constant speed.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening.Core
{
	internal class TweenPath
	{
		readonly List<Vector3> points = new List<Vector3>();
		readonly List<float> lengths = new List<float>();

		// The path starts at start and passes through every waypoint; curves use resolution steps per segment.
		public TweenPath(Vector3 start, Vector3[] waypoints, PathType type, int resolution)
		{
			List<Vector3> wps = new List<Vector3> { start };
			wps.AddRange(waypoints);
			points.Add(start);
			for (int i = 1; i < wps.Count; i++)
			{
				if (type == PathType.Linear)
				{
					points.Add(wps[i]);
					continue;
				}
				Vector3 p0 = i > 1 ? wps[i - 2] : 2f * wps[0] - wps[1];
				Vector3 p3 = i < wps.Count - 1 ? wps[i + 1] : 2f * wps[i] - wps[i - 1];
				int steps = Mathf.Max(resolution, 1);
				for (int s = 1; s <= steps; s++)
					points.Add(CatmullRom(p0, wps[i - 1], wps[i], p3, (float)s / steps));
			}
			float total = 0f;
			lengths.Add(0f);
			for (int i = 1; i < points.Count; i++)
			{
				total += Vector3.Distance(points[i - 1], points[i]);
				lengths.Add(total);
			}
		}

		static Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
		{
			float t2 = t * t, t3 = t2 * t;
			return 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
		}

		// The point at a share 0..1 of the path's length (beyond the ends along the end segments).
		public Vector3 Evaluate(float t)
		{
			int last = points.Count - 1;
			float total = lengths[last];
			if (last == 0 || total <= 0f)
				return points[last];
			float d = t * total;
			int i = 1;
			while (i < last && lengths[i] < d)
				i++;
			float seg = lengths[i] - lengths[i - 1];
			return Vector3.LerpUnclamped(points[i - 1], points[i], seg > 0f ? (d - lengths[i - 1]) / seg : 1f);
		}
	}
}
