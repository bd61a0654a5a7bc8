/// <summary>
/// Holds a rows-by-columns grid of TileNode objects in one flat array, row-major, so tile (x, y)
/// sits at index x * numColumns + y, with x as the row. The constructor or Clone fills the array.
/// Queries bound-check through IsValid, then read a node's blocked flag and its wall or IsBlock
/// state to decide walkability. Area methods act on a numTiles-by-numTiles square: they set blocked
/// flags or an edge weight on each tile in it.
/// </summary>
public class FloorMap
{
	private int numRows;

	private int numColumns;

	private TileNode[] tiles;

	public FloorMap(int rows, int cols)
	{
		numRows = rows;
		numColumns = cols;
		BuildNodes();
	}

	public int GetNumCols()
	{
		return numColumns;
	}

	public int GetNumRows()
	{
		return numRows;
	}

	public TileNode[] GetNodes()
	{
		return tiles;
	}

	public void BuildNodes()
	{
		tiles = new TileNode[numRows * numColumns];
		for (int i = 0; i < numRows; i++)
		{
			for (int j = 0; j < numColumns; j++)
			{
				// With 4 columns, row 2, column 1 lands at index 9, and that index is also passed
				// to the node.
				tiles[i * numColumns + j] = new TileNode(i, j, i * numColumns + j);
			}
		}
	}

	public void Clone(FloorMap cloneMap)
	{
		TileNode[] nodes = cloneMap.GetNodes();
		numRows = cloneMap.GetNumRows();
		numColumns = cloneMap.GetNumCols();
		// Size is taken from the source, and each node comes from the source's node at the same
		// index through TileNode.Clone.
		tiles = new TileNode[numRows * numColumns];
		for (int i = 0; i < numRows; i++)
		{
			for (int j = 0; j < numColumns; j++)
			{
				tiles[i * numColumns + j] = nodes[i * numColumns + j].Clone();
			}
		}
	}

	public void ReInit(int index)
	{
		tiles[index].ReInit();
	}

	public TileNode GetNode(int x, int y)
	{
		if (!IsValid(x, y))
		{
			return null;
		}
		// Out-of-range coordinates yield null here rather than an exception.
		return tiles[x * numColumns + y];
	}

	public bool IsValid(int x, int y)
	{
		if (x >= 0 && x < numRows && y >= 0 && y < numColumns)
		{
			return true;
		}
		return false;
	}

	public bool IsWalkable(int x, int y, int startX, int startY)
	{
		if (!IsValid(x, y))
		{
			return false;
		}
		// Blocking is checked both ways: the start tile's IsBlock on the target, then the target's
		// IsBlock on the start. The start coordinates get no bounds check.
		return !tiles[x * numColumns + y].blocked && !tiles[startX * numColumns + startY].IsBlock(x, y) && !tiles[x * numColumns + y].IsBlock(startX, startY);
	}

	public bool IsPointWalkable(int x, int y)
	{
		if (!IsValid(x, y))
		{
			return false;
		}
		return !tiles[x * numColumns + y].blocked && !tiles[x * numColumns + y].IsWall();
	}

	public void SetWallArea(int startX, int startY, int numTiles, float weight, bool isUpdate = false)
	{
		for (int i = startX; i < startX + numTiles; i++)
		{
			for (int j = startY; j < startY + numTiles; j++)
			{
				// Here the square must lie inside the grid; only the Mark area methods skip
				// out-of-range tiles.
				tiles[i * numColumns + j].SetEdge(weight, isUpdate);
			}
		}
	}

	public void ResetWallArea(int startX, int startY, int numTiles)
	{
		for (int i = startX; i < startX + numTiles; i++)
		{
			for (int j = startY; j < startY + numTiles; j++)
			{
				tiles[i * numColumns + j].SetEdge(0f, false);
			}
		}
	}

	public void MarkAreaAsBlocked(int startX, int startY, int numTiles)
	{
		for (int i = startX; i < startX + numTiles; i++)
		{
			for (int j = startY; j < startY + numTiles; j++)
			{
				// A square overlapping the grid edge marks only its inside part.
				if (IsValid(i, j))
				{
					tiles[i * numColumns + j].blocked = true;
				}
			}
		}
	}

	public void MarkAreaUnBlocked(int startX, int startY, int numTiles)
	{
		for (int i = startX; i < startX + numTiles; i++)
		{
			for (int j = startY; j < startY + numTiles; j++)
			{
				if (IsValid(i, j))
				{
					tiles[i * numColumns + j].blocked = false;
				}
			}
		}
	}

	public void MarkTileAsBlocked(int x, int y)
	{
		tiles[x * numColumns + y].blocked = true;
	}

	public void MarkPathBlock(int x, int y, int blockedX, int blockedY)
	{
		// Stores the blocked coordinates as a new TileNode carrying this tile's index;
		// MarkPathUnblock clears it back to null.
		tiles[x * numColumns + y].blockedTile = new TileNode(blockedX, blockedY, x * numColumns + y);
	}

	public void MarkPathUnblock(int x, int y)
	{
		if (IsValid(x, y))
		{
			tiles[x * numColumns + y].blockedTile = null;
		}
	}
}
