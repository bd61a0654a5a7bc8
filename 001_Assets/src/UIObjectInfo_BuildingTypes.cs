using System;
using Boomlagoon.JSON;
using GameAnalyticsSDK;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Gold mine: it shows or hides the coin model by fill level, lets an attacker loot its stored gold
/// in proportion to damage, and builds its info-panel buttons and bars.
/// </summary>
public class GoldMine : BaseResourceBuilding
{
	private Transform gold;

	private int lootResource;

	private int levelToBoost = 5;

	/// <summary>
	/// Starts at -1 so the first SetResourceImage call always applies, since no real level equals
	/// it.
	/// </summary>
	private int currentImageLevel = -1;

	public override void Awake()
	{
		spriteScale = new Vector3(1f, 1f, 1f);
		spriteOffset = new Vector3(-3.8f, 0f, 28f);
		resourceType = HUDUser.UseResource.GOLD;
		base.Awake();
	}

	public override void FinishBuildingCallback()
	{
		// The finished building has a new lvl model under Treasury, so clearing the cached level
		// makes the next SetResourceImage refresh that model instead of skipping it as unchanged.
		currentImageLevel = -1;
		base.FinishBuildingCallback();
	}

	public override void SetResourceImage(int level)
	{
		// The model path uses the building's reference level, not the level parameter, which is
		// only the fill amount; if the model has no Coin child the method does nothing.
		gold = base.transform.Find("Treasury/lvl" + reference.level + "/Coin");
		if (gold == null)
		{
			return;
		}
		// Skips work when the fill level has not changed since the last call; a level of 0 or
		// below hides the coins.
		if (currentImageLevel != level)
		{
			currentImageLevel = level;
			if (level > 0)
			{
				NGUITools.SetActive(gold.gameObject, true);
				buildingPrefab.SetResource(level, true);
			}
			else
			{
				NGUITools.SetActive(gold.gameObject, false);
			}
		}
	}

	public override void CollectResource()
	{
		base.CollectResource();
	}

	public override int GetLootableGoldAmount()
	{
		return lootableCapacity;
	}

	public override void StealResource(int damage)
	{
		// Below full damage the loot is proportional, for example damage 100, strength 1000 and
		// initCapacity 5000 gives 500, capped by what is still lootable; once currentDamage
		// reaches strength, everything left is taken.
		lootResource = ((!(strength <= currentDamage)) ? Mathf.Min((int)((float)damage / strength * (float)initCapacity), lootableCapacity) : lootableCapacity);
		lootableCapacity -= lootResource;
		currentCapacity -= lootResource;
		// During a replay the capacities are still reduced, but the HUD, the screen counters and
		// the production timer are left alone.
		if (!FightScreen.isReplay)
		{
			UpdateProcedureTimeAfterSteal(lootResource);
			if (lootResource > 0)
			{
				HUDUser.Instance.AddResource(HUDUser.UseResource.GOLD, lootResource, false);
				Director.Instance.CurrentScreen.ChangeLootableGold(lootResource);
			}
		}
	}

	public override void SetButtonsInfo()
	{
		base.SetButtonsInfo();
		if (!Global.isViewingOther)
		{
			// Boost buttons appear only from levelToBoost (5) upward, and show the active-boost
			// state instead while a boost countdown runs.
			if (reference.level >= levelToBoost)
			{
				if (isCountDownBoost)
				{
					uiObjectInfo.Add(UIObjectInfo.ButtonType.IS_BOOSTING);
				}
				else
				{
					uiObjectInfo.Add(UIObjectInfo.ButtonType.BOOST);
				}
			}
			if (level < reference.maxLevel)
			{
				uiObjectInfo.Add(UIObjectInfo.ButtonType.UPGRADE_ELIXIR);
			}
			uiObjectInfo.Add(UIObjectInfo.ButtonType.COLLECT_GOLD);
		}
	}

	public override void SetInfoBarType()
	{
		infoBarTypes.Add(UIPopupInfo.BarType.GOLD_CAP);
		infoBarTypes.Add(UIPopupInfo.BarType.GOLD_PROD_RATE);
		infoBarTypes.Add(UIPopupInfo.BarType.HIT_POINT);
	}

