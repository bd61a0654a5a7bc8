/*
 * Serves as the base class for building, decoration and obstacle reference rows, and holds the
 * static arrays that sort tile types into groups. Most numeric fields are stored XOR-ed with the
 * shared static random and unmasked again on read. Get sends a type to the subclass tables in a
 * fixed order, and the category predicates scan the static arrays. The town hall checks combine a
 * row's type with limits from TownHallLevelReference and counts from ObjectManager. InitShield
 * builds the shield list that Get(Shield.Type) searches.
 */
using UnityEngine;
using System.Collections.Generic;

public class BuildingReference {

  public enum Currency
  {
      GOLD,
      WATER,
      GEM
  }

	public enum GroupType
	{
		RESOURCES,
		WALL,
		DEFENSES,
		OTHER_BUILDING
	}

  public enum ListType
  {
      MISC,
      RESOURCES,
      ARMY,
      OTHER_BUILDING,
      DEFENSES,
      WALL,
      DECORATIONS,
      OBSTACLES,
      SHIELDS,
      GRAVE
  }

	public ListType				listType;

	public TileObject.Type		type;
	public int					objectType;
	public HUDUser.UseResource		costType;
	public string				displayName;
	public string				prefabName;

	/// <summary>
	/// Holds the int value of a GroupType. A row that never changes it counts as OTHER_BUILDING.
	/// </summary>
	public int groupType = (int)GroupType.OTHER_BUILDING;

	/// <summary>
	/// Each masked property stores value ^ random and returns stored ^ random. Example: with random
	/// 5, setting 12 stores 9, and reading returns 9 ^ 5 = 12. A value reads back correctly only
	/// while random is unchanged since it was set.
	/// </summary>
	private int mPriceGold;
	public int priceGold
	{
		get	{ return mPriceGold ^ random; }
		set	{ mPriceGold = value ^ random; }
	}

	private int mPriceGem;
	public int priceGem
	{
		get	{ return mPriceGem ^ random; }
		set	{ mPriceGem = value ^ random; }
	}
	
	private int mLevel = 0;
	public int level
	{
		get { return mLevel ^ random; }
		set { mLevel = value ^ random;}
	}

	private int mBuildCostElixir;
	public int buildCostElixir
	{
		get	{ return mBuildCostElixir ^ random; }
		set	{ mBuildCostElixir = value ^ random; }
	}

	private int mBuildCostGold;
	public int buildCostGold
	{
		get	{ return mBuildCostGold ^ random; }
		set	{ mBuildCostGold = value ^ random; }
	}

	private int mBuildCostGem;
	public int buildCostGem
	{
		get	{ return mBuildCostGem ^ random; }
		set	{ mBuildCostGem = value ^ random; }
	}

	private int mBuildCostDarkElixir;
	public int buildCostDarkElixir
	{
		get	{ return mBuildCostDarkElixir ^ random; }
		set	{ mBuildCostDarkElixir = value ^ random; }
	}

	private int mBuildTime;
	public int buildTime
	{
		get	{ return mBuildTime ^ random; }
		set	{ mBuildTime = value ^ random; }
	}

	private int mExperienceGained;
	public int experienceGained
	{
		get	{ return mExperienceGained ^ random; }
		set	{ mExperienceGained = value ^ random; }
	}

	private int mCapacity;
	public int capacity
	{
		get	{ return mCapacity ^ random; }
		set	{ mCapacity = value ^ random; }
	}

	private int mProductionRate;
	public int productionRate
	{
		get	{ return mProductionRate ^ random; }
		set	{ mProductionRate = value ^ random; }
	}

	private int mHitPoints;
	public int hitPoints
	{
		get	{ return mHitPoints ^ random; }
		set	{ mHitPoints = value ^ random; }
	}

	/// <summary>
	/// These two fields are plain, not masked, and both default to 1.
	/// </summary>
	public int numTileOneSide = 1;
	public int hasBase = 1;
	
	private int mTownHallRequire;
	public int townHallRequire 
	{
		get	{ return mTownHallRequire ^ random; }
		set	{ mTownHallRequire = value ^ random; }
	}

	private int mBoostCost;
	public int boostCost 
	{
		get { return mBoostCost ^ random; }
		set { mBoostCost = value ^ random; }
	}

	private int mMaxLevel;
	public int maxLevel 
	{
		get { return mMaxLevel ^ random; }
		set { mMaxLevel = value ^ random; }
	}

	private int mMaxUnitQueue ;
	public int maxUnitQueue
	{
		get
		{
			return mMaxUnitQueue ^ random;
		}
		set
		{
			mMaxUnitQueue = value ^ random;
		}
	}

