/*
 * Builds resource-building reference rows from CSV text and looks them up by tile type and level.
 * Init must run before Get: it clears the shared list, then adds one object per parsed row. Each
 * constructor derives its cost currency from the cost fields it has just set.
 */
using System.Collections.Generic;

public class ResourceBuildingReference : BuildingReference
{
	public int collectableNumb;

	public ResourceBuildingReference(int type, int level, int buildCostElixir, int buildCostGold, int buildCostGem, int buildTime, int experienceGained, int capacity, int productionRate, int hitPoints, int townHallRequire, int boostCost, int maxLevel, int objectType, int aCollectableNumb, string prefabName, string displayName, int numTileOneSide, int hasBase)
	{
		this.level = level;
		this.buildCostElixir = buildCostElixir;
		this.buildCostDarkElixir = 0;
		this.buildCostGold = buildCostGold;
		this.buildCostGem = buildCostGem;
		this.buildTime = buildTime;
		this.experienceGained = experienceGained;
		this.capacity = capacity;
		this.productionRate = productionRate;
		this.hitPoints = hitPoints;
		this.townHallRequire = townHallRequire;
		this.boostCost = boostCost;
		this.maxLevel = maxLevel;
		this.objectType = objectType;
		// Must follow the gold, elixir and gem assignments above, because GetCostType reads those
		// fields.
		this.costType = GetCostType();
		this.type = (TileObject.Type)type;
		this.collectableNumb = aCollectableNumb;
		this.prefabName = prefabName;
		this.displayName = displayName;
		this.numTileOneSide = numTileOneSide;
		this.hasBase = hasBase;

		// 18 matches DARK_ELIXIR_STORAGE; if several rows match, the last one constructed sets the
		// value.
		if (type == 18 && level == maxLevel)
			UIShop.storagemax = capacity;
	}
	
	public enum Type
	{
		GOLD_MINE = 13,
		ELIXIR_COLLECTOR = 14,
		DARK_ELIXIR_DRILL = 15,
		GOLD_STORAGE = 16,
		ELIXIR_STORAGE = 17,
		DARK_ELIXIR_STORAGE = 18,
		BUILDERS_HUT = 19,
		//Specify the end of current active buildings enum type
		TOTAL = 20
	};

	/// <summary>
	/// Shared by every instance; Get returns null until Init has filled it.
	/// </summary>
	private static List<ResourceBuildingReference> listResourceBuildings = new List<ResourceBuildingReference>();
	
	public static void Init(string data)
	{
		listResourceBuildings.Clear();
		
		int rows = 0;
		string[,] item = CSVReader.GetDataReference("ResourceBuildings", data, out rows);		
		for (int i = 0; i < rows; i++)
		{
			// Prefixing "0" lets empty cells parse as zero ("" becomes "0", "7" becomes "07" = 7),
			// while columns 1, 18 and 19 have no prefix and must hold digits; column 0 is not
			// read.
			listResourceBuildings.Add(new ResourceBuildingReference(int.Parse(item[i, 1]), int.Parse("0" + item[i, 2]), int.Parse("0" + item[i, 3]),
				int.Parse("0" + item[i, 4]), int.Parse("0" + item[i, 5]), int.Parse("0" + item[i, 6]), int.Parse("0" + item[i, 7]),
				int.Parse("0" + item[i, 8]), int.Parse("0" + item[i, 9]), int.Parse("0" + item[i, 10]), int.Parse("0" + item[i, 11]),
				int.Parse("0" + item[i, 12]), int.Parse("0" + item[i, 13]), int.Parse("0" + item[i, 14]), 
				int.Parse("0" + item[i, 15]), string.Empty + item[i, 16].Trim(), string.Empty + item[i, 17].Trim(), int.Parse(string.Empty + item[i, 18]), 
				int.Parse(string.Empty + item[i, 19])));
		}
	}

	public static ResourceBuildingReference Get(TileObject.Type type, int level = 1)
	{
		int numb = listResourceBuildings.Count;
		for (int i = 0; i < numb; i++)
		{
			// Returns the first row whose type and level both match, so later duplicates are never
			// reached.
			if (listResourceBuildings[i].type == type && listResourceBuildings[i].level == level)
			{
				return listResourceBuildings[i];
			}
		}
				
		return null;
	}

	//determine which currency building upgrade uses to display the right CostUI on troop box
	public HUDUser.UseResource GetCostType()
	{
		//building cost gold priority to be called first due to the chance of cost water as well.
		if (buildCostGold > 0)
		{			
			// Gold is checked first, so gold 100 with elixir 50 yields GOLD.
			return HUDUser.UseResource.GOLD;
		}
		else if (buildCostElixir > 0)
		{			
			// Elixir cost maps to the WATER resource.
			return HUDUser.UseResource.WATER;
		}
		else if (buildCostGem > 0)
		{
			// Costs that are all zero also fall through to GEM.
			return HUDUser.UseResource.GEM;
		}
		else
		{
			//shouldn't enter here
			return HUDUser.UseResource.GEM;	
		}
	}
}
