/*
 * Builds reference rows for the buildings in the "OtherBuildings" data and finds them by building
 * type and level. Init fills the private static list. It then copies the level 1 town hall
 * capacity into ObjectManager.townHallCapacity, so that row must be present. The constructor
 * derives the cost kind from the cost fields it has just set.
 */
using UnityEngine;
using System.Collections.Generic;

public class OtherBuildingReference : BuildingReference
{
	public enum Type
	{
		TOWN_HALL = 27,
		CLAN_CASTLE = 28,
		TOTAL
	}

	public OtherBuildingReference (int type, int level, int buildCostGold, int buildCostGem, int buildTime, int experienceGained, int capacity, int hitPoints, int townHallRequire, int maxLevel, int objectType,
		string prefabName, string displayName, int numTileOneSide, int hasBase)
	{
		this.type = (TileObject.Type)type;
		this.level = level;
		this.buildCostGold = buildCostGold;
		// Elixir and dark elixir costs are forced to zero, so GetCostType can only pick gold or
		// gem.
		this.buildCostElixir = 0;
		this.buildCostDarkElixir = 0;
		this.buildCostGem = buildCostGem;
		this.buildTime = buildTime;
		this.experienceGained = experienceGained;
		this.capacity = capacity;
		this.hitPoints = hitPoints;
		this.townHallRequire = townHallRequire;
		this.maxLevel = maxLevel;
		// This call must stay after the cost fields are assigned, because GetCostType reads them.
		this.costType = GetCostType ();
		this.objectType = objectType;
		this.prefabName = prefabName;
		this.displayName = displayName;
		this.numTileOneSide = numTileOneSide;
		this.hasBase = hasBase;
	}

	static List<OtherBuildingReference> listOtherBuildings = new List<OtherBuildingReference>();

	public static void Init (string data)
	{
		listOtherBuildings.Clear();

		int lineCount = 0;
		string[,] csvLines = CSVReader.GetDataReference("OtherBuildings", data, out lineCount);		
		// Column 0 is skipped. Prefixing "0" lets a blank cell parse as 0 and leaves digits
		// unchanged: "12" becomes "012", which is 12. Columns 14 and 15 get no prefix and must
		// hold a number.
		for (int i = 0; i < lineCount; ++i) {
			listOtherBuildings.Add (new OtherBuildingReference (
			int.Parse (csvLines [i, 1]), 
			int.Parse ("0" + csvLines [i, 2]),
			int.Parse ("0" + csvLines [i, 3]),
			int.Parse ("0" + csvLines [i, 4]), 
			int.Parse ("0" + csvLines [i, 5]),
			int.Parse ("0" + csvLines [i, 6]), 
			int.Parse ("0" + csvLines [i, 7]),
			int.Parse ("0" + csvLines [i, 8]),
			int.Parse ("0" + csvLines [i, 9]),
			int.Parse ("0" + csvLines [i, 10]), 
			int.Parse ("0" + csvLines [i, 11]),
			string.Empty + csvLines [i, 12].Trim (),
			string.Empty + csvLines [i, 13].Trim (),
			int.Parse (string.Empty + csvLines [i, 14]),
			int.Parse (string.Empty + csvLines [i, 15])
			));
		}
		ObjectManager.townHallCapacity = Get (TileObject.Type.TOWN_HALL, 1).capacity;
	}

	/// <summary>
	/// Returns the first row matching type and level, or null without logging.
	/// </summary>
	public static OtherBuildingReference Get (TileObject.Type type, int level = 1)
	{
		for (int i = listOtherBuildings.Count, j = 0; j < i; j++)
		{
			OtherBuildingReference reference = listOtherBuildings[j];
			if (reference.type == type && reference.level == level)
			{
				return reference;
			}
		}
		return null;
	}

	public HUDUser.UseResource GetCostType ()
	{
		// Checks run in the order gold, elixir, gem. Gold 0 and gem 50 gives GEM, and all-zero
		// costs also fall back to GEM.
		if (buildCostGold > 0)
		{
			return HUDUser.UseResource.GOLD;
		}
		if (buildCostElixir > 0)
		{
			return HUDUser.UseResource.WATER;
		}
		if (buildCostGem > 0)
		{
			return HUDUser.UseResource.GEM;
		}
		return HUDUser.UseResource.GEM;
	}
}
