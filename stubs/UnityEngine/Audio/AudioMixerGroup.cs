// Stand-in for Unity's UnityEngine.Audio.AudioMixerGroup (not the engine): a named group of a mixer.
namespace UnityEngine.Audio
{
	public class AudioMixerGroup : Object
	{
		public AudioMixer audioMixer { get; internal set; }
	}
}