	/// <summary>
	/// Shared mask used by every masked property of every instance and by InitShield. Changing it
	/// alters what properties set earlier read back.
	/// </summary>
	public static int random = 0;
	public static List<Shield> listShields = new List<Shield>();
	/// <summary>
	/// Holds three sprite names, the same count as the shields InitShield adds.
	/// </summary>
	public static string[] listShieldSpriteNames = new string[3]{ "Store_Shield_level01", "Store_Shield_level02", "Store_Shield_level03" };
	
	public static TileObject.Type[] shopResourceBuildings = new TileObject.Type[] {
		TileObject.Type.ELIXIR_COLLECTOR,
		TileObject.Type.ELIXIR_STORAGE,
		TileObject.Type.GOLD_MINE,
		TileObject.Type.GOLD_STORAGE,
		TileObject.Type.BUILDERS_HUT,
		TileObject.Type.DARK_ELIXIR_STORAGE,
		TileObject.Type.DARK_ELIXIR_DRILL
	 };

	public static TileObject.Type[] shopArmyBuildings = new TileObject.Type[] {
		TileObject.Type.ARMY_CAMP,
		TileObject.Type.BARRACK,
		TileObject.Type.LABORATORY,
		TileObject.Type.SPELL_FACTORY,
		TileObject.Type.BARBARIAN_KING_ALTAR,
		TileObject.Type.DARK_BARRACK,
		TileObject.Type.ARCHER_QUEEN_ALTAR
	};
	
	/// <summary>
	/// IsDefensiveBuilding and IsBuilding both read this array, so WALL and the trap types count as
	/// defensive.
	/// </summary>
	public static TileObject.Type[] shopDefenseBuildings = new TileObject.Type[] {
		TileObject.Type.CANNON,
		TileObject.Type.ARCHER_TOWER,
		TileObject.Type.WALL,
		TileObject.Type.MORTAR,
		TileObject.Type.BOMB,
		TileObject.Type.AIR_DEFENSE,
		TileObject.Type.SPRING_TRAP,
		TileObject.Type.WIZARD_TOWER,
		TileObject.Type.AIR_BOMB,
		TileObject.Type.GIANT_BOMB,
		TileObject.Type.HIDDEN_TESLA,
		TileObject.Type.SEEKING_AIR_MINE,
		TileObject.Type.X_BOW,
		TileObject.Type.INFERNO_TOWER
	};
	
	public static TileObject.Type[] otherBuildings = new TileObject.Type[] {
		TileObject.Type.TOWN_HALL,
		TileObject.Type.CLAN_CASTLE
	};
	
	public static TileObject.Type[] shopDecorations = new TileObject.Type[] {
		TileObject.Type.FLAG,
		TileObject.Type.STATUE,
		TileObject.Type.TORCH,
		TileObject.Type.FLOWER_BED1,
		TileObject.Type.FLOWER_BED2,
		TileObject.Type.FLOWER_BED3,
		TileObject.Type.PALM_TREE,
		TileObject.Type.RALLY_FLAG,
		TileObject.Type.FLAG_FOLAIM,
		TileObject.Type.FLAG_JOLLY_ROGER,
		TileObject.Type.FLAG_KHAMBALA,
		TileObject.Type.FLAG_LAYEKTHAR,
		TileObject.Type.FLAG_TELFAZ
	};
	
	/// <summary>
	/// Contains exactly the entries of trees and bushes combined.
	/// </summary>
	public static TileObject.Type[] vegetations = new TileObject.Type[] {
		TileObject.Type.MUSHROOM,
		TileObject.Type.BUSH,
		TileObject.Type.TRUNK1,	
		TileObject.Type.TRUNK2,	
		TileObject.Type.TRUNK_FALLEN,
		TileObject.Type.SMALL_TREE,
		TileObject.Type.MEDIUM_TREE,
		TileObject.Type.LARGE_TREE 
	};
	
	public static TileObject.Type[] trees = new TileObject.Type[] {
		TileObject.Type.SMALL_TREE,
		TileObject.Type.MEDIUM_TREE,
		TileObject.Type.LARGE_TREE 
	};
	
	public static TileObject.Type[] bushes = new TileObject.Type[] {
		TileObject.Type.MUSHROOM,
		TileObject.Type.BUSH,
		TileObject.Type.TRUNK1,	
		TileObject.Type.TRUNK2,
		TileObject.Type.TRUNK_FALLEN
	};
	
	public static TileObject.Type[] rocks = new TileObject.Type[] {
		TileObject.Type.SMALL_STONE1,
		TileObject.Type.SMALL_STONE2,
		TileObject.Type.SMALL_STONE3,
		TileObject.Type.SMALL_STONE4,
		TileObject.Type.PILLAR_STONE,
		TileObject.Type.LARGE_STONE
	};
	
	public static TileObject.Type[] tombStones = new TileObject.Type[] {
		TileObject.Type.TOMB_STONE,
        TileObject.Type.DARK_TOMB_STONE
	};
	
