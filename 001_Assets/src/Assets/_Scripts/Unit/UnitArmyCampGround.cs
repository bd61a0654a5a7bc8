// A trained ground troop at its army camp: it walks between the camp's stand tiles and rests there; a donated troop walks out of the village.
using System.Collections.Generic;
using UnityEngine;

public class UnitArmyCampGround : UnitBasic
{
    protected List<Tile> standTiles = new List<Tile>();
    protected bool isMovingOut;
    protected Vector3 exitPos;

    public override void Substart(List<Tile> targetPos, bool isDonateTroop, TileObject targetTile)
    {
        hitPoints = 10f;
        isMovingOut = false;
        homeObject = targetTile;
        targetObj = targetTile;
        if (targetPos != null)
        {
            standTiles = targetPos;
        }
    }

    // the next stand tile, or the way out for a donated troop
    public override TileNode GetTargetTile(Floor floor, int offsetX, int offsetY)
    {
        if (isMovingOut)
        {
            tmpTile = floor.WorldToTile(exitPos.x, exitPos.z);
        }
        else
        {
            tmpTile = standTiles[Random.Range(0, standTiles.Count)];
        }
        return new TileNode(tmpTile.xPos - offsetX, tmpTile.yPos - offsetY, -1, -1, 1);
    }

    public override void SetTarget(TileObject tileObject)
    {
        targetObj = homeObject;
        isGetPos = false;
        isJumping = false;
        pathCount = movePath.Count;
        if (pathCount > 0)
        {
            SetState(State.RUN, spriteDirection);
        }
        else
        {
            ReachDestination();
        }
    }

    public override void ReachDestination()
    {
        isReachDestination = true;
        if (isMovingOut)
        {
            hitPoints = 0f;
            Disapear(false);
        }
        else
        {
            StartWork();
        }
    }

    // rest a while, then go to another stand tile
    public override void WorkAroundObject()
    {
        if (Time.time > startWorkTime)
        {
            ResearchTarget();
        }
    }

    public override void MoveOutForDonation(Vector3 exitPosition)
    {
        isMovingOut = true;
        exitPos = exitPosition;
        moveSpeed *= 2f;
        ResearchTarget();
    }

    public override bool IsMovingOut()
    {
        return isMovingOut;
    }
}
