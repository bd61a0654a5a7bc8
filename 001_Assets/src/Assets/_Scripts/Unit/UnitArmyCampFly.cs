// A trained flying troop at its army camp: it flies straight between the camp's stand tiles, over everything, and hovers there.
using UnityEngine;

public class UnitArmyCampFly : UnitArmyCampGround
{
    // no path: fly straight to the next spot
    public override void SearchPath()
    {
        isSearching = false;
        Floor floor = Director.Instance.currentScreen.floor;
        if (isMovingOut)
        {
            tmpVector3 = exitPos;
        }
        else
        {
            tmpVector3 = floor.TileToWorld(standTiles[Random.Range(0, standTiles.Count)]);
        }
        movePath.Clear();
        wallPath.Clear();
        movePath.Add(tmpVector3);
        lastMovePos = thisTransform.position - snapOffset;
        isFirstMove = false;
        UpdateMoveDirection(tmpVector3);
        isFirstMove = true;
        SetTarget(homeObject);
    }

    public override bool IsFlyUnit()
    {
        return true;
    }
}
