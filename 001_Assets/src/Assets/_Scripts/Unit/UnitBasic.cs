/*
 * Shared setup and behaviour for units that walk the tile map: builders, army troops, heroes and
 * villagers each get their own Init method. Each Init fills the common fields, computes snapOffset
 * and calls a matching virtual Substart overload. It then either starts working at once (reloaded
 * or pre-placed units) or fades the unit in and begins a delayed path search. snapOffset lifts the
 * sprite above its ground position, so lastMovePos and StartSearchPos subtract it to get back to
 * ground coordinates. Subclasses fill the empty virtual hooks, while SetTarget, StartWork and
 * RunBack drive the move and work cycle.
 */
using System.Collections.Generic;
using UnityEngine;
using ClashLike;

public class UnitBasic : UnitBaseObject
{
    /// <summary>
    /// Home building: builders and town-hall villagers take their start-search position from its
    /// GetBuilderPos, and heroes store their target tile here.
    /// </summary>
    protected TileObject homeObject;
    protected float workingTime;
    /// <summary>
    /// Future timestamp, set by StartWork to Time.time plus workingTime.
    /// </summary>
    protected float startWorkTime;
    protected bool isMovingHome;
    /// <summary>
    /// Set only for villagers placed directly on a target tile instead of leaving the town hall.
    /// </summary>
    protected bool isBattleVillager;
    protected int randomIndex;
    protected Vector3 startSearchPos;
    protected TileObject finalTargetObj;

    /// <summary>
    /// Seconds after StartWork until lastAttackTime is reached.
    /// </summary>
    protected float animationDelay = 0.6f;
    /// <summary>
    /// Inclusive lower bound, in whole seconds, for StartWork's random working time; some init
    /// paths lower it temporarily and restore it to 5.
    /// </summary>
    protected int startRandomTime = 5;
    protected int endRandomTime = 20;

    /// <summary>
    /// snapOffset is set before Substart so the hook can use it. Reloaded builders are placed at
    /// addPos and start working at once with no fade. New builders search from their home's builder
    /// position and fade in over 1.2 s.
    /// </summary>
    public void BuilderInit(int homeIndex, bool isReload, Vector3 positionOffset, Vector3 addPos, List<Vector3> targetPos, TileObject homeObj, TileObject targetTile, DortefenCharacter dortefenCharacter)
    {
        thisTransform = this.transform;
        characterControl = dortefenCharacter;
        unitType = (int)SoldierReference.UnitType.BUILDER;
        moveSpeed = SoldierReference.GetUnitMoveSpeed(unitType);
        isDespawn = false;
        // Builder sprites are lifted by the character depth layer scaled by the unit's atlas
        // factor.
        snapOffset = positionOffset + new Vector3(0, ZDepthMap.Get(ZDepthMap.Type.CHARACTERS) * SoldierReference.atlasType[unitType], 0f);
        homeObject = homeObj;
        pathFinder = Director.Instance.CurrentScreen.GetFinder();
        movePath = new List<Vector3>();
        wallPath = new List<Vector3>();

        Substart(targetPos, targetTile, homeIndex);

        if (isReload)
        {
            thisTransform.position = addPos + snapOffset;
            lastMovePos = thisTransform.position - snapOffset;
            SetFirstStart(false);
            UnitFade(true, 0f, 0f);
            StartWork();
        }
        else
        {
            startSearchPos = homeObject.GetBuilderPos();
            SetFirstStart(true);
            lastMovePos = thisTransform.position - snapOffset;
            StartCoroutine(DelaySearch());
            UnitFade(true, 1.2f, 0f);
        }

        MoveShadow();
        InitCamera();
    }

