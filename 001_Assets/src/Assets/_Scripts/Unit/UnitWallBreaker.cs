// The wall breaker at its army camp: a ground camp troop whose cart shadow follows the way it faces.
using UnityEngine;

public class UnitWallBreaker : UnitArmyCampGround
{
    private Transform cartShadow;

    /// <summary>
    /// The offsets come in pairs per facing, with the even index facing right and the odd index
    /// facing left. The CENTER, DOWN and UP pairs mirror x, while the BOTTOM and TOP pairs are
    /// identical, so a left flip does not move the shadow there.
    /// </summary>
    private Vector3[] cartShadowOffset = new Vector3[] {
        new Vector3(13, -1, 0.5f),
        new Vector3(-13, -1, 0.5f),

        new Vector3(10.2f, -1, -5.8f),
        new Vector3(-10.2f, -1, -5.8f),

        new Vector3(8.7f, -1, 7.8f),
        new Vector3(-8.7f, -1, 7.8f),

        new Vector3(0, -1, -9.5f),
        new Vector3(0, -1, -9.5f),

        new Vector3(0, -1, 11),
        new Vector3(0, -1, 11)
    };

    public override void SubUpdateMoveDirection()
    {
        // Index 0 is the fallback, so a spriteDirection outside the five cases puts the shadow at
        // the right-facing CENTER offset (13, -1, 0.5).
        int i = 0;
        switch (spriteDirection)
        {
            case DortefenCharacter.Substate.CENTER:
                // For example, CENTER facing left gives i = 1 and the offset (-13, -1, 0.5).
                i = isFaceLeft ? 1 : 0;
                break;
            case DortefenCharacter.Substate.DOWN:
                i = isFaceLeft ? 3 : 2;
                break;
            case DortefenCharacter.Substate.UP:
                i = isFaceLeft ? 5 : 4;
                break;
            case DortefenCharacter.Substate.BOTTOM:
                i = isFaceLeft ? 7 : 6;
                break;
            case DortefenCharacter.Substate.TOP:
                i = isFaceLeft ? 9 : 8;
                break;
        }
        // The child is kept once it is found; while it is missing, the lookup repeats on every
        // call and the shadow stays where it is.
        if (cartShadow == null)
        {
            cartShadow = transform.Find("cartShadow");
        }
        if (cartShadow != null)
        {
            cartShadow.localPosition = cartShadowOffset[i];
        }
    }
}
