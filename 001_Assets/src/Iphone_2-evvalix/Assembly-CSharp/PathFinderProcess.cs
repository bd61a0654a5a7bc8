/*
 * Runs a Dijkstra-style search over a FloorMap grid from a unit's start tile, collecting up to
 * three tiles within stand distance of a matching target building. One of them is then picked by
 * weighted chance, and its parent chain becomes world-space move and jump paths for the unit.
 * PrepareData must run first to copy the targets and the unit's search settings. FindPathToTarget
 * then searches and queues DispatchResult on UnityThreadHelper's dispatcher, which hands the
 * result to the unit and calls StopFindingProcess. Loop counters and working values live in
 * fields, so an instance handles one search at a time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PathFinderProcess
{
	/// <summary>
	/// Maximum number of candidate tiles; foundNode is sized to 3 and CalculateTargetNode walks
	/// indices 2 down to 0.
	/// </summary>
	private const int NUM_OBSERVE_NODE = 3;

	private Floor floor;

	private DijkstraFinder manager;

	private FloorMap searchFloorMap;

	private TileNode[] targets;

	private Heap openList;

	/// <summary>
	/// nodeIndex of every node marked visited, so StopFindingProcess can reinitialise just those
	/// nodes rather than the whole map.
	/// </summary>
	private List<int> visitedNode = new List<int>();

	/// <summary>
	/// Reused on every expansion; NodeNeighbours fills all eight slots, leaving null where a step
	/// is not allowed.
	/// </summary>
	private TileNode[] neighbours = new TileNode[8];

	/// <summary>
	/// Candidates in the order they were popped from the heap, so in ascending PathDistance; only
	/// the first numNodeFound entries are valid.
	/// </summary>
	private TileNode[] foundNode;

	private float distanceThroughNeighbour;

	/// <summary>
	/// -1 means no preferred building type; a value equal to WALL_TYPE means walls.
	/// </summary>
	private int preferredTarget = -1;

	private float damagePerSecond = 1f;

	private bool isWallEffect = true;

	private float moveInSecond = 1.5f;

	/// <summary>
	/// Offset between absolute tile coordinates and map node coordinates; it is subtracted before
	/// the search and added back when converting to world positions.
	/// </summary>
	private int START_TILE_X_INDEX;

	private int START_TILE_Y_INDEX;

	private TileNode currentNode;

	private TileNode startTileNode;

	private TileNode neighbourNode;

	private Tile startTile;

	private Vector3 startPos;

	private Vector3 endPos;

	private Vector3 attackPos;

	private TileNode targetTileNode;

	private TileObject buildingScript;

	public bool isProcessing;

	private bool isFlyUnit;

	private bool isIdenticalSearch;

	private bool isWallJustDestroy;

	private bool isWallBreaker;

	private bool IsJumpEffect;

	private int standDistance;

	private int numTargetNode;

	private int numNodeFound;

	/// <summary>
	/// Random roll in 0..100, drawn once per PrepareData and compared against the cumulative
	/// percentages in CalculateTargetNode.
	/// </summary>
	private int nodeChance;

	private bool isWallOnWay;

	private bool isFirstAttackPos;

	private float totalDistance;

	private int targetPercentage;

	private int tmpVar;

	private UnitBaseObject unitScript;

	/// <summary>
	/// Minimum numWallsBlock a wall target needs; it is above 1 only on a unit's first search that
	/// prefers walls.
	/// </summary>
	private int numWallConnected = 1;

	private bool isRemoveFirstPos;

	private int finderIndex;

	private int WALL_TYPE = 1;

	/// <summary>
	/// Cleared by StopWork; DispatchResult then returns at once, so neither the unit nor the
	/// manager hears of the result.
	/// </summary>
	private bool isOn = true;

	private bool isDispatching;

	private float minNodeDistance;

	private float currrentNodeDistance;

	private int minNodeIndex;

	public PathFinderProcess(DijkstraFinder finderManager, Floor aFloor, int numRows, int numCols, int fIndex)
	{
		manager = finderManager;
		finderIndex = fIndex;
		floor = aFloor;
		START_TILE_X_INDEX = floor.GetXFightScreenOffset();
		START_TILE_Y_INDEX = floor.GetYFightScreenOffset();
		foundNode = new TileNode[3];
		// One slot per grid cell, enough for each node to be inserted once.
		openList = new Heap(numRows * numCols);
		isOn = true;
	}

	public void StopWork()
	{
		isOn = false;
	}

	private void StopFindingProcess()
	{
		int count = visitedNode.Count;
		tmpVar = 0;
		while (tmpVar < count)
		{
			// Every node this search marked visited is passed back to the map by index before the
			// list is emptied.
			searchFloorMap.ReInit(visitedNode[tmpVar]);
			tmpVar++;
		}
		visitedNode.Clear();
		isProcessing = false;
		if (manager != null)
		{
			// The manager is told last, after isProcessing has been cleared.
			manager.FinderEndTask(finderIndex);
		}
	}

	private void PrepareFindingProcess()
	{
		numNodeFound = 0;
		// Clears candidates from an earlier search so they cannot be read again.
		Array.Clear(foundNode, 0, 3);
		openList.Clear();
		// startPos comes from SetSearchProperties in PrepareData, so that call must come first.
		startTile = floor.WorldToTile(startPos.x, startPos.z);
	}

	public bool PrepareData(FloorMap map, List<TileNode> targetBuildings, UnitBaseObject aUnitScript, int preferredBuilding, int numWalls)
	{
		if (aUnitScript == null)
		{
			return false;
		}
		isProcessing = true;
		unitScript = aUnitScript;
		isIdenticalSearch = unitScript.IsIdenticalSearch();
		if (isIdenticalSearch)
		{
			// An identical search aims at one tile supplied by the unit; without one the unit is
			// told the search failed, isProcessing stays false and false is returned.
			targetTileNode = unitScript.GetTargetTile(floor, START_TILE_X_INDEX, START_TILE_Y_INDEX);
			if (targetTileNode == null)
			{
				isProcessing = false;
				unitScript.FinishSearch(false, preferredBuilding, Vector3.zero, Vector3.zero, false);
			}
		}
		else
		{
			// The manager maps the requested building to a preferred target, -1 meaning none; a
			// wall request that maps to -1 tells the unit there are no walls.
			preferredTarget = manager.SetPreferredTarget(preferredBuilding);
			if (preferredTarget == WALL_TYPE && unitScript.IsFirstSearch())
			{
				numWallConnected = numWalls;
			}
			else
			{
				numWallConnected = 1;
				if (preferredBuilding == WALL_TYPE && preferredTarget == -1)
				{
					unitScript.SetNoWallInMap();
				}
			}
		}
		if (isProcessing)
		{
			isFirstAttackPos = false;
			isDispatching = false;
			searchFloorMap = map;
			targets = new TileNode[targetBuildings.Count];
			numTargetNode = targetBuildings.Count;
			targetBuildings.CopyTo(targets);
			// The int overload excludes the upper bound, giving 0..100.
			nodeChance = UnityEngine.Random.Range(0, 101);
			unitScript.SetSearchProperties(out isFlyUnit, out isWallEffect, out IsJumpEffect, out isWallJustDestroy, out damagePerSecond, out standDistance, out startPos, out moveInSecond);
			isWallBreaker = unitScript.IsWallBreaker();
		}
		return isProcessing;
	}

	public void FindPathToTarget()
	{
		PrepareFindingProcess();
		// Subtracting the offsets turns absolute tile coordinates into map node coordinates.
		ComputePaths(startTile.xPos - START_TILE_X_INDEX, startTile.yPos - START_TILE_Y_INDEX);
		// The result is not applied inline; DispatchResult runs later through the dispatcher.
		UnityThreadHelper.Dispatcher.Dispatch(delegate
		{
			DispatchResult();
		});
	}

	public void DispatchResult(bool isForce = false)
	{
		// isDispatching makes a repeat call a no-op, so the result and StopFindingProcess run only
		// once per search.
		if (isDispatching || !isOn)
		{
			return;
		}
		isDispatching = true;
		if (unitScript != null && unitScript.gameObject.activeSelf)
		{
			// isForce skips straight to the failure branch even when candidates exist.
			if (numNodeFound > 0 && !isForce)
			{
				// When the nearest candidate is the start tile itself, FindPath builds a
				// single-position path with isSameNode.
				if (startTileNode.IsEqual(foundNode[0]))
				{
					unitScript.SetTarget(FindPath(unitScript, foundNode[0], unitScript.movePath, unitScript.wallPath, true));
				}
				else
				{
					// The sum of candidate distances weights the random choice below.
					totalDistance = 0f;
					tmpVar = 0;
					while (tmpVar < numNodeFound)
					{
						totalDistance += foundNode[tmpVar].PathDistance;
						tmpVar++;
					}
					CalculateTargetNode(totalDistance, foundNode, unitScript);
				}
			}
			else
			{
				unitScript.SetTarget(null);
				unitScript.FinishSearch(false, preferredTarget, Vector3.zero, Vector3.zero, false);
			}
		}
		StopFindingProcess();
	}

	public void CalculateTargetNode(float totalDistance, TileNode[] possibleNode, UnitBaseObject unitScript)
	{
		targetPercentage = 0;
		// Walks from the farthest candidate, adding (total - d) * 50 / total to a running
		// percentage; index 0 always reaches 100, so a pick is guaranteed. With distances 2, 4, 6
		// (total 12), slot 2 adds 25 and slot 1 adds 33 for 58, so rolls 0..25 pick slot 2, 26..58
		// slot 1, and the rest slot 0.
		for (tmpVar = 2; tmpVar >= 0; tmpVar--)
		{
			if (possibleNode[tmpVar] == null)
			{
				continue;
			}
			if (tmpVar > 0)
			{
				targetPercentage += (int)((totalDistance - possibleNode[tmpVar].PathDistance) * 50f / totalDistance);
			}
			else
			{
				targetPercentage = 100;
			}
			if (nodeChance <= targetPercentage)
			{
				unitScript.SetTarget(FindPath(unitScript, possibleNode[tmpVar], unitScript.movePath, unitScript.wallPath));
				break;
			}
		}
	}

	public float TilesDistance(float xDiffer, float yDiffer)
	{
		return Mathf.Sqrt(xDiffer * xDiffer + yDiffer * yDiffer);
	}

	public TileObject FindPath(UnitBaseObject unitScript, TileNode targetNode, List<Vector3> movePath, List<Vector3> jumpPath, bool isSameNode = false)
	{
		// A wall counts as on the way when the path cost beats the straight tile distance by more
		// than 0.6, e.g. straight 5 against cost 5.7.
		isWallOnWay = targetNode.PathDistance > TilesDistance(startTileNode.xPos - targetNode.xPos, startTileNode.yPos - targetNode.yPos) + 0.6f;
		movePath.Clear();
		jumpPath.Clear();
		if (isIdenticalSearch)
		{
			// Buildings are looked up with coordinates less DROP_EXTEND_AREA, using the tile
			// itself for identical searches and otherwise the target chosen by targetIndex.
			buildingScript = TileMap.GetBuilding(targetNode.xPos - Floor.DROP_EXTEND_AREA, targetNode.yPos - Floor.DROP_EXTEND_AREA);
		}
		else
		{
			buildingScript = TileMap.GetBuilding(targets[targetNode.targetIndex].xPos - Floor.DROP_EXTEND_AREA, targets[targetNode.targetIndex].yPos - Floor.DROP_EXTEND_AREA);
		}
		endPos = floor.TileToWorld(targetNode.xPos + START_TILE_X_INDEX, targetNode.yPos + START_TILE_Y_INDEX);
		isRemoveFirstPos = false;
		// Follows parents from the target back to the start, so both lists are built target-first
		// and reversed further down.
		while (targetNode != null)
		{
			if (manager.IsFightScreen())
			{
				movePath.Add(floor.TileToWorld(targetNode.xPos + START_TILE_X_INDEX, targetNode.yPos + START_TILE_Y_INDEX));
			}
			else
			{
				movePath.Add(floor.TileToWorld(targetNode.xPos + START_TILE_X_INDEX, targetNode.yPos + START_TILE_Y_INDEX) + TileMap.GetBuildingOffset(targetNode.xPos - Floor.DROP_EXTEND_AREA, targetNode.yPos - Floor.DROP_EXTEND_AREA));
			}
			if (targetNode.IsWall())
			{
				// A start tile that is a wall keeps its own position instead of being replaced by
				// startPos.
				if (targetNode.parent == null && startTileNode.IsEqual(targetNode))
				{
					isRemoveFirstPos = true;
				}
				jumpPath.Add(floor.TileToWorld(targetNode.xPos + START_TILE_X_INDEX, targetNode.yPos + START_TILE_Y_INDEX));
			}
			if (isSameNode)
			{
				break;
			}
			targetNode = targetNode.parent;
		}
		// Before reversal the first entry is the target tile's position, used as the attack
		// position.
		attackPos = movePath[0];
		if (!isRemoveFirstPos)
		{
			// The last entry, the start tile, becomes the unit's exact startPos.
			movePath[movePath.Count - 1] = startPos;
		}
		// FinishSearch runs while the unit's lists are still in target-first order.
		unitScript.FinishSearch(isWallOnWay, preferredTarget, endPos, attackPos, true);
		movePath.Reverse();
		jumpPath.Reverse();
		// Identical searches are never passed to RememberPath.
		if (!isIdenticalSearch && unitScript.ShouldRememberPath())
		{
			manager.RememberPath(unitScript.unitType, startPos, endPos, attackPos, movePath, jumpPath, isWallOnWay, isWallEffect, preferredTarget, buildingScript);
		}
		return buildingScript;
	}

	public void ComputePaths(int startX, int startY)
	{
		// A null start node skips the search, leaving numNodeFound at 0 so DispatchResult reports
		// failure.
		currentNode = (startTileNode = searchFloorMap.GetNode(startX, startY));
		if (currentNode != null)
		{
			openList.Insert(currentNode);
			// visited marks a node that has a distance and sits in, or has left, the heap; closed
			// marks one popped with a final distance.
			currentNode.visited = true;
			visitedNode.Add(currentNode.nodeIndex);
			while (!openList.IsEmpty())
			{
				currentNode = openList.Pop();
				currentNode.closed = true;
				// IsTargetNode runs first and records a candidate as a side effect. The search
				// stops once one is found for an identical or wall-preferring search, or once 3 or
				// all targets have been found.
				if (IsTargetNode(currentNode) && ((isIdenticalSearch && numNodeFound > 0) || numNodeFound == 3 || numNodeFound == numTargetNode || (preferredTarget == WALL_TYPE && numNodeFound > 0)))
				{
					return;
				}
				NodeNeighbours(currentNode, neighbours);
				tmpVar = 0;
				while (tmpVar < 8)
				{
					neighbourNode = neighbours[tmpVar];
					if (neighbourNode != null && !neighbourNode.closed)
					{
						distanceThroughNeighbour = currentNode.PathDistance + neighbourNode.DistanceTo(currentNode, damagePerSecond, isWallEffect, IsJumpEffect, isWallJustDestroy, isWallBreaker, moveInSecond);
						// Relaxation: a new node gets its distance and enters the heap; an open
						// node with a shorter route has its key lowered, which also stores the
						// distance. The parent changes in both cases.
						if (!neighbourNode.visited || distanceThroughNeighbour < neighbourNode.PathDistance)
						{
							neighbourNode.parent = currentNode;
							if (neighbourNode.visited)
							{
								openList.HeapIncreaseDecreaseKey(neighbourNode, distanceThroughNeighbour);
							}
							else
							{
								visitedNode.Add(neighbourNode.nodeIndex);
								neighbourNode.visited = true;
								neighbourNode.SetPathDistance(distanceThroughNeighbour);
								openList.Insert(neighbourNode);
							}
						}
					}
					tmpVar++;
				}
			}
		}
	}

	private void NodeNeighbours(TileNode currentNode, TileNode[] neighbours)
	{
		// Flying units accept any valid cell; others need IsWalkable from the current cell. Slots
		// run from (0,+1) at 0 through (+1,+1), (+1,0), (+1,-1), (0,-1), (-1,-1), (-1,0) to
		// (-1,+1) at 7.
		if ((isFlyUnit && searchFloorMap.IsValid(currentNode.xPos + 1, currentNode.yPos + 1)) || searchFloorMap.IsWalkable(currentNode.xPos + 1, currentNode.yPos + 1, currentNode.xPos, currentNode.yPos))
		{
			neighbours[1] = searchFloorMap.GetNode(currentNode.xPos + 1, currentNode.yPos + 1);
		}
		else
		{
			neighbours[1] = null;
		}
		if ((isFlyUnit && searchFloorMap.IsValid(currentNode.xPos + 1, currentNode.yPos - 1)) || searchFloorMap.IsWalkable(currentNode.xPos + 1, currentNode.yPos - 1, currentNode.xPos, currentNode.yPos))
		{
			neighbours[3] = searchFloorMap.GetNode(currentNode.xPos + 1, currentNode.yPos - 1);
		}
		else
		{
			neighbours[3] = null;
		}
		if ((isFlyUnit && searchFloorMap.IsValid(currentNode.xPos - 1, currentNode.yPos - 1)) || searchFloorMap.IsWalkable(currentNode.xPos - 1, currentNode.yPos - 1, currentNode.xPos, currentNode.yPos))
		{
			neighbours[5] = searchFloorMap.GetNode(currentNode.xPos - 1, currentNode.yPos - 1);
		}
		else
		{
			neighbours[5] = null;
		}
		if ((isFlyUnit && searchFloorMap.IsValid(currentNode.xPos - 1, currentNode.yPos + 1)) || searchFloorMap.IsWalkable(currentNode.xPos - 1, currentNode.yPos + 1, currentNode.xPos, currentNode.yPos))
		{
			neighbours[7] = searchFloorMap.GetNode(currentNode.xPos - 1, currentNode.yPos + 1);
		}
		else
		{
			neighbours[7] = null;
		}
		if ((isFlyUnit && searchFloorMap.IsValid(currentNode.xPos, currentNode.yPos + 1)) || searchFloorMap.IsWalkable(currentNode.xPos, currentNode.yPos + 1, currentNode.xPos, currentNode.yPos))
		{
			neighbours[0] = searchFloorMap.GetNode(currentNode.xPos, currentNode.yPos + 1);
		}
		else
		{
			neighbours[0] = null;
		}
		if ((isFlyUnit && searchFloorMap.IsValid(currentNode.xPos + 1, currentNode.yPos)) || searchFloorMap.IsWalkable(currentNode.xPos + 1, currentNode.yPos, currentNode.xPos, currentNode.yPos))
		{
			neighbours[2] = searchFloorMap.GetNode(currentNode.xPos + 1, currentNode.yPos);
		}
		else
		{
			neighbours[2] = null;
		}
		if ((isFlyUnit && searchFloorMap.IsValid(currentNode.xPos, currentNode.yPos - 1)) || searchFloorMap.IsWalkable(currentNode.xPos, currentNode.yPos - 1, currentNode.xPos, currentNode.yPos))
		{
			neighbours[4] = searchFloorMap.GetNode(currentNode.xPos, currentNode.yPos - 1);
		}
		else
		{
			neighbours[4] = null;
		}
		if ((isFlyUnit && searchFloorMap.IsValid(currentNode.xPos - 1, currentNode.yPos)) || searchFloorMap.IsWalkable(currentNode.xPos - 1, currentNode.yPos, currentNode.xPos, currentNode.yPos))
		{
			neighbours[6] = searchFloorMap.GetNode(currentNode.xPos - 1, currentNode.yPos);
		}
		else
		{
			neighbours[6] = null;
		}
	}

	private bool IsTargetNode(TileNode node)
	{
		// targeted stops a tile from counting twice as a candidate.
		if (!node.targeted)
		{
			if (isIdenticalSearch)
			{
				if (node.xPos == targetTileNode.xPos && node.yPos == targetTileNode.yPos)
				{
					node.targeted = true;
					foundNode[numNodeFound] = node;
					numNodeFound++;
					return true;
				}
			}
			else
			{
				// Finds the nearest matching target within stand distance; a distance of 0 doubles
				// as "none yet".
				minNodeDistance = 0f;
				minNodeIndex = -1;
				tmpVar = 0;
				while (tmpVar < numTargetNode)
				{
					// Wall tiles qualify only when isWallEffect is set.
					if (IsCorrectNodePriority(targets[tmpVar].buildingType, targets[tmpVar].numWallsBlock) && IsCorrectNodePos(node.xPos - targets[tmpVar].xPos, node.yPos - targets[tmpVar].yPos) && (isWallEffect || !node.IsWall()))
					{
						currrentNodeDistance = GetNodeDistance(node.xPos - targets[tmpVar].xPos, node.yPos - targets[tmpVar].yPos);
						if (minNodeDistance == 0f || minNodeDistance > currrentNodeDistance)
						{
							minNodeDistance = currrentNodeDistance;
							minNodeIndex = tmpVar;
						}
					}
					tmpVar++;
				}
				if (minNodeIndex >= 0)
				{
					node.targeted = true;
					node.targetIndex = minNodeIndex;
					foundNode[numNodeFound] = node;
					numNodeFound++;
					return true;
				}
			}
		}
		return false;
	}

	private bool IsCorrectNodePriority(int buildingType, int wallsConnected)
	{
		// With walls preferred, walls blocked by fewer than numWallConnected are rejected.
		if (preferredTarget == WALL_TYPE && numWallConnected > wallsConnected)
		{
			return false;
		}
		// With no preference any non-wall building matches; otherwise only the exact type.
		return (preferredTarget == -1 && buildingType != WALL_TYPE) || buildingType == preferredTarget;
	}

	public bool IsCorrectNodePos(int xDistance, int yDistance)
	{
		// A square, not a circle: standDistance 1 accepts the 3x3 block around the target,
		// diagonals included.
		if (Mathf.Abs(xDistance) <= standDistance && Mathf.Abs(yDistance) <= standDistance)
		{
			return true;
		}
		return false;
	}

	public float GetNodeDistance(int xDistance, int yDistance)
	{
		return Mathf.Sqrt(Mathf.Pow(xDistance, 2f) + Mathf.Pow(yDistance, 2f));
	}
}