    public void ArmyInit(bool isReload, int uType, Vector3 positionOffset, Vector3 addPos, List<Tile> targetPos, TileObject targetTile, DortefenCharacter dortefenCharacter, bool isDonate = false)
    {
        thisTransform = this.transform;
        characterControl = dortefenCharacter;
        isDespawn = false;

        // The integer Random.Range excludes its max, so 0..4 picks one of the five facings with
        // equal chance.
        int randomNum = Random.Range(0, 5);
        if (randomNum == 0)
            spriteDirection = DortefenCharacter.Substate.CENTER;
        else if (randomNum == 1)
            spriteDirection = DortefenCharacter.Substate.DOWN;
        else if (randomNum == 2)
            spriteDirection = DortefenCharacter.Substate.BOTTOM;
        else if (randomNum == 3)
            spriteDirection = DortefenCharacter.Substate.TOP;
        else if (randomNum == 4)
            spriteDirection = DortefenCharacter.Substate.UP;

        SetState(State.IDLE, spriteDirection);
        pathFinder = Director.Instance.CurrentScreen.GetFinder();
        movePath = new List<Vector3>();
        wallPath = new List<Vector3>();
        unitType = uType;
        unitGroup = SoldierReference.GetUnitGroup(unitType);
        moveSpeed = SoldierReference.GetUnitMoveSpeed(unitType);

        Substart(targetPos, isDonate, targetTile);

        // Air units sit above the floor's maximum depth plus the flying layer, and their shadow
        // depth copies that height; any other group keeps the previous snapOffset.
        switch (unitGroup)
        {
            case (int)SoldierReference.UnitGroup.GROUND_ATTACK:
                snapOffset = positionOffset + new Vector3(0f, ZDepthMap.Get(ZDepthMap.Type.CHARACTERS) * SoldierReference.atlasType[uType], 0f);
                break;
            case (int)SoldierReference.UnitGroup.AIR_ATTACK:
                snapOffset = positionOffset + new Vector3(0f, Floor.Instance.GetMaxZDepth() + ZDepthMap.Get(ZDepthMap.Type.FIGHT_FLY_UNIT) * SoldierReference.atlasType[uType], 0f);
                zDepthShadow = snapOffset.y;
                break;
        }

        thisTransform.position = addPos + snapOffset;
        lastMovePos = thisTransform.position - snapOffset;
		if (isReload)
		{
            // Lowering startRandomTime to 0 lets a reloaded troop's first work period be as short
            // as 0 s instead of at least 5; the defaults are restored right after StartWork reads
            // them.
            startRandomTime = 0;
            endRandomTime = 4;
            CalculateOffsetZ(thisTransform.position);
            StartWork();
            startRandomTime = 5;
            endRandomTime = 20;
            UnitFade(true, 0f, 0f);
		}
		else
		{
			// Without a target list the troop still fades in and runs DelaySearch, but
			// SetFirstStart and startSearchPos are left untouched.
			if (targetPos != null)
			{
				startSearchPos = addPos;
				SetFirstStart (true);
			}
			StartCoroutine (DelaySearch ());
			UnitFade (true, 0.8f, 0f);
        }

        MoveShadow();
        InitCamera();
    }

    /// <summary>
    /// Guarding heroes start working after a random 1 to 19 s period, because startRandomTime is
    /// briefly set to 1. Other heroes are pushed 18 units along z, put to sleep and start no
    /// search.
    /// </summary>
    public void HeroInit(int uType, bool isGuard, Vector3 addPos, List<Tile> targetPos, TileObject targetTile, DortefenCharacter dortefenCharacter)
    {
        thisTransform = this.transform;
        characterControl = dortefenCharacter;
        isDespawn = false;

        SetState(State.IDLE, spriteDirection);
        pathFinder = Director.Instance.CurrentScreen.GetFinder();
        movePath = new List<Vector3>();
        wallPath = new List<Vector3>();

        homeObject = targetTile;

        unitType = uType;
        unitGroup = SoldierReference.GetUnitGroup(unitType);
        moveSpeed = SoldierReference.GetUnitMoveSpeed(unitType);

        snapOffset = new Vector3(0f, ZDepthMap.Get(ZDepthMap.Type.CHARACTERS) * SoldierReference.atlasType[uType], 0f);

        thisTransform.position = addPos + snapOffset;

        if (isGuard)
        {
            lastMovePos = thisTransform.position - snapOffset;

            Substart(targetPos, targetTile, false);
            lastMovePos = thisTransform.position - snapOffset;
            startRandomTime = 1;
            StartWork();
            startRandomTime = 5;
        }
        else
        {
            Substart(targetPos, targetTile, true);
            // lastMovePos is taken after this shift, so the sleeping hero's ground position
            // includes the 18 z offset.
            thisTransform.position += new Vector3(0f, 0f, 18f);
            lastMovePos = thisTransform.position - snapOffset;

            SetState(State.SLEEP, spriteDirection);
        }

        MoveShadow();
        InitCamera();
    }

    public void CivilInit(Vector3 positionOffset, int uType, List<TileObject> targetTiles, TileObject homeObj, DortefenCharacter dortefenCharacter, bool isAtTownHall = true)
    {
        testName = "Village" + Random.Range(0, 100);
        thisTransform = this.transform;
        characterControl = dortefenCharacter;
        unitType = uType;
        isDespawn = false;
        isJumping = false;

        SetState(State.IDLE, spriteDirection);
        // Unlike the other inits, villagers use the character layer depth without the atlas
        // factor.
        snapOffset = positionOffset + new Vector3(0f, ZDepthMap.Get(ZDepthMap.Type.CHARACTERS), 0f);
        homeObject = homeObj;
        moveSpeed = SoldierReference.GetUnitMoveSpeed(unitType);
        pathFinder = Director.Instance.CurrentScreen.GetFinder();
        movePath = new List<Vector3>();
        wallPath = new List<Vector3>();

        Substart(targetTiles);

        if (isAtTownHall)
        {
            SetFirstStart(true);
            thisTransform.position = homeObject.GetInsideHousePos();
            lastMovePos = thisTransform.position - snapOffset;

            startSearchPos = homeObject.GetBuilderPos();
            StartCoroutine(DelaySearch());
            UnitFade(true, 1.2f, 0f);
        }
        else
        {
            SetFirstStart(false);
            isBattleVillager = true;
            // targetTiles must be non-empty here, since a random tile's builder position, lifted
            // by snapOffset, becomes the start point.
            thisTransform.position = targetTiles[Random.Range(0, targetTiles.Count)].GetBuilderPos() + snapOffset;
            lastMovePos = thisTransform.position - snapOffset;
            StartWork();
            UnitFade(true, 0f, 0f);
        }

        MoveShadow();
        InitCamera();
    }

