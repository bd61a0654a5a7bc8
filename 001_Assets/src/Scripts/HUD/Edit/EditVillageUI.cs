/*
 * Runs the village-layout editing screen. Open loads a saved layout by index and handles each
 * building that can move in edit mode: it either places the building at its stored tile or parks
 * it in a grid of holders, then pads the grid with empty holders. MoveBuilding takes a building
 * out of a holder. Update then follows the single active touch and snaps that building onto the
 * floor, committing it when touches stop or become multiple. The unplaced and movable counters,
 * the holder list and the selected building are shared by these methods and set the greyed state
 * of the Remove All and Save buttons. Save and Cancel both end in Close; Init must run first,
 * since it loads the holder prefab and wires the buttons.
 */
using UnityEngine;
using System.Collections.Generic;

public class EditVillageUI: MonoBehaviour
{
    /// <summary>
    /// Assigned in Init, so other scripts can reach this screen once Init has run.
    /// </summary>
    public static EditVillageUI Instance { get; private set;}

    #region UI Input
    /// <summary>
    /// Target and function name are set in Init, so NGUI calls the private EventSave, EventCancel,
    /// EventRemoveAll and EventSetEraseMode by name through a message.
    /// </summary>
    public UIButtonMessage btnSave;
    /// <summary>
    /// Switched between the "BtnSave" and "EditVillageUI_BtnFinishLater" keys, depending on whether
    /// buildings are still waiting in holders.
    /// </summary>
    public UILocalize btnSaveLocalize;
    public UIButtonMessage btnCancel;
    public UIButtonMessage btnRemoveAll;
    public UIButtonMessage btnEraseMode;
    public UILabel eraseModeLabel;
    /// <summary>
    /// Shown only while erase mode is on; SetEraseMode keeps it in step with the label.
    /// </summary>
    public GameObject btnEraseModeActive;

    /// <summary>
    /// Parent of every holder. Its pivot is Left when there are more holders than visible slots (so
    /// the row scrolls) and Center otherwise.
    /// </summary>
    public UIGrid buildingGrid;
    /// <summary>
    /// Re-initialised each time the grid pivot switches to Left.
    /// </summary>
    public UIAnchor buildingGridAnchor;
    public UIScrollView buildingScrollView;
    public UIWidget backgroundWidget;
    /// <summary>
    /// Shown while at least one building sits in a holder and hidden once all holders are empty.
    /// </summary>
    public GameObject dragInstruction;

    
    /// <summary>
    /// True from MoveBuilding until Update sees a touch count other than one.
    /// </summary>
    [HideInInspector]
    public bool isDraggingBuilding;
    
    /// <summary>
    /// Cleared by UnselectObject.
    /// </summary>
    [HideInInspector]
    public bool shouldRemoveDraggingObject;
        
    /// <summary>
    /// False while a building taken from a holder has not been put down; Update keeps running for
    /// it even after the drag itself ends.
    /// </summary>
    [HideInInspector]
    public bool currentObjectPlaced = true;

    /// <summary>
    /// Written only through SetEraseMode here, which also updates the erase label and marker.
    /// </summary>
    [HideInInspector]
    public bool isEraseMode = false;
    #endregion
    
    #region private data
    /// <summary>
    /// Scratch references reused across methods to avoid new locals; Close nulls them.
    /// </summary>
    private Transform tempTrans;
         
    private BuildingHolderScript tempBuildingHolderScript;
    
    /// <summary>
    /// Holder prefab loaded in Init and instantiated whenever the grid needs another slot.
    /// </summary>
    private GameObject temBuildingHolderPrefab;

    private TileObject tempBuilding;
    
    /// <summary>
    /// Number of holder slots that fit in the visible panel, recomputed in Open as floor(panel
    /// width / itemWidth), e.g. 800 / 90 = 8.88 gives 8. Above this count the grid scrolls
    /// left-aligned, and emptied holders are destroyed rather than kept.
    /// </summary>
    private int maxEmptyItem = 8;
       
    /// <summary>
    /// Width of one holder slot in panel units, used only for the maxEmptyItem division.
    /// </summary>
    private int itemWidth = 90;
    
    /// <summary>
    /// Within this class, set on the first building added to a holder and cleared only in
    /// RemoveFromBuildingList once every holder is empty; while set, the active layout cannot be
    /// saved.
    /// </summary>
    private bool isFinishLater = false;
    
    /// <summary>
    /// Compared with HUDUser.Instance.layout to tell whether the layout being edited is the active
    /// one.
    /// </summary>
    private int layoutIndex = 0;
    
    /// <summary>
    /// Holder scripts in the order they were added, including empty padding holders.
    /// </summary>
    private List<BuildingHolderScript> listBuildings = new List<BuildingHolderScript>();

    /// <summary>
    /// Set once the user changes anything. It decides whether Save and Cancel ask for confirmation
    /// first, and whether SaveLayout sends the layout through SFSConnector.
    /// </summary>
    private bool shouldDisplayCancelPopup = false;

    /// <summary>
    /// Created in each Open and destroyed in Close.
    /// </summary>
    private EditingWallManager editingWallManager = null;
    
    /// <summary>
    /// Number of buildings that pass CanMoveInEditMode, counted in SetUpBuildingsByLayout; Open and
    /// Close reset it to zero.
    /// </summary>
    private int moveableBuildingCount = 0;

    /// <summary>
    /// Number of buildings waiting in holders. AddBuildingToList adds one, MoveBuilding takes one
    /// off, and equality with moveableBuildingCount means nothing is left on the floor.
    /// </summary>
    private int currentUnplaceBuilding = 0;
    
    /// <summary>
    /// Caches the Remove All grey state so the grayscale call runs only when the state changes.
    /// </summary>
    private bool grayScaledRemoveAll = false;

    /// <summary>
    /// Caches the Save grey state, for the same reason.
    /// </summary>
    private bool grayScaleSaveButton = false;

    /// <summary>
    /// Building taken out of a holder that is being dragged or is waiting to be placed; null when
    /// nothing is in hand.
    /// </summary>
    private TileObject selectedBuilding;

    private BuildingHolderScript selectedBuildingHolder;

    /// <summary>
    /// Screen camera captured in MoveBuilding and used by Update to turn touch positions into world
    /// points.
    /// </summary>
    private Camera cam;

    private Vector3 currentDraggingPosition;

    /// <summary>
    /// Last tile computed from the touch; the invalid-position branch of Update compares against it
    /// after the finger lifts.
    /// </summary>
    private Tile currentDraggingTile;

    private int currentFingerId = -1;    
    