	public override void SetButtonCollect()
	{
		base.SetButtonsInfo();
		uiObjectInfo.Add(UIObjectInfo.ButtonType.UPGRADE_ELIXIR);
		uiObjectInfo.Add(UIObjectInfo.ButtonType.COLLECT_GOLD);
	}

	public override void EnableButtonCollect()
	{
		UIManager.Instance.uiObjectInfo.EnableBtnCollectGold();
	}

	public override void DisableButtonCollect()
	{
		UIManager.Instance.uiObjectInfo.DisableBtnCollectGold();
	}
}
/// <summary>
/// Gold storage: it shows the cash model, gives gold as loot in proportion to damage, and registers
/// with the shared storage list so the HUD gold cap and the full-storage markers stay current.
/// </summary>
public class GoldStorage : BaseStorage
{
	private int lootResource;

	private int amountLevel = -1;

	public override void Awake()
	{
		spriteScale = new Vector3(1f, 1f, 1f);
		spriteOffset = new Vector3(0f, 0f, 34f);
		buildingOffset = 8f;
		base.Awake();
	}

	public override void PrepareAfterInit()
	{
		base.PrepareAfterInit();
		SetLevelResource(0);
	}

	public override void SubInit(JSONArray specialData)
	{
		resourceType = HUDUser.UseResource.GOLD;
		base.SubInit(specialData);
	}

	public override void SetLevelResource(int amount)
	{
		// Does nothing when the current level's Vault model has no Cash child; amountLevel records
		// the amount in both branches.
		Transform transform = base.transform.Find("Vault/lvl" + reference.level + "/Cash");
		if (transform == null)
		{
			return;
		}
		if (amount > 0)
		{
			amountLevel = amount;
			NGUITools.SetActive(transform.gameObject, true);
			buildingPrefab.SetResource(amount, true);
		}
		else
		{
			amountLevel = amount;
			NGUITools.SetActive(transform.gameObject, false);
		}
	}

	public override int GetLootableGoldAmount()
	{
		return lootableCapacity;
	}

	public override void StealResource(int damage)
	{
		// Same proportional formula as the mine, for example damage 50, strength 500 and
		// initCapacity 2000 gives 200 capped by lootableCapacity; it also adds to the fight's
		// running total taken from the defender.
		lootResource = ((!(strength <= currentDamage)) ? Mathf.Min((int)((float)damage / strength * (float)initCapacity), lootableCapacity) : lootableCapacity);
		lootableCapacity -= lootResource;
		currentCapacity -= lootResource;
		if (!FightScreen.isReplay)
		{
			FightScreen.goldDeductFromDefender += lootResource;
			if (lootResource > 0)
			{
				HUDUser.Instance.AddResource(HUDUser.UseResource.GOLD, lootResource, false);
				Director.Instance.CurrentScreen.ChangeLootableGold(lootResource);
			}
		}
	}

	public override void SetButtonsInfo()
	{
		base.SetButtonsInfo();
		if (!Global.isViewingOther && level < reference.maxLevel)
		{
			uiObjectInfo.Add(UIObjectInfo.ButtonType.UPGRADE_ELIXIR);
		}
	}

	public override void SetInfoBarType()
	{
		infoBarTypes.Add(UIPopupInfo.BarType.GOLD_STORAGE_CAPACITY);
		infoBarTypes.Add(UIPopupInfo.BarType.HIT_POINT);
	}

	public override void AddBuildingData(bool isReload)
	{
		HUDUser.Instance.UpdateResourceMaxCap(HUDUser.UseResource.GOLD, reference, isReload);
		// The storage joins the shared list during a fight or when a level-1 building is first
		// placed; an upgrade outside a fight or a reload does not add it.
		if (Global.isOnFightScreen || (level == 1 && !isReload))
		{
			BaseStorage.storages.Add(this);
			UpdateStorageCapacity(base.type);
		}
		// After a real change rather than a reload, every gold storage's full marker is shown or
		// hidden according to whether the HUD gold is at its cap.
		if (!isReload)
		{
			if (HUDUser.Instance.IsMaxResource(HUDUser.UseResource.GOLD))
			{
				BaseStorage.ShowStoragesStatus(TileObject.Type.GOLD_STORAGE);
			}
			else
			{
				BaseStorage.HideStoragesStatus(TileObject.Type.GOLD_STORAGE);
			}
		}
		base.AddBuildingData(isReload);
	}

