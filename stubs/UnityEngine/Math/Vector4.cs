// Stand-in for Unity's UnityEngine.Vector4 (not the engine): a plain 4D float vector.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Unity's Vector4 also has arithmetic, equality and Vector2 or Vector3 conversions, which this
	/// stub lacks.
	/// </summary>
	public struct Vector4
	{
		public float x;
		public float y;
		public float z;
		public float w;

		public Vector4(float x, float y, float z, float w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public float this[int i]
		{
			get { return i == 0 ? x : i == 1 ? y : i == 2 ? z : i == 3 ? w : throw new IndexOutOfRangeException(); }
			set
			{
				if (i == 0) x = value;
				else if (i == 1) y = value;
				else if (i == 2) z = value;
				else if (i == 3) w = value;
				else throw new IndexOutOfRangeException();
			}
		}

		public override string ToString() { return string.Format("({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w); }
	}
}
