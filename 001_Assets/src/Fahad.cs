/*
 * Character that only sets its name and inherits everything else.
 */
using UnityEngine;

public class Fahad : DortefenCharacter
{
	public override void Substart()
    {
        characterName = "Fahad";
    }
}
