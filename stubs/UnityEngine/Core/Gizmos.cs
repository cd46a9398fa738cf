// Stand-in for Unity's UnityEngine.Gizmos (not the engine): editor drawing, a no-op here.
namespace UnityEngine
{
	public static class Gizmos
	{
		public static Color color;
		public static Matrix4x4 matrix;

		public static void DrawWireSphere(Vector3 center, float radius)
		{
		}

		public static void DrawWireCube(Vector3 center, Vector3 size)
		{
		}

		public static void DrawLine(Vector3 from, Vector3 to)
		{
		}
	}
}
