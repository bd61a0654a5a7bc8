/*
 * Loads decoration rows from the "Decorations" CSV and finds them by tile type. Get does not use
 * level, so each type resolves to its first row. This class has its own cost-type rule, which does
 * not check dark elixir.
 */
using UnityEngine;
using System.Collections.Generic;

public class DecorationReference : BuildingReference {
    public enum Type 
    {
        STATUE = 1000,
			  FLOWER,
			  FLAG,
			  TORCH,
			  FLOWER_BED1,
			  FLOWER_BED2,
			  FLOWER_BED3,
			  PALM_TREE,
			  RALLY_FLAG,
        CAMP_DEAD_PALM,
        CAMP_FLAG,
        CAMP_RALLY_FLAG,
        CAMP_ROCK_LARGE,
        CAMP_ROCK_MEDIUM,
        CAMP_ROCK_GROUP,
        CAMP_ROCK_SMALL,
        CAMP_SKULL,
        CAMP_TORCH,
        CAMP_TREE,
        CAMP_CAMEL_SKELETON,
        TOTAL
    }
    public int levelRequire;
    /// <summary>
    /// The CSV type is an offset from 1000, so 7 becomes tile type 1007, which is PALM_TREE in the
    /// enum above. The costs are set before GetCostType runs because it reads them. The fields set
    /// to 0 at the end go through the masked setters.
    /// </summary>
    public DecorationReference( int type, int buildCostElixir, int buildCostDarkElixir, int buildCostGold, int buildCostGem, int levelRequire, int objectType, string prefabName, string displayName, int numTileOneSide, int hasBase)
    {
        this.buildCostElixir = buildCostElixir;
        this.buildCostDarkElixir = buildCostDarkElixir;
        this.buildCostGold = buildCostGold;
        this.buildCostGem = buildCostGem;
        this.levelRequire = levelRequire;
        this.objectType = objectType;
        this.costType = GetCostType();
        this.type = (TileObject.Type)(1000 + type);
        this.prefabName = prefabName;
        this.displayName = displayName;
        this.numTileOneSide = numTileOneSide;
        this.hasBase = hasBase;

        this.townHallRequire = 0;
        this.priceGold = 0;
        this.priceGem = 0;
				this.experienceGained = 0;
        this.buildTime = 0;
    }

    static List<DecorationReference> listDecorations = new List<DecorationReference>();
    public static void Init (string data) 
    {
        listDecorations.Clear();
        int num = 0;
        string[,] arrData = CSVReader.GetDataReference("Decorations", data, out num);
        for (int i = 0; i < num; i++) {
            // Column 0 is skipped. Columns 10 and 11 have no "0" prefix, so an empty tile-size or
            // base cell makes int.Parse throw.
            listDecorations.Add(new DecorationReference(int.Parse(arrData[i, 1]), int.Parse("0" + arrData[i, 2]), int.Parse("0" + arrData[i, 3]), int.Parse("0" + arrData[i, 4]), int.Parse("0" + arrData[i, 5]), int.Parse("0" + arrData[i, 6]), int.Parse("0" + arrData[i, 7]), string.Empty + arrData[i, 8].Trim(), string.Empty + arrData[i, 9].Trim(),  int.Parse(string.Empty + arrData[i, 10]), int.Parse(string.Empty + arrData[i, 11])));
        }
    }

    /// <summary>
    /// level is not used here; the first row with a matching type wins. A miss is logged and
    /// returns null.
    /// </summary>
    public static DecorationReference Get(TileObject.Type type, int level = 1) {

        for (int i = listDecorations.Count, j = 0; j < i; j++) {
            if (listDecorations[j].type == type) return listDecorations[j];
        }
        Utils.Log("DecorationReference Get Error " + type);
        return null;
    }

    /// <summary>
    /// Checks gold first, then elixir, then gem. Dark elixir is not checked, so a row costing only
    /// dark elixir reports GEM, and so does a row with no cost at all.
    /// </summary>
    public HUDUser.UseResource GetCostType() {
        if (buildCostGold > 0) {
            return HUDUser.UseResource.GOLD;
        } else if (buildCostElixir > 0) {
            return HUDUser.UseResource.WATER;
        } else if (buildCostGem > 0) {
            return HUDUser.UseResource.GEM;
        }
        return HUDUser.UseResource.GEM;
    }
}
