// Keeps the village's objects: builds every TileObject from the saved game's "Objects" ("tile<i>" entries and "nTiles"),
// finds them by type, uid and tile, saves them (all, or the changes only), runs their touches and the selection, handles
// purchases, graves and traps, and keeps the block rectangles that decide where troops may be dropped in a fight.
using System;
using System.Collections.Generic;
using Boomlagoon.JSON;
using UnityEngine;

public class ObjectManager : MonoBehaviour
{
	public const string TILE_KEY = "tile";
	public const string NUM_TILES_KEY = "nTiles";
	public const string VERSION_KEY = "version";
	public const string REMOVED_KEY = "removed";

	public static ObjectManager Instance { get; private set; }

	// the village data handed over by GameData.LoadData, read when the screen builds the objects
	private static JSONObject objectsData;
	private static Dictionary<int, int> numbObjects = new Dictionary<int, int>();
	// saved form of each object at the last save, by uid, for SaveChanges
	private static Dictionary<string, string> lastSavedObjects = new Dictionary<string, string>();
	private static List<string> removedUIds = new List<string>();

	public static int townHallCapacity;
	public static bool canSave = true;
	public static bool forceSaveFull;
	public static bool loadError;
	public static string version;
	public static int saveCount;

	public TileObject currentObject;
	public TileObject tempTileObject;
	public List<TileObject> tileObjects = new List<TileObject>();
	public ClanCastle clanCastle;
	public SpellFactory spellFactory;
	public WallMover wallMover;
	public int totalObject;
	public bool calculatedBlockPaths;
	public bool ShouldRemoveGraves;
	public List<TileObject> Graves = new List<TileObject>();

	private Floor floor;
	private List<TileObject> invalidTileObjects = new List<TileObject>();
	public List<TileObject> brokenBombs = new List<TileObject>();
	private List<TileObject> quickSands = new List<TileObject>();
	private List<UnitSelector> unitSelectors = new List<UnitSelector>();
	private TileBlock tileBlock = new TileBlock();
	private Transform borderTilesHolder;
	private float borderAlpha = 1f;
	private bool isShowingBlockPaths;

	public List<TileObject> GetTileObjects
	{
		get { return tileObjects; }
	}

	void Awake()
	{
		Instance = this;
	}

	#region Load
	public static void LoadData(JSONObject data)
	{
		objectsData = data;
		loadError = false;
		canSave = true;
		forceSaveFull = false;
		version = data.ContainsKey(VERSION_KEY) ? data.GetString(VERSION_KEY) : null;
		numbObjects.Clear();
		removedUIds.Clear();
		lastSavedObjects.Clear();
		List<JSONObject> list = GetObjectList(data);
		for (int i = 0; i < list.Count; i++)
		{
			int type = list[i].GetInt("ty");
			numbObjects[type] = GetNumbObject(type) + 1;
			string uId = list[i].GetString("uId");
			if (!string.IsNullOrEmpty(uId))
			{
				lastSavedObjects[uId] = list[i].ToString();
			}
		}
	}

	// The entries "tile0" .. "tile<nTiles-1>" of an Objects block, skipping the missing ones.
	private static List<JSONObject> GetObjectList(JSONObject data)
	{
		List<JSONObject> list = new List<JSONObject>();
		if (data == null)
		{
			return list;
		}
		int count = data.ContainsKey(NUM_TILES_KEY) ? data.GetInt(NUM_TILES_KEY) : 0;
		for (int i = 0; i < count; i++)
		{
			JSONObject obj = data.GetObject(TILE_KEY + i);
			if (obj != null && obj.ContainsKey("ti"))
			{
				list.Add(obj);
			}
		}
		return list;
	}

	public static int GetNumbObject(int type)
	{
		int num;
		return numbObjects.TryGetValue(type, out num) ? num : 0;
	}

	public void IncreaseBuildingNum(int type)
	{
		numbObjects[type] = GetNumbObject(type) + 1;
	}

	private static void DecreaseBuildingNum(int type)
	{
		int num = GetNumbObject(type);
		if (num > 0)
		{
			numbObjects[type] = num - 1;
		}
	}

