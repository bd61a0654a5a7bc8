/*
 * Loads army building rows from the "ArmyBuildings" CSV into a static list and finds them by type
 * and level. Init must run before Get, because until then the list is empty and Get returns null.
 * Each row becomes one instance, and its numeric fields pass through the masked setters inherited
 * from BuildingReference.
 */
using UnityEngine;
using System.Collections.Generic;

public class ArmyBuildingReference : BuildingReference {

	public int unlockUnit;
	public int unlockSpell;
	
	/// <summary>
	/// Gold cost is forced to 0, so GetCostType chooses between elixir, dark elixir and gem.
	/// GetCostType reads the cost fields, so it must run after they are assigned. Example: elixir 0
	/// and dark elixir 400 gives DARK_WATER.
	/// </summary>
	public ArmyBuildingReference(int type, int level, int buildCostElixir, int buildCostDarkElixir, int buildTime, int experienceGained, int capacity, int hitPoints, int maxUnitQueue, int unlockUnit, int unlockSpell, int townHallRequire, int maxLevel, int objectType, int aBoostCost, string prefabName, string displayName, int numTileOneSide, int hasBase)
	{
		this.level				= level;
		this.buildCostGold		= 0;
		this.buildCostElixir	= buildCostElixir;
		this.buildCostDarkElixir		= buildCostDarkElixir;
		this.buildTime			= buildTime;
        this.experienceGained   = experienceGained;
		this.capacity			= capacity;
		this.hitPoints			= hitPoints;
		this.maxUnitQueue		= maxUnitQueue;
		this.unlockUnit			= unlockUnit;
		this.unlockSpell		= unlockSpell;
		this.townHallRequire	= townHallRequire;
		this.maxLevel			= maxLevel;
		this.objectType			= objectType;
		this.boostCost			= aBoostCost;
		this.costType			= GetCostType();
		this.type = (TileObject.Type)type;
		this.prefabName			= prefabName;
		this.displayName		= displayName;
		this.numTileOneSide		= numTileOneSide;
		this.hasBase			= hasBase;
	}
	
	static List<ArmyBuildingReference> listArmyBuildings = new List<ArmyBuildingReference>();
	public static void Init(string data)
	{
		// Clearing first means a second Init replaces the table instead of appending duplicate
		// rows.
		listArmyBuildings.Clear();
		int num	= 0;
		string[,] arrData = CSVReader.GetDataReference("ArmyBuildings", data, out num);
		for (int i = 0; i < num; i++) {
			// Column 0 is skipped. The "0" prefix turns an empty cell into 0 ("" becomes "0", and
			// "15" becomes "015", which parses as 15). Columns 1, 18 and 19 have no prefix, so an
			// empty cell there makes int.Parse throw.
			listArmyBuildings.Add( new ArmyBuildingReference(int.Parse(arrData[i, 1]),	int.Parse("0" + arrData[i, 2]),	int.Parse("0" + arrData[i, 3]),		int.Parse("0" +	arrData[i, 4]),		int.Parse("0" +	arrData[i, 5]),	int.Parse("0" + arrData[i, 6]),	int.Parse("0" + arrData[i, 7]),	int.Parse("0" + arrData[i, 8]),	int.Parse("0" + arrData[i, 9]),	int.Parse("0" + arrData[i, 10]), int.Parse("0" + arrData[i, 11]), int.Parse("0" + arrData[i, 12]), int.Parse("0" + arrData[i, 13]), int.Parse("0" + arrData[i, 14]), int.Parse("0" + arrData[i, 15]), string.Empty + arrData[i, 16].Trim(), string.Empty + arrData[i, 17].Trim(), int.Parse(string.Empty + arrData[i, 18]), int.Parse(string.Empty + arrData[i, 19]) ));
		}
	}

	/// <summary>
	/// Scans the list in order and returns the first row that matches both type and level, so with
	/// duplicate rows the earliest one wins. Returns null when nothing matches.
	/// </summary>
	public static ArmyBuildingReference Get(TileObject.Type type, int level = 1) {
		int count = listArmyBuildings.Count;
		for (int i = 0; i < count; i++) {
			ArmyBuildingReference aBuilding = listArmyBuildings[i];
			if (aBuilding.type == type && aBuilding.level == level) {
				return aBuilding;
			}
		}
		return null;
	}

	public HUDUser.UseResource GetCostType() {
		if (buildCostGold > 0) {
			return HUDUser.UseResource.GOLD;
		} else if (buildCostElixir > 0) {
			return HUDUser.UseResource.WATER;
		} else if (buildCostDarkElixir > 0) {
			return HUDUser.UseResource.DARK_WATER;
		} else if (buildCostGem > 0) {
			return HUDUser.UseResource.GEM;
		}
		return HUDUser.UseResource.GEM;
	}
	/// <summary>
	/// The numbers match the building codes in AudioReference.Type. TOTAL is 27, which is lower
	/// than SMALL_TENT and COLONIAL_TENT.
	/// </summary>
	public enum Type
	{
		BARRACK = 20,
		DARK_BARRACK = 21,
		BARBARIAN_KING_ALTAR = 22,
		ARCHER_QUEEN_ALTAR = 23,
		ARMY_CAMP = 24,
		LABORATORY = 25,
		SPELL_FACTORY = 26,
        SMALL_TENT = 29,
        COLONIAL_TENT = 30,
		TOTAL			= 27
	}
}
