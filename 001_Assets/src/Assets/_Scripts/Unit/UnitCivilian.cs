/*
 * Runs a civilian that visits target tiles one after another, or random ones as a battle villager,
 * rests at each for a random time and then walks home and disappears once no targets remain.
 * GetTargetTile picks the goal and switches to going home when the list is empty. SetTarget
 * finishes the path and starts running, or drops a target it could not reach and searches again
 * after DelaySearch. ReachDestination starts the rest at a target or removes the unit at home, and
 * WorkAroundObject removes the finished target and searches again.
 */
using System.Collections.Generic;
using UnityEngine;
using ClashLike;

public class UnitCivilian : UnitBasic
{
    /// <summary>
    /// Stand object picked at random in battle mode by GetTargetTile, and used afterwards by
    /// SetTarget as the target.
    /// </summary>
    private TileObject tagetStandObj;

    /// <summary>
    /// Queue of targets whose front entry is the current one; Substart keeps the caller's list
    /// itself, so removals here change that list.
    /// </summary>
    private List<TileObject> targets = new List<TileObject>();
    private bool isFirstStart;

    public override void Substart(List<TileObject> targetTiles)
    {
        isMovingHome = false;
        hitPoints = 10f;
        targets = targetTiles;
        
        snapOffset.z += 0.2f;
        // Lower bound of the random rest time used in StartWork.
        startRandomTime = 2;
    }

    public override void SetFirstStart(bool isFromHouse)
    {
        isFirstStart = isFromHouse;
    }

    public override void ReachDestination()
    {
        isReachDestination = true;

        if (isMovingHome)
        {
            hitPoints = 0f;
            targetObj = null;
            Disapear(false);
        }
        else
        {
            StartWork();
        }
    }

    public override void WorkAroundObject()
    {
        if (Time.time > startWorkTime)
        {
            // Battle villagers keep their list, because they pick targets at random instead of in
            // order.
            if (!isBattleVillager && targets.Count > 0)
            {
                targets.RemoveAt(0);
            }

            ResearchTarget();
        }
    }

    public override void StartWork()
    {
        // The rest lasts a random time between startRandomTime and 20 seconds.
        workingTime = Random.Range(startRandomTime, 20);
        startWorkTime = Time.time + workingTime;
        lastAttackTime = Time.time + animationDelay;
        SetState(State.WORK, spriteDirection);
        // Facing left or right is a 50/50 choice.
        isFaceLeft = Random.Range(0, 2) == 0 ? true : false;
        transform.localPosition += arrivalOffset;
        characterControl.UpdateSubstate(DortefenCharacter.Substate.DOWN, isFaceLeft, true);
    }

    public override void FinishSearch(bool isWall, int preferredBuilding, Vector3 endPos, Vector3 aPos, bool isTargetFound)
    {
        isWallOnWay = isWall;
        isSearching = false;

        if (isFirstStart && !isMovingHome)
        {
            isFirstStart = false;
            movePath.Add(startSearchPos);
            isFirstMove = false;
            UpdateMoveDirection(startSearchPos);
            isFirstMove = true;
        }

        if (isTargetFound)
        {
            isSetPreSearchPos = true;
            preSearchPos = endPos;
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
            return thisTransform.position - snapOffset;
        }
    }

    public override bool GetNewPosEvent()
    {
        if (pathCount == 1 && isMovingHome)
        {
            UnitFade(false, 0f, 0.5f);
        }
        return false;
    }

    public override void SetTarget(TileObject tileObject)
    {
        if (isBattleVillager)
        {
            // Battle villagers ignore the argument and use the home or the stand object picked in
            // GetTargetTile.
            targetObj = isMovingHome ? homeObject : tagetStandObj;
        }
        else
        {
            targetObj = tileObject;
        }

        if (isMovingHome)
        {
            if (movePath.Count > 0)
            {
                // The last searched point is raised by 1.1 before the point inside the house is
                // added.
                movePath[movePath.Count - 1] += new Vector3(0f, 1.1f, 0f);
            }

            movePath.Add(homeObject.GetInsideHousePos());
        }

        SetRandomIndex();

        if (targetObj != null)
        {
            isGetPos = false;
            isJumping = false;
            pathCount = movePath.Count;

            if (pathCount > 0)
            {
                // The final point gets snapOffset and then the z adjustment from CalculateOffsetZ.
                movePath[pathCount - 1] = CalculateOffsetZ(movePath[pathCount - 1] + snapOffset);
            }

            SetState(State.RUN, spriteDirection);
        }
        else
        {
            // No target: the front entry is dropped and the search is retried after a delay; once
            // the list is empty, GetTargetTile sends the unit home.
            if (targets.Count > 0)
            {
                targets.RemoveAt(0);
            }

            StartCoroutine(DelaySearch());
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

        // Re-plans when the target or home moved, or when the running path has become invalid.
        if ((targetObj != null && gameObj == targetObj.gameObject) ||
            (isMovingHome && gameObj == homeObject.gameObject) ||
            (state == State.RUN && !pathFinder.IsPathCorrect(movePath)))
        {
            ResearchTarget();
        }
    }

    public override bool IsStepOnBuilding(GameObject gameObj)
    {
        bool isCollision = pathFinder.IsStepOnBuilding(thisTransform.position, gameObj);

        if (isCollision)
        {
            // Standing on the target cuts the path down to the target's builder position.
            if (targetObj != null && gameObj == targetObj.gameObject)
            {
                movePath.Clear();
                pathCount = 1;
                isGetPos = false;
                isJumping = false;
                SetState(State.RUN, spriteDirection);
                movePath.Add(targetObj.GetBuilderPos());
            }
            return true;
        }
        else
        {
            return false;
        }
    }

    public override TileNode GetTargetTile(Floor floor, int offsetX, int offsetY)
    {
        // An empty list switches the unit to going home, and nothing here turns this back off.
        if (targets.Count == 0)
            isMovingHome = true;

        if (isMovingHome)
        {
            pointPos = homeObject.GetBuilderPos();
            tmpTile = floor.WorldToTile(pointPos.x, pointPos.z);
            return new TileNode(tmpTile.xPos - offsetX, tmpTile.yPos - offsetY, -1, -1, 1);
        }
        else if (isBattleVillager)
        {
            tagetStandObj = targets[Random.Range(0, targets.Count)];
            return tagetStandObj.GetStandTileNode();            
        }
        else
        {
            // In order mode the front target is always the goal.
            return targets[0].GetStandTileNode();
        }
    }

    public override bool IsWallEffect()
    {
        return false;
    }

    private void FixShadow()
    {

    }
}
