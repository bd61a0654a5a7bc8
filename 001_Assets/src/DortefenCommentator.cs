/*
 * Two DortefenCharacter subclasses; each Substart only sets characterName to a fixed name.
 */
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.Audio;

public class Abdullah : DortefenCharacter
{
	public override void Substart()
	{
		characterName = "Abdullah";
	}
}
public class Alaa : DortefenCharacter
{
	public override void Substart()
	{
		characterName = "Alaa";
	}
}
