/*
 * Runs a builder unit that walks from its hut to a building, works beside it and walks back home
 * once the building is finished or it is told to run back. Substart or UpdateNewTarget load the
 * target's stand positions and centre. GetTargetTile hands the pathfinder a goal tile,
 * FinishSearch takes the result, SetTarget starts the run along movePath, and ReachDestination
 * either starts work or removes the unit at home. While working, WorkAroundObject plays work
 * sounds and, after the work time, runs to a different stand position. ItemFinishMoving and
 * IsStepOnBuilding re-plan the route when objects on the map move.
 */
using System.Collections.Generic;
using UnityEngine;
using ClashLike;

public class UnitBuilder : UnitBasic
{
    /// <summary>
    /// Hut index passed to Substart and returned unchanged by GetHomeIndex.
    /// </summary>
    private int builderHutIndex;
    /// <summary>
    /// World positions around the target where the builder can stand; randomIndex picks one, and
    /// GetTargetTile and WorkAroundObject index it directly.
    /// </summary>
    private List<Vector3> standPos = new List<Vector3>();
    /// <summary>
    /// Work sounds played so far, capped at 3; only UpdateNewTarget sets it back to 0.
    /// </summary>
    private int currentPlaySound;
    /// <summary>
    /// When true, the first search starts from startSearchPos, and FinishSearch adds that point to
    /// the path and then clears the flag.
    /// </summary>
    private bool isFirstStart;
    /// <summary>
    /// Point the builder faces while working, used together with snapOffset.
    /// </summary>
    private Vector3 buildingCenterPos;

    /// <summary>
    /// targetTile must not be null, because its centre is read at once; randomIndex 0 makes the
    /// first stand position the initial goal.
    /// </summary>
    public override void Substart(List<Vector3> targetPos, TileObject targetTile, int homeIndex, bool isGoingHome = false)
    {
        standPos = targetPos;
        isMovingHome = isGoingHome;
        hitPoints = 10f;
        builderHutIndex = homeIndex;
        targetObj = targetTile;
        homeObject.CharacterStart();
        animationDelay = 0.7f;
        arrivalOffset = new Vector3(0f, 0.8f, 0f);
        // snapOffset.z grows by 0.2 on every call, so it is not reset here.
        snapOffset.z += 0.2f;
        buildingCenterPos = targetObj.GetCenterTilePos();

        randomIndex = 0;
    }

    public override void SetFirstStart(bool isFromHouse)
    {
        isFirstStart = isFromHouse;
    }

    public override void RunBack()
    {
        if (hitPoints > 0f)
        {
            // Speed doubles on each call, so two calls turn a speed of 1 into 4.
            moveSpeed *= 2f;
            isMovingHome = true;
            ResearchTarget();
        }
    }

    public override void SetTarget(TileObject tileObject)
    {
        // Going home, the point inside the house is added after the searched path so the unit
        // walks in before disappearing.
        if (isMovingHome)
        {
            movePath.Add(homeObject.GetInsideHousePos());
        }

        if (targetObj != null)
        {
            isGetPos = false;
            isJumping = false;
            pathCount = movePath.Count;
            SetState(State.RUN, spriteDirection);
        }
        
    }

    public override void ReachDestination()
    {
        isReachDestination = true;

        // Setting hitPoints to 0 makes RunBack and ItemFinishMoving ignore this unit from now on.
        if (isMovingHome)
        {
            hitPoints = 0f;
            targetObj = null;
            Disapear(false);

            homeObject.CharacterBack();
        }
        else
        {
            if (targetObj != null)
            {
                transform.localPosition += arrivalOffset;
                StartWork();
            }
        }
    }

    public override void StartWork()
    {
        // A work cycle lasts 4.2 seconds, and the first sound comes after animationDelay (0.7 s
        // from Substart).
        startWorkTime = Time.time + 4.2f;
        lastAttackTime = Time.time + animationDelay;

        SetState(State.WORK, spriteDirection);
        UpdateMoveDirection(buildingCenterPos + snapOffset);
    }

    public override void WorkAroundObject()
    {
        // Once the cycle ends, a different stand position is appended and the unit runs there.
        if (Time.time > startWorkTime)
        {
            SetRandomIndex();
            movePath.Add(standPos[randomIndex]);
            pathCount = movePath.Count;
            SetState(State.RUN, spriteDirection);
        }

        // Sounds are 1.2 s apart, so a cycle started at t plays them at t+0.7, t+1.9 and t+3.1,
        // and then the cap of 3 stops them.
        if (Time.time > lastAttackTime && currentPlaySound < 3)
        {
            currentPlaySound++;
            lastAttackTime = Time.time + 1.2f;
            PlaySound("Work");
        }
    }

    /// <summary>
    /// Returns true only when the finished object is this builder's target, and then sends the
    /// builder home.
    /// </summary>
    public override bool ItemFinishBuilding(GameObject gameObj)
    {
        if (targetObj != null && gameObj == targetObj.gameObject)
        {
            isMovingHome = true;
            targetObj = homeObject;
            ResearchTarget();
            return true;
        }
        else
        {
            return false;
        }
    }

