/*
 * Melee character that keeps only the target position from AttackPrepare and shows a GiantAttack
 * effect there 0.3 s after each repeated attack animation.
 */
using UnityEngine;
using System.Collections;

public class Giant : DortefenCharacter
{
    private Vector3 targetPos;

	public override void Substart()
    {
        characterName = "Giant";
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

    public IEnumerator AttackEffect()
    {
        yield return new WaitForSeconds(0.3f);

        EffectManager.Instance.AddAndLimit(EffectReference.Type.GiantAttack, targetPos, 0.5f);
    }
}