    /// <summary>
    /// The finder is fetched again if missing, then asked for a path from the unit's ground
    /// position, passing this unit.
    /// </summary>
    public override void SearchPath()
    {
        if (pathFinder == null)
        {
            pathFinder = Director.Instance.CurrentScreen.GetFinder();
        }

        pathFinder.GetPath(StartSearchPos(), this, -1, true);
    }

    /// <summary>
    /// With no target the unit retries through DelaySearch. Otherwise the movement flags reset and
    /// pathCount records how many waypoints movePath holds.
    /// </summary>
    public override void SetTarget(TileObject tileObject)
    {
        targetObj = tileObject;
        SetRandomIndex();

        if (targetObj != null)
        {
            isGetPos = false;
            isJumping = false;
            pathCount = movePath.Count;
            SetState(State.RUN, spriteDirection);
        }
        else
        {
            StartCoroutine(DelaySearch());
        }
    }

    public virtual void SetRandomIndex()
    {

    }

    /// <summary>
    /// Work lasts a random whole number of seconds from startRandomTime to 19, for example 5 to 19
    /// with the defaults. targetObj must be set, because the unit turns to face its center tile.
    /// </summary>
    public override void StartWork()
    {
        workingTime = Random.Range(startRandomTime, 20);
        startWorkTime = Time.time + workingTime;
        lastAttackTime = Time.time + animationDelay;

        SetState(State.WORK, spriteDirection);
        UpdateMoveDirection(targetObj.GetCenterTilePos() + snapOffset);
    }

    public override Vector3 StartSearchPos()
    {
        return thisTransform.position - snapOffset;
    }

    public virtual bool ItemFinishBuilding(GameObject gameObj)
    {
        return false;
    }

    public virtual bool IsStepOnBuilding(GameObject gameObj)
    {
        return false;
    }

    public virtual int GetHomeIndex()
    {
        return 0;
    }

    public override bool IsIdenticalSearch()
    {
        return true;
    }

    public virtual bool IsBuilderExist(GameObject homeObj)
    {
        return false;
    }

    public virtual TileObject GetBuilding()
    {
        return targetObj;
    }

    public virtual bool IsBuilder()
    {
        return false;
    }

    /// <summary>
    /// The doubled speed compounds with SetPlaySpeed and is not undone here.
    /// </summary>
    public virtual void RunBack()
    {
        moveSpeed *= 2f;
        isMovingHome = true;
        ResearchTarget();
    }
    
    /// <summary>
    /// The shader is switched to fading mode first. A fade-in snaps to transparent black, then
    /// tweens to opaque white over fadeInTime. fadeOutTime is only used when fading out, and both
    /// tweens name FinishFade on this object.
    /// </summary>
    public void UnitFade(bool isFadeIn, float fadeInTime, float fadeOutTime)
    {
        characterControl.AdjustShaderForFading(true);
        
        if (isFadeIn)
        {
            SpriteManager.SetColor(gameObject, new Color(0f, 0f, 0f, 0f), true);
            SpriteManager.ColorTo(gameObject, new Color(1f, 1f, 1f, 1f), fadeInTime, gameObject, "FinishFade", true);
        }
        else
        {
            SpriteManager.ColorTo(gameObject, new Color(0f, 0f, 0f, 0f), fadeOutTime, gameObject, "FinishFade", true);
        }
    }

    public void FinishFade()
    {
        
    }

    /// <summary>
    /// Multiplies rather than sets, so calling with 2 twice makes the unit four times as fast.
    /// </summary>
    public void SetPlaySpeed(float xSpeed)
    {
        moveSpeed *= xSpeed;
        characterControl.PlayFasterSpeed();
    }

    /// <summary>
    /// Empty hooks for subclasses to override; each Init calls the Substart overload whose
    /// parameters match its arguments.
    /// </summary>
    public virtual void SetFirstStart(bool isFromHouse)
    {

    }

    public virtual void UpdateNewTarget(TileObject targetTile, bool isGoingHome)
    {

    }

    public virtual void Substart(TileObject targetTile)
    {
        
    }

    public virtual void Substart(List<Vector3> targetPos, TileObject targetTile, int homeIndex, bool isGoingHome = false)
    {

    }

    public virtual void Substart(List<Tile> targetPos, bool isDonateTroop, TileObject targetTile)
    {
        
    }

    public virtual void Substart(List<Tile> targetPos, TileObject targetTile, bool isSleep)
    {

    }

    public virtual void Substart(List<TileObject> targetTiles)
    {

    }

    public virtual void MoveInForDonation(Vector3 exitPos, TileObject newHome)
    {
        
    }

    public virtual void MoveOutForDonation(Vector3 exitPos)
    {

    }

    public virtual bool IsMovingOut()
    {
        return false;
    }
}
