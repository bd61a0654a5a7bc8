/*
 * Gives a DortefenCharacter the character name "Civilian" and nothing else.
 */
using UnityEngine;

public class VillagerA : DortefenCharacter
{
    public override void Substart()
    {
        this.characterName = "Civilian";
    }
}
