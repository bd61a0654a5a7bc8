/*
 * Gives a DortefenCharacter the character name "Hadifeen" and nothing else.
 */
using UnityEngine;

public class SoldierCharacter : DortefenCharacter
{
    public override void Substart()
    {
        this.characterName = "Hadifeen";
    }
}
