/*
 * Tracks walls placed on a fixed 1600-cell tile grid and keeps each wall's connector image in step
 * with its neighbours. The static `references` array stores one number per cell, and
 * `indexReferences` maps each cell to a slot in the `walls` list. Placing, removing or moving a
 * wall updates its own cell and scales the values of the walls below and to its left, then
 * refreshes their images. A move is done by calling `StartMoving` or `StartMovingByRows` to lift
 * the wall, then `Move` or `StopMovingByRows` to settle it at its new start tile. `Load` or
 * `Reset` must run before any lookup so that both arrays hold 1600 entries.
 */
using System.Collections.Generic;
using Boomlagoon.JSON;
using UnityEngine;

public class WallManager
{
	private const string WALL_REFERENCES_FILE = "walls";

	/// <summary>
	/// Connector value per cell; 0 means no wall. A wall stores 1, doubled if a wall sits above it
	/// and quadrupled if one sits to its right, so the values are 1, 2, 4 or 8. A wall with both
	/// neighbours gets 1*2*4 = 8. `Load` rejects any value above 8.
	/// </summary>
	public static JSONArray references = new JSONArray();

	/// <summary>
	/// Maps a cell index to a slot in `walls`, or -1 when no wall is registered there.
	/// </summary>
	private static List<int> indexReferences = new List<int>();

	/// <summary>
	/// Slots are set to null on removal rather than taken out, so every other wall's `listIndex`
	/// stays valid.
	/// </summary>
	private static List<Wall> walls = new List<Wall>();

	/// <summary>
	/// Parallel to `walls`: the tile each wall was last settled on, which `Move` compares against
	/// the wall's current `startTile`.
	/// </summary>
	private static List<Tile> originalStartTiles = new List<Tile>();

	public static List<Wall> Walls => walls;

	/// <summary>
	/// Appends 1600 zeros to `references` only when its length isn't exactly 1600, but always
	/// appends 1600 -1 entries to `indexReferences`. After a rejected load, the empty array
	/// therefore becomes 1600 zeros.
	/// </summary>
	public static void Init()
	{
		if (references.Length != 1600)
		{
			for (int i = 0; i < 1600; i++)
			{
				references.Add(0.0);
				indexReferences.Add(-1);
			}
		}
		else
		{
			for (int j = 0; j < 1600; j++)
			{
				indexReferences.Add(-1);
			}
		}
	}

	/// <summary>
	/// Returns null for tiles outside the floor, unregistered cells and slots already nulled by
	/// `ResetWallValue`.
	/// </summary>
	public static Wall GetWall(Tile tile)
	{
		if (!Floor.Instance.IsValidTile(tile))
		{
			return null;
		}
		int tileIndex = GetTileIndex(tile);
		if (tileIndex != -1 && indexReferences[tileIndex] != -1 && walls[indexReferences[tileIndex]] != null)
		{
			return walls[indexReferences[tileIndex]];
		}
		return null;
	}

