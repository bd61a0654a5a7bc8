/*
 * Chooses a ground soldier's target and the walking path toward it, with walls that block the way.
 * It stores the new target, or restores the saved final target after a wall search. If the path
 * crosses the first queued wall tile, it cuts the path there and makes that wall the target. Then
 * it may switch to a defender, sets up wall observation, offsets the last path point and switches
 * to RUN. With no valid target it starts a delayed search.
 */
using UnityEngine;

public class SoldierGround : Soldier
{
    #region implemented abstract members of SoldierBaseObject

    public override void SetTarget(TileObject tileObject)
    {
        if(IsDie())
        {
            return;
        }
        // Cached here and read again further down, because the wall step can shrink movePath.
        pathCount = this.movePath.Count;
        // After a wall search the flag brings back the building the unit was heading for, so
        // finalTargetObj is not overwritten by the wall.
        if(isWallSearchOldTarget)
        {
            isWallSearchOldTarget = false;
            this.targetObj = this.finalTargetObj;
        }
        else
        {
            this.targetObj = tileObject;
            this.finalTargetObj = tileObject;
        }

        if ( (this.targetObj != null && this.targetObj.IsExist() ) ||
             (this.pathCount > 0 && this.isAttackUnit) )
        {
            if (wallPath.Count > 0 && IsWallEffect())
            {
                // Looks for the first queued wall tile on the path; if no building stands there
                // any more, that wall is dropped and the scan goes on with the next one.
                for (int index = 0; index < pathCount; index++)
                {
                    if (movePath[index] == wallPath[0])
                    {
                        tileObject = TileMap.GetBuilding(wallPath[0]);
                        if(tileObject == null)
                        {
                            wallPath.RemoveAt(0);
                            if(wallPath.Count > 0)
                            {
                                continue;
                            }
                            break;
                        }

                        this.targetObj = tileObject;
                        this.isWallOnWay = true;
                        // Cuts the path from the wall tile onward. For example, a 6-point path
                        // with the wall at index 4 keeps points 0 to 3.
                        movePath.RemoveRange(index, movePath.Count - index);
                        // preSearchPos becomes the new end of the path, or the current position
                        // when the wall is on the very first step.
                        if(movePath.Count == 0)
                        {
                            preSearchPos = thisTransform.position;
                        }
                        else
                        {
                            preSearchPos = movePath[movePath.Count - 1];
                        }
                        wallPath.Clear();
                        break;
                    }
                }

            }

            if (SearchDenfendUnit())
            {
                return;
            }
            // A unit chase blocked by a wall turns into a wall attack, and ObserveDefendUnit is
            // polled every 0.1 s from now on.
            if (this.isAttackUnit && isWallOnWay && this.targetObj != null && this.targetObj.IsWall())
            {
                this.isAttackUnit = false;
                //attack wall
                wallPos = this.targetObj.GetCenterTilePos();
                shouldObservedUnit = true;
                InvokeRepeating("ObserveDefendUnit", 0f, 0.1f);
            }

            this.isGetPos = false;
            isJumping = false;

            pathCount = this.movePath.Count;
            if(pathCount > 0)
            {
                // Only the final path point gets the snap offset and the z offset.
                movePath[pathCount - 1] = this.CalculateOffsetZ(movePath[pathCount - 1] + snapOffset);
            }
            else
            {
                // With an empty path the offset is computed from the current position, and nothing
                // is written into the path.
                this.CalculateOffsetZ(thisTransform.position);
            }

            this.SetState(State.RUN, this.spriteDirection);
            this.DisplayTargetCircle();
        }
        else
        {
            // No usable target: wait and search again.
            this.StartCoroutine(this.DelaySearch());
        }
    }
    #endregion
}
