/*
 * Gives a DortefenCharacter the character name "VillagerB" and nothing else.
 */
using UnityEngine;

public class VillagerB : DortefenCharacter
{
    public override void Substart()
    {
        this.characterName = "VillagerB";
    }
}