	public override void InitResourceBuilding(bool isReload = false)
	{
		// Sets achievement 0 to 1 only on the player's own game screen and only while its count is
		// still zero.
		if (Global.isOnGameScreen && !Global.isViewingOther && UIAchievements.GetAchievement(0).quantity == 0)
		{
			UIAchievements.UpdateAchievement(0, 1);
		}
	}

	public override void FinishBuildingCallback()
	{
		UIAchievements.UpdateTrophyBuildingAchievement(0, reference.level);
		UpdateStorageImage(this);
	}
}
/// <summary>
/// Town hall: it holds both gold and water up to its capacity, hands both out as loot, and keeps
/// the shop's "new building" counters saved with the building.
/// </summary>
public class TownHall : BuildingAnimation
{
	/// <summary>
	/// Caps for the current fight or base, each the smaller of the available amount and
	/// reference.capacity; the lootable fields count down from them in campaign fights.
	/// </summary>
	public int currentGoldCap;

	public int currentWaterCap;

	public int lootableGold;

	public int lootableWater;

	private Vector3 gatePos;

	private Vector3 initPos;

	private int lootResource;

	public override void Awake()
	{
		spriteScale = new Vector3(1f, 1f, 1f);
		if (FightScreen.isCampaign)
		{
			switch (CampaignReference.Get(FightScreen.campType).townHallType)
			{
			case CampaignReference.TownHallType.Land:
				spriteOffset = new Vector3(0f, 0f, 37f);
				break;
			default:
				spriteOffset = new Vector3(0f, 0f, 37f);
				break;
			}
		}
		else
		{
			spriteOffset = new Vector3(0f, 0f, 37f);
		}
		buildingOffset = 8f;
		base.Awake();
	}

	public override void SubInit(JSONArray dataArr)
	{
		// Reads the four counters in the same order SubSave writes them (resources, decorations,
		// army, defenses); an entry that does not parse leaves 0.
		if (Director.Instance.IsGameScreen() && dataArr != null && level > 1)
		{
			int result = 0;
			int.TryParse(dataArr[0].ToString(), out result);
			UIShopResources.showNewBuilding = result;
			result = 0;
			int.TryParse(dataArr[1].ToString(), out result);
			UIShopDecorations.showNewBuilding = result;
			result = 0;
			int.TryParse(dataArr[2].ToString(), out result);
			UIShopArmy.showNewBuilding = result;
			result = 0;
			int.TryParse(dataArr[3].ToString(), out result);
			UIShopDefenses.showNewBuilding = result;
			UIShop.totalNewBuildingsNum = TownHallLevelReference.GetTotalNewBuildingsNum(level);
			UIManager.Instance.DisplayShopNoticesNumber();
		}
	}

	public override void PrepareAfterInit()
	{
		CalculateGatePos();
	}

	public override int GetLootableAmount(float multiplier, int defenderTownHallLevel)
	{
		if (FightScreen.isCampaign)
		{
			// Campaign fights use the cap set by UpdateStorageForFight; otherwise the reference
			// capacity is returned.
			return currentGoldCap;
		}
		return reference.capacity;
	}

	public override int GetLootableGoldAmount()
	{
		if (FightScreen.isCampaign)
		{
			return currentGoldCap;
		}
		return reference.capacity;
	}

	public override int GetLootableWaterAmount()
	{
		if (FightScreen.isCampaign)
		{
			return currentWaterCap;
		}
		return reference.capacity;
	}

