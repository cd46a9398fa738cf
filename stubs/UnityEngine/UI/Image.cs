// Stand-in for Unity's UnityEngine.UI.Image (not the engine): holds its sprite and fill.
namespace UnityEngine.UI
{
	public class Image : MaskableGraphic
	{
		public Sprite sprite;
	}
}
