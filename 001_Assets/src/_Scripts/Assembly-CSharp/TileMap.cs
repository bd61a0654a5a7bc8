// The battle map of the play area: for each tile the building that stands on it (for targeting and path finding), the
// offset to its edge, the obstacles and the hidden traps, and the area effects (damage, freeze, jump) applied through it.
using System.Collections.Generic;
using UnityEngine;

public static class TileMap
{
	private const int UNIT_AREA_RADIUS = 1;
	private const int SPELL_AREA_RADIUS = 2;

	private static int numXTiles;
	private static int numYTiles;
	private static Floor floor;

	private static TileObject[,] buildings;
	private static Vector3[,] buildingOffsets;
	private static TileObject[,] obstacles;
	private static TileObject[,] hiddenTiles;

	private static List<TileObject> hitBuildings = new List<TileObject>();

	public static void GameInit(int numX, int numY, Floor aFloor)
	{
		Init(numX, numY, aFloor);
	}

	public static void FightInit(int numX, int numY, Floor aFloor)
	{
		Init(numX, numY, aFloor);
	}

	private static void Init(int numX, int numY, Floor aFloor)
	{
		numXTiles = numX;
		numYTiles = numY;
		floor = aFloor;
		buildings = new TileObject[numX, numY];
		buildingOffsets = new Vector3[numX, numY];
		obstacles = new TileObject[numX, numY];
		hiddenTiles = new TileObject[numX, numY];
	}

	public static void ClearData()
	{
		buildings = null;
		buildingOffsets = null;
		obstacles = null;
		hiddenTiles = null;
		hitBuildings.Clear();
		floor = null;
	}

	private static bool IsValid(int x, int y)
	{
		return buildings != null && x >= 0 && x < numXTiles && y >= 0 && y < numYTiles;
	}

	// Map coordinates of a world position (the map starts at the floor's first play tile).
	private static bool WorldToMap(Vector3 pos, out int x, out int y)
	{
		x = -1;
		y = -1;
		if (floor == null)
		{
			return false;
		}
		Tile tile = floor.WorldToTile(pos.x, pos.z);
		x = tile.xPos - floor.GetXTileOffset();
		y = tile.yPos - floor.GetYTileOffset();
		return IsValid(x, y);
	}

	public static void SetBuilding(int x, int y, TileObject building)
	{
		if (IsValid(x, y))
		{
			buildings[x, y] = building;
		}
	}

	public static void ResetBuilding(int x, int y)
	{
		if (IsValid(x, y))
		{
			buildings[x, y] = null;
		}
	}

	public static TileObject GetBuilding(int x, int y)
	{
		if (IsValid(x, y))
		{
			return buildings[x, y];
		}
		return null;
	}

	public static TileObject GetBuilding(Vector3 pos)
	{
		int x, y;
		if (WorldToMap(pos, out x, out y))
		{
			return buildings[x, y];
		}
		return null;
	}

	public static void SetBuildingOffset(int x, int y, Vector3 offset)
	{
		if (IsValid(x, y))
		{
			buildingOffsets[x, y] = offset;
		}
	}

	public static void ResetBuildingOffset(int x, int y)
	{
		if (IsValid(x, y))
		{
			buildingOffsets[x, y] = Vector3.zero;
		}
	}

	public static Vector3 GetBuildingOffset(int x, int y)
	{
		if (IsValid(x, y))
		{
			return buildingOffsets[x, y];
		}
		return Vector3.zero;
	}

	public static void SetObstacles(int x, int y, TileObject obstacle)
	{
		if (IsValid(x, y))
		{
			obstacles[x, y] = obstacle;
		}
	}

	public static void SetHiddenTiles(int x, int y, TileObject hiddenObject)
	{
		if (IsValid(x, y))
		{
			hiddenTiles[x, y] = hiddenObject;
		}
	}

	public static TileObject GetHiddenTiles(int x, int y)
	{
		if (IsValid(x, y))
		{
			return hiddenTiles[x, y];
		}
		return null;
	}

	// The standing buildings whose tiles lie within the radius (in tiles) of the map tile, each once.
	private static List<TileObject> CollectBuildings(int centerX, int centerY, int radius)
	{
		hitBuildings.Clear();
		if (buildings == null)
		{
			return hitBuildings;
		}
		for (int i = centerX - radius; i <= centerX + radius; i++)
		{
			for (int j = centerY - radius; j <= centerY + radius; j++)
			{
				if (!IsValid(i, j))
				{
					continue;
				}
				if ((i - centerX) * (i - centerX) + (j - centerY) * (j - centerY) > radius * radius)
				{
					continue;
				}
				TileObject building = buildings[i, j];
				if (building != null && !building.isDestroyed && !hitBuildings.Contains(building))
				{
					hitBuildings.Add(building);
				}
			}
		}
		return hitBuildings;
	}

	private static void DamageBuildings(List<TileObject> targets, float damage, int preferredTarget, float preferredBonus)
	{
		// copy: a building that dies may change the map
		TileObject[] list = targets.ToArray();
		for (int i = 0; i < list.Length; i++)
		{
			float hit = damage;
			if (preferredTarget != -1 && list[i].reference != null && list[i].reference.groupType == preferredTarget)
			{
				hit += preferredBonus;
			}
			list[i].GetHit(hit);
		}
	}

	// Splash damage around a hit position (world), the preferred kind of building taking the bonus on top.
	public static void AreaDamageBuilding(Vector3 hitPos, Vector3 centerPos, float damage, int preferredTarget, float preferredBonus)
	{
		int x, y;
		if (!WorldToMap(hitPos, out x, out y) && !WorldToMap(centerPos, out x, out y))
		{
			return;
		}
		DamageBuildings(CollectBuildings(x, y, UNIT_AREA_RADIUS), damage, preferredTarget, preferredBonus);
	}

	// Spell damage around a map tile.
	public static void AreaDamageBuilding(int x, int y, float damage, int preferredTarget, float preferredBonus)
	{
		DamageBuildings(CollectBuildings(x, y, SPELL_AREA_RADIUS), damage, preferredTarget, preferredBonus);
	}

	// Damage that a unit deals to the buildings around it (death blast, splash of a defending unit's shot).
	public static void AreaDamageBuildingFromUnit(Vector3 pos, float damage, int preferredTarget = -1, float preferredBonus = 0f)
	{
		int x, y;
		if (!WorldToMap(pos, out x, out y))
		{
			return;
		}
		DamageBuildings(CollectBuildings(x, y, UNIT_AREA_RADIUS), damage, preferredTarget, preferredBonus);
	}

	public static void AreaFreezeBuilding(int x, int y, int effectTime, int radius)
	{
		TileObject[] list = CollectBuildings(x, y, radius).ToArray();
		for (int i = 0; i < list.Length; i++)
		{
			list[i].GetFreeze(effectTime);
		}
	}

	// The jump spell: walls in the area can be jumped over for a while.
	public static void AreaJumpBuilding(int x, int y, int effectTime, int radius)
	{
		TileObject[] list = CollectBuildings(x, y, radius).ToArray();
		for (int i = 0; i < list.Length; i++)
		{
			list[i].GetJumpEffect(effectTime);
		}
	}
}
