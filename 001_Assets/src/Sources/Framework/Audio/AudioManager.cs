/*
 * Plays game audio through MasterAudio. Short effects are queued and played together at the end of
 * the frame. Effects tied to a tile type are looked up in AudioReference, and music, theme,
 * loading and battle tracks are kept as PlaySoundResult handles so they can be faded or stopped
 * later. The sound and music fields only gate playback: a value of zero or less skips it, and
 * neither value scales the volume. Instance creates a GameObject holding this component the first
 * time it is read.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
public class AudioManager : MonoBehaviour
{
	public static AudioManager _Instance;
	
	private AudioReference audioReference;
	public float sound = 1;
	public float music = 1;
	
	private PlaySoundResult battlePrepareSound; //chuan bi danh nhau
	private PlaySoundResult battleMusic; //nhac tan cong
	private PlaySoundResult loadingMusic;
	
	float fadeOutSeconds = 0.5f;
	
	List<PlaySoundResult> playingThemes = new List<PlaySoundResult>();

	public static AudioManager Instance
	{
		get
		{
			if(_Instance == null)
			{
				_Instance = new GameObject("AudioManager", typeof(AudioManager)).GetComponent<AudioManager>();
			}
			
			return _Instance;
		}
	}
	
	private List<string> listPlaying = new List<string>();
	
	/// <summary>
	/// Names already queued for this frame are ignored, so the same effect asked for several times
	/// in one frame plays once.
	/// </summary>
	void AddToQueueList(string soundName){
		int count = listPlaying.Count;
		for(int i = 0; i< count; i++){
			if(listPlaying[i] == soundName) return;
		}
		listPlaying.Add(soundName);
	}
	
	/// <summary>
	/// Every call queues its name and waits for the end of the frame. The coroutine that resumes
	/// first plays all queued names at its own volume and clears the list, so later coroutines find
	/// nothing left to play. For example, PlaySound("a", 0.7) then PlaySound("b", 1) in the same
	/// frame plays both at 0.7.
	/// </summary>
	IEnumerator PlaySoundCoroutine(string soundName, float volume = 1f){
		AddToQueueList(soundName);
		yield return new WaitForEndOfFrame();
		int count = listPlaying.Count;
		for(int i = 0; i < count; i++){
			MasterAudio.PlaySound(listPlaying[i], volume);
		}
		listPlaying.Clear();
	}
	
	public void SetMusic()
	{
	}
	
	public void PlaySound(string soundName, float volume = 1f) {
		// The call returns before any coroutine starts, so nothing is queued while sound is zero
		// or below.
		if (sound <= 0) return;
		StartCoroutine(PlaySoundCoroutine(soundName, volume));
	}
	
	public float GetMusicVolume()
	{
		return music;
	}

	public float GetSoundVolume()
	{
		return sound;
	}
	#region Sounds played when pickup / place the items
	
	public void PlayPickupSound(TileObject.Type type)
	{
		// The lookup result is kept in a shared field and overwritten by every Play*Sound call.
		audioReference = AudioReference.Get(type);
		
		// A type whose pickup name equals string.Empty plays nothing.
		if (audioReference.pickupSound != string.Empty)
		{
			PlaySound(audioReference.pickupSound, 0.7f);
		}
	}

	/// <summary>
	/// Uses the int overload of AudioReference.Get, reads its pickupSound and plays it at full
	/// volume instead of 0.7.
	/// </summary>
	public void PlayOtherSound(int type)
	{
		audioReference = AudioReference.Get(type);
		
		if (audioReference.pickupSound != string.Empty)
		{
			PlaySound(audioReference.pickupSound, 1f);
		}
	}
	
	public void PlayPlaceSound(TileObject.Type type)
	{
		audioReference = AudioReference.Get(type);
		
		if (audioReference.placeSound != string.Empty)
		{
			PlaySound(audioReference.placeSound, 0.7f);
		}		
	}
	
	#endregion
	
	#region Sounds played when the Clan brings back resources / results from looting
	
	public void PlayCollectSound(TileObject.Type type)
	{
		audioReference = AudioReference.Get(type);
		
		if (audioReference.collectSound != string.Empty)
		{
			PlaySound(audioReference.collectSound, 1f);
		}
	}
	
	public void PlayStealSound(TileObject.Type type)
	{
		audioReference = AudioReference.Get(type);
		
		if (audioReference.stealSound != string.Empty)
		{
			PlaySound(audioReference.stealSound, 1f);
		}
	}
	
	#endregion
	#region audio methods	
	/// <summary>
	/// GameMusicManager fades its music first, and the hard stop callback runs 0.5 s later. The
	/// callback does not check the instance again.
	/// </summary>
	public void StopAllMusic(){
		if(GameMusicManager.Instance != null)
		{
			GameMusicManager.Instance.StopMusic(true);
			Invoke("StopMusicNow", .5f);
		}
	}
	void StopMusicNow(){
		GameMusicManager.Instance.StopMusicCallback();
	}
	#endregion

	/// <summary>
	/// Stops each tracked theme at once and empties the list. FadeOutThemes leaves the list
	/// untouched.
	/// </summary>
	public void ReleaseThemes()
	{
		for(int i = 0; i < playingThemes.Count; i++)
		{
			if(playingThemes[i] != null && playingThemes[i].ActingVariation != null)
			{
				playingThemes[i].ActingVariation.Stop(false);
			}
		}
		playingThemes.Clear();
	}
	
	public void StopAll(bool fadeOut = true)
	{
		if(GameMusicManager.Instance != null)
		{
			GameMusicManager.Instance.StopMusic(fadeOut);
		}
		// The battle tracks are stopped only while Global.isOnFightScreen is set. Outside the
		// fight screen they keep playing.
		if(Global.isOnFightScreen)
		{
			Instance.StopBattlePrepare();
			Instance.StopBattleMusic();
		}
	}
	
	public void PlayLoading(string musicName)
	{
		if(music > 0)
		{
			// The handle is kept only so that FadeOutLoadingMusic can reach it. StopAllMusic does
			// not touch it.
			loadingMusic = MasterAudio.PlaySound(musicName);
		}
	}
	
	public void FadeOutLoadingMusic()
	{
		if(loadingMusic != null && loadingMusic.ActingVariation)
		{
			loadingMusic.ActingVariation.FadeOutNow(fadeOutSeconds);
		}
	}

	public PlaySoundResult PlayMusic(string musicName)
	{
		// Ends the current GameMusicManager track first. When music is zero or below, the method
		// returns null, and battle fields assigned from it stay null.
		StopAllMusic();
		
		if(music > 0)
		{		
			return MasterAudio.PlaySound(musicName);
		}
		return null;
	}
	

	/// <summary>
	/// Unlike PlayMusic, leaves any other music running.
	/// </summary>
	public PlaySoundResult PlayCutscene(string musicName)
	{
		PlaySoundResult ret = null;
		if(music > 0)
		{		
			ret = MasterAudio.PlaySound(musicName);
		}
		return ret;
	}
	
	public void PlayTheme(string musicName = null)
	{
		StopAllMusic();
		
		if(music > 0)
		{
			MasterAudio.PlaySound(musicName);
		}
	}
	/// <summary>
	/// The handle is added to playingThemes only when a sound was started, so FadeOutThemes and
	/// ReleaseThemes can reach it. PlayTheme keeps no handle.
	/// </summary>
	public PlaySoundResult PlayThemeMusic(string musicName = null)
	{
		if(music > 0)
		{
			PlaySoundResult sound = MasterAudio.PlaySound(musicName);
			playingThemes.Add(sound);
			return sound;
		}
		return null;
	}
	
	public void FadeOutThemes(float times)
	{
		for(int i = 0; i < playingThemes.Count; i++)
		{
			if(playingThemes[i] != null && playingThemes[i].ActingVariation != null)
			{
				playingThemes[i].ActingVariation.FadeOutNow(times);
			}
		}
	}

	public void PlayBattlePrepare(string soundName)
	{
		battlePrepareSound = PlayMusic(soundName);
	}
	
	/// <summary>
	/// Fades with MasterAudio's default duration and then stops the track fadeOutSeconds (0.5 s)
	/// later.
	/// </summary>
	public void FadeOutBattlePrepare()
	{
		if(battlePrepareSound != null && battlePrepareSound.ActingVariation)
		{
			battlePrepareSound.ActingVariation.FadeOutNow();
			Invoke("StopBattlePrepare", fadeOutSeconds);
		}
	}
	
	public void StopBattlePrepare()
	{
		if(battlePrepareSound != null)
		{
			battlePrepareSound.ActingVariation.Stop(false);
		}
		battlePrepareSound = null;
	}
	
	public void PlayBattleMusic(string soundName)
	{
		battleMusic = PlayMusic(soundName);
	}
	/// <summary>
	/// Any pending fade is cancelled before a new one is scheduled, so only the last delay counts.
	/// Calling with 2 and then with 3 at once starts the fade 3 s after the second call.
	/// </summary>
	public void FadeOutBattleMusic(float delay)
	{
		CancelInvoke("DoFadeOutBattleMusic");
		Invoke("DoFadeOutBattleMusic", delay);
	}
	void DoFadeOutBattleMusic(){
		if(battleMusic != null)
		{
			battleMusic.ActingVariation.FadeOutNow();
			Invoke("StopBattleMusic", fadeOutSeconds);
		}
	}
	
	public void StopBattleMusic()
	{
		// Cancels any scheduled fade so it cannot fire after the handle has been cleared.
		CancelInvoke("DoFadeOutBattleMusic");
		if(battleMusic != null)
		{
			battleMusic.ActingVariation.Stop(false);
		}
		battleMusic = null;
	}
}
