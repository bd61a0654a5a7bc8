/*
 * Dark elixir storage: it sets DARK_WATER as its resource, uses its own loot tiers in place of the
 * base storage formula, and moves stolen dark elixir from the storage to the attacker. Adding the
 * building registers it in the shared storages list when on a fight screen or when first built at
 * level 1, then spreads the player's dark elixir through the base class.
 */
using Boomlagoon.JSON;
using UnityEngine;

public class DarkElixirStorage : BaseStorage
{
	int lootResource;
	int amountLevel = -1;

	public override void Awake()
	{
		this.spriteScale = new Vector3(1, 1, 1);
		this.spriteOffset = new Vector3(0, 0, 30);
		// Set before base.Awake; GetLootableAmount replaces it with a tier value on each call.
		this.MAX_LOOTABLE = 2000;
		base.Awake();
	}

	public override void SetLevelResource(int amount)
	{
		amountLevel = amount;
		buildingPrefab.SetResource(amount, true);
	}

	public override void SubInit(JSONArray specialData)
	{
		this.resourceType = HUDUser.UseResource.DARK_WATER; 
		base.SubInit(specialData);
	}
	
	/// <summary>
	/// A destroyed storage gives up everything still lootable. Otherwise the loot is the damage's
	/// share of strength applied to initCapacity, capped by what remains lootable. Outside a
	/// replay, the amount is added to darkWaterDeductFromDefender and credited to the attacker.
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
			FightScreen.darkWaterDeductFromDefender += lootResource;
			if(lootResource >0)
			{
				HUDUser.Instance.AddResource(HUDUser.UseResource.DARK_WATER, lootResource, false);				
				Director.Instance.CurrentScreen.ChangeLootableDarkWater(lootResource);
			}
		}
	}
	
	/// <summary>
	/// Unlike the base version, this ignores the opponent's total: loot is min(tier cap, rate times
	/// contents) times multiplier. Example: town hall 9 gives rate 0.05 and cap 2500; with 40000
	/// stored, the result is min(2500, 2000) = 2000.
	/// </summary>
	public override int GetLootableAmount(float multiplier, int defenderTownHallLevel)
	{
		float rate = 0.06f;
		if (defenderTownHallLevel > 9) {
			rate = 0.04f;
			MAX_LOOTABLE = 3000;
		}
		else if (defenderTownHallLevel > 8) {
			rate = 0.05f;
			MAX_LOOTABLE = 2500;
		} else if (defenderTownHallLevel > 7) {
			rate = 0.06f;
			MAX_LOOTABLE = 2000;
		} else {
			rate = 0.06f;
			MAX_LOOTABLE = 1200;
		}
		return (int)(multiplier * Mathf.Min(MAX_LOOTABLE, currentCapacity * rate));
	}

	public override int GetLootableDarkWaterAmount()
	{
		return lootableCapacity;
	}

	public override void SetButtonsInfo()
	{
		base.SetButtonsInfo();
		if(!Global.isViewingOther) 
		{
			if(this.level < this.reference.maxLevel)
			{
				this.uiObjectInfo.Add(UIObjectInfo.ButtonType.UPGRADE_ELIXIR);
			}
		}	
	}
	
	public override void SetInfoBarType()
	{
		this.infoBarTypes.Add(UIPopupInfo.BarType.DARK_WATER_STORAGE_CAPACITY);
		this.infoBarTypes.Add(UIPopupInfo.BarType.HIT_POINT);
	}

	public override void InitDataForFightScreen()
	{
		FightUIManager.hasDarkWater = true;
		base.InitDataForFightScreen();
	}
	
	public override void AddBuildingData(bool isReload)
	{
		// Clears the remembered image level so the next SetLevelResource call starts fresh.
		amountLevel = -1;
		if(!Global.isViewingOther) 
		{
			UIManager.Instance.hasDarkWater = true;          
			FightUIManager.userHasDarkWater = true;
		}
		HUDUser.Instance.UpdateResourceMaxCap(HUDUser.UseResource.DARK_WATER, this.reference, isReload);
		if(Global.isOnFightScreen || (level == 1 && !isReload))
		{
			BaseStorage.storages.Add(this);
			UpdateStorageCapacity(type);
		}
		// Only a fresh add refreshes the full markers on all dark elixir storages.
		// base.AddBuildingData runs last and redistributes again.
		if(!isReload)
		{
			if(HUDUser.Instance.IsMaxResource(HUDUser.UseResource.DARK_WATER))
			{
				BaseStorage.ShowStoragesStatus(TileObject.Type.DARK_ELIXIR_STORAGE);
			}
			else
			{
				BaseStorage.HideStoragesStatus(TileObject.Type.DARK_ELIXIR_STORAGE);
			}
		}
		if(level == 1 && !isReload && Global.isOnGameScreen && !Global.isViewingOther)
		{
			HUDUser.Instance.DisplayFinalDarkWater();          
		}		
		base.AddBuildingData(isReload);
	}
	public override void FinishBuildingCallback() 
	{
		UpdateStorageImage(this);
	}
}