	/// <summary>
	/// Every entry here is also in shopDefenseBuildings.
	/// </summary>
	public static TileObject.Type[] noBuilderDefenseBuildings = new TileObject.Type[] {
		TileObject.Type.BOMB,
		TileObject.Type.GIANT_BOMB,
		TileObject.Type.SPRING_TRAP,
		TileObject.Type.AIR_BOMB,
		TileObject.Type.SEEKING_AIR_MINE
  };
	
	/// <summary>
	/// Each shield takes the matching index of the GameConstants price, cooldown and duration
	/// arrays, XOR-ed with the current random before being passed on. Clearing first keeps repeated
	/// calls at three entries.
	/// </summary>
	public static void InitShield()
	{
		listShields.Clear ();
		listShields.Add (new Shield ("ONE DAY SHIELD", Shield.Type.ONEDAY, GameConstants.PURCHASE_SHIELD_PRICES [0] ^ random, GameConstants.PURCHASE_SHIELD_COOLDOWN_SECONDS [0] ^ random, GameConstants.PURCHASE_SHIELD_DURATION_SECONDS [0] ^ random, BuildingReference.ListType.SHIELDS));
		listShields.Add (new Shield ("TWO DAY SHIELD", Shield.Type.TWODAY, GameConstants.PURCHASE_SHIELD_PRICES [1] ^ random, GameConstants.PURCHASE_SHIELD_COOLDOWN_SECONDS [1] ^ random, GameConstants.PURCHASE_SHIELD_DURATION_SECONDS [1] ^ random, BuildingReference.ListType.SHIELDS));
		listShields.Add (new Shield ("ONE WEEK SHIELD", Shield.Type.ONEWEEK, GameConstants.PURCHASE_SHIELD_PRICES [2] ^ random, GameConstants.PURCHASE_SHIELD_COOLDOWN_SECONDS [2] ^ random, GameConstants.PURCHASE_SHIELD_DURATION_SECONDS [2] ^ random, BuildingReference.ListType.SHIELDS));
	}

	/// <summary>
	/// Linear membership test. IsTree, IsBush, IsTombStone and IsDefensiveBuilding use the same
	/// pattern over their own arrays.
	/// </summary>
	public static bool IsRock(TileObject.Type aType)
	{
		for (int i = 0; i < rocks.Length; i++) 
		{
			if (rocks[i] == aType)
				return true;
		}
		return false;
	}

	public static bool IsTree(TileObject.Type aType)
	{
		for (int i =0; i < trees.Length; i++)
		{
			if (trees[i] == aType)
				return true;
		}
		return false;
	}

	public static bool IsBush(TileObject.Type aType)
	{
		for(int i = 0; i < bushes.Length; i++)
		{
			if (bushes[i] == aType)
				return true;
		}
		return false;
	}

	public static bool IsDefensiveBuilding(TileObject.Type aType)
	{
		for(int i = 0; i < shopDefenseBuildings.Length ; i++)
		{
			if (shopDefenseBuildings[i] == aType)
				return true;
		}
		return false;
	}
	
	/// <summary>
	/// Returns true for resource, army, defense, other and decoration types. Vegetation, rocks and
	/// tomb stones are not in these arrays, so they return false.
	/// </summary>
	public static bool IsBuilding(TileObject.Type aType)
	{
		for(int i = 0; i < shopResourceBuildings.Length; i++)
		{
			if (shopResourceBuildings[i] == aType) return true;
		}
		for(int i = 0; i < shopArmyBuildings.Length; i++)
		{
			if (shopArmyBuildings[i] == aType) return true;
		}
		for(int i = 0; i < shopDefenseBuildings.Length; i++)
		{
			if (shopDefenseBuildings[i] == aType) return true;
		}
		for(int i = 0; i < otherBuildings.Length; i++)
		{
			if (otherBuildings[i] == aType) return true;
		}
		for(int i = 0; i < shopDecorations.Length; i++)
		{
			if (shopDecorations[i] == aType) return true;
		}
		return false;
	}
	
	public static bool IsTombStone(TileObject.Type aType)
	{
		for(int i = 0; i < tombStones.Length; i++)
		{
			if (tombStones[i] == aType) return true;
		}
		return false;
	}