    /// <summary>
    /// Building positions keyed by building uId. Open loads it for the chosen layout, and
    /// SaveLayout clears and refills it from the floor.
    /// </summary>
    private Dictionary<string, VillageLayout.BuildingPosition> layoutMap = 
                new Dictionary<string, VillageLayout.BuildingPosition>();
    #endregion

    #region Properties
    /// <summary>
    /// Public access to the flag that decides whether Save and Cancel go through a confirmation
    /// popup.
    /// </summary>
    public bool ShouldDisplayCancelPopup
    {
        get 
        {
            return shouldDisplayCancelPopup;
        }
        set 
        {
            shouldDisplayCancelPopup = value;
        }
    }
    #endregion
    
    #region Init
    /// <summary>
    /// Must run before Open, because Open and AddBuildingToList instantiate the prefab loaded here.
    /// Clearing the list drops any stale holder references.
    /// </summary>
    public void Init()
    {
        Instance = this;
        // Resources.Load returns null for a missing path, and the as-cast also yields null for a
        // non-GameObject.
        temBuildingHolderPrefab = Resources.Load("Prefabs/Screens/UI/EditVillageUI/BuildingHolder") as GameObject;
            
        btnSave.target = this.gameObject;
        btnSave.functionName = "EventSave";
        
        btnCancel.target = this.gameObject;
        btnCancel.functionName = "EventCancel";
        
        btnRemoveAll.target = this.gameObject;
        btnRemoveAll.functionName = "EventRemoveAll";
        
        btnEraseMode.target = this.gameObject;
        btnEraseMode.functionName = "EventSetEraseMode";
        
        listBuildings.Clear();
    }

    public void Open(int layoutIndex)
    {
        // Switches the shared materials to the transparent shader type before any building is laid
        // out.
        Manager.materialManager.ChangeShader(MaterialManager.ShaderType.TRANSPARENT);
        
        shouldDisplayCancelPopup = false;

        SetEraseMode(false);
        
        // Both counters start at zero because SetUpBuildingsByLayout and AddBuildingToList count
        // up from them during this call.
        moveableBuildingCount = 0;
        
        currentUnplaceBuilding = 0;
        
        this.layoutIndex = layoutIndex;
        
        layoutMap = UIPopupEditVillage.GetLayoutByIndex(this.layoutIndex);
        
        // A layout with no saved map becomes an empty map, so every movable building is then sent
        // to a holder.
        if (layoutMap == null)
        {
            layoutMap = new Dictionary<string, VillageLayout.BuildingPosition>();
        }
        
        // Any building selected in normal mode is unselected before the floor is rearranged.
        if (ObjectManager.Instance.currentObject != null)
        {
            ObjectManager.Instance.currentObject.UnSelect(isForce: false, isInEditMode: true);
            ObjectManager.Instance.currentObject = null;
        }
        
        UIObjectInfo.Instance.InitForEditMode();
        
        UIObjectInfo.Instance.HideAll();

        UIManager.Instance.EnableChatPanel();
                
        //set up position
        backgroundWidget.ResetAndUpdateAnchors();
        // Anchors are refreshed before the panel width is read, so maxEmptyItem reflects the
        // current screen size.
        buildingScrollView.panel.ResetAndUpdateAnchors();
        maxEmptyItem = Mathf.FloorToInt(buildingScrollView.panel.width/itemWidth);
        
        Global.isEditMode = true;
        
        // Places or parks every movable building. Each parked one goes through AddBuildingToList
        // with isInit, which fills holders and the counters without repositioning the grid.
        SetUpBuildingsByLayout();

        // At this point the grid children are only the holders created by SetUpBuildingsByLayout.
        int numHolder = buildingGrid.GetChildList().Count;
        
        if (currentUnplaceBuilding == 0)
        {
            ShowHideDragInstruction(false);
        }
        else
        {
            ShowHideDragInstruction(true);
        }
        
        // Pads the row to a full set of visible slots, e.g. maxEmptyItem 8 with 3 filled holders
        // adds 5 empty ones.
        if (numHolder < maxEmptyItem)
        {
            numHolder = maxEmptyItem - numHolder;
            for (int i = 0; i < numHolder; i++)
            {
                tempTrans = NGUITools.AddChild(buildingGrid.gameObject, temBuildingHolderPrefab).transform;
                tempBuildingHolderScript = tempTrans.GetComponent<BuildingHolderScript>();
                tempBuildingHolderScript.InitEmpty();
                listBuildings.Add(tempBuildingHolderScript);
            }
        }
        
        // Only possible when there are more distinct holders than visible slots; the grid then
        // switches to Left so it can scroll.
        if (listBuildings.Count > maxEmptyItem)
        {
            buildingGrid.pivot = UIWidget.Pivot.Left;
            buildingGrid.Reposition();
            buildingGridAnchor.Init();
        }
        else
        {
            buildingGrid.pivot = UIWidget.Pivot.Center;
            buildingGrid.Reposition();
        }

        // Runs after Reposition, so each holder caches its final laid-out position.
        UpdateGridChildCachePos();
        
        //Temporary Hide  - editting hide
        HideObjectsForEditLayout();
        
        NGUITools.SetActive(btnEraseModeActive, false);

        // A fresh GameObject carrying an EditingWallManager is created on every Open; Close
        // destroys it.
        editingWallManager = new GameObject("EditingWallManager", typeof(EditingWallManager)).GetComponent<EditingWallManager>();
        editingWallManager.Init();

        Global.delayBetweenInitPrefab = 0; //disable delay mechanism
        
        ObjectManager.Instance.HighLightBlockPaths();
        
    }
    
    /// <summary>
    /// The single toggle point for the drag hint used by Open, AddBuildingToList,
    /// RemoveFromBuildingList and EventRemoveAll.
    /// </summary>
    public void ShowHideDragInstruction(bool isActive)
    {
        NGUITools.SetActive(dragInstruction, isActive);
    }

    /// <summary>
    /// True when every movable building is in a holder, e.g. 12 unplaced out of 12 movable.
    /// </summary>
    private bool IsAllBuildingRemoved()
    {
        return currentUnplaceBuilding == moveableBuildingCount;
    }

    /// <summary>
    /// Greys Remove All when nothing is left on the floor and restores it otherwise. The cached
    /// flag skips redundant grayscale calls.
    /// </summary>
    private void CheckAbleToRemoveAll()
    {
        if (currentUnplaceBuilding == moveableBuildingCount)
        {
            if (!grayScaledRemoveAll)
            {
                grayScaledRemoveAll = true;

                GrayScale.SetGrayScale(btnRemoveAll.gameObject, true);
            }
        }
        else
        {
            if (grayScaledRemoveAll)
            {
                grayScaledRemoveAll = false;

                GrayScaleNGUI.SetNormal(btnRemoveAll.gameObject);
            }
        }
    }
    
