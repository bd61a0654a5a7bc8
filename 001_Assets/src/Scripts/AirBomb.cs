// The hidden air mine: unseen by the attacker until a flying troop comes in range, then it shows and explodes at that troop, hurting the flying troops around it.
using UnityEngine;
using System.Collections;

public class AirBomb : DefensiveBuilding
{
	protected Vector3 opponentPos;		// where the mine explodes

	public override void Awake()
	{
		spriteScale = new Vector3(1f, 1f, 1f);
		spriteOffset = new Vector3(0, 0, 6f);
		addToTileBlock = false;
		base.Awake();
	}

	public override void SetInfoBarType()
	{
		infoBarTypes.Add(UIPopupInfo.BarType.DAMAGE);
		infoBarTypes.Add(UIPopupInfo.BarType.DAMAGE_AREA);
		infoBarTypes.Add(UIPopupInfo.BarType.REARM_COST);
	}

	public override bool IsBomb()
	{
		return true;
	}

	public override bool IsTrap()
	{
		return true;
	}

	// a trap has no gun
	public override void PrepareGun()
	{
	}

	// hidden from the attacker
	public override void PrepareSubStart()
	{
		if (ShouldHideObject())
			Hide(true);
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
