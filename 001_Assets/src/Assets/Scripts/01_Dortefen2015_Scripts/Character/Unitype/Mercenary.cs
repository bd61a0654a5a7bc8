/*
 * Mercenary unit: sets its character name, stores the attack target, and on each repeated attack
 * spawns a hit effect there 0.5 s after restarting the clip.
 */
using UnityEngine;
using System.Collections;

public class Mercenary : DortefenCharacter
{
	private Vector3 targetPos;

	public override void Substart()
	{
		characterName = "SoldierMer";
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

	public IEnumerator  AttackEffect()
	{
		yield return new WaitForSeconds(0.5f);

		EffectManager.Instance.AddAndLimit(EffectReference.Type.SoldierAttack, targetPos, 0.5f);
	}
}
