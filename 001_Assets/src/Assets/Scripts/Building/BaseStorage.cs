/*
 * Tracks resource storage buildings and spreads a resource total evenly across every registered
 * storage of one type, capping each at its own capacity, then picks a fill image from each share.
 * The static storages list is shared by all instances, so any storage can refresh every storage of
 * its type; subclasses add themselves to it in AddBuildingData. UpdateStorageCapacity (home base)
 * and UpdateStorageCapacityForFight (attack) fill the scratch fields checkStorages, numStorage and
 * totalResource, and DoUpdateStorage must run after one of them because it reads those fields. The
 * class also works out how much an attacker may loot and shows a "full" marker when the player's
 * resource is at its maximum.
 */
using System.Collections.Generic;
using fastJSON;
using Boomlagoon.JSON;
using UnityEngine;

public class BaseStorage : BuildingAnimation
{
	/// <summary>
	/// Shared by every storage instance and holds storages of all three resource types mixed
	/// together, so each pass filters by type.
	/// </summary>
	static public List<TileObject> storages = new List<TileObject>();
	public static TownHall townHall;
	public int campaignLootableValue;
	/// <summary>
	/// Loot cap used by GetLootableAmount; each non-campaign call overwrites it with the tier for
	/// the defender's town hall level, and the dark elixir subclass applies its own tiers.
	/// </summary>
	protected int MAX_LOOTABLE = 198000;

	public HUDUser.UseResource resourceType;

	/// <summary>
	/// These scratch fields are filled by UpdateStorageCapacity or UpdateStorageCapacityForFight
	/// and then read and shrunk by DoUpdateStorage.
	/// </summary>
	List<TileObject> checkStorages = new List<TileObject>();

	private TileObject tileObject;
	private int totalResource, numStorage, maxCapacity;
	private bool reCaculate;

	private HUDButton statusImage;
	/// <summary>
	/// Reading this property spawns the marker from the pool on first access and places it above
	/// the top tile. RemoveStatusImage returns it to the pool and clears the field, so the next
	/// read spawns a fresh one.
	/// </summary>
	public HUDButton StatusImage
	{
		get
		{
			if (statusImage == null)
			{
				Transform tform = MyPoolManager.Spawn("StatusImage", false, true); 
				tform.position = this.floor.TileToWorld(GetTopTile(), 0);
				tform.parent = this.child;
				tform.localPosition += statusPos;
				statusImage = tform.GetComponent<HUDButton>();
				statusImage.Init(false, true);
				statusImage.SetText(Localization.instance.Get ("TextFull"));

				Transform label = statusImage.buttonMessage.transform.Find ("Label");
				Transform background = statusImage.buttonMessage.transform.Find ("Background");

				label.localScale = Global.isTablet ? new Vector3(0.22f, 0.22f, 0.22f) : new Vector3(0.25f, 0.25f, 0.25f);
				background.localScale = Global.isTablet ? new Vector3(0.2f, 0.2f, 0.2f) : new Vector3(0.24f, 0.24f, 0.24f);

				// Widens the background to the label's width plus 40 so the "full" text fits at
				// either scale.
				background.GetComponent<UISprite>().width = statusImage.buttonMessage.transform.Find ("Label").GetComponent<UILabel>().width + 40;
			}
			return statusImage;
		}
	}

	protected Vector3 statusPos = new Vector3(0, 0, 25);

	public void RemoveStatusImage()
	{
		if (statusImage != null)
		{
			statusImage.RemoveButton();
			MyPoolManager.Despawn(statusImage.transform, 0);
			statusImage = null;
		}
	}

	/// <summary>
	/// Returns the pooled marker before the base teardown runs.
	/// </summary>
	public override void Destroy()
	{
		if (statusImage != null)
		{
			RemoveStatusImage();
		}
		base.Destroy();
	}

	public override void Awake()
	{
		base.Awake();
	}

	public override void PrepareAfterInit ()
	{
		reference.groupType = 0;
	}

