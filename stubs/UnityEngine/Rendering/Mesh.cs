// Stand-in for Unity's UnityEngine.Mesh (not the engine): keeps the vertex data set on it; bounds from its vertices.
namespace UnityEngine
{
	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public int[] triangles = new int[0];
		public Color[] colors = new Color[0];
		public Bounds bounds = new Bounds(Vector3.zero, Vector3.one);

		internal override Object CloneAsset()
		{
			Mesh m = (Mesh)base.CloneAsset();
			m.vertices = (Vector3[])vertices.Clone();
			m.uv = (Vector2[])uv.Clone();
			m.triangles = (int[])triangles.Clone();
			m.colors = (Color[])colors.Clone();
			return m;
		}

		public void RecalculateNormals()
		{
		}

		public void RecalculateBounds()
		{
			if (vertices.Length == 0)
				return;
			Bounds b = new Bounds(vertices[0], Vector3.zero);
			foreach (Vector3 v in vertices)
				b.Encapsulate(v);
			bounds = b;
		}
	}
}
