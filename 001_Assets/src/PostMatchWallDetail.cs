/*
 * Loads spell and town-hall level tables from CSV text into static lists and answers lookups
 * against them. SpellReference holds per-type spell data (radius, pulses, timing, factory
 * requirement). SpellLevelReference holds per-type-and-level costs and effects and links each row
 * to its SpellReference. TownHallLevelReference holds how many of each building type are allowed
 * at town hall levels 1 to 10. Each Init clears its list and refills it through CSVReader.
 * SpellReference.Init must run before SpellLevelReference.Init because every level row looks up
 * its spell type while it is built.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One row of the SpellLevels table: costs, timing and effect values for a single spell type at a
/// single level.
/// </summary>
public class SpellLevelReference
{
	public int		type;
	public int 		level;
	public SpellReference spellRef;

	/// <summary>
	/// Each numeric property below stores its value XORed with BuildingReference.random and XORs it
	/// again on read. A read returns what was set only while BuildingReference.random stays
	/// unchanged between the set and the get, and the private field never holds the plain number.
	/// </summary>
	private int		mBuildCostElixir;
	public int 		buildCostElixir
	{
		get
		{
			return mBuildCostElixir ^ BuildingReference.random;
	  	}
		set
		{
			mBuildCostElixir = value ^ BuildingReference.random;
		}
	}

	private int		mUpgradeCostElixir;
	public int 		upgradeCostElixir
	{
		get
		{
			return mUpgradeCostElixir ^ BuildingReference.random;
	  	}
		set
		{
			mUpgradeCostElixir = value ^ BuildingReference.random;
		}
	}

	private int		mUpgradeTimeHours;
	public int 		upgradeTimeHours
	{
		get
		{
			return mUpgradeTimeHours ^ BuildingReference.random;
	  	}
		set
		{
			mUpgradeTimeHours = value ^ BuildingReference.random;
		}
	}

	private int mLabLevelReq;
	public int labLevelReq
	{
		get
		{
			return mLabLevelReq ^ BuildingReference.random;
	  	}
		set
		{
			mLabLevelReq = value ^ BuildingReference.random;
		}
	}

	private int mTotalEffect;
	public int totalEffect
	{
		get
		{
			return mTotalEffect ^ BuildingReference.random;
	  	}
		set
		{
			mTotalEffect = value ^ BuildingReference.random;
		}
	}

	private int mEffectPerPulse;
	public int effectPerPulse
	{
		get
		{
			return mEffectPerPulse ^ BuildingReference.random;
	  	}
		set
		{
			mEffectPerPulse = value ^ BuildingReference.random;
		}
	}

	private int mDamageBoost;
	public int damageBoost
	{
		get
		{
			return mDamageBoost ^ BuildingReference.random;
	  	}
		set
		{
			mDamageBoost = value ^ BuildingReference.random;
		}
	}

	private int mSpeedBoost;
	public int speedBoost
	{
		get
		{
			return mSpeedBoost ^ BuildingReference.random;
	  	}
		set
		{
			mSpeedBoost = value ^ BuildingReference.random;
		}
	}

	private int mSizeLimit;
	public int sizeLimit
	{
		get
		{
			return mSizeLimit ^ BuildingReference.random;
	  	}
		set
		{
			mSizeLimit = value ^ BuildingReference.random;
		}
	}

	private int mDuration;
	public int duration
	{
		get
		{
			return mDuration ^ BuildingReference.random;
	  	}
		set
		{
			mDuration = value ^ BuildingReference.random;
		}
	}

	/// <summary>
	/// The assignments go through the property setters, so every numeric argument is stored in its
	/// XORed form. spellRef is resolved here, which needs the Spells table already loaded; if no
	/// spell of this type exists, it is left null.
	/// </summary>
	public SpellLevelReference(int aType, int aLevel, int aBuildCostGold, int aUpgCostElixir, int aUpgTime, int aLabLevelReq,
	                    int aTotalEffect, int aEffectPerPulse, int aDmgBoost, int aSpeedBoost, int aSizeLimit, int aDuration)
	{
		type = aType;
		level = aLevel;
		buildCostElixir = aBuildCostGold;
		upgradeCostElixir = aUpgCostElixir;
		upgradeTimeHours = aUpgTime;
		labLevelReq = aLabLevelReq;
		totalEffect = aTotalEffect;
		effectPerPulse = aEffectPerPulse;
		damageBoost = aDmgBoost;
		speedBoost = aSpeedBoost;
		sizeLimit = aSizeLimit;
		duration = aDuration;
		spellRef = SpellReference.Get(type);
	}


	/// <summary>
	/// Shared by every lookup below, filled only by Init and searched in insertion order.
	/// </summary>
	private static List<SpellLevelReference> listSpells = new List<SpellLevelReference>();
	
	public static void Init(string data)
	{
		// Clearing first makes a second Init replace the table rather than append to it.
		listSpells.Clear();
		int rows = 0;
		// rows receives the row count, and item is indexed as [row, column].
		string[,] item = CSVReader.GetDataReference("SpellLevels", data, out rows);
		
		for (int i = 0; i < rows; i++)
		{
			// Columns 0 to 2 must hold numbers or int.Parse throws. Columns 3 to 11 get a "0"
			// prefix, so an empty cell parses as 0, while "25" becomes "025" and still gives 25.
			listSpells.Add(new SpellLevelReference(int.Parse(item[i,0]), int.Parse(item[i,1]), int.Parse(item[i,2]), int.Parse("0"+item[i,3]),
			                              int.Parse("0"+item[i,4]), int.Parse("0"+item[i,5]), int.Parse("0"+item[i,6]), int.Parse("0"+item[i,7]),
			                              int.Parse("0"+item[i,8]), int.Parse("0"+item[i,9]), int.Parse("0"+item[i,10]), int.Parse("0"+item[i,11])));	
		}
	}
	
	/// <summary>
	/// Returns the first row matching both type and level, with level defaulting to 1, and logs and
	/// returns null when none matches.
	/// </summary>
	public static SpellLevelReference Get(int type, int level = 1)
	{
		int numb = listSpells.Count;

		for (int i = 0; i < numb; i++)
		{
			if (listSpells[i].type == type && listSpells[i].level == level)
			{
				return listSpells[i];
			}
		}

        Utils.Log("SpellLevelReference Get Error " + type);		
		return null;
	}

	//set strike properties for Battle. Strike will keep strike all the time, its strike properties is based on current selecting type & level spells - passed parameters
	//battle update will change strike level only when user upgrade spell. Current strike properties is not affected by total of current created spell in current battle
	//Btw, current strike properties are set when first strike appear during battle and keep strike properties until user changes the spell's type or level 
    public static void SetProperties(int spellType, int spellLevel, out int hitDamage, out int damageBoost, out int speedBoost, out int sizeLimit)
	{
        // Zeroing first means an unknown type/level pair leaves all four outputs at 0.
        hitDamage = damageBoost = speedBoost = sizeLimit = 0;
		int numb = listSpells.Count;
		// The loop has no break, so if the table held duplicate type/level rows, the last one
		// would supply the values.
		for (int i = 0; i < numb; i++)
		{
			if (listSpells[i].type == spellType && listSpells[i].level == spellLevel)
			{
                // hitDamage is taken from the per-pulse effect, not from totalEffect.
                hitDamage = listSpells[i].effectPerPulse;
				damageBoost = listSpells[i].damageBoost;
				speedBoost = listSpells[i].speedBoost;
                sizeLimit = listSpells[i].sizeLimit;
			}
		}
	}

	/// <summary>
	/// Returns the duration of the first matching row, or 1 when the type/level pair is not in the
	/// table.
	/// </summary>
	public static int GetSpellDuration(int spellType, int spellLevel)
	{
		int numb = listSpells.Count;
		for (int i = 0; i < numb; i++)
		{
			if (listSpells[i].type == spellType && listSpells[i].level == spellLevel)
			{
				return listSpells[i].duration;
			}
		}
		return 1;
	}

	/// <summary>
	/// Compares against the factory requirement stored on the spell type's SpellReference, which is
	/// the same for every level of that type.
	/// </summary>
	public bool Unlocked(int spellFactoryLevel)
	{
		return spellFactoryLevel >= spellRef.spellFactoryReq;
	}
	
	/// <summary>
	/// With labLevelReq 3, labLevel 3 gives true and labLevel 2 gives false.
	/// </summary>
	public bool CanUpgrade(int labLevel)
	{
		return labLevel >= labLevelReq;
	}
}

/// <summary>
/// One row of the Spells table: data for a spell type that does not change with its level.
/// </summary>
public class SpellReference 
{
	public int		type;
	public string	displayName;
	
	private float	radius; //spell damaging radius for each pulseNumb.  If unit is not within the radius of the strike, the strike will not affect it.
	private float	strikeArea; //spell size number.
	
	public int		numbPulse; //how many pulse of a spell. Ex, lightning - 5 (once lauched, continue to strike 5 times)
	public float	timeBetweenPulse;//how long between pulse(0 for lightning - on how long delay between a lightning spell)
	public int 		createTimeMin;
	private int		boostTimeSec;//how long is the effect lasts - 5 seconds
    public int       spellFactoryReq;
    public int       maxLevel;
	
	public SpellReference (string aName, int aType, float aRadius, float aStrikeArea, int aNumbPulse, float aTimeBetweenPulse, 
	                       int aCreateTimeMin, int aBoostTimeSec, int aSpellFacReq, int aMaxLevel)
	{
		displayName = aName;
		type = aType;
		radius = aRadius;
		strikeArea = aStrikeArea;
		numbPulse = aNumbPulse;
		timeBetweenPulse = aTimeBetweenPulse;
		createTimeMin = aCreateTimeMin;
		boostTimeSec = aBoostTimeSec;
		spellFactoryReq = aSpellFacReq;
        maxLevel = aMaxLevel;
	}
	
	/// <summary>
	/// Spell type ids start at 16, and TOTAL is one past the last id so that IsSpell can use it as
	/// an upper bound.
	/// </summary>
	public enum Type
	{	
		LIGHTNING = 16,
		HEALING = 17,
		RAGE = 18,
		JUMP = 19,
		FREEZE = 20,
		TOTAL = 21
	};
	
	private static List<SpellReference> listSpells = new List<SpellReference>();
	
	public static void Init(string data)
	{
		listSpells.Clear();
		int rows = 0;
		string[,] item = CSVReader.GetDataReference("Spells", data, out rows);
		
		for (int i = 0; i < rows; i++)
		{
			// The name is trimmed. Columns 2 and 5 are parsed without the "0" prefix, so they must
			// be present, while the other numeric columns treat an empty cell as 0.
			// InvariantCulture makes the dot the decimal separator on any device locale, and
			// "0"+"1.5" still parses as 1.5.
			listSpells.Add(new SpellReference(item[i,0].Trim(), int.Parse("0"+item[i,1]), float.Parse(item[i,2], System.Globalization.CultureInfo.InvariantCulture), float.Parse("0"+item[i,3], System.Globalization.CultureInfo.InvariantCulture), 
			                                  int.Parse("0"+item[i,4]), float.Parse(item[i,5], System.Globalization.CultureInfo.InvariantCulture), int.Parse("0"+item[i,6]), 
			                                  int.Parse("0"+item[i,7]), int.Parse("0"+item[i,8]), int.Parse("0"+item[i,9])));
		}
	}
	
	/// <summary>
	/// Linear search for the first row of this type; logs and returns null on a miss.
	/// </summary>
	public static SpellReference Get(int type)
	{
		foreach (SpellReference obj in listSpells)
		{
			if (obj.type == type)
			{
				return obj;
			}
		}

        Utils.Log("SpellReference Get Error " + type);		
		return null;
	}
	
    /// <summary>
    /// Gathers everything a strike needs: values for the whole type from this table and values for
    /// the level from SpellLevelReference. Every output starts at 0, so an unknown type returns all
    /// zeros.
    /// </summary>
    public static void SetProperties(int spellType, int spellLevel, out int strikeArea, out float strikeInterval, out int numStrike, out int effectTime, out float damageRadius, out int hitDamage, out int damageBoost, out int speedBoost, out int sizeLimit)
	{
		strikeInterval = damageRadius = 0;
		strikeArea = numStrike = effectTime = hitDamage = damageBoost = speedBoost = sizeLimit = 0;
		
		foreach (SpellReference obj in listSpells)
		{
			if (obj.type == spellType)
			{
                // Rounds the area up to a whole number, so 2.3 becomes 3.
                strikeArea = (int)Mathf.Ceil(obj.strikeArea);
                strikeInterval = obj.timeBetweenPulse;
                numStrike = obj.numbPulse;
                effectTime = obj.boostTimeSec;
                damageRadius = obj.radius;
				
				// Overwrites the four level-dependent outputs; if the level is not in the table,
				// that call sets them to 0.
				SpellLevelReference.SetProperties(spellType, spellLevel, out hitDamage, out damageBoost, out speedBoost, out sizeLimit);
			}
		}
	}

	/// <summary>
	/// Returns boostTimeSec of the RAGE row as a float, or 0 if no RAGE row was loaded.
	/// </summary>
	public static float GetRageEffectTime()
	{
		foreach (SpellReference obj in listSpells)
		{
			if (obj.type == (int)SpellReference.Type.RAGE)
			{
				return obj.boostTimeSec;
			}
		}

		return 0;
	}

	/// <summary>
	/// Relies on Get, so the type must exist in the table for the comparison to be made.
	/// </summary>
	public static bool Unlocked(int type, int spellFactoryLevel)
	{
		return spellFactoryLevel >= Get(type).spellFactoryReq;
	}


	/// <summary>
	/// True for ids 16 through 20; 21 (TOTAL) is excluded by the strict upper bound.
	/// </summary>
	public static bool IsSpell(int utype)
	{
		return utype >= (int)SpellReference.Type.LIGHTNING && utype < (int)SpellReference.Type.TOTAL;
	}
}

/// <summary>
/// One row of the TownHallLevel table: how many buildings of one type are allowed at each town hall
/// level.
/// </summary>
public class TownHallLevelReference  
{
	public TileObject.Type	type;
	/// <summary>
	/// Index 0 is town hall level 1 and index 9 is level 10, so callers read numBuilding[level - 1]
	/// with level in 1 to 10.
	/// </summary>
	public int[] numBuilding = new int[10];
	
	public TownHallLevelReference (int type, int level1, int level2, int level3,int level4, int level5, int level6, int level7, int level8, int level9, int level10)
	{
		this.type = (TileObject.Type)type;
		this.numBuilding[0] = level1;
		this.numBuilding[1] = level2;
		this.numBuilding[2] = level3;
		this.numBuilding[3] = level4;
		this.numBuilding[4] = level5;
		this.numBuilding[5] = level6;
		this.numBuilding[6] = level7;
		this.numBuilding[7] = level8;
		this.numBuilding[8] = level9;
		this.numBuilding[9] = level10;
	}
	
	private static List<TownHallLevelReference> listBuildings = new List<TownHallLevelReference>();
	
	public static void Init(string data)
	{
		listBuildings.Clear();
		
		int rows = 0;
		string[,] item = CSVReader.GetDataReference("TownHallLevel", data, out rows);
		
		for (int i = 0; i < rows; i++)
		{
			// Column 0 is the building type and must be numeric. Columns 1 to 10 map to levels 1
			// to 10, and the "0" prefix turns empty cells into 0.
			listBuildings.Add(new TownHallLevelReference(int.Parse(item[i, 0]), int.Parse("0"+item[i, 1]), int.Parse("0"+item[i, 2]), int.Parse("0"+item[i, 3]), 
			                                             int.Parse("0"+item[i, 4]), int.Parse("0"+item[i, 5]), int.Parse("0"+item[i, 6]), int.Parse("0"+item[i, 7]),
			                                             int.Parse("0"+item[i, 8]), int.Parse("0"+item[i, 9]), int.Parse("0"+item[i, 10])));		
		}
	}

	/// <summary>
	/// Compares against the stored TileObject.Type. The first match wins, and a miss logs and
	/// returns null.
	/// </summary>
	public static TownHallLevelReference Get(TileObject.Type type)
	{
		int numb = listBuildings.Count;
		for (int i = 0; i < numb; i++)
		{
			if (listBuildings[i].type == type)
			{
				return listBuildings[i];
			}
		}

        Utils.Log("TownHallLevelReference Get Error " + type);		
		return null;
	}
	
	public enum Type
	{
		CANNON = 0,
		ARCHER_TOWER = 1,
		MORTAR = 2,
		AIR_DEFENSE = 3,	
		WIZARD_TOWER = 4,
		HIDDEN_TESLA = 5,
		X_BOW = 6,
		WALL = 7,
		BOMB = 8,
		SPRING_TRAP = 9,
		GIANT_BOMB = 10,
		AIR_BOMB = 11,
		SEEKING_AIR_MINE = 12,
		GOLD_MINE = 13,
		ELIXIR_COLLECTOR = 14,
		DARK_ELIXIR_DRILL = 15,
		GOLD_STORAGE=16,
		ELIXIR_STORAGE=17,
		DARK_ELIXIR_STORAGE=18,
		BUILDERS_HUT = 19,
		BARRACK = 20,
		DARK_BARRACK = 21,
		BARBARIAN_KING_ALTAR = 22,
		ARCHER_QUEEN_ALTAR = 23,
		ARMY_CAMP = 24,
		LABORATORY = 25,
		SPELL_FACTORY = 26,
		TOWN_HALL = 27,		
		CLAN_CASTLE = 28
	};
	
	/// <summary>
	/// Allowed count for this type at the player's current town hall level, as read from HUDUser.
	/// </summary>
	public static int GetNumbBuildingsAtCrtTownLevel(TileObject.Type type)
	{
		TownHallLevelReference r = TownHallLevelReference.Get(type);
		return r.numBuilding[HUDUser.Instance.GetTownHallLevel() - 1];
	}
	
	/// <summary>
	/// Returns how many more of this type the current town hall level allows than the level held in
	/// the matching shop tab's showNewBuilding. With numBuilding {1,2,2,3,...}, town hall 4 and
	/// showNewBuilding 2, the result is 3 - 2 = 1. The lists are checked as decorations, resources,
	/// army, then defenses, and the first one containing the type decides. A type in none of them
	/// gives 0. The index needs showNewBuilding between 1 and 10.
	/// </summary>
	public static int GetShowingNewNumbBuiling(TileObject.Type type)
	{
		TownHallLevelReference r = TownHallLevelReference.Get(type);
		if (System.Array.IndexOf(BuildingReference.shopDecorations, type) >= 0)//decorations
		{
			return r.numBuilding[HUDUser.Instance.GetTownHallLevel() - 1] - 
				r.numBuilding[UIShopDecorations.showNewBuilding-1];
		}
		else if (System.Array.IndexOf(BuildingReference.shopResourceBuildings, type) >= 0)//resources
		{
			return r.numBuilding[HUDUser.Instance.GetTownHallLevel() - 1] - 
				r.numBuilding[UIShopResources.showNewBuilding-1];
		}
		else if (System.Array.IndexOf(BuildingReference.shopArmyBuildings, type) >= 0)//army
		{
			return r.numBuilding[HUDUser.Instance.GetTownHallLevel() - 1] - 
				r.numBuilding[UIShopArmy.showNewBuilding-1];
		}
		else if (System.Array.IndexOf(BuildingReference.shopDefenseBuildings, type) >= 0)//defenses
		{
			return r.numBuilding[HUDUser.Instance.GetTownHallLevel() - 1] - 
				r.numBuilding[UIShopDefenses.showNewBuilding-1];
		}
		else
		{
			return 0;
		}
	}
	
	/// <summary>
	/// Sums, over each table row whose type is in the chosen shop list, the count allowed now minus
	/// the count allowed at that tab's showNewBuilding level. A tab whose showNewBuilding is 0 or
	/// less contributes nothing, which also keeps the index from reaching -1.
	/// </summary>
	public static int GetNewBuildingsNum(BuildingReference.ListType aListType)
	{
		// Read once before the loop so every row uses the same level.
		int curTownHallLevel = HUDUser.Instance.GetTownHallLevel();
		int result = 0;//the amount of the new buildings
		for (int i=0; i<listBuildings.Count; i++)
		{	
			switch (aListType)
			{
			case BuildingReference.ListType.RESOURCES:
				if (System.Array.IndexOf(BuildingReference.shopResourceBuildings, listBuildings[i].type) >= 0 &&
				    UIShopResources.showNewBuilding > 0)
				{
					result += listBuildings[i].numBuilding[curTownHallLevel - 1] - 
						listBuildings[i].numBuilding[UIShopResources.showNewBuilding-1];
				}
				break;
			case BuildingReference.ListType.DECORATIONS:
				if (System.Array.IndexOf(BuildingReference.shopDecorations, listBuildings[i].type) >= 0 &&
				    UIShopDecorations.showNewBuilding > 0)
				{
					result += listBuildings[i].numBuilding[curTownHallLevel - 1] - 
						listBuildings[i].numBuilding[UIShopDecorations.showNewBuilding-1];
				}
				break;
			case BuildingReference.ListType.ARMY:
				if (System.Array.IndexOf(BuildingReference.shopArmyBuildings, listBuildings[i].type) >= 0 &&
				    UIShopArmy.showNewBuilding > 0)
				{
					result += listBuildings[i].numBuilding[curTownHallLevel - 1] - 
						listBuildings[i].numBuilding[UIShopArmy.showNewBuilding-1];
				}
				break;
			case BuildingReference.ListType.DEFENSES:
				if (System.Array.IndexOf(BuildingReference.shopDefenseBuildings, listBuildings[i].type) >= 0 &&
				    UIShopDefenses.showNewBuilding > 0)
				{
					result += listBuildings[i].numBuilding[curTownHallLevel - 1] - 
						listBuildings[i].numBuilding[UIShopDefenses.showNewBuilding-1];
				}
				break;
			}	
		}	
		
		return result;
	}
	
	/// <summary>
	/// Same per-tab difference as GetNewBuildingsNum, but summed over all four tabs and using the
	/// passed town hall level instead of the HUD one. A type listed in more than one shop list is
	/// counted once per list.
	/// </summary>
	public static int GetTotalNewBuildingsNum(int townHallLevel)
	{
		int result = 0;//the amount of the new buildings
		for (int i=0; i<listBuildings.Count; i++)
		{	
			if (System.Array.IndexOf(BuildingReference.shopResourceBuildings, listBuildings[i].type) >= 0 &&
			    UIShopResources.showNewBuilding > 0)
			{
				result += listBuildings[i].numBuilding[townHallLevel - 1] - 
					listBuildings[i].numBuilding[UIShopResources.showNewBuilding-1];
			}
				
			if (System.Array.IndexOf(BuildingReference.shopDecorations, listBuildings[i].type) >= 0 &&
			    UIShopDecorations.showNewBuilding > 0)
			{
				result += listBuildings[i].numBuilding[townHallLevel - 1] - 
					listBuildings[i].numBuilding[UIShopDecorations.showNewBuilding-1];
			}

			if (System.Array.IndexOf(BuildingReference.shopArmyBuildings, listBuildings[i].type) >= 0 &&
			    UIShopArmy.showNewBuilding > 0)
			{
				result += listBuildings[i].numBuilding[townHallLevel - 1] - 
					listBuildings[i].numBuilding[UIShopArmy.showNewBuilding-1];
			}
				
			if (System.Array.IndexOf(BuildingReference.shopDefenseBuildings, listBuildings[i].type) >= 0 &&
			    UIShopDefenses.showNewBuilding > 0)
			{
				result += listBuildings[i].numBuilding[townHallLevel - 1] - 
					listBuildings[i].numBuilding[UIShopDefenses.showNewBuilding-1];
			}		
		}	
		
		return result;
	}


	//the amount of the new buildings, townhall level does not change 
	//numbBuilding[townHallLevel-1] refers to the new allowed amount of building after upgrade game, ObjectManager.GetNumbObject refers to the current amount of that building
	public static int GetTotalNewBuildingsNumAfterUpdateGame(int townHallLevel)
	{
		int result = 0;//the amount of the new buildings, townhall level does not change 
		for (int i=0; i<listBuildings.Count; i++)
		{	
			// Compares allowed counts with how many are actually placed, from
			// ObjectManager.GetNumbObject, for resource, army and defense types, and leaves
			// decorations out. A type found in several of these lists is counted once because the
			// checks are joined with or.
			if (System.Array.IndexOf(BuildingReference.shopResourceBuildings, listBuildings[i].type) >= 0  || System.Array.IndexOf(BuildingReference.shopArmyBuildings, listBuildings[i].type) >= 0 
				|| System.Array.IndexOf(BuildingReference.shopDefenseBuildings, listBuildings[i].type) >= 0)
			{
				// Allowed 4 at this level with 3 placed adds 1; more placed than allowed gives a
				// negative contribution.
				result += listBuildings[i].numBuilding[townHallLevel - 1] - 
					ObjectManager.GetNumbObject((int)listBuildings[i].type);
			}
		}	
		
		return result;
	}
}
