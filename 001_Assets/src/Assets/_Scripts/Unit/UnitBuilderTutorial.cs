/*
 * A scripted tutorial builder. Init places it at addPos facing down, stunned, with 10 hit points,
 * and calls no Substart hook, fade or search. Update advances it every frame through DoUpdate.
 * When given a target it runs toward its home's builder tile, and on arrival it drops to zero hit
 * points and disappears.
 */
using System.Collections.Generic;
using UnityEngine;
using ClashLike;

public class UnitBuilderTutorial : UnitBasic
{
    private Vector3 offsetZ = new Vector3(0f, 0.8f, 0f);
	
    public void Init(Vector3 addPos, TileObject targetTile, DortefenCharacter dortefenCharacter)
    {
        thisTransform = this.transform;
        characterControl = dortefenCharacter;
        isDespawn = false;
        pathFinder = Director.Instance.CurrentScreen.GetFinder();
        movePath = new List<Vector3>();
        wallPath = new List<Vector3>();
        unitType = (int)SoldierReference.UnitType.BUILDER;
        snapOffset = new Vector3(0f, ZDepthMap.Get(ZDepthMap.Type.CHARACTERS) * SoldierReference.atlasType[unitType], 0f);
        thisTransform.position = addPos + snapOffset;
        lastMovePos = thisTransform.position - snapOffset;
        InitCamera();

        hitPoints = 10f;
        homeObject = targetTile;
        spriteDirection = DortefenCharacter.Substate.BOTTOM;
        lastMovePos = thisTransform.position - snapOffset;
        SetState(State.STUN, spriteDirection); 
    }

    private void Update()
    {
        DoUpdate();
    }

    /// <summary>
    /// The passed tile is ignored; only the movement flags and run state are reset.
    /// </summary>
    public override void SetTarget(TileObject tileObject)
    {
        isGetPos = false;
        isJumping = false;
        pathCount = movePath.Count;
        SetState(State.RUN, spriteDirection);
    }

    public override void ReachDestination()
    {
        hitPoints = 0f;
        Disapear(false);
    }

    /// <summary>
    /// The destination is the tile under the home building's builder position, shifted back by the
    /// given offsets.
    /// </summary>
    public override TileNode GetTargetTile(Floor floor, int offsetX, int offsetY)
    {
        pointPos = homeObject.GetBuilderPos();
        tmpTile = floor.WorldToTile(pointPos.x, pointPos.z);
        return new TileNode(tmpTile.xPos - offsetX, tmpTile.yPos - offsetY, -1, -1, 1);
    }

    public override bool IsBuilder()
    {
        return true;
    }
}