	/// <summary>
	/// These static helpers toggle the marker on every registered storage of one type, and
	/// ShowStatus still checks each storage's own conditions.
	/// </summary>
	public static void ShowStoragesStatus(TileObject.Type storageType)
	{
		for(int i = 0; i < storages.Count; i++)
		{
			if(storages[i].type == storageType)
				((TileObject)storages[i]).ShowStatus();
		}
	}

	public static void HideStoragesStatus(TileObject.Type storageType)
	{
		for(int i = 0; i < storages.Count; i++)
		{
			if(storages[i].type == storageType)
				((TileObject)storages[i]).HideStatus();
		}
	}
	
	/// <summary>
	/// Shows the marker only when the building is intact and finished, the game screen is active,
	/// and its resourceType is at maximum. Any other case hides it, and a destroyed storage always
	/// hides.
	/// </summary>
	public override void ShowStatus()
	{
		if (isDestroyed) 
		{
			HideStatus();
			return;
		}

		if (!IsInConstruction && Director.Instance.IsGameScreen() && HUDUser.Instance.IsMaxResource(resourceType))
		{
			StatusImage.Show();
		}
		else
		{
			HideStatus();
		}
	}
	
	/// <summary>
	/// Checks the field rather than the property, so hiding never spawns a marker.
	/// </summary>
	public override void HideStatus()
	{
		if (statusImage != null)
		{
			StatusImage.Hide();
		}
	}

	/// <summary>
	/// Selecting or moving hides the marker. After moving or placing, it is shown only if the
	/// resource matching this storage type is full. Other states leave it unchanged.
	/// </summary>
	public override void SetStatusLabel(TileObject.State newState)
	{
		switch (newState)
		{
		case State.SELECTING:
			HideStatus();
			break;
		case State.MOVING:
			HideStatus();
			break;
		case State.FINISH_MOVING:
			switch(this.type)
			{
			case TileObject.Type.GOLD_STORAGE:
				if(HUDUser.Instance.IsMaxResource(HUDUser.UseResource.GOLD))
				{
					ShowStatus();
				}
				else
				{
					HideStatus();
				}
				break;
			
			case TileObject.Type.ELIXIR_STORAGE:
				if(HUDUser.Instance.IsMaxResource(HUDUser.UseResource.WATER))
				{
					ShowStatus();
				}
				else
				{
					HideStatus();
				}
				break;

			case TileObject.Type.DARK_ELIXIR_STORAGE:
				if(HUDUser.Instance.IsMaxResource(HUDUser.UseResource.DARK_WATER))
				{
					ShowStatus();
				}
				else
				{
					HideStatus();
				}
				break;
			}
			break;
		case State.PLACED:
			switch(this.type)
			{
			case TileObject.Type.GOLD_STORAGE:
				if(HUDUser.Instance.IsMaxResource(HUDUser.UseResource.GOLD))
				{
					ShowStatus();
				}
				else
				{
					HideStatus();
				}
				break;
			
			case TileObject.Type.ELIXIR_STORAGE:
				if(HUDUser.Instance.IsMaxResource(HUDUser.UseResource.WATER))
				{
					ShowStatus();
				}
				else
				{
					HideStatus();
				}
				break;

			case TileObject.Type.DARK_ELIXIR_STORAGE:
				if(HUDUser.Instance.IsMaxResource(HUDUser.UseResource.DARK_WATER))
				{
					ShowStatus();
				}
				else
				{
					HideStatus();
				}
				break;
			}
			break;
		}
	}

