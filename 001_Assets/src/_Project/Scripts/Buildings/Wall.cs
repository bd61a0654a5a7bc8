/*
 * Wall is a building that shows one of four sprite frames ("both", "right", "left", "pillar")
 * chosen from an integer connection code, and it hands the row logic to WallManager: it registers
 * itself when building finishes or a fight screen loads, and it removes itself when destroyed in a
 * fight. The sprite component is cached in PrepareAfterInit and again in FinishBuildingCallback,
 * and until that happens every image update returns without recording anything. In edit mode the
 * class replaces the base state machine so that selecting, moving and placing also drive
 * EditingWallManager's shapes and this wall's four direction arrows. The committed image index and
 * an edit-mode preview index are tracked separately, so a drag preview can be rolled back with
 * ResetWallImageDirection.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class Wall : BuildingAnimation
{
    /// <summary>
    /// Set back to -1 by Destroy and ResetInEditMode; otherwise it is only written from outside
    /// this class.
    /// </summary>
    public int listIndex = -1;
    /// <summary>
    /// Written through SetConnectedNumber and zeroed on Destroy or an edit-mode reset;
    /// GetConnectedWall reports it capped at 5.
    /// </summary>
    public int numWallsConnected;
    private bool canReceiveTouch = true;
    /// <summary>
    /// -1 means no frame has been applied yet, so the next UpdateWallImage call passes its equality
    /// guard for any value.
    /// </summary>
    public int currentSpriteIndex = -1;
    /// <summary>
    /// Preview index used while dragging in edit mode; UpdateWallImage sets it equal to the
    /// committed index.
    /// </summary>
    public int currentSpriteIndexInEditMode = -1;
    public bool isInRow;

    /// <summary>
    /// Gives the edit-mode arrow tiles an offset of (5 - 1) / 2 = 2 tiles from startTile.
    /// </summary>
    private int numTileInEditMode = 5;

    private tk2dSprite spriteImage;

    /// <summary>
    /// Maps the code to a frame: 8 is "both", 4 is "right", 2 is "left", and every other value, for
    /// example 6 or 0, is "pillar". The call is skipped when the code is already applied, unless
    /// forceUpdate is set. Both indices are updated afterwards.
    /// </summary>
    public void UpdateWallImage(int val, bool forceUpdate = false)
    {
        if (spriteImage == null)
            return;
        if (currentSpriteIndex == val && !forceUpdate)
            return;
        if (val == 8)
        {
            spriteImage.SetSprite("both");
        }
        else if (val == 4)
        {
            spriteImage.SetSprite("right");
        }
        else if (val == 2)
        {
            spriteImage.SetSprite("left");
        }
        else
        {
            spriteImage.SetSprite("pillar");
        }
        currentSpriteIndex = val;
        currentSpriteIndexInEditMode = val;
    }

    /// <summary>
    /// Merges the dragged direction into the preview frame. For example, a preview of 4 (right)
    /// followed by val 2 becomes "both", but a preview of 0 followed by val 2 becomes "left".
    /// Values outside 0, 2 and 4 change no sprite, yet they are still stored as the preview index.
    /// </summary>
    public void UpdateWallImageInEditMode(int val)
    {
        if (spriteImage == null)
            return;
        // A value already shown, either as the committed frame or as the preview, causes no work.
        if ((currentSpriteIndex == val) || (currentSpriteIndexInEditMode == val))
            return;
        switch (val)
        {
            case 2:
                if (currentSpriteIndexInEditMode == 4 || currentSpriteIndexInEditMode == 8)
                    spriteImage.SetSprite("both");
                else
                    spriteImage.SetSprite("left");
                break;
            case 4:
                if (currentSpriteIndexInEditMode == 2 || currentSpriteIndexInEditMode == 8)
                    spriteImage.SetSprite("both");
                else
                    spriteImage.SetSprite("right");
                break;
            case 0:
                spriteImage.SetSprite("pillar");
                break;
        }
        currentSpriteIndexInEditMode = val;
    }

    /// <summary>
    /// Re-applies the committed frame with forceUpdate, which discards any edit-mode preview
    /// because UpdateWallImage also resets the preview index.
    /// </summary>
    public void ResetWallImageDirection()
    {
        UpdateWallImage(currentSpriteIndex, true);
    }
    /// <summary>
    /// Stores a clone of the given tile, or of startTile when no tile is passed.
    /// </summary>
    public void SetOldStartTile(Tile aTile = null)
    {
        if (aTile == null)
            oldStartTile = startTile.Clone();
        else
            oldStartTile = aTile.Clone();
    }

    public void EventAnimateSelecting()
    {
        AnimateSelecting();
    }

    public void EventStopAnimateSelecting()
    {
        StopAnimateSelecting();
    }

    public void SetMovingValidTile(Tile aTile)
    {
        movingValidTile.Copy(aTile);
    }

    public void UpdateOriginalTile()
    {
        originalTile.Copy(startTile);
    }

    public void SetConnectedNumber(int number)
    {
        numWallsConnected = number;
    }

    #region Override Functions
    /// <summary>
    /// Scale and offset are assigned before base.Awake runs.
    /// </summary>
    public override void Awake()
    {
        spriteScale = new Vector3(1, 1, 1);
        spriteOffset = new Vector3(0, 0, 6);
        base.Awake();
    }

    public override void SubInit(JSONArray dataArr)
    {

    }

    /// <summary>
    /// Marks the reference as a wall group, caches the sprite, and shows a lone pillar; the call
    /// takes effect because currentSpriteIndex still starts at -1.
    /// </summary>
    public override void PrepareAfterInit()
    {
        reference.groupType = (int)BuildingReference.GroupType.WALL;
        spriteImage = buildingPrefab.buildingSprite.GetComponent<tk2dSprite>();
        UpdateWallImage(0);
    }


    /// <summary>
    /// The list is rebuilt from scratch. Row selection is offered only on a valid tile that
    /// WallManager reports as connected, while removal is always offered.
    /// </summary>
    public override void SetButtonsInfoEditMode()
    {
        uiObjectInfo.Clear();

        if (floor.IsValidTile(startTile) && WallManager.HasWallConnect(startTile))
            uiObjectInfo.Add(UIObjectInfo.ButtonType.SELECT_ROW);
        uiObjectInfo.Add(UIObjectInfo.ButtonType.REMOVE_IN_EDIT_MODE);
    }

    /// <summary>
    /// Owner actions are skipped while viewing another player. The elixir upgrade needs a level
    /// above 7 as well as below the maximum; for example, level 8 with a maximum of 11 gets both
    /// upgrade buttons, and level 5 gets only gold.
    /// </summary>
    public override void SetButtonsInfo()
    {
        base.SetButtonsInfo();
        if (!Global.isViewingOther)
        {
            if (floor.IsValidTile(startTile) && WallManager.HasWallConnect(startTile))
                uiObjectInfo.Add(UIObjectInfo.ButtonType.SELECT_ROW);
            if (level < reference.maxLevel)
                uiObjectInfo.Add(UIObjectInfo.ButtonType.UPGRADE_GOLD);
            if (level < reference.maxLevel && level > 7)
                uiObjectInfo.Add(UIObjectInfo.ButtonType.UPGRADE_ELIXIR);
        }
        
    }

    public override void SetInfoBarType()
    {
        infoBarTypes.Add(UIPopupInfo.BarType.HIT_POINT);
    }

    #region Remove Wall
    /// <summary>
    /// Walls leave WallManager here only on the fight screen.
    /// </summary>
    public override void RemoveAroundWalls()
    {
        if (Director.Instance.IsFightScreen())
        {
            WallManager.Remove(this);
        }
    }
    public override void AddDestroyAchievement()
    {
        UIAchievements.UpdateAchievement((int)AchievementReference.AchievementType.DESTROY_WALLS, 1);
    }

    #endregion
    #region Finish Building

    /// <summary>
    /// The committed index is cleared first so the next image update cannot be skipped as
    /// unchanged. changeTarget is always passed to the base as false. Walls that are upgrading are
    /// not added to WallManager again.
    /// </summary>
    public override void FinishBuilding(bool isReload, bool changeTarget = false)
    {
        currentSpriteIndex = -1;
        base.FinishBuilding(isReload, false);
        if (!isUpgrading)
        {
            WallManager.Add(this, isReload);
        }
    }

    /// <summary>
    /// The sprite component is fetched again before WallManager is asked to refresh the frame, with
    /// the update forced.
    /// </summary>
    public override void FinishBuildingCallback()
    {
        spriteImage = buildingPrefab.buildingSprite.GetComponent<tk2dSprite>();
        WallManager.UpdateImage(this, true);
    }

    /// <summary>
    /// Fight-screen walls register as a reload, with the same flag FinishBuilding receives on
    /// reload.
    /// </summary>
    public override void InitDataForFightScreen()
    {
        base.InitDataForFightScreen();
        WallManager.Add(this, true);
    }

    /// <summary>
    /// Connection state is cleared before the base teardown.
    /// </summary>
    public override void Destroy()
    {
        listIndex = -1;
        numWallsConnected = 0;
        currentSpriteIndex = -1;
        base.Destroy();
    }

    /// <summary>
    /// Example: 7 connected walls reports 5.
    /// </summary>
    public override int GetConnectedWall()
    {
        return Mathf.Min(5, numWallsConnected);
    }

    #endregion

    /// <summary>
    /// Rotates startTile about the anchor wall's startTile and writes the result back into the same
    /// Tile object.
    /// </summary>
    public void Rotate(Wall anchor)
    {
        Tile result = startTile.Rotate(anchor.startTile, true);
        startTile.Copy(result);
    }

    public void SetTileOccupied()
    {
        floor.SetTiles(startTile, numTilesOneSideOccupied, Tile.Type.OCCUPIED);
    }

    public void SetStartTileInRows(Tile newTile)
    {
        startTile.Copy(newTile);
    }
    /// <summary>
    /// Moves this wall's footprint from originalTile to startTile on the current screen; any
    /// exception is logged and not rethrown.
    /// </summary>
    public void UpdatePositionInFloorMap()
    {
        try
        {
            Director.Instance.currentScreen.ItemToNewPlace(originalTile, startTile, numTilesOneSideOccupied, this);
        }
        catch (System.ArgumentNullException excep)
        {
            Debug.LogError("ArgumentNullException " + excep.ToString());
        }
        catch (System.Exception excep)
        {
            Debug.LogError("Second ArgumentNullException " + excep.ToString());
        }
    }

    /// <summary>
    /// While moving or placed as part of a row, the last valid drag tile is saved instead of the
    /// live startTile.
    /// </summary>
    protected override Tile GetValidTileToSave()
    {
        return (state == TileObject.State.MOVING || isInRow) ? movingValidTile : startTile;
    }
    #region Edit Mode Functions

    /// <summary>
    /// Detaches the wall from its row and shows the lone pillar frame; this only takes effect when
    /// the committed index is not already 0.
    /// </summary>
    public void ResetInEditMode()
    {
        listIndex = -1;
        numWallsConnected = 0;
        UpdateWallImage(0);
    }

    public void ResetCurrentImageIndex()
    {
        currentSpriteIndex = -1;
        currentSpriteIndexInEditMode = -1;
    }
    /// <summary>
    /// Wall shapes stop on every unselect except a touch lift-off.
    /// </summary>
    public override bool UnSelect(bool cancelPurchase = false, bool touchLiftOff = false, bool isForce = false ,bool isInEditMode = false)
    {
        if (!touchLiftOff && EditingWallManager.Instance != null)
        {
            EditingWallManager.Instance.StopShapes();
        }
        return base.UnSelect(cancelPurchase, touchLiftOff, isForce, isInEditMode);
    }
    /// <summary>
    /// Outside edit mode, or when forced, the base arrows are used. In edit mode there are no
    /// arrows when two or fewer walls are available or when the screen is not GAME, and arrows that
    /// already exist are just faded back in.
    /// </summary>
    public override void AddDirectionArrows(bool forceAdd = false)
    {
        if (!Global.isEditMode || forceAdd)
        {
            base.AddDirectionArrows(false);
        }
        else
        {
            if (EditingWallManager.Instance.numWallAvailable <= 2)
                return;
			if (Director.Instance.currentScreenId != (int) Director.ScreenType.GAME)
				return;
            if (directionArrows != null)
            {
                SpriteManager.ColorTo(directionArrows.go, new Color(1, 1, 1, 1), fadeTime);
                return;
            }

            Vector3 worldPos;
            Color startColor = Color.white;
            startColor.a = 0;

            directionArrows = MyPoolManager.Spawn("DirectionArrows").GetComponent<DirectionArrows>();
            directionArrows.trans.parent = thisTransform;

            // Each arrow sits half a tile outward from its edit-mode tile. It is hidden when fewer
            // than two walls fit in that direction, and otherwise it bobs toward a point a quarter
            // tile back toward the wall.
            worldPos = floor.TileToWorld(GetNorthWestTileEditMode(), ZDepthMap.Get(ZDepthMap.Type.HIGHLIGHT));
            worldPos.Set(worldPos.x - Floor.tileWidth / 2.0f, worldPos.y, worldPos.z);
            directionArrows.spriteNW.transform.position = worldPos;
            if (EditingWallManager.Instance.wallInfo.numWallUp < 2)
                directionArrows.spriteNW.gameObject.SetActive(false);
            else
            {
                // Moving back a quarter tile in x and z from the half-tile outward point gives the
                // target of the ping-pong tween.
                worldPos.Set(worldPos.x + Floor.tileWidth / 4, worldPos.y, worldPos.z - Floor.tileHeight / 4);

                AnimateArrowsWhileSelectingWall(
                    directionArrows.spriteNW.gameObject,
                    worldPos
                    );
            }

            worldPos = floor.TileToWorld(GetNorthEastTileEditMode(), ZDepthMap.Get(ZDepthMap.Type.HIGHLIGHT));
            worldPos.Set(worldPos.x + Floor.tileWidth / 2.0f, worldPos.y, worldPos.z);
            directionArrows.spriteNE.transform.position = worldPos;
            if (EditingWallManager.Instance.wallInfo.numWallRight < 2)
                directionArrows.spriteNE.gameObject.SetActive(false);
            else
            {
                worldPos.Set(worldPos.x - Floor.tileWidth / 4, worldPos.y, worldPos.z - Floor.tileHeight / 4);

                AnimateArrowsWhileSelectingWall(
                    directionArrows.spriteNE.gameObject,
                    worldPos
                    );
            }

            worldPos = floor.TileToWorld(GetSouthEastTileEditMode(), ZDepthMap.Get(ZDepthMap.Type.HIGHLIGHT));
            worldPos.Set(worldPos.x + Floor.tileWidth / 2.0f, worldPos.y, worldPos.z);
            directionArrows.spriteSE.transform.position = worldPos;
            if (EditingWallManager.Instance.wallInfo.numWallDown < 2)
                directionArrows.spriteSE.gameObject.SetActive(false);
            else
            {
                worldPos.Set(worldPos.x - Floor.tileWidth / 4, worldPos.y, worldPos.z + Floor.tileHeight / 4);
                AnimateArrowsWhileSelectingWall(
                    directionArrows.spriteSE.gameObject,
                    worldPos
                    );
            }

            worldPos = floor.TileToWorld(GetSouthWestTileEditMode(), ZDepthMap.Get(ZDepthMap.Type.HIGHLIGHT));
            worldPos.Set(worldPos.x - Floor.tileWidth / 2.0f, worldPos.y, worldPos.z);
            directionArrows.spriteSW.transform.position = worldPos;
            if (EditingWallManager.Instance.wallInfo.numWallLeft < 2)
                directionArrows.spriteSW.gameObject.SetActive(false);
            else
            {
                worldPos.Set(worldPos.x + Floor.tileWidth / 4, worldPos.y, worldPos.z + Floor.tileHeight / 4);
                AnimateArrowsWhileSelectingWall(
                    directionArrows.spriteSW.gameObject,
                    worldPos
                    );
            }

            // The arrows start fully transparent and fade to opaque over fadeTime.
            SpriteManager.SetColor(directionArrows.go, startColor, true);
            SpriteManager.ColorTo(directionArrows.go, new Color(1, 1, 1, 1), fadeTime);
        }
        
    }

    /// <summary>
    /// Tweens are stopped and the arrows reset before they return to the pool, and the field is
    /// cleared so that AddDirectionArrows spawns fresh ones.
    /// </summary>
    public override void DespawnArrows()
    {
        if (directionArrows != null)
        {
            StopAnimateArrows();
            directionArrows.Reset();
            MyPoolManager.Despawn(directionArrows.trans);
            directionArrows = null;
        }
    }

    /// <summary>
    /// Cancelling first stops tweens from stacking on the same object. A repeat of -1 loops the
    /// ping-pong with no end.
    /// </summary>
    private void AnimateArrowsWhileSelectingWall(GameObject obj, Vector3 newPos)
    {
        LeanTween.cancel(obj);
        LeanTween.move(obj, newPos, colorAnimateSeconds).setLoopPingPong().setRepeat(-1);
    }

    private void StopAnimateArrows()
    {
        LeanTween.cancel(directionArrows.spriteNW.gameObject);
        LeanTween.cancel(directionArrows.spriteNE.gameObject);
        LeanTween.cancel(directionArrows.spriteSE.gameObject);
        LeanTween.cancel(directionArrows.spriteSW.gameObject);
    }

    /// <summary>
    /// With startTile (10, 10) this gives (10, 8); the other three tiles shift x or y by the same
    /// 2.
    /// </summary>
    public Tile GetNorthWestTileEditMode()
    {
        return new Tile(startTile.xPos, startTile.yPos - (numTileInEditMode - 1) / 2);
    }

    public Tile GetNorthEastTileEditMode()
    {
        return new Tile(startTile.xPos + (numTileInEditMode - 1) / 2, startTile.yPos);
    }

    public Tile GetSouthEastTileEditMode()
    {
        return new Tile(startTile.xPos, startTile.yPos + (numTileInEditMode - 1) / 2);
    }

    public Tile GetSouthWestTileEditMode()
    {
        return new Tile(startTile.xPos - (numTileInEditMode - 1) / 2, startTile.yPos);
    }
        
    /// <summary>
    /// In edit mode this copies the base state handling and adds the wall-specific steps. Selecting
    /// restarts the shapes, moving hands the wall to WallManager and previews a pillar, and
    /// finishing a move restores or relocates the floor tiles.
    /// </summary>
    public override void SetState(TileObject.State newState)
    {
        if (!Global.isEditMode)
            base.SetState(newState);
        else
        {
            SetShadowTempStatic();
            oldState = state;
            state = newState;
            switch (state)
            {
                case State.PLACED:
                    if (ObjectManager.Instance.tempTileObject == null)
                        BaseResourceBuilding.ShowCollectButtons();
                    if (IsResourceBuilding())
                        ShowHideCollectMarkPoint(true);
                    if (eventHandler != null)
                        eventHandler.SendMessage("ResetCurrentObject");
                    movingOffset = Vector3.zero;
                    StopAnimateSelecting();
                    HideSelectionHighLight();
                    buildingPrefab.SetZdepth(0);
                    ResetGrassObject();
                    break;
                case State.SELECTING:
                    markedFrameId = Global.frameId;
                    if (!BuildingReference.IsTombStone(type) && objectManager.tempTileObject == null)
                    {
                        NameLabel.FadeIn();
                        if (listType != BuildingReference.ListType.DECORATIONS && listType != BuildingReference.ListType.OBSTACLES && type != TileObject.Type.BUILDERS_HUT && !IsHero())
                            LevelLabel.FadeIn();
                        UIManager.Instance.ShowButtonsInfo(this);
                    }

                    if (BuildingReference.IsBuilding(type))
                        EffectManager.Instance.Add(EffectReference.Type.AllBuildingsPlaceOnGround, GetCenterTilePos(), 2.0f, ZDepthMap.Get(ZDepthMap.Type.HIGHLIGHT));
                    if (BuildingReference.IsRock(type))
                    {
                    }
                    if (BuildingReference.IsTree(type))
                    {
                    }
                    if (BuildingReference.IsBush(type))
                    {
                    }
                    // The pickup scale, selection animation and sound run only when selection
                    // follows no state or a move.
                    if (oldState == State.NONE || oldState == State.FINISH_MOVING || oldState == State.MOVING)
                    {
                        AnimateScale();
                        AnimateSelecting();
						if (Global.isScreenLoaded)
							AudioManager.Instance.PlayPickupSound(type);
                    }
                    if (!IsInConstruction && IsDefensiveBuilding())
                        buildingPrefab.ShowUnit(true);
                    buildingPrefab.SetZdepth(0);
                    HideSelectionHighLight();
                    movingOffset = Vector3.zero;
                    // Old shapes are stopped before this wall's shapes are shown, so only one set
                    // is displayed.
                    EditingWallManager.Instance.StopShapes();
                    ShowShapes(true);
                    break;
                case State.MOVING:
                    BaseResourceBuilding.HideCollectButtons();
                    if (!IsDecoration() && !IsBomb())
                        UIManager.Instance.HideButtonsInfo(this);
                    buildingPrefab.ResetZdepth();
                    movingOffset = Vector3.up * (ZDepthMap.Get(ZDepthMap.Type.MOVE_BUILDING) - shadowPos.y);
                    ValidatePosition();
                    if (!IsInConstruction && IsDefensiveBuilding())
                        buildingPrefab.ShowUnit(false);
                    if (IsWall())
                    {
                        WallManager.StartMoving(this);
                    }
                    ShowShapes(false);
                    // Code 0 previews the pillar frame while the wall is dragged.
                    UpdateWallImageInEditMode(0);
                    break;

                case State.FINISH_MOVING:
                    movingOffset = Vector3.zero;
                    BaseResourceBuilding.ShowCollectButtons();
                    UIManager.Instance.HideButtonsInfo(this);
                    NameLabel.FadeOut();
                    if (listType != BuildingReference.ListType.DECORATIONS && listType != BuildingReference.ListType.OBSTACLES && type != TileObject.Type.BUILDERS_HUT)
                        LevelLabel.FadeOut();
                    if (BuildingReference.IsBuilding(type) && hasMoved)
                    {
                        EffectManager.Instance.Add(EffectReference.Type.AllBuildingsPlaceOnGround, GetCenterTilePos(), 2.5f, -1000);
                    }
                    // A drop on an invalid tile marks the original footprint as occupied again, or
                    // as an obstacle for obstacles and graves.
                    if (!isInValidTile)
                    {
                        if (IsObstacle() || IsGrave())
                            floor.SetTiles(originalTile, numTilesOneSideOccupied, Tile.Type.OBSTACLE);
                        else
                            floor.SetTiles(originalTile, numTilesOneSideOccupied, Tile.Type.OCCUPIED);
                    }
                    if (!IsInConstruction && IsDefensiveBuilding())
                        buildingPrefab.ShowUnit(true);
                    // Runs only when no temporary object is being placed and originalTile is still
                    // valid. Invalidating it afterwards means a later FINISH_MOVING does not
                    // relocate the footprint a second time.
                    if (objectManager.tempTileObject == null && !originalTile.IsInvalid())
                    {
                        if (!originalTile.IsEqual(startTile))
                        {
                            Director.Instance.currentScreen.ItemToNewPlace(originalTile, startTile, numTilesOneSideOccupied, this);
                            Director.Instance.currentScreen.ItemFinishMoving(go);
                        }

                        if (type == TileObject.Type.TOWN_HALL)
                            CalculateGatePos();

                        originalTile.BeInvalid();
                    }

                    RemoveDirectionArrows();
                    break;
            }
            SnapToWorld();
            // hasMoved is cleared only after a finished move that ended on a valid tile.
            if (isInValidTile && hasMoved && state == State.FINISH_MOVING)
                hasMoved = false;
            SetStatusLabel(newState);
            SubUpdateWhenSelect();
        }
    }

    /// <summary>
    /// Labels and arrows are hidden before entering PLACED.
    /// </summary>
    public void PlaceWall()
    {
        RemoveDirectionArrows();
        NameLabel.FadeOut();
        if (listType != BuildingReference.ListType.DECORATIONS && listType != BuildingReference.ListType.OBSTACLES && type != TileObject.Type.BUILDERS_HUT)
            LevelLabel.FadeOut();
        SetState(State.PLACED);
    }

    /// <summary>
    /// This does nothing outside edit mode or without the edit UI. Showing shapes is deferred to a
    /// coroutine. Hiding them re-adds forced, base-style arrows only while the wall can move and is
    /// moving; with no holder, the same arrows are used while it is selecting.
    /// </summary>
    public void ShowShapes(bool show = true)
    {
        if (Global.isEditMode && EditVillageUI.Instance != null)
        {
            BuildingHolderScript bHolder = EditVillageUI.Instance.GetBuildingHolder(type, level);
            if (bHolder != null)
            {
                if (show)
                    StartCoroutine(DoShowShapes(bHolder));
                else
                {
                    EditingWallManager.Instance.StopShapes();
                    if (state == State.MOVING && canMove)
                    {
                        DespawnArrows();
                        AddDirectionArrows(true);
                    }
                    
                }
                        
            }
            else
            {
                if (state == State.SELECTING && canMove)
                {
                    DespawnArrows();
                    AddDirectionArrows(true);
                }
            }
        }
    }
    /// <summary>
    /// Waiting for the end of the frame lets state changes in the same frame settle first. The
    /// shapes are then shown with the holder's available quantity, and the edit-mode arrows are
    /// rebuilt with forceAdd false.
    /// </summary>
    IEnumerator DoShowShapes(BuildingHolderScript bHolder)
    {
        yield return new WaitForEndOfFrame();

        EditingWallManager.Instance.ShowShapes(this, bHolder.QuantityAvailable);

        if (state == State.SELECTING && canMove)
        {
            DespawnArrows();
            AddDirectionArrows(false);
        }
    }

    /// <summary>
    /// In edit mode, a touch that lands on the original tile of the wall being edited sets
    /// touchToOriginWall after normal handling.
    /// </summary>
    protected override void HandleButtonDown(UniTouch touch)
    {
        if (!Global.isEditMode)
            base.HandleButtonDown(touch);
        else
        {
            base.HandleButtonDown(touch);
            if (EditingWallManager.Instance.wallInfo.currentObj != null && floor.WorldToTile(touch).IsEqual(EditingWallManager.Instance.wallInfo.originalTile))
                EditingWallManager.Instance.touchToOriginWall = true;
        }
        
    }

    /// <summary>
    /// While walls are being dragged, arrows and highlight are hidden and the touch never counts as
    /// a button hit.
    /// </summary>
    public override bool IsTouchingButton(UniTouch touch)
    {
        if (EditingWallManager.Instance != null && EditingWallManager.Instance.isDragging)
        {
            RemoveDirectionArrows();
            HideSelectionHighLight();
            return false;
        }
        return base.IsTouchingButton(touch);
    }

    /// <summary>
    /// Drops selection visuals and previews a pillar during a multi-wall drag.
    /// </summary>
    public void UnselectWhileDraggingWalls()
    {
        RemoveDirectionArrows();
        HideSelectionHighLight();
        UpdateWallImageInEditMode(0);
    }
        #endregion
    #endregion
}
