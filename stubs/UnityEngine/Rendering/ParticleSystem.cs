// Stand-in for Unity's UnityEngine.ParticleSystem (not the engine): keeps its settings and play state; no particles are simulated.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public struct MinMaxCurve
		{
			public float constant;

			public MinMaxCurve(float constant)
			{
				this.constant = constant;
			}

			public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
		}

		public struct MinMaxGradient
		{
			public Color color;

			public MinMaxGradient(Color color)
			{
				this.color = color;
			}

			public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
		}

		public struct Particle
		{
			public Vector3 position;
			public Color32 startColor;
			public float remainingLifetime;
			public float startLifetime;
		}

		// A view on the system's main settings: setting through a copy changes the system, as in Unity.
		public struct MainModule
		{
			readonly ParticleSystem system;

			internal MainModule(ParticleSystem system)
			{
				this.system = system;
			}

			public float duration { get { return system.duration; } set { system.duration = value; } }
			public int maxParticles { get { return system.maxParticles; } set { system.maxParticles = value; } }
			public MinMaxCurve startLifetime { get { return system.startLifetime; } set { system.startLifetime = value; } }
			public MinMaxGradient startColor { get { return system.startColor; } set { system.startColor = value; } }
		}

		float duration = 5f;
		int maxParticles = 1000;
		MinMaxCurve startLifetime = 5f;
		MinMaxGradient startColor = Color.white;
		bool playing;

		public MainModule main { get { return new MainModule(this); } }
		public bool isPlaying { get { return playing; } }
		/// <summary>
		/// Always 0 here, since no particles are ever made, while Unity counts the live particles.
		/// </summary>
		public int particleCount { get { return 0; } }

		public void Play()
		{
			playing = true;
		}

		public void Stop(bool withChildren)
		{
			// withChildren is ignored here.
			playing = false;
		}

		/// <summary>
		/// Copies nothing and returns 0, unlike Unity, which fills the array with the live
		/// particles.
		/// </summary>
		public int GetParticles(Particle[] particles)
		{
			return 0;
		}

		public void SetParticles(Particle[] particles, int size)
		{
		}
	}
}
