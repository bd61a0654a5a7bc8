/*
 * Gives a DortefenCharacter the character name "Scorpion" and nothing else.
 */
using UnityEngine;

public class Scorpion : DortefenCharacter
{
    public override void Substart()
    {
        this.characterName = "Scorpion";
    }
}
