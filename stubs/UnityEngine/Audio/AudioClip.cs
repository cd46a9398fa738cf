// Stand-in for Unity's UnityEngine.AudioClip (not the engine): a silent clip with a name and a length (one second by default).
namespace UnityEngine
{
	public class AudioClip : Object
	{
		internal float seconds = 1f;

		public float length { get { return seconds; } }

		public bool UnloadAudioData()
		{
			return true;
		}
	}
}
