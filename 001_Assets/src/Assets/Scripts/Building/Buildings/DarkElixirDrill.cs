/*
 * Runs a drill that produces dark water. It switches an oil image on or off by fill level and
 * reports how much can be looted in a fight. When hit, it moves the stolen amount to the HUD and
 * the current screen, except during a replay. It also fills in the boost, upgrade and collect
 * buttons, and it can only be built once a dark elixir storage exists.
 */
using fastJSON;
using Boomlagoon.JSON;
using UnityEngine;

public class DarkElixirDrill : BaseResourceBuilding
{
	Transform oil;
	int lootResource;
	int levelToBoost = 1;
	/// <summary>
	/// Caches the last image level applied. The value -1 matches no real level, so the next
	/// SetResourceImage call always reapplies the image.
	/// </summary>
	int currentImageLevel = -1;
	
	public override void Awake()
	{
		this.spriteScale = new Vector3(1, 1, 1);
		this.spriteOffset = new Vector3(0, 0, 35);
		this.resourceType = HUDUser.UseResource.DARK_WATER;
		base.Awake ();
	}

	public override void FinishBuildingCallback() 
	{
		// Resetting the cache after construction forces the image to be set again under the new
		// level's node.
		currentImageLevel = -1;
		base.FinishBuildingCallback();
	}

	public override void SetResourceImage(int imageLevel)
	{
		// The node path depends on the current level, so the lookup is repeated on every call.
		oil = this.transform.Find("OilDerrick/lvl" + this.reference.level + "/Oil");
		if(oil == null)
			return;
		
		if(currentImageLevel != imageLevel)
		{
			currentImageLevel = imageLevel;
			if(imageLevel > 0)  
			{
				NGUITools.SetActive(oil.gameObject, true);
				buildingPrefab.SetResource(imageLevel, true);
			}
			else
			{
				NGUITools.SetActive(oil.gameObject, false);
			}
		}
	}
	
	public override int GetLootableAmount(float multiplier, int defenderTownHallLevel)
	{
		// A full drill cancels any scheduled ready animation and stops the playing one.
		if(currentCapacity >= this.reference.capacity)
		{
			if(IsInvoking("PlayAnimationReady"))
				CancelInvoke("PlayAnimationReady");
			StopAnimation();
		}
		// For example, a multiplier of 1 with 1000 stored gives (int)(750f), which is 750.
		return (int)(multiplier * currentCapacity * 0.75f);
	}

	public override int GetLootableDarkWaterAmount()
	{
		return lootableCapacity;
	}


	public override void StealResource(int damage)
	{
		// Once damage has reached strength, everything still lootable is taken at once.
		if(strength <= currentDamage) {
			lootResource = lootableCapacity;
		} else {
			// Otherwise the amount is the damage's share of strength applied to the initial
			// capacity, capped by what is still lootable.
			lootResource = Mathf.Min((int)(damage / strength * (float)initCapacity), lootableCapacity);
		}
		lootableCapacity -= lootResource;
		currentCapacity -= lootResource;
		// Replays change the stored values but touch no timers or HUD totals.
		if(!FightScreen.isReplay)
		{
			UpdateProcedureTimeAfterSteal(lootResource);
			if(lootResource >0)
			{
				HUDUser.Instance.AddResource(HUDUser.UseResource.DARK_WATER, lootResource, false);				
				Director.Instance.CurrentScreen.ChangeLootableDarkWater(lootResource);
			}
		}
	}
	
	public override void CollectResource()
	{
		base.CollectResource();
	}
	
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
				this.uiObjectInfo.Add(UIObjectInfo.ButtonType.UPGRADE_ELIXIR);
			}
			uiObjectInfo.Add(UIObjectInfo.ButtonType.COLLECT_DARK_ELIXIR);
		}
	}

	public override void InitDataForFightScreen()
	{
		FightUIManager.hasDarkWater = true;
		base.InitDataForFightScreen();
	}
	

	public override void SetInfoBarType()
	{
		this.infoBarTypes.Add(UIPopupInfo.BarType.DARK_WATER_CAP);
		this.infoBarTypes.Add(UIPopupInfo.BarType.DARK_WARTER_PROD_RATE);
		this.infoBarTypes.Add(UIPopupInfo.BarType.HIT_POINT);
	}

	public override void SetButtonCollect()
	{
		base.SetButtonsInfo();
		this.uiObjectInfo.Add(UIObjectInfo.ButtonType.UPGRADE_ELIXIR);
		this.uiObjectInfo.Add(UIObjectInfo.ButtonType.COLLECT_DARK_ELIXIR);
	}

	public override void EnableButtonCollect()
	{
		UIManager.Instance.uiObjectInfo.EnableBtnCollectDarkElixir();
	}

	public override void DisableButtonCollect()
	{
		UIManager.Instance.uiObjectInfo.DisableBtnCollectDarkElixir();
	}

	public override bool PassRequireToBuild()
	{
		TileObject darkElixirStorage = ObjectManager.Instance.GetBuilding(TileObject.Type.DARK_ELIXIR_STORAGE);
		// The storage must exist and be past its first build. Otherwise a red fly text is shown
		// and building is refused.
		if (darkElixirStorage != null
		    && !darkElixirStorage.IsFirstBuild()) {
			return true;
		} else {
			HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("FlyText_BuildDarkElixirStorageBefore"), Color.red, 0.3f, 2f);
			return false;
		}
		
	}

}
