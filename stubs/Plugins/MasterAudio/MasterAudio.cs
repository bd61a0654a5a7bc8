// Stand-in for Master Audio (DarkTonic): keeps a group per sound name and the list of what plays, with volumes, stops and fades; no sound device.
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	public class PlaySoundResult
	{
		public bool SoundPlayed;
		public SoundGroupVariation ActingVariation;
	}

	public class MasterAudioGroup : MonoBehaviour
	{
		public float groupMasterVolume = 1f;
	}

	public class SoundGroupVariation : MonoBehaviour
	{
		public bool IsPlaying;
		public float VarVolume = 1f;
		public bool useFadeOut;
		public float fadeOutTime = 3f;
		float fadeSpeed;

		public string SoundName { get { return name; } }

		public void Stop(bool stopEndDetection = false, bool skipLinked = false)
		{
			IsPlaying = false;
			fadeSpeed = 0f;
			MasterAudio.playing.Remove(this);
		}

		// Fades over the variation's own fade-out time, when it has one set.
		public void FadeOutNow()
		{
			if (useFadeOut) FadeOutNow(fadeOutTime);
		}

		// Lowers the volume to zero over the given seconds, then stops.
		public void FadeOutNow(float fadeTime)
		{
			if (!IsPlaying) return;
			if (fadeTime <= 0f) Stop();
			else fadeSpeed = VarVolume / fadeTime;
		}

		internal void Play(float volume)
		{
			IsPlaying = true;
			VarVolume = volume;
			fadeSpeed = 0f;
			MasterAudio.playing.Remove(this);
			MasterAudio.playing.Add(this);
		}

		void Update()
		{
			if (fadeSpeed <= 0f) return;
			VarVolume -= fadeSpeed * Time.deltaTime;
			if (VarVolume <= 0f)
			{
				VarVolume = 0f;
				Stop();
			}
		}
	}

	public class MasterAudio : MonoBehaviour
	{
		internal static readonly List<SoundGroupVariation> playing = new List<SoundGroupVariation>();
		static MasterAudio instance;
		readonly Dictionary<string, SoundGroupVariation> variations = new Dictionary<string, SoundGroupVariation>();

		// What plays now, in the order it started.
		public static List<SoundGroupVariation> GetAllPlayingVariations()
		{
			playing.RemoveAll(v => v == null);
			return new List<SoundGroupVariation>(playing);
		}

		// Plays the sound's group (made on first use), restarting it if it already plays.
		public static PlaySoundResult PlaySound(string sType, float volumePercentage = 1f)
		{
			if (instance == null)
			{
				GameObject go = new GameObject("MasterAudio");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<MasterAudio>();
			}
			SoundGroupVariation variation;
			if (!instance.variations.TryGetValue(sType, out variation) || variation == null)
			{
				GameObject group = new GameObject(sType);
				group.transform.parent = instance.transform;
				group.AddComponent<MasterAudioGroup>();
				GameObject child = new GameObject(sType);
				child.transform.parent = group.transform;
				variation = child.AddComponent<SoundGroupVariation>();
				instance.variations[sType] = variation;
			}
			MasterAudioGroup owner = variation.transform.parent.GetComponent<MasterAudioGroup>();
			variation.Play(volumePercentage * (owner != null ? owner.groupMasterVolume : 1f));
			PlaySoundResult result = new PlaySoundResult();
			result.SoundPlayed = true;
			result.ActingVariation = variation;
			return result;
		}
	}
}
