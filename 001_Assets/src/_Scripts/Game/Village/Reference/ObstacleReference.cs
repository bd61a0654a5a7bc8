/*
 * Loads obstacle definitions from the "Obstacles" CSV table into a static list, keeps the entries
 * from MUSHROOM to LARGE_TREE in spawnTrees as well, and looks entries up by type. An obstacle's
 * type id is its CSV value plus 2000, which lines up with the Type enum, and every entry gets
 * level 1. Removal costs and benefits are stored XORed with the inherited random value and XORed
 * again on read.
 */
using UnityEngine;
using System.Collections.Generic;

public class ObstacleReference : BuildingReference
{
	public enum Type
	{
		MUSHROOM			= 2000,
		BUSH				= 2001,
		TRUNK1				= 2002,
		TRUNK2				= 2003,
		TRUNK_FALLEN		= 2004,
		SMALL_TREE			= 2005,
		MEDIUM_TREE			= 2006,
		LARGE_TREE			= 2007,
		SMALL_STONE1		= 2008,
		SMALL_STONE2		= 2009,
		SMALL_STONE3		= 2010,
		SMALL_STONE4		= 2011,
		PILLAR_STONE		= 2012,
		LARGE_STONE			= 2013,
		TOMB_STONE			= 2014,
		DARK_TOMB_STONE		= 2015,
		BOX_OF_PEARLS		= 2016,
		TOTAL
	};

	int mRemovalCostGold;
	int mRemovalCostElixir;
	int mRemovalBenefitElixir;
	int mRemovalBenefitDarkElixir;

	public float respawnWeight;
	public int[] initPosition = null;

	public ObstacleReference (int type, int removalTime, int experienceGained, int removalCostGold, int removalCostElixir, float respawnWeight, int removalBenefitElixir, int removalBenefitDarkElixir, string initPosition, int objectType,
		string prefabName, string displayName, int numTileOneSide, int hasBase)
	{
		// A column value of 5 becomes 2005, SMALL_TREE.
		this.type = (TileObject.Type)(2000 + type);
		this.buildTime = removalTime;
		this.experienceGained = experienceGained;
		this.removalCostGold = removalCostGold;
		this.removalCostElixir = removalCostElixir;
		this.experienceGained = experienceGained;
		this.respawnWeight = respawnWeight;
		this.removalBenefitElixir = removalBenefitElixir;
		this.removalBenefitDarkElixir = removalBenefitDarkElixir;

		// Text of length 0 or 1 leaves initPosition null; longer text is split on commas into
		// ints.
		if (initPosition.Length > 1)
		{
			this.initPosition = Utils.SplitStringToIntArray (initPosition, ",");
		}

		this.objectType = objectType;
		this.prefabName = prefabName;
		this.displayName = displayName;
		this.numTileOneSide = numTileOneSide;
		this.hasBase = hasBase;
		// Every obstacle is level 1, so Get with a level other than 0 or 1 finds nothing.
		this.level = 1;
	}

	static List<ObstacleReference> listObstacle = new List<ObstacleReference>();

	/// <summary>
	/// Filled by Init with types 2000 to 2007, MUSHROOM through LARGE_TREE.
	/// </summary>
	public static List<ObstacleReference> spawnTrees = new List<ObstacleReference> ();

	/// <summary>
	/// Kept as value ^ random and XORed again on read, so the getter returns what was set only
	/// while random is unchanged; the three properties below work the same way.
	/// </summary>
	public int removalCostGold
	{
		get
		{
			return mRemovalCostGold ^ random;
		}
		set
		{
			mRemovalCostGold = value ^ random;
		}
	}

	public int removalCostElixir
	{
		get
		{
			return mRemovalCostElixir ^ random;
		}
		set
		{
			mRemovalCostElixir = value ^ random;
		}
	}

	public int removalBenefitElixir
	{
		get
		{
			return mRemovalBenefitElixir ^ random;
		}
		set
		{
			mRemovalBenefitElixir = value ^ random;
		}
	}

	public int removalBenefitDarkElixir
	{
		get
		{
			return mRemovalBenefitDarkElixir ^ random;
		}
		set 
		{
			mRemovalBenefitDarkElixir = value ^ random;
		}
	}

	/// <summary>
	/// Columns 1, 13 and 14 have no "0" prefix, so an empty cell in any of them throws
	/// FormatException; the other numeric cells read as 0 when empty.
	/// </summary>
	public static void Init (string data)
	{
		listObstacle.Clear();

		int lineCount = 0;
		string[,] csvLines = CSVReader.GetDataReference("Obstacles", data, out lineCount);
		for (int i=0; i<lineCount; ++i) {
			ObstacleReference reference = new ObstacleReference (
			int.Parse (csvLines [i, 1]), 
			int.Parse ("0" + csvLines [i, 2]),
			int.Parse ("0" + csvLines [i, 3]),
			int.Parse ("0" + csvLines [i, 4]), 
			int.Parse ("0" + csvLines [i, 5]),
			float.Parse ("0" + csvLines [i, 6], System.Globalization.CultureInfo.InvariantCulture),
			int.Parse ("0" + csvLines [i, 7]),
			int.Parse ("0" + csvLines [i, 8]),
			string.Empty + csvLines [i, 9].Trim (),
			int.Parse ("0" + csvLines [i, 10]),
			string.Empty + csvLines [i, 11].Trim (),
			string.Empty + csvLines [i, 12].Trim (),
			int.Parse (string.Empty + csvLines [i, 13]),
			int.Parse (string.Empty + csvLines [i, 14])
			);

			listObstacle.Add (reference);
			// The comparison uses the offset id, so only ids from 2000 up to LARGE_TREE (2007) are
			// collected.
			if ((int)reference.type <= (int)Type.LARGE_TREE) {
				spawnTrees.Add (reference);
			}

		}
	}

	/// <summary>
	/// A level of 0 matches any level. When nothing matches, it logs the type and returns null.
	/// </summary>
	public static ObstacleReference Get (int type, int level = 0)
	{
		for (int i = listObstacle.Count, j = 0; j < i; j++)
		{
			if ((int)listObstacle[j].type == type && (level == 0 || listObstacle[j].level == level))
			{
				return listObstacle[j];
			}
		}
		Utils.Log ("ObstacleReference Get Error " + type);
		return null;
	}

	/// <summary>
	/// Matches on type only and ignores level; it logs and returns null when nothing matches.
	/// </summary>
	public static ObstacleReference Get (TileObject.Type type, int level = 0)
	{
		for (int i = listObstacle.Count, j = 0; j < i; j++)
		{
			if (listObstacle[j].type == type)
			{
				return listObstacle[j];
			}
		}
		Utils.Log ("ObstacleReference Get Error " + type);
		return null;
	}
}