	// The building's look for the info popup: its first level's prefab, spawned from the pool.
	public static GameObject GetItemIconPrefab(TileObject.Type type)
	{
		BuildingReference reference = BuildingReference.Get(type, 1);
		if (reference == null)
		{
			return null;
		}
		Transform trans = MyPoolManager.Spawn(reference.prefabName);
		if (trans == null)
		{
			return null;
		}
		trans.name = reference.prefabName;
		return trans.gameObject;
	}

	// The home village: builds every saved object on the floor.
	public void Init(Floor aFloor)
	{
		Instance = this;
		floor = aFloor;
		CreateWallMover();
		borderTilesHolder = transform.Find("BorderTilesHolder");
		// a fresh wall map for the village about to be built (its walls join up as they are added)
		WallManager.Reset();
		List<JSONObject> list = GetObjectList(objectsData);
		BuildObjects(list, TileObject.State.PLACED, false);
	}

	// The opponent's village in a fight (or a campaign map): builds its objects and gives back its town hall level.
	public void LoadFightData(Floor aFloor, JSONObject data, out int townHallLevel)
	{
		Instance = this;
		floor = aFloor;
		borderTilesHolder = transform.Find("BorderTilesHolder");
		townHallLevel = 1;
		WallManager.Reset();
		List<JSONObject> list = GetObjectList(data);
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i].GetInt("ty") == (int)TileObject.Type.TOWN_HALL)
			{
				townHallLevel = (int)list[i].GetArray("ti")[3].Number;
			}
		}
		BuildObjects(list, TileObject.State.PLACED, false);
	}

	private void CreateWallMover()
	{
		if (wallMover != null)
		{
			return;
		}
		wallMover = new GameObject("WallMover", typeof(WallMover)).GetComponent<WallMover>();
		wallMover.transform.parent = transform;
		wallMover.Init(floor);
	}

	private void BuildObjects(List<JSONObject> list, TileObject.State state, bool newBuilding)
	{
		totalObject = list.Count;
		if (totalObject == 0)
		{
			// no object will report its prefab loaded
			Director.Instance.currentScreen.InitAfterLoadPrefab();
			return;
		}
		for (int i = 0; i < list.Count; i++)
		{
			CreateObject(list[i], state, gameObject, newBuilding, i);
		}
	}

	private TileObject CreateObject(JSONObject json, TileObject.State state, GameObject handler, bool newBuilding, int index)
	{
		TileObject.Type type = (TileObject.Type)json.GetInt("ty");
		TileObject tileObject = CacheTileObject.Instance.GetTileObject(type);
		tileObject.transform.parent = transform;
		tileObjects.Add(tileObject);
		// known before it is built: the last building to load ends the loading (the fight then maps its targets by
		// this index), and the clan castle is asked for then
		tileObject.SetIndex(tileObjects.Count - 1);
		Register(tileObject);
		tileObject.Init(json, floor, state, handler, newBuilding, index);
		return tileObject;
	}

	private void Register(TileObject tileObject)
	{
		if (tileObject is ClanCastle)
		{
			clanCastle = tileObject as ClanCastle;
		}
		else if (tileObject is SpellFactory)
		{
			spellFactory = tileObject as SpellFactory;
		}
	}

	// A new object: a purchase from the shop (SELECTING, it becomes the object being placed, with its Confirm and Cancel)
	// or one the game adds where it stands (a grave).
	public TileObject Add(JSONObject json, TileObject.State state = TileObject.State.PLACED, GameObject handler = null)
	{
		if (handler == null)
		{
			handler = gameObject;
		}
		// an index past the loaded ones: only the last loaded object starts the screen's InitAfterLoadPrefab
		TileObject tileObject = CreateObject(json, state, handler, state == TileObject.State.SELECTING, totalObject + tileObjects.Count);
		if (state == TileObject.State.SELECTING)
		{
			if (currentObject != null && currentObject != tileObject)
			{
				currentObject.UnSelect(false, false, true);
			}
			tempTileObject = tileObject;
			currentObject = tileObject;
		}
		else
		{
			IncreaseBuildingNum((int)tileObject.type);
		}
		return tileObject;
	}

	public void AddToInvalidTileObjects(TileObject tileObject)
	{
		if (!invalidTileObjects.Contains(tileObject))
		{
			invalidTileObjects.Add(tileObject);
		}
	}

	public void Remove(TileObject tileObject, bool checkBuilder = true, bool doDestroy = false)
	{
		if (tileObject == null)
		{
			return;
		}
		if (tileObjects.Remove(tileObject))
		{
			DecreaseBuildingNum((int)tileObject.type);
			if (!string.IsNullOrEmpty(tileObject.uId))
			{
				removedUIds.Add(tileObject.uId);
				lastSavedObjects.Remove(tileObject.uId);
			}
		}
		if (floor != null && floor.IsValidTile(tileObject.startTile))
		{
			floor.SetTiles(tileObject.startTile, tileObject.NumTiles, Tile.Type.EMPTY);
		}
		invalidTileObjects.Remove(tileObject);
		brokenBombs.Remove(tileObject);
		quickSands.Remove(tileObject);
		if (tileBlock.tiles.Contains(tileObject.rect))
		{
			tileBlock.tiles.Remove(tileObject.rect);
			RecalculateBlockPath(tileObject.rect, false, true);
		}
		if (checkBuilder && Director.Instance.currentScreen.BuilderManager != null)
		{
			Director.Instance.currentScreen.BuilderManager.ItemFinishMoving(tileObject.gameObject);
		}
		if (currentObject == tileObject)
		{
			currentObject = null;
		}
		if (tempTileObject == tileObject)
		{
			tempTileObject = null;
		}
		if (tileObject == clanCastle)
		{
			clanCastle = null;
		}
		if (tileObject == spellFactory)
		{
			spellFactory = null;
		}
		if (doDestroy)
		{
			tileObject.Destroy();
			UnityEngine.Object.Destroy(tileObject.gameObject);
		}
	}
	#endregion

	#region Purchase
	// The object being placed is paid for: its cost leaves the HUD and it becomes an ordinary village object.
	public void FinishPurchase()
	{
		if (tempTileObject != null)
		{
			HUDUser.Instance.DeductResource(tempTileObject.reference);
		}
		tempTileObject = null;
	}

	// The object being placed was given up: it leaves the village.
	public void CancelPurchase()
	{
		TileObject tileObject = tempTileObject;
		tempTileObject = null;
		if (tileObject == null)
		{
			return;
		}
		if (currentObject == tileObject)
		{
			currentObject = null;
		}
		tileObjects.Remove(tileObject);
		if (floor != null && tileObject.isValidPosition && floor.IsValidTile(tileObject.startTile))
		{
			floor.SetTiles(tileObject.startTile, tileObject.NumTiles, Tile.Type.EMPTY);
		}
		UIObjectInfo.Instance.Hide(tileObject);
		tileObject.Destroy();
		UnityEngine.Object.Destroy(tileObject.gameObject);
		BaseResourceBuilding.ShowCollectButtons();
	}

	// Where the next wall of a row goes: the first free tile beside the last wall placed, else the nearest free place.
	public Tile GetNextPurchaseTile()
	{
		Tile lastTile = null;
		for (int i = tileObjects.Count - 1; i >= 0; i--)
		{
			if (tileObjects[i] != tempTileObject && tileObjects[i].IsWall())
			{
				lastTile = tileObjects[i].startTile;
				break;
			}
		}
		if (lastTile != null)
		{
			Tile[] nextTiles = { lastTile.Right(1), lastTile.Down(1), lastTile.Left(1), lastTile.Up(1) };
			for (int i = 0; i < nextTiles.Length; i++)
			{
				if (floor.IsEmptyTile(nextTiles[i]))
				{
					return nextTiles[i];
				}
			}
		}
		return floor.FindNearestEmptyPlace(1);
	}
	#endregion

	#region Lookups
	public TileObject GetBuilding(TileObject.Type type)
	{
		for (int i = 0; i < tileObjects.Count; i++)
		{
			if (tileObjects[i].type == type)
			{
				return tileObjects[i];
			}
		}
		return null;
	}

	public TileObject GetBuildingByUID(string uId)
	{
		for (int i = 0; i < tileObjects.Count; i++)
		{
			if (tileObjects[i].uId == uId)
			{
				return tileObjects[i];
			}
		}
		return null;
	}

	public TileObject GetHighestLevelBuilding(TileObject.Type type)
	{
		TileObject result = null;
		for (int i = 0; i < tileObjects.Count; i++)
		{
			if (tileObjects[i].type == type && (result == null || tileObjects[i].level > result.level))
			{
				result = tileObjects[i];
			}
		}
		return result;
	}
	#endregion

	#region Touch and selection
	// Gives the touches to the object being placed, then the selected one, then the others; a touch taken by an
	// object is not passed on to the floor. Returns how many touches are left for the floor.
	public int DoUpdate(float elapsedSeconds, UniTouch[] touches, int numTouches, bool allowTouchMovement, ref UniTouch touchOut)
	{
		if (ShouldRemoveGraves)
		{
			ShouldRemoveGraves = false;
			for (int i = 0; i < Graves.Count; i++)
			{
				Remove(Graves[i], false, true);
			}
			Graves = new List<TileObject>();
		}

		for (int i = 0; i < unitSelectors.Count; i++)
		{
			if (unitSelectors[i] != null && unitSelectors[i].gameObject.activeInHierarchy)
			{
				UniTouch selectorTouch = unitSelectors[i].DoUpdate(elapsedSeconds, touches, numTouches, allowTouchMovement);
				if (selectorTouch != null)
				{
					touchOut = selectorTouch;
					return 0;
				}
			}
		}

		// the tile under the first touch, which each object compares with its own tiles; one object takes it a frame
		TileObject.isTouchingTile = false;
		if (numTouches > 0 && floor != null)
		{
			floor.CalculateCurrentTouchInWorld(touches[0]);
			TileObject.touchTile = floor.WorldToTile(touches[0]);
		}
		if (Director.Instance.IsFightScreen())
		{
			// in a fight no building takes the finger: the floor drops the troop or spell there, or shows it cannot
			TileObject.touchTile = null;
		}

		UniTouch touch;
		// a row of walls picked up moves with the finger as one object
		if (wallMover != null && wallMover.IsActive())
		{
			touch = wallMover.DoUpdate(elapsedSeconds, touches, numTouches, allowTouchMovement);
			if (touch != null)
			{
				touchOut = touch;
				return 0;
			}
		}
		if (tempTileObject != null)
		{
			touch = tempTileObject.DoUpdate(elapsedSeconds, touches, numTouches, allowTouchMovement);
			if (touch != null)
			{
				touchOut = touch;
				return 0;
			}
		}
		if (currentObject != null && currentObject != tempTileObject)
		{
			touch = currentObject.DoUpdate(elapsedSeconds, touches, numTouches, allowTouchMovement);
			if (touch != null)
			{
				touchOut = touch;
				return 0;
			}
		}
		if (tempTileObject != null)
		{
			// nothing else can be picked while a purchase is being placed
			return numTouches;
		}
		for (int i = tileObjects.Count - 1; i >= 0; i--)
		{
			TileObject tileObject = tileObjects[i];
			if (tileObject == currentObject || tileObject == null)
			{
				continue;
			}
			touch = tileObject.DoUpdate(elapsedSeconds, touches, numTouches, allowTouchMovement);
			if (tileObject.state == TileObject.State.SELECTING || tileObject.state == TileObject.State.MOVING)
			{
				if (currentObject != null && currentObject != tileObject)
				{
					currentObject.UnSelect(false, false, true);
				}
				currentObject = tileObject;
			}
			if (touch != null)
			{
				touchOut = touch;
				return 0;
			}
		}
		return numTouches;
	}

	// A tap on the bare floor: the selected object is put down.
	public void HandleFloorPressed()
	{
		if (currentObject != null && currentObject != tempTileObject && !Global.isEditMode)
		{
			TileObject selected = currentObject;
			if (selected.UnSelect())
			{
				currentObject = null;
				UIObjectInfo.Instance.Hide(selected);
			}
		}
	}

	// Message from a tile (eventHandler): it was put down, after a purchase or a move.
	public void HandleObjectEventPlaced(TileObject tileObject)
	{
		if (tileObject == null)
		{
			return;
		}
		if (tileObject.shouldRecalculatePath && tileObject.addToTileBlock && !Director.Instance.IsFightScreen())
		{
			tileObject.shouldRecalculatePath = false;
			if (tileBlock.tiles.Contains(tileObject.rect))
			{
				RecalculateBlockPath(tileObject.rect, false, false);
			}
			else
			{
				AddToSurroundBlocks(tileObject);
			}
		}
		GameData.EnableSaveGame();
	}

	// Message from a tile (eventHandler), and a call from the edit mode: nothing is selected any more.
	public void ResetCurrentObject()
	{
		currentObject = null;
	}

	public void AddUnitSelector(UnitSelector unitSelector)
	{
		if (unitSelector != null && !unitSelectors.Contains(unitSelector))
		{
			unitSelectors.Add(unitSelector);
		}
	}
	#endregion

	#region Save
	public static JSONObject Save()
	{
		JSONObject data = new JSONObject();
		if (Instance == null)
		{
			return objectsData ?? data;
		}
		saveCount = 0;
		int count = 0;
		List<TileObject> list = Instance.tileObjects;
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i] == null || !list[i].shouldSave || list[i] == Instance.tempTileObject)
			{
				continue;
			}
			JSONObject objData = list[i].Save();
			data.Add(TILE_KEY + count, objData);
			if (!string.IsNullOrEmpty(list[i].uId))
			{
				lastSavedObjects[list[i].uId] = objData.ToString();
			}
			count++;
		}
		data.Add(NUM_TILES_KEY, count);
		data.Add(VERSION_KEY, ServerConfig.Instance.GetBuildNumber());
		removedUIds.Clear();
		forceSaveFull = false;
		objectsData = data;
		return data;
	}

	// The full save, after giving a fresh uid to any object that shares one.
	public static JSONObject SaveFixUID()
	{
		if (Instance != null)
		{
			for (int i = 0; i < Instance.tileObjects.Count; i++)
			{
				Instance.tileObjects[i].IsDuplicateUID();
			}
		}
		return Save();
	}

	// Only the objects whose saved form changed since the last save, by uid, and the uids removed since then.
	public static JSONObject SaveChanges()
	{
		JSONObject data = new JSONObject();
		if (Instance == null)
		{
			return data;
		}
		int count = 0;
		List<TileObject> list = Instance.tileObjects;
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i] == null || !list[i].shouldSave || list[i] == Instance.tempTileObject)
			{
				continue;
			}
			JSONObject objData = list[i].Save();
			string saved = objData.ToString();
			string last;
			if (!lastSavedObjects.TryGetValue(list[i].uId ?? string.Empty, out last) || last != saved)
			{
				data.Add(TILE_KEY + count, objData);
				lastSavedObjects[list[i].uId ?? string.Empty] = saved;
				count++;
			}
		}
		data.Add(NUM_TILES_KEY, count);
		JSONArray removed = new JSONArray();
		for (int i = 0; i < removedUIds.Count; i++)
		{
			removed.Add(removedUIds[i]);
		}
		data.Add(REMOVED_KEY, removed);
		removedUIds.Clear();
		return data;
	}

	// The resource buildings and storages of the village on screen (the opponent's after a fight), as looted.
	public static JSONObject SaveResourceBuildings()
	{
		JSONObject data = new JSONObject();
		int count = 0;
		if (Instance != null)
		{
			List<TileObject> list = Instance.tileObjects;
			for (int i = 0; i < list.Count; i++)
			{
				if (list[i] != null && (list[i].IsResourceBuilding() || list[i].IsStorageBuilding()))
				{
					data.Add(TILE_KEY + count, list[i].Save());
					count++;
				}
			}
		}
		data.Add(NUM_TILES_KEY, count);
		return data;
	}

	// The village kept for a resume of the game (GameData.resumeData).
	public static void GenerateResumeBuildings()
	{
		if (GameData.resumeData == null)
		{
			GameData.resumeData = new JSONObject();
		}
		if (GameData.pauseData == null)
		{
			GameData.pauseData = new JSONObject();
		}
		GameData.resumeData.Add("Objects", Save());
	}
	#endregion

	#region Traps and graves
	public void AddBrokenBomb(TileObject bomb)
	{
		if (!brokenBombs.Contains(bomb))
		{
			brokenBombs.Add(bomb);
		}
	}

	public void RemoveBrokenBomb(TileObject bomb)
	{
		brokenBombs.Remove(bomb);
	}

	// A trap went off in a fight: it will need rearming at home.
	public void ChangeBombToRearm(TileObject bomb)
	{
		AddBrokenBomb(bomb);
	}

	public int GetRearmAllPrice()
	{
		int price = 0;
		for (int i = 0; i < brokenBombs.Count; i++)
		{
			DefensiveBuilding bomb = brokenBombs[i] as DefensiveBuilding;
			if (bomb != null)
			{
				price += bomb.GetRearmPrice();
			}
		}
		return price;
	}

	// Rearms every broken trap for the total price; short of gold, the player is offered the rest for gems.
	public void RearmAll()
	{
		int price = GetRearmAllPrice();
		object[] objArr = new object[5] { UIPopupPurchaseResource.Type.REARM_ALL, null, HUDUser.UseResource.GOLD, UIShop.CalcResourceToGem(HUDUser.UseResource.GOLD, price - HUDUser.Instance.GetGold()), price - HUDUser.Instance.GetGold() };
		if (!HUDUser.Instance.CanPurchase(HUDUser.UseResource.GOLD, price, objArr))
		{
			return;
		}
		HUDUser.Instance.DeductResource(HUDUser.UseResource.GOLD, price);
		TileObject[] list = brokenBombs.ToArray();
		brokenBombs.Clear();
		for (int i = 0; i < list.Length; i++)
		{
			list[i].Rearm(true, true);
		}
		GameData.EnableSaveGame();
	}

	public void RemoveQuickSand(TileObject quickSand)
	{
		quickSands.Remove(quickSand);
	}

	private int CountGraves()
	{
		int count = 0;
		for (int i = 0; i < tileObjects.Count; i++)
		{
			if (tileObjects[i].IsGrave())
			{
				count++;
			}
		}
		return count;
	}

	public bool IsMaxGrave()
	{
		return CountGraves() >= GameConstants.MAX_GRAVES;
	}

	// Where a grave can go for a unit that died on the tile: that tile, or the nearest free one around it.
	public Tile CanAddGrave(Tile tile)
	{
		if (floor == null || IsMaxGrave())
		{
			return null;
		}
		for (int radius = 0; radius <= 2; radius++)
		{
			for (int i = tile.xPos - radius; i <= tile.xPos + radius; i++)
			{
				for (int j = tile.yPos - radius; j <= tile.yPos + radius; j++)
				{
					if (floor.IsEmptyTile(i, j) && TileMap.GetBuilding(i - floor.GetXTileOffset(), j - floor.GetYTileOffset()) == null)
					{
						return new Tile(i, j);
					}
				}
			}
		}
		return null;
	}
	#endregion

	#region Path finding and fight
	// The home village's objects on the path finding maps of the villagers and builders.
	public void AddObjectToFloorMap(FloorMap floorMap, FloorMap floorMapWithWall)
	{
		for (int i = 0; i < tileObjects.Count; i++)
		{
			if (tileObjects[i].isValidPosition)
			{
				tileObjects[i].MapObjectToPathFinding(floorMap, floorMapWithWall);
			}
		}
	}

	// The opponent's objects on the fight's path finding map and target list, and the loot they hold summed up as the
	// fight's lootable resources; returns the most walls joined in one block.
	public int CloneToFloorMap(FloorMap floorMap, List<TileNode> targets, float multiplier, int defenderTownHallLevel, FightScreen fightScreen)
	{
		int maxConnectedWalls = 1;
		fightScreen.lootableGold = 0;
		fightScreen.lootableWater = 0;
		fightScreen.lootableDarkWater = 0;
		// the walls in blocks of touching walls, each told how many its block holds, before their number is read
		WallBlockManager.Init();
		foreach (Wall wall in WallManager.Walls)
		{
			WallBlockManager.AddWall(wall);
		}
		WallBlockManager.FindBlocks();
		for (int i = 0; i < tileObjects.Count; i++)
		{
			int numConnectedWalls;
			tileObjects[i].GetTilesCloseToObject(floorMap, targets, multiplier, defenderTownHallLevel, out numConnectedWalls);
			if (numConnectedWalls > maxConnectedWalls)
			{
				maxConnectedWalls = numConnectedWalls;
			}
			fightScreen.lootableGold += tileObjects[i].GetLootableGoldAmount();
			fightScreen.lootableWater += tileObjects[i].GetLootableWaterAmount();
			fightScreen.lootableDarkWater += tileObjects[i].GetLootableDarkWaterAmount();
		}
		// and the ground around the buildings, where no troop may be dropped
		CalculateSurroundBlocks();
		return maxConnectedWalls;
	}

	// Troops of the clan castle and heroes may be dropped anywhere on the floor outside the blocked area;
	// the nearest tile outside it is given back, or null.
	public Tile CanDropSoldier(Tile tile, bool findNearest, bool showBlock)
	{
		if (tileBlock.CanDropSoldier(tile))
		{
			return tile;
		}
		if (findNearest)
		{
			for (int radius = 1; radius <= Floor.NUM_X_TILES; radius++)
			{
				for (int i = tile.xPos - radius; i <= tile.xPos + radius; i++)
				{
					for (int j = tile.yPos - radius; j <= tile.yPos + radius; j++)
					{
						if (Mathf.Abs(i - tile.xPos) != radius && Mathf.Abs(j - tile.yPos) != radius)
						{
							continue;
						}
						Tile candidate = new Tile(i, j);
						if (floor.IsTileInMap(candidate) && tileBlock.CanDropSoldier(candidate))
						{
							return candidate;
						}
					}
				}
			}
		}
		if (showBlock)
		{
			HighlightBlock(true);
		}
		return null;
	}

	public void ShowHiddenTelsa()
	{
		for (int i = 0; i < tileObjects.Count; i++)
		{
			tileObjects[i].ShowHiddenTelsa();
		}
	}

	// The fight is over: the block paths go and no object is selected.
	public void EndFightSection()
	{
		DespawnBlockPaths();
		currentObject = null;
		tempTileObject = null;
	}

	public void Destroy()
	{
		for (int i = 0; i < tileObjects.Count; i++)
		{
			if (tileObjects[i] != null)
			{
				tileObjects[i].Destroy();
			}
		}
		tileObjects.Clear();
		invalidTileObjects.Clear();
		brokenBombs.Clear();
		quickSands.Clear();
		unitSelectors.Clear();
		tileBlock.Clear();
		currentObject = null;
		tempTileObject = null;
		clanCastle = null;
		spellFactory = null;
		if (Instance == this)
		{
			Instance = null;
		}
		UnityEngine.Object.Destroy(gameObject);
	}
	#endregion

	#region Block paths
	// The rectangles around every building make the block where troops cannot be dropped.
	public void CalculateSurroundBlocks()
	{
		tileBlock.Clear();
		for (int i = 0; i < tileObjects.Count; i++)
		{
			TileObject tileObject = tileObjects[i];
			if (tileObject.addToTileBlock && tileObject.isValidPosition && !tileObject.IsObstacle() && !tileObject.IsGrave())
			{
				tileObject.FindRect();
				tileBlock.Add(tileObject.rect);
			}
		}
		tileBlock.CalculatePath();
	}

	// The same in the edit mode, with only the buildings placed in it.
	public void CalculateSurroundBlocksEditMode()
	{
		tileBlock.Clear();
		for (int i = 0; i < tileObjects.Count; i++)
		{
			TileObject tileObject = tileObjects[i];
			if (tileObject.addToTileBlock && tileObject.SettedInEditMode && !tileObject.IsObstacle() && !tileObject.IsGrave())
			{
				tileObject.FindRect();
				tileBlock.Add(tileObject.rect);
			}
		}
		tileBlock.CalculatePath();
	}

	public void AddToSurroundBlocks(TileObject tileObject)
	{
		tileObject.FindRect();
		if (!tileBlock.tiles.Contains(tileObject.rect))
		{
			tileBlock.Add(tileObject.rect);
		}
		tileBlock.AddNewTiles(new List<TileObject> { tileObject });
	}

	public void AddListObjectToSurroundBlocks(List<TileObject> objs, bool shouldRedrawNow)
	{
		for (int i = 0; i < objs.Count; i++)
		{
			objs[i].FindRect();
			if (!tileBlock.tiles.Contains(objs[i].rect))
			{
				tileBlock.Add(objs[i].rect);
			}
		}
		tileBlock.AddNewTiles(objs, shouldRedrawNow);
	}

	public void RemoveFromBlockPath(TileObject tileObject, bool shouldRedrawNow)
	{
		if (tileBlock.tiles.Remove(tileObject.rect))
		{
			RecalculateBlockPath(tileObject.rect, false, true, shouldRedrawNow);
		}
	}

	public void RemoveWallListFromSurroundBlocks(List<Wall> walls, bool shouldRedrawNow)
	{
		for (int i = 0; i < walls.Count; i++)
		{
			tileBlock.tiles.Remove(walls[i].rect);
		}
		tileBlock.RemoveWalls(walls, shouldRedrawNow);
	}

	public void RecalculatePathWallRow(List<Wall> walls)
	{
		for (int i = 0; i < walls.Count; i++)
		{
			if (!tileBlock.tiles.Contains(walls[i].rect))
			{
				tileBlock.Add(walls[i].rect);
			}
		}
		tileBlock.RecalculatePathWallRow(walls);
	}

	private void RecalculateBlockPath(TileRect changedRect, bool isNew, bool isRemoved, bool shouldRedrawNow = true)
	{
		tileBlock.RecalculatePath(changedRect, isNew, isRemoved, shouldRedrawNow);
	}

	public void RemoveAllBlockPath()
	{
		tileBlock.Clear();
		DespawnBlockPaths();
	}

	// Shows the outline of the block (edit mode: always; otherwise while the fight lets troops be placed).
	public void HighLightBlockPaths(bool isShow = true, bool isRedraw = false)
	{
		ShowBlockPaths(isShow);
	}

	// Flashes the outline after a refused drop (or redraws it after a change, if it is shown).
	public void HighlightBlock(bool isRefused)
	{
		if (isRefused || isShowingBlockPaths)
		{
			ShowBlockPaths(true);
		}
	}

	public void ShowBlockPaths(bool isShow)
	{
		isShowingBlockPaths = isShow;
		if (borderTilesHolder != null)
		{
			borderTilesHolder.gameObject.SetActive(isShow);
		}
		ChangeAlphaBorder(isShow ? 1f : 0f);
	}

	public void HideBlockPaths(bool isHide)
	{
		if (isHide)
		{
			ShowBlockPaths(false);
		}
	}

	public void DespawnBlockPaths()
	{
		isShowingBlockPaths = false;
		if (borderTilesHolder != null)
		{
			for (int i = borderTilesHolder.childCount - 1; i >= 0; i--)
			{
				UnityEngine.Object.Destroy(borderTilesHolder.GetChild(i).gameObject);
			}
		}
	}

	// Fades the block outline (the camera hides it while zooming).
	public void ChangeAlphaBorder(float alpha)
	{
		borderAlpha = alpha;
		if (borderTilesHolder == null)
		{
			return;
		}
		Renderer[] renderers = borderTilesHolder.GetComponentsInChildren<Renderer>();
		for (int i = 0; i < renderers.Length; i++)
		{
			Color color = renderers[i].material.color;
			color.a = alpha;
			renderers[i].material.color = color;
		}
	}
	#endregion
}
