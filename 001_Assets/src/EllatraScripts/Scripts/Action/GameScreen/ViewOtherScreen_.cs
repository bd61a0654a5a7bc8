/*
 * Builds and runs a screen that shows another player's base. The viewed player's name, clan and
 * resource figures sit in static fields that other code can read and write. Init assembles
 * cameras, UI, floor, path finder, tile map, storage and object manager in a fixed order, wiring
 * the object manager into floor and builders before object walls go into the path maps.
 * InitAfterLoadPrefab finishes setup and moves the state to READY, after which DoUpdate passes
 * touches through floor face, objects, camera and floor. Most remaining overrides forward to the
 * builder or unit training manager, and Destroy tears the parts down and clears
 * Global.isViewingOther.
 */
using UnityEngine;
using System;
using Boomlagoon.JSON;
using Proxy;
using DataTableEnum;
using HeroesTable;
using TroopsTable;
using SpellTable;
using BuildingTable;
using IndexTalbleEnum;
using IndexTable;
using GameAnalyticsSDK;

public class ViewOtherScreen : BaseScreen
{
	
	private enum EventId
	{
		NIL,
	}
	
	private enum State
	{
		STATE_INVALID,
		STATE_TRANSITION_IN,
		STATE_READY,
		STATE_PAUSING,
		STATE_PAUSED,
		STATE_RESUMING,
		STATE_TRANSITION_OUT,
	}

	/// <summary>
	/// These are static, so there is one set of viewed-player values for all instances, and they
	/// keep their values after Destroy.
	/// </summary>
	public static Boomlagoon.JSON.JSONObject playerData;
	public static string playerId = string.Empty;
	public static string playerName;
	public static string clanId = string.Empty;
	public static string clanName = string.Empty;
	public static int clanSymbol = -1;
	public static int playerLevel;
	public static int userGold = 0;
	public static int userWater = 0;
	public static int userDarkWater = 0;
	public static int userGem = 0;
	public static int userMaxGold = 0;
	public static int userMaxWater = 0;
	public static int userMaxDarkWater = 0;
	public static int userLeagueLevel = 0;
	public static int userTrophy = 0;
	public static bool returnHomeClicked = false;

	private FloorFace floorFace;
	private UIManager uiManager;
	
	public UnitTrainingManager unitTrainingManager;
	public ObjectManager objectManager;
	
	public GameMusicManager musicManager;
	
	/// <summary>
	/// Only the name and clan fields are set here, and the level and resource statics keep their
	/// values. Leaving out the clan arguments stores an empty clanId and a clanSymbol of -1, so
	/// IsSameClan then returns false.
	/// </summary>
	public static void SetPlayerData(string aPlayerName, string aClanId = "", string aClanName = "", int aClanSymbol = -1)
	{
		playerName = aPlayerName;
		clanId = aClanId;
		clanName = aClanName;
		clanSymbol = aClanSymbol;
	}

	/// <summary>
	/// An empty clanId counts as having no clan, so a viewed player without a clan never matches,
	/// even when the local account also has none.
	/// </summary>
	public static bool IsSameClan()
	{
		return clanId != string.Empty && clanId == AccountManager.clanId;
	}
	
