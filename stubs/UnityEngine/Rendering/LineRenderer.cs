// Stand-in for Unity's UnityEngine.LineRenderer (not the engine): keeps its points, colours and widths.
using System;

namespace UnityEngine
{
	public class LineRenderer : Renderer
	{
		Vector3[] points = new Vector3[0];

		public Color startColor = Color.white;
		public Color endColor = Color.white;
		public float startWidth = 1f;
		public float endWidth = 1f;
		public int numCornerVertices;

		public int positionCount
		{
			get { return points.Length; }
			set { Array.Resize(ref points, value); }
		}

		public void SetPosition(int index, Vector3 position)
		{
			points[index] = position;
		}

		public void SetPositions(Vector3[] positions)
		{
			points = (Vector3[])positions.Clone();
		}
	}
}