    /// <summary>
    /// Hides builders, civilians and trained units for the editing session;
    /// ShowObjectsAfterEditLayout, called from Close, reverses it.
    /// </summary>
    private void HideObjectsForEditLayout()
    {
        if (Director.Instance.CurrentScreen.BuilderManager != null)
        {
            Director.Instance.CurrentScreen.BuilderManager.HideBuilderAndCivil(true);
        }

        GameScreen gameScreen = Director.Instance.CurrentScreen as GameScreen;
        // Unit hiding applies only when the current screen is a GameScreen with a training
        // manager.
        if (gameScreen != null && gameScreen.unitTrainingManager != null)
        {
            gameScreen.unitTrainingManager.HideUnit(true);
        }
    }
    
    private void ShowObjectsAfterEditLayout()
    {
        if (Director.Instance.CurrentScreen.BuilderManager != null)
        {
            Director.Instance.CurrentScreen.BuilderManager.HideBuilderAndCivil(false);
        }

        GameScreen gameScreen = Director.Instance.CurrentScreen as GameScreen;
        if (gameScreen != null && gameScreen.unitTrainingManager != null)
        {
            gameScreen.unitTrainingManager.HideUnit(false);
        }
    }
    
    /// <summary>
    /// Counts holders that hold a building; empty padding holders are skipped.
    /// </summary>
    private int NumbBuildingHolderHasBuilding()
    {
        int numHolder = 0;
        
        for (int i = 0; i < listBuildings.Count; i++)
        {
            if (listBuildings[i].IsEmpty() == false)
            {
                numHolder++;
            }
        }
        
        return numHolder;
    }
    
    private void UpdateGridChildCachePos()
    {            
        for (int i = 0; i < listBuildings.Count; i++)
        {
            listBuildings[i].CachePositionForDrag();
        }
    }
    
    public bool IsActiveLayout()
    {
        return layoutIndex == HUDUser.Instance.layout;
    }
    
    /// <summary>
    /// Returns the first holder whose building matches both type and level, or null when none does.
    /// </summary>
    public BuildingHolderScript GetBuildingHolder(TileObject.Type bType, int bLevel)
    {
        BuildingHolderScript returnVal = null;
        
        for (int i = 0; i < listBuildings.Count; i++)
        {
            tempBuildingHolderScript = listBuildings[i];
            
            if (tempBuildingHolderScript.IsThisBuilding(bType, bLevel) == true)
            {
                return tempBuildingHolderScript;
            }
        }
        
        return null;
    }

    /// <summary>
    /// Relabels Save as Finish Later and greys it. The cached flag makes repeated calls no-ops
    /// after the first.
    /// </summary>
    public void DisableSaveButton()
    {
        if (!grayScaleSaveButton)
        {
            grayScaleSaveButton = true;
            btnSaveLocalize.SetText("EditVillageUI_BtnFinishLater");
            GrayScale.SetGrayScale(btnSave.gameObject, true);
        }
    }

    /// <summary>
    /// For the active layout, Save is enabled only when every holder is empty and the grid is not
    /// overflowing. For another layout, the button is always left enabled and only its label
    /// switches between Save and Finish Later. This matches EventSave, which refuses Finish Later
    /// only for the active layout.
    /// </summary>
    public void CheckCanEnableSaveButton()
    {
        if (IsActiveLayout())
        {
            if (IsAllBuildingPlaced())
            {
                btnSaveLocalize.SetText("BtnSave");
                if (grayScaleSaveButton)
                {
                    grayScaleSaveButton = false;
                    GrayScaleNGUI.SetNormal(btnSave.gameObject);
                }
            }    
            else
            {
                DisableSaveButton();
            }
        }
        else
        {
            if (IsAllBuildingPlaced())
            {
                btnSaveLocalize.SetText("BtnSave");
            }
           else
            {
                btnSaveLocalize.SetText("EditVillageUI_BtnFinishLater");
            }
            if (grayScaleSaveButton)
            {
                grayScaleSaveButton = false;
                GrayScaleNGUI.SetNormal(btnSave.gameObject);
            }
        }
    }