	public override void StealResource(int damage)
	{
		if (FightScreen.isCampaign)
		{
			StealResourceCampaign(damage);
			return;
		}
		// The same loot amount is granted as both gold and water, and currentCapacity is clamped
		// so it never drops below 0.
		lootResource = ((!(strength <= currentDamage)) ? Mathf.Min((int)((float)damage / strength * (float)initCapacity), lootableCapacity) : lootableCapacity);
		lootableCapacity -= lootResource;
		currentCapacity = Mathf.Max(currentCapacity - lootResource, 0);
		if (!FightScreen.isReplay)
		{
			FightScreen.waterDeductFromDefender += lootResource;
			FightScreen.goldDeductFromDefender += lootResource;
			if (lootResource > 0)
			{
				HUDUser.Instance.AddResource(HUDUser.UseResource.GOLD, lootResource, false);
				HUDUser.Instance.AddResource(HUDUser.UseResource.WATER, lootResource, false);
				Director.Instance.CurrentScreen.ChangeLootableGold(lootResource);
				Director.Instance.CurrentScreen.ChangeLootableWater(lootResource);
			}
		}
	}

	public override void DieEffect()
	{
		if (!FightScreen.isReplay)
		{
			if (FightScreen.isCampaign)
			{
				// On destruction in a campaign, passing the larger cap as damage drains both
				// resources in one call; otherwise the whole remaining lootable amount is passed.
				StealResource((currentGoldCap <= currentWaterCap) ? currentWaterCap : currentGoldCap);
			}
			else
			{
				StealResource(lootableCapacity);
			}
		}
		base.DieEffect();
	}

	public override void ShowDamageEffect(float damage)
	{
		currentDamage += damage;
		// The particle total is reset to 0 whenever a new effect starts, and the steal sound plays
		// at most once per 0.3 s window, until ResetShowingResourceEffect runs through Invoke.
		totalResourceToEmitPartical += damage;
		totalDamageToEmitPartical += damage;
		GetHitEvent(damage);
		if (!isShowingResourceEffect)
		{
			AudioManager.Instance.PlayStealSound(type);
			isShowingResourceEffect = true;
			totalResourceToEmitPartical = 0f;
			Invoke("ResetShowingResourceEffect", 0.3f);
		}
		ShowBuildingDamageEffect();
	}

	private void StealResourceCampaign(int damage)
	{
		// Rounds up, so damage 1 against strength 300 with 1000 gold yields 4 rather than 3,
		// capped by what is still lootable; replays are not checked here.
		int stolenGold = Mathf.Min((int)Mathf.Ceil((float)damage / strength * (float)currentGoldCap), lootableGold);
		int stolenWater = Mathf.Min((int)Mathf.Ceil((float)damage / strength * (float)currentWaterCap), lootableWater);
		lootableGold -= stolenGold;
		lootableWater -= stolenWater;
		HUDUser.Instance.AddResource(HUDUser.UseResource.GOLD, stolenGold, false);
		HUDUser.Instance.AddResource(HUDUser.UseResource.WATER, stolenWater, false);
		Director.Instance.CurrentScreen.ChangeLootableGold(stolenGold);
		Director.Instance.CurrentScreen.ChangeLootableWater(stolenWater);
	}

	public override void SetButtonsInfo()
	{
		base.SetButtonsInfo();
		if (!Global.isViewingOther && level < reference.maxLevel)
		{
			uiObjectInfo.Add(UIObjectInfo.ButtonType.UPGRADE_GOLD);
		}
	}

	public override void SetInfoBarType()
	{
		infoBarTypes.Add(UIPopupInfo.BarType.GOLD_STORAGE_CAPACITY);
		infoBarTypes.Add(UIPopupInfo.BarType.WATER_STORAGE_CAPACITY);
		infoBarTypes.Add(UIPopupInfo.BarType.HIT_POINT);
	}

	public override void AddBuildingData(bool isReload)
	{
		HUDUser.Instance.SetTownHallLevel(reference.level);
		UpdateStorage();
	}

	public void UpdateStorage()
	{
		// Outside fights the caps follow the player's current HUD amounts, limited by the town
		// hall capacity.
		currentGoldCap = Mathf.Min(HUDUser.Instance.GetGold(), reference.capacity);
		currentWaterCap = Mathf.Min(HUDUser.Instance.GetWater(), reference.capacity);
	}

