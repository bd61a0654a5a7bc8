/*
 * A ranged soldier picks a target, walks a path that stops short of it by its stand distance, and
 * stops at a wall when the path runs into one. SetTarget handles the wall check, may hand off to a
 * defender search, snaps the last waypoint, then either arrives or starts running. GetTargetTile
 * and GetStandDistance give the goal tile and standoff, linked through isSearchNearByTile.
 */
using UnityEngine;

public class SoldierShooting : Soldier
{
	/// <summary>
	/// Set when GetTargetTile has already pulled the goal back by the stand distance;
	/// GetStandDistance clears it and returns 0 once, so the distance is not applied twice.
	/// </summary>
	private bool isSearchNearByTile = false;

	public override void SetTarget(TileObject tileObject)
	{
		if (IsDie() || isSpawnUnit)
			return;
		
		// A pending wall search restores the earlier final target instead of taking the new tile.
		if (isWallSearchOldTarget)
		{
			isWallSearchOldTarget = false;
			targetObj = finalTargetObj;
		}
		else
		{
			targetObj = tileObject;
			finalTargetObj = tileObject;
		}
		
		pathCount = movePath.Count;
		if ((targetObj != null && targetObj.IsExist()) || (pathCount > 0 && isAttackUnit))
		{
			if (wallPath.Count > 0 && IsWallEffect())
			{
				// Scans the path for the head of wallPath; a head with no building is dropped and
				// the next wall tile is checked against later path entries only.
				for (int i = 0; i < pathCount; i ++)
				{
					if (movePath[i] == wallPath[0])
					{
						tileObject = TileMap.GetBuilding(wallPath[0]);
						if (tileObject == null)
						{
							wallPath.RemoveAt(0);
							if (wallPath.Count > 0) 
								continue;
							else
								break;
						}
						else
						{
							targetObj = tileObject;
							if (isAttackUnit)
							{
								isAttackUnit = false;
								wallPos = targetObj.GetCenterTilePos();
								shouldObservedUnit = true;
								InvokeRepeating("ObserveDefendUnit", 0, 0.1f);
							}
							// Cuts the path before the wall tile, e.g. ten tiles with the wall at
							// index 6 keep tiles 0 to 5.
							movePath.RemoveRange(i, movePath.Count - i);
							StandDistanceToTarget();
							
							if (movePath.Count == 0)
								preSearchPos = thisTransform.position;
							else
								preSearchPos = movePath[movePath.Count - 1];
							
							wallPath.Clear();
							break;
						}
					}
				}
			}
			
			if (!shouldObservedUnit && SearchDenfendUnit())
				return;
				
			isGetPos = false;
			isJumping = false;
			
			pathCount = movePath.Count;
			if (pathCount > 0)
				movePath[pathCount - 1] = CalculateOffsetZ(movePath[pathCount - 1] + snapOffset);
			else
				CalculateOffsetZ(thisTransform.position);
			
			DisplayTargetCircle();
			
			if (pathCount == 0)
			{
				ReachDestination();
				return;
			}

			UpdateMoveDirection(movePath[0]);
			SetState(UnitBaseObject.State.RUN, spriteDirection);
		}
		else
			StartCoroutine(DelaySearch());
	}

	private void StandDistanceToTarget()
	{
		if(isJumpAtTimeSearching)
			return;
		
		// Removes ceil(standDistance)-1 tiles, e.g. 2.5 removes two, stopping early if the path
		// empties.
		for (int i = 1; i < standDistance; i += 1)
		{
			if (movePath.Count == 0)
				break;
			
			movePath.RemoveAt(movePath.Count - 1);
		}
	}

	public override int GetStandDistance()
	{
		if (isSearchNearByTile)
		{
			isSearchNearByTile = false;
			return 0;
		}

		// Matches the trimming in StandDistanceToTarget, e.g. 2.5 gives 2.
		return (int)Mathf.Ceil(standDistance) - 1;
	}

	public override bool IsShootingUnit()
	{
		return true;
	}

	public override TileNode GetTargetTile(Floor floor, int offsetX, int offsetY)
	{
		if (isWallSearchOldTarget)
		{
			tmpTile = floor.WorldToTile(pointPos.x, pointPos.z);
			return new TileNode(tmpTile.xPos - offsetX, tmpTile.yPos - offsetY, 0, -1, 1);
		}

		if (isAttackUnit)
		{
			if (opponentUnit == null || opponentUnit.IsDie())
			{
				isAttackUnit = false;
				StartCoroutine(DelaySearch());
				return null;
			}
		}

		opponentPreviousPos = opponentUnit.GetCurrentPos();
		pointPos = opponentPreviousPos;
		
		tmpTile = floor.WorldToTile(pointPos.x, pointPos.z);
		if (!pathFinder.IsTileWalkable(tmpTile))
		{
			isSearchNearByTile = true;
			Tile tile = floor.WorldToTile(thisTransform.position.x, thisTransform.position.z);
			int distance = (int)Mathf.Ceil(standDistance) - 1;
			Tile target;

			// Steps back from the blocked tile toward the soldier on each differing axis, e.g.
			// soldier (2,2), opponent (8,5), distance 2 gives (6,3).
			if (tile.xPos == tmpTile.xPos)
				target = new Tile(tile.xPos, tmpTile.yPos > tile.yPos ? tmpTile.yPos - distance : tmpTile.yPos + distance);
			else if(tile.yPos == tmpTile.yPos)
				target = new Tile(tmpTile.xPos > tile.xPos ? tmpTile.xPos - distance : tmpTile.xPos + distance,  tile.yPos);
			else
				target = new Tile(tmpTile.xPos > tile.xPos ? tmpTile.xPos - distance : tmpTile.xPos + distance, 
				                        tmpTile.yPos > tile.yPos ? tmpTile.yPos - distance : tmpTile.yPos + distance);

			return new TileNode(target.xPos - offsetX, target.yPos - offsetY, 0, -1, 1);
		}
		
		return new TileNode(tmpTile.xPos - offsetX, tmpTile.yPos - offsetY, 0, -1, 1);
	}
}