    /// <summary>
    /// Moves a building off the floor into a holder. Holders are matched by type and level, so a
    /// match only has its quantity updated. Otherwise the first empty holder is reused, and failing
    /// that a new holder is appended. isInit (from SetUpBuildingsByLayout) leaves the change flag
    /// and Remove All untouched. isRemoveAll (from DoRemoveAll) skips renaming and the Remove All
    /// refresh. isFromUI also drops the building currently held in selectedBuilding.
    /// </summary>
    public void AddBuildingToList(TileObject building, int quantity, bool repositionNow = true, bool isInit = false, 
                                   bool isRemoveAll = false, bool isFromUI = false, bool isRemoveMultiples = false)
    {
        if (!isInit)
        {
            shouldDisplayCancelPopup = true;
        }

        // The first building added switches Save to Finish Later, and for the active layout also
        // greys it. It stays that way until RemoveFromBuildingList sees every holder empty.
        if (!isFinishLater)
        {
            isFinishLater = true;
            btnSaveLocalize.SetText("EditVillageUI_BtnFinishLater");
            if (IsActiveLayout())
            {
                grayScaleSaveButton = true;
                GrayScale.SetGrayScale(btnSave.gameObject, true);
            }
        }
        
        // If this building is the globally selected object it is force-unselected. When it is also
        // selectedBuilding, that reference is cleared so the isFromUI block below does not
        // unselect it a second time.
        if (ObjectManager.Instance.currentObject != null && ObjectManager.Instance.currentObject == building)
        {
            ObjectManager.Instance.currentObject.UnSelect(isForce: true, isInEditMode: true);
            
            if (isFromUI && selectedBuilding != null && selectedBuilding == ObjectManager.Instance.currentObject) 
            {
                selectedBuilding = null;
            }
            
            ObjectManager.Instance.currentObject = null;
        }

        // In MoveBuilding and UnselectObject the building held in selectedBuilding is the one
        // being passed in, so this unselects it and clears the reference.
        if (isFromUI && selectedBuilding != null)
        {
            selectedBuilding.UnSelect(isForce: true, isInEditMode: true);
            selectedBuilding = null;
        }
        
        // Incremented before the holder search, so the isAllPlaced argument below sees the new
        // count; e.g. with 10 movable buildings, the tenth add gives 10 == 10.
        currentUnplaceBuilding++;

        if (!isRemoveAll && !isInit)
        {
            CheckAbleToRemoveAll();
        }
        
        //Find building first
        BuildingHolderScript holder = null;
        
        // One pass both looks for a matching holder and remembers the first empty one, so a match
        // anywhere in the list wins over an earlier empty slot.
        for (int i = 0; i < listBuildings.Count; i++)
        {
            tempBuildingHolderScript = listBuildings[i];
            
            if (tempBuildingHolderScript.IsThisBuilding(building.type, building.level) == true)
            {
                tempBuildingHolderScript.UpdateQuantity(building, quantity);

                building.MoveOutOfViewForEditMode(repositionNow: repositionNow && !isInit, isInit: isInit, isAllPlaced: currentUnplaceBuilding == moveableBuildingCount,
                                                  isRemoveMultiples: isRemoveMultiples);
                // Updating an existing holder does not change the grid's layout, so no reposition
                // is needed.
                return;
            }
            
            if (holder == null)
            {
                if (tempBuildingHolderScript.IsEmpty() == true)
                {
                    holder = tempBuildingHolderScript;
                }
            }
        }

        if (holder != null)
        {
            holder.Init(building, quantity, isRemoveAll);

            if (!isRemoveAll)
            {
                holder.transform.name = "E_" + Utils.UTCNowMilliseconds();
            }

            building.MoveOutOfViewForEditMode(repositionNow: repositionNow & !isInit,  
                                              isInit: isInit,
                                              isAllPlaced: currentUnplaceBuilding == moveableBuildingCount,
                                              isRemoveMultiples: isRemoveMultiples);
            // With repositionNow false (during Open's setup and Remove All), the caller
            // repositions the grid once after its loop instead of once per building.
            if (repositionNow == true)
            {
                buildingGrid.Reposition();
                UpdateGridChildCachePos();    
            }
        }
        else
        {
            // no empty holders 
            tempTrans = NGUITools.AddChild(buildingGrid.gameObject, temBuildingHolderPrefab).transform;
            if (!isRemoveAll)
            {
                tempTrans.name = "E_" + Utils.UTCNowMilliseconds();
            }
            tempBuildingHolderScript = tempTrans.GetComponent<BuildingHolderScript>();
            tempBuildingHolderScript.Init(building, quantity, isRemoveAll);
            listBuildings.Add(tempBuildingHolderScript);
            
            building.MoveOutOfViewForEditMode(repositionNow: repositionNow & !isInit,
                                              isInit: isInit,
                                              isAllPlaced: currentUnplaceBuilding == moveableBuildingCount,
                                              isRemoveMultiples: isRemoveMultiples);
            
            if (repositionNow == true)
            {
                // The pivot switches to Left, and the anchor is re-initialised, only on the
                // transition past the visible slot count.
                if (listBuildings.Count > maxEmptyItem)
                {
                    if (buildingGrid.pivot != UIWidget.Pivot.Left)
                    {
                        //left align, need change anchor, when left show scroll, when right hide scroll
                        buildingGrid.pivot = UIWidget.Pivot.Left;
                        buildingGrid.Reposition();
                        buildingGridAnchor.Init();
                    }
                    else 
                    {
                        buildingGrid.Reposition();
                    }
                }
                else
                {
                    buildingGrid.pivot = UIWidget.Pivot.Center;
                    buildingGrid.Reposition();
                }
                
                UpdateGridChildCachePos();
            }
        }

        // Any building in a holder means there is something to drag, so the hint is shown.
        if (currentUnplaceBuilding != 0)
        {
            ShowHideDragInstruction(true);
        }
    }
    
    /// <summary>
    /// When the grid has more holders than visible slots, the holder is destroyed so the row
    /// shrinks; otherwise it is emptied to keep the fixed row of slots. E.g. with maxEmptyItem 8, 9
    /// holders drop to 8, and the block below then re-centres the row.
    /// </summary>
    public void RemoveFromBuildingList(BuildingHolderScript bHolder)
    {
        if (listBuildings.Count > maxEmptyItem)
        {
            //remove and destroy it
            listBuildings.Remove(bHolder);
            bHolder.Destroy();    
            buildingGrid.Reposition();
            UpdateGridChildCachePos();    
            Global.shouldUpdateTouch = true;
            // NGUI pulls the scroll view back inside the smaller content, animating rather than
            // jumping since instant is false.
            buildingScrollView.RestrictWithinBounds(instant: false);
        }
        else
        {
            //keep it
            bHolder.InitEmpty();
        }

        // Once the row no longer overflows, the scroll offset is reset and the grid is re-centred
        // at the origin, so a leftover scroll position cannot shift the centred row.
        if (listBuildings.Count <= maxEmptyItem)
        {
            if (buildingGrid.pivot != UIWidget.Pivot.Center)
            {
                buildingScrollView.ResetPosition();        
                buildingGrid.pivot = UIWidget.Pivot.Center;
                buildingGrid.transform.localPosition = Vector3.zero;
            }    
            
            buildingGrid.Reposition();
            UpdateGridChildCachePos();    
        }
        
        // With every holder empty, Finish Later is cleared, Save is restored and the drag hint
        // hidden.
        if (IsAllBuildingPlaced())
        {
            isFinishLater = false;
            btnSaveLocalize.SetText("BtnSave");
            
            grayScaleSaveButton = false;
            GrayScaleNGUI.SetNormal(btnSave.gameObject);
            
            ShowHideDragInstruction(false);
        }
    }
    
    /// <summary>
    /// Starts dragging a building taken from a holder. A different building still in hand is first
    /// returned to a holder, with Global.canBackToPosition false for the duration of that call. The
    /// new building then enters MOVING state, and the unplaced count drops by one.
    /// </summary>
    public void MoveBuilding(TileObject selectBuilding, BuildingHolderScript selectedBuildingHolder)
    {
        if (ObjectManager.Instance.currentObject != null)
        {
            ObjectManager.Instance.currentObject.UnSelect(isForce: false, isInEditMode: true);
            ObjectManager.Instance.ResetCurrentObject();
        }
        
        SetEraseMode(false);
        
        isDraggingBuilding = true;
        
        currentObjectPlaced = false;
        
        // Buildings are compared by uId, so picking the same building again does not send it back
        // to a holder.
        if (selectedBuilding != null && selectedBuilding.uId != selectBuilding.uId)
        {
            //move from placed holder
            Global.canBackToPosition = false;
            AddBuildingToList(selectedBuilding, 1, isFromUI: true);
            Global.canBackToPosition = true;
        }

        shouldDisplayCancelPopup = true;
        
        this.selectedBuildingHolder = selectedBuildingHolder;
        
        this.selectedBuilding = selectBuilding;
        selectedBuilding.ShowEditMode(true);

        selectedBuilding.SetState(TileObject.State.MOVING);
        selectedBuilding.SetShadowTempStatic();
        
        cam = Director.Instance.currentScreen.screenCamera;
        // Taking one building out lowers the count, e.g. from 3 to 2, which may make Remove All
        // available again.
        currentUnplaceBuilding--;
        CheckAbleToRemoveAll();
        
        currentFingerId = TouchController.Instance.GetFirstTouch().fingerId;

        // Save stays greyed while a building is in hand.
        DisableSaveButton();
    }
    
