// Stand-in for the Unity engine: audio (AudioClip, AudioSource, AudioListener). Nothing is heard; a
// source plays its clip for the clip's length in game time (or until stopped when looping), so
// isPlaying and time read back as on a device.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		private int m_Samples;
		private int m_Channels = 1;
		private int m_Frequency = 44100;

		// Seconds: samples per channel over samples per second.
		public float length { get { return m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0f; } }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			AudioClip clip = new AudioClip();
			clip.name = name;
			clip.m_Samples = lengthSamples;
			clip.m_Channels = channels;
			clip.m_Frequency = frequency;
			return clip;
		}
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public bool loop;
		public float minDistance = 1f;

		private bool playing;
		private bool paused;
		private float startTime;
		private float pausedAt;

		public bool isPlaying
		{
			get
			{
				Advance();
				return playing;
			}
		}

		// Seconds into the clip; 0 once stopped or finished, kept while paused.
		public float time
		{
			get
			{
				Advance();
				if (paused) return pausedAt;
				if (!playing) return 0f;
				float elapsed = Time.time - startTime;
				float len = clip != null ? clip.length : 0f;
				return loop && len > 0f ? elapsed % len : elapsed;
			}
			set
			{
				if (paused) pausedAt = value;
				else if (playing) startTime = Time.time - value;
			}
		}

		// Starts the clip from the beginning, or resumes it where Pause left it.
		public void Play()
		{
			if (clip == null) return;
			float offset = paused ? pausedAt : 0f;
			paused = false;
			playing = true;
			startTime = Time.time - offset;
		}

		public void Pause()
		{
			Advance();
			if (!playing) return;
			pausedAt = time;
			playing = false;
			paused = true;
		}

		public void Stop()
		{
			playing = false;
			paused = false;
			pausedAt = 0f;
		}

		private void Advance()
		{
			if (!playing || loop) return;
			if (clip == null || Time.time - startTime >= clip.length) playing = false;
		}

		// As Unity: a temporary "One shot audio" object plays the clip there and is destroyed after it.
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
		{
			PlayClipAtPoint(clip, position, 1f);
		}

		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
		{
			if (clip == null) return;
			GameObject go = new GameObject("One shot audio");
			go.transform.position = position;
			AudioSource source = go.AddComponent<AudioSource>();
			source.clip = clip;
			source.volume = volume;
			source.Play();
			Object.Destroy(go, clip.length);
		}
	}

	public class AudioListener : Behaviour
	{
		private static float m_Volume = 1f;

		public static float volume { get { return m_Volume; } set { m_Volume = value; } }
		public static bool pause { get; set; }
	}
}
