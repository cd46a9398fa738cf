// Stand-in for Unity's UnityEngine.RectTransform (not the engine): a UI transform; anchoredPosition is the local x, y.
namespace UnityEngine
{
	public class RectTransform : Transform
	{
		public Vector2 sizeDelta = new Vector2(100f, 100f);
		public Vector2 offsetMin;
		public Vector2 offsetMax;

		public Vector2 anchoredPosition
		{
			get { return new Vector2(localPos.x, localPos.y); }
			set { localPos = new Vector3(value.x, value.y, localPos.z); }
		}
	}
}