    /// <summary>
    /// Adjusts the unplaced count directly, without touching holders or buttons.
    /// </summary>
    public void UpdateCurrentUnplacedBuilding(int quantity)
    {
        currentUnplaceBuilding += quantity;
    }

    /// <summary>
    /// Overflowing the visible slots short-circuits to false without a scan; otherwise the result
    /// is true only if every holder is empty, which includes an empty list.
    /// </summary>
    public bool IsAllBuildingPlaced()
    {
        if (listBuildings.Count > maxEmptyItem)
        {
            return false; 
        }
        
        bool returnVal = true;
        for (int i = 0; i < listBuildings.Count; i++)
        {
            if (!listBuildings[i].IsEmpty())
            {
                returnVal = false;
            }
        }
        return returnVal;
    }

    /// <summary>
    /// Ends any drag and sends the building in hand back to a holder. The Save button is then
    /// refreshed from the new holder state.
    /// </summary>
    public void UnselectObject()
    {
        Global.canBackToPosition = false;
        shouldRemoveDraggingObject = false;
        isDraggingBuilding = false;
        currentObjectPlaced = true;
        
        if (selectedBuilding != null)
        {
            AddBuildingToList(selectedBuilding, 1, isFromUI: true);
            selectedBuilding = null;
        }
        
        Global.canBackToPosition = true;
        
        CheckCanEnableSaveButton();
    }
    #endregion
        
    /// <summary>
    /// Runs only while a building taken from a holder is in hand. With exactly one touch, the
    /// building follows the finger tile by tile. With zero or several touches, it is committed if
    /// its position is valid. Otherwise it either stays MOVING (finger lifted) or goes back to a
    /// holder (extra fingers).
    /// </summary>
    private void Update()
    {
        // Returns early when nothing is being dragged and the last building was placed, or when no
        // building is in hand.
        if ((!isDraggingBuilding && currentObjectPlaced) || selectedBuilding == null) return;
        
        if (TouchController.Instance.ActiveTouches.Count == 1)
        {            
            currentDraggingPosition = TouchController.Instance.ActiveTouches[0].position;

            // The camera's world y is used as the depth of the screen point; the resulting x and z
            // are then mapped to a floor tile.
            currentDraggingPosition = cam.ScreenToWorldPoint(new Vector3(currentDraggingPosition.x,currentDraggingPosition.y,cam.transform.position.y));

            currentDraggingTile = Floor.Instance.WorldToTile(currentDraggingPosition.x, currentDraggingPosition.z);

            // Shifts the start tile by the building's side length minus one, e.g. a building 3
            // tiles wide starts 2 rows below the touched tile.
            currentDraggingTile.yPos -= (selectedBuilding.numTilesOneSideOccupied - 1);

            // Re-snaps only when the tile actually changed and the touch is not ending, so a still
            // finger does not re-snap every frame.
            if (!selectedBuilding.IsSamePosition(currentDraggingTile) && isDraggingBuilding && TouchController.Instance.GetFirstTouch().phase != TouchPhase.Ended)
            {                    
                selectedBuilding.SetStartTile(currentDraggingTile);
                selectedBuilding.SnapToWorld(false);
                selectedBuilding.SetShadowTempStatic();
            }
            shouldDisplayCancelPopup = true;
        }
        else // = 0 or 2 or more
        {
            // Commits the placement: walls are registered with WallManager, and buildings that
            // block tiles join the surround blocks with path recalculation flagged.
            if (selectedBuilding.isValidPosition)
            {
                if (selectedBuilding.IsWall())
                {
                    WallManager.Add(selectedBuilding as Wall, false);
                }

                if (selectedBuilding.addToTileBlock)
                {
                    selectedBuilding.shouldRecalculatePath = true;
                    selectedBuilding.isNew = true;
                    ObjectManager.Instance.AddToSurroundBlocks(selectedBuilding);
                }

                // A lifted finger leaves the building SELECTING, while extra fingers end it in
                // FINISH_MOVING.
                if (TouchController.Instance.ActiveTouches.Count == 0)
                {
                    selectedBuilding.SetState(TileObject.State.SELECTING);    
                }
                else
                {
                    selectedBuilding.SetState(TileObject.State.FINISH_MOVING);
                }
                
                selectedBuilding.SettedInEditMode = true;

                // Buildings holding units, under construction or town halls also move their units,
                // but only on the active layout.
                if ((selectedBuilding.IsContainUnitBuilding() || selectedBuilding.IsInConstruction || selectedBuilding.IsTownHall()) && IsActiveLayout())
                {
                    selectedBuilding.ReupdatePositionForUnit();
                }
                
                currentObjectPlaced = true;
                
                selectedBuilding = null;
                selectedBuildingHolder = null;

                CheckCanEnableSaveButton();
            }
            else
            {
                // On an invalid tile, lifting the finger keeps the building MOVING. Because
                // currentObjectPlaced stays false, Update keeps handling it on later touches. A
                // second finger returns it to a holder instead.
                if (TouchController.Instance.ActiveTouches.Count == 0)
                {
                    if (!selectedBuilding.IsSamePosition(currentDraggingTile) && isDraggingBuilding)
                    {
                        selectedBuilding.SetState(TileObject.State.MOVING);
                    }
                }
                else
                {
                    UnselectObject();
                }
            }
            // The drag ends in every branch where the touch count is not one.
            Global.isDraggingInEditMode = false;
            isDraggingBuilding = false;
        }
        
    }
    
