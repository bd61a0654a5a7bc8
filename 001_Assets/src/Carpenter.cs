/*
 * Sets the run animation and maps both idle and work to the same work clip, with a wave for stun.
 */
using UnityEngine;

public class Carpenter : DortefenCharacter
{
    public override void Substart()
    {
        this.characterName = "Worker";
        this.animationName = "Run";
    }

    public override string GetIdleAnimation()
    {
        return "Work1";
    }

    public override string GetWorkAnimation()
    {
        return "Work1";
    }

    public override string GetStunAnimation()
    {
        return "Wave";
    }
}
