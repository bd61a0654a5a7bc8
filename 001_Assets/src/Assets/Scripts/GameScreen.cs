/*
 * Runs the main village screen as a small state machine. Init schedules the transition-in state,
 * which builds the main camera and UI and schedules the preload state. Preload creates the game
 * camera, floor, path finder, tile map, storages and managers, and ends with
 * ObjectManager.Init(floor). InitAfterLoadPrefab then links the loaded objects into the floor and
 * path maps, refreshes storages and the HUD, starts the fade-in and sets the ready state. Only the
 * ready state does per-frame work, routing touches through the floor face, wall editor, objects,
 * camera and floor. Most other overrides pass straight to the builder or unit training manager.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;
using ClashOfClans.TileMap;

public class GameScreen : BaseScreen
{

	/// <summary>
	/// Has a single NIL value; HandleEvent never switches on it.
	/// </summary>
	private enum EventId : int
	{
		NIL = 0,
    }
	
	/// <summary>
	/// Values are cast to int and stored in the inherited state field. Init starts at 1, which is
	/// STATE_TRANSITION_IN.
	/// </summary>
	private enum State : int
	{
		STATE_INVALID = 0,
		STATE_TRANSITION_IN,
		STATE_PRELOAD,
		STATE_READY, 
		STATE_PAUSING,
        STATE_PAUSED,
        STATE_RESUMING,
        STATE_TRANSITION_OUT,
	}

	/// <summary>
	/// Created in the preload state and updated first in each ready frame.
	/// </summary>
	private FloorFace floorFace;
	private UIManager uiManager;
	private BarrackManager barrackManager;
	public UnitTrainingManager unitTrainingManager; // quan ly viec huynh luyen quan si trong camp

	public ObjectManager objectManager;
	public GameMusicManager musicManager;
	private ChapterManager chapterManager;
	/// <summary>
	/// Init resets this to false, and StartFadeInGameScreen sets it to true.
	/// </summary>
	public bool fadedIn = false;
    private double t = Network.time;
    private double t1 = Network.time;
    private static bool isInitData = false;
	/// <summary>
	/// Static, so it outlives a screen instance. The preload state shows it once as a defense
	/// notice and then clears it.
	/// </summary>
	public static JSONArray defenseObject = null;

    // Use this for initialization
	public override void Init( params object[] inputs ) 
   	{
		// The state change is started through a coroutine with a 0.01 second delay, so it runs on
		// a later frame instead of inside Init.
		base.Init(inputs);
		Director.Instance.shouldCheckForReload = false;
		fadedIn = false;
		UIShop.showingDarkWaterResource = false;
		StartCoroutine (SetStateCoroutine (1, 0.01f));
		AtlasManager.Instance.UnloadUICampaign();
    }
	
	// Update is called once per frame
	public override void DoUpdate(float elapsedSeconds, UniTouch[] touches, int numTouches) 
   	{
		// Per-frame input routing happens only once the state is STATE_READY. During transition
		// and preload, touches are ignored.
		switch( state )
		{
		case (int)State.STATE_INVALID:
			break;
		
		case (int)State.STATE_PRELOAD:
			break;
			
		case (int)State.STATE_READY:
			// Wraps the shared frame counter into 0 to 127: when frameId is 127, the next frame
			// sets it to 0.
			Global.frameId = (Global.frameId + 1) % 128;
			UniTouch buildsTouch = null;
			// The floor face gets the touches first and in their original count.
			floorFace.DoUpdate(elapsedSeconds, touches, numTouches, true);
			if(EditingWallManager.Instance != null)
			{
				// buildsTouch stays null unless a wall-editing manager exists and returns a touch.
				buildsTouch = EditingWallManager.Instance.DoUpdate(elapsedSeconds, touches, numTouches, true);
			}
			// The object manager can change the touch count it passes on and can replace
			// buildsTouch by reference. The camera below sees only the count returned here.
			numTouches = objectManager.DoUpdate(elapsedSeconds, touches, numTouches, true, ref buildsTouch);
			gameCamera.DoUpdate(elapsedSeconds, touches, numTouches);
			builderManager.DoUpdate();
			unitTrainingManager.DoUpdate();
			if(buildsTouch == null)
			{
				// The floor handles touches only when no touch was captured for building or wall
				// work, so a drag on an object does not also act on the floor.
				floor.DoUpdate(elapsedSeconds, touches, numTouches, true);
			}
			// Adds the captured touch back into the array after the camera and floor have run.
			numTouches = UniTouch.AddTouch(touches, numTouches, buildsTouch);
			break;
			
		case (int)State.STATE_PAUSING:
			break;
			
		case (int)State.STATE_PAUSED:
			break;
			
		case (int)State.STATE_RESUMING:
			break;
			
		case (int)State.STATE_TRANSITION_OUT:
			break;
			
		default:
			break;
		}
	  
    }
	
	public override void DoFixedUpdate(float elapsedSeconds, UniTouch[] touches, int numTouches)
	{
		switch( state )
		{
		case (int)State.STATE_INVALID:
			break;
		
		case (int)State.STATE_PRELOAD:
			break;
			
		case (int)State.STATE_READY:
			break;
			
		case (int)State.STATE_PAUSING:
			break;
			
		case (int)State.STATE_PAUSED:
			break;
			
		case (int)State.STATE_RESUMING:
			break;
			
		case (int)State.STATE_TRANSITION_OUT:
			break;
			
		default:
			break;
		}
	}
  
	public override bool HandleEvent(int action, params object[] inputs)
    {
		// Reports every event as handled without acting on it.
		return true;
    }
	
	/// <summary>
	/// Waits before calling SetState, so a new state's setup runs on a later frame from the
	/// caller's.
	/// </summary>
	public IEnumerator SetStateCoroutine(int inputState, float delaySeconds)
	{
		yield return new WaitForSeconds(delaySeconds);
		SetState(inputState);
	}
	
	public override void SetState(int inputState)
	{
		// The state is stored before its setup runs, so code in a case already sees the new value.
		state = inputState;
		switch( state )
		{
		case (int)State.STATE_INVALID:
			break;
			
		case (int)State.STATE_TRANSITION_IN:
			// Timestamps are taken with Network.time at several steps; this screen does not read
			// them.
			t = Network.time;
			t1 = Network.time;	
			// The gold and water caps start at the town hall capacity, and dark water starts at 0.
			// InitAfterLoadPrefab later recalculates storage capacity.
			HUDUser.Instance.SetMaxGoldCapacity(ObjectManager.townHallCapacity);
			HUDUser.Instance.SetMaxWaterCapacity(ObjectManager.townHallCapacity);
			HUDUser.Instance.SetMaxDarkWaterCapacity(0);
			t = Network.time;
			// These static registries are cleared before the new scene objects are created, so
			// entries from an earlier screen do not carry over.
			UnitTrainingManager.listBarracks.Clear();
			BaseStorage.storages.Clear();
			t = Network.time;
			child = (GameObject)Instantiate(Resources.Load(commonPrefabPath + "Misc/MainCamera"));
			// The name matters: the preload state finds this camera with
			// thisTransform.Find("MainCamera").
			child.name = "MainCamera";
			child.transform.parent = thisTransform;
			screenCamera = child.GetComponent<Camera>();
			t = Network.time;
			// Tablets and phones spawn different pooled UI prefabs, but both are renamed to
			// GameScreenUI.
			if(Global.isTablet)
				child = MyPoolManager.Spawn ("GameScreenUI", false, true).gameObject;
			else
				child = MyPoolManager.Spawn ("GameScreenUIPhone", false, true).gameObject;
			child.name = "GameScreenUI";
			uiManager = child.GetComponent<UIManager>();
			child.transform.parent = thisTransform;
			uiManager.Init();
			// Preload is scheduled only after the UI is initialized, because preload reads the
			// HUDRoot under uiManager.
			StartCoroutine(SetStateCoroutine((int)State.STATE_PRELOAD, 0.01f));
			break;
			
		case (int)State.STATE_PRELOAD:	
			t = Network.time;
			child = (GameObject)Instantiate(Resources.Load(commonPrefabPath + "Misc/GameCamera"));
			child.name = "GameCamera";
			child.transform.parent = thisTransform;
			
			gameCamera = child.GetComponent<GameCamera>();
			
			
			// The HUD root must be initialized before gameCamera.Init, which takes it as an
			// argument.
			HUDRoot hudRoot = uiManager.transform.Find("HUDTextCamera/Anchor/HUDRoot").GetComponent<HUDRoot>();
			hudRoot.Init();
			
			child = (GameObject)Instantiate(Resources.Load(commonPrefabPath + "Misc/ScreenShotCamera"));
			child.name = "ScreenShotCamera";
			child.transform.parent = thisTransform;
			// Places the screenshot camera 500 units up and rotates it 90 degrees on X, so it
			// looks straight down.
			child.transform.localPosition = new Vector3(0,500,0);
			child.transform.rotation = Quaternion.Euler(90,0,0);
			gameCamera.Init(hudRoot, thisTransform.Find("MainCamera").gameObject.GetComponent<Camera>(), -512.5f, 512.5f, -384.5f, 384.5f, 100, 384.5f,child.gameObject.GetComponent<Camera>());
			
			child = new GameObject();
			child.name = "Builders";
			builderManager = child.AddComponent<BuilderManager>();
			builderManager.Init();
			// The unit training manager shares the Builders object with the builder manager, and
			// DoUpdate updates both.
			unitTrainingManager = child.AddComponent<UnitTrainingManager>();
			child.transform.parent = thisTransform;
			
			Global.floorType = Floor.BG_Type.LEVEL4;
			// The floor has to exist and be initialized before the path finder, tile map, floor
			// face and object manager are set up, since each of them is given the floor.
			floor = new GameObject("Floor", typeof(Floor)).GetComponent<Floor>();
			floor.transform.parent = thisTransform;
			
			floor.Init(false, 1);
			floor.cameraUseToDetectTouch = thisTransform.Find("MainCamera").gameObject.GetComponent<Camera>();
			floor.SetProperties();

			barrackManager = gameObject.AddComponent<BarrackManager>();

			pathFinder = gameObject.AddComponent<DijkstraFinder>();
			pathFinder.Init(floor);
			// Builds the path finder's wall map, which InitAfterLoadPrefab later passes as
			// floorMapWithWall.
			pathFinder.InitFloorMapWall();

			// Sets up a 40 by 40 tile map over the floor.
			TileMap.GameInit (40, 40, floor);

			child = new GameObject();
			child.name = "BaseStorage";
			baseStorage = child.AddComponent<BaseStorage>();
			child.transform.parent = thisTransform;

			GameObject floorFaceObj = (GameObject)Instantiate(Resources.Load( commonPrefabPath + "Misc/FloorFace") as GameObject);
			floorFaceObj.name = "FloorFace";
			floorFaceObj.transform.parent = thisTransform;
			floorFace = floorFaceObj.GetComponent<FloorFace>();
			floorFace.cameraUseToDetectTouch = thisTransform.Find("MainCamera").gameObject.GetComponent<Camera>();
			floorFace.Init(floor);



			
			child = new GameObject();
			child.name = "CampaignManager";
			campaignManager = child.AddComponent<CampaignManager>();
			
			child.transform.parent = thisTransform;


			AudioManager.Instance.SetMusic();
			// Starts the repeating save; Destroy stops it through StopRepeatSave.
			Manager.gameData.RepeatSave();



			SFSConnector.Self.CheckConnection();
			
			
			child = new GameObject();
			child.name = "GameMusicManager";
			musicManager = child.AddComponent<GameMusicManager>();
			child.transform.parent = thisTransform;
			
			// The notice is skipped while a chapter is running. When it is skipped, defenseObject
			// is kept for a later screen.
			if (defenseObject != null && defenseObject.Length > 0 && !ChapterManager.IsRunning) 
			{
				UIManager.Instance.OpenPopupDefenseNotice(defenseObject);
				defenseObject = null;
			}
					
			barrackManager.Init();

			objectManager = new GameObject("ObjectManager", typeof(ObjectManager)).GetComponent<ObjectManager>();
			
			objectManager.transform.parent = thisTransform;
			// Adds a UIPanel to the object manager, so its children sit under their own NGUI
			// panel.
			objectManager.gameObject.AddComponent<UIPanel>();

			// The holder is parented to the object manager before objectManager.Init runs.
			GameObject borderTileHolder = new GameObject("BorderTilesHolder");
			borderTileHolder.transform.parent = objectManager.transform;
			borderTileHolder.transform.localPosition = Vector3.zero;

			objectManager.Init(floor);

		
			Director.Instance.screenDim.UpdateLoadingText (Localization.instance.Get("LoadingBarText_loadingClanInfo", false));
			break;
			
		case (int)State.STATE_READY:
			break;
			
		case (int)State.STATE_PAUSING:
			break;
			
		case (int)State.STATE_PAUSED:
			break;
			
		case (int)State.STATE_RESUMING:
			break;
			
		case (int)State.STATE_TRANSITION_OUT:
			break;
			
		default:
		break;
		}		
	}
	/// <summary>
	/// Sets the camera to its MaxZ size at once, then starts the coroutine that fades the loading
	/// overlay out.
	/// </summary>
	public void StartFadeInGameScreen()
	{
		fadedIn = true;
		gameCamera.ForceChangeCameraSize(gameCamera.MaxZ);
		StartCoroutine(FinishAnimationCallback());
	}

	/// <summary>
	/// Needs the preload state to be done, because it uses floor, objectManager, pathFinder,
	/// builderManager, unitTrainingManager and baseStorage. It ends by moving the screen to
	/// STATE_READY.
	/// </summary>
	public override void InitAfterLoadPrefab()
	{
		floor.SetObjectManager(objectManager);
		// Objects are written into the base and wall maps before BeforeSearch runs, so path
		// searches see the placed buildings.
		objectManager.AddObjectToFloorMap(pathFinder.GetBaseMap(), pathFinder.floorMapWithWall);

		pathFinder.BeforeSearch ();
		builderManager.SetObjectManager(objectManager);

		child = new GameObject();
		child.name = "ObstacleManager";
		obstacleManager = child.AddComponent<ObstacleManager>();
		child.transform.parent = thisTransform;
		
		obstacleManager.Init();

		
		t = Network.time;
		
		unitTrainingManager.LoadUnitToCamp();
		barrackManager.SubStart ();
		// Capacities are recalculated for all three storage types before the HUD is shown and the
		// full-resource checks run.
		baseStorage.UpdateStorageCapacity (TileObject.Type.GOLD_STORAGE);
		baseStorage.UpdateStorageCapacity (TileObject.Type.ELIXIR_STORAGE);
		baseStorage.UpdateStorageCapacity (TileObject.Type.DARK_ELIXIR_STORAGE);
		uiManager.DisplayUserInfo();
		
		// The chapter manager is optional. Init runs only if a ChapterManager is found among this
		// screen's children.
		chapterManager = this.thisTransform.GetComponentInChildren<ChapterManager>();
		if(chapterManager != null)
		{
			chapterManager.Init();
		}
		
		// For each resource, a storage status is shown when the HUD reports the resource at its
		// maximum and hidden when it is not.
		if(HUDUser.Instance.IsMaxResource(HUDUser.UseResource.GOLD))
        {
            BaseStorage.ShowStoragesStatus(TileObject.Type.GOLD_STORAGE);
        }
        else
        {
            BaseStorage.HideStoragesStatus(TileObject.Type.GOLD_STORAGE);
        }

        if (HUDUser.Instance.IsMaxResource(HUDUser.UseResource.WATER))
        {
            BaseStorage.ShowStoragesStatus(TileObject.Type.ELIXIR_STORAGE);
        }
        else
        {
            BaseStorage.HideStoragesStatus(TileObject.Type.ELIXIR_STORAGE);
        }

        if (HUDUser.Instance.IsMaxResource(HUDUser.UseResource.DARK_WATER))
        {
            BaseStorage.ShowStoragesStatus(TileObject.Type.DARK_ELIXIR_STORAGE);
        }
        else
        {
            BaseStorage.HideStoragesStatus(TileObject.Type.DARK_ELIXIR_STORAGE);
        }

		BaseResourceBuilding.CheckCollectResourceButton();
		floor.PreSortEmptyList();

		Global.isScreenLoaded = true;

		UIManager.Instance.LoginGameService();
		Global.loadPrefabInBackground = false;
		Global.backFromFight = false;

		// A full save is forced when the account does not have a fixed UID or when
		// ObjectManager.forceSaveFull is set.
		if (!AccountManager.isFixedUID || ObjectManager.forceSaveFull)
		{
			Manager.gameData.Save(true);
		}
        Global.delayBetweenInitPrefab = 0;
		// The language passed on is "en" when the current language is "English" and "ar" for any
		// other language.
		MyHelpshift.Instance.SetLanguage(Localization.instance.currentLanguage == "English" ? "en" : "ar");
        StartFadeInGameScreen();
        SetState((int)State.STATE_READY);
	}
		
	private void ImpulseCamera()
	{
		// Moves the current screen's camera toward its MidZ through the loading transition.
		StartCoroutine(LoadingTransition.Instance.ImpulseCamera(Director.Instance.currentScreen.gameCamera.MidZ, 0));
	}
	
	#region Calculate New Building Number
	//Calculate New Building Number
	
	private void CalculateNewBuildingNumbers()
	{
		// Runs only for the player's own village, and only when the stored version is missing or
		// differs from the server build number.
		if(!Global.isViewingOther)
		{
			if (ObjectManager.version == null || ObjectManager.version != ServerConfig.Instance.GetBuildNumber()) 
			{
				Debug.Log ("%%%%%%%%%% " + TownHallLevelReference.GetTotalNewBuildingsNumAfterUpdateGame(HUDUser.Instance.GetTownHallLevel()));

				// Sets the shop notice to one new building only when no count is already pending,
				// the build number is "2.6" and the town hall is level 8 or higher.
				if (UIShop.totalNewBuildingsNum <= 0 && ServerConfig.Instance.GetBuildNumber() == "2.6" && HUDUser.Instance.GetTownHallLevel() >= 8)
				{
					UIShop.totalNewBuildingsNum = 1;
					UIManager.Instance.DisplayShopNoticesNumber();
				}
			}
		}
	}
	
	#endregion
	private void HideClouds()
	{
		uiManager.HideClouds();
	}
	
	#region Hide LoadingPanel
	//Hide LoadingPanel
	
	private void FadeOutToGameScreen(string data)
	{
		Director.Instance.screenDim.HideLoadingPanel();
		Invoke("FadeOutToGameScreenCallback", 1f); 
	}
	
	private void FadeOutToGameScreenCallback()
	{
		// Unsubscribes before fading out, so later screenDim callbacks do not start this fade
		// chain again.
		Director.Instance.screenDim.callbackEvent -= FadeOutToGameScreen;
		Director.Instance.screenDim.FadeOut(0.5f);
	}
	
	#endregion
	
	#region Unload Splash Screen Texture
	//Unload Splash Screen Texture
	
	private void UnloadSplashScreenTexture()
	{
		AtlasManager.Instance.UnloadSplashScreen();
	}
	
	#endregion


	#region Finish Loading Animation
	//Finish Loading Animation
	IEnumerator FinishAnimationCallback()
	{
		
		// Clan info is requested only when AccountManager.clanId is non-empty.
		if(AccountManager.clanId != string.Empty)
		{
			ObjectManager.Instance.clanCastle.ShowClanInfo(-1, false);
		}
		
		InAppBillingAndroid.RequestProductsInfo ();
		StartCoroutine(SendErrorLog());
		
		// Coming from the loading screen takes the longer path. The loading circle fills, a one
		// second wait follows, then a fade-in whose callback hides the loading panel, and the
		// camera impulse starts 1.5 seconds later. Any other previous screen only waits one frame
		// and hides the clouds after 0.2 seconds.
		if (Director.Instance.previousId == (int)Director.DirectorId.LOADING)
		{
			Director.Instance.screenDim.UpdateFullLoadingCircle();
			yield return new WaitForSeconds(1.0f);

				// Subscribed before FadeIn starts, so the callback is already in place when the
				// fade raises callbackEvent.
				Director.Instance.screenDim.callbackEvent += FadeOutToGameScreen;

			Director.Instance.screenDim.FadeIn(0.3f);


			Director.Instance.currentScreen.gameCamera.ForceChangeCameraSize(Director.Instance.currentScreen.gameCamera.MaxZ);	
			Invoke("ImpulseCamera", 1.5f);		
		}
		else
		{
			yield return null;
			
			Invoke("HideClouds", 0.2f);
		}
	}
	
	#endregion
    /// <summary>
    /// Each step checks for null first, so Destroy can run even if the screen never reached
    /// preload. Static state is reset regardless of state.
    /// </summary>
    public override void Destroy()
    {
		if (Manager.gameData != null)
		{
			Manager.gameData.StopRepeatSave();
		}
		
        if (uiManager != null)
        {
            uiManager.Destroy();
        }
		
		if(unitTrainingManager != null)
		{
			unitTrainingManager.Destroy();
		}
		
		if (builderManager != null)
		{
			builderManager.Destroy();
		}
		
        if (floor != null)
        {
			floor.Reset();
        }
		
		if(EditVillageUI.Instance != null)
		{
			EditVillageUI.Reset();
		}
		
		UIInbox.ResetStatic();

        if (objectManager != null)
        {
			// Ends any fight section before the object manager is destroyed.
			objectManager.EndFightSection();
            objectManager.Destroy();
        }
		
		if(gameCamera != null && gameCamera.hudRoot != null)
		{
			gameCamera.hudRoot.Reset();
		}
		ChapterManager.Reset();
    }

	
	//get infomation
	#region Get Information

	public override void RegisterHeroAltar(TileObject altar)
	{
		builderManager.AddHeroAltar(altar);
	}

	#endregion
	#region Change Position
	/// <summary>
	/// Keeps the path finder's floor map in step when an object moves from oldTile to newTile.
	/// </summary>
	public override void ItemToNewPlace(Tile oldTile, Tile newTile, int numTilesOneSideOccupied, TileObject tileObject)
	{
		pathFinder.UpdateFloorMap(oldTile, newTile, numTilesOneSideOccupied, tileObject);
	}
	#endregion

	#region Builder Manager
	/// <summary>
	/// Builders Manager
	/// </summary>
	public override TileObject GetMostFinishBuilding()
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

	public override bool IsFreeBuilder()
	{
		return builderManager.IsFreeBuilder();
	}
	
	public override void RegisterArmyCamp(TileObject armyCamp)
	{
		unitTrainingManager.AddArmyCamp(armyCamp);
	}
	public override void UnregisterArmyCamp(TileObject armyCamp)
	{
		unitTrainingManager.RemoveArmyCamp(armyCamp);
	}
	public override void RegisterClanCastle(TileObject clan)
	{
		builderManager.AddClanCastle(clan);
	}
	#endregion

	#region Unit Training Manager
	/// <summary>
	/// Units Manager
	/// </summary>
	public override int FreeArmyCampSpace()
	{
		return unitTrainingManager.FreeSpace();
	}
	public override int TotalArmyCampSpace()
	{
		return unitTrainingManager.TotalCapacity();
	}
	public override int	OcuppiedArmyCampSpace()
	{
		return unitTrainingManager.CurrentOcuppiedCapacity();
	}

	public override void AddTroop(int unitType, int addIndex, Vector3 initPos, Vector3 addPos, bool isReload, bool isNewUnit= false)
	{
		unitTrainingManager.AddTroop(unitType, addIndex, initPos, addPos, isReload, isNewUnit);
	}

	public override void AddTroopCoroutine(int unitType, Vector3 initPos, Vector3 addPos, bool isReload, bool isNewUnit= false)
	{
		unitTrainingManager.AddTroopCoroutine(unitType, initPos, addPos, isReload, isNewUnit);
	}

	/// <summary>
	/// Does nothing until preload has created the builder manager. The donated unit is placed at
	/// the world position of the floor's top tile.
	/// </summary>
	public override void GetDonateUnit(int unitType, int unitLevel)
	{
		if (builderManager != null)
		{
			builderManager.AddUnitToClan(unitType, unitLevel, floor.TileToWorld(Floor.GetTop()));
		}
	}

	public override void AddSpell(int spellType)
	{
		unitTrainingManager.AddSpell(spellType);
	}
	public override int CurrentNumSpell()
	{
		return unitTrainingManager.CurrentNumSpell();
	}
	public override void DonateUnit(int unitType)
	{
		unitTrainingManager.DonateUnit(unitType);
	}
	/// <summary>
	/// The level change goes to both managers, so units held by either one use the new level.
	/// </summary>
	public override void UnitLevelUp(int unitType, int unitLevel)
	{
		unitTrainingManager.UnitLevelUp(unitType, unitLevel);
		builderManager.UnitLevelUp(unitType, unitLevel);
	}
		
	#endregion

    #region Error Log
    /// <summary>
    /// Sends the log two seconds after the finish animation starts it.
    /// </summary>
    private IEnumerator SendErrorLog()
    {
        yield return new WaitForSeconds(2);
        LogManager.Instance.SendLog();
    }
    #endregion


    #region Pause And Save And Load

    public override void Pause()
    {
        
    }
   

    public override void Save()
    {
        

    }

    public override void Load()
    {
        
        
    }

    #endregion

    #region Item Finish Moving
	//Item Finish Moving
		
	public override void ItemFinishMoving(GameObject gameObj)
	{
		builderManager.ItemFinishMoving(gameObj);
		unitTrainingManager.ItemFinishMoving(gameObj);
    }

    
    
    #endregion

    public override void BuilderNewTarget(TileObject oldBuilding, TileObject newBuilding)
    {
        builderManager.BuilderNewTarget(oldBuilding, newBuilding);
    }
	
}
