// Stand-in for the Unity engine: ParticleSystem. Nothing is simulated or drawn; play state, emission
// switch, playback time and the count of particles asked for are kept.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		private bool playing;
		private bool emissionEnabled = true;
		private int particles;

		public float time;

		public bool isPlaying { get { return playing; } }

		// Particles emitted by Emit and not yet cleared (no lifetime runs out here).
		public int particleCount { get { return particles; } }

		public EmissionModule emission { get { return new EmissionModule(this); } }

		public void Play() { playing = true; }

		public void Stop() { playing = false; }

		public void Clear() { particles = 0; }

		public void Emit(int count)
		{
			if (count > 0) particles += count;
		}

		// A view on its system, as in Unity: setting enabled on a copy changes the system.
		public struct EmissionModule
		{
			private readonly ParticleSystem system;

			internal EmissionModule(ParticleSystem system) { this.system = system; }

			public bool enabled
			{
				get { return system.emissionEnabled; }
				set { system.emissionEnabled = value; }
			}
		}
	}
}