    public override void ItemFinishMoving(GameObject gameObj)
    {
        if (hitPoints <= 0 || isSearching)
        {
            return;
        }

        if (IsStepOnBuilding(gameObj))
        {
            return;
        }

        // The target or the home has moved: when heading to the target, its stand positions and
        // centre are reloaded, and then the route is searched again.
        if ((targetObj != null && gameObj == targetObj.gameObject) || (isMovingHome && gameObj == homeObject.gameObject))
        {
            if (!isMovingHome)
            {
                standPos = targetObj.GetStandPos();
                buildingCenterPos = targetObj.GetCenterTilePos();
                SetRandomIndex();
            }

            ResearchTarget();
        }
        else if (state == State.RUN && !pathFinder.IsPathCorrect(movePath))
        {
            ResearchTarget();
        }
    }

    /// <summary>
    /// Returns true whenever the unit stands on gameObj; if that is the target, the path is
    /// replaced by a single new stand position.
    /// </summary>
    public override bool IsStepOnBuilding(GameObject gameObj)
    {
        if (pathFinder == null)
            return false;

        bool isCollision = pathFinder.IsStepOnBuilding(thisTransform.position, gameObj);

        if (isCollision)
        {
            if (targetObj != null && gameObj == targetObj.gameObject)
            {
                standPos = targetObj.GetStandPos();
                buildingCenterPos = targetObj.GetCenterTilePos();
                SetRandomIndex();
                movePath.Clear();
                // pathCount of 1 matches the one point added at the end of this block.
                pathCount = 1;
                isGetPos = false;
                isJumping = false;
                SetState(State.RUN, spriteDirection);
                movePath.Add(standPos[randomIndex]);
            }
            
            return true;
        }
        else
        {
            return false;
        }
    }

    public override int GetHomeIndex()
    {
        return builderHutIndex;
    }

    public override bool IsBuilderExist(GameObject homeObj)
    {
        // True only for a builder that has not despawned and belongs to the given hut.
        if (!isDespawn && homeObject.gameObject == homeObj)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public override void UpdateNewTarget(TileObject targetTile, bool isGoingHome)
    {
        state = State.IDLE;
        hitPoints = 10;
        randomIndex = 0;
        isMovingHome = isGoingHome;
        targetObj = targetTile;
        currentPlaySound = 0;
        standPos = targetObj.GetStandPos();
        buildingCenterPos = targetObj.GetCenterTilePos();

        UnitFade(true, 0f, 0f);
        SetRandomIndex();
        ResearchTarget();
    }

    /// <summary>
    /// The goal is the hut's builder position or the chosen stand position, shifted by the offsets;
    /// tile (10,7) with offsets (2,3) gives node (8,4).
    /// </summary>
    public override TileNode GetTargetTile(Floor floor, int offsetX, int offsetY)
    {
        if (isMovingHome)
        {
            pointPos = homeObject.GetBuilderPos();
            tmpTile = floor.WorldToTile(pointPos.x, pointPos.z);
            return new TileNode(tmpTile.xPos - offsetX, tmpTile.yPos - offsetY, -1, -1, 1);
        }
        else
        {
            pointPos = standPos[randomIndex];
            tmpTile = floor.WorldToTile(pointPos.x, pointPos.z);
            return new TileNode(tmpTile.xPos - offsetX, tmpTile.yPos - offsetY, -1, -1, 1);
        }
    }

    /// <summary>
    /// Picks a stand position other than the current one by retrying; with two positions this
    /// alternates between 0 and 1, and with one it keeps the index.
    /// </summary>
    public override void SetRandomIndex()
    {
        if (standPos.Count == 1)
        {
            return;
        }

        int randomNum = Random.Range(0, standPos.Count);

        while (randomNum == randomIndex)
        {
            randomNum = Random.Range(0, standPos.Count);
        }

        randomIndex = randomNum;
    }

    public override bool IsBuilder()
    {
        return true;
    }

    public override void FinishSearch(bool isWall, int preferredBuilding, Vector3 endPos, Vector3 aPos, bool isTargetFound)
    {
        isWallOnWay = isWall;
        isSearching = false;
        // The first search from the house adds its start point to the path.
        if (isFirstStart && !isMovingHome)
        {
            isFirstStart = false;
            movePath.Add(startSearchPos);
        }

        if (isTargetFound)
        {
            isSetPreSearchPos = true;
            preSearchPos = endPos;
            // isFirstMove is cleared only for the turn toward endPos and is set back afterwards.
            isFirstMove = false;
            UpdateMoveDirection(endPos);
            isFirstMove = true;
        }
    }

    public override Vector3 StartSearchPos()
    {
        if (isFirstStart)
        {
            return startSearchPos;
        }
        else
        {
            // Subtracting snapOffset undoes the offset that is added to the unit's visible
            // position.
            return thisTransform.position - snapOffset;
        }
    }

    public override bool GetNewPosEvent()
    {
        // With one point left on the way home, a 0.5 s fade-out begins; the method always returns
        // false.
        if (pathCount == 1 && isMovingHome)
        {
            UnitFade(false, 0f, 0.5f);
        }
        return false;
    }
}
