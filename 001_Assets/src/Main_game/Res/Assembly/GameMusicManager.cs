/*
 * Plays background tracks in rotation, and each track schedules the next one by Invoke after its
 * length. Start waits two seconds and then gives way to the skip flag, to viewing another player,
 * or to music already playing. The track state is static, so it outlasts this component.
 */
using UnityEngine;
using System.Collections;
using DarkTonic.MasterAudio;

public class GameMusicManager : MonoBehaviour {

	public static GameMusicManager Instance { get; private set; }

	public static bool skipStartupMusic;
	public static bool isPlaying = false;

	/// <summary>
	/// Track length in seconds, indexed by currentMusicType.
	/// </summary>
	int[] musicLength = new int[]
	{
		148, // gameMusic1
		111, // gameMusic2
		95, // gameMusic3
	};

	// Use this for initialization
	IEnumerator Start()
	{
		Instance = this;
		yield return new WaitForSeconds(2f);
		if(skipStartupMusic) {
			skipStartupMusic = false;
			yield break;
		}
		if(Global.isViewingOther || isPlaying)
		{
			yield break;
		}
		if (AudioManager.Instance.music > 0f) {
			ChangeMusic();
		}
	}

	public void StopMusic(bool fadeOut = true) {
		isPlaying = false;
		// Cancelling the pending ChangeMusic stops the rotation, not just the current track.
		CancelInvoke("ChangeMusic");
		if (currentMusic != null && currentMusic.ActingVariation != null) {
			if (fadeOut) {
				currentMusic.ActingVariation.FadeOutNow(0.5f);
			} else {
				currentMusic.ActingVariation.Stop(false);
			}
		}
	}

	public void StopMusicCallback() {
		isPlaying = false;
		if (currentMusic != null && currentMusic.ActingVariation != null) {
			currentMusic.ActingVariation.Stop(false);
			currentMusic = null;
		}
	}

	public void StartMusic() {
		CancelInvoke("StopMusicCallback");
		ChangeMusic();
	}

	public enum Type {
		MUSIC1,
		MUSIC2,
		TOTAL,
	}

	static int currentMusicType = -1;
	static PlaySoundResult currentMusic;

	public void ChangeMusic() {
		// The first track is chosen at random; after that the choice cycles. Example: type 1 gives
		// (1+1)%2 = 0, so MUSIC1 plays, and the next change is scheduled 148+2 = 150 s later.
		if (currentMusicType == -1) {
			PlayMusic(Random.Range(0, (int)Type.TOTAL));
		} else {
			PlayMusic((currentMusicType + 1) % (int)Type.TOTAL);
		}
		if (currentMusic != null) {
			Invoke("ChangeMusic", musicLength[currentMusicType] + 2f);
		}
	}

	void PlayMusic(int type) {
		isPlaying = true;
		if(currentMusic != null && currentMusic.ActingVariation != null){
			currentMusic.ActingVariation.FadeOutNow(1f);
		}

		switch ((Type)type) {
		case Type.MUSIC1:
			currentMusicType = (int)Type.MUSIC1;
			currentMusic = AudioManager.Instance.PlayThemeMusic("gameMusic1");
			break;
		case Type.MUSIC2:
			currentMusicType = (int)Type.MUSIC2;
			currentMusic = AudioManager.Instance.PlayThemeMusic("gameMusic2");
			break;		
		}
	}
}
