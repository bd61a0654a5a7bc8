/*
 * Defines the shared behaviour of every object that covers a square of grid tiles. It loads the
 * object from a JSON record, keeps its footprint marked on the Floor, moves it through a
 * touch-driven state machine, times its construction or upgrade against server time and writes it
 * back out. Init reads "ty", "ti", "uId" and "d", spawns the pooled prefab and places the object;
 * InitAfterLoadBuildingPrefab then reads "sd", reapplies the state and resumes or finishes any
 * build timer, so it depends on what Init set up. Every placement goes through ValidatePosition,
 * which frees the previous footprint before claiming the new one, and StartBuildTime,
 * DisplayBuildTimeLeft and FinishBuilding form the build cycle. For battle, MapObjectToPathFinding
 * and GetTilesCloseToObject write blocked cells, target nodes and tile ownership into path maps,
 * and many empty virtual hooks let subclasses add type-specific behaviour.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Boomlagoon.JSON;

/// <summary>
/// Subclasses specialise this class by overriding the empty virtual hooks. The base keeps grid
/// position, state, timers and pooled HUD widgets, and casts itself to subclasses such as Wall,
/// Obstacle, BaseHeroAltar, DefensiveBuilding or TownHall where a branch needs their methods.
/// </summary>
public class TileObject : TouchableObject
{
    #region Enum
    /// <summary>
    /// SELECTING and MOVING both count as selected in IsSelected. FINISH_MOVING is short-lived,
    /// because DoUpdate turns it into PLACED on the next update. The state switches in this class
    /// have no case for NONE or NULL.
    /// </summary>
    public enum State
    {
        PLACED, SELECTING, MOVING, FINISH_MOVING, NONE, NULL
    };
    public enum GrassType
    {
        TYPE1, TYPE2, TYPE3, INVALID
    };
    /// <summary>
    /// Numeric values are written to saves as "ty" and cast back in Init, so a member's number must
    /// not change once data using it exists.
    /// </summary>
    public enum Type
    {
        NULL = -1,
        
        /// <summary>
        /// NULL = -1 makes CANNON 0, and each later member up to INFERNO_TOWER_MULTI takes the next
        /// integer, so inserting or reordering a member here shifts the saved number of every
        /// member after it.
        /// </summary>
        CANNON, ARCHER_TOWER, MORTAR, AIR_DEFENSE, WIZARD_TOWER, HIDDEN_TESLA, 
        X_BOW,
        WALL,
        BOMB, SPRING_TRAP, GIANT_BOMB, AIR_BOMB, SEEKING_AIR_MINE,
        GOLD_MINE, ELIXIR_COLLECTOR, DARK_ELIXIR_DRILL,
        GOLD_STORAGE, ELIXIR_STORAGE, DARK_ELIXIR_STORAGE, 
        BUILDERS_HUT,
        BARRACK, DARK_BARRACK,
        BARBARIAN_KING_ALTAR, ARCHER_QUEEN_ALTAR,
        ARMY_CAMP,
        LABORATORY,
        SPELL_FACTORY,
        TOWN_HALL,
        CLAN_CASTLE,
        SMALL_TENT,
        COLONIAL_TENT,
        INFERNO_TOWER,
        TESLA, BARBARIAN_ALTAR, ARCHER_ALTAR, WARDEN_ALTAR, MAJLIS, BARBARIAN_ALTAR_FUNCTION, ARCHER_ALTAR_FUNCTION, INFERNO_TOWER_MULTI,
        
        /// <summary>
        /// From here on the values are explicit, so a member can be appended to these blocks
        /// without moving any other.
        /// </summary>
        STATUE = 1000, FLOWER = 1001, FLAG = 1002, TORCH = 1003,
        FLOWER_BED1 = 1004, FLOWER_BED2 = 1005, FLOWER_BED3 = 1006, PALM_TREE = 1007,
        RALLY_FLAG = 1008,
        CAMP_DEAD_PALM = 1009, CAMP_FLAG = 1010, CAMP_RALLY_FLAG = 1011,
        CAMP_ROCK_LARGE = 1012, CAMP_ROCK_MEDIUM = 1013, CAMP_ROCK_GROUP = 1014, CAMP_ROCK_SMALL = 1015,
        CAMP_SKULL = 1016, CAMP_TORCH = 1017, CAMP_TREE = 1018, CAMP_CAMEL_SKELETON = 1019,
        
        FLAG_FOLAIM = 1020, FLAG_JOLLY_ROGER = 1021, FLAG_KHAMBALA = 1022, FLAG_LAYEKTHAR = 1023, FLAG_TELFAZ = 1024,
        FLAG_HAIL = 1025, FLAG_HEJAZ = 1026, 
        FLAG_JORDAN1 = 1027, FLAG_JORDAN2 = 1028, 
        FLAG_KUWAIT1 = 1029, FLAG_KUWAIT2 = 1030, FLAG_OMAN = 1031,
        FLAG_QATAR1 = 1032, FLAG_QATAR2 = 1033,
        FLAG_SAUDI1 = 1034, FLAG_SAUDI2 = 1035, FLAG_SAUDI3 = 1036, FLAG_SAUDI4 = 1037, FLAG_SAUDI5 = 1038,
        FLAG_SYRIA = 1039, FLAG_UAE = 1040, FLAG_UMMALQUWAIN = 1041, BOWL_OF_DATES = 1042,
        GIANT_LANTERN = 1043, JUG_OF_BUTTERMILK = 1044, LANTERNS = 1045, STRING_OF_LANTERNS = 1046,

        MUSHROOM = 2000, BUSH = 2001, TRUNK1 = 2002, TRUNK2 = 2003, TRUNK_FALLEN = 2004,
        SMALL_TREE = 2005, MEDIUM_TREE = 2006, LARGE_TREE = 2007, 
        SMALL_STONE1 = 2008, SMALL_STONE2 = 2009, SMALL_STONE3 = 2010, SMALL_STONE4 = 2011, PILLAR_STONE = 2012, LARGE_STONE = 2013,
        TOMB_STONE = 2014, DARK_TOMB_STONE = 2015, BOX_OF_PEARLS = 2016,
        
        TOTAL = 2017
    };
    #endregion
    
    #region Fields
    /// <summary>
    /// Stats for the current level, found with BuildingReference.Get from type, listType and level.
    /// ChangeBuildingData and FinishBuildingForFight replace it with nextLevelReference when an
    /// upgrade ends.
    /// </summary>
    public BuildingReference reference;
    /// <summary>
    /// Comes from GetNextLevel, which caps at reference.maxLevel, so at max level this is the same
    /// level's entry again and never a level beyond the table.
    /// </summary>
    public BuildingReference nextLevelReference;

    /// <summary>
    /// Read from index 2 of the "ti" array and written back there by Save. It is part of every
    /// BuildingReference lookup and also decides which labels SetState shows.
    /// </summary>
    public BuildingReference.ListType listType;
    /// <summary>
    /// Identifier written with each save. It is read from JSON only for existing objects outside
    /// campaigns; otherwise GenerateUID fills it, and Purchase and IsDuplicateUID replace it.
    /// </summary>
    public string uId;
    /// <summary>
    /// Cast from the saved "ty" number. Most Is* checks, label texts and pathfinding branches
    /// switch on it.
    /// </summary>
    public Type type;
    
    // some times tmp instance doesn't have data, it's just a visual things 
    // so we always need to keep track of these two data.
    public Tile startTile;
    /// <summary>
    /// Raw position from the "ti" array before Init clamps it or searches for space, so it can
    /// differ from startTile.
    /// </summary>
    public int xPos;
    public int yPos;
    
    /// <summary>
    /// Load order passed to Init. InitAfterLoadBuildingPrefab compares it with
    /// ObjectManager.totalObject - 1 to tell the current screen that the last object has finished
    /// loading.
    /// </summary>
    protected int index;
    /// <summary>
    /// Scratch copy of GetEndTile, refreshed by CanBePlaced, SnapToWorld and IsTouchingButton right
    /// before each use.
    /// </summary>
    protected Tile endTile;

    /// <summary>
    /// Footprint this object last marked on the floor. ValidatePosition empties these cells before
    /// checking the new spot, so the value must match what was actually marked or stale cells stay
    /// taken.
    /// </summary>
    protected Tile oldStartTile;
    /// <summary>
    /// Where a drag began; HandleButtonDown copies it from startTile. Lift-off and FINISH_MOVING
    /// compare it with startTile to report a move to the screen, then call BeInvalid so the same
    /// drag is not reported twice.
    /// </summary>
    protected Tile originalTile;
    /// <summary>
    /// Touch cell minus startTile at touch-down. Dragging subtracts it from the current touch cell,
    /// so the finger keeps the same relative cell of the footprint.
    /// </summary>
    protected Tile touchedOffsetTile;
    /// <summary>
    /// Last position known to be valid during a drag. UnSelect and BackToValidPosition fall back to
    /// it, and Save writes it instead of startTile while MOVING.
    /// </summary>
    protected Tile movingValidTile;

    /// <summary>
    /// Frame id stamped when the object becomes selected. UnSelect (unless forced) and
    /// BackToValidPosition do nothing in that same frame, so the press that selects cannot also
    /// deselect.
    /// </summary>
    protected int markedFrameId;
    
    // Objects that surround this one, that will need to be updated when this one is moved
    // They don't get updated any other way
    // This is a 1-wide border, in a clockwise direction, starting in the top-right
    // I.e., 0, 1, 2 in x, are on the top-right side; 2, 3, 4 in y are on the top-left side, etc. 
    public TileRect rect;
    /// <summary>
    /// Exactly the occupied footprint from startTile to GetEndTile, while rect holds the one-tile
    /// border around it.
    /// </summary>
    public TileRect fitRect;
    
    /// <summary>
    /// Set by Purchase before HandleObjectEventPlaced is sent, together with shouldRecalculatePath.
    /// </summary>
    public bool isNew;
    /// <summary>
    /// Set to true by Purchase, RecalculateBorderPath and UnSelect when border segments were
    /// rebuilt; this class never clears it.
    /// </summary>
    public bool shouldRecalculatePath;
    /// <summary>
    /// When true, UnSelect rebuilds the border even without a lift-off or a move. UnSelect and
    /// RecalculateBorderPath clear it.
    /// </summary>
    public bool forcedRecalculatePath;
    /// <summary>
    /// True when the current footprint passed ValidatePosition or was forced by
    /// SetStartTileEditMode. ConfirmPurchase, UnSelect, lift-off and FINISH_MOVING all branch on
    /// it.
    /// </summary>
    public bool isInValidTile;
    /// <summary>
    /// Set by HandleButtonPress and HandleButtonCancel and cleared by HandleButtonDown. While set,
    /// the touch update returns null unless the object is selected.
    /// </summary>
    protected bool isButtonTouchCancelled;
    
    /// <summary>
    /// Side length of the square footprint: with 3, startTile (10,10) covers cells (10,10) to
    /// (12,12).
    /// </summary>
    public int numTilesOneSideOccupied;
    /// <summary>
    /// Build duration chosen for the current job. Either the current level's time or, while
    /// upgrading, the next level's time.
    /// </summary>
    protected int buildTimeSeconds;

    /// <summary>
    /// Grid this object marks its cells on. It is set in Init and used by every placement,
    /// conversion and validity check.
    /// </summary>
    protected Floor floor;

    public Transform thisTransform;
    
    /// <summary>
    /// Vertical lift while dragging. SetState(MOVING) sets it so the object sits at the
    /// MOVE_BUILDING depth; PLACED, SELECTING, FINISH_MOVING and lift-off reset it to zero.
    /// </summary>
    protected Vector3 movingOffset;
    /// <summary>
    /// Centre of the footprint at ground level plus movingOffset, minus 0.01 in y, as computed by
    /// SnapToWorld. SetState(MOVING) subtracts its y when computing the lift.
    /// </summary>
    protected Vector3 shadowPos;
    /// <summary>
    /// The "ti" array from the load record: x, y, listType, level, upgrading flag and start build
    /// time string, in the order Save writes them.
    /// </summary>
    protected JSONArray dataArr;
    /// <summary>
    /// Whole load record, kept so InitAfterLoadBuildingPrefab can read "sd" after the prefab is
    /// ready.
    /// </summary>
    protected JSONObject jsonData;
    
    /// <summary>
    /// When false, HandleButtonOnHold ignores drags and SELECTING adds no direction arrows.
    /// </summary>
    public bool canMove = true;
    /// <summary>
    /// On the fight screen, a false value makes placement mark only obstacle, decoration, grave or
    /// hidden footprints; otherwise all footprints are marked taken. It also gates
    /// RemoveFromBlockPath in MoveOutOfViewForEditMode.
    /// </summary>
    public bool addToTileBlock = true;
    /// <summary>
    /// When false, the touch update returns null at once. Hide and HideEditMode clear it; Show and
    /// ShowEditMode set it again.
    /// </summary>
    public bool shouldUpdate = true;
    /// <summary>
    /// Read in this class only by IsCivilClamp.
    /// </summary>
    public bool shouldSave = true;
    
    /// <summary>
    /// Current state, changed through SetState. oldState keeps the previous one so SELECTING can
    /// tell whether it was entered from a placed or moving object.
    /// </summary>
    public State state;
    protected State oldState;

    public string processString = string.Empty;
    protected string objName;

    public Transform child;
    protected ShadowClient[] shadowClients;

    public string testName = string.Empty;
    /// <summary>
    /// Holds the level XORed with BuildingReference.random. Because x ^ r ^ r == x, the getter gets
    /// the plain level back and the setter encodes it again. The initializer encodes level 1, so an
    /// object that never gets a level reads as 1.
    /// </summary>
    private int _level = (1 ^ BuildingReference.random);        // don't edit field directly, using setter & getter

    public int level
    {
        get { return _level ^ BuildingReference.random; }
        set { _level = (value ^ BuildingReference.random); }
    }

    protected GameObject eventHandler;

    /// <summary>
    /// Buttons listed for this object when selected. The SetButtonsInfo family rebuilds it and
    /// GetUIObjectInfo hands it out.
    /// </summary>
    public List<UIObjectInfo.ButtonType> uiObjectInfo;
    protected ObjectManager objectManager;
    
    protected bool isHighlightSelectionValid = true;
    
    protected bool isShowingResourceEffect;
    protected bool isShowingBuildingDamageEffect;
    
    /// <summary>
    /// Server time at which the current build, upgrade or obstacle removal began. Null means
    /// nothing is in progress. Experience, finish events and obstacle removal in FinishBuilding all
    /// read it before that method sets it to null.
    /// </summary>
    public DateTime? startBuildTime;

    /// <summary>
    /// Filled once from GetProcedureTime when DisplayBuildTimeLeft sees the timer run out, and set
    /// back to null on each tick while time remains.
    /// </summary>
    public DateTime? startProcedureTime;
    
    public BuildingPrefab buildingPrefab;

    protected string prefabName;
    protected Tile tmpTile;
    /// <summary>
    /// Shared by all tile objects: the grid cell under the current touch, which IsTouchingButton
    /// tests against each footprint. Every Awake replaces it with a new Tile.
    /// </summary>
    public static Tile touchTile = null;
    /// <summary>
    /// Static claim flag. Once one object's IsTouchingButton returns true, every later call on any
    /// object returns false until the flag is reset to false.
    /// </summary>
    public static bool isTouchingTile;
    public bool isDestroyed;
    /// <summary>
    /// Cleared by FinishBuilding and CancelUpgrade. StartBuildTime activates a builder for a fresh
    /// job only while it is false.
    /// </summary>
    public bool hadBuilder;
    /// <summary>
    /// Total seconds of the running job. It is the denominator of the progress bar in
    /// StartBuildTime and DisplayBuildTimeLeft.
    /// </summary>
    public int buildFinishTimeSeconds;
    /// <summary>
    /// Makes UpdateRecoverHealth swap the destroyed art back only once per recovery.
    /// </summary>
    private bool changedBuildingOnRecover;
    public bool isHolding;
    protected bool isCampaignAsset;
    /// <summary>
    /// Checked on each recovery tick to decide whether an open info popup should be fed the current
    /// hit points.
    /// </summary>
    public bool isPopupInfoOpen;
    public UISlider popupInfoCapProgress;
    public StringProcessor popupInfoCapLabel;
    public bool isOpenPopupInfo;
    protected bool isLoadedTexture;
    protected bool isPlayingAnimation;
    protected int numFence;
    protected Transform highlightSelection;
    protected Vector3 maxScale;
    protected Vector3 minScale;
    protected Vector3 minPosition;
    protected Vector3 maxPosition;
    private DateTime currentServerTime;
    private DateTime buildFinishTime;
    public bool isNewBuilding;
    private Transform cancelConfirmBtns;
    protected bool hasMoved;
    public bool isInConstruction;
    public bool isAnimateActive;
    protected bool isAnimateSelecting;
    protected bool isKill;
    /// <summary>
    /// Battle hit points, set from reference.hitPoints in GetTilesCloseToObject. Health bars,
    /// healing and particle counts divide by it.
    /// </summary>
    protected float strength;
    /// <summary>
    /// Damage taken so far in battle. GetHeal lowers it, never below zero, and NeedHealer compares
    /// it with strength.
    /// </summary>
    protected float currentDamage;
    /// <summary>
    /// Particles left over when a hit asks for more than the cap of 20.
    /// GetTotalResourceEmitPartical adds the surplus here.
    /// </summary>
    protected float totalResourceToEmitPartical;
    protected float totalDamageToEmitPartical;
    /// <summary>
    /// Network time before which ShowAttackCircle keeps answering false.
    /// </summary>
    private float lastAttackCircleTime;
    /// <summary>
    /// Guard that lets only one ShowHealthBar coroutine per frame do the work; later calls in the
    /// same frame exit at once.
    /// </summary>
    private bool isAlreadyCalculateHealthbarThisFrame;
    public bool isUpgrading;
    /// <summary>
    /// Resource amount held. DoUpgrade zeroes it for resource buildings, and replays overwrite it
    /// from recorded storage data.
    /// </summary>
    public int currentCapacity;
    /// <summary>
    /// Result of GetLootableAmount. CalculateLootableCapacity also copies it into lootableCapacity
    /// and initCapacity.
    /// </summary>
    public int maxLootableCapacity;
    public int lootableCapacity;
    protected int initCapacity;
    public List<UIPopupInfo.BarType> infoBarTypes;
    public Transform stateTransform;
    private TweenScale tempTweenScale;
    private Vector3 tmpVector3;
    private bool tmpBool;
    private Camera mainCamera;
    public bool isValidPosition;
    private GameObject TutorialHintArrow;
    protected int getHitType;
    private bool isJumpEffect;
    private float jumpEffectTime;
    /// <summary>
    /// Copied from reference.hasBase in Init.
    /// </summary>
    protected int hasBase = 1;
    protected Vector3 highLightLocalScale = new Vector3(1.33f, 1.33f, 1.33f);
    protected float animateSeconds = 0.11f;
    protected float colorAnimateSeconds = 0.75f;
    protected float colorAnimateWhenActive = 1.5f;
    protected Color currentColor = Color.white;
    /// <summary>
    /// Slider step per UpdateRecoverHealth tick, which runs every 0.1 s. Going from 0 to 1 takes
    /// about 67 ticks, close to 6.7 s.
    /// </summary>
    protected float recoverHealthSpeed = 0.015f;
    /// <summary>
    /// Seconds a shown health bar stays before FadeOutHealthBar runs. Each new ShowHealthBar
    /// restarts the count.
    /// </summary>
    private float healthBarFadeTime = 5f;
    /// <summary>
    /// Battle index set by SetIndex; it is -1 until then. Target nodes and BattleEvent hit records
    /// carry it.
    /// </summary>
    protected int objectIndex = -1;
    protected Vector3 spriteScale = new Vector3(35f, 35f, 35f);
    protected Vector3 spriteOffset = new Vector3(0f, 0f, 0f);
    /// <summary>
    /// World offset that MarkBuildingOffset writes into edge and corner cells of the footprint.
    /// GetStandPos also shifts the first stand point by it.
    /// </summary>
    protected float buildingOffset = 6f;
    public bool canProcedure = true;
    /// <summary>
    /// Added to the name and level label positions while a progress or health bar shows.
    /// InitAfterLoadBuildingPrefab swaps in the smaller obstacle value for obstacles.
    /// </summary>
    public Vector3 offsetWhenHaveProgressBar = new Vector3(0f, 0f, 25f);
    protected Vector3 offsetWhenHaveProgressBarObstacle = new Vector3(0f, 0f, 15f);
    protected Vector3 buildTimeLabelPos = new Vector3(0f, 0f, 10f);
    /// <summary>
    /// Cancel and confirm buttons sit left and right of the name anchor, 28 units either way, and
    /// 13 units up in local z.
    /// </summary>
    protected Vector3 btnCancelPos = new Vector3(-28f, 0f, 13f);
    protected Vector3 btnConfirmPos = new Vector3(28f, 0f, 13f);
    protected Vector3 healthBarPos = new Vector3(-25f, 0f, 0f);
    protected Vector3 namePos = new Vector3(0f, 0f, 17f);
    protected Vector3 levelPos = new Vector3(0f, 0f, 0f);
    private float recoverTimeSecond = 5f;
    private bool isVisible = true;
    /// <summary>
    /// Cleared by HideEditMode and set by ShowEditMode. FinishBuilding in edit mode fades the
    /// object in only while this is true.
    /// </summary>
    private bool isPlacedInEdit = true;
    protected Vector3 hitSmokeOffet = new Vector3(0f, 0f, 10f);
    
    #endregion

    #region Common Components
    private HUDSlider _BuildProgress;
    /// <summary>
    /// Spawns a pooled progress slider on first read and keeps it. It is placed at the prefab's
    /// name anchor, parented to child so it moves with the building, and then shifted by
    /// healthBarPos in local space. After RemoveBuildProgress, the next read spawns a fresh one.
    /// </summary>
    public HUDSlider BuildProgress
    {
        get
        {
            if (_BuildProgress == null)
            {
                Transform pfxObj = MyPoolManager.Spawn("BuildProgress");
                pfxObj.position = buildingPrefab.transform.position + buildingPrefab.namePosition;
                pfxObj.parent = child;
                pfxObj.localPosition += healthBarPos;
                _BuildProgress = pfxObj.GetComponent<HUDSlider>();
                _BuildProgress.Init(true);
            }
            return _BuildProgress;
        }
    }
    
    /// <summary>
    /// Gives the slider back to the pool and drops the reference, so the property has to spawn
    /// again on the next read.
    /// </summary>
    public void RemoveBuildProgress()
    {
        if (_BuildProgress != null)
        {
            _BuildProgress.RemoveSlider();
            MyPoolManager.DespawnPrefab(_BuildProgress.transform, 0f);
            _BuildProgress = null;
        }
    }

    private HUDSlider _HealthProgress;
    /// <summary>
    /// Lazily spawned like BuildProgress. The fight screen gets the enemy prefab and other screens
    /// the normal one, and the choice is made only at spawn time.
    /// </summary>
    public HUDSlider HealthProgress
    {
        get
        {
            if (_HealthProgress == null)
            {
                Transform pfxObj;
                if (Director.Instance.IsFightScreen())
                {
                    pfxObj = MyPoolManager.Spawn("EnemyHealthProgress");
                }
                else
                {
                    pfxObj = MyPoolManager.Spawn("HealthProgress");
                }
                pfxObj.position = buildingPrefab.transform.position + buildingPrefab.namePosition;
                pfxObj.parent = child;
                pfxObj.localPosition += healthBarPos;
                _HealthProgress = pfxObj.GetComponent<HUDSlider>();
                _HealthProgress.Init(false);
            }
            return _HealthProgress;
        }
    }
    
    /// <summary>
    /// Returns the health bar to the pool when one exists.
    /// </summary>
    public void RemoveHealthProgress()
    {
        if (_HealthProgress != null)
        {
            _HealthProgress.RemoveSlider();
            MyPoolManager.DespawnPrefab(_HealthProgress.transform, 0f);
            _HealthProgress = null;
        }
        
        // In chapters on the game screen, the labels go back to their plain offsets without the
        // shift that ShowHealthBar adds, and their Y is forced to the HUD depth.
        if (Director.Instance.IsGameScreen() && ChapterManager.IsRunning)
        {
            if (levelLabel != null)
            {
                levelLabel.thisTransform.position = buildingPrefab.transform.position + buildingPrefab.namePosition;
                levelLabel.thisTransform.localPosition += levelPos;
                Utils.SetPositionY(levelLabel.thisTransform, ZDepthMap.Get(ZDepthMap.Type.HUD_UI));
            }

            if (nameLabel != null)
            {
                nameLabel.thisTransform.position = buildingPrefab.transform.position + buildingPrefab.namePosition;
                nameLabel.thisTransform.localPosition += namePos;
                Utils.SetPositionY(nameLabel.thisTransform, ZDepthMap.Get(ZDepthMap.Type.HUD_UI));
            }
        }
    }

    private HUDText _buildTimeHUD;
    /// <summary>
    /// Pooled build-time label, spawned on first read and placed buildTimeLabelPos above the name
    /// anchor. DisplayBuildTimeLeft writes the remaining time into it.
    /// </summary>
    public HUDText BuildTimeHUD
    {
        get
        {
            if (_buildTimeHUD == null)
            {
                Transform pfxObj = MyPoolManager.Spawn("BuildTimeLabel");
                pfxObj.position = buildingPrefab.transform.position + buildingPrefab.namePosition;
                pfxObj.parent = child;
                pfxObj.localPosition += buildTimeLabelPos;
                _buildTimeHUD = pfxObj.GetComponent<HUDText>();
                _buildTimeHUD.Init(0f);
            }
            return _buildTimeHUD;
        }
    }
    
    public void RemoveBuildTimeHUD()
    {
        if (_buildTimeHUD != null)
        {
            MyPoolManager.DespawnPrefab(_buildTimeHUD.transform, 0f);
            _buildTimeHUD = null;
        }
    }
    
    public HUDText nameLabel;
    /// <summary>
    /// Created hidden; callers fade it in and out. The text comes from the localisation key made of
    /// the type name plus "_NAME", such as "CANNON_NAME". The construction offset is applied only
    /// at creation, and the IsInConstruction setter moves the label later.
    /// </summary>
    public HUDText NameLabel
    {
        get
        {
            if (nameLabel == null)
            {
                Transform pfxObj = MyPoolManager.Spawn("NameLabel");
                pfxObj.position = buildingPrefab.transform.position + buildingPrefab.namePosition;
                pfxObj.parent = child;
                // An object that is already under construction when the label is created gets the
                // progress-bar shift on top of namePos.
                pfxObj.localPosition += IsInConstruction ? (namePos + offsetWhenHaveProgressBar) : namePos;
                nameLabel = pfxObj.GetComponent<HUDText>();
                nameLabel.Init(movingOffset.y);
                nameLabel.SetText(Localization.instance.Get(type.ToString() + "_NAME"));
                nameLabel.Hide();
            }
            return nameLabel;
        }
    }

    public void RemoveNameLabel()
    {
        if (nameLabel != null)
        {
            MyPoolManager.DespawnPrefab(nameLabel.transform, 0f);
            nameLabel = null;
        }
    }
    
    public HUDText levelLabel;
    /// <summary>
    /// Spawned hidden on first read like NameLabel, but its text is set again on every read, so it
    /// follows reference after an upgrade.
    /// </summary>
    public HUDText LevelLabel
    {
        get
        {
            if (levelLabel == null)
            {
                Transform pfxObj = MyPoolManager.Spawn("LevelLabel");
                pfxObj.position = buildingPrefab.transform.position + buildingPrefab.namePosition;
                pfxObj.parent = child;
                pfxObj.localPosition += IsInConstruction ? (levelPos + offsetWhenHaveProgressBar) : levelPos;
                levelLabel = pfxObj.GetComponent<HUDText>();
                levelLabel.Init(movingOffset.y);
                levelLabel.Hide();
            }
            
            // set label level
            if (type == TileObject.Type.SPRING_TRAP || (type == Type.CLAN_CASTLE && reference.level == 0))
            { 
                // Spring traps and a level-0 clan castle show no level. Every other type shows the
                // "TextLevel" string, a space and reference.level.
                levelLabel.SetText(string.Empty);
            }
            else
            {
                levelLabel.SetText(Localization.instance.Get("TextLevel") + " " + reference.level.ToString());
            }
            return levelLabel;
        }
    }
    
    public void RemoveLevelLabel()
    {
        if (levelLabel != null)
        {
            MyPoolManager.DespawnPrefab(levelLabel.transform, 0f);
            levelLabel = null;
        }
    }

    private HUDButton _btnCancel;
    /// <summary>
    /// Lazily spawned cancel button at btnCancelPos next to the name anchor.
    /// </summary>
    public HUDButton BtnCancel
    {
        get
        {
            if (_btnCancel == null)
            {
                Transform pfxObj = MyPoolManager.Spawn("BtnCancel");
                pfxObj.position = buildingPrefab.transform.position + buildingPrefab.namePosition;
                pfxObj.parent = child;
                pfxObj.localPosition += btnCancelPos;
                _btnCancel = pfxObj.GetComponent<HUDButton>();
                _btnCancel.Init(true, true);
                UIButtonMessage message = _btnCancel.buttonMessage;
                // The button calls a method named "CancelPurchase" on go by string, so the link
                // depends on that method name.
                message.target = go;
                message.functionName = "CancelPurchase";
            }
            return _btnCancel;
        }
    }
    
    public void RemoveBtnCancel()
    {
        if (_btnCancel != null)
        {
            _btnCancel.RemoveButton();
            MyPoolManager.DespawnPrefab(_btnCancel.transform, 0f);
            _btnCancel = null;
        }
    }
    
    public HUDButton btnConfirm;
    /// <summary>
    /// Lazily spawned confirm button whose press calls "ConfirmPurchase" on go by name.
    /// </summary>
    public HUDButton BtnConfirm
    {
        get
        {
            if (btnConfirm == null)
            {
                Transform pfxObj = MyPoolManager.Spawn("BtnConfirm");
                pfxObj.position = buildingPrefab.transform.position + buildingPrefab.namePosition;
                pfxObj.parent = child;
                pfxObj.localPosition += btnConfirmPos;
                btnConfirm = pfxObj.GetComponent<HUDButton>();
                btnConfirm.Init(true, true);
                btnConfirm.SetSpritesZdepth(-299);
                UIButtonMessage message = btnConfirm.buttonMessage;
                message.target = go;
                message.functionName = "ConfirmPurchase";

                // In chapters, while an object is being placed, the tutorial arrow is attached.
                // btnConfirm is already assigned at this point, so the BtnConfirm read inside
                // ShowConfirmHintArrow returns this button instead of spawning another.
                if (ChapterManager.IsRunning && ObjectManager.Instance != null &&
                    ObjectManager.Instance.tempTileObject != null)
                {
                    ShowConfirmHintArrow(true);
                }
            }
            return btnConfirm;
        }
    }

    public void RemoveBtnConfirm()
    {
        if (btnConfirm != null)
        {
            btnConfirm.RemoveButton();
            MyPoolManager.DespawnPrefab(btnConfirm.transform, 0f);
            btnConfirm = null;
        }
        // Runs even when no button exists, so the tutorial arrow is always removed along with it.
        ShowConfirmHintArrow(false);
    }
    #endregion
    
    #region Properties
    public string Name
    {
        get { return objName; }
    }

    public int NumTiles
    {
        get { return numTilesOneSideOccupied; }
    }
    #endregion

    #region Constructors/Another Delegates
    public virtual void Start()
    {
    }

    // Init all default variable here
    public virtual void Awake()
    {
        // Caches collaborators and creates the Tile and TileRect instances that later code fills
        // in place with Copy. Init, SetStartTile and the drag handlers expect these objects to
        // exist.
        thisTransform = base.transform;
        movingOffset = Vector3.zero;
        startTile = new Tile();
        oldStartTile = new Tile();
        movingValidTile = new Tile();
        originalTile = new Tile();
        rect = new TileRect();
        fitRect = new TileRect();
        uiObjectInfo = new List<UIObjectInfo.ButtonType>();
        infoBarTypes = new List<UIPopupInfo.BarType>();
        // Camera of the screen that is current at wake time; ImpulseTo later reads its
        // orthographic size.
        mainCamera = Director.Instance.currentScreen.screenCamera;
        tmpTile = new Tile();
        // Replaces the static touchTile that all objects share, so every object that wakes resets
        // it.
        touchTile = new Tile();
        objectManager = ObjectManager.Instance;
        // Resting tint that every colour animation here returns to.
        currentColor = Manager.materialManager.GetCurrentColor();
        // Bounds for the selection pulse in AnimateScale: scale goes from 1.0 to 1.2 in x and y,
        // while z stays 1.
        maxScale = new Vector3(1.2f, 1.2f, 1f);
        minScale = new Vector3(1f, 1f, 1f);
        minPosition = Vector3.zero;
        maxPosition = minPosition + new Vector3(0f, 0f, 7f);
    }
    #endregion

    #region Other Methods
    private string GenerateUID()
    {
        // Starts from the server clock's ticks.
        Int64 ticks = SFSConnector.GetCurrentServerTime().Ticks;

        if (startTile != null)
        {
            // Adds x*10 + y of the start tile. Tile (12,7) adds 127 and tile (3,4) adds 34 to the
            // same tick count.
            ticks += (startTile.xPos * 10 + startTile.yPos);
        }

        // The long's 8 bytes become a 12-character Base64 string ending in '='. BitConverter uses
        // the platform's byte order.
        return Convert.ToBase64String(BitConverter.GetBytes(ticks));
    }

    public bool IsDuplicateUID()
    {
        // Scans ObjectManager.tileObjects. Since && binds tighter than ||, an element matches when
        // it is another object with the same uId, or, for any element, when this uId is empty. On
        // the first match the uId is replaced and true is returned; an empty list returns false.
        for (int i = 0; i < ObjectManager.Instance.tileObjects.Count; i++)
        {
            if (ObjectManager.Instance.tileObjects[i] != this && ObjectManager.Instance.tileObjects[i].uId == uId ||
                uId == string.Empty)
            {
                Utils.Log("########## DUPLICATED " + type);
                uId = GenerateUID();
                return true;
            }
        }

        return false;
    }

    public virtual void Init(JSONObject jsonData, Floor aFloor, State aState = State.PLACED,
        GameObject handler = null, bool newBuilding = true, int index = 0)
    {
        // Reads the record in a fixed order: type and level first, because BuildingReference.Get
        // needs them, then the prefab named by the reference, then the position. Everything sits
        // in one try block, so a throw leaves the object partly set up.
        try
        {
            isLoadedTexture = false;
            
            state = aState;
            this.index = index;
            this.jsonData = jsonData;
            // "ti" holds x, y, listType, level, upgrading flag and start time at indices 0 to 5,
            // the same layout Save writes.
            dataArr = jsonData.GetArray("ti");
            type = (TileObject.Type) (int) jsonData.GetInt("ty");
            
            // Goes through the level setter, so the encoded field is updated before reference and
            // GetNextLevel read level.
            level = (int) dataArr[3].Number;
            
            // Existing objects outside campaigns keep their saved uId; new or campaign objects get
            // one later in this method.
            if (!newBuilding && !FightScreen.isCampaign)
            {
                uId = jsonData.GetString("uId");
            }

            listType = (BuildingReference.ListType) ((int) dataArr[2].Number);
            reference = BuildingReference.Get(type, listType, level);
            prefabName = reference.prefabName;
            objName = reference.displayName;
            hasBase = reference.hasBase;
            numTilesOneSideOccupied = reference.numTileOneSide;
            buildTimeSeconds = reference.buildTime;

            isNewBuilding = newBuilding;
            // The upgrading flag at index 4 decides whether build timing uses the next level's
            // duration.
            isUpgrading = dataArr[4].Boolean;

            // Pooled prefab named by the reference; CommonInit later parents it and reads its
            // BuildingPrefab.
            child = MyPoolManager.Spawn(prefabName);
            child.name = prefabName;
            // On the fight screen, the saved destroyed flag is ignored and the object starts
            // intact.
            if (!Global.isOnFightScreen)
            {
                isDestroyed = jsonData.GetBoolean("d");
            }
            else
            {
                isDestroyed = false;
            }
            
            floor = aFloor;
            eventHandler = handler;      
            
            // Must follow the reference lookup, since GetNextLevel compares level + 1 with
            // reference.maxLevel.
            nextLevelReference = GetNextLevel();
            //** The xpos, ypos here are from server, for storing each tileObject position, we
            // shouldn't fix it
            int _xPos = (int) dataArr[0].Number;    // xPox x is the same in coordinate of system and from server, don't need to convert
            int _yPos = (int) dataArr[1].Number;    // yPos yPos is the same in coordinate of system and from server, don't need to convert

            this.xPos = _xPos;
            this.yPos = _yPos;

            // A saved position of -1 on either axis means the object has no place yet.
            if (_xPos != -1 && _yPos != -1)
            {
                // On the own or a viewed village, coordinates outside the kept ranges, x 21 to 60
                // and y 22 to 61, move to 40. For example, (15, 30) becomes (40, 30).
                if (Global.isOnGameScreen || Global.isViewingOther)
                {
                    if (_xPos <= 20 || _xPos >= 61) _xPos = 40;
                    if (_yPos <= 21 || _yPos >= 62) _yPos = 40;
                }                

                // If the spot is off the floor or already taken, the object is queued with the
                // invalid objects instead of being placed.
                if (!SetStartTile(new Tile(_xPos, _yPos)))
                {
                    ObjectManager.Instance.AddToInvalidTileObjects(this);
                }
            }
            else
            {
                // After the screen is loaded, an unplaced object goes to the nearest empty area of
                // its size.
                if (Global.isScreenLoaded)
                {
                    SetStartTile(floor.FindNearestEmptyPlace(numTilesOneSideOccupied));
                }
                else
                {
                    // During loading, the -1 coordinates go through the same clamp, so on the own
                    // or a viewed village they become 40; on other screens they stay -1 and the
                    // placement fails.
                    if (Global.isOnGameScreen || Global.isViewingOther)
                    {
                        if (_xPos <= 20 || _xPos >= 61) _xPos = 40;
                        if (_yPos <= 21 || _yPos >= 62) _yPos = 40;
                    } 
                    if (!SetStartTile(new Tile(_xPos, _yPos)))
                    {
                        ObjectManager.Instance.AddToInvalidTileObjects(this);
                    }
                }
            }

            // Passing true skips the selection highlight refresh, since buildingPrefab does not
            // exist until CommonInit below.
            SnapToWorld(true);

            // A missing or empty uId gets a fresh one here.
            if (uId == string.Empty || uId == string.Empty || uId == null)
            {
                uId = GenerateUID();
            }
            AddGrass();
            // CommonInit creates buildingPrefab, which InitAfterLoadBuildingPrefab and most later
            // methods depend on.
            CommonInit(child);
        }
        catch (ArgumentNullException ane)
        {
            // Clears the shared ObjectManager.canSave flag; the catch below does the same for any
            // other exception type.
            ObjectManager.canSave = false;
            Debug.LogError("ArgumentNullException " + ane);
        }
        catch (Exception e)
        {
            Debug.LogError("Second ArgumentNullException " + e);
            ObjectManager.canSave = false;
        }
    }      
    
    public void PickRandomPosition()
    {
        // Not random: the floor's nearest empty area of this size is used, then the object is
        // snapped and set to PLACED.
        SetStartTile(floor.FindNearestEmptyPlace(numTilesOneSideOccupied));
        SnapToWorld(true);
        SetState(State.PLACED);
    }
    
    public void ResetToDefaultLayoutInEditMode()
    {
        // Only walls have a default edit layout here. They are reset and registered with
        // WallManager again.
        if (IsWall())
        {
            (this as Wall).ResetInEditMode();
            WallManager.Add(this as Wall, true);
        }
    }
    
    public void ReleaseFloorPlaceForEditMode()
    {
        // Empties the footprint cells but leaves startTile as it is, so the object still knows
        // where it was.
        floor.SetTiles(startTile, numTilesOneSideOccupied, Tile.Type.EMPTY);
    }
    
    public void ClearTileRects()
    {
        // Replaces both rects with new empty ones, dropping any border segments computed before.
        rect = new TileRect();
        fitRect = new TileRect();
    }
    
    public void MoveOutOfViewForEditMode(bool repositionNow, bool isInit, bool isAllPlaced = false, bool isRemoveMultiples = false)
    {
        // Only when repositioning now, outside screenshots, and for an object placed in this edit
        // session does it leave the wall network and, unless many are removed at once, the path
        // blocks. !isAllPlaced is passed on to RemoveFromBlockPath.
        if (!Global.isTakingScreenhot && repositionNow && SettedInEditMode)
        {
            if (IsWall())
            {
                WallManager.Remove(this as Wall);
            }

            if (!isRemoveMultiples)
            {
                if (addToTileBlock)
                {
                    ObjectManager.Instance.RemoveFromBlockPath(this, !isAllPlaced);
                }
            }
        }
        
        if (IsWall())
        {
            (this as Wall).ResetInEditMode();
        }
        
        // Frees floor cells only after initialisation, and only if the current spot is valid and
        // was placed in edit mode, so cells this object never marked are not cleared.
        if (!isInit && isValidPosition && SettedInEditMode)
        {
            floor.SetTiles(startTile, numTilesOneSideOccupied, Tile.Type.EMPTY);
        }

        buildingPrefab.ResetZdepth();
        ResetOldTile();
        
        HideEditMode(true);
        
        // Once cleared, later calls skip the wall and path removal above.
        SettedInEditMode = false;
    }
    
    public void InitAfterLoadBuildingPrefab()
    {
        // Needs buildingPrefab from CommonInit. Shadow clients are cached first so SetState below,
        // through SetShadowTempStatic, can reach them.
        shadowClients = buildingPrefab.GetComponentsInChildren<ShadowClient>();

        // Obstacles use a smaller upward shift for labels while a progress bar shows.
        if (IsObstacle())
        {
            offsetWhenHaveProgressBar = offsetWhenHaveProgressBarObstacle;
        }

        // Init stuffs here
        PrepareAfterInit();

        // Info bar types are set up only outside the fight screen.
        if (!Director.Instance.IsFightScreen())
        {
            SetInfoBarType();
        }
        
        // A missing "sd", the string "null", or an array whose entries are all "null" all reach
        // SubInit as null.
        if (jsonData["sd"] == null || jsonData.GetString("sd") == "null")
        {
            SubInit(null);
        }
        else
        {
            JSONArray specialTileData = jsonData.GetArray("sd");
            if (IsAllNull(specialTileData))
            {
                SubInit(null);
            }
            else
            {
                SubInit(specialTileData);
            }
        }
        
        // Applies the state passed to Init now that the prefab and data exist; Init only stored
        // it.
        SetState(state);

        // A freshly bought object: the camera moves to it, confirm and cancel buttons appear, and
        // resource buildings and storages get their art set with the value 5.
        if (isNewBuilding)
        {
            Vector3 centerTilePos = GetCenterTilePos();
            Director.Instance.currentScreen.gameCamera.ImpulseTo(centerTilePos.x, centerTilePos.z, mainCamera.orthographicSize);
            ShowCancelConfirmButtons();

            buildingPrefab.ResetZdepth();
            if (IsResourceBuilding())
            {
                SetResourceImage(5);
            }

            if (IsStorage())
            {
                SetLevelResource(5);
            }


            // The highlight shows only while moving, or while selecting during a purchase.
            if (state == State.MOVING || (objectManager.tempTileObject != null && state == State.SELECTING))
            {
                ShowSelectionHighLight(isInValidTile);
            }

            try
            {
                AudioManager.Instance.PlayPlaceSound(type);
                EffectManager.Instance.Add(EffectReference.Type.AllBuildingsPlaceOnGround, thisTransform, 2f,
                    ZDepthMap.Get(ZDepthMap.Type.MOVE_BUILDING) + 0.1f, -1000);
            }
            catch (ArgumentNullException ane)
            {
                Debug.LogError("ArgumentNullException " + ane);
                Debug.LogError(type.ToString());
            }
            catch (Exception e)
            {
                Debug.LogError("Second ArgumentNullException " + e);
                Debug.LogError(type.ToString());
            }
        }
        else if (IsObstacle() || IsGrave())
        {
            if (uId == null)
            {
                uId = GenerateUID();
            }

            startBuildTime = Utils.ConvertStringToTime(dataArr[5].Str);
            if (startBuildTime != null)
            {
                StartBuildTime(true, startBuildTime);
            }
            else
            {
                FinishBuilding(true);
            }
        }
        else
        {
            // Other buildings always go through StartBuildTime, which finishes at once when the
            // time is null or already past.
            StartBuildTime(true, Utils.ConvertStringToTime(dataArr[5].Str));
            EventStartBuild();
        }
        
        AfterInitForBuilding();
        AfterInitForDefensiveBuilding();
        
        // The town hall registers itself with BaseStorage so storage code can reach it.
        if (type == Type.TOWN_HALL)
        {
            BaseStorage.townHall = this as TownHall;
        }

        if (type == Type.DARK_ELIXIR_STORAGE) UIShop.showingDarkWaterResource = true;

        // Character art on top of the building is hidden when the saved state is destroyed,
        // outside fights.
        if (!Director.Instance.IsFightScreen())
        {
            HideCharacterOnBuilding(isDestroyed);
        }
        
        // Destroyed buildings recover outside fights, except a hidden tesla on a village that
        // belongs to another clan.
        if (isDestroyed && !Director.Instance.IsFightScreen())
        {
            if (!(Global.isViewingOther && type == TileObject.Type.HIDDEN_TESLA && !ViewOtherScreen.IsSameClan()))
            {
                RecoverBuilding();
            }
        }

        // Rearmable traps show their inactive look on the own village, on a clan mate's village,
        // or in a fight while upgrading.
        if (IsBomb() && CanRearm())
        {
            if (Global.isOnGameScreen || (Global.isViewingOther && ViewOtherScreen.IsSameClan()) || (Global.isOnFightScreen && isUpgrading))
            {
                ShowInactiveTraps();
            }
        }

        // The last object in load order tells the screen that all prefabs have loaded.
        if (index == ObjectManager.Instance.totalObject - 1)
        {
            Director.Instance.currentScreen.InitAfterLoadPrefab();
        }

        // Only loaded objects show status here; a new purchase shows it later.
        if (!isNewBuilding)
        {
            ShowStatus();
        }

        // Colour animations check this flag, so it must be set before PlayBuildingAnimation.
        isLoadedTexture = true;
        PlayBuildingAnimation();
        // Shadows are marked unchanged two seconds after loading.
        Invoke("SetShadowStatic", 2f);
    }


    void SetShadowStatic()
    {
        // Clears isChanged on every cached shadow client.
        if (shadowClients != null)
        {
            foreach (ShadowClient shadowClient in shadowClients)
            {
                shadowClient.isChanged = false;
            }
        }
    }

    public void SetShadowTempStatic()
    {
        // Sets isChanged on every cached shadow client. SetState and drag steps call this so
        // shadows follow the move, and SetShadowStatic clears the flag again.
        if (shadowClients != null)
        {
            foreach (ShadowClient shadowClient in shadowClients)
            {
                shadowClient.isChanged = true;
            }
        }
    }

    public virtual void AfterInitForDefensiveBuilding()
    {
    }
    
    public virtual void AfterInitForBuilding()
    {
    }
    
    public virtual void SetLevelResource(int amount)
    {
    }
    
    public virtual void HideCharacterOnBuilding(bool isDestroyed)
    {
    }
    
    public virtual void EventStartBuild()
    {
    }
    
    public virtual void Rearm(bool isRearmAll = false, bool isFree = false)
    {
    }
    
    public virtual bool CanRearm()
    {
        return false;
    }
    
    public virtual void ShowInactiveTraps(bool isRecover = false)
    {
    }
    
    public virtual void HideInactiveTraps(bool isRecover = false)
    {
    }

    private void RecoverBuilding()
    {
        // Traps have no recovery animation.
        if (IsBomb())
        {
            return;
        }

        // Hero altars show the hero's health bar only when viewing another village.
        if (IsHero())
        {
            if (Global.isViewingOther)
            {
                (this as BaseHeroAltar).ShowHeroHealthBar();
            }
            else
            {
                (this as BaseHeroAltar).HideHeroHealthBar();
            }
        }
        
        // Any construction art is hidden first so the destroyed art shows alone.
        if (IsInConstruction)
        {
            HideUnderConstruction();
        }

        ShowDestroyedBuilding(true);
        changedBuildingOnRecover = false;
        
        // When viewing another village, the building stays shown as destroyed, with no health
        // refill.
        if (Global.isViewingOther)
        {
            return;
        }
        
        // Starts an empty bar and raises it every 0.1 s through UpdateRecoverHealth.
        HealthProgress.slider.value = 0f;
        HealthProgress.ChangeForeGroundSprite(true);
        InvokeRepeating("UpdateRecoverHealth", 0f, 0.1f);
    }
    
    private void UpdateRecoverHealth()
    {
        // Each tick adds recoverHealthSpeed to the slider.
        HealthProgress.slider.value += recoverHealthSpeed;
        HealthProgress.ChangeForeGroundSprite(true);

        // Past a quarter full, about 17 ticks or 1.7 s in, the destroyed art is swapped back once
        // and construction art returns if a build is running.
        if (HealthProgress.slider.value > 0.25f && !changedBuildingOnRecover)
        {
            changedBuildingOnRecover = true;
            HideDestroyedBuilding(true);

            if (UnderConstructionFirstBuild())
            {
                ShowUnderConstruction(false);
            }
            else if (IsInConstruction)
            {
                ShowUnderConstruction(false);
            }
        }

        // An open info popup gets hit points from the slider fraction, for example 0.5 of 400
        // gives 200.
        if (isPopupInfoOpen)
        {
            (UIPopup.Instance.GetOpeningPopup(UIPopup.PopupType.INFO) as UIPopupInfo).UpdateHealthProgress(GetCurrentHP(HealthProgress.slider.value));
        }
       
        // The repeat stops and recovery finishes once the slider reads exactly 1.
        if (HealthProgress.slider.value == 1f)
        {
            CancelInvoke("UpdateRecoverHealth");
            FinishRecoverBuilding();
        }
    }

    private float GetCurrentHP(float sliderValue)
    { 
        // Fraction of the current level's hit points: 0.25 with 800 hit points gives 200.
        return sliderValue * reference.hitPoints;
    }

    public bool IsStorage()
    {
        // Same three types as IsStorageBuilding.
        return type == Type.GOLD_STORAGE || type == Type.ELIXIR_STORAGE || type == Type.DARK_ELIXIR_STORAGE;
    }
    private void FinishRecoverBuilding()
    {
        // Marks the building intact, drops the bar and shows status again. Collectors refresh
        // their collect mark, storages refresh capacity on the own village, and hero altars not
        // under construction show the hero bar.
        isDestroyed = false;
        HideHealthBar();
        ShowStatus();

        if (IsResourceBuilding())
        {
            ShowHideCollectMarkPoint();
        }

        if (IsStorage() && !Global.isViewingOther)
        {
            Director.Instance.currentScreen.baseStorage.UpdateStorageCapacity(type);
        }

        if (IsHero() && !IsInConstruction)
        {
            (this as BaseHeroAltar).ShowHeroHealthBar();
        }
    }

    public virtual void ShowHideCollectMarkPoint(bool shouldFade = true)
    {
    }

    public virtual bool IsInConstruction
    {
        // Virtual so subclasses can add checks to the flag.
        get { return isInConstruction; }
        set
        {
            // Acts only on a real change. Existing labels are rebuilt from the name anchor plus
            // their offset, adding the progress-bar shift when construction starts, while their
            // world Y (depth) is kept as it was.
            if (isInConstruction != value)
            {
                isInConstruction = value;

                float tmpY;
                if (levelLabel != null)
                {
                    tmpY = levelLabel.thisTransform.position.y;
                    levelLabel.thisTransform.position = buildingPrefab.transform.position + buildingPrefab.namePosition;
                    levelLabel.thisTransform.localPosition += value ? (levelPos + offsetWhenHaveProgressBar) : levelPos;
                    Utils.SetPositionY(levelLabel.thisTransform, tmpY);
                }

                if (nameLabel != null)
                {
                    tmpY = nameLabel.thisTransform.position.y;
                    nameLabel.thisTransform.position = buildingPrefab.transform.position + buildingPrefab.namePosition;
                    nameLabel.thisTransform.localPosition += value ? (namePos + offsetWhenHaveProgressBar) : namePos;
                    Utils.SetPositionY(nameLabel.thisTransform, tmpY);
                }
            }
        }
    }

    public virtual bool IsNoBuildTime()
    {
        // While upgrading, this also stores the next level's time in buildTimeSeconds, then
        // reports whether that time is zero.
        if (isUpgrading)
        {
            buildTimeSeconds = nextLevelReference.buildTime;
            return nextLevelReference.buildTime == 0;
        }
        else
        {
            return reference.buildTime == 0;
        }
    }
    
    public virtual bool IsNoBuildTimeNextLevel(bool mIsUpgrade)
    {
        // Always overwrites buildTimeSeconds, with the next level's time if mIsUpgrade and the
        // current level's otherwise, and reports whether it is zero.
        if (mIsUpgrade)
        {
            buildTimeSeconds = nextLevelReference.buildTime;
        }
        else
        {
            buildTimeSeconds = reference.buildTime;
        }
        
        return buildTimeSeconds == 0;
    }

    public bool UnderConstructionFirstBuild()
    {
        // True for a level 1 object still being built for the first time, not an upgrade.
        return (IsInConstruction && !isUpgrading && reference.level == 1); 
    }

    // for setting the scale to fit the tile etc.
    public virtual void PrepareAfterInit()
    {
    }
    
    public virtual void CommonInit(Transform child)
    {
        // Layers and parents the prefab under this transform, sets its sprite offset, and names
        // the GameObject after the runtime class, for example a subclass name.
        Utils.SetLayerRecursively(child.gameObject, "Default");
        Utils.SetParent(thisTransform, child);
        child.localPosition = spriteOffset;
        name = GetType().ToString();

        buildingPrefab = child.GetComponent<BuildingPrefab>();
        buildingPrefab.Init(prefabName);
        buildingPrefab.BuildingObject = this;
        
        // Flags, builder huts and hero altars always show level 1 art; other types show their real
        // level.
        if (IsFlag())
        {
            buildingPrefab.SetLevel(1, false, type, true, false);
        }
        else if (type == Type.BUILDERS_HUT || type == Type.BARBARIAN_KING_ALTAR || type == Type.ARCHER_QUEEN_ALTAR)
        {
            buildingPrefab.SetLevel(1, false, type, true, false);
        }
        else
        {
            buildingPrefab.SetLevel(level, false, type, true, false);
        }
        // Does nothing until isLoadedTexture is set, since StopAnimateSelecting checks it.
        StopAnimateSelecting();
    }
    
    public bool IsAllNull(JSONArray dataArr)
    {
        // A null array counts as all-null. An empty array also returns true, because the loop
        // never runs.
        if (dataArr == null)
        {
            return true;
        }

        string value;
        // Compares the string form of each entry with "null"; the first other value ends the check
        // with false.
        for (int i = 0; i < dataArr.Length; i++)
        {
            value = dataArr[i].Str;
            if (value != "null")
            {                
                return false;
            }
        }
        return true;
    }
    
    // health bar
    protected void HideHealthBar()
    {
        // The pending fade is cancelled before the bar goes back to the pool. Otherwise
        // FadeOutHealthBar would read HealthProgress later and spawn a new bar.
        CancelInvoke("FadeOutHealthBar");
        RemoveHealthProgress();
    }
    
    private void FadeOutHealthBar()
    {
        // Invoked healthBarFadeTime seconds after the bar was last shown; the read spawns a bar if
        // none exists.
        HealthProgress.FadeOut();
    }
    
    protected IEnumerator ShowHealthBar()
    {
        // A second call in the same frame returns at once, so one frame shows the bar at most
        // once.
        if (isAlreadyCalculateHealthbarThisFrame)
        {
            yield break;
        }

        isAlreadyCalculateHealthbarThisFrame = true;
        // Waits for the end of the frame so all of this frame's damage and heals are counted.
        yield return new WaitForEndOfFrame();

        if (!isKill)
        {
            // Clamped at zero: strength 400 with damage 100 gives 300 remaining and a slider of
            // 0.75.
            float remainHealth = Mathf.Max(0, strength - currentDamage);
            HealthProgress.Show();
            HealthProgress.slider.value = CalculateSliderValue(remainHealth, strength);

            // In chapters on the game screen, labels move up by the progress-bar shift;
            // RemoveHealthProgress moves them back.
            if (Director.Instance.IsGameScreen() && ChapterManager.IsRunning)
            {
                if (levelLabel != null)
                {
                    levelLabel.thisTransform.position = buildingPrefab.transform.position + buildingPrefab.namePosition;
                    levelLabel.thisTransform.localPosition += (levelPos + offsetWhenHaveProgressBar);
                    Utils.SetPositionY(levelLabel.thisTransform, ZDepthMap.Get(ZDepthMap.Type.HUD_UI));
                }

                if (nameLabel != null)
                {
                    nameLabel.thisTransform.position = buildingPrefab.transform.position + buildingPrefab.namePosition;
                    nameLabel.thisTransform.localPosition += (namePos + offsetWhenHaveProgressBar);
                    Utils.SetPositionY(nameLabel.thisTransform, ZDepthMap.Get(ZDepthMap.Type.HUD_UI));
                }
            }
            
            // Each new show restarts the five-second fade countdown.
            CancelInvoke("FadeOutHealthBar");
            Invoke("FadeOutHealthBar", healthBarFadeTime);
        }
        
        // Cleared after the wait, so the next frame can show the bar again.
        isAlreadyCalculateHealthbarThisFrame = false;
    }
    
    private float CalculateSliderValue(float crtValue, float aMaxValue)
    {
        // Plain ratio, for example 300 / 400 = 0.75.
        return crtValue / aMaxValue;
    }
    
    // update information from prefab after load
    // only for special building data from prefab
    public virtual void SubInit(JSONArray specialData)
    {
    }

    public virtual void ShowSelectionHighLight(bool isValidPos)
    {
    }

    public virtual void HideSelectionHighLight()
    {
    }

    public virtual void GrayScaleConstruction(int eTime)
    {
    }

    public virtual void ShowUnderConstruction(bool hideOnly = false)
    {
    }
    
    public virtual void HideUnderConstruction(bool hideOnly = false)
    {
    }
    
    public virtual void HideUnderConstructionEditMode()
    {
    }
    
    public virtual void ShowUnderConstructionEditMode()
    {
    }
    
    public virtual void ShowDestroyedBuilding(bool isRecover = false)
    {
    }
    
    public virtual void HideDestroyedBuilding(bool isRecover = false)
    {
    }
    
    public virtual void DisableDestroyedBuilding()
    {
    }
    
    public virtual void ShowDestroyedBuildingEditMode()
    {
    }

    public virtual void AddBoostAnimation()
    {
    }
    
    public virtual void RemoveBoostAnimation()
    {
    }
    
    public virtual void HideBoostAnimation()
    {
    }
    
    public virtual void ShowBoostAnimation()
    {
    }

    public virtual void AddDirectionArrows(bool forceAdd = false)
    {
    }
    
    public virtual void RemoveDirectionArrows()
    {
    }
    
    public virtual void DespawnArrows()
    {
    }

    public virtual void AddFence()
    {
    }

    public virtual void RemoveFence()
    {
    }

    public virtual void SetBuildingSpriteAnimation()
    {
    }
    // ***************************** EDIT MODE *********************************

    public virtual bool IsPlacedInEdit()
    {
        // Virtual so subclasses can decide placement differently from the flag.
        return isPlacedInEdit;
    }
    
    public bool SettedInEditMode
    {
        // Backed by mSettedInEditMode, declared at the end of the class.
        get { return mSettedInEditMode; }
        set { mSettedInEditMode = value; }
    }
    
    public bool CanMoveInEditMode()
    {
        // Obstacles, graves, a level-0 clan castle and the NULL type cannot be moved in edit mode.
        return type != Type.NULL
            && !IsObstacle() && !IsGrave() && !(type == TileObject.Type.CLAN_CASTLE && level == 0);
    }
    
    public virtual void HideEditMode(bool hideAll = false)
    {
        // Marks the object unplaced, hides construction art and the whole prefab, and hides
        // defenders and rearmable trap art. Clearing shouldUpdate then makes the touch update
        // ignore it.
        isPlacedInEdit = false;
        if (isInConstruction)
        {
            HideUnderConstructionEditMode();
        }

        buildingPrefab.HideAll();
        if (IsDefensiveBuilding())
        {
            HideCharacterOnBuilding(true);
        }
        
        if (IsBomb() && CanRearm())
        {
            DisableDestroyedBuilding();
        }

        shouldUpdate = false;
    }
    
    public virtual void EnterEditMode()
    {
        // Timer widgets are moved out of view rather than removed, so the running timer keeps its
        // HUD.
        if (_buildTimeHUD != null)
        {
            _buildTimeHUD.MoveOutOfView();
        }
        if (_BuildProgress != null)
        {
            _BuildProgress.MoveOutOfView();

        }
    }

    public virtual void ExitEditMode()
    {
        // Brings back any timer widgets hidden by EnterEditMode.
        if (_buildTimeHUD != null)
        {
            _buildTimeHUD.MoveBackToView();
        }

        if (_BuildProgress != null)
        {
            _BuildProgress.MoveBackToView();
        }
    }
    
    public virtual void ShowEditMode(bool showAll = false)
    {
        // Reverses HideEditMode. Rearmable traps show their destroyed edit art instead of the full
        // prefab, defenders return only when no construction is running, and the building
        // animation replays in edit form.
        isPlacedInEdit = true;
        if (IsBomb() && CanRearm())
        {
            ShowDestroyedBuildingEditMode();
        }
        else
        {
            buildingPrefab.ShowAll();
        }
        
        if (IsInConstruction)
        {
            ShowUnderConstructionEditMode();
        }

        if (IsDefensiveBuilding() && !IsInConstruction)
        {
            ShowCharacterOnBuilding();
        }

        shouldUpdate = true;
        
        PlayBuildingAnimation(true);
    }

    // hide/show only tileObject
    public void Hide(bool hideAll = false)
    {
        // Hides only the building art. With hideAll, shadow clients are destroyed and construction
        // art is hidden too.
        buildingPrefab.HideBuildingAsset();
        shouldUpdate = false;
        if (shadowClients != null && hideAll)
        {
            foreach (ShadowClient shadowClient in shadowClients)
            {
                shadowClient.Destroy();
            }
        }             
        if (hideAll)
        {
            HideUnderConstruction(true);
        }
    }
    
    public void Show(bool showAll = false)
    {
        // Shows the building art. With showAll, shadow clients are enabled again and the edit-mode
        // construction art is shown.
        buildingPrefab.ShowBuildingAsset();
        shouldUpdate = true;        
        if (shadowClients != null && showAll)
        {
            foreach (ShadowClient shadowClient in shadowClients)
            {
                shadowClient.OnEnable();
            }
        }        
        if (showAll)
        {
            ShowUnderConstructionEditMode();
        }
    }

    #endregion

    #region Require/Action
    public bool IsTownHall()
    {
        return type == Type.TOWN_HALL;
    }

    public void ReupdatePositionForUnit()
    {
        // Tells the screen the object finished moving. The town hall then recomputes its gate
        // position.
        Director.Instance.currentScreen.ItemFinishMoving(gameObject);
        if (type == TileObject.Type.TOWN_HALL)
        {
            CalculateGatePos();
        }
    }
    
    // only for: NEW UNIT & UPGRADE UNIT
    public virtual bool IsContainUnitBuilding()
    {
        // Types listed here use unit-related paths for new and upgraded buildings.
        return type == Type.ARMY_CAMP || type == Type.BARBARIAN_KING_ALTAR || type == Type.ARCHER_QUEEN_ALTAR ||
               type == Type.CLAN_CASTLE || type == Type.BUILDERS_HUT;
    }

    public virtual void ShowCharacterOnBuilding()
    {
    }

    public virtual void SetResourceImage(int level)
    {
    }
    
    // ACTIONS
    public virtual bool IsBoosting()
    {
        return false;
    }

    public virtual void UpgradeBuilding(bool passBoosting = true)
    {
        // The next level's town hall requirement comes first; without it, a red message names the
        // level needed.
        if (nextLevelReference.PassTownHallRequireToUpgrade())
        {
            // An upgrade that is not allowed to pass boosting asks for confirmation while boosting
            // and stops here.
            if (!passBoosting && IsBoosting())
            {
                UIPopup.Instance.SetContent(UIPopup.PopupType.CANCEL_BOOST_CONFIRM, null, new object[]{this});
                return;
            }

            // Shortfall in the cost currency: a cost of 1000 gold with 600 on hand gives 400, and
            // a negative value means enough is on hand.
            int extraResource = 0;
            switch (nextLevelReference.costType)
            {
                case HUDUser.UseResource.GOLD:
                    extraResource = nextLevelReference.buildCostGold - HUDUser.Instance.GetGold();
                    break;
                case HUDUser.UseResource.WATER:
                    extraResource = nextLevelReference.buildCostElixir - HUDUser.Instance.GetWater();
                    break;
                case HUDUser.UseResource.DARK_WATER:
                    extraResource = nextLevelReference.buildCostDarkElixir - HUDUser.Instance.GetDarkWater();
                    break;
            }

            // Purchase data handed to CanPurchase: purchase kind, this object, currency, the
            // shortfall in gems, and the shortfall itself.
            object[] contentArr = {
                                    UIPopupPurchaseResource.Type.UPGRADE, this, nextLevelReference.costType, UIShop.CalcResourceToGem(nextLevelReference.costType, extraResource), extraResource
                                   };

            // Only when CanPurchase allows it does the builder check run, and that check then
            // starts the upgrade.
            if (HUDUser.Instance.CanPurchase(nextLevelReference, contentArr))
            {
                CheckFreeBuilder(UIPopupPurchaseResource.Type.UPGRADE);
            }
        }
        else
        {
            // The required town hall level is put into a UI variable that the fly text string
            // reads.
            UIVariables.AddVar("level", nextLevelReference.townHallRequire.ToString());
            HUDRoot.Instance.AddFlyText(Vector3.zero, StringProcessor.GetProcessString("FlyText_TownhallLevelRequired", true), Color.red, 2f, 2f);
        }
    }

    public virtual bool IsObstacle()
    {
        return false;
    }

    public virtual bool IsGrave()
    {
        return false;
    }
    
    public virtual bool IsDecoration()
    {
        return false;
    }

    public virtual bool IsFlag()
    {
        return false;
    }

    private bool IsNewBomb(UIPopupPurchaseResource.Type type)
    {
        // True only for a trap that is being bought new.
        if (IsBomb() && type == UIPopupPurchaseResource.Type.NEW_BUILDING)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public void CheckFreeBuilder(UIPopupPurchaseResource.Type type)
    {
        // Runs the action at once when a builder is free, for decorations, and for new traps,
        // which need no builder.
        if (Director.Instance.currentScreen.IsFreeBuilder() || IsDecoration() || IsNewBomb(type))
        {
            // purchase
            switch (type)
            {
                case UIPopupPurchaseResource.Type.NEW_BUILDING:
                    Purchase();
                    break;
                case UIPopupPurchaseResource.Type.UPGRADE:
                    DoUpgrade();
                    break;
                case UIPopupPurchaseResource.Type.REMOVE_OBSTACLE:
                    (this as Obstacle).Remove(this, true);
                    break;
                    
                case UIPopupPurchaseResource.Type.UPGRADE_WALLS:
                    ObjectManager.Instance.wallMover.UpgradeWalls();
                    break;
            }
        }
        else
        {
            // No builder is free: the object closest to finishing is found and its remaining time
            // is priced in gems.
            TileObject mostFinishedObject = Director.Instance.currentScreen.GetMostFinishBuilding();
            int mostFinishTime = UIShop.CalcTimeToGem(mostFinishedObject.GetBuildTimeLeftInt());

            // A positive price opens the free-builder popup with the busy object, this object and
            // that price; a zero price acts at once.
            if (mostFinishTime > 0)
            {
                // ask for free builder before purchase if there is a builder
                if (UIManager.Instance != null && UIManager.Instance.isUICampOpen)
                {
                    return;
                }
                    
                // The popup is skipped while the camp UI is open. A new building also needs the
                // object being placed to still exist.
                switch (type)
                {
                    case UIPopupPurchaseResource.Type.NEW_BUILDING:
                        if (ObjectManager.Instance.tempTileObject == null)
                        {
                            return;
                        }
                            
                        UIPopup.Instance.SetContent(UIPopup.PopupType.FREE_BUILDER, null, new object[]
                        {
                            UIPopupFreeBuilder.Type.NEW_BUILDING, mostFinishedObject, this, mostFinishTime
                        });
                        break;
                    case UIPopupPurchaseResource.Type.UPGRADE:
                        UIPopup.Instance.SetContent(UIPopup.PopupType.FREE_BUILDER, null, new object[]
                        {
                            UIPopupFreeBuilder.Type.UPGRADE_BUILDING, mostFinishedObject, this, mostFinishTime
                        });
                        break;
                    case UIPopupPurchaseResource.Type.REMOVE_OBSTACLE:
                        UIPopup.Instance.SetContent(UIPopup.PopupType.FREE_BUILDER, null, new object[]
                        {
                            UIPopupFreeBuilder.Type.REMOVE_OBSTACLE, mostFinishedObject, this, mostFinishTime
                        });
                        break;
                        
                    case UIPopupPurchaseResource.Type.UPGRADE_WALLS:
                        UIPopup.Instance.SetContent(UIPopup.PopupType.FREE_BUILDER, null, new object[]
                        {
                            UIPopupFreeBuilder.Type.UPGRADE_WALLS, mostFinishedObject, this, mostFinishTime
                        });
                        break;
                }
            }
            else
            {
                // The nearest job costs nothing to finish, so the action runs as if a builder were
                // free.
                switch (type)
                {
                    case UIPopupPurchaseResource.Type.NEW_BUILDING:
                        if (ObjectManager.Instance.tempTileObject == null)
                        {
                            return;
                        }
                        Purchase();
                        break;
                    case UIPopupPurchaseResource.Type.UPGRADE:
                        DoUpgrade();
                        break;
                    case UIPopupPurchaseResource.Type.REMOVE_OBSTACLE:
                        (this as Obstacle).Remove(this, true);
                        break;
                        
                    case UIPopupPurchaseResource.Type.UPGRADE_WALLS:
                        ObjectManager.Instance.wallMover.UpgradeWalls();
                        break;
                }
            }
        }
    }

    public void UpgradeWall()
    {
        // Starts a wall upgrade below max level when the town hall allows it. No resources are
        // taken here, and the timer starts at the current server time.
        if (reference.level < reference.maxLevel && nextLevelReference.PassTownHallRequireToUpgrade())
        {
            (this as Wall).ResetCurrentImageIndex();
            isUpgrading = true;
            StartBuildTime(false, SFSConnector.GetCurrentServerTime());
            UpgradeBuildingCallback();
            FireEventStartUpgrade(false);
            GameData.EnableSaveGame();
        }
    }
    
    public void DoUpgrade()
    {
        // An object already building or upgrading is ignored.
        if (isInConstruction)
        {
            return;
        }

        if (ChapterManager.IsRunning)
        {
            ChapterManager.Instance.SendMessage("OnTileObjectDoUpgrade", this, SendMessageOptions.DontRequireReceiver);
        }

        // isUpgrading must be set before StartBuildTime, so the timer uses the next level's
        // duration and a zero duration does not reset the state to PLACED.
        isUpgrading = true;
       	HUDUser.Instance.DeductResource(nextLevelReference);
        // Resources are deducted before the timer starts, and the save is enabled last.
        StartBuildTime(false, SFSConnector.GetCurrentServerTime());
        UpgradeBuildingCallback();
        UIPopup.Instance.CloseAll();

        FireEventStartUpgrade(false);

        // Resource buildings lose their collected amount when an upgrade starts.
        if (IsResourceBuilding())
        {
            currentCapacity = 0;
        	SetResourceImage(0);
        }
        
        GameData.EnableSaveGame();
    }

    public virtual void FireEventStartUpgrade(bool canAttack)
    {
    }
    
    public virtual void UpgradeBuildingCallback()
    {
    }
    
    protected void AddExperience(int expVal)
    {
        HUDUser.Instance.AddExperience(expVal);
    }

    public virtual void SetPopupInfo(UISlider aPopupInfoCapProgress, StringProcessor aPopupInfoCapLabel, string processStringInput)
    {
    }

    public virtual void FinishBuilding(bool isReload, bool changeTarget = false)
    {
        // With isReload, the construction flag is cleared directly so the label repositioning in
        // the property setter is skipped.
        isNewBuilding = false;

        if (isReload)
        {
            isInConstruction = false;
        }
        else
        {
            IsInConstruction = false;
        }

        // A first build, with no upgrade and a recorded start, plays the finish event, the effect
        // outside edit mode and the ready sound, and turns shadows back on.
        if (!isUpgrading && startBuildTime != null)
        {
            try
            {
                EventFinishBuildingFirstBuild();

                if (!Global.isEditMode)
                    EffectManager.Instance.Add(EffectReference.Type.AllBuildingsUpgrade, GetCenterTilePos(), 2.5f, -1000f, -1000);

                if (shadowClients != null)
                {
                    foreach (ShadowClient shadowClient in shadowClients)
                    {
                        shadowClient.OnEnable();
                    }
                }
            }
            catch (ArgumentNullException ane)
            {
                Debug.LogError("ArgumentNullException " + ane);
                Debug.LogError(type.ToString());
            }
            catch (Exception e)
            {
                Debug.LogError("Second ArgumentNullException " + e);
                Debug.LogError(type.ToString());
            }

            AudioManager.Instance.PlaySound("ready");
        }

        // An upgrade switches to the next level's data first. The steps below, including
        // experience, therefore already read the new reference.
        if (isUpgrading)
        {
            AudioManager.Instance.PlaySound("ready");
            try
            {
                ChangeBuildingData();
            }
            catch (ArgumentNullException ane)
            {
                Debug.LogError("ArgumentNullException " + ane);
                Debug.LogError(type.ToString());
            }
            catch (Exception e)
            {
                Debug.LogError("Second ArgumentNullException " + e);
                Debug.LogError(type.ToString());
            }

            try
            {
                FinishBuildingCallback();
                buildingPrefab.SetZdepth(0);
                EffectManager.Instance.Add(EffectReference.Type.AllBuildingsUpgrade, GetCenterTilePos(), 2.5f, -1000f, -1000);
            }
            catch (ArgumentNullException ane)
            {
                Debug.LogError("ArgumentNullException " + ane);
                Debug.LogError(type.ToString());
            }
            catch (Exception e)
            {
                Debug.LogError("Second ArgumentNullException " + e);
                Debug.LogError(type.ToString());
            }

            try
            {
                // A selected object refreshes an open info popup, except during reloads.
                if (IsSelected())
                {
                    if ((!ChapterManager.IsRunning && !isUpgrading))
                    {
                        AnimateSelecting();
                    }
                    
                    if (!isReload && UIPopup.Instance != null)
                    {
                        UIPopupInfo uiPopupInfo = UIPopup.Instance.GetOpeningPopup(UIPopup.PopupType.INFO) as UIPopupInfo;
                        if (uiPopupInfo != null)
                        {
                            uiPopupInfo.UpdateAfterFinishBuilding();
                        }
                    }
                }
            }
            catch (ArgumentNullException ane)
            {
                Debug.LogError("ArgumentNullException " + ane);
                Debug.LogError(type.ToString());
            }
            catch (Exception e)
            {
                Debug.LogError("Second ArgumentNullException " + e);
                Debug.LogError(type.ToString());
            }
        }

        try
        {
            // Experience is paid only for jobs with a recorded start, so objects loaded as already
            // finished pay nothing.
            if (startBuildTime != null && reference.experienceGained > 0)
            {
                AddExperience(reference.experienceGained);
            }
            StopDisplayBuildTimeLeft();
            canProcedure = true;
        }
        catch (ArgumentNullException ane)
        {
            Debug.LogError("ArgumentNullException " + ane);
            Debug.LogError(type.ToString());
        }
        catch (Exception e)
        {
            Debug.LogError("Second ArgumentNullException " + e);
            Debug.LogError(type.ToString());
        }
        
        try
        {
            // Construction art goes away and the builder is released. The screen hears of the
            // finished job only for jobs with a recorded start, and not when viewing another
            // player or when changeTarget is set.
            HideUnderConstruction();
            hadBuilder = false;

            if (!changeTarget && !UIManager.Instance.isViewingOtherPlayer)
            {
                if (startBuildTime != null)
                {
                    Director.Instance.currentScreen.ItemFinishBuilding(gameObject);
                }

                // A free-builder popup still open on the loaded game screen is closed when a live
                // job finishes.
                if (!isReload)
                {
                    if (UIPopup.Instance != null && Global.isOnGameScreen && Global.isScreenLoaded)
                    {
                        Popup popup = UIPopup.Instance.GetOpeningPopup(UIPopup.PopupType.FREE_BUILDER);
                        if (popup != null)
                        {
                            (popup as UIPopupFreeBuilder).ClosePopup();
                        }
                    }
                }
            }
        }
        catch (ArgumentNullException ane)
        {
            Debug.LogError("ArgumentNullException " + ane);
            Debug.LogError(type.ToString());
        }
        catch (Exception e)
        {
            Debug.LogError("Second ArgumentNullException " + e);
            Debug.LogError(type.ToString());
        }

        try
        {
            FireEventFinishBuilding();
        }
        catch (ArgumentNullException ane)
        {
            Debug.LogError("ArgumentNullException " + ane);
            Debug.LogError(type.ToString());
        }
        catch (Exception e)
        {
            Debug.LogError("Second ArgumentNullException " + e);
            Debug.LogError(type.ToString());
        }
        
        // A selected building that is not an obstacle or decoration shows its new level text.
        if (state == State.SELECTING && !IsObstacle() && !IsDecoration())
        {
            LevelLabel.SetText(Localization.instance.Get("TextLevel") + " " + reference.level);
        }
        
        try
        {
            // Obstacle removal completes here, only on the own village and only for a removal that
            // was timed.
            if (!Global.isViewingOther && IsObstacle() && startBuildTime != null)
            {
                (this as Obstacle).FinishRemove(this, isReload);
            }
        }
        catch (ArgumentNullException ane)
        {
            Debug.LogError("ArgumentNullException " + ane);
            Debug.LogError(type.ToString());
        }
        catch (Exception e)
        {
            Debug.LogError("Second ArgumentNullException " + e);
            Debug.LogError(type.ToString());
        }
        
        try
        {
            InitResourceBuilding(isReload);
        }
        catch (ArgumentNullException ane)
        {
            Debug.LogError("ArgumentNullException " + ane);
            Debug.LogError(type.ToString());
        }
        catch (Exception e)
        {
            Debug.LogError("Second ArgumentNullException " + e);
            Debug.LogError(type.ToString());
        }

        // The start time is cleared only after every check above that reads it.
        startBuildTime = null;

        // Since startBuildTime is now null, ChangeButtonsInfo picks the normal button set instead
        // of the timer buttons.
        if (!isReload)
        {
            ChangeButtonsInfo();
        }
        
        try
        {
            AddBuildingData(isReload);
        }
        catch (ArgumentNullException ane)
        {
            Debug.LogError("ArgumentNullException " + ane);
            Debug.LogError(type.ToString());
        }
        catch (Exception e)
        {
            Debug.LogError("Second ArgumentNullException " + e);
            Debug.LogError(type.ToString());
        }

        // isUpgrading stays true through AddBuildingData and the hooks above, and is cleared just
        // before the final upgrade hook.
        if (isUpgrading)
        {
            isUpgrading = false;
            FinalFinishUpgradeBuilding();

            if (type == Type.CLAN_CASTLE && level == 1)
            {
                UIObjectInfo.Instance.SendMessage("ShowHighlightArrowForClan", SendMessageOptions.DontRequireReceiver);
            }
        }

        if (ChapterManager.Instance != null && Director.Instance.IsGameScreen())
        {
            ChapterManager.Instance.SendMessage("OnTileObjectFinishBuilding", this, SendMessageOptions.DontRequireReceiver);
        }
        
        // Outside edit mode, or when placed in edit mode, the building fades back to its tint;
        // otherwise its tint is set and it stays hidden.
        if (!Global.isEditMode || (Global.isEditMode && IsPlacedInEdit()))
        {
            FadeinBuilding();
        }
        else
        {
            SpriteManager.SetColor(buildingPrefab.buildingAssets, currentColor);
            buildingPrefab.HideAll();
            if (IsDefensiveBuilding())
            {
                HideCharacterOnBuilding(true);
            }
        }
	}

    public void FinishBuildingForFight()
    {
        // Battle version of the level switch: data and art move to the next level with no effects,
        // sounds or UI.
        if (isUpgrading)
        {
            level = nextLevelReference.level;
            reference = nextLevelReference;
            nextLevelReference = GetNextLevel();
            try
            {
                if (type == Type.BARBARIAN_KING_ALTAR || type == Type.ARCHER_QUEEN_ALTAR || type == Type.BUILDERS_HUT)
                {
                    buildingPrefab.SetLevel(1, false, Type.NULL, false, false);
                }
                else
                {
                    buildingPrefab.SetLevel(level, false, Type.NULL, false, false);
                }
            }
            catch (ArgumentNullException ane)
            {
                Debug.LogError("ArgumentNullException " + ane);
                Debug.LogError(type.ToString());
            }
            catch (Exception e)
            {
                Debug.LogError("Second ArgumentNullException " + e);
                Debug.LogError(type.ToString());
            }
        }
    }
    
    public virtual void FinalFinishUpgradeBuilding()
    {
    }
    
    public virtual void FireEventFinishBuilding()
    {
    }
    
    public virtual void FinishBuildingCallback()
    {
    }
    
    public virtual void AddBuildingData(bool isReload)
    {
    }
    
    public virtual void EventFinishBuildingFirstBuild()
    {
    }
    
    public int CheckMaxCapacity(int aValue)
    {
        // Clamps to the level's capacity: 1200 with a capacity of 1000 gives 1000.
        if (aValue > reference.capacity)
        {
            return reference.capacity;
        }
        else
        {
            return aValue;
        }
    }

    public virtual void InitResourceBuilding(bool isReload = false)
    {
    }
    
    public virtual void StopProcedure()
    {
    }
    
    public virtual bool PassCollectMarkPoint()
    {
        return false;            
    }

    public virtual void CollectResource()
    {
    }
    
    public void StartBuildTime(bool isReload, DateTime? buildTime = null)
    {
        // Any running procedure is stopped before the timer starts.
        StopProcedure();
        if (!Director.Instance.IsFightScreen())
        {
            // Upgrades time against the next level and first builds against the current one.
            if (isUpgrading)
            {
                buildTimeSeconds = nextLevelReference.buildTime;
            }
            else
            {
                buildTimeSeconds = reference.buildTime;
            }

            // A positive duration records the given start, which may be null. A zero duration
            // finishes at once, and only first builds are set to PLACED.
            if (buildTimeSeconds > 0)
            {
                startBuildTime = buildTime;               
                IsInConstruction = true;
            }
            else
            {
                if(!isUpgrading)
                {
                    SetState(State.PLACED);
                }         
                FinishBuilding(isReload);
                return;
            }

            string timeString;
            // A null start, including one passed in as null, finishes the job right away through
            // the else branch below.
            if (startBuildTime != null)
            {
                timeString = GetBuildTimeLeftString();
                // A job already over when loaded finishes at once, because GetBuildTimeLeftString
                // returns null when no time remains.
                if (timeString == null)
                {
                    FinishBuilding(isReload);
                }
                else
                {
                    // Only on the own village: timer buttons are listed, the label refreshes every
                    // 0.2 s, and the bar starts at the done fraction.
                    if (!Global.isViewingOther)
                    {
                        SetButtonsInfoWhenUpgrade();
                        InvokeRepeating("DisplayBuildTimeLeft", 0f, 0.2f);
                        BuildProgress.Show();
                        // Obstacles and graves always use the current level's time, since they
                        // never upgrade.
                        if (IsObstacle() || IsGrave())
                        {
                            buildFinishTimeSeconds = reference.buildTime;
                        }
                        else
                        {
                            buildFinishTimeSeconds = isUpgrading
                                ? nextLevelReference.buildTime
                                : reference.buildTime;
                        }
                        // Fraction already done: 60 s total with 45 s left gives 0.25.
                        BuildProgress.slider.value = (buildFinishTimeSeconds - GetBuildTimeLeftInt()) /
                                                     (float) buildFinishTimeSeconds;
                    }

                    // EventStartBuildTime runs after the flag is set, so subclasses see the object
                    // as under construction.
                    IsInConstruction = true;
                    EventStartBuildTime(isReload);
                    
                    // On reload a builder is attached. When viewing another village, traps and
                    // hidden teslas get one only if their DefensiveBuilding says they are not
                    // hidden.
                    if (isReload)
                    {
                        if (Global.isViewingOther)
                        {
                            if (!IsBomb() && type != TileObject.Type.HIDDEN_TESLA)
                            {
                                Director.Instance.CurrentScreen.ActiveBuilder(this, isReload);
                            }
                            else if ((this as DefensiveBuilding).ShouldHideObject() == false) 
                            {
                                Director.Instance.CurrentScreen.ActiveBuilder(this, isReload);
                            }
                        }
                        else
                        {
                            Director.Instance.CurrentScreen.ActiveBuilder(this, isReload);
                        }
                    }
                    else // if on working return
                    {
                        // A fresh job attaches a builder and plays the construction sound only
                        // when none is attached yet and the duration is not zero.
                        if (!hadBuilder && !IsNoBuildTime())
                        {
                            Director.Instance.CurrentScreen.ActiveBuilder(this, isReload);
                            
                            try
                            {
                                AudioManager.Instance.PlaySound("construction");
                            }
                            catch (ArgumentNullException ane)
                            {
                                Debug.LogError("ArgumentNullException " + ane);
                            }
                            catch (Exception e)
                            {
                                Debug.LogError("Second ArgumentNullException " + e);
                            }
                        }
                    }
                    ShowUnderConstruction();
                }
            }
            else
            {
                FinishBuilding(isReload);
            }
        }
        else
        {
            // On the fight screen, only an object with a start time is shown under construction.
            // Battle data is prepared in both cases.
            if (buildTime != null)
            {
                startBuildTime = buildTime;
                IsInConstruction = true;
                Director.Instance.CurrentScreen.ActiveBuilder(this, isReload);
                ShowUnderConstruction();
            }
            InitDataForFightScreen();
        }
    }

    private void ChangeBuildProgressValue(float updateVal)
    {
        BuildProgress.slider.value = updateVal;
    }
    
    public virtual void EventStartBuildTime(bool isReload)
    {
    }
    
    public virtual void InitDataForFightScreen()
    {
    }

    // ******************************************************************************

    public void ChangeBuildingData()
    {
        // Advances to the next level and looks up the one after it; at max level
        // nextLevelReference stays on the max entry.
        level = nextLevelReference.level;
        reference = nextLevelReference;
        nextLevelReference = GetNextLevel();

        try
        {
            // Builder huts and hero altars always use level 1 art.
            if (type == Type.BARBARIAN_KING_ALTAR || type == Type.ARCHER_QUEEN_ALTAR ||
                type == Type.BUILDERS_HUT)
            {
                buildingPrefab.SetLevel(1, false, Type.NULL, false, false);
            }
            else
            {
                buildingPrefab.SetLevel(level, false, Type.NULL, false, false);
            }
        }
        catch (ArgumentNullException ane)
        {
            Debug.LogError("ArgumentNullException " + ane);
            Debug.LogError(type.ToString());
        }
        catch (Exception e)
        {
            Debug.LogError("Second ArgumentNullException " + e);
            Debug.LogError(type.ToString());
        }
        // Subclass data changes after the level switch, and the shadow clients are collected again
        // because the prefab art may have changed.
        ChangeSpecialData();
        shadowClients = buildingPrefab.gameObject.GetComponentsInChildren<ShadowClient>();
    }
    
    public virtual void ChangeSpecialData()
    {
    }

    public void CancelUpgrade()
    {
        bool isRemoved = false;
        
        // Only a job with time left can be cancelled; otherwise the call does nothing.
        if (GetBuildTimeLeftInt() > 0)
        {
            StopDisplayBuildTimeLeft();
            startBuildTime = null;                    

            // Obstacles cancel removal through Obstacle. A level 1 first build is removed
            // outright. Any other case is an upgrade and is rolled back.
            Obstacle obstacle = this as Obstacle;
            if (obstacle != null)
            {
                obstacle.CancelRemove(this);
            }
            else if (!isUpgrading && level == 1)
            {
                // adjust floor.
                objectManager.Remove(this, false, false);
                isRemoved = true;
                
                // The first build's data goes to AddResource with a factor of 0.5, and a still
                // valid floor spot is reported to the screen as vacated.
                HUDUser.Instance.AddResource(reference, 0.5f);
                
                try {
                        if (floor.IsValidTile(startTile))
                        {
                            Director.Instance.currentScreen.ItemToNewPlace(startTile, null, numTilesOneSideOccupied, this);
                        }
                }
                catch (ArgumentNullException ane)
                {
                    Debug.LogError("ArgumentNullException " + ane);
                }
                catch (Exception e)
                {
                    Debug.LogError("Second ArgumentNullException " + e);
                }


                if (type == Type.BARRACK || type == Type.DARK_BARRACK)
                {
                    UnitTrainingManager.RemoveBarrack(this as BaseBarrack);
                }
            }
            else
            {
                // Cancelling an upgrade keeps the current level, gives the normal buttons back,
                // passes the next level's data with 0.5 to AddResource and restarts resource
                // production.
                isUpgrading = false;
                canProcedure = true;

                SetButtonsInfo();

                HUDUser.Instance.AddResource(nextLevelReference, 0.5f);                        
                
                InitResourceBuilding();
            }
            // Shared cleanup for all three cases: construction art off, the screen told, the
            // builder freed, the subclass told whether the object was removed, and the save
            // enabled.
            IsInConstruction = false;
            HideUnderConstruction();
            Director.Instance.currentScreen.ItemFinishBuilding(gameObject);

            hadBuilder = false;

            CancelUpgradeCallback(isRemoved);

            PlayAnimation();

            GameData.EnableSaveGame();
        }
    }

    public virtual void CancelUpgradeCallback(bool isRemoved = false)
    {
    }
    
    public DateTime GetProcedureTime()
    {
        // For an obstacle the procedure time is the start time itself; for others it is the start
        // plus the current level's build time. With no job, it is the server's current time.
        if (startBuildTime != null)
        {
            if (IsObstacle())
            {
                return startBuildTime.Value;
            }
            else
            {
                return startBuildTime.Value.AddSeconds(reference.buildTime);
            }
        }
        return SFSConnector.GetCurrentServerTime();
    }
    
    private void StopDisplayBuildTimeLeft()
    {
        // Stops the repeating timer update and returns both timer widgets to the pool.
        CancelInvoke("DisplayBuildTimeLeft");

        if (_buildTimeHUD != null)
            RemoveBuildTimeHUD();

        if (_BuildProgress != null)
        {
            // Tweens on the slider are cancelled before it goes back to the pool.
            LeanTween.cancel(_BuildProgress.slider.gameObject);
            RemoveBuildProgress();
        }
    }

    public virtual void DisplayBuildTimeLeft()
    {
        // Does nothing while viewing another village, where StartBuildTime shows no timer widgets.
        if (Global.isViewingOther)
        {
            return;
        }

        string timeLeft = GetBuildTimeLeftString();
        // Smooth fraction done: 60 s total with 15.5 s left gives about 0.742.
        BuildProgress.slider.value = (buildFinishTimeSeconds -
                                      GetBuildTimeLeftFloat())/buildFinishTimeSeconds;
        
        // While time remains, the label shows it and procedures stay blocked.
        if (timeLeft != null)
        {
            BuildTimeHUD.label.text = timeLeft;
            canProcedure = false;
            startProcedureTime = null;
        }
        else
        {
            // When time runs out, procedures are allowed, the normal buttons return, and a valid
            // selected object shows them unless a popup is open.
            canProcedure = true;
            if (startProcedureTime == null)
            {
                startProcedureTime = GetProcedureTime();
            }

            SetButtonsInfo();
            if (IsSelected() && IsInValidTile() && !Global.openingPopup)
            {
                UIManager.Instance.ShowButtonsInfo(this);
            }

            // FinishBuilding runs from here with isReload false, so labels move and live-job
            // popups update.
            FinishBuilding(false);
        }
    }

    public virtual string GetBuildTimeLeftString()
    {
        // Formatted remaining time, or null once no whole second remains.
        int timeLeft = GetBuildTimeLeftInt();
        
        if (timeLeft > 0)
        {
            return Utils.GetTime(timeLeft, 2);
        }
        return null;
    }

    public int GetBuildTimeLeftInt()
    {
        // Finish time is the start plus the relevant level's time: the next level's while
        // upgrading, the current one otherwise.
        currentServerTime = SFSConnector.GetCurrentServerTime();
        if (startBuildTime!= null)
        {
            if (!isUpgrading)
            {
                buildFinishTime = startBuildTime.Value.AddSeconds(reference.buildTime);
            }
            else
            {
                buildFinishTime = startBuildTime.Value.AddSeconds(nextLevelReference.buildTime);
            }

            TimeSpan timeLeft = buildFinishTime.Subtract(currentServerTime);
            // Rounded up, so 1.6 s left reads 2 and any fraction above zero still counts as a
            // second; with no start time the result is 0.
            return (int) Mathf.Ceil((float) timeLeft.TotalSeconds);
        }
        return 0;
    }
    
    public float GetBuildTimeLeftFloat()
    {
        // Same calculation as GetBuildTimeLeftInt without rounding; a finished job gives a
        // negative value.
        currentServerTime = SFSConnector.GetCurrentServerTime();
        if (startBuildTime != null)
        {
            if (!isUpgrading)
            {
                buildFinishTime = startBuildTime.Value.AddSeconds(reference.buildTime);
            }
            else
            {
                buildFinishTime = startBuildTime.Value.AddSeconds(nextLevelReference.buildTime);
            }

            TimeSpan timeLeft = buildFinishTime.Subtract(currentServerTime);
            return (float) timeLeft.TotalSeconds;
        }
        return (float) 0d;
    }
    
    public BuildingReference GetNextLevel()
    {
        // From level 3 with a maximum of 10 this gives level 4; at level 10 it gives level 10
        // again.
        if (level + 1 <= reference.maxLevel)
        {
            return BuildingReference.Get(type, listType, level + 1);
        }
        return BuildingReference.Get(type, listType, reference.maxLevel);
    }

    public virtual void ShowCancelConfirmButtons()
    {
        // Defensive buildings hide their unit while the purchase is pending; the getters spawn
        // both buttons if needed.
        if (IsDefensiveBuilding())
        {
            buildingPrefab.ShowUnit(false);
        }

        BtnConfirm.Show();
        BtnCancel.Show();

        // In chapters the cancel button is greyed out, since CancelPurchase ignores presses there,
        // and the chapter is handed the confirm button's parent object.
        if (ChapterManager.IsRunning)
        {
            BtnCancel.ChangeColor(Color.gray);
            ChapterManager.Instance.SendMessage("OnTileObjectShowCancelConfirmButtons",
                btnConfirm.buttonMessage.transform.parent.gameObject, SendMessageOptions.DontRequireReceiver);
        }
    }
    
    public virtual void CancelPurchase()
    {
        // Ignored in chapters and while a popup animates. Otherwise both buttons go away and
        // ObjectManager drops the pending purchase.
        if (ChapterManager.IsRunning || Global.isAnimatingPopup)
        {
            return;
        }

        RemoveBtnCancel();
        RemoveBtnConfirm();
        objectManager.CancelPurchase();
    }

    public string GetConnectCharacter()
    {
        // Returns a backslash when Localization.GetLanguageCode() is 1 and a forward slash for any
        // other code.
        if (Localization.GetLanguageCode() != 1)
        {
            return "/";
        }
        return "\\";
    }

    
    private void ShowNoBuilderText()
    {
        // Red fly text at the world position of the floor's centre tile.
        HUDRoot.Instance.AddFlyText(floor.TileToWorld(Floor.GetCenter()), Localization.instance.Get("FlyText_NoFreeBuilder"), Color.red, 0f, 2f);
    }

    public virtual void ConfirmPurchase() 
    {
        // Nothing happens until build requirements pass, the screen is loaded and a purchase is
        // pending.
        if (!PassRequireToBuild() || !Global.isScreenLoaded)
        {
            return;
        }

        if (ObjectManager.Instance.tempTileObject == null)
        {
            return;
        }
        
        // Only a valid spot can be bought. On an invalid spot, walls jump to the next purchase
        // tile and other objects stay where they are.
        if (isInValidTile)
        {
            if (!reference.PassTownHallRequireToBuild())
            {
                // A result of -1 means no town hall level allows more, so the maximum-building
                // message shows.
                int nextLvlToBuildMore = reference.GetNextTownHalLevelToBuildMore(true);
                if (nextLvlToBuildMore == -1)
                {
                    HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("FlyText_MaximumBuilding"), Color.red, 0f, 2f);
                }
                else
                {
                    UIVariables.AddVar("level", nextLvlToBuildMore.ToString());
                    HUDRoot.Instance.AddFlyText(Vector3.zero, StringProcessor.GetProcessString("FlyText_UpgradeTownHallToBuildMore", true), Color.red, 0f, 2f);
                }
                return;
            }

            // Gold is the default; elixir and dark elixir costs replace it. For example, a 500
            // elixir cost with 200 on hand gives 300.
            int resourceDeficit = reference.buildCostGold - HUDUser.Instance.GetGold();
            switch (reference.costType)
            {
                case HUDUser.UseResource.WATER:
                    resourceDeficit = reference.buildCostElixir - HUDUser.Instance.GetWater();
                    break;
                case HUDUser.UseResource.DARK_WATER:
                    resourceDeficit = reference.buildCostDarkElixir - HUDUser.Instance.GetDarkWater();
                    break;
            }

            object[] contentArr = {
                                    UIPopupPurchaseResource.Type.NEW_BUILDING, this, 
                                    reference.costType, UIShop.CalcResourceToGem(reference.costType, resourceDeficit), resourceDeficit
                                   };

            // Decorations, defenses listed in noBuilderDefenseBuildings, builder huts and traps
            // are bought at once; the rest need a builder first.
            if (HUDUser.Instance.CanPurchase(reference, contentArr))
            {
                if (this as Decorations != null || System.Array.IndexOf(BuildingReference.noBuilderDefenseBuildings, type) >= 0)
                {
                    Purchase();
                }
                else if (type == Type.BUILDERS_HUT || IsDecoration() || IsBomb())
                {
                    Purchase();
                }
                else
                {
                    CheckFreeBuilder(UIPopupPurchaseResource.Type.NEW_BUILDING);
                }
            }
        }
        else
        {
            if (IsWall())
            {
                SetStartTile(objectManager.GetNextPurchaseTile());
                SnapToWorld();
            }
        }
    }

    public virtual bool PassRequireToBuild()
    {
        return true;
    }

    public virtual void Purchase()
    {
        // An object already building is ignored.
        if (isInConstruction)
        {
            return;
        }

        if (ChapterManager.IsRunning)
        {
            ChapterManager.Instance.SendMessage("OnTileObjectPurchase", this, SendMessageOptions.DontRequireReceiver);
        }
        
        RemoveDirectionArrows();

        // A fresh uId is made right before ObjectManager finishes the purchase.
        uId = GenerateUID();
        objectManager.FinishPurchase();
        
        // Pay for resources before calling StartBuildTime since StartBuildTime can
        // cause the game to be saved, and SaveGame() sends resource values
        InitDataForFirstBuild();
        RemoveBtnCancel();
        RemoveBtnConfirm();
        ShowConfirmHintArrow(false);
            
        // The event handler learns of the placement with isNew and shouldRecalculatePath already
        // set.
        if (eventHandler != null)
        {
            shouldRecalculatePath = true;
            isNew = true;
            eventHandler.SendMessage("HandleObjectEventPlaced", this);
        }

        // Called while startBuildTime is still null, so INFO is listed; StartBuildTime rebuilds
        // the list once the start time is set.
        SetButtonsInfoWhenUpgrade();
        
        // The count for this type goes up before the screen is told the new footprint is taken.
        objectManager.IncreaseBuildingNum((int) type);

        try
        {
            if (floor.IsValidTile(startTile))
            {
                Director.Instance.currentScreen.ItemToNewPlace(null, startTile, numTilesOneSideOccupied, this);
            }
        }
        catch (ArgumentNullException ane)
        {
            Debug.LogError("ArgumentNullException " + ane);
        }
        catch (Exception e)
        {
            Debug.LogError("Second ArgumentNullException " + e);
        }
        
        // The timer starts at the current server time, and a zero duration finishes inside this
        // call.
        StartBuildTime(false, SFSConnector.GetCurrentServerTime());
        
        // Walls and traps are only lowered to depth 0; other objects become selected and reset
        // their grass.
        if (IsWall() || IsBomb())
        {
            buildingPrefab.SetZdepth(0);
        }
        else
        {
            SetState(State.SELECTING);
            ResetGrassObject();
        }
        
        GameData.EnableSaveGame();
    }
    
    // where the resource should be reduced after purchase
    public virtual void InitDataForFirstBuild()
    {
    }
    
    public override void SetTouchPosition()
    {
    }
    
    public override bool IsTouchingButton(UniTouch touch)
    {
        //override for we use TileTouchLayer to handle touches instead of touches 
        if (touchTile == null || isTouchingTile || Global.isDraggingCamera)
            return false;
        // End tile is refreshed here because this runs for each object against the shared
        // touchTile.
        endTile = GetEndTile();
        // Inclusive box test: start (10,10) with 3 tiles gives end (12,12), so touch (12,11) is
        // inside. A hit claims the shared flag for all objects.
        isTouchingTile = (touchTile.xPos >= startTile.xPos && touchTile.xPos <= endTile.xPos &&
                          touchTile.yPos >= startTile.yPos && touchTile.yPos <= endTile.yPos);
        return isTouchingTile;
    }
    
    private void AddGrass()
    {
    }
    
    // display the status for defense builing.
    public virtual void ShowStatus() { }
    public virtual void HideStatus() { }

    // display the info buttons for TileObjects that are Selected
    // overridden by subclasses to add to it
    public virtual void SetButtonsInfo()
    {
        // The base lists only INFO; subclasses add more.
        uiObjectInfo.Clear();
        uiObjectInfo.Add(UIObjectInfo.ButtonType.INFO);
    }

    public virtual void SetButtonsInfoEditMode()
    {
        // Obstacles keep their normal buttons in edit mode; everything else gets only the
        // edit-mode remove button.
        if (IsObstacle())
        {
            SetButtonsInfo();
        }
        else
        {
            uiObjectInfo.Clear();
            uiObjectInfo.Add(UIObjectInfo.ButtonType.REMOVE_IN_EDIT_MODE);
        }
    }
    
    public virtual void EnableBoost()
    {
        // Boost art is added first, then the button list is rebuilt to match.
        AddBoostAnimation();
        SetButtonsInfo();
    }

    // display the info buttons when destroyed/upgrading
    public virtual void SetButtonsInfoWhenUpgrade()
    {
        // Obstacle removal shows only CANCEL. Other jobs show CANCEL and FINISH_NOW, plus INFO for
        // upgrades but not first builds. When viewing another village the normal list is used.
        if (!Global.isViewingOther)
        {
            uiObjectInfo.Clear();

            if (IsObstacle() && startBuildTime != null)
            {
                uiObjectInfo.Add(UIObjectInfo.ButtonType.CANCEL);
                return;
            }
            if (!IsFirstBuild())
            {
                uiObjectInfo.Add(UIObjectInfo.ButtonType.INFO);
            }
            uiObjectInfo.Add(UIObjectInfo.ButtonType.CANCEL);
            uiObjectInfo.Add(UIObjectInfo.ButtonType.FINISH_NOW);
        }
        else
        {
            SetButtonsInfo();
        }
    }
    
    public virtual void SetInfoBarType()
    {
    }
    
    public virtual void SetStatusLabel(State newState)
    {
    }

    public virtual bool IsHero()
    {
        return false;
    }
    
    public virtual bool IsXBow()
    {
        return false;    
    }

    // set variable
    public static bool IsOneLevelBuilding(Type bType)
    {
        // The same three types that CommonInit always shows with level 1 art.
        return (bType == Type.BUILDERS_HUT || bType == Type.BARBARIAN_KING_ALTAR || bType == Type.ARCHER_QUEEN_ALTAR);
    }

    public virtual void StoreOldTile()
    {
        // Both copies take the current start, so ValidatePosition will clear this spot and a bad
        // drag can fall back to it.
        movingValidTile.Copy(startTile);
        oldStartTile.Copy(startTile);
    }

    public void ResetOldTile()
    {
        // Replaces both with new Tile objects instead of copying, so nothing from the earlier drag
        // remains.
        movingValidTile = new Tile();
        oldStartTile = new Tile();
    }

    public virtual void SetState(State newState)
    {
        // Shadows are marked changed on every state change.
        SetShadowTempStatic();
        
        // oldState keeps the previous state so SELECTING can play the pulse only when entered from
        // PLACED, FINISH_MOVING or MOVING.
        oldState = state;
        state = newState;

        switch (state)
        {
            // Placed: collect buttons return when no purchase is pending, the handler resets its
            // current object, and lift, highlight and depth go back to rest.
            case State.PLACED:
                if (objectManager.tempTileObject == null && IsResourceBuilding() && !Global.isTakingScreenhot)
                {
                    BaseResourceBuilding.ShowCollectButtons();
                }

                if (IsResourceBuilding() && !Global.isTakingScreenhot)
                {
                    ShowHideCollectMarkPoint(true);
                }

                if (eventHandler != null)
                {
                    eventHandler.SendMessage("ResetCurrentObject");
                }

                movingOffset = Vector3.zero;
                HideSelectionHighLight();
                buildingPrefab.SetZdepth(0);
                ResetGrassObject();
                break;

            // The frame is stamped first so UnSelect ignores the same press.
            case State.SELECTING:
                {
                    markedFrameId = Global.frameId;
                    if (canMove)
                    {
                        RemoveDirectionArrows();
                        AddDirectionArrows();
                    }

                    // Tomb stones show no labels or buttons, and the rest show them only when no
                    // purchase is pending. The level label is skipped for decorations, obstacles,
                    // builder huts and heroes.
                    if (!BuildingReference.IsTombStone(type))
                    {
                        if (objectManager.tempTileObject == null)
                        {
                            NameLabel.FadeIn();
                            if (listType != BuildingReference.ListType.DECORATIONS
                                && listType != BuildingReference.ListType.OBSTACLES && type != Type.BUILDERS_HUT
                                && !IsHero())
                            {
                                LevelLabel.FadeIn();
                            }
                            UIManager.Instance.ShowButtonsInfo(this);
                        }
                    }

                    if (BuildingReference.IsBuilding(type))
                    {
                        EffectManager.Instance.Add(EffectReference.Type.AllBuildingsPlaceOnGround, GetCenterTilePos(), 2f, ZDepthMap.Get(ZDepthMap.Type.HIGHLIGHT), -1000);
                    }

                    if (BuildingReference.IsRock(type))
                    {
                    }

                    if (BuildingReference.IsTree(type))
                    {
                    }

                    if (BuildingReference.IsBush(type))
                    {
                    }

                    // The pulse and pickup sound play only when coming from a placed or moving
                    // object, not on a repeated select.
                    if (oldState == State.PLACED || oldState == State.FINISH_MOVING || oldState == State.MOVING)
                    {
                        AnimateScale();
                        AnimateSelecting();

                        if (Global.isScreenLoaded)
                        {
                            AudioManager.Instance.PlayPickupSound(type);
                        }
                    }

                    // Defenders appear on intact buildings not under construction.
                    if (!IsInConstruction && IsDefensiveBuilding() && !isDestroyed)
                    {
                        buildingPrefab.ShowUnit(true);
                    }

                    // Depth uses the lift before it is reset to zero on the next line.
                    buildingPrefab.SetZdepth(movingOffset.y);
                    HideSelectionHighLight();
                    movingOffset = Vector3.zero;

                    OnSelectBuilding();
                    break;
                }

            // Moving: collect and info buttons hide, except that decorations and traps keep their
            // info buttons.
            case State.MOVING:
                BaseResourceBuilding.HideCollectButtons();
                if (!IsDecoration() && !IsBomb())
                {
                    UIManager.Instance.HideButtonsInfo(this);
                }

                //default depth offset when moving
                buildingPrefab.ResetZdepth();
                // Lift that raises the object from its ground centre to the MOVE_BUILDING depth.
                movingOffset = Vector3.up * (ZDepthMap.Get(ZDepthMap.Type.MOVE_BUILDING) - shadowPos.y);
                // ValidatePosition clears the last marked cells and marks the current ones if
                // valid, so the floor follows the drag.
                ValidatePosition();
                
                if (!IsInConstruction && IsDefensiveBuilding())
                {
                    buildingPrefab.ShowUnit(false);
                }
                
                // Walls also tell WallManager they are being moved.
                if (IsWall())
                {
                    WallManager.StartMoving((Wall) this);
                }
                break;

            // Finishing: lift and labels reset and collect buttons come back, except while taking
            // a screenshot.
            case State.FINISH_MOVING:
                movingOffset = Vector3.zero;
                if (!Global.isTakingScreenhot)
                {
                    BaseResourceBuilding.ShowCollectButtons();
                }

                UIManager.Instance.HideButtonsInfo(this);
                NameLabel.FadeOut();
                if (listType != BuildingReference.ListType.DECORATIONS &&
                    listType != BuildingReference.ListType.OBSTACLES && type != Type.BUILDERS_HUT)
                {
                    LevelLabel.FadeOut();
                }

                if (BuildingReference.IsBuilding(type) && hasMoved)
                {
                }

                // The originalTile cells are marked taken again when the drop spot is invalid,
                // since ValidatePosition may have emptied them during the drag.
                if (!isInValidTile)
                {
                    if (IsObstacle() || IsGrave())
                    {
                        floor.SetTiles(originalTile, numTilesOneSideOccupied, Tile.Type.OBSTACLE);
                    }
                    else
                    {
                        floor.SetTiles(originalTile, numTilesOneSideOccupied, Tile.Type.OCCUPIED);
                    }
                }

                if (!IsInConstruction && IsDefensiveBuilding() && !isDestroyed)
                {
                    buildingPrefab.ShowUnit(true);
                }

                // With no purchase pending, a real move is reported to the screen when returning
                // to a position is allowed, and originalTile is then spent.
                if (objectManager.tempTileObject == null)
                {
                    if (!originalTile.IsInvalid())
                    {
                        if (!originalTile.IsEqual(startTile) && Global.canBackToPosition)
                        {
                            Director.Instance.currentScreen.ItemToNewPlace(originalTile, startTile, numTilesOneSideOccupied, this);
                            Director.Instance.currentScreen.ItemFinishMoving(gameObject);
                        }
                        if (type == TileObject.Type.TOWN_HALL)
                        {
                            CalculateGatePos();
                        }
                        originalTile.BeInvalid();
                    }
                }
                
                RemoveDirectionArrows();
                break;
        }
        
        // Position and highlight are updated after every state change.
        SnapToWorld();
        // The moved flag is cleared once a valid drop reaches FINISH_MOVING.
        if (isInValidTile && hasMoved && state == State.FINISH_MOVING)
        {
            hasMoved = false;
        }

        SetStatusLabel(newState);
        SubUpdateWhenSelect();
    }

    public virtual void OnSelectBuilding()
    {
    }

    public void PlaceWall()
    {
        // Only walls that are already placed register their move with WallManager.
        if (IsWall() && !isNewBuilding && this.type == Type.WALL)
        {
            WallManager.Move((Wall)this);
        }
    }
    
    public virtual void SubUpdateWhenSelect()
    {
    }

    public void CheatUpdateMap()
    {
        // Reports the current footprint to the screen as newly taken, with no old spot.
        Director.Instance.currentScreen.ItemToNewPlace(null, startTile, numTilesOneSideOccupied, this);
    }
    
    protected virtual void AnimateWhenActive()
    {
        // Dims the art to 0.75 grey over 1.5 s. The callback restores the tint and calls this
        // again, so the pulse loops.
        isAnimateActive = true;

        // Held back while the selection pulse runs; StopAnimateSelecting restarts it if still
        // active.
        if (!isAnimateSelecting)
        {
            SpriteManager.ColorTo(buildingPrefab.buildingAssets, new Color(0.75f, 0.75f, 0.75f, 1f), colorAnimateWhenActive, gameObject, "AnimateWhenActiveCallback");
        }
    }
    
    protected virtual void AnimateWhenActiveCallback()
    {
        // Second half of the active pulse: back to the tint, then AnimateWhenActive runs again.
        SpriteManager.ColorTo(buildingPrefab.buildingAssets, currentColor, colorAnimateWhenActive, gameObject, "AnimateWhenActive");
    }
    
    protected virtual void StopAnimateWhenActive()
    {
        // Stops only when no selection pulse is running; otherwise the selection code owns the
        // colour.
        if (!isAnimateSelecting)
        {
            isAnimateActive = false;
            // remove color non-prebuilt
            SpriteManager.ColorTo(buildingPrefab.buildingAssets, currentColor);
        }
    }
    
    protected virtual void StopAnimateSelecting()
    {
        // Does nothing before textures load or when no selection pulse runs.
        if (isLoadedTexture && isAnimateSelecting)
        {
            // remove color non-prebuilt
            SpriteManager.ColorTo(buildingPrefab.buildingAssets, currentColor);

            isAnimateSelecting = false;

            // if under attack continue to animate 
            if (isAnimateActive)
            {
                AnimateWhenActive();
            }
        }
    }
    
    protected virtual void AnimateSelecting()
    {
        // Ignored until textures load.
        if (!isLoadedTexture)
        {
            return;
        }
        isAnimateSelecting = true;

        // Levels 1 and 2 fade to grey and level 3 to a blue tint. AnimateSelectingFadeIn then
        // returns to the tint and calls this again, so the loop runs until stopped. Other
        // background types set the flag without a colour change.
        switch (floor.GetCurrentBackgroundType())
        {
            case Floor.BG_Type.LEVEL1:
                SpriteManager.ColorTo(buildingPrefab.buildingAssets, new Color(0.5f, 0.5f, 0.5f, currentColor.a), colorAnimateSeconds, gameObject, "AnimateSelectingFadeIn");
                break;
            case Floor.BG_Type.LEVEL2:
                SpriteManager.ColorTo(buildingPrefab.buildingAssets, new Color(0.5f, 0.5f, 0.5f, currentColor.a), colorAnimateSeconds, gameObject, "AnimateSelectingFadeIn");
                break;
            case Floor.BG_Type.LEVEL3:
                SpriteManager.ColorTo(buildingPrefab.buildingAssets, new Color(0.5215f, 0.619f, 1f, currentColor.a), colorAnimateSeconds, gameObject, "AnimateSelectingFadeIn");
                break;
        }
    }
    
    /// <summary>
    /// Second half of the selection pulse loop.
    /// </summary>
    protected virtual void AnimateSelectingFadeIn()
    {
        // set color default
        SpriteManager.ColorTo(buildingPrefab.buildingAssets, currentColor, colorAnimateSeconds, gameObject, "AnimateSelecting");
    }

    protected virtual void FadeinBuilding()
    {
        // Fades to the resting tint with no callback, ending any loop.
        SpriteManager.ColorTo(buildingPrefab.buildingAssets, currentColor, colorAnimateSeconds);
    }
    
    protected virtual void AnimateScale()
    {
        // Skipped when the prefab has no asset transform.
        if (buildingPrefab.buildingAssetsTransform != null)
        {
            LeanTween.cancel(buildingPrefab.buildingAssetsTransform.gameObject);

            // Tween goes out and back twice, linearly, 0.11 s each way, from scale 1.0 to 1.2.
            Hashtable tween = new Hashtable();
            tween.Add("ease", LeanTweenType.linear);
            tween.Add("loopType", LeanTweenType.pingPong);
            tween.Add("repeat", 2);

            // Scale and position are reset first so a pulse cut off earlier does not leave the art
            // enlarged.
            buildingPrefab.buildingAssetsTransform.localPosition = minPosition;
            buildingPrefab.buildingAssetsTransform.localScale = minScale;
            LeanTween.scale(buildingPrefab.buildingAssetsTransform.gameObject, maxScale, animateSeconds, tween);
            buildingPrefab.SubAnimateScale(maxScale, animateSeconds, tween);
        }
    } 

    // convert type name to type id
    public static Type StringToEnumType(string str)
    {
        // Needs the exact member name, such as "CANNON"; Enum.Parse throws ArgumentException for
        // an unknown name.
        return (Type)Enum.Parse(typeof(Type), str);
    }
    
    public virtual List<UIObjectInfo.ButtonType> GetUIObjectInfo()
    {
        return uiObjectInfo;
    }

    public virtual void GenerateResumeData()
    {
        // Writes type, level and upgrading flag under "b" only for objects that count as both
        // obstacle and decoration.
        if (IsObstacle() && IsDecoration())
        {
            JSONArray data = new JSONArray();
            data.Add((double) (int) type);
            data.Add(level);
            data.Add(isUpgrading);

            GameData.resumeData.Add("b", data);
        }
    }
    
    protected virtual Tile GetValidTileToSave()
    {
        // While dragging, the last valid spot is saved instead of the spot under the finger.
        return (state == State.MOVING) ? movingValidTile : startTile;
    }
    
    public virtual JSONObject Save()
    {
        // Add notification for finish build time
        if (GetBuildTimeLeftInt() > 0 && !IsObstacle() && Global.isOnGameScreen)
        {
            // Jobs still running on the own village, except obstacle removal, schedule a
            // notification for the remaining seconds.
            Manager.notificationManager.AddNotification(
                1,
                GetBuildTimeLeftInt(),
                Localization.instance.Get(type.ToString().ToUpper() + "_NAME"));
        }

        JSONObject data = new JSONObject();

        // type
        data.Add("ty", (double) (int) type);
        data.Add("uId", uId);

        // A copy is saved so later changes to the live tile do not reach the record.
        Tile validTile = new Tile();
        validTile.Copy(GetValidTileToSave());

        // Without a job the string "null" is written.
        string dateString = "null";
        if (startBuildTime != null)
        {
            // In .NET custom formats '/' and ':' stand for the current culture's separators.
            dateString = ((DateTime) startBuildTime).ToString("yyyy/MM/dd HH:mm:ss");
        }

        // tile info (x, y, type, level, bUpgrade, startBuildTime)
        JSONArray tileInfo = new JSONArray();
        // Same order Init reads: x, y, listType, level, upgrading flag, start time.
        tileInfo.Add((double) validTile.xPos);
        tileInfo.Add((double) validTile.yPos);
        tileInfo.Add((double) (int) listType);
        tileInfo.Add((double) level);
        tileInfo.Add(isUpgrading);
        tileInfo.Add(dateString);
        data.Add("ti", tileInfo);

        // resume data for obstacle only
        if (IsObstacle() && IsDecoration())
        {
            // Objects that count as both obstacle and decoration also write their type, level and
            // upgrading flag to pause data under "b".
            JSONArray ldata = new JSONArray();
            ldata.Add((double) (int) type);
            ldata.Add(level);
            ldata.Add(isUpgrading);
            GameData.pauseData.Add("b", ldata);
        }

        // we only want to save specific data for each children class
        JSONArray specialData = SubSave();
        // "sd" is written only when a subclass returns data, matching
        // InitAfterLoadBuildingPrefab's null handling.
        if (specialData != null)
        {
            data.Add("sd", specialData);
        }

        data.Add("d", isDestroyed);
        // Each saved object raises the shared save counter.
        ObjectManager.saveCount++;
        return data;
    }
    
    // just return null if no need
    public virtual JSONArray SubSave()
    {
        return null;
    }
    
    public void SetStartTileScreenShot(Tile tile)
    {
        // Moves the object without checking or marking floor cells, then sets it placed.
        startTile.Copy(tile);
        SetState(State.PLACED);
    }

    public void SetStartTileEditMode(Tile tile)
    {
        // Marks the footprint with no emptiness check and sets both valid flags. oldStartTile is
        // not updated, unlike ValidatePosition.
        startTile.Copy(tile);
        fitRect.Copy(startTile, GetEndTile());
        // Same marking rules as ValidatePosition.
        if (!Director.Instance.IsFightScreen() || addToTileBlock)
        {
            if (IsObstacle() || IsGrave())
                floor.SetTiles(startTile, numTilesOneSideOccupied, Tile.Type.OBSTACLE);
            else
                floor.SetTiles(startTile, numTilesOneSideOccupied, Tile.Type.OCCUPIED);
        }
        else
        {
            if (IsObstacle() || IsDecoration() || IsGrave())
                floor.SetTiles(startTile, numTilesOneSideOccupied, Tile.Type.OBSTACLE_OR_DECORATION);
            else if (IsHidden()) // Hidden TESLA has a special tile type.  Can only be removed
                floor.SetTiles(startTile, numTilesOneSideOccupied, Tile.Type.HIDDEN); 
        }
        isValidPosition = true;
        isInValidTile = true;
    }
    
    public virtual bool SetStartTile(Tile tile)
    {
        // fitRect follows the new start before validation, even when the spot turns out invalid.
        startTile.Copy(tile);
        fitRect.Copy(startTile, GetEndTile());
        return ValidatePosition();
    }
    
    public void FindRect()
    {
        // rect takes the one-tile border around the footprint and fitRect the footprint itself;
        // Validate then runs on the border.
        rect.Copy(GetSurroundStartTile(), GetSurroundEndTile());
        fitRect.Copy(startTile, GetEndTile());
        rect.Validate();
    }

    public virtual Tile GetEndTile()
    {
        // For start (10,10) with 3 tiles the result is (12,12).
        return new Tile(startTile.xPos + numTilesOneSideOccupied - 1,
            startTile.yPos + numTilesOneSideOccupied - 1);
    }

    public virtual Tile GetBottomTile()
    {
        // Bottom corner (x, y+n-1): (10,12) for start (10,10) with 3 tiles.
        return new Tile(startTile.xPos, startTile.yPos + numTilesOneSideOccupied - 1);
    }

    public virtual Tile GetTopTile()
    {
        // Top corner (x+n-1, y): (12,10) for the same footprint.
        return new Tile(startTile.xPos + numTilesOneSideOccupied - 1, startTile.yPos);
    }

    public virtual Tile GetLowestSurroundTile()
    {
        // Bottom corner moved by (-1,+1): (9,13) for the same footprint.
        return GetBottomTile().Translate(-1, 1);
    }

    public virtual Tile GetSurroundStartTile()
    {
        // One tile before the start on both axes: (9,9) for start (10,10).
        return startTile.Translate(-1, -1);
    }
    
    public virtual Tile GetSurroundEndTile()
    {
        // One tile past the end on both axes: (13,13) for end (12,12).
        return GetEndTile().Translate(1, 1);
    }

    public virtual int GetSurroundNumTiles()
    {
        // Border side length: 3 tiles give 5.
        return numTilesOneSideOccupied + 2;
    }

    public List<Tile> GetSurroundTiles()
    {
        // testUL and testBL hold the far and near border lines, so together they name all four
        // sides.
        List<Tile> retTiles = new List<Tile>();
        Tile testUL = new Tile(startTile.xPos + numTilesOneSideOccupied, startTile.yPos - 1);
        Tile testBL = new Tile(startTile.xPos - 1, startTile.yPos + numTilesOneSideOccupied);
        
        for (int i = startTile.xPos - 1; i < startTile.xPos + numTilesOneSideOccupied + 1; i++)
        {
            for (int j = startTile.yPos - 1; j < startTile.yPos + numTilesOneSideOccupied + 1; j++)
            {
                Tile newTile = new Tile(i, j);
                // A cell counts if it lies on any border line. A 3-tile footprint at (10,10) gives
                // the 5x5 box from (9,9) to (13,13) minus its 3x3 inside, or 16 tiles.
                if (i == testUL.xPos || i == testBL.xPos || j == testUL.yPos || j == testBL.yPos)
                {
                    retTiles.Add(newTile);
                }
            }
        }

        return retTiles;
    }

    public virtual Vector3 GetCenterTilePos()
    {
        // Midpoint of the world positions of the start and end tiles.
        return (floor.TileToWorld(startTile) + floor.TileToWorld(GetEndTile())) * 0.5f;
    }

    public virtual float GetBuildingOffset()
    {
        return buildingOffset;
    }

    public int PathXPos(int xPos)
    {
        // Converts a floor x into path-map coordinates by removing the fight screen offset;
        // PathYPos does the same for y.
        return xPos - floor.GetXFightScreenOffset();
    }

    public int PathYPos(int yPos)
    {
        return yPos - floor.GetYFightScreenOffset();
    }

    public int InMapXPos(int xPos)
    {
        // Converts a floor x into TileMap coordinates by removing the tile offset; InMapYPos does
        // the same for y.
        return xPos - floor.GetXTileOffset();
    }

    public int InMapYPos(int yPos)
    {
        return yPos - floor.GetYTileOffset();
    }
    
    // set offset position to tileMap
    public void MarkBuildingOffset(Tile endTile)
    {
        // set wide side
        for (int i = startTile.xPos + 1; i < endTile.xPos; i++)
        {
            // Non-corner cells on the start and end rows get opposite offsets. For (10,10) to
            // (12,12) that is cell 11 on rows 10 and 12.
            TileMap.SetBuildingOffset(InMapXPos(i), InMapYPos(startTile.yPos), new Vector3(-buildingOffset, 0, buildingOffset));
            TileMap.SetBuildingOffset(InMapXPos(i), InMapYPos(endTile.yPos), new Vector3(buildingOffset, 0, -buildingOffset));
        }

        for (int j = startTile.yPos + 1; j < endTile.yPos; j++)
        {
            TileMap.SetBuildingOffset(InMapXPos(startTile.xPos), InMapYPos(j), new Vector3(-buildingOffset, 0, -buildingOffset));
            TileMap.SetBuildingOffset(InMapXPos(endTile.xPos), InMapYPos(j), new Vector3(buildingOffset, 0, buildingOffset));
        }
    
        // set corner
        TileMap.SetBuildingOffset(InMapXPos(startTile.xPos), InMapYPos(startTile.yPos), new Vector3(-buildingOffset, 0, 0));
        // The start and end corners shift along x only.
        TileMap.SetBuildingOffset(InMapXPos(endTile.xPos), InMapYPos(endTile.yPos), new Vector3(buildingOffset, 0, 0));

        // The other two corners shift along z only.
        TileMap.SetBuildingOffset(InMapXPos(startTile.xPos), InMapYPos(endTile.yPos), new Vector3(0, 0, -buildingOffset));
        TileMap.SetBuildingOffset(InMapXPos(endTile.xPos), InMapYPos(startTile.yPos), new Vector3(0, 0, buildingOffset));
    }

    public void BlockPath(FloorMap floorMap)
    {
        // Blocks both diagonals of the 2x2 box at startTile, so paths cannot cut through it.
        floorMap.MarkPathBlock(PathXPos(startTile.xPos), PathYPos(startTile.yPos), PathXPos(startTile.xPos + 1), PathYPos(startTile.yPos + 1));
        floorMap.MarkPathBlock(PathXPos(startTile.xPos + 1), PathYPos(startTile.yPos), PathXPos(startTile.xPos), PathYPos(startTile.yPos + 1));
    }

    public void BlockMultiplePath(FloorMap floorMap)
    {
        // Blocks one diagonal at each of the four corners of a larger footprint, so paths cannot
        // cut a corner.
        floorMap.MarkPathBlock(PathXPos(startTile.xPos), PathYPos(startTile.yPos + 1), PathXPos(startTile.xPos + 1), PathYPos(startTile.yPos));
        floorMap.MarkPathBlock(PathXPos(startTile.xPos + numTilesOneSideOccupied - 2), PathYPos(startTile.yPos), PathXPos(startTile.xPos + numTilesOneSideOccupied - 1), PathYPos(startTile.yPos + 1));
        floorMap.MarkPathBlock(PathXPos(startTile.xPos + numTilesOneSideOccupied - 1), PathYPos(startTile.yPos + numTilesOneSideOccupied - 2), PathXPos(startTile.xPos + numTilesOneSideOccupied - 2), PathYPos(startTile.yPos + numTilesOneSideOccupied - 1));
        floorMap.MarkPathBlock(PathXPos(startTile.xPos + 1), PathYPos(startTile.yPos + numTilesOneSideOccupied - 1), PathXPos(startTile.xPos), PathYPos(startTile.yPos + numTilesOneSideOccupied - 2));
    }

    // This is for pathFinding
    // this is for both In to Battle and Out of battle.
    // for outside PathXPos and PathYPos equal InMapXPos and InMapYPos
    public void MapObjectToPathFinding(FloorMap floorMap, FloorMap floorMapWithWall)
    {
        // A wall registers its owner cell, stores its hit points in the wall map and blocks its
        // cells only in the wall-aware map.
        if (type == TileObject.Type.WALL)
        {
            TileMap.SetBuilding(InMapXPos(startTile.xPos), InMapYPos(startTile.yPos), this);
            floorMap.SetWallArea(PathXPos(startTile.xPos), PathYPos(startTile.yPos), numTilesOneSideOccupied, reference.hitPoints);
            floorMapWithWall.MarkAreaAsBlocked(PathXPos(startTile.xPos), PathYPos(startTile.yPos), numTilesOneSideOccupied);
        }
        else if (type == TileObject.Type.TOMB_STONE || type == TileObject.Type.DARK_TOMB_STONE)
        {
            // Tomb stones add nothing to the path maps.
            return;
        }
        else
        {
            // Footprints wider than 2 block inside cells and corner diagonals; smaller ones block
            // the diagonals of their 2x2 box.
            if (numTilesOneSideOccupied > 2)
            {
                // The army camp's pattern uses offsets up to +4, so it assumes a five-tile side.
                if (type == TileObject.Type.ARMY_CAMP)
                {
                    // mask around army camp
                    floorMap.MarkAreaAsBlocked(PathXPos(startTile.xPos + 2), PathYPos(startTile.yPos + 2), 1);
                    floorMapWithWall.MarkAreaAsBlocked(PathXPos(startTile.xPos + 2), PathYPos(startTile.yPos + 2), 1);

                    floorMap.MarkAreaAsBlocked(PathXPos(startTile.xPos + 3), PathYPos(startTile.yPos + 1), 1);
                    floorMapWithWall.MarkAreaAsBlocked(PathXPos(startTile.xPos + 3), PathYPos(startTile.yPos + 1), 1);

                    // The four corner cells are blocked in both maps.
                    floorMap.MarkAreaAsBlocked(PathXPos(startTile.xPos), PathYPos(startTile.yPos), 1);
                    floorMap.MarkAreaAsBlocked(PathXPos(startTile.xPos + 4), PathYPos(startTile.yPos), 1);
                    floorMap.MarkAreaAsBlocked(PathXPos(startTile.xPos), PathYPos(startTile.yPos + 4), 1);
                    floorMap.MarkAreaAsBlocked(PathXPos(startTile.xPos + 4), PathYPos(startTile.yPos + 4), 1);

                    floorMapWithWall.MarkAreaAsBlocked(PathXPos(startTile.xPos), PathYPos(startTile.yPos), 1);
                    floorMapWithWall.MarkAreaAsBlocked(PathXPos(startTile.xPos + 4), PathYPos(startTile.yPos), 1);
                    floorMapWithWall.MarkAreaAsBlocked(PathXPos(startTile.xPos), PathYPos(startTile.yPos + 4), 1);
                    floorMapWithWall.MarkAreaAsBlocked(PathXPos(startTile.xPos + 4), PathYPos(startTile.yPos + 4), 1);

                    // set path blocked
                    floorMap.MarkPathBlock(PathXPos(startTile.xPos + 2), PathYPos(startTile.yPos + 1), PathXPos(startTile.xPos + 1), PathYPos(startTile.yPos + 2));
                    // Four diagonal blocks around the middle ring, in both maps.
                    floorMap.MarkPathBlock(PathXPos(startTile.xPos + 1), PathYPos(startTile.yPos + 2), PathXPos(startTile.xPos + 2), PathYPos(startTile.yPos + 3));
                    floorMap.MarkPathBlock(PathXPos(startTile.xPos + 2), PathYPos(startTile.yPos + 3), PathXPos(startTile.xPos + 3), PathYPos(startTile.yPos + 2));
                    floorMap.MarkPathBlock(PathXPos(startTile.xPos + 3), PathYPos(startTile.yPos + 2), PathXPos(startTile.xPos + 2), PathYPos(startTile.yPos + 1));

                    floorMapWithWall.MarkPathBlock(PathXPos(startTile.xPos + 2), PathYPos(startTile.yPos + 1), PathXPos(startTile.xPos + 1), PathYPos(startTile.yPos + 2));
                    floorMapWithWall.MarkPathBlock(PathXPos(startTile.xPos + 1), PathYPos(startTile.yPos + 2), PathXPos(startTile.xPos + 2), PathYPos(startTile.yPos + 3));
                    floorMapWithWall.MarkPathBlock(PathXPos(startTile.xPos + 2), PathYPos(startTile.yPos + 3), PathXPos(startTile.xPos + 3), PathYPos(startTile.yPos + 2));
                    floorMapWithWall.MarkPathBlock(PathXPos(startTile.xPos + 3), PathYPos(startTile.yPos + 2), PathXPos(startTile.xPos + 2), PathYPos(startTile.yPos + 1));
                }
                else
                {
                    // set obstacleness for the middle part, edges, and corners for other buildings            
                    floorMap.MarkAreaAsBlocked(PathXPos(startTile.xPos) + 1, PathYPos(startTile.yPos) + 1, numTilesOneSideOccupied - 2);
                    floorMapWithWall.MarkAreaAsBlocked(PathXPos(startTile.xPos) + 1, PathYPos(startTile.yPos) + 1, numTilesOneSideOccupied - 2);
                    // Inside cells are blocked above, and corner diagonals are blocked here in
                    // both maps.
                    BlockMultiplePath(floorMap);
                    BlockMultiplePath(floorMapWithWall);
                }
            }
            else
            {
                // set path blocked for specific objects                
                BlockPath(floorMap);
                // Same diagonal block in the wall-aware map.
                BlockPath(floorMapWithWall);
            }

            // set tileMap
            Tile tmpEndTile = GetEndTile();
            // Every footprint cell is registered as owned by this object.
            for (int i = startTile.xPos; i <= tmpEndTile.xPos; i++)
            {
                for (int j = startTile.yPos; j <= tmpEndTile.yPos; j++)
                {
                    TileMap.SetBuilding(InMapXPos(i), InMapYPos(j), this);
                }
            }
            
            // Edge offsets are written after ownership.
            MarkBuildingOffset(GetEndTile());
        }
    }

    public bool IsArmyCamp()
    {
        return type == TileObject.Type.ARMY_CAMP;
    }

    public void GetTilesCloseToObject(FloorMap floorMap, List<TileNode> targets, float multiplier,
        int defenderTownHallLevel, out int numConnectedWalls)
    {
        // Sets up battle data from the current level: strength and loot first, then blocking,
        // targets and tile marks.
        strength = reference.hitPoints;
        CalculateLootableCapacity(multiplier, defenderTownHallLevel);
        // Non-wall objects report one connected wall.
        numConnectedWalls = 1;
        if (type == TileObject.Type.WALL)
        {
            // A wall reports its connected walls and becomes a single target node with that count.
            numConnectedWalls = GetConnectedWall();
            floorMap.SetWallArea(PathXPos(startTile.xPos), PathYPos(startTile.yPos), numTilesOneSideOccupied, strength);
            TileNode wallNode = new TileNode(PathXPos(startTile.xPos), PathYPos(startTile.yPos), reference.groupType,
                objectIndex, numConnectedWalls);
            targets.Add(wallNode);

            TileMap.SetBuilding(InMapXPos(startTile.xPos), InMapYPos(startTile.yPos), this);
        }
        else
        {
            Tile tmpEndTile = GetEndTile();
            // special obstacle mask, it can be jumped over
            if (type == TileObject.Type.TOMB_STONE || type == TileObject.Type.DARK_TOMB_STONE)
            {
                // Tomb stones are only marked as obstacles over their footprint, with no blocking
                // or targets.
                for (int i = startTile.xPos; i <= tmpEndTile.xPos; i++)
                {
                    for (int j = startTile.yPos; j <= tmpEndTile.yPos; j++)
                    {
                        TileMap.SetObstacles(InMapXPos(i), InMapYPos(j), this);
                    }
                }
                return;
            }

            // set multi side tile blocked path
            if (numTilesOneSideOccupied > 2)
            {
                // Same blocking as MapObjectToPathFinding, applied to one map.
                floorMap.MarkAreaAsBlocked(PathXPos(startTile.xPos) + 1, PathYPos(startTile.yPos) + 1, numTilesOneSideOccupied - 2);
                BlockMultiplePath(floorMap);
            }
            // set single side tile blocked path
            else
            {
                BlockPath(floorMap);
            }

            // A level-0 clan castle, objectType 6 or 7 references, and traps get no target nodes
            // or ownership, and do not count toward ChangeTownObject.
            if (!(type == TileObject.Type.CLAN_CASTLE && level == 0))
            {
                // set obstacle tile not be able to target                                              
                if (reference.objectType != 6 && reference.objectType != 7 && !IsBomb())
                {
                    // set target path tiles for target
                    if (type != TileObject.Type.HIDDEN_TESLA || (type == TileObject.Type.HIDDEN_TESLA && IsInConstruction))
                    {
                        // Perimeter nodes: the top and bottom rows, then side cells between them.
                        // A 3-tile footprint at (10,10) gives 6 + 2 = 8 nodes, and a 1-tile
                        // footprint gives two nodes for the same cell.
                        for (int i = startTile.xPos; i <= tmpEndTile.xPos; i++)
                        {
                            targets.Add(new TileNode(
                                PathXPos(i),
                                PathYPos(startTile.yPos), 
                                reference.groupType,
                                objectIndex,
                                1));

                            targets.Add(new TileNode(
                                PathXPos(i),
                                PathYPos(tmpEndTile.yPos),
                                reference.groupType,
                                objectIndex,
                                1));
                        }

                        for (int i = startTile.yPos + 1; i < tmpEndTile.yPos; i++)
                        {
                            targets.Add(new TileNode(
                                PathXPos(startTile.xPos),
                                PathYPos(i),
                                reference.groupType,
                                objectIndex,
                                1));
                            targets.Add(new TileNode(
                                PathXPos(tmpEndTile.xPos),
                                PathYPos(i),
                                reference.groupType,
                                objectIndex,
                                1));
                        }
                    }
                    // set targetables on tileMap
                    for (int i = startTile.xPos; i <= tmpEndTile.xPos; i++)
                    {
                        for (int j = startTile.yPos; j <= tmpEndTile.yPos; j++)
                        {
                            TileMap.SetBuilding(InMapXPos(i), InMapYPos(j), this);
                        }
                    }
    
                    // Each targetable building passes its strength to the screen.
                    Director.Instance.CurrentScreen.ChangeTownObject(strength, false);
                }
            }

            // Offsets go onto every non-tomb footprint, even ones with no targets.
            MarkBuildingOffset(tmpEndTile);
            // set obstacle tiles on tileMap
            if (reference.objectType == 7 || reference.objectType == 6 || (type == TileObject.Type.CLAN_CASTLE && level == 0))
            {
                // Objects skipped for targets above are marked as obstacles instead.
                for (int i = startTile.xPos; i <= tmpEndTile.xPos; i++)
                {
                    for (int j = startTile.yPos; j <= tmpEndTile.yPos; j++)
                    {
                        TileMap.SetObstacles(InMapXPos(i), InMapYPos(j), this);
                    }
                }
            }

            // set hidden tiles on tileMap
            if (type == TileObject.Type.HIDDEN_TESLA || type == TileObject.Type.AIR_BOMB || type == TileObject.Type.SEEKING_AIR_MINE || type == TileObject.Type.GIANT_BOMB || type == TileObject.Type.BOMB || type == TileObject.Type.SPRING_TRAP)
            {
                // Hidden tesla and the trap types are also marked as hidden cells.
                for (int i = startTile.xPos; i <= tmpEndTile.xPos; i++)
                {
                    for (int j = startTile.yPos; j <= tmpEndTile.yPos; j++)
                    {
                        TileMap.SetHiddenTiles(InMapXPos(i), InMapYPos(j), this);
                    }
                }
            }
        }
    }

    public void UpdateWallHit()
    {
        // Sends the remaining wall strength to the path finder.
        Director.Instance.CurrentScreen.GetFinder().ReupdateWallStrength(startTile, numTilesOneSideOccupied, (strength - currentDamage));
    }
    
    // for collecting target when being in battle for troop
    public void AddTargetToMap(List<TileNode> targets)
    {
        // Adds the same perimeter nodes as GetTilesCloseToObject with no side effects, for example
        // 8 for a 3-tile footprint.
        Tile tmpEndTile = GetEndTile();
        for (int i = startTile.xPos; i <= tmpEndTile.xPos; i++)
        {
            targets.Add(new TileNode(
                PathXPos(i),
                PathYPos(startTile.yPos),
                reference.groupType,
                objectIndex,
                1));

            targets.Add(new TileNode(
                PathXPos(i),
                PathYPos(tmpEndTile.yPos),
                reference.groupType,
                objectIndex,
                1));
        }

        for (int i = startTile.yPos + 1; i < tmpEndTile.yPos; i++)
        {
            targets.Add(new TileNode(
                PathXPos(startTile.xPos),
                PathYPos(i),
                reference.groupType,
                objectIndex,
                1));
            targets.Add(new TileNode(
                PathXPos(tmpEndTile.xPos),
                PathYPos(i),
                reference.groupType,
                objectIndex,
                1));
        }
    }
    
    public virtual int GetConnectedWall()
    {
        // Base objects count as one wall; Wall overrides this.
        return 1;
    }

    public void ShowHiddenTelsa()
    {
        // A hidden tesla prepares to fight only if alive and finished.
        if (type == Type.HIDDEN_TESLA && IsExist() && !IsInConstruction)
        {
            PrepareFight();
        }
    }
    
    private void CalculateLootableCapacity(float multiplier, int defenderTownHallLevel)
    {
        // Storages in non-campaign fights record or restore their amount by uId.
        if (IsStorageBuilding() && !FightScreen.isCampaign)
        {
            // A live battle adds an object {uId: currentCapacity} to the storage replay list.
            if (!FightScreen.isReplay)
            {
                JSONObject data = new JSONObject();
                data.Add(uId, currentCapacity);
            
                FightUIManager.storageReplay.Add(data);
            }
            else
            {
                // A replay takes the amount from the first recorded entry whose value under this
                // uId is not an empty string.
                if (FightScreen.playerReplayData.ContainsKey("storageReplay"))
                {
                    JSONArray arrStorageReplay = FightScreen.playerReplayData.GetArray("storageReplay");
                    
                    for (int i = 0; i < arrStorageReplay.Length; i++)
                    {
                        JSONObject data = arrStorageReplay[i].Obj;
                        if (data.GetString(uId) != string.Empty)
                        {                            
                            currentCapacity = data.GetInt(uId);
                            break;
                        }
                    }
                }
            }
        }

        // Loot comes from the subclass; the base returns 0. The same value seeds the maximum,
        // current and starting loot.
        maxLootableCapacity = GetLootableAmount(multiplier, defenderTownHallLevel);
        lootableCapacity = maxLootableCapacity;
        initCapacity = lootableCapacity;

        // Storage and collector art is updated to the battle amounts.
        UpdateStorageCapacityImageForFight();
        UpdateResourceBuildingCapacityImageForFight();
    }

    public virtual void UpdateStorageCapacityImageForFight()
    { 
    }

    public virtual void UpdateResourceBuildingCapacityImageForFight()
    { 
    }


    public virtual int GetLootableAmount(float multiplier, int defenderTownHallLevel)
    {
        return 0;
    }
    
    public virtual int GetLootableGoldAmount()
    {
        return 0;
    }
    
    public virtual int GetLootableWaterAmount()
    {
        return 0;
    }

    public virtual int GetLootableDarkWaterAmount()
    {
        return 0;
    }

    // validate position
    public bool CanBePlaced(int tileX, int tileY)
    {
        // Checks the current startTile footprint; the tileX and tileY arguments are not read.
        endTile = GetEndTile();
        for (int i = startTile.xPos; i <= endTile.xPos; i++)
        {
            for (int j = startTile.yPos; j <= endTile.yPos; j++)
            {
                // Any cell off the floor or already taken fails the whole footprint.
                if (!floor.IsValidTile(i, j) || !floor.IsEmptyTile(i, j))
                {
                    return false;
                }
            }
        }
        return true;
    }

    public virtual void SnapToWorld(bool firstInit = false)
    {
        // Ground point is the midpoint of the start and end tiles plus the lift, lowered 0.01 in
        // y.
        endTile = GetEndTile();
        Vector3 bleft = floor.TileToWorld(startTile);
        Vector3 bright = floor.TileToWorld(endTile);
        shadowPos = (bleft + bright) * 0.5f + movingOffset;
        shadowPos = new Vector3(shadowPos.x, shadowPos.y - 0.01f, shadowPos.z);

        // Integer half of the side times the tile height: 3 tiles give 1 height and 4 give 2. The
        // object sits that far toward lower z from the shadow point.
        float offset = numTilesOneSideOccupied/2*floor.GetTileHeight();
        thisTransform.position = new Vector3(shadowPos.x, shadowPos.y, shadowPos.z - offset);

        // Init passes true, before buildingPrefab exists, which skips the highlight refresh.
        if (!firstInit)
        {
            if (state == State.MOVING || (objectManager.tempTileObject != null && state == State.SELECTING))
            {
                ShowSelectionHighLight(isInValidTile);
            }
        }
    }

    // update logic
    protected override void DoUpdate(float elapsedSeconds)
    {
        // FINISH_MOVING lasts until the next update, which turns it into PLACED; the other states
        // need no work here.
        switch (state)
        {
            case State.PLACED:
                break;
            case State.MOVING:
                break;
            case State.FINISH_MOVING:
                SetState(State.PLACED);
                break;
        }
    }

    public override UniTouch DoUpdate(float elapsedTime, UniTouch[] touches, int numTouches, bool allowTouchMovement)
    {
        // Hidden or edit-hidden objects and frames with an animating popup ignore touches.
        if (!shouldUpdate || Global.isAnimatingPopup)
            return null;

        //Disallow movement of buildings
        UniTouch uniTouch = base.DoUpdate(elapsedTime, touches, numTouches, false);

        // Any active touch calls HandleButtonOnHold every frame, which drives dragging.
        if (uniTouch != null)
        {
            HandleButtonOnHold(uniTouch);
        }

        // Selected objects always return the touch, so cancel and press flags do not drop it.
        if (state == State.MOVING || state == State.SELECTING)
            return uniTouch;

        // Other states drop a touch that was pressed or cancelled until the next button down.
        if (isButtonTouchCancelled)
            return null;

        return uniTouch;
    }

    public virtual bool ValidatePositionWhenFinishObstacle()
    {
        // Same steps as ValidatePosition, as a separate virtual so overriding one leaves the other
        // unchanged.
        if (floor.IsValidTile(oldStartTile))
        {
            floor.SetTiles(oldStartTile, numTilesOneSideOccupied, Tile.Type.EMPTY);
        }

        if (CanBePlaced(startTile.xPos, startTile.yPos))
        {
            if (!Director.Instance.IsFightScreen() || addToTileBlock)
            {
                if (IsObstacle() || IsGrave())
                    floor.SetTiles(startTile, numTilesOneSideOccupied, Tile.Type.OBSTACLE);
                else
                    floor.SetTiles(startTile, numTilesOneSideOccupied, Tile.Type.OCCUPIED);
            }
            else
            {
                if (IsObstacle() || IsDecoration() || IsGrave())
                    floor.SetTiles(startTile, numTilesOneSideOccupied, Tile.Type.OBSTACLE_OR_DECORATION);
                else if(IsHidden())
                    floor.SetTiles(startTile, numTilesOneSideOccupied, Tile.Type.HIDDEN);
            }
            isValidPosition = true;
            isInValidTile = true;
            oldStartTile.Copy(startTile);
        }
        else
        {
            isValidPosition = false;
            isInValidTile = false;
            return false;
        }
        return true;
    }

    public bool IsSamePosition(Tile newTile)
    {
        return (newTile.xPos == startTile.xPos && newTile.yPos == startTile.yPos);
    }
    
    // this is critical function here, when we move the tileObject, it required the empty place
    // so when we want to valid the previous start Tile, we will have to delete the old one.

    // we can get the startTile outside, but we need the oldStartTile here, so we don't need to keep 
    // track of the position ourselves
    public virtual bool ValidatePosition()
    {
        // Clears the last marked footprint first, so an object can move onto cells it already
        // covered. Without this, a one-tile shift would fail against its own cells.
        if (floor.IsValidTile(oldStartTile))
        {
            floor.SetTiles(oldStartTile, numTilesOneSideOccupied, Tile.Type.EMPTY);
        }
        // we need to check the position if it can be placed with given parameter in CanBePlaced
        if (CanBePlaced(startTile.xPos, startTile.yPos))
        {
            // Off the fight screen, or when addToTileBlock is set, obstacles and graves mark
            // OBSTACLE and everything else OCCUPIED. On the fight screen otherwise, only
            // obstacles, decorations, graves and hidden tesla are marked.
            if (!Director.Instance.IsFightScreen() || addToTileBlock)
            {
                if (IsObstacle() || IsGrave())
                    floor.SetTiles(startTile, numTilesOneSideOccupied, Tile.Type.OBSTACLE);
                else
                    floor.SetTiles(startTile, numTilesOneSideOccupied, Tile.Type.OCCUPIED);
            }
            else
            {
                if (IsObstacle() || IsDecoration() || IsGrave())
                    floor.SetTiles(startTile, numTilesOneSideOccupied, Tile.Type.OBSTACLE_OR_DECORATION);
                else if(IsHidden())
                    floor.SetTiles(startTile, numTilesOneSideOccupied, Tile.Type.HIDDEN);
            }
            isValidPosition = true;
            isInValidTile = true;
            // The new spot becomes the one to clear next time.
            oldStartTile.Copy(startTile);
        }
        else
        {
            // On failure nothing is marked and oldStartTile stays, so the next call clears the
            // same earlier spot again.
            isValidPosition = false;
            isInValidTile = false;
            return false;
        }
        return true;
    }

    public virtual void ResetGrassObject(float offsetY = 0)
    {
    }

    public virtual bool UpgradeItem(SoldierLevelReference soldierLevelRef, SpellLevelReference spellLevelRef)
    {
        return true;
    }

    public bool IsResourceBuilding()
    {
        switch (type)
        {
            case Type.ELIXIR_COLLECTOR:
                return true;
            case Type.GOLD_MINE:
                return true;
            case Type.DARK_ELIXIR_DRILL:
                return true;
            default:
                return false;
        }
    }

    public bool IsStorageBuilding()
    {
        switch (type)
        {
            case Type.GOLD_STORAGE:
                return true;
            case Type.ELIXIR_STORAGE:
                return true;
            case Type.DARK_ELIXIR_STORAGE:
                return true;
            default:
                return false;
        }
    }

    public virtual void SetButtonCollect()
    {
    }
    
    public virtual void EnableButtonCollect()
    {
    }
    
    public virtual void DisableButtonCollect()
    {
    }

    public void ChangeButtonsInfo()
    {
        // A timed obstacle removal gets timer buttons everywhere, other jobs only outside edit
        // mode; otherwise the edit or normal list is used.
        if (Global.isEditMode)
        {
            if (startBuildTime != null && IsObstacle())
            {
                SetButtonsInfoWhenUpgrade();
            }
            else
            {
                SetButtonsInfoEditMode();
            }
        }
        else
        {
            if (startBuildTime != null)
            {
                SetButtonsInfoWhenUpgrade();
            }
            else
            {
                SetButtonsInfo();
            }
        }
    }

    protected override void HandleButtonLiftOff()
    {
        // Holding ends on every lift-off.
        isHolding = false;
        switch (state)
        {
            case State.SELECTING:
            case State.MOVING:
            case State.FINISH_MOVING:
                // An invalid spot keeps the object selected and only plays the error sound.
                if (isInValidTile)
                {
                    // Unselects as a lift-off, so UnSelect keeps the drop position and skips
                    // FINISH_MOVING.
                    UnSelect(false, true);

                    // Labels fade only if UnSelect actually unselected.
                    if (!IsSelected())
                    {
                        NameLabel.FadeOut();
                        if (listType != BuildingReference.ListType.DECORATIONS
                            && listType != BuildingReference.ListType.OBSTACLES && type != Type.BUILDERS_HUT)
                        {
                            LevelLabel.FadeOut();
                        }
                    }

                    if (BuildingReference.IsBuilding(type) && hasMoved && Global.isScreenLoaded)
                    {
                        AudioManager.Instance.PlayPlaceSound(type);
                    }

                    if (!isInValidTile)
                    {
                        if (IsObstacle() || IsGrave())
                        {
                            floor.SetTiles(originalTile, numTilesOneSideOccupied, Tile.Type.OBSTACLE);
                        }
                        else
                        {
                            floor.SetTiles(originalTile, numTilesOneSideOccupied, Tile.Type.OCCUPIED);
                        }
                    }

                    // With no purchase pending, a moved object reports its move, in edit mode only
                    // for the active layout, shows defenders again and spends originalTile.
                    if (objectManager.tempTileObject == null)
                    {
                        if (!originalTile.IsInvalid())
                        {
                            if (!originalTile.IsEqual(startTile))
                            {
                                if (!Global.isEditMode ||
                                    (Global.isEditMode && EditVillageUI.Instance.IsActiveLayout()))
                                {
                                    Director.Instance.currentScreen.ItemToNewPlace(originalTile, startTile,
                                        numTilesOneSideOccupied, this);
                                    Director.Instance.currentScreen.ItemFinishMoving(gameObject);
                                }

                                if (!IsInConstruction && IsDefensiveBuilding())
                                {
                                    buildingPrefab.ShowUnit(true);
                                }
                            }

                            if (type == TileObject.Type.TOWN_HALL)
                            {
                                CalculateGatePos();
                            }
                            originalTile.BeInvalid();
                        }
                    }

                    // The lift is dropped and the object is snapped before returning to SELECTING,
                    // or to MOVING while a purchase is pending.
                    movingOffset = Vector3.zero;
                    SnapToWorld();
                    if (isInValidTile && hasMoved && state == State.MOVING && objectManager.tempTileObject == null)
                    {
                        hasMoved = false;
                    }
                    HideSelectionHighLight();
                    BaseResourceBuilding.ShowCollectButtons();
                    // Ends in SELECTING so the object stays chosen after the drop.
                    if (objectManager.tempTileObject == null)
                    {
                        RemoveDirectionArrows();
                        SetState(State.SELECTING);
                    }
                    else
                    {
                        SetState(State.MOVING);
                    }
                    // set zDepth
                    ResetGrassObject(movingOffset.y);
                }
                else
                {
                    AudioManager.Instance.PlaySound("incorrectPlace");
                }
                break;
        }
    }
    
    protected override void HandleButtonDown(UniTouch touch)
    {
        // A new press clears the cancel flag, so DoUpdate passes touches again.
        isButtonTouchCancelled = false;
        switch (state)
        {
            case State.PLACED:
                break;
            case State.SELECTING:
                hasMoved = false;
                // Records where the drag starts.
                originalTile.Copy(startTile);
                // Offset of the touched cell from the start: touching (12,11) with start (10,10)
                // gives (2,1).
                touchedOffsetTile = floor.WorldToTile(touch) - startTile;
                break;
            case State.MOVING:

                // While moving a valid object the old offset is kept; only an invalid one takes a
                // new one.
                if (!isInValidTile)
                {
                    touchedOffsetTile = floor.WorldToTile(touch) - startTile;
                }
                break;
            case State.FINISH_MOVING:
                break;
        }
    }
    
    // Hold all the building but clan castle here
    protected virtual void HandleButtonOnHold(UniTouch touch)
    {
        // Drags are ignored for unmovable objects, when viewing another village, and while popups
        // animate.
        if (!canMove || Global.isViewingOther || Global.isAnimatingPopup)
        {
            return;
        }

        isHolding = true;
        switch (state)
        {
            case State.SELECTING:
                // Once the finger's implied start differs from originalTile, for example touch
                // (15,13) minus (2,1) gives (13,12), the object starts moving.
                Tile tmpTile = floor.WorldToTile(touch) - touchedOffsetTile;
                if (!originalTile.IsEqual(tmpTile))
                {
                    hasMoved = true;
                    SetState(State.MOVING);
                }
                break;
            case State.MOVING:
                //can't move clan castle
                if (!(type == TileObject.Type.CLAN_CASTLE && level == 0))
                {
                    // Moving without an offset, such as a purchase that began in MOVING, takes one
                    // from this touch.
                    if (touchedOffsetTile == null)
                    {
                        hasMoved = false;
                        originalTile.Copy(startTile);
                        touchedOffsetTile = floor.WorldToTile(touch) - startTile;
                    }

                    // Each change of cell validates and snaps the new spot, enables saving and
                    // plays the "incorrectPlace" sound.
                    tmpTile = floor.WorldToTile(touch) - touchedOffsetTile;
                    if (!startTile.IsEqual(tmpTile))
                    {
                        SetStartTile(tmpTile);
                        SnapToWorld();
                        GameData.EnableSaveGame();
                        AudioManager.Instance.PlaySound("incorrectPlace");
                    }

                    SetShadowTempStatic();

                    // Moving in edit mode asks before leaving and disables saving.
                    if (Global.isEditMode && EditVillageUI.Instance != null)
                    {
                        EditVillageUI.Instance.ShouldDisplayCancelPopup = true;
                        EditVillageUI.Instance.DisableSaveButton();
                    }
                }

                break;
        }
    }

    protected override void HandleButtonPress(UniTouch touch)
    {
        // In edit erase mode, a press adds a movable object to the removal list and does nothing
        // else.
        if (Global.isEditMode && EditVillageUI.Instance != null && EditVillageUI.Instance.isEraseMode &&
            CanMoveInEditMode())
        {
            EditVillageUI.Instance.AddBuildingToList(this, 1, true);
            return;
        }

        switch (state)
        {
            // Remembers the spot so validation and fallback start from here.
            case State.PLACED:
                movingValidTile.Copy(startTile);
                oldStartTile.Copy(startTile);
                // On the own village, a collector with a mark is collected, unless another object
                // is being moved, in which case it is selected instead.
                if (!Global.isEditMode && !Global.isViewingOther && IsResourceBuilding() && PassCollectMarkPoint())
                {
                    // should automatically unselect the touched objects if user touched others
                    if (ObjectManager.Instance.currentObject != null && ObjectManager.Instance.currentObject.state == TileObject.State.MOVING)
                    {
                        markedFrameId = Global.frameId;
                        SetState(State.SELECTING);
                        ShowHideCollectMarkPoint(false);

                    }
                    else
                    {
                        CollectResource();
                    }
                }
                else
                {
                    markedFrameId = Global.frameId;
                    SetState(State.SELECTING);
                }
                break;

            case State.SELECTING:
                // A second press unselects, except for an object being bought while the purchase
                // is pending.
                if (!isNewBuilding || objectManager.tempTileObject == null)
                {
                    UnSelect();
                }
                break;

            case State.MOVING:
                if (!isNewBuilding || objectManager.tempTileObject == null)
                {
                    UnSelect();
                }
                break;

            case State.FINISH_MOVING:
                // Drops any lift and snaps again.
                movingOffset = Vector3.zero;
                SnapToWorld();
                break;
        }
        // Makes DoUpdate drop this touch for unselected objects until the next button down.
        isButtonTouchCancelled = true;
    }

    public void BackToValidPosition()
    {
        // Ignored in the frame the object was selected.
        if (markedFrameId == Global.frameId)
            return;

        // An invalid spot returns to the last valid one before the object is selected again.
        if (!isInValidTile)
        {
            startTile.Copy(movingValidTile);
            isValidPosition = true;
        }

        SnapToWorld();
        SetState(State.SELECTING);
    }

    // this is for moving & UnSelecting
    public void RecalculateBorderPath()
    {
        // Rebuilds the border rect and its segments at once and clears the force flag.
        shouldRecalculatePath = true;
        FindRect();
        rect.FindSegments();
        forcedRecalculatePath = false;
    }

    public void HideNameAndRangerCircleImmediate()
    {
        // Hides labels only if they exist, so no new ones are spawned; defense ranges and arrows
        // are removed too.
        if (nameLabel != null)
        {
            NameLabel.Hide();
        }
        if (levelLabel != null && listType != BuildingReference.ListType.DECORATIONS
            && listType != BuildingReference.ListType.OBSTACLES && type != Type.BUILDERS_HUT)
        {
            LevelLabel.Hide();
        }

        if (IsDefensiveBuilding())
        {
            (this as DefensiveBuilding).HideAttackRange(true);
        }
        DespawnArrows();
    }

    public virtual bool UnSelect(bool cancelPurchase = false, bool touchLiftOff = false, bool isForce = false, bool isInEditMode = false)
    {
        // In edit mode, while the current object is unplaced and not dragged, the edit UI
        // unselects instead and this returns false.
        if (Global.isEditMode && EditVillageUI.Instance != null && !EditVillageUI.Instance.currentObjectPlaced && !EditVillageUI.Instance.isDraggingBuilding)
        {
            EditVillageUI.Instance.UnselectObject();
            return false;
        }

        // The selecting frame is skipped unless forced.
        if (markedFrameId == Global.frameId && !isForce)
            return false;

        // invalid placed
        if (!isInValidTile && Global.canBackToPosition)
        {
            // let recorded position be original position
            if (!touchLiftOff && !isForce && !originalTile.IsInvalid())
            {
                startTile.Copy(originalTile);
                movingValidTile.Copy(originalTile);
            }
            // restore to valid position
            else
            {
                startTile.Copy(movingValidTile);
            }
            // An invalid spot returns either to originalTile, on a plain unselect with a known
            // origin, or to the last valid spot.
            isValidPosition = true;
        }
        else if (!isInValidTile && !Global.canBackToPosition)
        {
            // When returning is not allowed, all three tiles become (-1,-1) and the object is left
            // unplaced.
            startTile = new Tile(-1, -1);
            movingValidTile = new Tile(-1, -1);
            originalTile = new Tile(-1, -1);
            isValidPosition = false;
        }
        else
        {
            // A valid spot becomes the new fallback.
            movingValidTile.Copy(startTile);
        }
        // Border segments are rebuilt only after a lift-off, a forced recalculation or a move,
        // with no purchase pending, returning allowed, and a valid spot that changed or moved.
        if (touchLiftOff || forcedRecalculatePath || hasMoved) {
            if (objectManager.tempTileObject == null && Global.canBackToPosition)
            {
                // region changed
                // NOTE: This is required to fix a bug where the user moves a building very, very, slowly
                //       across a border.  In this case, outside->inside and inside->outside walk states were 
                //       getting set to some wrong values in the middle of the region.
                if (isInValidTile)
                {
                    if (!startTile.IsEqual(movingValidTile) || hasMoved)
                    {
                        shouldRecalculatePath = true;
                        FindRect();
                        rect.FindSegments();
                    }
                }
                forcedRecalculatePath = false;
            }
        }

        SetShadowTempStatic();
        SnapToWorld();
        // The event handler hears of every unselect, including plain ones.
        if (eventHandler != null)
        {
            eventHandler.SendMessage("HandleObjectEventPlaced", this);
        }

        // Only a plain unselect goes to FINISH_MOVING; a lift-off leaves the state to its caller.
        if (!touchLiftOff)
        {
            SetState(State.FINISH_MOVING);
            StopAnimateSelecting();
        }
        StopAnimateSelecting();
        HideSelectionHighLight();
        
        // Placed walls re-register with WallManager unless a purchase was cancelled; in edit mode
        // only walls set there are included.
        if (!isNewBuilding && !cancelPurchase)
        {
            if (type == Type.WALL)
            {
                if (!Global.isEditMode || SettedInEditMode)
                {
                    WallManager.Move((Wall) this);
                }
            }
        }

        // Edit mode rechecks the save button unless the caller is edit mode itself.
        if (Global.isEditMode && EditVillageUI.Instance != null && !isInEditMode)
        {
            EditVillageUI.Instance.CheckCanEnableSaveButton();
        }
        
        // True means the unselect happened.
        return true;
    }
    
    public bool IsSelected()
    {
        // Selected covers moving too.
        return (state == State.MOVING || state == State.SELECTING);
    }
    
    public bool IsMoving()
    {
        return (state == State.MOVING);
    }
    
    public bool IsInValidTile()
    {
        return isInValidTile;
    }
    
    protected override void HandleButtonCancel()
    {
        // A cancelled touch on a valid spot keeps that spot as the fallback.
        isButtonTouchCancelled = true;
        switch (state)
        {
            case State.SELECTING:
            case State.MOVING:
                if (isInValidTile)
                {
                    movingValidTile.Copy(startTile);
                }
                break;
        }
    }

    public virtual void StopGuard()
    {
    }
    
    public virtual void StopSleep()
    {
    }
    
    public virtual void FinishRegenNow()
    {
    }
    
    public virtual int GetRegenTimeLeft()
    {
        return 0;
    }
    
    public virtual void UpdateBoostTime(UILabel boostTimeLabel)
    { 
    }
    
    public virtual void StopUpdateBoostTime()
    {
    }
    
    public virtual void UpdateNextMailTime(UILabel nextTimeToSendMailLabel)
    {
    }
    
    public virtual void StopUpdateNextMailTime()
    {
    }

    public virtual List<Tile> GetRunTile()
    {
        return null;
    }
    
    public virtual List<Vector3> GetStandPos()
    {
        // Stand points along the bottom row: the bottom tile moved back by buildingOffset, then
        // each later tile with a fixed (5,0,-5) shift.
        tmpTile = GetBottomTile();
        List<Vector3> _posList = new List<Vector3>();
        _posList.Add(floor.TileToWorld(tmpTile.xPos, tmpTile.yPos) + new Vector3(0f, 0f, -buildingOffset));
        for (int i = 1; i < numTilesOneSideOccupied; i++)
        {
            _posList.Add(floor.TileToWorld(tmpTile.Translate(i, 0)) + new Vector3(5f, 0f, -5f));
        }
        return _posList;
    }
    
    public virtual List<Tile> GetStandTile()
    {
        // Bottom row tiles: for start (10,10) with 3 tiles these are (10,12), (11,12) and (12,12).
        tmpTile = GetBottomTile();
        List<Tile> _posList = new List<Tile>();
        _posList.Add(tmpTile);
        for (int i = 1; i < numTilesOneSideOccupied; i++)
        {
            _posList.Add(tmpTile.Translate(i, 0));
        }
        return _posList;
    }

    public virtual TileNode GetStandTileNode()
    {
        // Node at the bottom tile moved one in x, (11,12) for the same footprint, in path
        // coordinates.
        tmpTile = GetBottomTile().Translate(1, 0);
        return new TileNode(PathXPos(tmpTile.xPos), PathYPos(tmpTile.yPos), reference.groupType, objectIndex, 1);
    }

    public virtual Vector3 GetInsideHousePos()
    {
        return Vector3.zero;
    }
    
    public virtual Vector3 GetBuilderPos()
    {
        // While dragging an invalid spot, the builder stays at the original spot: one right of the
        // start, bottom row.
        if (state == State.MOVING && !isInValidTile)
        {
            tmpTile = new Tile(originalTile.xPos + 1, originalTile.yPos + numTilesOneSideOccupied - 1);
        }
        else
        {
            tmpTile = new Tile(startTile.xPos + 1, startTile.yPos + numTilesOneSideOccupied - 1);
        }

        return floor.TileToWorld(tmpTile);
    }

    public Vector3 GetHeroPos()
    {
        // Two tiles below the start in y.
        return floor.TileToWorld(startTile.Translate(0, 2));
    }

    public virtual void PlayBuildingAnimation(bool isEditMode = false)
    {
    }

    public virtual void StopAnimation()
    {
    }

    public virtual void PlayAnimation()
    {
    }

    public virtual bool IsStartBuilder()
    {
        return false;
    }

    public virtual void StartBuilderWork()
    {
    }

    public virtual void FinishBuilderWork()
    {
    }
    
    public void ResetShowingResourceEffect()
    {
        isShowingResourceEffect = false;
    }
    
    private void ResetBuildingDamageEffect()
    {
        isShowingBuildingDamageEffect = false;
    }

    public virtual void DisplayReplay()
    {
        // show visible building if start replay  
        Show();
    }

    public virtual void StopAttackReplay()
    {
    }

    // this is building getting hit
    public virtual void StartAttackReplay(Vector3 targetPos, BattleUnit targetUnit)
    {
    }

    //For battle
    public virtual void MoveToUnit(BattleUnit battleUnit)
    {
    }

    // *** common function for battle monitor ***
    public void SetIndex(int objIndex)
    {
        objectIndex = objIndex;
    }
    
    public int GetIndex()
    {
        return objectIndex;
    }

    protected int GetTotalResourceEmitPartical(float damage)
    {
        // Capped at 20 per hit. Damage 50 on strength 400 gives ceil(2.5) = 3, times 10 is 30, so
        // 10 carry over and 20 return; damage 10 gives 10.
        int onePositiveError = 20;
        int total = Mathf.CeilToInt(damage * onePositiveError / strength) * 10;
        if (total > onePositiveError)
        {
            totalResourceToEmitPartical += total - onePositiveError;
            ResetShowingResourceEffect();
            CancelInvoke("ResetShowingResourceEffect");
            return onePositiveError;
        }
        return total;
    }

    protected int GetTotalDamageEmitPartical(float damage)
    {
        int onePositiveError = 20;
        // Damage 50 on strength 400 gives 3. Damage 500 gives 25, so 5 carry over and 20 return.
        int total = Mathf.CeilToInt(damage * onePositiveError / strength);
        if (total > onePositiveError)
        {
            totalDamageToEmitPartical += total - onePositiveError;
            ResetBuildingDamageEffect();
            CancelInvoke("ResetBuildingDamageEffect");
            return onePositiveError;
        }
        // A count of 1 is raised to 2.
        total = total == 1 ? 2 : total; 
        return total;
    }
    
    public virtual void GetHitReplay(float damage, int hitType, int duration = 0)
    {
        // Hit type 3 from a replay goes to GetFreeze; other hit types do nothing in the base.
        if (hitType == 3)
        {
            GetFreeze(duration);
        }
    }

    public virtual void HideCharacter()
    {
    }

    public virtual void GetHitByShoot(float damage)
    {
    }
    
    public virtual void GetHitByLocust(float damage)
    {
    }

    public virtual void GetHit(float damage)
    {
    }
    
    //Freeze wall
    public virtual void GetFreeze(int eTime)
    {
        // Greys the art and any construction for eTime seconds.
        buildingPrefab.GrayScaleOn(eTime);
        GrayScaleConstruction(eTime);

        // A running animation stops now and restarts after eTime.
        if (isPlayingAnimation)
        {
            Invoke("PlayAnimation", eTime);
            StopAnimation();
        }

        // Live battles record the freeze with hit type 3, then set it back to 0.
        if (!FightScreen.isReplay)
        {
            getHitType = 3;
            BattleEvent.BuildingGetHit(objectIndex, 0, getHitType, eTime);
            getHitType = 0;
        }
    }

    public void GetJumpEffect(int eTime)
    {
        // Only walls; the end time is now plus eTime.
        if (IsWall())
        {
            isJumpEffect = true;
            jumpEffectTime = Time.time + eTime;
            CancelInvoke("CheckJumpEffect");
            // Polling starts 0.2 s before the end and repeats every 0.2 s.
            InvokeRepeating("CheckJumpEffect", eTime - 0.2f, 0.2f);
        }
    }

    void CheckJumpEffect()
    {
        // A destroyed wall or a passed end time stops the polling.
        if (!IsExist())
        {
            StopJumpEffect();
            return;
        }

        if (Time.time > jumpEffectTime)
        {
            StopJumpEffect();
        }
    }

    void StopJumpEffect()
    {
        // Safe to call twice, since only the first call cancels.
        if (isJumpEffect)
        {
            isJumpEffect = false;
            CancelInvoke("CheckJumpEffect");
        }
    }

    public virtual void AddDestroyAchievement()
    {
    }

    public virtual void GetHitEvent(float damage)
    {
    }
    
    public virtual void DieEvent()
    {
    }

    public bool IsFirstBuild()
    {
        // True only for a timed first build, not an upgrade.
        return (startBuildTime != null && isUpgrading == false);
    }

    public virtual void Destroy()
    {
        // Returns each existing widget to the pool, cancels every Invoke on this object, unloads
        // the prefab and despawns the child. Exceptions are only logged.
        try
        {
            if (nameLabel != null)
            {
                RemoveNameLabel();
            }
            if (levelLabel != null)
            {
                RemoveLevelLabel();
            }
            if (_buildTimeHUD != null)
            {
                RemoveBuildTimeHUD();
            }
            if (_btnCancel != null)
            {
                RemoveBtnCancel();
            }
            if (btnConfirm != null)
            {
                RemoveBtnConfirm();
            }
            if (_BuildProgress != null)
            {
                RemoveBuildProgress();
            }
            if (_HealthProgress != null)
            {
                RemoveHealthProgress();
            }
            // Cancels all pending Invokes, including recovery, fades and jump checks.
            CancelInvoke();

            if (child != null)
            {
                if (buildingPrefab != null)
                {
                    buildingPrefab.UnLoad();
                }

                MyPoolManager.DespawnPrefab(child, 0f);
            }
        }
        catch (ArgumentNullException ane)
        {
            Debug.LogError("ArgumentNullException " + ane);
            Debug.LogError(type.ToString());
        }
        catch (Exception e)
        {
            Debug.LogError("Second ArgumentNullException " + e);
            Debug.LogError(type.ToString());
        }
    }
    
    public virtual void DieEffect()
    {
    }
    
    // this for health & healer heal 
    public virtual bool NeedHealer()
    {
        // Only damaged objects that are still standing, with damage above 0 and below strength,
        // want healing.
        return (currentDamage > 0f && currentDamage < strength);
    }
    
    public virtual void GetHeal(float healAmount)
    {
        // Clamped at zero: damage 100 healed by 150 becomes 0.
        currentDamage = Mathf.Max(0f, currentDamage - healAmount);
        // The heal is recorded as negative damage.
        BattleEvent.BuildingGetHit(objectIndex, -healAmount, 0, 0);
        StartCoroutine(ShowHealthBar()); 
    }
    
    public virtual void StealResource(int damage)
    {
    }

    public virtual void RemoveAroundWalls()
    {
    }

    public virtual bool IsExist()
    {
        // Alive until isKill is set.
        return !isKill;
    }
    
    public virtual bool IsWall()
    {
        return type == Type.WALL;
    }

    private bool IsHidden()
    {
        return type == Type.HIDDEN_TESLA;
    }
    
    public bool IsCivilClamp()
    {
        // True for anything except walls and the town hall, and only when shouldSave is set.
        return type != Type.WALL && type != Type.TOWN_HALL && shouldSave;
    }
    
    public virtual bool IsShow()
    {
        return true;
    }
    
    public virtual bool IsPreferredTarget(int preferredType)
    {
        // Matches the preferred group against the reference's group type.
        return preferredType == reference.groupType;
    }

    public virtual void SetTrainingPopupContent()
    {
    }

    public virtual bool IsBomb()
    {
        return false;
    }
    
    public virtual bool IsTrap()
    {
        return false;
    }

    public virtual bool BattleEnd(bool isKill = false)
    {
        return false;
    }

    public virtual void PrepareFight()
    {
    }

    public virtual void PlaySound(string action)
    {
    }
    
    public virtual bool IsDefensiveBuilding()
    {
        return false;
    }
    
    public bool ShowAttackCircle()
    {
        // Answers true at most once every 0.8 s of Network.time.
        if (Network.time > lastAttackCircleTime)
        {
            lastAttackCircleTime = (float)Network.time + 0.8f;
            return true;
        }
        return false;
    }
    
    #endregion
    
    #region Troop command
    public virtual void CalculateGatePos()
    {
    }
    
    // Clan Castle
    public virtual int GetNumUnit()
    {
        return 0;
    }
    
    // Army Camp
    public virtual int FreeCapacity()
    {
        return 0;
    }
    
    public virtual int OcuppiedCapacity()
    {
        return 0;
    }

    // Army Camp
    public virtual void AddTroop(int unitType, Vector3 initPos, Vector3 addPos, bool isReload)
    {
    }

    public virtual void AddTroopData(int unitType)
    {
    }
    
    public virtual bool DonateUnit(int unitType)
    {
        return false;
    }
    
    public virtual void UnitLevelUp(int unitType, int unitLevel)
    {
    }
    
    public virtual void ItemFinishMoving(GameObject gameObj)
    {
        // The base only writes a debug log line.
        Debug.Log("HERE");
    }
    
    public virtual void UpdateTroop()
    {
    }

    public virtual void HideUnit(bool isHide)
    {
    }
    #endregion

    #region Chapters
    public virtual void CharacterStart()
    {
    }

    public virtual void CharacterBack()
    {
    }


    public static bool IsShowHintArrow
    {
        get { return _IsShowHintArrow; }
        private set
        {
            // Every set, true or false, notifies a running chapter.
            _IsShowHintArrow = value;
            if (ChapterManager.IsRunning && ChapterManager.Instance != null)
            {
                ChapterManager.Instance.SendMessage("OnHideHintArrow", SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    static bool _IsShowHintArrow = false;
    
    public void ShowBuildingHintArrow(object state)
    {
        // state must be a boxed bool; the cast throws otherwise.
        if ((bool)state)
        {
            // The arrow is created once under this object with a fixed offset, scale and rotation,
            // then faded in.
            if (TutorialHintArrow == null)
            {
                TutorialHintArrow =
                    (GameObject)
                        GameObject.Instantiate(
                            Resources.Load("Prefabs/TileObjects/Misc/Tutorial/HintArrowConfirm"));
                TutorialHintArrow.name = "HintArrow";
                TutorialHintArrow.transform.parent = transform;
                TutorialHintArrow.transform.localPosition = new Vector3(0f, 1f, 112f);
                TutorialHintArrow.transform.localScale = new Vector3(2f, 2f, 0f);
                TutorialHintArrow.transform.localEulerAngles = new Vector3(90f, 0f, 0f);
            }
            LeanTween.cancel(TutorialHintArrow.gameObject);
            ChapterManager.TweenAlpha(TutorialHintArrow.transform.Find("HintArrow/HintArrow").gameObject, 0.2f, 1f, 1f,
                null);
        }
        else
        {
            // False destroys the arrow at once and forgets it.
            if (TutorialHintArrow != null)
            {
                DestroyImmediate(TutorialHintArrow);
                TutorialHintArrow = null;
            }
        }

        // The shared flag is set last, after the arrow exists or is gone.
        IsShowHintArrow = (bool) state;
    }

    public void ShowConfirmHintArrow(bool state)
    {
        // Shows the arrow only in chapters; it is also created without a parent if needed.
        if (state)
        {
            if (ChapterManager.IsRunning)
            {
                if (TutorialHintArrow == null)
                {
                    TutorialHintArrow =
                        (GameObject)
                            GameObject.Instantiate(
                                Resources.Load("Prefabs/TileObjects/Misc/Tutorial/HintArrowConfirm"));
                    TutorialHintArrow.name = "HintArrow";
                }
                // Reading BtnConfirm spawns the confirm button if it does not exist.
                if (BtnConfirm != null)
                {
                    TutorialHintArrow.transform.parent = transform;
                    TutorialHintArrow.transform.position = btnConfirm.transform.position;
                    // The arrow sits 55 units above the confirm button in local z.
                    TutorialHintArrow.transform.localPosition = new Vector3(TutorialHintArrow.transform.localPosition.x,
                        TutorialHintArrow.transform.localPosition.y, TutorialHintArrow.transform.localPosition.z + 55f);
                    TutorialHintArrow.transform.localScale = new Vector3(2f, 2f, 0f);
                    TutorialHintArrow.transform.localEulerAngles = new Vector3(90f, 0f, 0f);
                }
            }
        }
        else
        {
            // False destroys the arrow even outside chapters; IsShowHintArrow is not changed here.
            if (TutorialHintArrow != null)
            {
                DestroyImmediate(TutorialHintArrow);
                TutorialHintArrow = null;
            }
        }
    }

    #endregion

    //***** EDIT MODE SPECIFICS *****
    protected bool mSettedInEditMode = false;
}
