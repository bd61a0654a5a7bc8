/*
 * Elixir collector built on BaseResourceBuilding: it sets WATER as its resource, lets an attacker
 * steal from its stored amount, and builds the action buttons shown when it is selected.
 */
using Boomlagoon.JSON;
using UnityEngine;

public class ElixirCollector : BaseResourceBuilding
{
	int lootResource;
	int levelToBoost = 5;
	int currentImageLevel = -1;
	
	public override void Awake()
	{
		this.spriteScale = new Vector3(1, 1, 1);
		this.spriteOffset = new Vector3(0f, 0f, 27f);
		this.resourceType = HUDUser.UseResource.WATER; 
		base.Awake ();
    }

	public override void SetResourceImage(int level)
	{
		if(this.currentImageLevel != level)
		{
			buildingPrefab.SetResource(level, true);
		}
	}
	
	public override void CollectResource()
	{
		base.CollectResource();
	}


	public override int GetLootableWaterAmount()
	{
		return lootableCapacity;
	}

	/// <summary>
	/// Stealing follows the storage rule: everything still lootable once destroyed, otherwise a
	/// damage-proportional share of initCapacity capped by lootableCapacity. Outside a replay, it
	/// calls UpdateProcedureTimeAfterSteal with the amount instead of tallying a deduction, then
	/// credits the attacker.
	/// </summary>
	public override void StealResource(int damage)
	{
		if(strength <= currentDamage) {
			lootResource = lootableCapacity;
		} else {
			lootResource = Mathf.Min((int)(damage / strength * (float)initCapacity), lootableCapacity);
		}
		lootableCapacity -= lootResource;
		currentCapacity -= lootResource;
		if(!FightScreen.isReplay)
		{
			UpdateProcedureTimeAfterSteal(lootResource);
			if(lootResource >0)
			{
				HUDUser.Instance.AddResource(HUDUser.UseResource.WATER, lootResource, false);				
				Director.Instance.CurrentScreen.ChangeLootableWater(lootResource);
			}
		}
	}

	/// <summary>
	/// On the player's own base, adds a boost button (or a boosting marker while the boost
	/// countdown runs) once reference.level reaches levelToBoost (5), an upgrade button below max
	/// level, and always the collect button.
	/// </summary>
	public override void SetButtonsInfo()
	{
		base.SetButtonsInfo();
		if(!Global.isViewingOther) 
		{
			if(this.reference.level >= this.levelToBoost)
			{
				if(this.isCountDownBoost)
				{
					this.uiObjectInfo.Add(UIObjectInfo.ButtonType.IS_BOOSTING);		
				}
				else
				{
					this.uiObjectInfo.Add(UIObjectInfo.ButtonType.BOOST);
				}
			}
			if(this.level < this.reference.maxLevel)
			{
				this.uiObjectInfo.Add(UIObjectInfo.ButtonType.UPGRADE_GOLD);
			}
			this.uiObjectInfo.Add(UIObjectInfo.ButtonType.COLLECT_ELIXIR);
		}    
	}

	public override void SetInfoBarType()
	{
		this.infoBarTypes.Add(UIPopupInfo.BarType.WATER_CAP);
		this.infoBarTypes.Add(UIPopupInfo.BarType.WATER_PROD_RATE);
		this.infoBarTypes.Add(UIPopupInfo.BarType.HIT_POINT);
	}

	/// <summary>
	/// Unlike SetButtonsInfo, this adds the upgrade and collect buttons without the level or
	/// viewing checks.
	/// </summary>
	public override void SetButtonCollect()
	{
		base.SetButtonsInfo();
		this.uiObjectInfo.Add(UIObjectInfo.ButtonType.UPGRADE_GOLD);
		this.uiObjectInfo.Add(UIObjectInfo.ButtonType.COLLECT_ELIXIR);
	}

	public override void EnableButtonCollect()
	{
		UIManager.Instance.uiObjectInfo.EnableBtnCollectElixir();
	}
	public override void DisableButtonCollect()
	{
		UIManager.Instance.uiObjectInfo.DisableBtnCollectElixir();
	}
}
