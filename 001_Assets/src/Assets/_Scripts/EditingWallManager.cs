/*
 * Lets the player extend a selected wall in edit mode by dragging out new wall segments.
 * ShowShapes records the wall and counts the free tiles in each of the four directions
 * (CheckDirections), then spawns translucent, pulsing pooled previews on them (AddShapeTiles). The
 * touch overrides run the drag: IsTouchingButton accepts a touch only on one of those previews.
 * HandleButtonHold turns the finger position into one direction and a line of previews
 * (AddToListDraggingTiles, AddWallPrefab), and HandleButtonLiftOff replaces each preview with a
 * real wall taken from the building holder. Many private fields (tmpTile, wallShapeInfo,
 * wallSpriteImage) are shared scratch state that nested calls overwrite, so the order of calls
 * matters.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EditingWallManager : TouchableObject {
	/// <summary>
	/// Singleton handle. Init assigns it and Destroy clears it, so it is null before Init runs.
	/// </summary>
	public static EditingWallManager Instance;
	public enum DragDirection : int { None, Up, Down, Left, Right }
	/// <summary>
	/// Bit flags for a wall tile's sprite: HasLeftWall means a wall sits at tile.Up(1) and
	/// HasRightWall means one sits at tile.Right(1) (see GetWallImageDirection). Both together give
	/// the value 3, which has no named member.
	/// </summary>
	public enum WallSpriteImage : int { None = 0, HasLeftWall = 1, HasRightWall = 2 }
	/// <summary>
	/// Scratch flag set behind the HasWall* properties. GetWallImageDirection, CheckDirections and
	/// AddWallPrefab all reset and rewrite it, so its value only has meaning right after one of
	/// them runs.
	/// </summary>
	private WallSpriteImage wallSpriteImage;
	public bool isDragging;
	public List<EditingWall> listEditWalls =  new List<EditingWall>();
	public List<WallShapeInfo> listTiles = new List<WallShapeInfo>();
	/// <summary>
	/// Previews that AddShapeTiles spawns around the selected wall; IsTouchingButton only accepts
	/// touches on these tiles.
	/// </summary>
	public List<WallShapeInfo> listSurroundTiles = new List<WallShapeInfo>();
	/// <summary>
	/// Result buffer of GetAllLinkingTiles; each call clears it and then replaces it with a new
	/// sorted list.
	/// </summary>
	public List<WallShapeInfo> tmpListSurroundTiles = new  List<WallShapeInfo>();
	/// <summary>
	/// Previews along the current drag, kept in order from the original wall outward;
	/// AddToListDraggingTiles trims the list by index and relies on that order.
	/// </summary>
	public List<WallShapeInfo> listDraggingTiles = new List<WallShapeInfo>();
	/// <summary>
	/// Existing walls whose sprites were switched to an edit-mode image because a preview touches
	/// them. Each one is put back with UpdateWallImage(currentSpriteIndex, true) when the drag
	/// changes direction, when the line shrinks past it, or when StopShapes runs.
	/// </summary>
	public List<Wall> listRealWallWhileDragging = new List<Wall>();
	public WallInfo wallInfo = new WallInfo();
    
	/// <summary>
	/// Occupied tiles (valid but not empty) met along the drag line. A tile in this list is never
	/// added as a preview and is never recorded twice; the list is cleared when the drag direction
	/// changes.
	/// </summary>
	private List<Tile> listObstacles = new List<Tile>();
	/// <summary>
	/// New wall objects placed during one lift-off, handed to ObjectManager in a single call.
	/// </summary>
	private List<TileObject> tmpObjs = new List<TileObject>();
	/// <summary>
	/// Drag target, which is the finger tile projected onto the chosen axis through the original
	/// tile; HandleButtonHold rewrites its coordinates on every hold.
	/// </summary>
	private Tile holdingTile = new Tile();
    /// <summary>
    /// How many new walls the player may place. ShowShapes sets it, and it caps both the
    /// per-direction scan and the length of the drag line.
    /// </summary>
    public int numWallAvailable;
    /// <summary>
    /// Longest run of previews shown in one direction before a drag starts, and also the length of
    /// each touch strip in IsTouchingButton.
    /// </summary>
    private int maxWallCanAdd = 2;
    /// <summary>
    /// Pool key for every preview spawned and despawned here.
    /// </summary>
    private string prefabName = "BarrierPrefab";
    private string buildingName = string.Empty;
	private Floor floor;
    
    private Tile tmpTile;
    private Tile tmpTile2;
    private Tile touchTile;
    private DragDirection dragDirection;
    private DragDirection oldDragDirection;
    
    private BuildingPrefabData prefabData;
    private WallShapeInfo wallShapeInfo;
    private WallShapeInfo tmpWallShapeInfo;
    /// <summary>
    /// numWallAvailable minus the previews counted in the last AddToListDraggingTiles pass. If it
    /// still equals numWallAvailable at lift-off, no wall is placed.
    /// </summary>
    private int numWallLeft;
    private BuildingHolderScript buildingHolderScript;
    private TileObject tmpTileObject;
    
    /// <summary>
    /// True between ShowShapes and StopShapes; StopShapes does nothing while it is false.
    /// </summary>
    private bool isActive;
    /// <summary>
    /// Added to each preview's world position; only z changes.
    /// </summary>
    private Vector3 spriteOffset = new Vector3(0f, 0f, 6f);
    private float spriteAlpha = 0.5f;
    private Color color;
    private float animateSeconds = 0.8f;
    private Vector3 v3 = Vector3.one;
    /// <summary>
    /// Scale and shared material of the selected wall's sprite, captured in ShowShapes. The pulse
    /// tweens scale outward from oldScale, and both values are written back onto previews before
    /// they are despawned.
    /// </summary>
    private Vector3 oldScale;
    /// <summary>
    /// Copy of the wall material with the transparent shader for one session. AddWallPrefab assigns
    /// it to every preview, and Destroy destroys it.
    /// </summary>
    private Material mat;
    private Material oldMat;
    
    private Wall tmpWall;
    
    /// <summary>
    /// Reads or writes the HasLeftWall bit of wallSpriteImage; the setter touches only that bit and
    /// leaves HasRightWall as it is.
    /// </summary>
    public bool HasWallLeft {
        get {
            return (wallSpriteImage & WallSpriteImage.HasLeftWall) != 0;
        }
        set {
            if (value) {
                if ((wallSpriteImage & WallSpriteImage.HasLeftWall) == 0) {
                    wallSpriteImage |= WallSpriteImage.HasLeftWall;
                }
            } else if ((wallSpriteImage & WallSpriteImage.HasLeftWall) != 0) {
                // Casting ~1 to the enum gives a mask with every bit set except HasLeftWall, so
                // the AND clears just that bit.
                wallSpriteImage &= (WallSpriteImage)~1;
            }
        }
    }
    
    public bool HasWallRight {
        get {
            return (wallSpriteImage & WallSpriteImage.HasRightWall) != 0;
        }
        set {
            if (value) {
                if ((wallSpriteImage & WallSpriteImage.HasRightWall) == 0) {
                    wallSpriteImage |= WallSpriteImage.HasRightWall;
                }
            } else if ((wallSpriteImage & WallSpriteImage.HasRightWall) != 0) {
                // ~2 masks out only the HasRightWall bit.
                wallSpriteImage &= (WallSpriteImage)~2;
            }
        }
    }
    
    /// <summary>
    /// True only when both bits are set; the setter sets or clears both bits at once.
    /// </summary>
    public bool HasWallBothSide {
        get {
            return this.HasWallLeft && this.HasWallRight;
        }
        set {
            this.HasWallLeft = value;
            this.HasWallRight = value;
        }
    }
    
    /// <summary>
    /// When true, IsTouchingButton refuses every touch, HandleButtonHold unselects the current wall
    /// and never sets isDragging, and lift-off skips unselecting the wall. Every method in this
    /// class that assigns it sets it back to false.
    /// </summary>
    public bool touchToOriginWall = false;
    
	/// <summary>
	/// Must run before ShowShapes and AddWallPrefab. It sets Instance and builds buildingName,
	/// which becomes part of the pool path for the preview prefab.
	/// </summary>
	public void Init() {
		Instance = this;
		buildingName = Global.prefabBuilding + "Walls";
	}
    
	/// <summary>
	/// Tears the manager down: despawns both preview sets, clears the drag state, drops the
	/// singleton, and destroys the material copy and this game object.
	/// </summary>
	public void Destroy() {
		RemoveAllDraggingPrefab();
        RemoveSurroundPrefab();
        Reset();
		Instance = null;
        // Because it takes an argument, this call resolves to Unity's static Object.Destroy, not
        // to the parameterless Destroy above.
        Destroy((Object) mat);
        Destroy((Object) base.gameObject);
	}
    
    /// <summary>
    /// Clears the drag state and zeroes the per-direction counters. CheckDirections only adds to
    /// those counters, so they need this reset before a fresh scan. The lists are only cleared here
    /// and nothing is despawned, which is why Destroy calls the Remove* methods first.
    /// </summary>
    public void Reset() {
        touchToOriginWall = false;
        wallInfo.ResetDirection();
        wallInfo.numWallUp = 0;
        wallInfo.numWallDown = 0;
        wallInfo.numWallLeft = 0;
        wallInfo.numWallRight = 0;
        dragDirection = DragDirection.None;
        numWallAvailable = 0;
        listSurroundTiles.Clear();
        listDraggingTiles.Clear();
        listRealWallWhileDragging.Clear();
    }
    
    #region Override methods
    
    /// <summary>
    /// Claims a touch only when walls remain and the touched tile is a surround preview inside one
    /// of the strips next to the selected wall. Each strip starts at the tile beside the wall and
    /// runs maxWallCanAdd tiles outward. Directions are tried in the order Up, Down, Left, Right,
    /// and the first hit wins.
    /// </summary>
    public override bool IsTouchingButton(UniTouch touch) {
        if (numWallAvailable <= 0 || touchToOriginWall) {
            return false;
        }
        
        bool isTouching = false;
        touchTile = floor.WorldToTile(touch);
        if (wallInfo.currentObj == null || touchTile == null) {
            return false;
        }
        
        // Up strip: the column of tmpTile, from tmpTile.Translate(0, -1) to tmpTile when
        // maxWallCanAdd is 2, so up is the direction of falling yPos. For a wall at (10,10) whose
        // Up(1) is (10,9), touches at (10,9) and (10,8) are accepted.
        if (wallInfo.CanPlaceOnUp) {
            tmpTile = wallInfo.currentObj.startTile.Up(1);
            isTouching = (touchTile.xPos == tmpTile.xPos)
                && (touchTile.yPos >= tmpTile.Translate(0, -maxWallCanAdd + 1).yPos)
                    && (touchTile.yPos <= tmpTile.yPos);
            if (isTouching && IsInSurroundTileList(touchTile)) {
                SetDragDirection(DragDirection.Up);
                return true;
            }
            isTouching = false;
        }
        
        // The Down strip mirrors Up toward rising yPos; the Left and Right strips below do the
        // same along xPos.
        if (wallInfo.CanPlaceOnDown) {
            tmpTile = wallInfo.currentObj.startTile.Down(1);
            isTouching = (touchTile.xPos == tmpTile.xPos)
                && (touchTile.yPos >= tmpTile.yPos)
                    && (touchTile.yPos <= tmpTile.Translate(0, maxWallCanAdd - 1).yPos);
            
            if (isTouching && IsInSurroundTileList(touchTile)) {
                SetDragDirection(DragDirection.Down);
                return true;
            }
            isTouching = false;
        }
        
        if (wallInfo.CanPlaceOnLeft) {
            tmpTile = wallInfo.currentObj.startTile.Left(1);
            isTouching = (touchTile.xPos >= tmpTile.Translate(-maxWallCanAdd + 1, 0).xPos)
                && (touchTile.xPos <= tmpTile.xPos)
                    && (touchTile.yPos == tmpTile.yPos);
            
            if (isTouching && IsInSurroundTileList(touchTile)) {
                SetDragDirection(DragDirection.Left);
                return true;
            }
            isTouching = false;
        }
        
        if (wallInfo.CanPlaceOnRight) {
            tmpTile = wallInfo.currentObj.startTile.Right(1);
            isTouching = (touchTile.xPos >= tmpTile.xPos)
                && (touchTile.xPos <= tmpTile.Translate(maxWallCanAdd - 1, 0).xPos)
                    && (touchTile.yPos == tmpTile.yPos);
            
            if (isTouching && IsInSurroundTileList(touchTile)) {
                SetDragDirection(DragDirection.Right);
                return true;
            }
            isTouching = false;
        }
        
        // Every branch that does not return resets isTouching, so reaching this line yields false.
        return isTouching;
    }
    
    /// <summary>
    /// Start of a touch. Clears the drag flags and fetches the building holder for the wall's type
    /// and level; AddToListDraggingTiles updates that holder's label with the number of walls left.
    /// </summary>
    protected override void HandleButtonDown(UniTouch touch) {
        isDragging = false;
        oldDragDirection = DragDirection.None;
        this.wallInfo.ResetDirection();
        buildingHolderScript = EditVillageUI.Instance.GetBuildingHolder(wallInfo.currentObj.type, wallInfo.currentObj.level);
    }
    
    /// <summary>
    /// Runs while the finger is held. It freezes the camera, picks one axis-aligned direction from
    /// the original tile toward the finger, and rebuilds or extends the preview line in that
    /// direction. It then spawns prefabs for new entries and refreshes the original wall's sprite.
    /// </summary>
    protected override void HandleButtonHold(UniTouch touch) {
        if (touchToOriginWall) {
            wallInfo.currentObj.UnSelect();
        }
        Global.gameCameraShouldUpdate = false;
        touchTile = floor.WorldToTile(touch);
        // The field tmpTile serves as the origin for the quadrant test and is passed into
        // AddToListDraggingTiles as that method's tmpTile parameter.
        tmpTile = wallInfo.originalTile;
        
        // Dragging starts on the first hold over a tile with no wall, and only then is the
        // original wall unselected.
        if (!isDragging && !touchToOriginWall && WallManager.GetWall(touchTile) == null) {
            isDragging = true;
            wallInfo.currentObj.UnselectWhileDraggingWalls();
        }
        dragDirection = DragDirection.None;
        // calculation for drag direction
        if (touchTile.xPos >= tmpTile.xPos && touchTile.yPos <= tmpTile.yPos) {
            // Example with the original tile at (10,10): a touch at (11,7) gives 1 < 3, so the
            // direction is Up and holdingTile is (10,7). A touch at (13,9) gives 3 >= 1, so the
            // direction is Right and holdingTile is (13,10). A touch on the original tile itself
            // lands here as Right with no tiles to fill.
            if (touchTile.xPos - tmpTile.xPos < tmpTile.yPos - touchTile.yPos) {
                dragDirection = DragDirection.Up;
                holdingTile.xPos = tmpTile.xPos;
                holdingTile.yPos = touchTile.yPos;
            } else {
                dragDirection = DragDirection.Right;
                holdingTile.xPos = touchTile.xPos;
                holdingTile.yPos = tmpTile.yPos;
            }
        } else if (touchTile.xPos > tmpTile.xPos && touchTile.yPos > tmpTile.yPos) {
            if (touchTile.xPos - tmpTile.xPos < touchTile.yPos - tmpTile.yPos) {
                dragDirection = DragDirection.Down;
                holdingTile.xPos = tmpTile.xPos;
                holdingTile.yPos = touchTile.yPos;
            } else {
                dragDirection = DragDirection.Right;
                holdingTile.xPos = touchTile.xPos;
                holdingTile.yPos = tmpTile.yPos;
            }
        } else if (touchTile.xPos < tmpTile.xPos && touchTile.yPos < tmpTile.yPos) {
            if (tmpTile.xPos - touchTile.xPos < tmpTile.yPos - touchTile.yPos) {
                dragDirection = DragDirection.Up;
                holdingTile.xPos = tmpTile.xPos;
                holdingTile.yPos = touchTile.yPos;
            } else {
                dragDirection = DragDirection.Left;
                holdingTile.xPos = touchTile.xPos;
                holdingTile.yPos = tmpTile.yPos;
            }
        } else if (touchTile.xPos <= tmpTile.xPos && touchTile.yPos >= tmpTile.yPos) {
            if (tmpTile.xPos - touchTile.xPos < touchTile.yPos - tmpTile.yPos) {
                dragDirection = DragDirection.Down;
                holdingTile.xPos = tmpTile.xPos;
                holdingTile.yPos = touchTile.yPos;
            } else {
                dragDirection = DragDirection.Left;
                holdingTile.xPos = touchTile.xPos;
                holdingTile.yPos = tmpTile.yPos;
            }
        }
        
        // oldDragDirection is None after HandleButtonDown, and dragDirection is never None at this
        // point, so the first hold always enters this branch. StopShapes(false) therefore removes
        // the surround previews as soon as the hold starts, if the session is still active. A
        // direction change also throws away the old line, restores the real walls it altered and
        // forgets the obstacles before the new line is built.
        if (oldDragDirection != dragDirection) {
            StopShapes(false);
            RemoveAllDraggingPrefab();
            for (int i = 0; i < listRealWallWhileDragging.Count; i++) {
                listRealWallWhileDragging[i].UpdateWallImage(listRealWallWhileDragging[i].currentSpriteIndex, true);
            }
            listRealWallWhileDragging.Clear();
            listObstacles.Clear();
            oldDragDirection = dragDirection;
            AddToListDraggingTiles(holdingTile, tmpTile, dragDirection);
        } else {
            // Same direction: the line is recomputed, but tiles already in listDraggingTiles are
            // not added again, so their prefabs are kept.
            AddToListDraggingTiles(holdingTile, tmpTile, dragDirection, true);
        }
        // Only entries without a prefab are new. Each gets a pooled preview and is written back to
        // the list, because AddWallPrefab fills wallShapeInfo by ref; it then pulses for two
        // repeats.
        int count = listDraggingTiles.Count;
        for (int i = 0; i < count; i++) {
            wallShapeInfo = listDraggingTiles[i];
            if (wallShapeInfo.prefabData == null) {
                AddWallPrefab(i, ref wallShapeInfo, wallShapeInfo.tile, wallInfo.currentObj.level, dragDirection);
                listDraggingTiles[i] = wallShapeInfo;
                AnimateWall(listDraggingTiles[i]);
            }
        }

        // Every drag preview is set to half alpha on each hold, including previews spawned
        // earlier.
        SetAlpha(listDraggingTiles, 0.5f);
        // Once dragging has started, the original wall's sprite is recomputed from the real walls
        // and drag previews around it, so it joins up with a preview placed above it or to its
        // right.
        if (isDragging) {
            UpdateWallImage(wallInfo.currentObj.buildingPrefab.buildingPrefabData, GetWallImageDirection(wallInfo.originalTile));
        }
	}

    /// <summary>
    /// Linear search by IsEqual over the drag line.
    /// </summary>
    private bool IsTileDragingContain(Tile tile) {
        int count = listDraggingTiles.Count;
        for (int i = 0; i < count; i++) {
            if (listDraggingTiles[i].tile.IsEqual(tile)) {
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Linear search by IsEqual over the recorded obstacles.
    /// </summary>
    private bool IsInListObstacles(Tile tile) {
        int count = listObstacles.Count;
        for (int i = 0; i < count; i++) {
            if (listObstacles[i].IsEqual(tile)) {
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Walks from the original tile (tmpTile) toward holdingTile, one step per tile of distance,
    /// until the distance is covered or numWallAvailable previews are counted. Valid empty tiles
    /// become previews, occupied tiles are recorded as obstacles and skipped, and invalid tiles are
    /// ignored, so a line can continue past a blocked tile. Entries beyond the counted ones are
    /// then removed, which shrinks the line when the finger moves back.
    /// </summary>
    private void AddToListDraggingTiles(Tile holdingTile, Tile tmpTile, DragDirection dragDirection, bool isSameDragDirection = false) {
        int a = 0, b = 0, count = 0;
        // Entries appended here have no prefab; that is how HandleButtonHold recognises them as
        // new.
        wallShapeInfo.prefabData = null;
        switch (dragDirection) {
            case DragDirection.Up:
                a = holdingTile.yPos;
                // Example: with tmpTile.yPos 10, holdingTile.yPos 7 and at least two walls
                // available, the loop runs three times and tests tmpTile.Translate(0,-1), (0,-2)
                // and (0,-3). If the second tile is occupied, the other two are added, count
                // becomes 2 and the second tile goes into listObstacles.
                while (a < tmpTile.yPos && count < numWallAvailable) {
                    wallShapeInfo.tile = tmpTile.Translate(0, -(b+1));
                    if (floor.IsValidTile(wallShapeInfo.tile) && floor.IsEmptyTile(wallShapeInfo.tile) && !IsInListObstacles(wallShapeInfo.tile)) {
                        if (!isSameDragDirection) {
                            listDraggingTiles.Add(wallShapeInfo);
                        } else {
                            if (!IsTileDragingContain(wallShapeInfo.tile)) {
                                listDraggingTiles.Add(wallShapeInfo);
                            }
                        }
                        count++;
                    } else if (floor.IsValidTile(wallShapeInfo.tile) && !floor.IsEmptyTile(wallShapeInfo.tile) && !IsInListObstacles(wallShapeInfo.tile)) {
                        listObstacles.Add(wallShapeInfo.tile);
                    }
                    a++;
                    b++;
                }
            break;
            case DragDirection.Down:
                a = holdingTile.yPos;
                // Down, Left and Right repeat the Up walk: a tracks the distance toward
                // holdingTile and b counts the steps from the origin.
                while (a > tmpTile.yPos && count < numWallAvailable) {
                    wallShapeInfo.tile = tmpTile.Translate(0, (b+1));
                    if (floor.IsValidTile(wallShapeInfo.tile) && floor.IsEmptyTile(wallShapeInfo.tile) && !IsInListObstacles(wallShapeInfo.tile)) {
                        if (!isSameDragDirection) {
                            listDraggingTiles.Add(wallShapeInfo);
                        } else {
                            if (!IsTileDragingContain(wallShapeInfo.tile)) {
                                listDraggingTiles.Add(wallShapeInfo);
                            }
                        }
                        count++;
                    } else if (floor.IsValidTile(wallShapeInfo.tile) && !floor.IsEmptyTile(wallShapeInfo.tile) && !IsInListObstacles(wallShapeInfo.tile)) {
                        listObstacles.Add(wallShapeInfo.tile);
                    }
                    a--;
                    b++;
                }
            break;
            case DragDirection.Left:
                a = holdingTile.xPos;
                while (a < tmpTile.xPos && count < numWallAvailable) {
                    wallShapeInfo.tile = tmpTile.Translate(-(b+1), 0);
                    if (floor.IsValidTile(wallShapeInfo.tile) && floor.IsEmptyTile(wallShapeInfo.tile) && !IsInListObstacles(wallShapeInfo.tile)) {
                        if (!isSameDragDirection) {
                            listDraggingTiles.Add(wallShapeInfo);
                        } else {
                            if (!IsTileDragingContain(wallShapeInfo.tile)) {
                                listDraggingTiles.Add(wallShapeInfo);
                            }
                        }
                        count++;
                    } else if (floor.IsValidTile(wallShapeInfo.tile) && !floor.IsEmptyTile(wallShapeInfo.tile) && !IsInListObstacles(wallShapeInfo.tile)) {
                        listObstacles.Add(wallShapeInfo.tile);
                    }
                    a++;
                    b++;
                }
            break;
            case DragDirection.Right:
                a = holdingTile.xPos;
                while (a > tmpTile.xPos && count < numWallAvailable) {
                    wallShapeInfo.tile = tmpTile.Translate((b+1), 0);
                    if (floor.IsValidTile(wallShapeInfo.tile) && floor.IsEmptyTile(wallShapeInfo.tile) && !IsInListObstacles(wallShapeInfo.tile)) {
                        if (!isSameDragDirection) {
                            listDraggingTiles.Add(wallShapeInfo);
                        } else {
                            if (!IsTileDragingContain(wallShapeInfo.tile)) {
                                listDraggingTiles.Add(wallShapeInfo);
                            }
                        }
                        count++;
                    } else if (floor.IsValidTile(wallShapeInfo.tile) && !floor.IsEmptyTile(wallShapeInfo.tile) && !IsInListObstacles(wallShapeInfo.tile)) {
                        listObstacles.Add(wallShapeInfo.tile);
                    }
                    a--;
                    b++;
                }
            break;
            default:
            break;
        }
        
        // count is the number of tiles this pass covers. Because the list is ordered
        // nearest-first, entries from index count onward now lie beyond the finger, so they are
        // removed starting from the far end.
        var count2 = listDraggingTiles.Count;
        if (count2 > count) {
            for (int i = listDraggingTiles.Count-1; i >= count; i--) {
                switch (dragDirection) {
                    case DragDirection.Up:
                    // tmpTile here is the method parameter and means the tile one step back toward
                    // the origin. CheckImageDirectionAfterRemoveTile overwrites the field tmpTile,
                    // which does not change this parameter.
                    tmpTile = listDraggingTiles[i].tile.Down(1);
                    break;
                    case DragDirection.Down:
                    tmpTile = listDraggingTiles[i].tile.Up(1);
                    break;
                    case DragDirection.Left:
                    tmpTile = listDraggingTiles[i].tile.Right(1);
                    break;
                    case DragDirection.Right:
                    tmpTile = listDraggingTiles[i].tile.Left(1);
                    break;
                    default:
                    break;
                }
                // The walls below and to the left of the removed tile had their image set from
                // this preview, so they are reset.
                CheckImageDirectionAfterRemoveTile(listDraggingTiles[i].tile);
                // A real wall on the tile behind the removed preview gets its normal sprite back
                // and is no longer tracked.
                for (int j = listRealWallWhileDragging.Count-1; j >= 0; j--) {
                    tmpWall = listRealWallWhileDragging[j];
                    if (tmpWall.startTile.IsEqual(tmpTile)) {
                        tmpWall.UpdateWallImage(tmpWall.currentSpriteIndex, true);
                        listRealWallWhileDragging.Remove(tmpWall);
                    }
                }
                RemoveDraggingPrefab(listDraggingTiles[i]);
                listDraggingTiles.RemoveAt(i);
            }
            
            // The new last preview has lost a neighbour, so its sprite is recomputed.
            count2 = listDraggingTiles.Count;
            if (count2 >= 1) {
                UpdateWallImage(listDraggingTiles[count2-1].prefabData, GetWallImageDirection(listDraggingTiles[count2-1].tile));
            }
        }
        // Example: five walls available and three counted leaves two, which is shown on the
        // holder's label.
        numWallLeft = numWallAvailable - count;
        if (buildingHolderScript != null) {
            buildingHolderScript.UpdateQualityLabel(numWallLeft);
        }        
    }
    
    /// <summary>
    /// Restores alpha, material, scale and sprite 0 before returning the preview to the pool. On
    /// the next spawn, AddWallPrefab only resets position, sprite and material.
    /// </summary>
    private void RemoveDraggingPrefab(WallShapeInfo wallShapeInfo) {
        SetAlpha(wallShapeInfo, 1f);
        wallShapeInfo.prefabData.spriteImage.GetComponent<Renderer>().material = oldMat;
        wallShapeInfo.prefabData.spriteImage.scale = oldScale;
        wallShapeInfo.prefabData.spriteImage.SetSprite(0);
        MyPoolManager.DespawnPrefab(prefabName, wallShapeInfo.prefabData.transform, 0f);
    }
    
    /// <summary>
    /// Applies the same restore as RemoveDraggingPrefab to every drag preview, then empties the
    /// list.
    /// </summary>
    private void RemoveAllDraggingPrefab() {
        SetAlpha(listDraggingTiles, 1f);
        for (int i = 0; i < listDraggingTiles.Count; i++) {
            listDraggingTiles[i].prefabData.spriteImage.GetComponent<Renderer>().material = oldMat;
            listDraggingTiles[i].prefabData.spriteImage.scale  = oldScale;
            listDraggingTiles[i].prefabData.spriteImage.SetSprite(0);
            MyPoolManager.DespawnPrefab(prefabName, listDraggingTiles[i].prefabData.transform, 0f);
        }
        listDraggingTiles.Clear();
    }
    /// <summary>
    /// Applies the same restore to every surround preview. The looping tween from AnimateWalls
    /// holds this same list, so after the clear it scales nothing.
    /// </summary>
    private void RemoveSurroundPrefab() {
        SetAlpha(listSurroundTiles, 1f);
        for (int i = 0; i < listSurroundTiles.Count; i++) {
            listSurroundTiles[i].prefabData.spriteImage.GetComponent<Renderer>().material = oldMat;
            listSurroundTiles[i].prefabData.spriteImage.scale  = oldScale;
            listSurroundTiles[i].prefabData.spriteImage.SetSprite(0);
            MyPoolManager.DespawnPrefab(prefabName, listSurroundTiles[i].prefabData.transform, 0f);
        }
        listSurroundTiles.Clear();
    }
    
    /// <summary>
    /// Ends the touch without placing anything; the previews stay as they are.
    /// </summary>
    protected override void HandleButtonCancel() {
		isDragging = false;
		Global.gameCameraShouldUpdate = true;
        touchToOriginWall = false;
	}
    
    /// <summary>
    /// Finishes the drag. If the last pass counted no preview, the original wall is reselected and
    /// nothing is placed. Otherwise each preview tile gets a wall from the building holder, the
    /// last wall placed is selected, the previews are despawned and the new walls go to
    /// ObjectManager together.
    /// </summary>
    protected override void HandleButtonLiftOff() {
        isDragging = false;
        Global.gameCameraShouldUpdate = true;
        if (wallInfo.currentObj != null && numWallLeft == numWallAvailable) {
            oldDragDirection = DragDirection.None;
            wallInfo.currentObj.SetState(TileObject.State.SELECTING);
            return;
        }
        
		tmpObjs.Clear();
        int count = listDraggingTiles.Count;
        for (int i = 0; i < count; i++) {
            // The holder is fetched again for each wall. If none exists for this type and level,
            // the loop stops and the remaining previews are not placed.
            buildingHolderScript = EditVillageUI.Instance.GetBuildingHolder(wallInfo.currentObj.type, wallInfo.currentObj.level);
            if (buildingHolderScript == null) {
                break;
            }
            tmpTileObject = buildingHolderScript.GetWallFromList();
            tmpTileObject.ShowEditMode(true);
            // Only the last wall gets true for drawHighlightBlock and the SELECTING state.
            AddWallToMap(tmpTileObject, listDraggingTiles[i].tile, (i == listDraggingTiles.Count - 1) ? true : false);
            tmpObjs.Add(tmpTileObject);
            if (i == listDraggingTiles.Count - 1) {
                tmpTileObject.SetState(TileObject.State.SELECTING);
            }
        }
        // The previews are removed only after the real walls are placed, so listDraggingTiles
        // stays intact inside the loop.
        RemoveAllDraggingPrefab();
        if (!this.touchToOriginWall) {
            wallInfo.currentObj.UnSelect();
        }
        touchToOriginWall = false;
        // ObjectManager receives all walls placed in this lift-off at once.
        ObjectManager.Instance.AddListObjectToSurroundBlocks(tmpObjs, true);
	}
    
    /// <summary>
    /// A press discards both the drag line and the surround previews and hands the camera back.
    /// </summary>
    protected override void HandleButtonPress(UniTouch touch) {
        UnityEngine.Debug.Log("HandleButtonPress");
        isDragging = false;
		touchToOriginWall = false;
        Global.gameCameraShouldUpdate = true;
        RemoveAllDraggingPrefab();
        RemoveSurroundPrefab();
    }
    
    #endregion 
    
    #region Handing building to map
    
    /// <summary>
    /// Places a wall object on the tile, registers it with WallManager and lowers the editor's
    /// count of unplaced buildings by one.
    /// </summary>
    private void AddWallToMap(TileObject obj, Tile tile, bool drawHighlightBlock = false) {
		obj.transform.position = floor.TileToWorld(tile, 0);
		obj.SetStartTile(tile);
		obj.SettedInEditMode = true;
		WallManager.Add(obj as Wall, true);
		obj.addToTileBlock = true;
		obj.shouldRecalculatePath = false;
		obj.isNew = false;
        EditVillageUI.Instance.UpdateCurrentUnplacedBuilding(-1);
	}
    
    /// <summary>
    /// Starts a session for the selected wall. Any running session is stopped first; then the
    /// wall's sprite look is captured, a transparent material copy is made for previews, and the
    /// surround previews are built.
    /// </summary>
    public void ShowShapes(Wall obj, int numWallAvailable) {
        if (isActive) {
            StopShapes();
        }
        this.numWallAvailable = numWallAvailable;
        wallInfo.ResetDirection();
        // Captured before any preview spawns, because previews are restored to these values on
        // despawn and scaled from oldScale while pulsing.
        oldScale = obj.buildingPrefab.buildingPrefabData.spriteImage.scale;
        oldMat = obj.buildingPrefab.buildingPrefabData.spriteImage.GetComponent<Renderer>().sharedMaterial;
        // Instantiate makes a copy, so changing its shader does not affect the wall's own
        // material.
        mat = Instantiate(obj.buildingPrefab.buildingPrefabData.spriteImage.GetComponent<Renderer>().material);
        mat.shader = Manager.materialManager.GetTransparentShader();
        dragDirection = DragDirection.None;
		floor = Floor.Instance;
        listSurroundTiles.Clear();
        // Must run after floor is set, since CheckDirections and AddShapeTiles test tiles on it.
        CheckDirections(obj, numWallAvailable);
        isActive = true;
        touchToOriginWall = false;
    }
    
    /// <summary>
    /// Ends the surround preview: real walls altered by previews get their sprites back, the
    /// surround previews are despawned and the original wall's sprite is recomputed. With stopAll
    /// false, Reset is skipped, so numWallAvailable and the drag lists survive the call from
    /// HandleButtonHold; Reset would set numWallAvailable to zero, and the line could no longer
    /// grow.
    /// </summary>
    public void StopShapes(bool stopAll = true) {
        if (wallInfo.currentObj == null) {
            return;
        } else if (!isActive) {
            return;
        }
        for (int i = 0; i < listRealWallWhileDragging.Count; i++) {
            listRealWallWhileDragging[i].UpdateWallImage(listRealWallWhileDragging[i].currentSpriteIndex, true);
        }
        RemoveSurroundPrefab();
        if (stopAll) {
            Reset();
        }
        // Computed without the surround tiles, so only real walls and drag previews affect the
        // original wall's sprite.
        UpdateWallImage(wallInfo.currentObj.buildingPrefab.buildingPrefabData, GetWallImageDirection(wallInfo.originalTile));
        isActive = false;
    }
    
    /// <summary>
    /// Records the selected wall, then counts valid empty tiles among the next min(maxWallCanAdd,
    /// numWallAvailable) tiles in each direction. Occupied tiles do not stop the scan. For example,
    /// if the first tile up is occupied and the second is free, numWallUp is 1 and CanPlaceOnUp is
    /// true.
    /// </summary>
    private void CheckDirections(Wall obj, int numWallAvailable) {
        // With nothing to place, currentObj and originalTile keep their previous values and no
        // preview is built.
        if (numWallAvailable <= 0) {
            return;
        }
        
        wallInfo.currentObj = obj;
        wallInfo.originalTile = obj.startTile;
        //==== check up
        tmpTile = obj.startTile.Up(1);
        wallSpriteImage = WallSpriteImage.None;
        for (int i = 0; i < maxWallCanAdd && i < numWallAvailable; i++) {
            if (floor.IsValidTile(tmpTile) && floor.IsEmptyTile(tmpTile)) {
                wallInfo.numWallUp++;
                wallInfo.CanPlaceOnUp = true;
                // These flags are overwritten as soon as AddShapeTiles spawns a preview, because
                // AddWallPrefab resets wallSpriteImage and recomputes it.
                HasWallLeft = true;
            }
            tmpTile = tmpTile.Up(1);
        }
        
        tmpTile = obj.startTile.Down(1);
        for (int i = 0; i < maxWallCanAdd && i < numWallAvailable; i++) {
            if (floor.IsValidTile(tmpTile) && floor.IsEmptyTile(tmpTile)) {
                wallInfo.numWallDown++;
                wallInfo.CanPlaceOnDown = true;
            }
            tmpTile = tmpTile.Down(1);
        }
        
        tmpTile = obj.startTile.Left(1);
        for (int i = 0; i < maxWallCanAdd && i < numWallAvailable; i++) {
            if (floor.IsValidTile(tmpTile) && floor.IsEmptyTile(tmpTile)) {
                wallInfo.numWallLeft++;
                wallInfo.CanPlaceOnLeft = true;
            }
            tmpTile = tmpTile.Left(1);
        }
        
        tmpTile = obj.startTile.Right(1);
        for (int i = 0; i < maxWallCanAdd && i < numWallAvailable; i++) {
            if (floor.IsValidTile(tmpTile) && floor.IsEmptyTile(tmpTile)) {
                wallInfo.numWallRight++;
                wallInfo.CanPlaceOnRight = true;
                HasWallRight = true;
            }
            tmpTile = tmpTile.Right(1);
        }
        AddShapeTiles();
    }
    
    private void SetDragDirection(EditingWallManager.DragDirection direction) {
    }

    /// <summary>
    /// Spawns a surround preview on every tile that CheckDirections counted, then makes them all
    /// translucent and starts a single looping pulse for the whole set.
    /// </summary>
    private void AddShapeTiles()
    {
        int k;
        int count = 0;
        listRealWallWhileDragging.Clear();
        if (wallInfo.CanPlaceOnUp)
        {
            k = 0;
            tmpTile = wallInfo.originalTile.Up(1);
            // Walks outward from the original tile, skipping occupied tiles, until numWallUp free
            // tiles are found. Nothing is placed on the floor since CheckDirections counted those
            // tiles, so the same tiles are found and the loop ends.
            while (count < wallInfo.numWallUp)
            {
                tmpTile2 = wallInfo.originalTile.Translate(0, -(k + 1));
                if (floor.IsValidTile(tmpTile2) && floor.IsEmptyTile(tmpTile2))
                {
                    AddWallPrefab(k, ref wallShapeInfo, tmpTile2, wallInfo.currentObj.level, DragDirection.Up, true);
                    listSurroundTiles.Add(wallShapeInfo);
                    count++;
                }
                k++;
            }
        }

        count = 0;
        if (wallInfo.CanPlaceOnDown)
        {
            k = 0;
            tmpTile = wallInfo.originalTile.Down(1);
            while (count < wallInfo.numWallDown)
            {
                tmpTile2 = wallInfo.originalTile.Translate(0, (k + 1));
                if (floor.IsValidTile(tmpTile2) && floor.IsEmptyTile(tmpTile2))
                {
                    AddWallPrefab(k, ref wallShapeInfo, tmpTile2, wallInfo.currentObj.level, DragDirection.Down, true);
                    listSurroundTiles.Add(wallShapeInfo);
                    count++;
                }
                k++;
            }
        }

        count = 0;
        if (wallInfo.CanPlaceOnLeft)
        {
            k = 0;
            tmpTile = wallInfo.originalTile.Left(1);
            while (count < wallInfo.numWallLeft)
            {
                tmpTile2 = wallInfo.originalTile.Translate(-(k + 1), 0);
                if (floor.IsValidTile(tmpTile2) && floor.IsEmptyTile(tmpTile2))
                {
                    AddWallPrefab(k, ref wallShapeInfo, tmpTile2, wallInfo.currentObj.level, DragDirection.Left, true);
                    listSurroundTiles.Add(wallShapeInfo);
                    count++;
                }
                k++;
            }
        }

        count = 0;
        if (wallInfo.CanPlaceOnRight)
        {
            k = 0;
            tmpTile = wallInfo.originalTile.Right(1);
            while (count < wallInfo.numWallRight)
            {
                tmpTile2 = wallInfo.originalTile.Translate((k + 1), 0);
                if (floor.IsValidTile(tmpTile2) && floor.IsEmptyTile(tmpTile2))
                {
                    AddWallPrefab(k, ref wallShapeInfo, tmpTile2, wallInfo.currentObj.level, DragDirection.Right, true);
                    listSurroundTiles.Add(wallShapeInfo);
                    count++;
                }
                k++;
            }
        }

        SetAlpha(listSurroundTiles, spriteAlpha);
        AnimateWalls(listSurroundTiles, true);
    }
    
    /// <summary>
    /// Spawns one pooled preview for the level at the tile and sets its sprite from the walls and
    /// previews around it. It fills shapeInfo through ref, updates the neighbours that now touch it
    /// and gives it the transparent material. isPlacingState makes both the sprite check and the
    /// neighbour update use the surround list instead of the drag list.
    /// </summary>
    private BuildingPrefabData AddWallPrefab(int index, ref WallShapeInfo shapeInfo, Tile tile, int level, DragDirection toDirection, bool isPlacingState = false) {
        // Pool key prefabName, with a variant and path built from the level: level 3 gives "lvl3"
        // and buildingName + "/lvl3".
        prefabData = MyPoolManager.SpawnPrefab(prefabName, "lvl" + level.ToString(), buildingName + "/lvl" + level.ToString(), 
                                                 1, 1, default(Vector3)).GetComponent<BuildingPrefabData>();
        prefabData.trans.position = floor.TileToWorld(tile, 0);
        prefabData.trans.position += spriteOffset;
        wallSpriteImage = WallSpriteImage.None;
        // GetWallImageDirection leaves the chosen flags in wallSpriteImage, which is why shapeInfo
        // can copy them below.
        UpdateWallImage(prefabData, GetWallImageDirection(tile, isPlacingState));
        
        shapeInfo.tile = tile;
        shapeInfo.prefabData = prefabData;
        shapeInfo.wallSpriteImage = wallSpriteImage;
        shapeInfo.dragDirection = toDirection;
        shapeInfo.index = index;
        shapeInfo.mat = mat;
        
        if (isPlacingState) {
            UpdateWallsSpriteWhenShowWallShapes(tile, toDirection, listSurroundTiles);
        } else {
            UpdateWallsSpriteWhenShowWallShapes(tile, toDirection, listDraggingTiles);
        }
        
        prefabData.spriteImage.GetComponent<Renderer>().material = mat;
        return prefabData;
    }
    
    /// <summary>
    /// Resets the image direction of the real walls below and to the left of a removed preview;
    /// their sprites depend on what lies above them or to their right.
    /// </summary>
    private void CheckImageDirectionAfterRemoveTile(Tile tile) {
        tmpTile = tile.Down(1);
        tmpWall = WallManager.GetWall(tmpTile);
        if (tmpWall != null) {
            tmpWall.ResetWallImageDirection();
        }
        
        tmpTile = tile.Left(1);
        tmpWall = WallManager.GetWall(tmpTile);
        if (tmpWall != null) {
            tmpWall.ResetWallImageDirection();
        }
    }
    
    /// <summary>
    /// A new preview at tile sits above the tile below it and to the right of the tile to its left,
    /// so those two neighbours gain a wall. For Up and Right drags, previews in tiles on those
    /// spots get HasLeftWall or HasRightWall. Real walls there, other than the original wall,
    /// switch to edit-mode image 2 (wall above) or 4 (wall right), the same codes
    /// GetWallImageDirection returns, and are recorded so they can be restored. An invalid
    /// neighbour tile returns early and skips the second check.
    /// </summary>
    private void UpdateWallsSpriteWhenShowWallShapes(Tile tile, DragDirection toDirection, List<WallShapeInfo> tiles) {
        switch (toDirection) {
            case DragDirection.Up:
                tmpTile = tile.Down(1);
                if (!floor.IsValidTile(tmpTile)) {
                    return;
                }
                for (int i = 0; i < tiles.Count; i++) {
                    if (tiles[i].tile.IsEqual(tmpTile)) {
                        tiles[i].SetImageDirection(WallSpriteImage.HasLeftWall);
                    }
                }

                if (!tmpTile.IsEqual(wallInfo.originalTile)) {
                    tmpWall = WallManager.GetWall(tmpTile);
                    if (tmpWall != null) {
                        tmpWall.UpdateWallImageInEditMode(2);
                        if (!listRealWallWhileDragging.Contains(tmpWall)) {
                            listRealWallWhileDragging.Add(tmpWall);
                        }
                    }
                }
                
                tmpTile = tile.Left(1);
                if (!floor.IsValidTile(tmpTile)) {
                    return;
                }
                for (int i = 0; i < tiles.Count; i++) {
                    if (tiles[i].tile.IsEqual(tmpTile)) {
                        tiles[i].SetImageDirection(WallSpriteImage.HasRightWall);
                    }
                }

                if (!tmpTile.IsEqual(wallInfo.originalTile)) {
                    tmpWall = WallManager.GetWall(tmpTile);
                    if (tmpWall != null) {
                        tmpWall.UpdateWallImageInEditMode(4);
                        if (!listRealWallWhileDragging.Contains(tmpWall)) {
                            listRealWallWhileDragging.Add(tmpWall);
                        }
                    }
                }
                break;
            // Down and Left update only real walls, not preview entries, and they check their two
            // neighbours in a different order.
            case DragDirection.Down:
                tmpTile = tile.Down(1);
                if (!floor.IsValidTile(tmpTile)) {
                    return;
                }
                
                if (!tmpTile.IsEqual(wallInfo.originalTile)) {
                    tmpWall = WallManager.GetWall(tmpTile);
                    if (tmpWall != null) {
                        tmpWall.UpdateWallImageInEditMode(2);
                        if (!listRealWallWhileDragging.Contains(tmpWall)) {
                            listRealWallWhileDragging.Add(tmpWall);
                        }
                    }
                }
                
                tmpTile = tile.Left(1);
                if (!floor.IsValidTile(tmpTile)) {
                    return;
                }
                if (!tmpTile.IsEqual(wallInfo.originalTile)) {
                    tmpWall = WallManager.GetWall(tmpTile);
                    if (tmpWall != null) {
                        tmpWall.UpdateWallImageInEditMode(4);
                        if (!listRealWallWhileDragging.Contains(tmpWall)) {
                            listRealWallWhileDragging.Add(tmpWall);
                        }
                    }
                }
                break;
            case DragDirection.Left:
                tmpTile = tile.Left(1);
                if (!floor.IsValidTile(tmpTile)) {
                    return;
                }
                
                if (!tmpTile.IsEqual(wallInfo.originalTile)) {
                    tmpWall = WallManager.GetWall(tmpTile);
                    if (tmpWall != null) {
                        tmpWall.UpdateWallImageInEditMode(4);
                        if (!listRealWallWhileDragging.Contains(tmpWall)) {
                            listRealWallWhileDragging.Add(tmpWall);
                        }
                    }
                }
                
                tmpTile = tile.Down(1);
                if (!floor.IsValidTile(tmpTile)) {
                    return;
                }
                if (!tmpTile.IsEqual(wallInfo.originalTile)) {
                    tmpWall = WallManager.GetWall(tmpTile);
                    if (tmpWall != null) {
                        tmpWall.UpdateWallImageInEditMode(2);
                        if (!listRealWallWhileDragging.Contains(tmpWall)) {
                            listRealWallWhileDragging.Add(tmpWall);
                        }
                    }
                }
                break;
            case DragDirection.Right:
                tmpTile = tile.Left(1);
                if (!floor.IsValidTile(tmpTile)) {
                    return;
                }
                for (int i = 0; i < tiles.Count; i++) {
                    if (tiles[i].tile.IsEqual(tmpTile)) {
                        tiles[i].SetImageDirection(WallSpriteImage.HasRightWall);
                    }
                }

                if (!tmpTile.IsEqual(wallInfo.originalTile)) {
                    tmpWall = WallManager.GetWall(tmpTile);
                    if (tmpWall != null) {
                        tmpWall.UpdateWallImageInEditMode(4);
                        if (!listRealWallWhileDragging.Contains(tmpWall)) {
                            listRealWallWhileDragging.Add(tmpWall);
                        }
                    }
                }
                
                tmpTile = tile.Down(1);
                if (!floor.IsValidTile(tmpTile)) {
                    return;
                }
                for (int i = 0; i < tiles.Count; i++) {
                    if (tiles[i].tile.IsEqual(tmpTile)) {
                        tiles[i].SetImageDirection(WallSpriteImage.HasLeftWall);
                    }
                }

                if (!tmpTile.IsEqual(wallInfo.originalTile)) {
                    tmpWall = WallManager.GetWall(tmpTile);
                    if (tmpWall != null) {
                        tmpWall.UpdateWallImageInEditMode(2);
                        if (!listRealWallWhileDragging.Contains(tmpWall)) {
                            listRealWallWhileDragging.Add(tmpWall);
                        }
                    }
                }
                break;
            default:
            break;
        }
    }
    
    /// <summary>
    /// Sets the flags from what lies above the tile (HasWallLeft) and to its right (HasWallRight),
    /// then encodes them: 8 for both, 4 for right only, 2 for left only, 0 for none. For example, a
    /// real wall above and a surround preview to the right give 8, which is drawn as "both".
    /// </summary>
    private int GetWallImageDirection(Tile tile, bool includedSurroundTiles = false) {
        int val = 0;
        wallSpriteImage = WallSpriteImage.None;
        // When surround tiles are included, the original wall does not count as a neighbour and
        // the surround previews are checked; otherwise real walls and drag previews are checked.
        if (includedSurroundTiles) {
            if (WallManager.HasWallAt(tile.Up(1)) && !tile.Up(1).IsEqual(wallInfo.originalTile)) {
                HasWallLeft = true;
            }
            
            if (WallManager.HasWallAt(tile.Right(1)) && !tile.Right(1).IsEqual(wallInfo.originalTile)) {
                HasWallRight = true;
            }
        } else {
            if (WallManager.HasWallAt(tile.Up(1))) {
                HasWallLeft = true;
            }
            if (WallManager.HasWallAt(tile.Right(1))) {
                HasWallRight = true;
            }
        }
        
        if (includedSurroundTiles) {
            // check tile.Up(1)
            for (int i = 0; i < listSurroundTiles.Count; i++) {
                if (tile.Up(1).IsEqual(listSurroundTiles[i].tile)) {
                    HasWallLeft = true;
                }
                
                if (tile.Right(1).IsEqual(listSurroundTiles[i].tile)) {
                    HasWallRight = true;
                }
            }
        } else {
            for (int i = 0; i < listDraggingTiles.Count; i++) {
                if (tile.Up(1).IsEqual(listDraggingTiles[i].tile)) {
                    HasWallLeft = true;
                }
                
                if (tile.Right(1).IsEqual(listDraggingTiles[i].tile)) {
                    HasWallRight = true;
                }
            }
        }
        
        if (HasWallBothSide) {
            val = 8;
        } else if (HasWallRight) {
            val = 4;
        } else if (HasWallLeft) {
            val = 2;
        } else {
            val = 0;
        }
        return val;
    }
    
    /// <summary>
    /// Maps a GetWallImageDirection code to a sprite name; any other value, such as 0, shows the
    /// pillar. Does nothing for a null prefab.
    /// </summary>
    public void UpdateWallImage(BuildingPrefabData prefab, int val) {
        if (prefab == null) {
            return;
        }
        
        if (val == 8) {
            prefab.spriteImage.SetSprite("both");
        } else if (val == 4) {
            prefab.spriteImage.SetSprite("right");
        } else if (val == 2) {
            prefab.spriteImage.SetSprite("left");
        } else {
            prefab.spriteImage.SetSprite("pillar");
        }
    }
    
    #endregion
    
    #region Support methods
    
    /// <summary>
    /// Linear search by IsEqual over the surround previews.
    /// </summary>
    public bool IsInSurroundTileList(Tile tile) {
        bool flag = false;
        for (int i = 0; i < listSurroundTiles.Count; i++) {
            if (tile.IsEqual(listSurroundTiles[i].tile)) {
                flag = true;
                break;
            }
        }
        return flag;
    }
    
    /// <summary>
    /// Returns the surround previews in the given direction from the original wall out to and
    /// including tile, nearest first. Example: with Up previews at yPos 9 and 8, a tile at yPos 8
    /// gives [9, 8] and a tile at yPos 9 gives [9]. The list returned by the previous call is the
    /// one cleared at the start, so a caller must not keep it across calls. An unknown direction
    /// returns an empty list.
    /// </summary>
    public List<WallShapeInfo> GetAllLinkingTiles(Tile tile, DragDirection dragDirection) {
        tmpListSurroundTiles.Clear();
        switch (dragDirection) {
            case DragDirection.Up:
                for (int i = 0; i < listSurroundTiles.Count; i++) {
                    wallShapeInfo = listSurroundTiles[i];
                    if (wallShapeInfo.dragDirection == dragDirection && wallShapeInfo.tile.yPos >= tile.yPos) {
                        tmpListSurroundTiles.Add(wallShapeInfo);
                    }
                }
                tmpListSurroundTiles = tmpListSurroundTiles.OrderByDescending(o => o.tile.yPos).ToList();
            break;
            case DragDirection.Down:
                for (int i = 0; i < listSurroundTiles.Count; i++) {
                    wallShapeInfo = listSurroundTiles[i];
                    if (wallShapeInfo.dragDirection == dragDirection && wallShapeInfo.tile.yPos <= tile.yPos) {
                        tmpListSurroundTiles.Add(wallShapeInfo);
                    }
                }
                tmpListSurroundTiles = tmpListSurroundTiles.OrderBy(o => o.tile.yPos).ToList();
            break;
            case DragDirection.Left:
                for (int i = 0; i < listSurroundTiles.Count; i++) {
                    wallShapeInfo = listSurroundTiles[i];
                    if (wallShapeInfo.dragDirection == dragDirection && wallShapeInfo.tile.xPos >= tile.xPos) {
                        tmpListSurroundTiles.Add(wallShapeInfo);
                    }
                }
                tmpListSurroundTiles = tmpListSurroundTiles.OrderByDescending(o => o.tile.xPos).ToList();
            break;
            case DragDirection.Right:
                for (int i = 0; i < listSurroundTiles.Count; i++) {
                    wallShapeInfo = listSurroundTiles[i];
                    if (wallShapeInfo.dragDirection == dragDirection && wallShapeInfo.tile.xPos <= tile.xPos) {
                        tmpListSurroundTiles.Add(wallShapeInfo);
                    }
                }
                tmpListSurroundTiles = tmpListSurroundTiles.OrderBy(o => o.tile.xPos).ToList();
            break;
            default:
            break;
        }
        return tmpListSurroundTiles;
    }
    
    #endregion
    
    #region Animation
    /// <summary>
    /// Pulses one preview: the value goes from 1 to 1.1 and back over animateSeconds, repeating
    /// forever when loop is true and twice otherwise. UpdateWallScale receives obj as its update
    /// parameter.
    /// </summary>
    public void AnimateWall(WallShapeInfo obj, bool loop = false) {
        LeanTween.cancel(obj.prefabData.go);
        LeanTween.value(go, UpdateWallScale, 1f, 1.1f, animateSeconds)
        .setLoopPingPong().setRepeat(loop?-1:2).setOnUpdateParam(obj);
    }
    
    /// <summary>
    /// Scales from oldScale, the selected wall's captured scale, so at 1.1 a scale of (1,1,1)
    /// becomes (1.1,1.1,1.1).
    /// </summary>
    private void UpdateWallScale(float value, object obj) {
        v3 = oldScale * value;
        tmpWallShapeInfo = (WallShapeInfo) obj;
        tmpWallShapeInfo.prefabData.spriteImage.scale = v3;
    }
    
    /// <summary>
    /// Drives a whole list with one tween; an empty list starts nothing. Tweens on go are cancelled
    /// first, so a second call replaces the earlier one.
    /// </summary>
    public void AnimateWalls(List<WallShapeInfo> objs, bool loop = false) {
        int count = objs.Count;
        if (count <= 0) {
            return;
        }
        LeanTween.cancel(go);
        // The list itself is passed, so UpdateWallsScale reads its current contents on every
        // update, including entries added or removed later.
        LeanTween.value(go, UpdateWallsScale, 1f, 1.1f, animateSeconds)
        .setLoopPingPong().setRepeat(loop?-1:2).setOnUpdateParam(objs);
    }
    
    private void UpdateWallsScale(float value, object obj) {
        List<WallShapeInfo> tiles = obj as List<WallShapeInfo>;
        int count = tiles.Count;
        for (int i = 0; i < count; i++) {
            v3 = oldScale * value;
            tiles[i].prefabData.spriteImage.scale = v3;
        }
    }
    
    #endregion
    
    #region Set alpha for sprite manager
    
    /// <summary>
    /// Color is a struct, so it is copied, changed and assigned back for the change to take effect.
    /// </summary>
    public void SetAlpha(List<WallShapeInfo> objs, float value) {
        int count = objs.Count;
        for (int i = 0; i < count; i++) {
            wallShapeInfo = objs[i];
            color = wallShapeInfo.prefabData.spriteImage.color;
            color.a = value;
            objs[i].prefabData.spriteImage.color = color;
        }
    }
    
    /// <summary>
    /// Single-preview form of the same alpha change.
    /// </summary>
    public void SetAlpha(WallShapeInfo obj, float value) {
        wallShapeInfo = obj;
        color = wallShapeInfo.prefabData.spriteImage.color;
        color.a = value;
        obj.prefabData.spriteImage.color = color;
    }
    
    #endregion
}