    #region Button Event
    /// <summary>
    /// Ignores presses while the chat panel is moving or a popup is animating. Because &amp;&amp;
    /// binds tighter than ||, the refusal fires in three cases: the active layout still has
    /// buildings in holders, the selected object is on an invalid tile, or a building is in hand.
    /// </summary>
    private void EventSave()
    {
        if (UIClanChat.Instance != null && UIClanChat.Instance.isMovingToRequest)
        {
            return;
        }

        if (Global.isAnimatingPopup || UIDraggableChatPanel.Instance.isAnimating)
        {
            return;
        }
        
        if (IsActiveLayout() && isFinishLater || 
            (ObjectManager.Instance.currentObject != null && (!ObjectManager.Instance.currentObject.IsInValidTile())) || 
            (selectedBuilding != null && !currentObjectPlaced))
        {
            HUDRoot.Instance.AddFlyText(Vector3.zero,
                                Localization.instance.Get("EditVillageUI_ActiveVillageCantFinishLater"), Color.red, 0, 3);
            return;
        }
        
        // Selections are cleared before saving so no range circle or name label remains.
        if (ObjectManager.Instance.currentObject != null)
        {
            ObjectManager.Instance.currentObject.HideNameAndRangerCircleImmediate();
            ObjectManager.Instance.currentObject.UnSelect(isForce: false, isInEditMode: true);
            ObjectManager.Instance.currentObject = null;
        }
        
        if (selectedBuilding != null)
        {
            selectedBuilding.HideNameAndRangerCircleImmediate();
            selectedBuilding.UnSelect(isForce: false, isInEditMode: true);
            selectedBuilding = null;
            selectedBuildingHolder = null;
        }

        // Changes to the active layout go through a confirmation popup; anything else is saved at
        // once.
        if (IsActiveLayout() && ShouldDisplayCancelPopup)
        {
            if (!Global.isAnimatingPopup)
            {
                UIPopup.Instance.SetContent(UIPopup.PopupType.SAVE_ACTIVE_LAYOUT, null);    
            }
            
        }
        else
        {
            DoSaveLayout();
        }
    }
    
    /// <summary>
    /// A movable building whose start tile has x or y equal to -1 counts as not placed, so one such
    /// building makes the result false.
    /// </summary>
    private bool IsAllBuildingInCorrectPos()
    {
        bool returnVal = true;
        
        for (int i = 0; i < ObjectManager.Instance.tileObjects.Count; i++)
        {
            tempBuilding = ObjectManager.Instance.tileObjects[i];

            if (tempBuilding.CanMoveInEditMode())
            {
                if (tempBuilding.startTile.xPos == -1 || tempBuilding.startTile.yPos == -1)
                {   
                    returnVal = false;
                }
            }
        }
        
        return returnVal;
    }
    
    /// <summary>
    /// Re-checks the active layout before writing, because this path can be reached without
    /// EventSave's checks. By precedence the condition reads isFinishLater ||
    /// (!IsAllBuildingInCorrectPos() &amp;&amp; IsActiveLayout()).
    /// </summary>
    public void DoSaveLayout()
    {
        if (IsActiveLayout())
        {
            if (isFinishLater || !IsAllBuildingInCorrectPos() && IsActiveLayout())
            {
                HUDRoot.Instance.AddFlyText(Vector3.zero,
                                Localization.instance.Get("EditVillage_ActiveVillageCantFinishLater"), Color.red, 0, 3);
                return;
            }    
        }
        
        // True when no building was placed; the value is passed on to the layout popup.
        bool isEmpty = SaveLayout();
        
        EventSaveCallback(layoutIndex, isEmpty);
    }
    
    private void EventSaveCallback(int layoutIndex, bool isEmpty)
    {
        // After saving a layout that is not active, the floor is put back to the active layout.
        if (!IsActiveLayout())
        {
            RestoreBuildingsToActiveLayout();
        }
        
        HUDRoot.Instance.AddFlyText(Vector3.zero,
                                Localization.instance.Get("EditVillageUI_SavedMessage"), Color.white, 0, 3);
        
        UIPopupEditVillage.Instance.ShowPopup(layoutIndex, isEmpty);    
        
        Close();
    }

    /// <summary>
    /// return true when save empty
    /// </summary>
    private bool SaveLayout()
    {
        // The map is rebuilt from scratch. Only movable buildings placed in edit mode are stored,
        // keyed by uId, which must be unique because Dictionary.Add throws on a repeated key.
        layoutMap.Clear();
        for (int i = 0; i < ObjectManager.Instance.tileObjects.Count; i++)
        {
            tempBuilding = ObjectManager.Instance.tileObjects[i];

            if (tempBuilding.CanMoveInEditMode() && tempBuilding.IsPlacedInEdit())
            {
                layoutMap.Add(tempBuilding.uId, new VillageLayout.BuildingPosition((int)tempBuilding.type, tempBuilding.uId, tempBuilding.level, tempBuilding.startTile.xPos, tempBuilding.startTile.yPos, tempBuilding.NumTiles));

            }
        }

        // The current wall references are stored alongside the positions.
        int[] bindReferences = Utils.JSONArrayToIntArray(WallManager.references);
        
        // The locally cached layout is always updated; the network save happens only when changes
        // were flagged.
        UIPopupEditVillage.SetLayoutByIndex(layoutIndex, layoutMap, bindReferences);
        
        if (this.ShouldDisplayCancelPopup)
        {            
            VillageLayout.LayoutMap mapTmp = new VillageLayout.LayoutMap();
            mapTmp.layoutMap = layoutMap;
            mapTmp.index = layoutIndex;
            mapTmp.updatedAt = Utils.UTCNowMilliseconds();
            mapTmp.walls = bindReferences;
            
            // The layout is serialised and sent together with UIManager's GameObject and the
            // success and error callback names.
            SFSConnector.Self.SaveLayouts(UIManager.Instance.gameObject, layoutIndex, ProtoVillageLayoutLoader.serializeProtoObject<VillageLayout.LayoutMap>(mapTmp), "SaveLayoutCallbackSuccess", "SaveLayoutCallbackError");
        }    

        return (layoutMap.Count == 0);
    }
    
    /// <summary>
    /// Releases the floor tiles held by every movable building, so later placements do not collide
    /// with stale occupancy.
    /// </summary>
    public static void ClearFloorMapToEmpty()
    {
        TileObject tempBuilding;
        for (int i = 0; i < ObjectManager.Instance.tileObjects.Count; i++)
        {
            tempBuilding = ObjectManager.Instance.tileObjects[i];

            if (tempBuilding.CanMoveInEditMode())
            {
                tempBuilding.ReleaseFloorPlaceForEditMode();
            }
        }
    }
    
