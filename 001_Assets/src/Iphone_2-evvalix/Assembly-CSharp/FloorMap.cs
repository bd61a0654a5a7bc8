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
				tiles[i * numRows + j] = new TileNode(i, j, i * numRows + j);
			}
		}
	}

	public void Clone(FloorMap cloneMap)
	{
		TileNode[] nodes = cloneMap.GetNodes();
		numRows = cloneMap.GetNumRows();
		numColumns = cloneMap.GetNumCols();
		tiles = new TileNode[numRows * numColumns];
		for (int i = 0; i < numRows; i++)
		{
			for (int j = 0; j < numColumns; j++)
			{
				tiles[i * numRows + j] = nodes[i * numRows + j].Clone();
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
		return tiles[x * numRows + y];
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
		return !tiles[x * numRows + y].blocked && !tiles[startX * numRows + startY].IsBlock(x, y) && !tiles[x * numRows + y].IsBlock(startX, startY);
	}

	public bool IsPointWalkable(int x, int y)
	{
		if (!IsValid(x, y))
		{
			return false;
		}
		return !tiles[x * numRows + y].blocked && !tiles[x * numRows + y].IsWall();
	}

	public void SetWallArea(int startX, int startY, int numTiles, float weight, bool isUpdate = false)
	{
		for (int i = startX; i < startX + numTiles; i++)
		{
			for (int j = startY; j < startY + numTiles; j++)
			{
				tiles[i * numRows + j].SetEdge(weight, isUpdate);
			}
		}
	}

	public void ResetWallArea(int startX, int startY, int numTiles)
	{
		for (int i = startX; i < startX + numTiles; i++)
		{
			for (int j = startY; j < startY + numTiles; j++)
			{
				tiles[i * numRows + j].SetEdge(0f, false);
			}
		}
	}

	public void MarkAreaAsBlocked(int startX, int startY, int numTiles)
	{
		for (int i = startX; i < startX + numTiles; i++)
		{
			for (int j = startY; j < startY + numTiles; j++)
			{
				if (IsValid(i, j))
				{
					tiles[i * numRows + j].blocked = true;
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
					tiles[i * numRows + j].blocked = false;
				}
			}
		}
	}

	public void MarkTileAsBlocked(int x, int y)
	{
		tiles[x * numRows + y].blocked = true;
	}

	public void MarkPathBlock(int x, int y, int blockedX, int blockedY)
	{
		tiles[x * numRows + y].blockedTile = new TileNode(blockedX, blockedY, x * numRows + y);
	}

	public void MarkPathUnblock(int x, int y)
	{
		if (IsValid(x, y))
		{
			tiles[x * numRows + y].blockedTile = null;
		}
	}
}
