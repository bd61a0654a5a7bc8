/*
 * Keeps the MasterAudio groups assigned in the inspector in two lists, sound groups and music
 * groups, and writes one master volume to every group in a list. Instance is set in Awake, so the
 * most recently awakened component is the one reached through it.
 */
using UnityEngine;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
public class AudioTracking : MonoBehaviour {
	public static AudioTracking Instance;
	
	public List<MasterAudioGroup> listSound = new List<MasterAudioGroup>();
	public List<MasterAudioGroup> listMusic = new List<MasterAudioGroup>();
	
	void Awake(){
		Instance = this;
	}
	
	/// <summary>
	/// Names of the music tracks.
	/// </summary>
	public string[] musicfileName = new string[] {
		"T2 Cutscene BAD 1",
		"T2 Cutscene BAD 2",
		"T2 Cutscene GOOD 1",
		"T2 Cutscene GOOD 2",
		"T2 Cutscene GOOD 3",
		"T2 Cutscene Neutral",
		"T2 Cutscene Transition",
		"T2 Gameplay 2",
		"T2 Main Theme",
		"loose_battle",
		"prepare_battle",
		"start_battle",
		"win_battle",
        "gameMusic1",
        "gameMusic2"
	};
	
	public int GetSoundCount(){
		return listSound.Count;
	}
	
	/// <summary>
	/// The value is written unchanged to each group's groupMasterVolume, with no clamping.
	/// </summary>
	public void SetMusicVolume(float value)
	{
		int count = listMusic.Count;
		for(int i = 0; i < count; i++){
			listMusic[i].groupMasterVolume = value;
		}
	}
	
	public void SetSoundVolume(float value)
	{
		int count = listSound.Count;
		for(int i = 0; i < count; i++){
			listSound[i].groupMasterVolume = value;
		}
	}
}
