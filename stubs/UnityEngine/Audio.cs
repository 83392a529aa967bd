// Stand-in for the engine's audio types (UnityEngine): clips, listener and sources.
using System;

namespace UnityEngine
{
	public enum AudioRolloffMode { Logarithmic, Linear }

	public partial class AudioClip : Object
	{
		public float length { get; set; }
	}

	public partial class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1;
		public static bool pause { get; set; }
	}

	public partial class AudioSource : Behaviour
	{
		bool playing;
		float oneShot;
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1;
		public float pitch { get; set; } = 1;
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;
		public AudioRolloffMode rolloffMode { get; set; }
		public float maxDistance { get; set; } = 500;
		public float time { get; set; }
		public bool isPlaying { get { return playing || oneShot > 0; } }

		/// <summary>
		/// No sound is produced in this stub: Play and PlayOneShot only track timing, and
		/// PlayOneShot ignores volumeScale, unlike Unity, which plays the clip.
		/// </summary>
		public void Play() { if (playing) time = 0; playing = clip != null; }
		public void Stop() { playing = false; time = 0; oneShot = 0; }
		public void PlayOneShot(AudioClip clip, float volumeScale = 1) { if (clip != null) oneShot = Math.Max(oneShot, clip.length / pitch); }
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1)
		{
			GameObject g = new GameObject("One shot audio");
			g.transform.position = position;
			AudioSource s = g.AddComponent<AudioSource>();
			s.clip = clip; s.volume = volume; s.Play();
			Object.Destroy(g, clip.length);
		}

		void OnEnable() { if (playOnAwake && clip != null && !playing) Play(); }
		void Update()
		{
			if (AudioListener.pause) return;
			// Sound plays in real time, whatever the time scale.
			float dt = Player.FrameTime;
			if (oneShot > 0) oneShot -= dt;
			if (!playing) return;
			if (clip == null) { Stop(); return; }
			time += dt * pitch;
			if (time < clip.length) return;
			if (loop && clip.length > 0) time %= clip.length;
			else { playing = false; time = 0; }
		}
	}
}
