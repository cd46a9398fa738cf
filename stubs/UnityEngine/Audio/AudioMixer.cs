// Stand-in for Unity's UnityEngine.Audio.AudioMixer (not the engine): keeps its exposed parameters; groups made on demand.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
		readonly Dictionary<string, AudioMixerGroup> groups = new Dictionary<string, AudioMixerGroup>();

		public bool SetFloat(string name, float value)
		{
			parameters[name] = value;
			return true;
		}

		public bool GetFloat(string name, out float value)
		{
			// True and 0 for an unset name; Unity returns false for an unknown parameter.
			parameters.TryGetValue(name, out value);
			return true;
		}

		public AudioMixerGroup[] FindMatchingGroups(string subPath)
		{
			AudioMixerGroup g;
			if (!groups.TryGetValue(subPath, out g))
				groups[subPath] = g = new AudioMixerGroup { name = subPath, audioMixer = this };
			return new[] { g };
		}
	}
}
