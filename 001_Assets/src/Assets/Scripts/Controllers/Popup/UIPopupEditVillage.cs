/*
 * Drives the village layout popup, which keeps three building layouts in static LayoutMap slots
 * numbered 1 to 3, draws each as a flat sprite mesh, and lets the player select, copy, edit or
 * activate one. Init must run first to wire the buttons and load the building sprites; Open then
 * sets up the three LayoutScreenShotScrip widgets and renders their meshes. Copying or activating
 * writes the static slots, sends a serialized LayoutMap to the server, and, when the active layout
 * changes, moves the live TileObjects to the stored tiles. ClosePopup pools the popup but keeps
 * the static slots until Reset.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using VillageLayout;

public class UIPopupEditVillage : MonoBehaviour
{	
	public UIButtonMessage btnClose;	
	public UIButtonMessage btnEditLayout;	
	public UIButtonMessage btnCopyLayout;	
	public UIButtonMessage btnSetActiveLayout;
	public UIButtonMessage btnCancelCopyLayout;
	
	/// <summary>
	/// One widget per layout slot; layout n is always at layouts[n-1], since layout numbers are
	/// 1-based throughout.
	/// </summary>
	public LayoutScreenShotScrip[] layouts;
	
	/// <summary>
	/// The side buttons that AnimateButtons slides in one after another.
	/// </summary>
	public Transform[] buttons;
	
	public GameObject copyLayoutView;
	public GameObject buttonHolder;
	
	/// <summary>
	/// Building sprites from the BuildingsScreenShot bundle; names holds their names at the same
	/// positions, so RenderLayout finds a sprite by its prefab name.
	/// </summary>
	private Sprite[] textures;
	
	public GameObject[] MeshBackground;
	
	private string[] names;
	
	private Building building;
	
	/// <summary>
	/// Per-button stagger and tween length used by AnimateButtons.
	/// </summary>
	private float delaySeconds 	= 0.08f;
	private float animateSeconds 	= 0.15f;
	
	/// <summary>
	/// Static slots for layouts 1 to 3; they outlive the popup and are cleared only by Reset. A
	/// null slot means nothing is stored for that layout.
	/// </summary>
	public static LayoutMap layoutMap1 		= null;
	public static LayoutMap layoutMap2  		= null;
	public static LayoutMap layoutMap3 		= null;
	
	/// <summary>
	/// Screenshots by layout number; SetScreenShot stores layout n at index n-1.
	/// </summary>
	public static Texture2D[] screenShots 	= new Texture2D[3];
	
	private LayoutScreenShotScrip currentLayout;
	
	/// <summary>
	/// True between EventCopyLayout and EventCancelCopyLayout; while set, clicking another layout
	/// makes it the copy target instead of selecting it.
	/// </summary>
	private bool isCopying;
	
	public static UIPopupEditVillage Instance {
		get;
		private set;
	}

	#region ScreenShot
	public static void SetScreenShot(int mLayout, Texture2D texture){
		screenShots[mLayout - 1] = texture;
	}
	#endregion
	
	#region Get Set Data
	public void Init()
	{
		// Must run before Open: it sets Instance and routes each button's message to the named
		// method on this object, which is how the private Event methods get called.
		Instance = this;
		
		btnClose.target = gameObject;		
		btnClose.functionName = "ClosePopup";
		
		btnEditLayout.target = gameObject;	
		btnEditLayout.functionName = "EventEditLayout";
		
		btnCopyLayout.target = gameObject;
		btnCopyLayout.functionName = "EventCopyLayout";
		
		btnSetActiveLayout.target = gameObject;
		btnSetActiveLayout.functionName = "EventSetActiveLayout";
		
		btnCancelCopyLayout.target = gameObject;
		btnCancelCopyLayout.functionName = "EventCancelCopyLayout";
		
		NGUITools.SetActive(copyLayoutView, false);
		
		// The texture is loaded from the bundle only when the shared material has none yet.
		buildingScreenShotMaterial =  Resources.Load("Images/Misc/Materials/BuildingsScreenShot", typeof(Material)) as Material;
		if (buildingScreenShotMaterial.mainTexture == null)
    	{
    		buildingScreenShotMaterial.mainTexture = BundleManager.Load("BuildingsScreenShot", typeof(Texture2D)) as Texture2D;
    	}

    	textures = BundleManager.LoadWithSubAssets("BuildingsScreenShot");
    	
		names = new string[textures.Length];
		
		for(int i=0;i<names.Length;i++){
			names[i] = textures[i].name;
		}
	}
	
	// Recheck layout is active or not.
	private bool IsActiveLayout(int index){
		return index == HUDUser.Instance.layout;
	}
	
	// Render a layout to backgraound mesh.
	private void RenderLayout(int index)
	{
		MeshData meshData = new MeshData();
		
		MinimapManager minimap = MeshBackground[index-1].GetComponent<MinimapManager>();
		
		Dictionary<string, BuildingPosition> layoutData = GetLayoutByIndex(index);
		
		if(layoutData!=null && layoutData.Count > 0){
			
			// Read only when the layout has entries, so the LayoutMap slot for this index is
			// non-null here.
			int[] WallArray = GetWallReferenceByLayoutIndex(index);
			
			// Buildings are appended to the mesh by ascending yPos, and within a row by descending
			// xPos.
			foreach (KeyValuePair<string, BuildingPosition> bPos in layoutData.OrderBy(bPos => bPos.Value.yPos).ThenByDescending(bPos => bPos.Value.xPos)) {
				int level; 
				string buildingPrefabName = String.Empty;
				
				TileObject buildingObj = ObjectManager.Instance.GetBuildingByUID(bPos.Value.uId);
				
				// Skips buildings no longer present in the village and entries whose coordinates
				// are -1.
				if(buildingObj != null && bPos.Value.xPos != -1 && bPos.Value.yPos != -1){
					
					buildingPrefabName = BuildingReference.Get(buildingObj.type, buildingObj.level).prefabName;
					
					// Types 1000 to 1999 keep the bare prefab name; only FlagLanrerix is swapped
					// for a type-specific flag name.
					if ((int)buildingObj.type < 2000 && (int)buildingObj.type >= 1000) {
						if (buildingPrefabName == "FlagLanrerix") {
							buildingPrefabName = FlagLanrerixPrefab.GetFlagPrefabName(buildingObj.type);
						}
					} else {
						// Other types get a level suffix, e.g. prefab X at level 3 becomes X_lvl3;
						// the wall and fixed-sprite cases below may replace it.
						buildingPrefabName += "_lvl" + buildingObj.level;

						if(buildingObj.type == TileObject.Type.WALL){
							string WallPart = String.Empty;
							// For the active layout the wall shape comes from WallManager's live
							// references; for other layouts it comes from the slot's stored wall
							// array, staying _pillar when that array is null.
							if(IsActiveLayout(index)){
								
								int key = WallManager.GetTileIndex(bPos.Value.xPos, bPos.Value.yPos);
								
								// The value picks the suffix: 8 gives _both, 4 _right, 2 _left,
								// and any other value _pillar.
								level = (int)WallManager.references[key].Number;

								if(level == 8){
									WallPart = "_both";
								}else if(level == 4){
									WallPart = "_right";
								}else if(level == 2){
									WallPart = "_left";
								}else{
									WallPart = "_pillar";
								}	
								
								// Pads the level to two digits: level 7 with _left gives
								// lvl07_left, level 12 gives lvl12_left.
								if(buildingObj.level >= 10){
									buildingPrefabName = "lvl" + buildingObj.level + WallPart;
								}else{
									buildingPrefabName = "lvl0" + buildingObj.level + WallPart;
								}
								
							}else{
								WallPart = "_pillar";
								
								if(WallArray != null){
									int key = WallManager.GetTileIndex(bPos.Value.xPos, bPos.Value.yPos);
									
									level = WallArray[key];
									
									if(level == 8){
										WallPart = "_both";
									}else if(level == 4){
										WallPart = "_right";
									}else if(level == 2){
										WallPart = "_left";
									}else{
										 //set to pillar
										WallPart = "_pillar";
									}	
								}
								
								if(buildingObj.level >= 10){
									buildingPrefabName = "lvl" + buildingObj.level + WallPart;
								}else{
									buildingPrefabName = "lvl0" + buildingObj.level + WallPart;
								}
							}	
						}
						
						// These types always use their level 1 sprite whatever their actual level.
						if(buildingObj.type == TileObject.Type.BUILDERS_HUT || buildingObj.type == TileObject.Type.BARBARIAN_KING_ALTAR || buildingObj.type == TileObject.Type.ARCHER_QUEEN_ALTAR) {
							buildingPrefabName = BuildingReference.Get(buildingObj.type, buildingObj.level).prefabName + "_lvl1";
						}
						
						if(buildingObj.type == TileObject.Type.AIR_BOMB || buildingObj.type == TileObject.Type.SEEKING_AIR_MINE) {
							buildingPrefabName = BuildingReference.Get(buildingObj.type, buildingObj.level).prefabName + "_lvl1";
						}
					}
				
					// A prefab name with no matching sprite falls back to the first sprite.
					int index_ =  Array.IndexOf(names, buildingPrefabName);
				   
				    Sprite texture;
				    if(index_ != -1){
				    	texture = textures[index_];
				    }else{
				    	texture = textures[0];
				    }
					
					// The building field is reused for each entry; its quad is appended to
					// meshData at the footprint centre.
					building = new Building(texture);
					
					Vector3 centerPos = GetCenterPos(bPos.Value);
					meshData = building.Buildingdata(centerPos.x, centerPos.z, 2, meshData);
			}
		  }
			minimap.RenderMesh(meshData);
		}
	}
	
	private void ClearLayout(int index){
			MinimapManager minimap = MeshBackground[index-1].GetComponent<MinimapManager>();
			minimap.ClearMesh();
	}
	
	/// <summary>
	/// Midpoint of the world positions of the footprint's first and last tiles; a 3-tile building
	/// at (10,4) averages tiles (10,4) and (12,6).
	/// </summary>
	private Vector3 GetCenterPos(BuildingPosition building){
		return (Floor.Instance.TileToWorld(building.xPos, building.yPos, 0) + Floor.Instance.TileToWorld(building.xPos+building.numbTiles-1, building.yPos+building.numbTiles-1, 0))*0.5f;
	}
	
	public void Open()
	{
		// Drops any current selection, counts the objects movable in edit mode, initialises the
		// active layout's widget and then the two others with their empty and obstacle flags,
		// shows the popup and renders each layout whose level requirement is met.
		if(ObjectManager.Instance.currentObject != null)
		{
			ObjectManager.Instance.currentObject.HideNameAndRangerCircleImmediate();
			ObjectManager.Instance.currentObject.UnSelect();
			ObjectManager.Instance.currentObject = null;
		}
		
		int numbMoveableBuilding = 0;
		
		TileObject tileObj;
		
		for(int ti = 0; ti < ObjectManager.Instance.tileObjects.Count; ti++)
		{
			tileObj = ObjectManager.Instance.tileObjects[ti];
			if (tileObj.CanMoveInEditMode())
			{
				numbMoveableBuilding++;
			}
		}
		
		//------active layout---------//
		layouts[HUDUser.Instance.layout-1].Init(this, true, false, HUDUser.Instance.layout, numbMoveableBuilding, false);
		
		//Start check in loop for other layouts
		Dictionary<string, BuildingPosition> tempLayoutData = null;
		
		// Inactive layouts are checked for obstacles on the current floor; an empty one is never
		// flagged.
		for(int li = 1; li <= 3; li++){
			if(li != HUDUser.Instance.layout){
				bool hasBuildingBlockedByObstacle = false;
				tempLayoutData = GetLayoutByIndex(li);
				if(tempLayoutData!=null && tempLayoutData.Count > 0){
					hasBuildingBlockedByObstacle = LoadLayoutFromString(li, tempLayoutData);
				}
				
				layouts[li-1].Init(this, HUDUser.Instance.layout == li, tempLayoutData == null || tempLayoutData.Count == 0, li, numbMoveableBuilding, hasBuildingBlockedByObstacle);
			}		
		}
		
		NGUITools.SetActive(gameObject, true);
		
		AnimateButtons();
		
		currentLayout = layouts[HUDUser.Instance.layout-1];
		CheckCurrentLayoutFunctions();
		
		UIManager.Instance.DisableUI();
		
		for(int li = 1; li <= 3; li++){
			if(layouts[li-1].PassLevelRequired()){
				//Render Layout Backgraound Mesh
				RenderLayout(li);
			}
		}
	}
	
	// Return Active Layout Config
	public static Dictionary<string, BuildingPosition> GetActiveLayout(){
		// Same lookup as GetLayoutByIndex, using HUDUser's current layout; null for an empty slot
		// or a layout number outside 1 to 3.
		if(HUDUser.Instance.layout == 1){
			return layoutMap1 != null?layoutMap1.layoutMap:null;
		}else if(HUDUser.Instance.layout == 2){
			return layoutMap2 != null?layoutMap2.layoutMap:null;
		}else if(HUDUser.Instance.layout == 3){
			return layoutMap3 != null?layoutMap3.layoutMap:null;
		}
		return null;
	}
	
	// Return layout Config by index
	public static Dictionary<string, BuildingPosition> GetLayoutByIndex(int mIndex){
		if(mIndex == 1){
			return layoutMap1 != null?layoutMap1.layoutMap:null;
		}else if(mIndex == 2){
			return layoutMap2 != null?layoutMap2.layoutMap:null;
		}else if(mIndex == 3){
			return layoutMap3 != null?layoutMap3.layoutMap:null;
		}
		return null;
	}
	
	// Return LayoutMap object
	public static LayoutMap GetLayoutMapByIndex(int mIndex){
		if(mIndex == 1){
			return layoutMap1;
		}else if(mIndex == 2){
			return layoutMap2;
		}else if(mIndex == 3){
			return layoutMap3;
		}
		return null;
	}
	
	// Return wall reference of layout Config
	public static int[] GetWallReferenceByLayoutIndex(int mIndex){
		// Reads the slot's walls directly, so the slot for mIndex must already hold a LayoutMap;
		// other numbers return null.
		if(mIndex == 1){
			return layoutMap1.walls;
		}else if(mIndex == 2){
			return layoutMap2.walls;
		}else if(mIndex == 3){
			return layoutMap3.walls;
		}
		return null;
	}
	
	// Set wall reference by layout Config index
	public static void SetWallReferenceByLayoutIndex(int mIndex, int[] wallReference){
		// The slot must already exist; a number outside 1 to 3 changes nothing.
		if(mIndex == 1){
			layoutMap1.walls = wallReference;
		}else if(mIndex == 2){
			layoutMap2.walls = wallReference;
		}else if(mIndex == 3){
			layoutMap3.walls = wallReference;
		}
	}
	
	// Set LayoutMap by index
	public static void SetLayoutByIndex(int mIndex, Dictionary<string, BuildingPosition> mLayoutData, int[] wallReference){
		// Creates the slot on first use and stamps index and updatedAt only then; each call stores
		// wallReference as given and a new dictionary built from mLayoutData, so later changes to
		// the caller's dictionary do not reach the slot.
		if(mIndex == 1){
			if(layoutMap1 == null){
				layoutMap1 = new LayoutMap();
				layoutMap1.index = mIndex;
				layoutMap1.updatedAt = Utils.UTCNowMilliseconds();
			}
			layoutMap1.walls 		= wallReference;
			layoutMap1.layoutMap 	= new Dictionary<string, BuildingPosition>(mLayoutData);
		}
		if(mIndex == 2){
			if(layoutMap2 == null){
				layoutMap2 = new LayoutMap();
				layoutMap2.index = mIndex;
				layoutMap2.updatedAt = Utils.UTCNowMilliseconds();
			}
			layoutMap2.walls 		= wallReference;
			layoutMap2.layoutMap 	= new Dictionary<string, BuildingPosition>(mLayoutData);
		}
		if(mIndex == 3){
			if(layoutMap3 == null){
				layoutMap3 = new LayoutMap();
				layoutMap3.index = mIndex;
				layoutMap3.updatedAt = Utils.UTCNowMilliseconds();
			}
			layoutMap3.walls 		= wallReference;
			layoutMap3.layoutMap 	= new Dictionary<string, BuildingPosition>(mLayoutData);
		}
	}
	
	// Set LayoutMap by index
	public static void SetLayoutMapByIndex(int mIndex, byte[] mLayoutData){
		LayoutMap temp = ProtoVillageLayoutLoader.deserializeProtoObject<LayoutMap>(mLayoutData);
		// Replaces the whole slot with the LayoutMap decoded from the bytes.
		if(mIndex == 1){
			layoutMap1 = ProtoVillageLayoutLoader.deserializeProtoObject<LayoutMap>(mLayoutData);
		}
		if(mIndex == 2){
			layoutMap2 = ProtoVillageLayoutLoader.deserializeProtoObject<LayoutMap>(mLayoutData);
		}
		if(mIndex == 3){
			layoutMap3 = ProtoVillageLayoutLoader.deserializeProtoObject<LayoutMap>(mLayoutData);
		}
	}
	#endregion
	
	#region Layout Data
	// Check a layout is obstacle or not
	private bool LoadLayoutFromString(int layoutIndex, Dictionary<string, BuildingPosition> tempLayoutMap){
		// True if any entry's footprint covers an obstacle tile on the current floor.
		bool hasBuildingBlockedByObstacle = false;
		
		foreach (KeyValuePair<string, BuildingPosition> bPos in tempLayoutMap) {
			if(Director.Instance.currentScreen.floor.IsObstacleTile(bPos.Value.xPos,bPos.Value.yPos, bPos.Value.numbTiles)){
				hasBuildingBlockedByObstacle = true;
			}
		}
		
		return hasBuildingBlockedByObstacle;
	}
	
	public void SetSelectedLayout(LayoutScreenShotScrip selectLayout){
		
		// Clicking the current layout does nothing. In copy mode the clicked layout becomes the
		// target for copying currentLayout; otherwise it becomes current, every other widget is
		// deselected, and the side buttons replay their animation and refresh their enabled look.
		if(currentLayout == selectLayout){
			return;
		}
		
		if(isCopying){
			//copy
			ShowPopupConfirmCopyLayout(currentLayout, selectLayout);
			
		}else{
			for(int lstIndex=0;lstIndex<layouts.Length;lstIndex++){
				if(layouts[lstIndex] == selectLayout){
					layouts[lstIndex].SetSelected();
					
					AnimateButtons();
					
					currentLayout = layouts[lstIndex];
					CheckCurrentLayoutFunctions();
				}else{
					layouts[lstIndex].SetDeselected();
				}
			}
		}
	}
	
	public void DoCopyLayout(LayoutScreenShotScrip fromLayout, LayoutScreenShotScrip toLayout){
		// Copies the source slot's map and walls into the target slot, sends the target slot to
		// the server, moves live buildings if the target is the active layout, redraws the
		// target's mesh, leaves copy mode and re-initialises the target widget with the source's
		// empty, movable-count and obstacle flags.
		SetLayoutByIndex(toLayout.index, GetLayoutByIndex(fromLayout.index), GetWallReferenceByLayoutIndex(fromLayout.index));
		
		//Save layout config to server
		LayoutMap layoutMap = new LayoutMap();
		// The LayoutMap sent to the server is built from the slot just written, stamped with the
		// current time.
		layoutMap.layoutMap = GetLayoutByIndex(toLayout.index);
		layoutMap.index = toLayout.index;
		layoutMap.updatedAt = Utils.UTCNowMilliseconds();
		layoutMap.walls = GetWallReferenceByLayoutIndex(toLayout.index);
		
		SFSConnector.Self.SaveLayouts(
			UIManager.Instance.gameObject, 
			toLayout.index, 
			ProtoVillageLayoutLoader.serializeProtoObject<LayoutMap>(layoutMap), 
			"SaveLayoutCallbackSuccess", 
			"SaveLayoutCallbackError");
		
		//Set layout active
		if(toLayout.IsActiveLayout()){
			// Only the active layout drives where buildings stand in the village.
			SetBuildingsByActiveLayout(toLayout.index, GetLayoutByIndex(toLayout.index));
		}
		
		//Render Backgraound Mesh
		RenderLayout(toLayout.index);
		
		EventCancelCopyLayout();
		
		toLayout.Init(this, false, fromLayout.isEmpty, toLayout.index, fromLayout.numbMoveableBuilding,fromLayout.hasBuildingBlockedByObstacle);
	}
	
	private void CopyScreenShot(int fromLayoutIndex, int toLayoutIndex){
		// The target entry then refers to the same Texture2D as the source.
		screenShots[toLayoutIndex - 1] = screenShots[fromLayoutIndex - 1];
	}
	
	#endregion
	
	#region Confirm popup
	private void ShowPopupConfirmCopyLayout(LayoutScreenShotScrip fromLayout, LayoutScreenShotScrip toLayout){
		// An empty target is copied at once without confirmation. Replacing the active layout
		// needs a source that CanSetActive; otherwise a red fly text may give the reason and
		// nothing is copied. Any other target opens a REPLACE_LAYOUT confirmation carrying both
		// widgets.
		if(toLayout.isEmpty){
			DoCopyLayout(fromLayout, toLayout);
			return;
		}
		
		if(toLayout.IsActiveLayout()){
			if(fromLayout.CanSetActive()){
				UIPopup.Instance.SetContent(UIPopup.PopupType.REPLACE_LAYOUT, null, new object[]{fromLayout, toLayout});
			}else{
				if(fromLayout.notAllBuildingPlaced){
					HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("PopupEditLayout_Layout_Need_Finished"), Color.red, 0f, 3f, false, 1f, 0f, 0.5f, 0f, true);
				}else if(fromLayout.hasBuildingBlockedByObstacle){
					HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("PopupEditLayout_Obstacle_Need_Clear"), Color.red, 0f, 3f, false, 1f, 0f, 0.5f, 0f, true);		
				}
			}
		}else{
			UIPopup.Instance.SetContent(UIPopup.PopupType.REPLACE_LAYOUT, null, new object[]{fromLayout, toLayout});
		}
	}
	#endregion
	
	#region Right Button
	private void CheckCurrentLayoutFunctions(){
		// Set-active looks enabled only for a non-active layout that CanSetActive; copy only for a
		// non-empty layout once the town hall level allows more than one layout.
		if(currentLayout.CanSetActive() && !currentLayout.IsActiveLayout()){
			GrayScale.SetNormal(btnSetActiveLayout.gameObject);
		}else{
			GrayScale.SetGrayScale(btnSetActiveLayout.gameObject);
		}
		
		if(!currentLayout.isEmpty && CanHaveThanOneLayout()){
			GrayScale.SetNormal(btnCopyLayout.gameObject);
		}else{
			GrayScale.SetGrayScale(btnCopyLayout.gameObject);
		}
	}
	
	private void EventEditLayout(){
		// Only deactivates the popup, keeping its widgets and currentLayout for a later ShowPopup
		// call.
		HidePopup();
		UIManager.Instance.ShowEditVillageMode(currentLayout.index);
	}
	
	private bool CanHaveThanOneLayout() {
		// The threshold is entry 1 of LAYOUT_OPEN_BY_TOWN_HALL_LEVEL.
		return HUDUser.Instance.GetTownHallLevel() >= GameConstants.LAYOUT_OPEN_BY_TOWN_HALL_LEVEL[1];
	}
	
	private void EventCopyLayout() {
		if(!CanHaveThanOneLayout()) {
			return;
		}
		
		if(currentLayout.isEmpty){
			HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("PopupEditLayout_Cant_Copy_Empty_Layout"), Color.red, 0f, 3f, false, 1f, 0f, 0.5f, 0f, true);
		}else{
			// Marks the current layout as the copy source and every other widget as a target, then
			// swaps the button row for the copy view.
			isCopying = true;
			
			currentLayout.SetMainCopyLayout();
			for(int lstIndex=0;lstIndex<layouts.Length;lstIndex++){
				if(layouts[lstIndex] != currentLayout)
					layouts[lstIndex].SetTargetCopyLayout();
			}
			
			NGUITools.SetActive(copyLayoutView, true);
			NGUITools.SetActive(buttonHolder, false);
		}
	}
	
	private void EventCancelCopyLayout() {
		// Leaves copy mode, brings back the button row with its animation and tells each widget
		// whether it was the copy source.
		isCopying = false;
		
		NGUITools.SetActive(buttonHolder, true);
		AnimateButtons();
		NGUITools.SetActive(copyLayoutView, false);
		
		for(int lstIndex=0;lstIndex<layouts.Length;lstIndex++){
			layouts[lstIndex].StopCopyAction(layouts[lstIndex] == currentLayout);
		}
	}
	
	private void EventSetActiveLayout() {
		// Activation first sends the currently active layout's map to the server, then moves
		// buildings to the chosen layout, lets every widget refresh its active state and updates
		// the buttons.
		if(currentLayout.IsActiveLayout()){
			HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("PopupEditLayout_Layout_Already_In_Use"), Color.red, 0f, 3f, false, 1f, 0f, 0.5f, 0f, true);
		}else if(currentLayout.CanSetActive()){
			for(int lstIndex=0;lstIndex<layouts.Length;lstIndex++){
				if(layouts[lstIndex].IsActiveLayout()){
					//Save layout config to server
					LayoutMap layoutMap = new LayoutMap();
					layoutMap.layoutMap = GetActiveLayout();
					layoutMap.index = layouts[lstIndex].index;
					layoutMap.updatedAt = Utils.UTCNowMilliseconds();
					
					SFSConnector.Self.SaveLayouts(
						UIManager.Instance.gameObject, 
						layouts[lstIndex].index, 
						ProtoVillageLayoutLoader.serializeProtoObject<LayoutMap>(layoutMap), 
						"SaveLayoutCallbackSuccess", 
						"SaveLayoutCallbackError");
				}
			}
			
			SetBuildingsByActiveLayout(currentLayout.index, GetLayoutByIndex(currentLayout.index));
			
			for(int lstIndex=0;lstIndex<layouts.Length;lstIndex++){
				layouts[lstIndex].SetActive();
			}
			
			CheckCurrentLayoutFunctions();
		}else{
			HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("PopupEditLayout_Layout_Need_Finished"), Color.red, 0f, 3f, false, 1f, 0f, 0.5f, 0f, true);
		}
	}
	
	private void SetBuildingsByActiveLayout(int activeIndex, Dictionary<string, BuildingPosition> newLayout){
		// Switches HUDUser to activeIndex and moves each edit-movable object listed in newLayout
		// to its stored tile. Path blocks, wall state and the floor map are cleared first, and
		// surround blocks are recomputed once after all moves. Objects missing from newLayout keep
		// their positions.
		HUDUser.Instance.SetLayout(activeIndex);
		
		ObjectManager.Instance.RemoveAllBlockPath();
		
		WallManager.ResetInEditMode();
		
		BuildingPosition updatedBuilding;
		TileObject tileObj;
		bool isChanged = false;
		
		EditVillageUI.ClearFloorMapToEmpty();
		for(int ti = 0; ti < ObjectManager.Instance.tileObjects.Count; ti++)
		{
			tileObj = ObjectManager.Instance.tileObjects[ti];
			if(tileObj.CanMoveInEditMode() && newLayout.ContainsKey(tileObj.uId)){
				updatedBuilding = newLayout[tileObj.uId];
				
				//Update new start pos
				if(updatedBuilding.xPos!=tileObj.startTile.xPos || updatedBuilding.yPos!=tileObj.startTile.yPos){
					isChanged = true;
				}else{
					isChanged = false;
				}
				
				tileObj.SetStartTileEditMode(new Tile(updatedBuilding.xPos,updatedBuilding.yPos));
				tileObj.SetState(TileObject.State.PLACED);
				
				if (tileObj.IsContainUnitBuilding() || tileObj.IsInConstruction || tileObj.IsTownHall())
				{
					// Update new position caused by upgrade
					if (isChanged) {
						tileObj.ReupdatePositionForUnit();
					}
				}
				
				tileObj.ResetToDefaultLayoutInEditMode();
			}
		}
		
		ObjectManager.Instance.CalculateSurroundBlocks();
		tileObj = null;
		updatedBuilding = null;
	}
	#endregion
	
	#region OpenClose
	public void ShowPopup(int targetLayoutIndex, bool isEmpty){
		// Return path after editing layout targetLayoutIndex: an empty result marks the widget
		// empty and clears its mesh; otherwise the mesh is redrawn and the widget reloads its data
		// once the popup is active.
		UIManager.Instance.DisableFloorCamera();
		
		layouts[targetLayoutIndex-1].isEmpty = isEmpty;
		
		if(!isEmpty){
			//Render Backgraound Mesh
			RenderLayout(targetLayoutIndex);
		}else if(isEmpty){
			layouts[targetLayoutIndex-1].SetEmpty();
			
			ClearLayout(targetLayoutIndex);
		}
		
		NGUITools.SetActive(gameObject, true);
		
		if(!isEmpty){
			layouts[targetLayoutIndex-1].SetupDataAfterEditLayout();
		}
		
		CheckCurrentLayoutFunctions();
	}
	public void ShowPopup(){
		// Reshows the popup without touching any layout.
		UIManager.Instance.DisableFloorCamera();
		
		NGUITools.SetActive(gameObject, true);
	}
	
	private void HidePopup(){
		NGUITools.SetActive(gameObject, false);
	}
	
	public void ClosePopup(){
		// Takes every movable object and every obstacle under construction out of edit mode,
		// restores the HUD, destroys the layout widgets, clears Instance and UIManager's
		// reference, and despawns the popup to the pool. The static layout slots are kept.
		isCopying = false;
		Global.isTakingScreenhot = false;
		
		TileObject tileObj;
		
		for(int ti = 0; ti < ObjectManager.Instance.tileObjects.Count; ti++)
		{
			tileObj = ObjectManager.Instance.tileObjects[ti];
			if (tileObj.CanMoveInEditMode() || (tileObj.IsObstacle() && tileObj.IsInConstruction))
			{
				tileObj.ExitEditMode();
			}
		}
		
		NGUITools.SetActive(buttonHolder, true);
		NGUITools.SetActive(copyLayoutView, false);
		
		HUDUser.Instance.DisplayFinalGold();
		
		UIPopup.Instance.CloseAll();
		
		currentLayout = null;
		for(int lstIndex=0;lstIndex<layouts.Length;lstIndex++){
			layouts[lstIndex].Destroy();
		}
		
		UIManager.Instance.popupEditVillage = null;
		Instance = null;
		
		UIManager.Instance.HidePopup();
		HUDRoot.Instance.ShowAll();
		MyPoolManager.Despawn(transform);
	}
	#endregion
	#region Animation
	private void AnimateButtons(){
		// Drops each button 230 units and tweens it back to local y 0 with an ease-out-back;
		// button i starts after 0.08*(i+1) seconds, so the first three start at 0.08, 0.16 and
		// 0.24 seconds, each taking 0.15. Cancelling first keeps an earlier tween from competing
		// with the new one.
		for(int i=0;i<buttons.Length;i++){
			LeanTween.cancel(buttons[i].gameObject);
			Utils.AddToLocalPositionY(buttons[i], -230);
			LeanTween.moveLocal(buttons[i].gameObject, new Vector3(buttons[i].localPosition.x, 0, 0), animateSeconds).setEase(LeanTweenType.easeOutBack).setDelay(delaySeconds * (i+1));
		}
	}
	#endregion
	
	#region Material
	/// <summary>
	/// Shared material for building sprites; Init fills its texture when it has none.
	/// </summary>
	private Material buildingScreenShotMaterial;
	#endregion
	
	#region Clear
	public static void Reset() {
		// Empties all three static slots and starts a new, empty screenshot array.
		layoutMap1 	= null;
		layoutMap2 	= null;
		layoutMap3 	= null;
		screenShots = new Texture2D[3];
	}
	#endregion
}
