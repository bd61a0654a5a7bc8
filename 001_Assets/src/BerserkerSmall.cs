/*
 * Character that only sets its name and inherits everything else.
 */
using UnityEngine;

public class BerserkerSmall : DortefenCharacter
{
	public override void Substart()
    {
        characterName = "BerserkerSmall";
    }
}
