/*
 * Plays a FireFighter attack effect at the stored target 0.3 s after each repeated attack
 * animation starts, with 0.5 passed as its duration.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Warrior : DortefenCharacter
{
    private Vector3 targetPos;
    public override void Substart()
    {
       this.characterName = "FireFighter";
    }
    public override void AttackPrepare(Vector3 tPos, float hitDamage, SoldierBaseObject tObject, TileObject bObject, bool isUpdatePos = false)
    {
        targetPos = tPos;
    }
    
    public override void RepeatAttackAnimation()
    {
        StartCoroutine(AttackEffect());
        base.RepeatAttackAnimation();
    }
    public IEnumerator AttackEffect() {
        // targetPos is read after the wait, so an AttackPrepare within those 0.3 s moves the
        // effect to the new target.
        yield return new WaitForSeconds(0.3f);
        EffectManager.Instance.AddAndLimit(EffectReference.Type.FirefighterAttack, targetPos, 0.5f);
    }
}
