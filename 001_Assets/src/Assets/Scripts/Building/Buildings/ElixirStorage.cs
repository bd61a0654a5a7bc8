/*
 * Elixir storage: it sets WATER as its resource and otherwise relies on the base storage for the
 * loot formula and for spreading the total. It triggers that spread after registering in the
 * shared storages list on a fight screen or on a first build at level 1.
 */
using Boomlagoon.JSON;
using UnityEngine;

public class ElixirStorage : BaseStorage
{
	int lootResource;
	int amountLevel = -1;

	public override void Awake()
	{
		this.spriteScale = new Vector3(1, 1, 1);
		this.spriteOffset = new Vector3(0f, 0f, 35f);
		base.Awake();
	}

	public override void SetLevelResource(int amount)
	{
		amountLevel = amount;
		buildingPrefab.SetResource(amount, true);
    }

	public override void SubInit(JSONArray specialData)
	{
		this.resourceType = HUDUser.UseResource.WATER;
		base.SubInit(specialData);
    }
	
	public override int GetLootableWaterAmount()
	{
		return lootableCapacity;
	}

	/// <summary>
	/// Follows the same theft rule as the other storages: everything still lootable once destroyed,
	/// otherwise a damage-proportional share of initCapacity capped by lootableCapacity. Outside a
	/// replay, the amount is added to waterDeductFromDefender and credited to the attacker.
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
			FightScreen.waterDeductFromDefender += lootResource;
			if(lootResource >0)
			{
				HUDUser.Instance.AddResource(HUDUser.UseResource.WATER, lootResource, false);				
				Director.Instance.CurrentScreen.ChangeLootableWater(lootResource);
			}
		}
	}
	
	public override void SetButtonsInfo()
	{
		base.SetButtonsInfo();
		if(!Global.isViewingOther) 
		{
			if(this.level < this.reference.maxLevel)
			{
				this.uiObjectInfo.Add(UIObjectInfo.ButtonType.UPGRADE_GOLD);
			}
		}	
	}
	
	public override void SetInfoBarType()
	{
		this.infoBarTypes.Add(UIPopupInfo.BarType.WATER_STORAGE_CAPACITY);
		this.infoBarTypes.Add(UIPopupInfo.BarType.HIT_POINT);
	}
	
	public override void AddBuildingData(bool isReload)
	{
		HUDUser.Instance.UpdateResourceMaxCap(HUDUser.UseResource.WATER, this.reference, isReload);
		if(Global.isOnFightScreen || (level == 1 && !isReload))
		{
			BaseStorage.storages.Add(this);
			UpdateStorageCapacity(type);
		}
		// Only a fresh add refreshes the full markers on all elixir storages, and
		// base.AddBuildingData then redistributes again.
		if(!isReload)
		{
			if(HUDUser.Instance.IsMaxResource(HUDUser.UseResource.WATER))
			{
				BaseStorage.ShowStoragesStatus(TileObject.Type.ELIXIR_STORAGE);
			}
			else
			{
				BaseStorage.HideStoragesStatus(TileObject.Type.ELIXIR_STORAGE);				
			}
		}
		base.AddBuildingData(isReload);
	}
	public override void FinishBuildingCallback() 
	{
		UpdateStorageImage(this);
	}
}
