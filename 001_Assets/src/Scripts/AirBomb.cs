// The hidden air mine: unseen by the attacker until a flying troop comes in range, then it shows and explodes at that troop, hurting the flying troops around it.
using UnityEngine;
using System.Collections;

// Bomb's hidden trap, for flying troops: it explodes where its troop is rather than around itself.
public class AirBomb : Bomb
{
	protected Vector3 opponentPos;		// where the mine explodes

	// an explosion in the air does not shake the screen
	public override bool IsShowScreenShake()
	{
		return false;
	}

	// a flying troop came in range: show and go for it
	public override void PrepareFight()
	{
		CancelInvoke("GetSoldier");
		opponentPos = targetSoldier.GetTargetUnitPos();
		Show(false);
		BattleEvent.BuildingShow(objectIndex);

		StartCoroutine(Attack());
	}

	public override IEnumerator Attack()
	{
		yield return new WaitForSeconds(explodeTime);

		if (targetSoldier != null && !targetSoldier.IsDie())
			opponentPos = targetSoldier.GetTargetUnitPos();

		isBombExploded = true;
		soldierManager.AreaDamageByDistance(hitPerShot, opponentPos, damageRadius * floor.GetTileHeight()
			, sizeLimit, preferredTarget, preferredBonus, isBombExploded, true);
		BattleEvent.BuildingAttack(objectIndex, true, opponentPos, targetSoldier != null ? targetSoldier.GetUnitEventId() : -1);
		GetHit(strength);

		isBroken = true;
		ObjectManager.Instance.ChangeBombToRearm(this);
	}

	public override void StartAttackReplay(Vector3 targetPos, BattleUnit tUnit)
	{
		opponentPos = targetPos;
		base.StartAttackReplay(targetPos, tUnit);
	}
}
