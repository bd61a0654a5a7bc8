/*
 * Character whose sprites and clips load under the name Robot; all its behavior is inherited.
 */
using UnityEngine;

public class Robot : DortefenCharacter
{
	public override void Substart()
	{
		characterName = "Robot";
	}
}
