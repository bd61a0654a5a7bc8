/*
 * Character that only sets its name and inherits everything else.
 */
using UnityEngine;

public class Berserker : DortefenCharacter
{
	public override void Substart()
    {
        characterName = "Berserker";
    }
}
