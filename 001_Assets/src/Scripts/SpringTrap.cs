/*
 * Runs a one-shot trap. When a fight triggers it, it shows itself, plays its animation and then
 * repeatedly damages nearby units until its capacity sizeLimit is used up or 1.33 s have passed.
 * It then marks itself killed and hides at 1.66 s. Replays only play the animation and hide it.
 */
using UnityEngine;
using System.Collections;

public class SpringTrap : Bomb
{                                             
	private float[] actionTime = {0.33f, 1.33f, 1.66f};
	
	private tk2dSpriteAnimator animator;
	private int currentKillSpace;
	
	public override void Awake()
	{
		spriteScale = new Vector3(1f, 1f, 1f);
		spriteOffset = new Vector3(0, 0, -2f);
		addToTileBlock = false;
		base.Awake();
	}
	
	public override void SetInfoBarType()
	{
		infoBarTypes.Add(UIPopupInfo.BarType.REARM_COST);
	}
	
	public override void AddBuildingData(bool isReload)
	{
	}
	
	public override bool IsTrap()
	{
		return true;
	}
	
	public override void PrepareGun()
	{
		currentKillSpace = 0;
	}
	
	public override void PrepareAfterInit()
	{
		if ((Director.Instance.IsGameScreen() || Director.Instance.IsViewOther()))
			PlayVillageAnimation();
	}
	
	public override void PrepareSubStart()
	{
		if (ShouldHideObject())
			Hide(true);
	}
		
	public override void PrepareFight()
	{
		// Stops the repeating GetSoldier search before the trap fires.
		CancelInvoke("GetSoldier");
		Show(false);
		BattleEvent.BuildingShow(objectIndex);

		StartCoroutine(Attack());
	}
	
	public override IEnumerator Attack()
	{
		buildingPrefab.buildingAssets.GetComponent<Animation>().Play("HydraulicTrap_anim");
		// Ticks every 0.02 s starting at explodeTime + 0.02. If that start is later than 1.33 s,
		// StopEatingUnit cancels the repeat before the first tick.
		InvokeRepeating("StartEatingUnit", explodeTime+0.02f, 0.02f);
		Invoke("StopEatingUnit", actionTime[1]);
		Invoke("Disapear", actionTime[2]);
		BattleEvent.BuildingAttack(objectIndex, true, Vector3.zero);
		
		isBroken = true;
		yield return null;
	}
	
	private void StartEatingUnit()
	{
		if (currentKillSpace < sizeLimit)
		{
			// currentKillSpace carries the capacity already used from tick to tick and is reset by
			// PrepareGun, so once it reaches sizeLimit later ticks do nothing. The radius is in
			// tiles, scaled by tile height.
			currentKillSpace = soldierManager.AreaDamageByDistanceByQuickSand(thisTransform.position, damageRadius * floor.GetTileHeight(), sizeLimit, currentKillSpace);
		}
	}
	
	private void StopEatingUnit()
	{
		CancelInvoke("StartEatingUnit");

		isAttack = false;
		
		isKill = true;
		
		ObjectManager.Instance.RemoveQuickSand(this);
	}
	
	private void Disapear()
	{
		Hide(true);
	}
	
	public override IEnumerator BombAttackReplay()
	{
		buildingPrefab.buildingAssets.GetComponent<Animation>().Play("HydraulicTrap_anim");
		Invoke("Disapear", actionTime[2]);
		yield return null;
	}
	
	public override bool IsQuickSand()
	{
		return true;
	}
}