	/// <summary>
	/// Tries the subclass tables in this order: resources, army, defensive, other, decorations,
	/// obstacles. It returns the first hit, so a type present in two tables resolves to the earlier
	/// table. DecorationReference.Get logs on a miss, so any lookup that reaches the obstacles
	/// table writes that log line first.
	/// </summary>
	public static BuildingReference Get (TileObject.Type aType, int level = 1)
	{
		BuildingReference aBuildingReference = null;

		aBuildingReference = ResourceBuildingReference.Get (aType, level);
		if (aBuildingReference != null) {
			return aBuildingReference;
		}
		
		aBuildingReference = ArmyBuildingReference.Get(aType, level);
		if (aBuildingReference != null) {
			return aBuildingReference;
		}
		
		aBuildingReference = DefensiveBuildingLevelReference.Get(aType, level);
		if (aBuildingReference != null) {
			return aBuildingReference;
		}
	
		aBuildingReference = OtherBuildingReference.Get(aType, level);
		if (aBuildingReference != null) {
			return aBuildingReference;
		}
		
		aBuildingReference = DecorationReference.Get(aType, level);
		if (aBuildingReference != null) {
			return aBuildingReference;
		}

		aBuildingReference = ObstacleReference.Get(aType, level);
		if (aBuildingReference != null) {
			return aBuildingReference;
		}		

		return null;
	}
	
	/// <summary>
	/// Goes straight to the one table chosen by aListType. Decorations ignore level, and obstacles
	/// and graves always ask for level 0. MISC, WALL and SHIELDS have no table here, so they reach
	/// the error log and return null.
	/// </summary>
	public static BuildingReference Get (TileObject.Type aType, ListType aListType, int level=1) {
		switch (aListType) 
		{
		case BuildingReference.ListType.MISC:
		break;
		
		case BuildingReference.ListType.RESOURCES: 
		return ResourceBuildingReference.Get (aType, level);

		case BuildingReference.ListType.ARMY:
		return ArmyBuildingReference.Get(aType, level);

		case BuildingReference.ListType.DEFENSES:
		return DefensiveBuildingLevelReference.Get(aType, level);

		case BuildingReference.ListType.OTHER_BUILDING:
		return OtherBuildingReference.Get(aType, level);

		case BuildingReference.ListType.DECORATIONS:
		return DecorationReference.Get(aType);

		case BuildingReference.ListType.OBSTACLES:
		return ObstacleReference.Get(aType, 0);
        
    case BuildingReference.ListType.GRAVE:
      return ObstacleReference.Get(aType, 0);
		}
		Debug.LogError("can not find building reference "+ aType);
		return null;
	}

	/// <summary>
	/// Scratch fields shared by the two town hall count methods; each call overwrites them.
	/// </summary>
	private TownHallLevelReference townHallLevelRef;
	private int numCurrentBuilding;

	/// <summary>
	/// numBuilding is indexed by town hall level minus one. Example: with limits {1, 2, 2, 3}, town
	/// hall level 2 and one building placed, the test is 1 &lt; 2, so another can be built.
	/// </summary>
	public virtual bool PassTownHallRequireToBuild()
	{
		townHallLevelRef = TownHallLevelReference.Get(type);
		numCurrentBuilding = ObjectManager.GetNumbObject ((int) type);
		
		if (numCurrentBuilding < townHallLevelRef.numBuilding [HUDUser.Instance.GetTownHallLevel () - 1]) {
			return true;
		} else {
			return false;
		}
	}

    /// <summary>
    /// Returns the first 1-based town hall level whose limit exceeds the current count, or -1 if no
    /// level does. With limits {1, 2, 2, 3} and two built, it returns 4. With isMultipleBuild the
    /// count becomes 3, no limit exceeds it, and it returns -1.
    /// </summary>
    public int GetNextTownHalLevelToBuildMore(bool isMultipleBuild = false)
    {
        townHallLevelRef = TownHallLevelReference.Get(type);
        numCurrentBuilding = ObjectManager.GetNumbObject((int)type);

        if (isMultipleBuild)
        {
            // Counts one extra building, so the result is the level that allows one more beyond
            // the current count plus one.
            numCurrentBuilding++;
        }

        for (int i = 0; i < townHallLevelRef.numBuilding.Length; i++)
        {
            if (townHallLevelRef.numBuilding[i] > numCurrentBuilding)
                return i + 1;
        }

        return -1;
    }


	/// <summary>
	/// Passes when the row's required town hall level is at or below the player's current level.
	/// Example: a requirement of 5 at level 5 passes.
	/// </summary>
	public virtual bool PassTownHallRequireToUpgrade()
	{
        if (townHallRequire <= HUDUser.Instance.GetTownHallLevel())
        {
			return true;
		} else {
			return false;
		}
	}

	/// <summary>
	/// Searches the list filled by InitShield. Before that call, or for a type not in the list, it
	/// logs an error and returns null.
	/// </summary>
	public static Shield Get(Shield.Type aType)
	{
		foreach(Shield s in listShields)
		{
			if(s.type == aType)
			{
				return s;
			}
		}
		Debug.LogError ("can not find building reference "+ aType);
		return null;
	}

    /// <summary>
    /// The base version returns WALL for any aType. It is virtual, so a subclass can map codes in
    /// its own way.
    /// </summary>
    public virtual TileObject.Type ConverToTileObjectType(int aType)
    {
        return TileObject.Type.WALL;
    }
}
