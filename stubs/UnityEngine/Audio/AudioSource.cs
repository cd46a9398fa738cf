// Stand-in for Unity's UnityEngine.AudioSource (not the engine): "plays" a clip for its length on the simulated (unscaled) clock.
using UnityEngine.Audio;

namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public bool mute;
		public AudioMixerGroup outputAudioMixerGroup;

		bool playing;
		float startTime;
		float oneShotsEnd;

		bool CanPlay
		{
			get
			{
				if (isActiveAndEnabled)
					return true;
				Debug.LogWarning("Can not play a disabled audio source");
				return false;
			}
		}

		public bool isPlaying
		{
			get
			{
				if (!isActiveAndEnabled)
					return false;
				// Only timed, nothing heard: a one-second clip at pitch 2 plays 0.5 s of unscaled
				// time; a looping one never ends.
				float now = Time.unscaledTime;
				bool main = playing && clip != null && (loop || now < startTime + clip.length / System.Math.Max(System.Math.Abs(pitch), 0.01f));
				return main || now < oneShotsEnd;
			}
		}

		public void Play()
		{
			PlayDelayed(0f);
		}

		public void PlayDelayed(float delay)
		{
			if (!CanPlay)
				return;
			playing = true;
			startTime = Time.unscaledTime + delay;
		}

		public void PlayOneShot(AudioClip clip)
		{
			if (clip == null || !CanPlay)
				return;
			oneShotsEnd = System.Math.Max(oneShotsEnd, Time.unscaledTime + clip.length);
		}

		// Silence: every sample is zero.
		public void GetOutputData(float[] samples, int channel)
		{
			System.Array.Clear(samples, 0, samples.Length);
		}

		public void Stop()
		{
			playing = false;
			oneShotsEnd = 0f;
		}
	}
}