	public void UpdateStorageForFight()
	{
		int availableGold;
		int availableWater;
		if (FightScreen.isCampaign)
		{
			// Campaign type 2 offers no gold; for example with capacity 2000, 1500 available gives
			// a cap of 1500, while 5000 gives 2000; the lootable counters then start full.
			availableGold = ((FightScreen.campType != 2) ? FightScreen.campLootableGold : 0);
			availableWater = FightScreen.campLootableWater;
		}
		else
		{
			availableGold = FightScreen.opponentGold;
			availableWater = FightScreen.opponentWater;
		}
		if (availableGold < reference.capacity)
		{
			currentGoldCap = availableGold;
		}
		else
		{
			currentGoldCap = reference.capacity;
		}
		lootableGold = currentGoldCap;
		if (availableWater < reference.capacity)
		{
			currentWaterCap = availableWater;
		}
		else
		{
			currentWaterCap = reference.capacity;
		}
		lootableWater = currentWaterCap;
	}

	public override void FinishBuildingCallback()
	{
		UIAchievements.UpdateTrophyBuildingAchievement(2, reference.level);
		GameAnalytics.NewDesignEvent("Diwan Level " + reference.level + " Built");
		if (level > 1)
		{
			// Each shop counter that is zero or below becomes level - 1, for example 3 after
			// reaching level 4; a positive counter keeps its value.
			UIShopArmy.showNewBuilding = ((UIShopArmy.showNewBuilding <= 0) ? (level - 1) : UIShopArmy.showNewBuilding);
			UIShopDefenses.showNewBuilding = ((UIShopDefenses.showNewBuilding <= 0) ? (level - 1) : UIShopDefenses.showNewBuilding);
			UIShopDecorations.showNewBuilding = ((UIShopDecorations.showNewBuilding <= 0) ? (level - 1) : UIShopDecorations.showNewBuilding);
			UIShopResources.showNewBuilding = ((UIShopResources.showNewBuilding <= 0) ? (level - 1) : UIShopResources.showNewBuilding);
			UIShop.totalNewBuildingsNum = TownHallLevelReference.GetTotalNewBuildingsNum(level);
			UIManager.Instance.DisplayShopNoticesNumber();
		}
		GameData.EnableSaveGame();
		MyAdjust.Instance.EventDiwanLevel(reference.level);
	}

	public override void AddDestroyAchievement()
	{
		UIAchievements.UpdateAchievement(10, 1);
	}

	public override void CalculateGatePos()
	{
		Tile bottomTile = GetBottomTile();
		endTile = GetEndTile();
		// gatePos is the midpoint of the bottom and end tiles; initPos is the same midpoint taken
		// one tile further along the negative second axis.
		gatePos = (floor.TileToWorld(GetBottomTile(), 0f) + floor.TileToWorld(GetEndTile(), 0f)) * 0.5f;
		initPos = (floor.TileToWorld(bottomTile.Translate(0, -1), 0f) + floor.TileToWorld(endTile.Translate(0, -1), 0f)) * 0.5f;
	}

	public override Vector3 GetBuilderPos()
	{
		return gatePos + new Vector3(5f, 2.1f, 2f);
	}

	public override Vector3 GetInsideHousePos()
	{
		return initPos + new Vector3(0f, 5f, 5f);
	}

	public override JSONArray SubSave()
	{
		// The order here must match the indices read in SubInit.
		JSONArray jSONArray = new JSONArray();
		jSONArray.Add(UIShopResources.showNewBuilding);
		jSONArray.Add(UIShopDecorations.showNewBuilding);
		jSONArray.Add(UIShopArmy.showNewBuilding);
		jSONArray.Add(UIShopDefenses.showNewBuilding);
		return jSONArray;
	}

	public override void Destroy()
	{
		// Clears the shop counters so a removed town hall leaves no pending notices.
		UIShopResources.showNewBuilding = 0;
		UIShopDecorations.showNewBuilding = 0;
		UIShopArmy.showNewBuilding = 0;
		UIShopDefenses.showNewBuilding = 0;
		base.Destroy();
	}
}