	/// <summary>
	/// In a campaign, the result is the campaign gold figure for CAPITAL battles and the stored
	/// lootableCapacity otherwise. Outside a campaign, loot is the smaller of this storage's
	/// portion of MAX_LOOTABLE (its share of the opponent's total) and rate times its contents,
	/// then multiplied by multiplier. Example: town hall 8 gives rate 0.14 and cap 300000; with
	/// 100000 stored out of 500000, the result is min(60000, 14000) = 14000 at multiplier 1.
	/// </summary>
	public override int GetLootableAmount(float multiplier, int defenderTownHallLevel)
	{
		if(FightScreen.isCampaign)
		{
			if(FightScreen.campType == FightScreen.CampaignType.CAPITAL)
			{
				lootableCapacity = FightScreen.campLootableGold;
				UpdateStorageImage(this);
			}
			return lootableCapacity;
		}
		else
		{
			float rate = 0.2f;
			if (defenderTownHallLevel > 9) {
				rate = 0.1f;
				MAX_LOOTABLE = 400000;
			}
			else if (defenderTownHallLevel > 8) {
				rate = 0.12f;
				MAX_LOOTABLE = 350000;
			} else if (defenderTownHallLevel > 7) {
				rate = 0.14f;
				MAX_LOOTABLE = 300000;
			} else if (defenderTownHallLevel > 6) {
				rate = 0.16f;
				MAX_LOOTABLE = 250000;
			} else if (defenderTownHallLevel > 5) {
				rate = 0.18f;
				MAX_LOOTABLE = 200000;
			} else {
				rate = 0.2f;
				MAX_LOOTABLE = 200000;
			}
			// Other storage types, or an opponent total of zero, yield 0, and the check also keeps
			// the division from dividing by zero.
			if (type == Type.GOLD_STORAGE && FightScreen.opponentGold > 0)
			{
				return (int)(multiplier * Mathf.Min(MAX_LOOTABLE * ((float)currentCapacity / (float)FightScreen.opponentGold), currentCapacity * rate));
			} else if (type == Type.ELIXIR_STORAGE && FightScreen.opponentWater > 0) {
				return (int)(multiplier * Mathf.Min(MAX_LOOTABLE * ((float)currentCapacity / (float)FightScreen.opponentWater), currentCapacity * rate));
			} 
			return 0;
		}
	}

	
	/// <summary>
	/// Repeats building setup only when reloading a storage that is not on its first build.
	/// </summary>
	public override void EventStartBuildTime(bool isReload)
	{
		if(!IsFirstBuild() && isReload)
			AddBuildingData(isReload);
	}

	/// <summary>
	/// A town hall type is ignored. For gold and elixir, ObjectManager.townHallCapacity is
	/// subtracted from the player's total before the rest is spread, and the town hall refreshes
	/// its own store. Dark elixir is spread in full.
	/// </summary>
	public void UpdateStorageCapacity(Type type)
	{
		if (type == TileObject.Type.TOWN_HALL) {
		} else {
			checkStorages.Clear ();
			for (int i = 0; i < storages.Count; i++) {
				tileObject = storages [i];
				if (tileObject.type == type) {
					checkStorages.Add (tileObject);	
				}
			}
			numStorage = checkStorages.Count;
			totalResource = 0;
			switch (type) {
			case TileObject.Type.GOLD_STORAGE:
				totalResource = HUDUser.Instance.GetGold () - ObjectManager.townHallCapacity;
				if (townHall != null) {
					townHall.UpdateStorage ();
				}
				break; 				
			case TileObject.Type.ELIXIR_STORAGE:
				totalResource = HUDUser.Instance.GetWater () - ObjectManager.townHallCapacity;
				if (townHall != null) {
					townHall.UpdateStorage ();
				}
				break;	
			case TileObject.Type.DARK_ELIXIR_STORAGE:
				totalResource = HUDUser.Instance.GetDarkWater ();
				break;				
			}
			
			DoUpdateStorage ();
		}
	}