    /// <summary>
    /// Resets block paths and walls, clears the floor, and then processes each movable building.
    /// Each one is counted and put into edit mode, then placed at its saved tile when that tile is
    /// not an obstacle and neither coordinate is -1; otherwise it goes to a holder. Buildings that
    /// had a saved position but could not take it trigger a single popup at the end and mark the
    /// session as changed.
    /// </summary>
    private void SetUpBuildingsByLayout()
    {
        ObjectManager.Instance.RemoveAllBlockPath();
        WallManager.ResetInEditMode();
        
        VillageLayout.BuildingPosition chooseBuildingPosition;

        bool buildingBlockedByBuilding = false;
        
        //fix floor lost reference
        ClearFloorMapToEmpty();
        for (int i = 0; i < ObjectManager.Instance.tileObjects.Count; i++)
        {
            tempBuilding = ObjectManager.Instance.tileObjects[i];

            if (tempBuilding.CanMoveInEditMode())
            {
                moveableBuildingCount++;
                tempBuilding.EnterEditMode();
                if (layoutMap.ContainsKey(tempBuilding.uId))
                {
                    chooseBuildingPosition = layoutMap[tempBuilding.uId];
                    
                    if (!Director.Instance.currentScreen.floor.IsObstacleTile(chooseBuildingPosition.xPos, chooseBuildingPosition.yPos, chooseBuildingPosition.numbTiles) &&
                        chooseBuildingPosition.xPos != -1 && chooseBuildingPosition.yPos != -1)
                    {
                        tempBuilding.ShowEditMode(true);
                        tempBuilding.SetStartTileEditMode(new Tile(chooseBuildingPosition.xPos, chooseBuildingPosition.yPos));
                        tempBuilding.SetState(TileObject.State.PLACED);
                        tempBuilding.SettedInEditMode = true;
                        
                        tempBuilding.ResetToDefaultLayoutInEditMode();
                    }
                    else
                    {   
                        AddBuildingToList(tempBuilding, 1, false, true);
                        buildingBlockedByBuilding = true;
                    }
                }
                else
                {
                    AddBuildingToList(tempBuilding, 1, false, true);
                }
            }
        }
        
        // Surround blocks are recomputed once, after every building is placed.
        ObjectManager.Instance.CalculateSurroundBlocksEditMode();
        
        CheckAbleToRemoveAll();
        
        if (buildingBlockedByBuilding && !Global.isAnimatingPopup)
        {
            shouldDisplayCancelPopup = true;
            UIPopup.Instance.SetContent(UIPopup.PopupType.MOVE_BLOCKED_BUILDING, null);
        }
    }

    /// <summary>
    /// Static layout pass that needs no instance. It places buildings through
    /// SetStartTileScreenShot and hides any building without a usable saved position, without
    /// holders, counters, floor clearing or block-path reset.
    /// </summary>
    public static void SetUpBuildingsByLayout(Dictionary<string, VillageLayout.BuildingPosition> tempLayoutMap)
    {
        WallManager.ResetInEditMode();
        VillageLayout.BuildingPosition chooseBuildingPosition;
        TileObject tempBuilding;

        for (int i = 0; i < ObjectManager.Instance.tileObjects.Count; i++)
        {
            tempBuilding = ObjectManager.Instance.tileObjects[i];

            if (tempBuilding.CanMoveInEditMode())
            {                
                tempBuilding.EnterEditMode();
                if (tempLayoutMap.ContainsKey(tempBuilding.uId))
                {
                    chooseBuildingPosition = tempLayoutMap[tempBuilding.uId];

                    if (!Director.Instance.currentScreen.floor.IsObstacleTile(chooseBuildingPosition.xPos, chooseBuildingPosition.yPos, chooseBuildingPosition.numbTiles) &&
                        chooseBuildingPosition.xPos != -1 && chooseBuildingPosition.yPos != -1)
                    {
                        tempBuilding.ShowEditMode(true);
                        tempBuilding.SetStartTileScreenShot(new Tile(chooseBuildingPosition.xPos, chooseBuildingPosition.yPos));
                        tempBuilding.ResetToDefaultLayoutInEditMode();
                    }
                    else
                    {
                        tempBuilding.HideEditMode();
                    }
                }
                else
                {
                    tempBuilding.HideEditMode();
                }
            }
        }
    }
    
    /// <summary>
    /// Uses the same busy guards as EventSave. A confirmation popup appears when changes were made;
    /// otherwise it cancels directly.
    /// </summary>
    public void EventCancel()
    {
        if (UIClanChat.Instance != null && UIClanChat.Instance.isMovingToRequest)
        {
            return;
        }

        if (Global.isAnimatingPopup || UIDraggableChatPanel.Instance.isAnimating)
        {
            return;
        }
        
        if (shouldDisplayCancelPopup)
        {
            if (!Global.isAnimatingPopup)
            {
                UIPopup.Instance.SetContent(UIPopup.PopupType.CANCEL_EDIT_LAYOUT, null);    
            }
            
                
        }
        else
        {
            DoCancel();
        }
    }
    
    /// <summary>
    /// Drops selections, puts the floor back to the active layout, reopens the layout popup and
    /// closes this screen.
    /// </summary>
    public void DoCancel()
    {
        if (ObjectManager.Instance.currentObject != null)
        {
            ObjectManager.Instance.currentObject.UnSelect(isForce: false, isInEditMode: true);
            ObjectManager.Instance.currentObject = null;
        }
        
        if (selectedBuilding != null)
        {
            selectedBuilding.UnSelect(isForce: false, isInEditMode: true);
            selectedBuilding = null;
            selectedBuildingHolder = null;
        }
        
        RestoreBuildingsToActiveLayout();
        
        UIPopupEditVillage.Instance.ShowPopup();
        
        Close();
    }
    
    /// <summary>
    /// Static so it can run without this screen. Every movable building leaves edit mode, and those
    /// listed in the active layout return to their stored tile. Units are moved and the state is
    /// set to PLACED only when the tile changed. Buildings missing from the active layout leave
    /// edit mode but are not repositioned. Surround blocks are then recomputed with the normal-mode
    /// calculation.
    /// </summary>
    public static void RestoreBuildingsToActiveLayout()
    {
        ObjectManager.Instance.RemoveAllBlockPath();
        WallManager.ResetInEditMode();
        VillageLayout.BuildingPosition chooseBuildingPosition;
        
        Dictionary<string, VillageLayout.BuildingPosition> activeLayout = UIPopupEditVillage.GetActiveLayout();
        
        ClearFloorMapToEmpty();
        
        //Update Layout again - set back to active layout
        for (int i = 0; i < ObjectManager.Instance.tileObjects.Count; i++)
        {
            TileObject tempBuilding = ObjectManager.Instance.tileObjects[i];

            if (tempBuilding.CanMoveInEditMode())
            {
                tempBuilding.ExitEditMode();
                
                if (activeLayout.ContainsKey(tempBuilding.uId))
                {
                    chooseBuildingPosition = activeLayout[tempBuilding.uId];
                    
                    tempBuilding.ShowEditMode(true);
                    
                    if (tempBuilding.startTile.xPos != chooseBuildingPosition.xPos || tempBuilding.startTile.yPos != chooseBuildingPosition.yPos)
                    {
                        tempBuilding.SetStartTileEditMode(new Tile(chooseBuildingPosition.xPos, chooseBuildingPosition.yPos));
                        if (tempBuilding.IsContainUnitBuilding() || tempBuilding.IsInConstruction || tempBuilding.IsTownHall())
                        {
                            tempBuilding.ReupdatePositionForUnit();
                        }

                        tempBuilding.SetState(TileObject.State.PLACED);
                    }
                    else
                    {
                        tempBuilding.SetStartTileEditMode(new Tile(chooseBuildingPosition.xPos, chooseBuildingPosition.yPos));
                    }

                    tempBuilding.ResetToDefaultLayoutInEditMode();
                    
                }
                
            }
        }
        
        ObjectManager.Instance.CalculateSurroundBlocks();
    }
    