	public static bool HasWallAt(Tile tile)
	{
		if (!Floor.Instance.IsValidTile(tile))
		{
			return false;
		}
		int tileIndex = GetTileIndex(tile);
		if (tileIndex != -1 && indexReferences[tileIndex] != -1 && walls[indexReferences[tileIndex]] != null)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Redraws the neighbours below and to the left as though this wall were gone, dividing their
	/// values by 2 and 4 for display only. The stored values are left unchanged, so `Move` can
	/// still undo them from the original tile. The wall itself is drawn as the stand-alone
	/// connector 1.
	/// </summary>
	public static void StartMoving(Wall wall)
	{
		int listIndex = wall.listIndex;
		if (listIndex != -1)
		{
			Tile startTile = wall.startTile;
			if (HasDownWall(startTile))
			{
				int downTileIndex = GetDownTileIndex(startTile);
				int num = indexReferences[downTileIndex];
				walls[num].UpdateWallImage((int)(references[downTileIndex].Number / 2.0));
			}
			if (HasLeftWall(startTile))
			{
				int leftTileIndex = GetLeftTileIndex(startTile);
				int num2 = indexReferences[leftTileIndex];
				walls[num2].UpdateWallImage((int)(references[leftTileIndex].Number / 4.0));
			}
			walls[listIndex].UpdateWallImage(1);
		}
	}

	/// <summary>
	/// Lifts a wall out of the grid during a row move. When `shouldUpdateOthers` is set, the
	/// neighbours' stored values are really divided and the wall's cell is cleared, so walls moving
	/// together don't count each other.
	/// </summary>
	public static void StartMovingByRows(Wall wall, int connectorNumber, bool shouldUpdateOthers, bool shouldUpdateDownWalls, bool shouldUpdateLeftWalls)
	{
		int listIndex = wall.listIndex;
		if (listIndex == -1)
		{
			return;
		}
		Tile startTile = wall.startTile;
		if (shouldUpdateOthers)
		{
			if (shouldUpdateDownWalls && HasDownWall(startTile))
			{
				int downTileIndex = GetDownTileIndex(startTile);
				int num = indexReferences[downTileIndex];
				references[downTileIndex].Number /= 2.0;
				walls[num].UpdateWallImage((int)references[downTileIndex].Number);
			}
			if (shouldUpdateLeftWalls && HasLeftWall(startTile))
			{
				int leftTileIndex = GetLeftTileIndex(startTile);
				int num2 = indexReferences[leftTileIndex];
				references[leftTileIndex].Number /= 4.0;
				walls[num2].UpdateWallImage((int)references[leftTileIndex].Number);
			}
		}
		walls[listIndex].UpdateWallImage(connectorNumber);
		if (shouldUpdateOthers)
		{
			int tileIndex = GetTileIndex(startTile);
			// Clearing the cell here means `HasDownWall` and `HasLeftWall` of neighbours stop
			// seeing this wall until `StopMovingByRows` writes it back.
			references[tileIndex].Number = 0.0;
			indexReferences[tileIndex] = -1;
		}
	}

	/// <summary>
	/// Zeroes both the current and the original cell values without touching neighbours or
	/// `indexReferences`.
	/// </summary>
	public static void ResetReferenceIndexes(Wall wall)
	{
		int listIndex = wall.listIndex;
		if (listIndex != -1)
		{
			Tile tile = originalStartTiles[listIndex];
			int tileIndex = GetTileIndex(wall.startTile);
			references[tileIndex].Number = 0.0;
			int tileIndex2 = GetTileIndex(tile);
			references[tileIndex2].Number = 0.0;
		}
	}

	/// <summary>
	/// Settles a wall at its current `startTile`: it recomputes the wall's own value from the up
	/// and right neighbours and records the tile as its new original.
	/// </summary>
	public static void StopMovingByRows(Wall wall, bool isUpgradingRow = false)
	{
		int listIndex = wall.listIndex;
		if (listIndex == -1)
		{
			return;
		}
		Tile startTile = wall.startTile;
		int num = 1;
		if (HasUpWall(startTile))
		{
			num *= 2;
		}
		if (HasRightWall(startTile))
		{
			num *= 4;
		}
		references[GetTileIndex(startTile)].Number = num;
		originalStartTiles[listIndex].Copy(startTile);
		walls[listIndex].UpdateWallImage(num);
		// While a row is being upgraded, neighbours are not rescaled and the cell-to-slot mapping
		// is not written.
		if (isUpgradingRow)
		{
			return;
		}
		if (HasDownWall(startTile))
		{
			int downTileIndex = GetDownTileIndex(startTile);
			references[downTileIndex].Number *= 2.0;
			int num2 = indexReferences[downTileIndex];
			walls[num2].UpdateWallImage((int)references[downTileIndex].Number);
		}
		if (HasLeftWall(startTile))
		{
			int leftTileIndex = GetLeftTileIndex(startTile);
			references[leftTileIndex].Number *= 4.0;
			int num3 = indexReferences[leftTileIndex];
			walls[num3].UpdateWallImage((int)references[leftTileIndex].Number);
		}
		// The mapping is written last so the neighbour lookups above see the grid without this
		// wall's own slot entry.
		indexReferences[GetTileIndex(startTile)] = listIndex;
	}

	/// <summary>
	/// Compares the settled tile with `startTile`. If they differ, it undoes the neighbour factors
	/// at the old cell, clears it, and applies the factors at the new cell. If they are equal, it
	/// only redraws the wall and its neighbours from the stored values, which restores the images
	/// `StartMoving` changed.
	/// </summary>
	public static void Move(Wall wall)
	{
		int listIndex = wall.listIndex;
		if (listIndex == -1)
		{
			return;
		}
		Tile tile = originalStartTiles[listIndex];
		Tile startTile = wall.startTile;
		// The slot number read from the old cell is carried over to the new cell, so the wall
		// keeps its place in `walls`.
		if (!tile.IsEqual(startTile))
		{
			if (HasDownWall(tile))
			{
				int downTileIndex = GetDownTileIndex(tile);
				int num = indexReferences[downTileIndex];
				references[downTileIndex].Number /= 2.0;
				walls[num].UpdateWallImage((int)references[downTileIndex].Number);
			}
			if (HasLeftWall(tile))
			{
				int leftTileIndex = GetLeftTileIndex(tile);
				int num2 = indexReferences[leftTileIndex];
				references[leftTileIndex].Number /= 4.0;
				walls[num2].UpdateWallImage((int)references[leftTileIndex].Number);
			}
			int tileIndex = GetTileIndex(tile);
			references[tileIndex].Number = 0.0;
			int num3 = indexReferences[tileIndex];
			indexReferences[tileIndex] = -1;
			int num4 = 1;
			if (HasUpWall(startTile))
			{
				num4 *= 2;
			}
			if (HasRightWall(startTile))
			{
				num4 *= 4;
			}
			references[GetTileIndex(startTile)].Number = num4;
			originalStartTiles[listIndex].Copy(startTile);
			walls[listIndex].UpdateWallImage(num4);
			if (HasDownWall(startTile))
			{
				int downTileIndex2 = GetDownTileIndex(startTile);
				references[downTileIndex2].Number *= 2.0;
				int num5 = indexReferences[downTileIndex2];
				walls[num5].UpdateWallImage((int)references[downTileIndex2].Number);
			}
			if (HasLeftWall(startTile))
			{
				int leftTileIndex2 = GetLeftTileIndex(startTile);
				references[leftTileIndex2].Number *= 4.0;
				int num6 = indexReferences[leftTileIndex2];
				walls[num6].UpdateWallImage((int)references[leftTileIndex2].Number);
			}
			indexReferences[GetTileIndex(startTile)] = num3;
			return;
		}
		if (HasDownWall(startTile))
		{
			int downTileIndex3 = GetDownTileIndex(startTile);
			int num7 = indexReferences[downTileIndex3];
			walls[num7].UpdateWallImage((int)references[downTileIndex3].Number);
		}
		if (HasLeftWall(startTile))
		{
			int leftTileIndex3 = GetLeftTileIndex(startTile);
			int num8 = indexReferences[leftTileIndex3];
			walls[num8].UpdateWallImage((int)references[leftTileIndex3].Number);
		}
		if (HasUpWall(startTile) || HasRightWall(startTile))
		{
			walls[listIndex].UpdateWallImage((int)references[GetTileIndex(startTile)].Number);
		}
	}

	/// <summary>
	/// Ignored if the wall already has a slot. On reload, a positive stored value is trusted as is,
	/// and neighbours are not rescaled again because the saved values already include this wall.
	/// </summary>
	public static void Add(Wall wall, bool isReload)
	{
		if (wall.listIndex != -1)
		{
			return;
		}
		Tile startTile = wall.startTile;
		int tileIndex = GetTileIndex(startTile);
		if (isReload && references[tileIndex].Number > 0.0)
		{
			indexReferences[tileIndex] = walls.Count;
			wall.listIndex = walls.Count;
			walls.Add(wall);
			originalStartTiles.Add(startTile.Clone());
			walls[walls.Count - 1].UpdateWallImage((int)references[tileIndex].Number);
			return;
		}
		int num = 1;
		if (HasUpWall(startTile))
		{
			num *= 2;
		}
		if (HasRightWall(startTile))
		{
			num *= 4;
		}
		// The wall below gains an up neighbour (×2) and the wall to the left gains a right
		// neighbour (×4). A cell can hold a value before its slot is known during loading, hence
		// the -1 checks.
		if (HasDownWall(startTile))
		{
			int downTileIndex = GetDownTileIndex(startTile);
			references[downTileIndex].Number *= 2.0;
			int num2 = indexReferences[downTileIndex];
			if (num2 != -1)
			{
				walls[num2].UpdateWallImage((int)references[downTileIndex].Number);
			}
		}
		if (HasLeftWall(startTile))
		{
			int leftTileIndex = GetLeftTileIndex(startTile);
			references[leftTileIndex].Number *= 4.0;
			int num3 = indexReferences[leftTileIndex];
			if (num3 != -1)
			{
				walls[num3].UpdateWallImage((int)references[leftTileIndex].Number);
			}
		}
		// Example: a wall with a wall above and none to the right stores 1*2 = 2.
		references[tileIndex] = num;
		indexReferences[tileIndex] = walls.Count;
		wall.listIndex = walls.Count;
		walls.Add(wall);
		originalStartTiles.Add(wall.startTile.Clone());
		walls[walls.Count - 1].UpdateWallImage((int)references[tileIndex].Number);
	}

	/// <summary>
	/// Does nothing while a row upgrade is in progress.
	/// </summary>
	public static void UpdateImage(Wall wall, bool isUpgrade = false)
	{
		if (ObjectManager.Instance.wallMover != null && ObjectManager.Instance.wallMover.isUpgradingRow)
		{
			return;
		}
		// During an active wall move, upgrading a wall above level 1 re-registers it through
		// `StopMovingByRows`. The flag passed there is false, because the true case returned
		// above.
		if (ObjectManager.Instance.wallMover != null && ObjectManager.Instance.wallMover.IsActive() && wall.level != 1 && isUpgrade)
		{
			if (wall.listIndex != -1)
			{
				StopMovingByRows(wall, ObjectManager.Instance.wallMover.isUpgradingRow);
			}
		}
		else
		{
			if (wall.listIndex == -1)
			{
				return;
			}
			Tile startTile = wall.startTile;
			int tileIndex = GetTileIndex(startTile);
			int num = indexReferences[tileIndex];
			if (num != -1)
			{
				wall.UpdateWallImage((int)references[tileIndex].Number);
			}
		}
	}

	/// <summary>
	/// Reverses the ×2 and ×4 factors that this wall gave to the walls below and to the left, then
	/// clears its own cell and slot.
	/// </summary>
	public static void Remove(Wall wall)
	{
		if (wall.listIndex == -1)
		{
			return;
		}
		Tile startTile = wall.startTile;
		if (HasDownWall(startTile))
		{
			int downTileIndex = GetDownTileIndex(startTile);
			references[downTileIndex].Number /= 2.0;
			int num = indexReferences[downTileIndex];
			if (num != -1 && walls[num] != null)
			{
				walls[num].UpdateWallImage((int)references[downTileIndex].Number);
			}
		}
		if (HasLeftWall(startTile))
		{
			int leftTileIndex = GetLeftTileIndex(startTile);
			references[leftTileIndex].Number /= 4.0;
			int num2 = indexReferences[leftTileIndex];
			if (num2 != -1 && walls[num2] != null)
			{
				walls[num2].UpdateWallImage((int)references[leftTileIndex].Number);
			}
		}
		ResetWallValue(wall);
	}

	public static void ResetWallValue(Wall wall)
	{
		int tileIndex = GetTileIndex(wall.startTile);
		if (tileIndex != -1)
		{
			references[tileIndex] = 0.0;
			if (indexReferences[tileIndex] != -1 && walls[indexReferences[tileIndex]] != null)
			{
				// The slot is nulled rather than removed, which keeps the list positions of later
				// walls unchanged.
				walls[indexReferences[tileIndex]] = null;
			}
			indexReferences[tileIndex] = -1;
		}
	}

	/// <summary>
	/// Row-major index with 40 cells per row. Example: tile (22, 23) gives (22-21) + (23-22)*40 =
	/// 41.
	/// </summary>
	private static int GetTileIndex(Tile startTile)
	{
		return startTile.xPos - 21 + (startTile.yPos - 22) * 40;
	}

	public static int GetTileIndex(int tileX, int tileY)
	{
		return tileX - 21 + (tileY - 22) * 40;
	}

	private static int GetLeftTileIndex(Tile startTile)
	{
		return startTile.xPos - 21 - 1 + (startTile.yPos - 22) * 40;
	}

	private static int GetRightTileIndex(Tile startTile)
	{
		return startTile.xPos - 21 + 1 + (startTile.yPos - 22) * 40;
	}

	private static int GetUpTileIndex(Tile startTile)
	{
		return startTile.xPos - 21 + (startTile.yPos - 22 - 1) * 40;
	}

	private static int GetDownTileIndex(Tile startTile)
	{
		return startTile.xPos - 21 + (startTile.yPos - 22 + 1) * 40;
	}

	/// <summary>
	/// The edge checks (x 21..60, y 22..61) stop neighbour lookups from stepping off the row or
	/// array. "Up" is y-1 and "down" is y+1.
	/// </summary>
	public static bool HasLeftWall(Tile startTile)
	{
		return startTile.xPos > 21 && references[GetLeftTileIndex(startTile)].Number > 0.0;
	}

	public static bool HasRightWall(Tile startTile)
	{
		return startTile.xPos < 60 && references[GetRightTileIndex(startTile)].Number > 0.0;
	}

	public static bool HasUpWall(Tile startTile)
	{
		return startTile.yPos > 22 && references[GetUpTileIndex(startTile)].Number > 0.0;
	}

	public static bool HasDownWall(Tile startTile)
	{
		return startTile.yPos < 61 && references[GetDownTileIndex(startTile)].Number > 0.0;
	}

	public static bool HasWallConnect(Tile startTile)
	{
		return HasLeftWall(startTile) || HasRightWall(startTile) || HasUpWall(startTile) || HasDownWall(startTile);
	}

	public static bool IsOutsideMap(Tile tile)
	{
		return !Floor.Instance.IsValidTile(tile);
	}

	/// <summary>
	/// Follows the left-neighbour chain through `indexReferences` and returns the x of the last
	/// wall reached. The walk is capped at 50 steps, and an error is logged when it takes more than
	/// 40, which is more than the grid width.
	/// </summary>
	public static int FindMostLeftWallTileXIndex(Wall wall)
	{
		Wall wall2 = wall;
		int num = -1;
		int xPos = wall2.startTile.xPos;
		int num2 = 0;
		while (HasLeftWall(wall2.startTile) && num2 < 50)
		{
			num = GetLeftTileIndex(wall2.startTile);
			wall2 = walls[indexReferences[num]];
			xPos = wall2.startTile.xPos;
			num2++;
		}
		// More than 40 steps cannot happen on a 40-wide row without a cycle or corrupted values.
		if (num2 > 40)
		{
			Debug.LogError((object)("FindMostRightWallTileXIndex:Error:" + num2));
		}
		return xPos;
	}

	public static int FindMostRightWallTileXIndex(Wall wall)
	{
		int num = -1;
		Wall wall2 = wall;
		int xPos = wall2.startTile.xPos;
		int num2 = 0;
		while (HasRightWall(wall2.startTile) && num2 < 50)
		{
			num = GetRightTileIndex(wall2.startTile);
			wall2 = walls[indexReferences[num]];
			xPos = wall2.startTile.xPos;
			num2++;
		}
		if (num2 > 40)
		{
			Debug.LogError((object)("FindMostRightWallTileXIndex:Error:" + num2));
		}
		return xPos;
	}

	public static int FindMostUpWallTileYIndex(Wall wall)
	{
		int num = -1;
		Wall wall2 = wall;
		int yPos = wall2.startTile.yPos;
		int num2 = 0;
		while (HasUpWall(wall2.startTile) && num2 < 50)
		{
			num = GetUpTileIndex(wall2.startTile);
			wall2 = walls[indexReferences[num]];
			yPos = wall2.startTile.yPos;
			num2++;
		}
		if (num2 > 40)
		{
			Debug.LogError((object)("FindMostRightWallTileXIndex:Error:" + num2));
		}
		return yPos;
	}

	public static int FindMostDownWallTileYIndex(Wall wall)
	{
		int num = -1;
		Wall wall2 = wall;
		int yPos = wall2.startTile.yPos;
		int num2 = 0;
		while (HasDownWall(wall2.startTile) && num2 < 50)
		{
			num = GetDownTileIndex(wall2.startTile);
			wall2 = walls[indexReferences[num]];
			yPos = wall2.startTile.yPos;
			num2++;
		}
		if (num2 > 40)
		{
			Debug.LogError((object)("FindMostRightWallTileXIndex:Error:" + num2));
		}
		return yPos;
	}

	/// <summary>
	/// Expects every tile from `startTileX` to `endTileX` on row `tileY` to have a registered wall;
	/// entries may be null for nulled slots.
	/// </summary>
	public static List<Wall> GetWallRow(int startTileX, int endTileX, int tileY)
	{
		List<Wall> list = new List<Wall>();
		for (int i = startTileX; i <= endTileX; i++)
		{
			list.Add(walls[indexReferences[GetTileIndex(i, tileY)]]);
		}
		return list;
	}

	/// <summary>
	/// Expects every tile from `startTileY` to `endTileY` in column `tileX` to have a registered
	/// wall; entries may be null for nulled slots.
	/// </summary>
	public static List<Wall> GetWallColumn(int startTileY, int endTileY, int tileX)
	{
		List<Wall> list = new List<Wall>();
		for (int i = startTileY; i <= endTileY; i++)
		{
			list.Add(walls[indexReferences[GetTileIndex(tileX, i)]]);
		}
		return list;
	}

	/// <summary>
	/// Empties all four collections and refills both cell arrays to exactly 1600 entries, which
	/// also discards every wall slot.
	/// </summary>
	public static void Reset()
	{
		references.Clear();
		indexReferences.Clear();
		walls.Clear();
		originalStartTiles.Clear();
		for (int i = 0; i < 1600; i++)
		{
			references.Add(0.0);
			indexReferences.Add(-1);
		}
	}

	/// <summary>
	/// Adopts the passed array as `references` itself. If any entry is above 8, the data is
	/// discarded and an empty array is used, which `Init` then fills with zeros.
	/// </summary>
	public static void Load(JSONArray data = null)
	{
		if (data != null)
		{
			references = data;
			for (int i = 0; i < data.Length; i++)
			{
				if (references[i].Number > 8.0)
				{
					Debug.LogError((object)("WallManager:DataError" + references[i].Number));
					references = new JSONArray();
					break;
				}
			}
		}
		Init();
	}

	/// <summary>
	/// Returns the live array, so later placements change what the caller holds.
	/// </summary>
	public static JSONArray Save()
	{
		return references;
	}

	/// <summary>
	/// Performs the same clearing and refilling as `Reset`.
	/// </summary>
	public static void ResetInEditMode()
	{
		references.Clear();
		indexReferences.Clear();
		walls.Clear();
		originalStartTiles.Clear();
		for (int i = 0; i < 1600; i++)
		{
			references.Add(0.0);
			indexReferences.Add(-1);
		}
	}
}
