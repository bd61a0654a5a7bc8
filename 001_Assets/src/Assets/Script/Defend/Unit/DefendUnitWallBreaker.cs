/*
 * Moves a child transform named "cartShadow" so that it matches the unit's sprite direction and
 * facing. Substart looks up the shadow and places it once. SubUpdateMoveDirection then maps each
 * direction and left/right facing to an index into a table of offsets.
 */
using UnityEngine;

public class DefendUnitWallBreaker : DefendUnit {

     Transform cartShadow;

     /// <summary>
     /// Stored in pairs: each even index is the right-facing offset and the next index is its
     /// left-facing twin, with x negated or equal.
     /// </summary>
     Vector3[] cartShadowOffset = new Vector3[] {
         new Vector3(13,-1,0.5f),
         new Vector3(-13,-1,0.5f),
         
         new Vector3(10.2f,-1,-5.8f),
         new Vector3(-10.2f,-1,-5.8f),
         
         new Vector3(8.7f,-1,7.8f),
         new Vector3(-8.7f,-1,7.8f),   
         
         new Vector3(0,-1,-9.5f),
         new Vector3(0,-1,-9.5f),

         new Vector3(0,-1,11),
         new Vector3(0,-1,11)
     };

     public override void Substart () {
        base.Substart();
        cartShadow = thisTransform.Find("cartShadow");
         SubUpdateMoveDirection();
     }
    public override void SubUpdateMoveDirection() {
        // Stays 0, the CENTER right-facing offset, for any direction without a case.
        int i = 0;
        switch(spriteDirection) {
            case DortefenCharacter.Substate.CENTER:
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
        // Looked up again here if still null, so a call made before Substart still finds the
        // shadow.
        if(cartShadow == null) {
            cartShadow = thisTransform.Find("cartShadow");
        }
        cartShadow.localPosition = cartShadowOffset[i];
    }

}