    /// <summary>
    /// Does nothing when everything is already in holders. With some buildings already in holders
    /// it asks for confirmation; otherwise it removes all directly.
    /// </summary>
    private void EventRemoveAll()
    {
        if (IsAllBuildingRemoved())
        {
            return;
        }

        if (currentUnplaceBuilding > 0)
        {
            if (!Global.isAnimatingPopup)
            {
                UIPopup.Instance.SetContent(UIPopup.PopupType.CONFIRM_REMOVE_ALL, null);    
            }
                
        }
        else
        {
            DoRemoveAll();
        }
        
        ShowHideDragInstruction(true);
    }
    
    /// <summary>
    /// Pushes every placed movable building into a holder in Remove All mode, which skips
    /// per-building grid work. It then reorders the holders, repositions the grid once, clears
    /// paths and walls, and refreshes the Remove All button.
    /// </summary>
    public void DoRemoveAll()
    {
        if (ObjectManager.Instance.currentObject != null)
        {
            ObjectManager.Instance.currentObject.UnSelect(isForce: false, isInEditMode: true);
            ObjectManager.Instance.currentObject = null;
        }
        
        //fix floor lost reference
        ClearFloorMapToEmpty();
        
        for (int i = 0; i < ObjectManager.Instance.tileObjects.Count; i++)
        {
            tempBuilding = ObjectManager.Instance.tileObjects[i];

            if (tempBuilding.CanMoveInEditMode() && tempBuilding.IsPlacedInEdit())
            {
                // Positional arguments mean quantity 1, repositionNow false, isInit false and
                // isRemoveAll true; since isInit is false, the session is marked as changed.
                AddBuildingToList(tempBuilding, 1, false, false, true);
            }
        }

        for (int i = 0; i < listBuildings.Count; i++)
        {
            listBuildings[i].UpdateOrderInList();
        }
                
        if (listBuildings.Count > maxEmptyItem)
        {
            buildingGrid.pivot = UIWidget.Pivot.Left;
            buildingGrid.Reposition();
            buildingGridAnchor.Init();
            
            UpdateGridChildCachePos();
        }
        else
        {
            buildingGrid.Reposition();
            UpdateGridChildCachePos();
        }
        
        tempBuilding = null;
        
        ObjectManager.Instance.RemoveAllBlockPath();
        WallManager.ResetInEditMode();
        
        CheckAbleToRemoveAll();
    }

    private void EventSetEraseMode()
    {
        SetEraseMode(!isEraseMode);
    }

    public void SetEraseMode(bool isEraseMode)
    {
        // Entering erase mode drops the current selection; leaving it does not.
        if (isEraseMode && ObjectManager.Instance.currentObject != null)
        {
            ObjectManager.Instance.currentObject.UnSelect(isForce: false, isInEditMode: true);
            ObjectManager.Instance.currentObject = null;
        }
        
        this.isEraseMode = isEraseMode;
        
        // The erase label is built from its template, with the state placeholder replaced by the
        // localised On or Off text.
        eraseModeLabel.text = StringProcessor.GetProcessString("EditVillageUI_BtnErase", new string[]{"state"} , new string[]{Localization.instance.Get((isEraseMode ? "Settings_BtnOn" : "Settings_BtnOff"))});
        
        NGUITools.SetActive(btnEraseModeActive, isEraseMode);
    }
    #endregion    
    

    
    /// <summary>
    /// Clears the global edit flags without touching any UI, so it can run when no instance exists.
    /// </summary>
    public static void Reset()
    {
        Global.isEditMode = false;
        Global.isDraggingInEditMode = false;
    }
    
    
    #region Close
    /// <summary>
    /// Ends the session. It resets counters and grey flags, destroys the wall manager and every
    /// holder, clears selections and global flags, returns the object info panel to normal mode,
    /// shows the hidden units and despawns block paths. Finally it destroys this GameObject and
    /// clears UIManager's reference, so a later session needs a fresh instance and a new Init.
    /// </summary>
    public void Close()
    {
        if(UIDraggableChatPanel.Instance != null)
        {
            UIDraggableChatPanel.Instance.CloseChatPanel();
        }
        
        grayScaledRemoveAll = false;
        grayScaleSaveButton = false;
        
        moveableBuildingCount = 0;
        
        currentUnplaceBuilding = 0;
        
        if (editingWallManager != null)
        {
            editingWallManager.Destroy();    
        }


        Global.isEditMode = false;
        
        Global.isDraggingInEditMode = false;
        
        if (ObjectManager.Instance.currentObject != null)
        {
            ObjectManager.Instance.currentObject.UnSelect(isForce: false, isInEditMode: true);
            ObjectManager.Instance.currentObject = null;    
        }
        
        if (selectedBuilding != null)
        {
            selectedBuilding.UnSelect(isForce: false, isInEditMode: true);
            selectedBuilding = null;
            selectedBuildingHolder = null;
        }
        
        UIObjectInfo.Instance.InitForNormalMode();
        
        if (listBuildings != null)
        {
            
            if (listBuildings.Count > 0)
            {
                for (int i = 0; i < listBuildings.Count; i++)
                {
                    listBuildings[i].Destroy();
                }
            }
        }
        
        // The list is cleared after its holders are destroyed so no destroyed references remain.
        listBuildings.Clear();
        
        tempTrans = null;
        tempBuildingHolderScript = null;
        
        ShowObjectsAfterEditLayout();
                
        isEraseMode = false;
        
        ObjectManager.Instance.DespawnBlockPaths();
        
        Destroy(gameObject);
        UIManager.Instance.editVillageUI = null;
    }
    #endregion
}
