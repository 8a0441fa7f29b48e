// Stand-in for the Unity engine: ParticleSystem. Nothing is simulated or drawn: playing, stopping,
// clearing and emitting change nothing; the emission switch and the playback time are kept.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		private bool emissionEnabled = true;

		public float time;

		public EmissionModule emission { get { return new EmissionModule(this); } }

		public void Play() { }

		public void Stop() { }

		public void Clear() { }

		public void Emit(int count) { }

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