	/// <summary>
	/// Does nothing during a replay. It uses campaign amounts in a campaign and the opponent's
	/// amounts otherwise, and passes true so campaign storages also get lootableCapacity set.
	/// </summary>
	public void UpdateStorageCapacityForFight(Type type)
	{
		if (FightScreen.isReplay)
			return;
		checkStorages.Clear ();
		for (int i = 0; i < storages.Count; i++) {
			tileObject = storages [i];
			if (tileObject.type == type) {
				checkStorages.Add (tileObject);					
			}
		}
		numStorage = checkStorages.Count;
		totalResource = 0;
		switch (type) {
		case TileObject.Type.GOLD_STORAGE:
			if (FightScreen.isCampaign) 
			{
				totalResource = FightScreen.campLootableGold - ObjectManager.townHallCapacity;
			}
			else
			{
				totalResource = FightScreen.opponentGold - ObjectManager.townHallCapacity;
			}
			
			if (townHall != null) {
				townHall.UpdateStorageForFight ();
			}
			break; 				
		case TileObject.Type.ELIXIR_STORAGE:
			if (FightScreen.isCampaign)
			{
				totalResource = FightScreen.campLootableWater - ObjectManager.townHallCapacity;
			} else {
				totalResource = FightScreen.opponentWater - ObjectManager.townHallCapacity;
			}
			
			if (townHall != null) {
				townHall.UpdateStorageForFight ();
			}
			break;	
		case TileObject.Type.DARK_ELIXIR_STORAGE:
			if(FightScreen.isCampaign)
			{
				totalResource = FightScreen.campLootableDarkWater;
			} else {
				totalResource = FightScreen.opponentDarkWater;
			}
			break;				
		}
		DoUpdateStorage (true);
	}

	/// <summary>
	/// Splits totalResource evenly across numStorage storages. When the even share exceeds a
	/// storage's capacity, that storage is filled to capacity, its amount is subtracted, it is
	/// removed from checkStorages, and the split restarts on the rest. Example: 1000 over three
	/// storages of 300 caps the first (700 left), then 350 over two caps another (400 left), then
	/// 400 over one caps the last (100 left), and the call with no storages ends.
	/// </summary>
	public void DoUpdateStorage(bool isFightScreen=false)
	{
		// With no storages or nothing to share, every listed storage is emptied and redrawn.
		if (numStorage <= 0 || totalResource <= 0) {
			for (int i = 0; i < numStorage; i++) {
				checkStorages[i].currentCapacity = 0;
				UpdateStorageImage(checkStorages[i]);
			}
			return;
		}
		int remainder = totalResource % numStorage;
		int result = totalResource / numStorage;
		for (int i = 0; i < numStorage; i++) {
			maxCapacity = checkStorages[i].reference.capacity;
			if (result <= maxCapacity) {				
				checkStorages [i].currentCapacity = result;
				if(isFightScreen&FightScreen.isCampaign)
				{
					checkStorages[i].lootableCapacity = result;
				}
				// The last storage takes the division remainder; for example, 1000 over three
				// gives 333, 333 and 334. This line also sets lootableCapacity.
				if (i == numStorage - 1 && remainder > 0) {
					checkStorages[i].currentCapacity = checkStorages[i].lootableCapacity = (result + remainder);
				}
				UpdateStorageImage(checkStorages[i]);
			} else {				
				checkStorages[i].currentCapacity = maxCapacity;
				if(isFightScreen&FightScreen.isCampaign)
				{
					checkStorages[i].lootableCapacity = maxCapacity;
				}
				UpdateStorageImage(checkStorages[i]);
				totalResource -= maxCapacity;
				checkStorages.RemoveAt(i);
				numStorage = checkStorages.Count;
				DoUpdateStorage(isFightScreen);
				return;
			}
		}
	}
	
	public override void UpdateStorageCapacityImageForFight()
	{
		UpdateStorageImageForFight();
	}
	
