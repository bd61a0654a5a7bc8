// Stand-ins for the Unity engine's AudioSource, AudioClip and AudioListener: keep what plays and what is set; no sound device.
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		public float length { get { return 0f; } }
		public int samples { get { return 0; } }
		public int channels { get { return 1; } }
		public int frequency { get { return 44100; } }
	}

	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public bool mute;
		public bool playOnAwake = true;
		public float time;
		public float panStereo;
		public bool ignoreListenerVolume;
		public bool isPlaying { get; private set; }

		/// <summary>
		/// isPlaying stays true until Stop or Pause; in Unity it turns false when a clip that
		/// doesn't loop ends.
		/// </summary>
		public void Play() { isPlaying = clip != null; }
		public void Play(ulong delay) { Play(); }
		public void PlayDelayed(float delay) { Play(); }
		public void PlayOneShot(AudioClip clip) { }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
		public void Stop() { isPlaying = false; }
		public void Pause() { isPlaying = false; }
		public void UnPause() { isPlaying = clip != null; }
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
	}

	public sealed class AudioListener : Behaviour
	{
		public static float volume { get; set; }
		public static bool pause { get; set; }
	}
}
