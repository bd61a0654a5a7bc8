/*
 * Moves, rotates and upgrades a straight run of walls as one unit. Capture takes one wall, asks
 * WallManager for the longer row or column through it, parents those walls under this object,
 * frees their floor tiles and enters the selecting state. Touch handlers then drive the state.
 * Release writes each wall back at startTile plus its list index, marks its tiles occupied, and
 * either hands selection to one wall or drops it. The members share startTile and the X/Y tile
 * spans (one span is 1 once a run is captured), the old* and movingValid* snapshots used to
 * restore a run dropped on an invalid spot, and the walls list, whose order must match those tile
 * offsets.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class WallMover : TileObject
{ 
    /// <summary>
    /// Span of the run in tiles. A value of 1 here means the run is a column laid along y;
    /// otherwise it is a row along x and numYTilesOccupied is 1.
    /// </summary>
    private int numXTilesOccupied;
    private int numYTilesOccupied;

    /// <summary>
    /// Span saved at the last valid position. Release and EmptyPosition use it to restore the run
    /// or clear its footprint.
    /// </summary>
    private int oldNumXTilesOccupied;
    private int oldNumYTilesOccupied;
    /// <summary>
    /// Span saved with movingValidTile in Rotate. UnSelect reads it to put the span back when the
    /// run is let go on an invalid spot.
    /// </summary>
    private int movingValidNumXTiles;
    private int movingValidNumYTiles;

    /// <summary>
    /// Walls of the captured run, ordered so that walls[i] sits at startTile offset by i along the
    /// run's axis.
    /// </summary>
    private List<Wall> walls;
    /// <summary>
    /// The wall the run was captured from. Rotation pivots around it, and it regains selection when
    /// Release runs with shouldFinish false.
    /// </summary>
    private Wall anchorWall;

    private float fadeTime = 0.2f;

    /// <summary>
    /// True only while HandleButtonPress calls UnSelect, so that Release selects the wall under the
    /// touch instead of none.
    /// </summary>
    private bool shouldSelectTouchedWall = false;
    /// <summary>
    /// Activate sets this to true. HandleButtonLiftOff clears it so that Release re-selects the
    /// anchor wall and does not fully drop selection.
    /// </summary>
    public bool shouldFinish = false;
    public bool isActive = false;
    public bool isUpgradingRow = false;

    /// <summary>
    /// Level shown on the anchor's label: the anchor's reference level at capture, then
    /// anchorWall.level after an upgrade.
    /// </summary>
    public int wallMoverLevel = 0;

    protected Transform arrows;
	#region INIT
    /// <summary>
    /// Returns false whatever the mover holds.
    /// </summary>
    public override bool IsPlacedInEdit()
    {
        return false;
    }
	
    private void Start()
    {
        // The mover starts inert, unsaved and typeless. The list is created here so that the Clear
        // in Capture has something to clear.
        shouldUpdate = false;
        shouldSave = false;
        type = TileObject.Type.NULL;
        walls = new List<Wall>();

    }

    public void Init(Floor aFloor)
    {
        floor = aFloor;
    }

    public void Capture(Wall wall)
    {
        // A capture while a run is already held is ignored; Release must reset isActive before
        // another capture works.
        if (isActive)
        {
            return;
        }
        if (EditingWallManager.Instance != null)
        {
            // Passes true to stop any shapes the wall-editing manager is running before this run
            // is taken over.
            EditingWallManager.Instance.StopShapes(true);
        }
        anchorWall = wall;
        reference = wall.reference;
        wallMoverLevel = reference.level;
        walls.Clear();
        // SelectOtherWalls must run first, because InitTiles snapshots the startTile and spans
        // that it sets.
        SelectOtherWalls();
        InitTiles();
        UnselectAnchorWall();
        // Clears the run's current footprint, using the spans just copied into old*, so the
        // placement check that follows runs against a floor without the run's own walls.
        EmptyPosition();
        ValidatePosition();
        SnapToWorld();

        // firstTime also makes each wall record its original tile once all are reparented.
        MoveWallsIn(true);

        Activate();
        ShowSelectionHighLight(true);
        AddDirectionArrows();
        SetButtonsInfo();
        BaseResourceBuilding.HideCollectButtons();
        // Cleared so that only a rotation made during this capture forces the path recalculation
        // in Release.
        rotated = false;
    }

    /// <summary>
    /// Adds next-level gold cost for each wall below max level whose next level passes the town
    /// hall check; other walls add nothing. Example: three walls, two upgradable at 1000 each, give
    /// 2000. An empty run gives 0.
    /// </summary>
    public int GetUpgradeGoldCost()
    {
        int cost = 0;
        for (int i = 0; i < walls.Count; i++)
        {
            if (walls[i].reference.level < walls[i].reference.maxLevel)
            {
                if (walls[i].nextLevelReference.PassTownHallRequireToUpgrade())
                {
                     cost += walls[i].nextLevelReference.buildCostGold;
                }
            }
        }
        return cost;
    }

    /// <summary>
    /// Same summation as the gold cost, using each next level's elixir cost.
    /// </summary>
    public int GetUpgradeWaterCost()
    {
        int cost = 0;
        for (int i = 0; i < walls.Count; i++)
        {
            if (walls[i].reference.level < walls[i].reference.maxLevel)
            {
                if (walls[i].nextLevelReference.PassTownHallRequireToUpgrade())
                {
                    cost += walls[i].nextLevelReference.buildCostElixir;
                }
            }
        }
        return cost;
    }

    /// <summary>
    /// True when no wall is below its max level, including for an empty run.
    /// </summary>
    bool IsAllMaxLevel()
    {
        bool isMax = true;
        for (int i = 0; i < walls.Count; i++)
        {
            if (walls[i].reference.level < walls[i].reference.maxLevel)
            {
                isMax = false;
            }
        }
        return isMax;
    }
    #endregion

    public HUDUser.UseResource selectedUpgradeResource;

    /// <summary>
    /// Water is allowed only when every wall in the run is at level 8 or above; one lower wall
    /// makes it false. An empty run yields true.
    /// </summary>
    bool CanUpgradeWater()
    {
        bool canUpgrade = true;
        for (int i = 0; i < walls.Count; i++)
        {
            if (walls[i].reference.level < 8)
            {
                canUpgrade = false;
            }
        }
        
        return (canUpgrade);
    }

    /// <summary>
    /// Charges nothing here. If the chosen resource covers the total, it goes on to the builder
    /// check; otherwise it opens the purchase popup with the shortfall.
    /// </summary>
    public void CheckUpgradeWalls()
    {
        int buildCost;
        if (selectedUpgradeResource == HUDUser.UseResource.GOLD)
        {
            buildCost = GetUpgradeGoldCost();
        }
        else
        {
            buildCost = GetUpgradeWaterCost();
        }

        if (HUDUser.Instance.CanPurchase(selectedUpgradeResource, buildCost))
        {
            CheckFreeBuilder(UIPopupPurchaseResource.Type.UPGRADE_WALLS);

        }
        else
        {
            if (selectedUpgradeResource == HUDUser.UseResource.GOLD)
            {
                // Passes the shortfall both raw and converted to gems. Example: a cost of 5000
                // with 3200 gold held sends 1800 and its gem price.
                UIPopup.Instance.SetContent(UIPopup.PopupType.PURCHASE_RESOURCE, null, new object[] { (UIPopupPurchaseResource.Type.UPGRADE_WALLS), this, selectedUpgradeResource, UIShop.CalcResourceToGem(selectedUpgradeResource, buildCost - HUDUser.Instance.GetGold()), buildCost - HUDUser.Instance.GetGold() });
            }
            else
            {
                UIPopup.Instance.SetContent(UIPopup.PopupType.PURCHASE_RESOURCE, null, new object[] { (UIPopupPurchaseResource.Type.UPGRADE_WALLS), this, selectedUpgradeResource, UIShop.CalcResourceToGem(selectedUpgradeResource, buildCost - HUDUser.Instance.GetWater()), buildCost - HUDUser.Instance.GetWater() });
            }
        }
    }
    /// <summary>
    /// Deducts the whole total once, then upgrades every wall in the run. The cost is read before
    /// the loop, while the walls still report their old levels.
    /// </summary>
    public void UpgradeWalls()
    {
        isUpgradingRow = true;
        if (selectedUpgradeResource == HUDUser.UseResource.GOLD)
        {
            HUDUser.Instance.DeductResource(HUDUser.UseResource.GOLD, GetUpgradeGoldCost());
        }
        else
        {
            HUDUser.Instance.DeductResource(HUDUser.UseResource.WATER, GetUpgradeWaterCost());
        }

        for (int i = 0; i < walls.Count; i++)
        {
            walls[i].UpgradeWall();
        }
        // Reparents the upgraded walls under the mover again. Without firstTime, their original
        // tiles are not re-recorded.
        MoveWallsIn();
        isUpgradingRow = false;

        wallMoverLevel = anchorWall.level;

        // SetState(SELECTING) overwrites movingOffset with a lift, so the offset in use is saved
        // and restored around the call to keep the run where it is shown.
        Vector3 offset = movingOffset;
        SetState(TileObject.State.SELECTING);
        movingOffset = offset;
        SnapToWorld();
        anchorWall.LevelLabel.SetText(Localization.instance.Get("TextLevel") + " " + wallMoverLevel);
        ShowSelectionHighLight(isInValidTile);
    }

    #region SELECT_WALLS
    /// <summary>
    /// Chooses the longer straight run through the anchor, with ties going to the row. Example: an
    /// anchor at (10,4) with extents x 8..12 and y 3..5 gives a width of 4 against a height of 2.
    /// It takes the row 8..12 at y=4, so startTile is (8,4) and the span is 5x1.
    /// </summary>
    void SelectOtherWalls()
    {
        int mostLeftWallXTileIndex = WallManager.FindMostLeftWallTileXIndex(anchorWall);
        int mostRightWallXTileIndex = WallManager.FindMostRightWallTileXIndex(anchorWall);
        int mostUpWallYTileIndex = WallManager.FindMostUpWallTileYIndex(anchorWall);
        int mostDownWallYTileIndex = WallManager.FindMostDownWallTileYIndex(anchorWall);

        int widthMostXTileIndex = mostRightWallXTileIndex - mostLeftWallXTileIndex;
        int heightMostYTileIndex = mostDownWallYTileIndex - mostUpWallYTileIndex;
        if (widthMostXTileIndex >= heightMostYTileIndex)
        {
            // For a row, startTile is the leftmost wall, which keeps walls[i] at startTile
            // translated by (i,0).
            walls = WallManager.GetWallRow(mostLeftWallXTileIndex, mostRightWallXTileIndex, anchorWall.startTile.yPos);
            startTile = new Tile(mostLeftWallXTileIndex, anchorWall.startTile.yPos);
            numXTilesOccupied = mostRightWallXTileIndex - mostLeftWallXTileIndex + 1;
            numYTilesOccupied = 1;
        }
        else
        {
            walls = WallManager.GetWallColumn(mostUpWallYTileIndex, mostDownWallYTileIndex, anchorWall.startTile.xPos);
            startTile = new Tile(anchorWall.startTile.xPos, mostUpWallYTileIndex);
            numYTilesOccupied = mostDownWallYTileIndex - mostUpWallYTileIndex + 1;
            numXTilesOccupied = 1;
        }

        for (int i = 0; i < walls.Count; i++)
        {
            walls[i].EventAnimateSelecting();
        }
    }
    void UnselectAnchorWall()
    {
        // Moves the selecting look from the anchor wall to the mover, which re-adds arrows and
        // highlight for the whole run.
        anchorWall.SetState(TileObject.State.PLACED);
        anchorWall.RemoveDirectionArrows();
    }
	#endregion
    
    void InitTiles()
    {
        // oldStartTile gets a new clone, while originalTile and movingValidTile take copies.
        // Release later compares originalTile with startTile to decide on a path recalculation.
        oldStartTile = startTile.Clone();
        originalTile.Copy(startTile);

        oldNumXTilesOccupied = numXTilesOccupied;
        oldNumYTilesOccupied = numYTilesOccupied;

        movingValidTile.Copy(startTile);
        // Gives each wall the tile it would return to if the run is dropped on an invalid spot.
        UpdateWallsMovingValidTiles();
    }

    void Activate()
    {
        SetState(TileObject.State.SELECTING);
        shouldUpdate = true;
        isActive = true;
        // Marking the frame makes UnSelect ignore calls in the same frame, so the touch that
        // captured the run does not release it at once.
        markedFrameId = Global.frameId;
        shouldFinish = true;
    }

    public bool IsActive()
    {
        return isActive;
    }

    /// <summary>
    /// Moves the walls back to the mover's parent so that Rotate can move them one by one before
    /// MoveWallsIn reattaches them.
    /// </summary>
    void MoveWallsOut()
    {
        for (int i = 0; i < walls.Count; i++)
        {
            walls[i].transform.parent = thisTransform.parent;
        }
    }

    void MoveWallsIn(bool firstTime = false)
    {
        // A span of 1 in x means a column. The first wall is passed 1 and the rest 2, with the
        // last wall flagged by the fourth argument and every wall by the fifth.
        if (numXTilesOccupied == 1)
        {
            int yIndex = 2; 

            for (int i = 0; i < walls.Count; i++)
            {
                walls[i].isInRow = true;
                walls[i].shouldUpdate = false;
                walls[i].transform.parent = thisTransform;

                WallManager.StartMovingByRows(walls[i], i == 0 ? 1 : yIndex, firstTime, i == walls.Count - 1, true);
            }
        }
        else
        {
            // In a row, the last wall is passed 1 and the rest 4. Every wall is flagged by the
            // fourth argument and only the first by the fifth.
            int xIndex = 4;
            for (int i = 0; i < walls.Count; i++)
            {
                walls[i].isInRow = true;
                walls[i].shouldUpdate = false;
                walls[i].transform.parent = thisTransform;

                WallManager.StartMovingByRows(walls[i], i == walls.Count - 1 ? 1 : xIndex, firstTime, true, i == 0);
            }
        }
        if (firstTime)
        {
            UpdateWallsOriginalTiles();
        }
    }

    /// <summary>
    /// Does nothing unless a run is held. The removeFromBlockPath parameter lets callers skip the
    /// path recalculation, as AddWallsBuildingToList does.
    /// </summary>
    public void Release(bool removeFromBlockPath = true)
    {
        if (!isActive)
        {
            return;
        }
        // return to original position if placed in invalid tile
        if (!isInValidTile)
        {
            // A drop on an invalid spot snaps back to the last valid tile and span before the
            // walls are written out.
            startTile.Copy(movingValidTile);
            numXTilesOccupied = oldNumXTilesOccupied;
            numYTilesOccupied = oldNumYTilesOccupied;
        }

        // The passes stay separate: every wall is moved and reparented before any wall marks tiles
        // occupied, and all walls are occupied before the reference indexes are reset.
        if (numXTilesOccupied == 1)
        {
            for (int i = 0; i < walls.Count; i++)
            {
                Tile tile = startTile.Translate(0, i);
                walls[i].SetStartTile(tile);
                walls[i].isInRow = false;
                walls[i].shouldUpdate = true;
                walls[i].transform.parent = thisTransform.parent;
                walls[i].SnapToWorld();
            }

            for (int i = 0; i < walls.Count; i++)
            {
                walls[i].SetTileOccupied();
            }

            for (int i = 0; i < walls.Count; i++)
            {
                WallManager.ResetReferenceIndexes(walls[i]);
            }

            for (int i = 0; i < walls.Count; i++)
            {
                WallManager.StopMovingByRows(walls[i]);
            }
        }
        else
        {
            for (int i = 0; i < walls.Count; i++)
            {
                walls[i].SetStartTile(startTile.Translate(i, 0));

                walls[i].shouldUpdate = true;
                walls[i].isInRow = false;
                walls[i].transform.parent = thisTransform.parent;
                walls[i].SnapToWorld();
            }

            for (int i = 0; i < walls.Count; i++)
            {
                walls[i].SetTileOccupied();
            }

            // For rows, indexes are reset and moving stopped from the last wall back to the first,
            // the reverse of the column order.
            for (int i = walls.Count - 1; i >= 0; i--)
            {
                WallManager.ResetReferenceIndexes(walls[i]);
            }

            for (int i = walls.Count - 1; i >= 0; i--)
            {
                WallManager.StopMovingByRows(walls[i]);
            }
        }

        for (int i = 0; i < walls.Count; i++)
        {
            walls[i].EventStopAnimateSelecting();
        }

        if (isInValidTile)
        {
            UpdateWallsInFloorMap();
            // With shouldFinish set, selection ends. A button press can instead pass it to the
            // wall at startTile plus the touched offset; for example, start (8,4) with offset
            // (2,0) selects the wall at (10,4).
            if (shouldFinish)
            {
                anchorWall.SetState(TileObject.State.PLACED);
                anchorWall.UnSelect();
                if (shouldSelectTouchedWall)
                {
                    Tile tile = startTile + touchedOffsetTile;
                    for (int i = 0; i < walls.Count; i++)
                    {
                        if (walls[i].startTile.IsEqual(tile))
                        {
                            walls[i].SetOldStartTile(null);
                            walls[i].SetState(TileObject.State.SELECTING);
                            break;
                        }
                    }
                }
            }
            else
            {
                // Reset so that the anchor's new selection is not treated as made in the current
                // frame.
                markedFrameId = -1;
                anchorWall.SetOldStartTile(null);
                anchorWall.SetState(TileObject.State.SELECTING);
                anchorWall.isInValidTile = true;
                anchorWall.EventAnimateSelecting();
            }
        }
        else
        {
            anchorWall.SetState(TileObject.State.PLACED);
            anchorWall.UnSelect();
        }
		// Paths are recalculated only if the run changed place, ended on an invalid spot, or was
		// rotated, and the caller allowed it.
		if(!originalTile.IsEqual(startTile) || !isInValidTile || rotated){
        	if (removeFromBlockPath)
            {
                ObjectManager.Instance.RecalculatePathWallRow(walls);
            }
        }
        if (Global.isScreenLoaded)
        {
            AudioManager.Instance.PlayPlaceSound(Type.WALL);
        }
        isActive = false;
    }

    /// <summary>
    /// Puts every wall back at startTile offset by its index without committing tiles. This is used
    /// after an invalid lift-off.
    /// </summary>
    private void UpdateWallsPositions()
    {
        if (numXTilesOccupied == 1)
        {
            for (int i = 0; i < walls.Count; i++)
            {
                Tile tile = startTile.Translate(0, i);
                walls[i].SetStartTileInRows(tile);
            }
        }
        else
        {
            for (int i = 0; i < walls.Count; i++)
            {
                walls[i].SetStartTileInRows(startTile.Translate(i, 0));
            }
        }
    }

    /// <summary>
    /// Set by Rotate so that Release recalculates paths even if the start tile comes back
    /// unchanged.
    /// </summary>
    private bool rotated = false;
    #region SPECIAL_METHOD
    /// <summary>
    /// Rotates the run about the anchor wall and swaps the spans. It then re-derives startTile from
    /// the first wall and, when the spot is valid, refreshes every saved snapshot.
    /// </summary>
    public void Rotate()
    {
        MoveWallsOut();
        // The pre-rotation state is kept as the fallback only if it was a valid placement.
        if (isInValidTile)
        {
            oldNumXTilesOccupied = numXTilesOccupied;
            oldNumYTilesOccupied = numYTilesOccupied;
            oldStartTile.Copy(startTile);
        }
        for (int i = 0; i < walls.Count; i++)
        {
            if (walls[i] != anchorWall)
            {
                walls[i].Rotate(anchorWall);
            }
            walls[i].SnapToWorld();
        }

        // The ends are read after the walls are rotated and snapped, so the comparison below uses
        // the new positions.
        Tile firstWallTilePos = walls[0].startTile;
        Tile lastWallTilePos = walls[walls.Count - 1].startTile;
        if (numXTilesOccupied == 1)
        {
            numXTilesOccupied = numYTilesOccupied;
            numYTilesOccupied = 1;
            // Reversal keeps walls[0] at the lowest coordinate so that list order matches
            // Translate offsets. Example: walls with new x values 12, 11, 10 are reversed to 10,
            // 11, 12.
            if (firstWallTilePos.xPos > lastWallTilePos.xPos)
            {
                walls.Reverse();
            }
        }
        else
        {
            numYTilesOccupied = numXTilesOccupied;
            numXTilesOccupied = 1;
            if (firstWallTilePos.yPos > lastWallTilePos.yPos)
            {
                walls.Reverse();
            }
        }
        SetStartTile(walls[0].startTile.Clone());
        movingOffset = Vector3.zero;
        SnapToWorld();

        if (isInValidTile)
        {
            oldNumXTilesOccupied = numXTilesOccupied;
            oldNumYTilesOccupied = numYTilesOccupied;
            oldStartTile.Copy(startTile);
            movingValidTile.Copy(startTile);
            movingValidNumXTiles = numXTilesOccupied;
            movingValidNumYTiles = numYTilesOccupied;
            UpdateWallsMovingValidTiles();
        }
        MoveWallsIn();

        // Lifts the run to the moving-building depth above its shadow, the same lift SetState
        // applies when entering SELECTING.
        movingOffset = Vector3.up * (ZDepthMap.Get(ZDepthMap.Type.MOVE_BUILDING) - shadowPos.y);
        SnapToWorld();
        ShowSelectionHighLight(isInValidTile);
        AddDirectionArrows();
        rotated = true;
    }
    #endregion

    private void UpdateWallsMovingValidTiles()
    {
        if (numXTilesOccupied == 1)
        {
            for (int i = 0; i < walls.Count; i++)
            {
                // In a column, wall i falls back to startTile shifted i tiles along y; in a row,
                // along x.
                walls[i].SetMovingValidTile(startTile.Translate(0, i));
            }
        }
        else
        {
            for (int i = 0; i < walls.Count; i++)
            {
                walls[i].SetMovingValidTile(startTile.Translate(i, 0));
            }
        }
    }

    private void UpdateWallsOriginalTiles()
    {
        for (int i = 0; i < walls.Count; i++)
        {
            walls[i].UpdateOriginalTile();
        }
    }

    private void UpdateWallsInFloorMap()
    {
        for (int i = 0; i < walls.Count; i++)
        {
            walls[i].UpdatePositionInFloorMap();
        }
    }

    #region IN_FLOOR
    public override bool SetStartTile(Tile tile)
    {
        // Copies the tile, so later changes to the caller's Tile do not move the run, then reports
        // whether the new spot is valid.
        startTile.Copy(tile);
        return ValidatePosition();
    }

    public override void SetButtonsInfoEditMode()
    {
        this.uiObjectInfo.Clear();
        // Rotation is offered only for runs of more than one wall, and removal is always offered.
        if (walls.Count > 1)
        {
            this.uiObjectInfo.Add(UIObjectInfo.ButtonType.ROTATE_ROW);
        }
        this.uiObjectInfo.Add(UIObjectInfo.ButtonType.REMOVE_IN_EDIT_MODE);
    }

    /// <summary>
    /// Releases the run without a path recalculation and adds each wall to the edit building list,
    /// last wall first. It then drops the walls from the surround blocks, empties the run and ends
    /// selection.
    /// </summary>
    public void AddWallsBuildingToList()
    {
        RemoveDirectionArrows();
        UnSelect(false, true);
        Release(false);
        if (this.walls != null)
        {
            for (int i = walls.Count - 1; i >= 0; i--)
            {
                EditVillageUI.Instance.AddBuildingToList(walls[i], 1, true, false, false, false, true);
            }
        }
        ObjectManager.Instance.RemoveWallListFromSurroundBlocks(walls, true);
        walls.Clear();
        if (ObjectManager.Instance.currentObject != null)
        {
            ObjectManager.Instance.currentObject.UnSelect();
            ObjectManager.Instance.ResetCurrentObject();
        }
        SetState(State.PLACED);
    }

    /// <summary>
    /// A single-wall run gets an empty button list. Upgrade buttons appear only when some wall is
    /// below max and the total fits the resource's storage capacity.
    /// </summary>
    public override void SetButtonsInfo()
    {
        this.uiObjectInfo.Clear();
        if (walls.Count > 1)
        {
            this.uiObjectInfo.Add(UIObjectInfo.ButtonType.ROTATE_ROW);
            if (!IsAllMaxLevel())
            {
                if (GetUpgradeGoldCost() <= HUDUser.Instance.GetMaxGoldCapacity())
                {
                    this.uiObjectInfo.Add(UIObjectInfo.ButtonType.UPGRADE_MULTI_WALL_GOLD);
                }
                if (CanUpgradeWater() && GetUpgradeWaterCost() <= HUDUser.Instance.GetMaxWaterCapacity())
                {
                    this.uiObjectInfo.Add(UIObjectInfo.ButtonType.UPGRADE_MULTI_WALL_ELIXIR);
                }
            }
        }
        
    }
    #endregion
    #region private_methods
    public override void SetState(State newState)
    {
        // oldState keeps the state being left before the switch acts on the new one.
        oldState = state;
        state = newState;
        switch (state)
        {
            case State.NULL:
                break;
            case State.PLACED:
                if (ObjectManager.Instance.tempTileObject == null)
                {
                    BaseResourceBuilding.ShowCollectButtons();
                }
                if (eventHandler != null)
                {
                    eventHandler.SendMessage("ResetCurrentObject");
                }
                movingOffset = Vector3.zero;
                break;
            case State.SELECTING:
                markedFrameId = Global.frameId;
                if (canMove)
                {
                    RemoveDirectionArrows();
                    AddDirectionArrows();
                }
                if (!BuildingReference.IsTombStone(type))
                {
                    if (objectManager.tempTileObject == null)
                    {
                        UIManager.Instance.ShowButtonsInfo(this);
                    }
                }
                HideSelectionHighLight();
                // Raises the run above its shadow to the moving-building depth while selected.
                movingOffset = Vector3.up * (ZDepthMap.Get(ZDepthMap.Type.MOVE_BUILDING) - shadowPos.y);
                break;
            case State.MOVING:
                ValidatePosition();
                break;
            case State.FINISH_MOVING:
                movingOffset = Vector3.zero;
                BaseResourceBuilding.ShowCollectButtons();
                UIManager.Instance.HideButtonsInfo(this);
                if (objectManager.tempTileObject == null)
                {
                    if (!originalTile.IsInvalid())
                    {
                        originalTile.BeInvalid();
                    }
                }
                // Leaving a move puts the run back at oldStartTile, which holds the last position
                // that validated.
                SetStartTile(oldStartTile);
                movingValidTile.Copy(startTile);
                RemoveDirectionArrows();
                break;
        }
        SnapToWorld();
        // hasMoved is cleared here only when finishing a move onto a valid spot.
        if (isInValidTile && hasMoved)
        {
            if (state == State.FINISH_MOVING)
            {
                hasMoved = false;
            }
        }
    }

    /**
     * Positions
     */
    public override Tile GetEndTile()
    {
        // Inclusive far corner. Example: start (8,4) with a 5x1 span gives (12,4).
        return new Tile(startTile.xPos + numXTilesOccupied - 1, startTile.yPos + numYTilesOccupied - 1);
    }
    public override Tile GetBottomTile()
    {
        // The bottom tile is the start column on the last row, so for a 5x1 row it is (8,4).
        return new Tile(startTile.xPos, startTile.yPos + numYTilesOccupied - 1);
    }
    public override Tile GetTopTile()
    {
        return new Tile(startTile.xPos + numXTilesOccupied - 1, startTile.yPos);
    }

    public override Tile GetLowestSurroundTile()
    {
        // The tile one column left of and one row below the bottom tile. For a bottom of (8,4) it
        // is (7,5).
        return GetBottomTile().Translate(-1, 1);
    }

    public override Vector3 GetCenterTilePos()
    {
        // Midpoint between the left edge of the start tile and the right edge of the end tile in
        // world space.
        return (floor.LeftTileToWorld(startTile) + floor.RightTileToWorld(GetEndTile())) * .5f;
    }

    public override void SnapToWorld(bool firstInit = false)
    {
        endTile = GetEndTile();

        Vector3 positionStart = floor.TileToWorld(startTile);
        Vector3 positionEnd = floor.TileToWorld(endTile);
        // The shadow sits midway between the world positions of the first and last tiles, plus any
        // lift, and is then nudged down by 0.01 on y.
        shadowPos = (positionStart + positionEnd) * .5f + movingOffset;

        shadowPos = new Vector3(shadowPos.x, shadowPos.y - .01f, shadowPos.z);
        // The body is shifted back in z by half of numTilesOneSideOccupied times the tile height,
        // relative to the shadow.
        float offset = (numTilesOneSideOccupied / 2) * floor.GetTileHeight();
        thisTransform.position = new Vector3(shadowPos.x, shadowPos.y, shadowPos.z - offset);
        
        if (firstInit == false)
        {
            // The highlight is redrawn during moves, and also while a temporary object is being
            // placed during selection.
            if (state == State.MOVING || (objectManager.tempTileObject != null && state == State.SELECTING))
            {
                ShowSelectionHighLight(isInValidTile);
            }
        }
    }


    /// <summary>
    /// Same check as ValidatePosition, but a valid spot also stores the current span as the old
    /// span.
    /// </summary>
    public override bool ValidatePositionWhenFinishObstacle()
    {
        // clear old position
        if (floor.IsValidTile(oldStartTile))
        {
            // Clears a square of numTilesOneSideOccupied tiles at the old start, unlike
            // EmptyPosition, which clears the run's X by Y rectangle.
            floor.SetTiles(oldStartTile, numTilesOneSideOccupied, Tile.Type.EMPTY);
        }
        if (CanBePlaced(startTile.xPos, startTile.yPos))
        {
            isInValidTile = true;
            oldNumXTilesOccupied = numXTilesOccupied;
            oldNumYTilesOccupied = numYTilesOccupied;
            oldStartTile.Copy(startTile);
            return true;
        }
        else
        {
            isInValidTile = false;
            return false;
        }

    }

    public override bool ValidatePosition()
    {
        // clear old position
        if (floor.IsValidTile(oldStartTile))
        {
            floor.SetTiles(oldStartTile, numTilesOneSideOccupied, Tile.Type.EMPTY);
        }
        if (CanBePlaced(startTile.xPos, startTile.yPos))
        {
            isInValidTile = true;
            // Only a valid spot updates oldStartTile, so it always holds the last position that
            // passed.
            oldStartTile.Copy(startTile);
            return true;
        }
        else
        {
            isInValidTile = false;
            return false;
        }
    }

    private void EmptyPosition()
    {
        // Clears the footprint recorded at the last snapshot, with both spans.
        floor.SetTiles(oldStartTile.xPos, oldStartTile.yPos, oldNumXTilesOccupied, oldNumYTilesOccupied, Tile.Type.EMPTY);
    }

    protected override void HandleButtonLiftOff()
    {
        // Touches are ignored while a popup is animating.
        if (Global.isAnimatingPopup)
        {
            return;
        }

        isHolding = false;

        switch (state)
        {
            case State.SELECTING:
            case State.MOVING:
            case State.FINISH_MOVING:
                if (isInValidTile)
                {
                    // touchLiftOff=true makes UnSelect skip its own Release, because Release is
                    // called below with shouldFinish cleared, which hands selection back to the
                    // anchor wall.
                    UnSelect(false, true);
                    if (BuildingReference.IsBuilding(type) && hasMoved)
                    {
                        if (Global.isScreenLoaded)
                        {
                            AudioManager.Instance.PlayPlaceSound(Type.WALL);
                        }
                    }
                    if (objectManager.tempTileObject == null)
                    {
                        if (!originalTile.IsInvalid())
                        {
                            // Once dropped on a valid spot with no temporary object pending, the
                            // original tile is invalidated.
                            originalTile.BeInvalid();
                        }
                    }

                    movingOffset = Vector3.zero;
                    SnapToWorld();
                    if (isInValidTile && hasMoved)
                    {
                        if (state == State.MOVING && objectManager.tempTileObject == null)
                        {
                            hasMoved = false;
                        }
                    }
                    if (objectManager.tempTileObject == null)
                    {
                        RemoveDirectionArrows();
                        SetState(TileObject.State.SELECTING);
                    }
                    else
                    {
                        SetState(TileObject.State.MOVING);
                    }
                    ResetGrassObject(movingOffset.y);

                    shouldFinish = false;
                    Release();
                    HideSelectionHighLight();
                }
                else
                {
                    // An invalid drop keeps the run held and lines the walls back up along the
                    // current startTile.
                    UpdateWallsPositions();
                   
                    AudioManager.Instance.PlaySound("incorrectPlace");
                }
                break;
        }
    } 

    protected override void HandleButtonDown(UniTouch touch)
    {
        isButtonTouchCancelled = false;

        switch (state)
        {
            case TileObject.State.NULL:
                break;
            case TileObject.State.PLACED:
                break;
            case TileObject.State.SELECTING:
                hasMoved = false;
                originalTile.Copy(startTile);
                // Stores the touch as an offset from the run's start. Example: start (8,4) with a
                // touch on (10,4) gives (2,0), which Release uses to find the touched wall.
                touchedOffsetTile = floor.WorldToTile(touch) - startTile;
                break;
            case TileObject.State.MOVING:
                touchedOffsetTile = floor.WorldToTile(touch) - startTile;
                break;
            case TileObject.State.FINISH_MOVING:
                break;
        }
    }

    protected override void HandleButtonPress(UniTouch touch)
    {
        switch (state)
        {
            case TileObject.State.SELECTING:
                // The flag is set only around this UnSelect so that its Release selects the
                // touched wall, then it is cleared for later releases.
                shouldSelectTouchedWall = true;
                UnSelect();
                shouldSelectTouchedWall = false;
                break;
        }
        isButtonTouchCancelled = true;
    }

    public override bool UnSelect(bool cancelPurchase = false, bool touchLiftOff = false, bool isForce = false, bool isInEditMode = false)
    {
        // Refuses to unselect in the frame the run was selected, unless forced.
        if (markedFrameId == Global.frameId && state == State.SELECTING && isForce == false)
        {
            return false;
        }

        // Before snapping, an invalid spot reverts to the last valid tile and the span saved by
        // Rotate.
        if (isInValidTile == false)
        {
            startTile.Copy(movingValidTile);
            numXTilesOccupied = movingValidNumXTiles;
            numYTilesOccupied = movingValidNumYTiles;
        }
        SnapToWorld();
        // On a normal unselect the run is released and placed. On a lift-off the caller does both
        // itself.
        if (touchLiftOff == false)
        {
            RemoveDirectionArrows();
            Release();
            shouldUpdate = false;
            SetState(State.PLACED);
        }
        HideSelectionHighLight();

        UIManager.Instance.HideButtonsInfo(this);
        return true;
    }

    public override void ShowSelectionHighLight(bool isValidPos)
    {
        if (highlightSelection != null)
        {
            // Any existing highlight is returned to the pool first, so at most one is spawned per
            // mover.
            MyPoolManager.Despawn(highlightSelection);
            highlightSelection = null;
        }
        if (isValidPos)
        {
            highlightSelection = MyPoolManager.Spawn("SelectionGreen");
            isHighlightSelectionValid = true;
        }
        else
        {
            highlightSelection = MyPoolManager.Spawn("SelectionRed");
            isHighlightSelectionValid = false;
        }
        highlightSelection.parent = thisTransform;
        highlightSelection.position = new Vector3(shadowPos.x, movingOffset.y + ZDepthMap.Get(ZDepthMap.Type.HIGHLIGHT), shadowPos.z);

        Transform plane = highlightSelection.Find("Plane");
        // Plane axes are swapped relative to the tile spans, so the y span scales x and the x span
        // scales z. Example: a 5x1 row scales z by 5 and tiles the texture (1,5).
        plane.localScale = new Vector3(highLightLocalScale.x * numYTilesOccupied, highLightLocalScale.y, highLightLocalScale.z * numXTilesOccupied);

        plane.GetComponent<Renderer>().material.SetTextureScale("_MainTex", new Vector2(numYTilesOccupied, numXTilesOccupied));
        ResetGrassObject(movingOffset.y);
    }
    public override void HideSelectionHighLight()
    {
        if (highlightSelection != null)
        {
            MyPoolManager.Despawn(highlightSelection);
            highlightSelection = null;
            isHighlightSelectionValid = false;
        }
    }
    #endregion
    #region ARROWS

    public Tile GetNorthWestTile()
    {
        // Tile at the middle of the top edge, using integer halving. Example: start (8,4) with a
        // 4x1 span gives (9,4), since (4-1)/2 is 1.
        return new Tile(startTile.xPos + (numXTilesOccupied - 1) / 2, startTile.yPos);
    }

    public Tile GetNorthEastTile()
    {
        // Tile at the middle of the right edge. For a 1x5 column at (8,4) it is (8,6).
        return new Tile(startTile.xPos + numXTilesOccupied - 1, startTile.yPos + (numYTilesOccupied - 1) / 2);
    }

    public Tile GetSouthEastTile()
    {
        return new Tile(startTile.xPos + (numXTilesOccupied - 1) / 2, startTile.yPos + numYTilesOccupied - 1);
    }

    public Tile GetSouthWestTile()
    {
        return new Tile(startTile.xPos, startTile.yPos + (numYTilesOccupied - 1) / 2);
    }

    public override void AddDirectionArrows(bool forceAdd = false)
    {
        // Arrows are drawn only on the game screen.
        if (Director.Instance.currentScreenId != (int) Director.ScreenType.GAME)
        {
            return;
        }
        Transform knot;

        Vector3 firstPos;
        Vector3 secondPos = Vector3.zero;
        if (arrows == null)
        {
            arrows = MyPoolManager.Spawn("DirectionArrows");
        }
        arrows.parent = thisTransform;

        // Parity of the longer span decides whether there is a single middle tile. Equal spans
        // fall to the y span.
        bool isOdd = true;
        if (numXTilesOccupied > numYTilesOccupied)
        {
            isOdd = !(numXTilesOccupied % 2 == 0);
        }
        else
        {
            isOdd = !(numYTilesOccupied % 2 == 0);
        }

        if (isOdd)
        {
            knot = arrows.Find("NW");
            firstPos = floor.TileToWorld(GetNorthWestTile(), movingOffset.y + ZDepthMap.Get(ZDepthMap.Type.HIGHLIGHT));
            // With an odd span, each arrow sits on its middle tile, pushed half a tile width
            // outward: left for NW and SW, right for NE and SE.
            firstPos.Set(firstPos.x - Floor.tileWidth / 2, firstPos.y, firstPos.z);
            knot.position = firstPos;

            knot = arrows.Find("NE");
            firstPos = floor.TileToWorld(GetNorthEastTile(), movingOffset.y + ZDepthMap.Get(ZDepthMap.Type.HIGHLIGHT));
            firstPos.Set(firstPos.x + Floor.tileWidth / 2, firstPos.y, firstPos.z);
            knot.position = firstPos;

            knot = arrows.Find("SE");
            firstPos = floor.TileToWorld(GetSouthEastTile(), movingOffset.y + ZDepthMap.Get(ZDepthMap.Type.HIGHLIGHT));
            firstPos.Set(firstPos.x + Floor.tileWidth / 2, firstPos.y, firstPos.z);
            knot.position = firstPos;

            knot = arrows.Find("SW");
            firstPos = floor.TileToWorld(GetSouthWestTile(), movingOffset.y + ZDepthMap.Get(ZDepthMap.Type.HIGHLIGHT));
            firstPos.Set(firstPos.x - Floor.tileWidth / 2, firstPos.y, firstPos.z);
            knot.position = firstPos;
        }
        else
        {
            // With an even span there is no middle tile, so the arrows on the long sides are
            // averaged between two points.
            if (numXTilesOccupied > numYTilesOccupied)
            {
                knot = arrows.Find("NW");
                firstPos = floor.TileToWorld(GetNorthWestTile(), movingOffset.y + ZDepthMap.Get(ZDepthMap.Type.HIGHLIGHT));
                secondPos.Set(firstPos.x - Floor.tileWidth / 2, firstPos.y, firstPos.z);

                firstPos.Set(firstPos.x, firstPos.y, firstPos.z + Floor.tileHeight / 2);
                // The average of (x-w/2,z) and (x,z+h/2) places NW at a quarter tile width left
                // and a quarter tile height up in z from its tile.
                knot.position = (firstPos + secondPos) / 2;

                knot = arrows.Find("SE");
                firstPos = floor.TileToWorld(GetSouthEastTile(), movingOffset.y + ZDepthMap.Get(ZDepthMap.Type.HIGHLIGHT));
                secondPos.Set(firstPos.x + Floor.tileWidth, firstPos.y, firstPos.z + Floor.tileHeight / 2);

                firstPos.Set(firstPos.x + Floor.tileWidth / 2, firstPos.y, firstPos.z);
                // The average of (x+w/2,z) and (x+w,z+h/2) places SE three quarters of a tile
                // width right and a quarter tile height up in z.
                knot.position = (firstPos + secondPos) / 2;

                knot = arrows.Find("NE");
                firstPos = floor.TileToWorld(GetNorthEastTile(), movingOffset.y + ZDepthMap.Get(ZDepthMap.Type.HIGHLIGHT));
                firstPos.Set(firstPos.x + Floor.tileWidth / 2, firstPos.y, firstPos.z);
                knot.position = firstPos;

                knot = arrows.Find("SW");
                firstPos = floor.TileToWorld(GetSouthWestTile(), movingOffset.y + ZDepthMap.Get(ZDepthMap.Type.HIGHLIGHT));
                firstPos.Set(firstPos.x - Floor.tileWidth / 2, firstPos.y, firstPos.z);
                knot.position = firstPos;
            }
            else
            {
                knot = arrows.Find("NW");
                firstPos = floor.TileToWorld(GetNorthWestTile(), movingOffset.y + ZDepthMap.Get(ZDepthMap.Type.HIGHLIGHT));
                firstPos.Set(firstPos.x - Floor.tileWidth / 2, firstPos.y, firstPos.z);
                knot.position = firstPos;

                knot = arrows.Find("SE");
                firstPos = floor.TileToWorld(GetSouthEastTile(), movingOffset.y + ZDepthMap.Get(ZDepthMap.Type.HIGHLIGHT));
                firstPos.Set(firstPos.x + Floor.tileWidth / 2, firstPos.y, firstPos.z);
                knot.position = firstPos;

                knot = arrows.Find("NE");
                firstPos = floor.TileToWorld(GetNorthEastTile(), movingOffset.y + ZDepthMap.Get(ZDepthMap.Type.HIGHLIGHT));
                secondPos.Set(firstPos.x + Floor.tileWidth, firstPos.y, firstPos.z - Floor.tileHeight / 2);

                firstPos.Set(firstPos.x + Floor.tileWidth / 2, firstPos.y, firstPos.z);
                // For an even column, NE averages to three quarters of a tile width right and a
                // quarter tile height down in z.
                knot.position = (firstPos + secondPos) / 2;

                knot = arrows.Find("SW");
                firstPos = floor.TileToWorld(GetSouthWestTile(), movingOffset.y + ZDepthMap.Get(ZDepthMap.Type.HIGHLIGHT));
                secondPos.Set(firstPos.x, firstPos.y, firstPos.z - Floor.tileHeight / 2);

                firstPos.Set(firstPos.x - Floor.tileWidth / 2, firstPos.y, firstPos.z);
                // SW averages to a quarter tile width left and a quarter tile height down in z.
                knot.position = (firstPos + secondPos) / 2;
            }
        }
        // Arrows start fully transparent and fade to opaque over fadeTime each time they are
        // placed.
        SpriteManager.SetColor(arrows.gameObject, new Color(1, 1, 1, 0));
        SpriteManager.ColorTo(arrows.gameObject, new Color(1, 1, 1, 1), fadeTime);
    }

    public override void RemoveDirectionArrows()
    {
        if (arrows != null)
        {
            DespawnArrows();
        }
    }
    public override void DespawnArrows()
    {
        if (arrows != null)
        {
            // The pooled arrows are nulled after despawn so that the next AddDirectionArrows
            // spawns a fresh set.
            MyPoolManager.Despawn(arrows);
            arrows = null;
        }
    }
	#endregion
}