	/// <summary>
	/// Starts from the percent of capacity held. On the fight screen, a campaign storage instead
	/// uses its lootable amount scaled by remaining health; otherwise the percent is scaled by
	/// lootableCapacity over maxLootableCapacity.
	/// </summary>
	public void UpdateStorageImageForFight()
	{
		float percent = 100f * currentCapacity/reference.capacity;
		if (Director.Instance.IsFightScreen())
		{
			if(FightScreen.isCampaign)
			{
				percent = 100f * lootableCapacity/reference.capacity * (1 - (float)currentDamage/strength);
			}
			else
			{
				percent *= 1f * lootableCapacity / maxLootableCapacity;				
			}
		}

		int level = 0;
		
		// Maps percent to an image level: 0 or less gives 0, below 20 gives 1, each further 20
		// adds one, and 80 and up gives 5. For example, 45 gives 3.
		if (0 < percent && percent < 20) {
			level = 1;
		} else if (20 <= percent && percent < 40) {
			level = 2;
		} else if (40 <= percent && percent < 60) {
			level = 3;
		} else if (60 <= percent && percent < 80) {
			level = 4;
		} else if (80 <= percent) {
			level = 5;
		}
		// Without a visual child there is nothing to redraw.
		if(this.child == null)
		{
			return;
		}
		switch(type)
		{
		case TileObject.Type.GOLD_STORAGE:
			(this as GoldStorage).SetLevelResource(level);
			break;			
		case TileObject.Type.ELIXIR_STORAGE:
			(this as ElixirStorage).SetLevelResource(level);
			break;			
		case TileObject.Type.DARK_ELIXIR_STORAGE:
			(this as DarkElixirStorage).SetLevelResource(level);
			break;
		}
	}
	
	/// <summary>
	/// Uses the same banding as UpdateStorageImageForFight but works for any storage. On the fight
	/// screen, a positive lootableCapacity replaces currentCapacity as the fill amount.
	/// </summary>
	public void UpdateStorageImage(TileObject inputTileObject)
	{
		float percent = 0f; 
		percent = 1f * inputTileObject.currentCapacity / inputTileObject.reference.capacity * 100f;
		if (Director.Instance.IsFightScreen() && inputTileObject.lootableCapacity > 0)
		{
			percent = 1f * inputTileObject.lootableCapacity / inputTileObject.reference.capacity * 100f;
		}

		int level = 0;
		
		if (0 < percent && percent < 20) {
			level = 1;
		} else if (20 <= percent && percent < 40) {
			level = 2;
		} else if (40 <= percent && percent < 60) {
			level = 3;
		} else if (60 <= percent && percent < 80) {
			level = 4;
		} else if (80 <= percent) {
			level = 5;
		}
		if(inputTileObject.child == null)
		{
			return;
		}
		switch(inputTileObject.type)
		{
		case TileObject.Type.GOLD_STORAGE:
			(inputTileObject as GoldStorage).SetLevelResource(level);
			break;			
		case TileObject.Type.ELIXIR_STORAGE:
			(inputTileObject as ElixirStorage).SetLevelResource(level);
			break;			
		case TileObject.Type.DARK_ELIXIR_STORAGE:
			(inputTileObject as DarkElixirStorage).SetLevelResource(level);
			break;
		}
	}
	
	/// <summary>
	/// Saves campaignLootableValue as the only element of the building's extra save data.
	/// </summary>
	public override JSONArray SubSave()
	{
		JSONArray arrayOne = new JSONArray();		
		arrayOne.Add(campaignLootableValue);
		return arrayOne;
	}

	/// <summary>
	/// Runs only on a fresh add: refreshes the collect-resource button for the matching resource,
	/// resets the fill image to 0, then redistributes so the image reflects the new share.
	/// </summary>
	public override void AddBuildingData(bool isReload)
	{
		if (isReload == false) {
			switch(type)
			{
			case TileObject.Type.GOLD_STORAGE:
						BaseResourceBuilding.CheckCollectResourceButton(HUDUser.UseResource.GOLD);
						(this as GoldStorage).SetLevelResource(0);
						break;
			case TileObject.Type.ELIXIR_STORAGE:
						BaseResourceBuilding.CheckCollectResourceButton(HUDUser.UseResource.WATER);
						(this as ElixirStorage).SetLevelResource(0);
						break;
			case TileObject.Type.DARK_ELIXIR_STORAGE:
						BaseResourceBuilding.CheckCollectResourceButton(HUDUser.UseResource.DARK_WATER);
						(this as DarkElixirStorage).SetLevelResource(0);
						break;
			}
			UpdateStorageCapacity(type);
		}
	}
}