	public override void Init(params object[] inputs)
	{
		gameObject.AddComponent<UIPanel>();

		// BaseStorage.storages is static, so it is cleared first to keep entries registered by an
		// earlier screen out of this one.
		BaseStorage.storages.Clear();

		// The flag is raised before any manager is built, so code they run can already see it.
		// Destroy lowers it again.
		Global.isViewingOther = true;
		UIShop.showingDarkWaterResource = false;
		
		Director.Instance.shouldCheckForReload = true;
		// This start time is subtracted in the load-time log after the music manager is created.
		double temptime = UnityEngine.Network.time;
		
		base.Init(inputs);
		
		// set state before process init event
		SetState((int)State.STATE_INVALID);
		
		// load main camera
		child = (GameObject) Instantiate (Resources.Load (commonPrefabPath +"Misc/MainCamera"));
		child.name = "MainCamera";
		child.transform.parent = thisTransform;
		screenCamera = child.GetComponent<Camera>();
		
		// BUILDERS
		child = new GameObject();
		child.name = "Builders";
		
		// The builder manager is set up before the object manager exists. It is handed the object
		// manager later with SetObjectManager.
		builderManager = child.AddComponent<BuilderManager>();
		builderManager.Init();
		unitTrainingManager = child.AddComponent<UnitTrainingManager>();
		
		child.transform.parent = thisTransform;
		
		// Game UI
		child = MyPoolManager.SpawnBaseOnDevice("GameScreenUI").gameObject;
		child.name = "GameScreenUI";
		child.transform.parent = thisTransform;
		
		uiManager = child.GetComponent<UIManager>();
		uiManager.InitViewOtherPlayer();
		
		// game camera
		child = (GameObject) Instantiate (Resources.Load (commonPrefabPath +"Misc/GameCamera"));
		child.name = "GameCamera";
		child.transform.parent = thisTransform;
		gameCamera = child.GetComponent<GameCamera>();
		// The HUD root lives inside the UI prefab spawned above, so the UI must be created before
		// the game camera can be initialised with it.
		HUDRoot hudRoot = uiManager.transform.Find("HUDTextCamera/Anchor/HUDRoot").GetComponent<HUDRoot>();
		hudRoot.Init();
		gameCamera.Init(hudRoot, thisTransform.Find("MainCamera").gameObject.GetComponent<Camera> (), -512.5f,512.5f,-384.5f,384.5f,100f,384.5f);
		
		// specify floor type
		Global.floorType = Floor.BG_Type.LEVEL4;
		
		// floor
		floor = new GameObject("Floor", typeof(Floor)).GetComponent<Floor>();
		floor.transform.parent = thisTransform;
		floor.Init(false);
		floor.cameraUseToDetectTouch = thisTransform.Find("MainCamera").gameObject.GetComponent<Camera> () ;
		
		floor.SetProperties();
		
		// dijkstra
		pathFinder = gameObject.AddComponent<DijkstraFinder>();
		pathFinder.Init(floor);
		pathFinder.InitFloorMapWall();
		
		// tile map
		TileMap.GameInit(81, 81, floor);
		
		// base storage;
		child = new GameObject();
		child.name = "BaseStorage";
		
		baseStorage = child.AddComponent<BaseStorage> ();
		
		child.transform.parent = thisTransform;
		
		// object manager
		objectManager = new GameObject("ObjectManager", typeof(ObjectManager)).GetComponent<ObjectManager>();
		objectManager.transform.parent = thisTransform;
		
		child = new GameObject("BorderTilesHolder");
		child.transform.parent = objectManager.transform;
		child.transform.localPosition = Vector3.zero;
		// The border holder is parented under the object manager before its Init runs.
		objectManager.Init(floor);
		
		floor.SetObjectManager(objectManager);
		builderManager.SetObjectManager(objectManager);
		
		// Object footprints are written into the path finder's base map and wall map, and only
		// then is BeforeSearch run, so searches see the placed buildings.
		objectManager.AddObjectToFloorMap(pathFinder.GetBaseMap(), pathFinder.floorMapWithWall);
		pathFinder.BeforeSearch();
		
		// floor face
		child = (GameObject) Instantiate (Resources.Load (commonPrefabPath +"Misc/FloorFace"));
		child.name = "FloorFace";
		child.transform.parent = thisTransform;
		floorFace = child.GetComponent<FloorFace>();
		floorFace.cameraUseToDetectTouch = thisTransform.Find("MainCamera").gameObject.GetComponent<Camera> ();
		floorFace.Init(floor);
		
		// init music
		child = new GameObject();
		child.name = "GameMusicManager";
		musicManager = child.AddComponent<GameMusicManager>();
		child.transform.parent = thisTransform;

		Debug.Log("viewOtherScreen load in " + (UnityEngine.Network.time - temptime));

		// The clouds are hidden one second after Init, through the private HideClouds below.
		Invoke("HideClouds", 1f);

		NGUITools.SetActive(thisTransform.Find("GameScreenUI/Camera/Anchor/Panel/ViewOtherMainUI").gameObject, true); // Enable MainUI

		// Reset on every open so a click from an earlier visit does not carry over.
		returnHomeClicked = false;
	}
	
	/// <summary>
	/// Runs once prefabs are loaded. It refreshes the capacity of the three storage types, shows
	/// the player info and fills the army camps, then sets READY, which is the only state in which
	/// DoUpdate does any work.
	/// </summary>
	public override void InitAfterLoadPrefab ()
	{
		baseStorage.UpdateStorageCapacity(TileObject.Type.GOLD_STORAGE);
		baseStorage.UpdateStorageCapacity(TileObject.Type.ELIXIR_STORAGE);
		baseStorage.UpdateStorageCapacity(TileObject.Type.DARK_ELIXIR_STORAGE);
		
		uiManager.DisplayUserInfo();
		
		unitTrainingManager.LoadUnitToCamp();
		
		Global.isScreenLoaded = true;
		Global.loadPrefabInBackground = false;
		TouchController.Instance.Destroy();
		Global.delayBetweenInitPrefab = 0;
		
		SetState((int)State.STATE_READY);
	}
	
	private void LoadUnitToCamp()
	{
		unitTrainingManager.LoadUnitToCamp();
		
		TouchController.Instance.Destroy();
	}
	
	private void HideClouds() {
		uiManager.HideClouds();
	}
	
