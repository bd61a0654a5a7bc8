/*
 * Gives a DortefenCharacter the character name "Valkyrie" and nothing else.
 */
using UnityEngine;

public class Valkyrie : DortefenCharacter
{
    public override void Substart()
    {
        characterName = "Valkyrie";
    }
}
