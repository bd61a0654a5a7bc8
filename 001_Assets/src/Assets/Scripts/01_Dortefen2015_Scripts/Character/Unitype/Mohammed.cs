/*
 * Character whose sprites and clips load under the name Mohammed; all its behavior is inherited.
 */
using UnityEngine;

public class Mohammed : DortefenCharacter
{
	public override void Substart()
	{
		characterName = "Mohammed";
	}
}
