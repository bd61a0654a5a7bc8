// One node of a FloorMap for the Dijkstra path search: its position, search state, wall weight and blocked diagonal, or, as a target, the building it stands for.
using UnityEngine;

public class TileNode
{
	private const float DIAGONAL_DISTANCE = 1.41421356f;

	public int xPos;
	public int yPos;
	public int nodeIndex;

	// search state
	public bool visited;
	public bool closed;
	public TileNode parent;
	public bool targeted;
	public int targetIndex = -1;
	private float pathDistance;

	// map state
	public bool blocked;
	public TileNode blockedTile;
	private float edgeWeight;

	// target data: the building's group type, its object index and the number of walls joined to it
	public int buildingType = -1;
	public int buildingIndex = -1;
	public int numWallsBlock = 1;

	public float PathDistance
	{
		get
		{
			return pathDistance;
		}
	}

	public TileNode(int x, int y, int index)
	{
		xPos = x;
		yPos = y;
		nodeIndex = index;
	}

	public TileNode(int x, int y, int aBuildingType, int aBuildingIndex)
		: this(x, y, aBuildingType, aBuildingIndex, 1)
	{
	}

	public TileNode(int x, int y, int aBuildingType, int aBuildingIndex, int aNumWallsBlock)
	{
		xPos = x;
		yPos = y;
		nodeIndex = -1;
		buildingType = aBuildingType;
		buildingIndex = aBuildingIndex;
		numWallsBlock = aNumWallsBlock;
	}

	public void SetPathDistance(float distance)
	{
		pathDistance = distance;
	}

	// Clears the search state, keeping the map state.
	public void ReInit()
	{
		visited = false;
		closed = false;
		parent = null;
		targeted = false;
		targetIndex = -1;
		pathDistance = 0f;
	}

	public TileNode Clone()
	{
		TileNode node = new TileNode(xPos, yPos, nodeIndex);
		node.blocked = blocked;
		node.blockedTile = (blockedTile != null) ? new TileNode(blockedTile.xPos, blockedTile.yPos, blockedTile.nodeIndex) : null;
		node.edgeWeight = edgeWeight;
		node.buildingType = buildingType;
		node.buildingIndex = buildingIndex;
		node.numWallsBlock = numWallsBlock;
		return node;
	}

	public bool IsEqual(TileNode another)
	{
		return another != null && xPos == another.xPos && yPos == another.yPos;
	}

	// A wall lies on this tile: its weight is the wall's remaining strength.
	public bool IsWall()
	{
		return edgeWeight > 0f;
	}

	// The step from this tile to (x, y) is cut (a diagonal squeezed between two buildings).
	public bool IsBlock(int x, int y)
	{
		return blockedTile != null && blockedTile.xPos == x && blockedTile.yPos == y;
	}

	public void SetEdge(float weight, bool isUpdate)
	{
		if (isUpdate && !IsWall())
		{
			return;
		}
		edgeWeight = weight;
	}

	public bool IsDestroy(int aBuildingIndex)
	{
		return buildingIndex == aBuildingIndex;
	}

	public void UpdateWallBlock(int aBuildingIndex, int newWallsConnected)
	{
		if (buildingIndex == aBuildingIndex)
		{
			numWallsBlock = newWallsConnected;
		}
	}

	// Cost of stepping from the given neighbour onto this tile: one per straight step, the diagonal for a diagonal one,
	// and on a wall the distance the unit could have walked while breaking it, unless walls do not stop it.
	public float DistanceTo(TileNode from, float damagePerSecond, bool isWallEffect, bool isJumpEffect, bool isWallJustDestroy, bool isWallBreaker, float moveInSecond)
	{
		float distance = (from.xPos != xPos && from.yPos != yPos) ? DIAGONAL_DISTANCE : 1f;
		if (!IsWall() || !isWallEffect || isJumpEffect)
		{
			return distance;
		}
		if (isWallBreaker)
		{
			return distance;
		}
		float breakTime = edgeWeight / Mathf.Max(damagePerSecond, 0.01f);
		if (isWallJustDestroy)
		{
			// a wall has just fallen: the unit prefers the opening to breaking another one
			breakTime *= 2f;
		}
		return distance + breakTime * moveInSecond;
	}
}
