/*
 * Sets up a mortar-type defensive building: sprite placement, a gold upgrade button below the
 * maximum level, damage and hit-point info bars, and bullets configured with its own speed, damage
 * and splash radius. It stops firing when its target leaves the ring between its minimum and
 * maximum range.
 */
using UnityEngine;
using BattleData;

public class Mortar : DefensiveBuilding 
{
	public override void Awake()
	{
		spriteScale = new Vector3(1f, 1f, 1f);
		spriteOffset = new Vector3(0, 0, 27f);
		base.Awake();
	}
	
	public override void SetButtonsInfo()
	{
		base.SetButtonsInfo();
		if (!Global.isViewingOther)
		{
			if (level < reference.maxLevel)
				uiObjectInfo.Add(UIObjectInfo.ButtonType.UPGRADE_GOLD);
		}
	}
	
	public override void SetInfoBarType()
	{
		infoBarTypes.Add(UIPopupInfo.BarType.DAMAGE_PER_SEC);
		infoBarTypes.Add(UIPopupInfo.BarType.HIT_POINT);
	}
	
	public override void PrepareGun()
	{
		buildingPrefab.SetBulletProperties(this, attackSpeed, hitPerShot, damageType, damageRadius, preferredTarget, preferredBonus, true);
	}

	public override bool IsStopFire()
	{
		if (FightScreen.isReplay)
			return false;
		
		// Replays skip this check. Example: with rangeStart 4 and rangeEnd 11, a target 3 tiles
		// away gives 3 < 4, so firing stops.
		targetSoldierPos = GetSoldierPosForCheckingDistance();
		unitTile = floor.WorldToTile(targetSoldierPos.x, targetSoldierPos.z);
		realDistance = Mathf.Sqrt(Mathf.Pow(buildingTile.xPos - unitTile.xPos, 2) + Mathf.Pow(buildingTile.yPos - unitTile.yPos, 2));
		return (realDistance < rangeStart || realDistance > rangeEnd);
	}
	
	public override void AddDestroyAchievement()
	{			
		UIAchievements.UpdateAchievement(15, 1);		
	}
}