	public override void DoUpdate(float elapsedSeconds, UniTouch[] touches, int numTouches)
	{
		switch(state)
		{
		case (int) State.STATE_INVALID:
			break;
			
		case (int) State.STATE_TRANSITION_IN:
			break;
			
		case (int) State.STATE_READY:
			{
				// The frame counter wraps at 128, so 127 becomes 0.
				Global.frameId = (Global.frameId + 1) % 128;
				
				UniTouch newTouch = null;
				
				floorFace.DoUpdate(elapsedSeconds, touches, numTouches, true);
				
				// The object manager may use up touches and returns the count left over. It may
				// also produce one new touch through newTouch.
				numTouches = objectManager.DoUpdate(elapsedSeconds, touches, numTouches, true, ref newTouch);
				
				gameCamera.DoUpdate(elapsedSeconds, touches, numTouches);
				
				builderManager.DoUpdate();
				unitTrainingManager.DoUpdate();
								
				// The floor only handles touches when the object manager produced no new touch
				// this frame.
				if(newTouch == null)
				{
					floor.DoUpdate(elapsedSeconds, touches, numTouches, true);
				}
				
				// The new touch is appended only after every updater has run, so none of them sees
				// it in this frame.
				numTouches = UniTouch.AddTouch(touches, numTouches, newTouch);
			}
			break;
			
		case (int) State.STATE_PAUSING:
			break;
			
		case (int) State.STATE_PAUSED:
			break;
			
		case (int) State.STATE_RESUMING:
			break;
			
		case (int) State.STATE_TRANSITION_OUT:
			break;
		}
	}
	
	public override void DoFixedUpdate(float elapsedSeconds, UniTouch[] touches, int numTouches)
	{
		switch(state)
		{
		case (int) State.STATE_INVALID:
			break;
			
		case (int) State.STATE_TRANSITION_IN:
			break;
			
		case (int) State.STATE_READY:
			break;
			
		case (int) State.STATE_PAUSING:
			break;
			
		case (int) State.STATE_PAUSED:
			break;
			
		case (int) State.STATE_RESUMING:
			break;
			
		case (int) State.STATE_TRANSITION_OUT:
			break;
		}
	}
	
	public override bool HandleEvent(int action, params object[] inputs)
	{
		return true;
	}
	
	/// <summary>
	/// The state is stored before the switch, and no branch does anything further.
	/// </summary>
	public void SetState(int inputState)
	{
		state = inputState;
		
		switch(state)
		{
		case (int) State.STATE_INVALID:
			break;
			
		case (int) State.STATE_TRANSITION_IN:
			break;
			
		case (int) State.STATE_READY:
			break;
			
		case (int) State.STATE_PAUSING:
			break;
			
		case (int) State.STATE_PAUSED:
			break;
			
		case (int) State.STATE_RESUMING:
			break;
			
		case (int) State.STATE_TRANSITION_OUT:
			break;
		}
	}
	
	/// <summary>
	/// The managers are torn down and the HUD singleton is destroyed if it exists. The viewing flag
	/// is cleared last.
	/// </summary>
	public override void Destroy()
	{
		uiManager.Destroy();
		builderManager.Destroy();
		floor.Reset();
		objectManager.Destroy();
		gameCamera.hudRoot.Reset();
		
		if(HUDUser.Instance != null)
			HUDUser.Instance.Destroy();

		Global.isViewingOther = false;
	}

	public override void RegisterHeroAltar (TileObject altar)
	{
		builderManager.AddHeroAltar(altar);
	}
	
	public override TileObject GetMostFinishBuilding ()
	{
		return builderManager.GetMostFinishBuilding();
	}
	
	public override int NumFreeBuilder()
	{
		return builderManager.NumFreeBuilder();
	}
	
	public override int MaxBuilder()
	{
		return builderManager.MaxBuilder();
	}
	
	public override bool IsFreeBuilder ()
	{
		return builderManager.IsFreeBuilder();
	}

	/// <summary>
	/// Both managers are told that an item finished moving, the builder manager first.
	/// </summary>
	public override void ItemFinishMoving(GameObject gameObj)
	{
		builderManager.ItemFinishMoving(gameObj);
		unitTrainingManager.ItemFinishMoving(gameObj);
	}

	public override void RegisterArmyCamp(TileObject armyCamp) {
		unitTrainingManager.AddArmyCamp(armyCamp);
	}

	public override int FreeArmyCampSpace() {
		return unitTrainingManager.FreeSpace();
	}

	public override int TotalArmyCampSpace() {
		return unitTrainingManager.TotalCapacity();
	}

	public override int OcuppiedArmyCampSpace() {
		return unitTrainingManager.CurrentOcuppiedCapacity();
	}
	
	public override void AddTroop(int unitType, int addIndex, Vector3 initPos, Vector3 addPos, bool isReload, bool isNewUnit = false)
	{
		unitTrainingManager.AddTroop(unitType, addIndex, initPos, addPos, isReload, isNewUnit);
	}
	
	public override void AddSpell (int spellType)
	{
		unitTrainingManager.AddSpell(spellType);
	}
	
	public override int CurrentNumSpell ()
	{
		return unitTrainingManager.CurrentNumSpell();
	}

	public override void Pause()
	{
	}
	
	public override void Save()
	{
	}
	
	public override void Load()
	{
	}
}
