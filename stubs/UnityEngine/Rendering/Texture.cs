// Stand-in for Unity's UnityEngine.Texture (not the engine): a blank image placeholder with a size.
namespace UnityEngine
{
	public class Texture : Object
	{
		internal int w = 8;
		internal int h = 8;

		public int width { get { return w; } }
		public int height { get { return h; } }
	}
}
