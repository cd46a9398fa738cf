// Stand-in for Unity's UnityEngine.Texture2D (not the engine): a blank image; LoadImage reads a PNG's size.
namespace UnityEngine
{
	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			w = width;
			h = height;
		}

		internal Texture2D() : this(8, 8)
		{
		}

		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G')
			{
				w = h = 8;
				return false;
			}
			w = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
			h = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
			return true;
		}
	}
}
