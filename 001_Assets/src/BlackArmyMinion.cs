/*
 * Character named "Darbawi" whose attack animation is always "Attack".
 */
using UnityEngine;

public class BlackArmyMinion : DortefenCharacter
{
	public override void Substart()
    {
        this.characterName = "Darbawi";
    }

    public override string GetAttackAnimation()
    {
        return "Attack";
    }
}
