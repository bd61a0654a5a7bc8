/*
 * Gives a DortefenCharacter the character name "Turki" and nothing else.
 */
using UnityEngine;

public class Turki : DortefenCharacter
{
    public override void Substart()
    {
        characterName = "Turki";
    }
}
