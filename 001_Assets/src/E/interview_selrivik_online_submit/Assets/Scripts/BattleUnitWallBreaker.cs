/*
 * Moves a child transform named "cartShadow" to one of ten fixed local offsets. The offset is
 * chosen from the unit's sprite direction and whether the unit faces left. Substart finds the
 * child and places it once, and SubUpdateMoveDirection redoes the choice on every call.
 */
using UnityEngine;

public class BattleUnitWallBreaker : BattleUnit
{
    private Transform cartShadow;

    /// <summary>
    /// Indexed as direction pair plus one when facing left. CENTER, DOWN and UP pairs mirror X
    /// between right and left, while the BOTTOM and TOP pairs hold identical offsets.
    /// </summary>
    private Vector3[] cartShadowOffset = new Vector3[10]
    {
        new Vector3(13f, -1f, 0.5f),
        new Vector3(-13f, -1f, 0.5f),
        new Vector3(10.2f, -1f, -5.8f),
        new Vector3(-10.2f, -1f, -5.8f),
        new Vector3(8.7f, -1f, 7.8f),
        new Vector3(-8.7f, -1f, 7.8f),
        new Vector3(0f, -1f, -9.5f),
        new Vector3(0f, -1f, -9.5f),
        new Vector3(0f, -1f, 11f),
        new Vector3(0f, -1f, 11f)
    };

    public override void Substart()
    {
        cartShadow = thisTransform.Find("cartShadow");
        SubUpdateMoveDirection();
    }

    public override void SubUpdateMoveDirection()
    {
        // A direction outside the five cases keeps index 0, the right-facing CENTER offset.
        // Example: UP while facing left gives 5, which is (-8.7, -1, 7.8).
        int num = 0;
        switch (spriteDirection)
        {
            case DortefenCharacter.Substate.CENTER:
                num = ((!isFaceLeft) ? 0 : 1);
                break;
            case DortefenCharacter.Substate.DOWN:
                num = ((!isFaceLeft) ? 2 : 3);
                break;
            case DortefenCharacter.Substate.UP:
                num = ((!isFaceLeft) ? 4 : 5);
                break;
            case DortefenCharacter.Substate.BOTTOM:
                num = ((!isFaceLeft) ? 6 : 7);
                break;
            case DortefenCharacter.Substate.TOP:
                num = ((!isFaceLeft) ? 8 : 9);
                break;
        }
        // Re-finds the child if this runs before Substart has cached it.
        if (cartShadow == null)
        {
            cartShadow = thisTransform.Find("cartShadow");
        }
        cartShadow.localPosition = cartShadowOffset[num];
    }
}
