/*
 * Holds the static lookup data for combat unit types and the per-type combat stats loaded from a
 * CSV table. Init parses each row of the "CombatUnits" sheet into a SoldierReference instance and
 * keeps it in the shared listSoldiers list. The static getters and the SetUnitProperties overloads
 * find records in that list by unitType and copy out their fields, pulling level-dependent figures
 * from SoldierLevelReference. The static dictionaries map an integer unit key to sound, prefab,
 * sprite and atlas names, and a list order, for display and spawning. Most integer stats are
 * stored XORed with UnitTrainingManager.random and decoded in their getters.
 */
using UnityEngine;
using System.Collections.Generic;

public class SoldierReference
{
	//===============================================================//
	#region Unit Type
	//---------------------------------------------------------------//

	public enum AttackType
	{
		/// <summary>
		/// Values follow the order of attackList, so the CSV text "Melee" parses to 0 and "Ranged"
		/// to 1.
		/// </summary>
		MELEE = 0,
		RANGE,
	}

	/// <summary>
	/// Values follow the order of damageList, so GetDamageType builds keys such as
	/// "DamageType_SPLASH" from index 1.
	/// </summary>
	public enum DamageType
	{
		SINGLE = 0,
		SPLASH,
		AREA_SPLASH
	}

	/// <summary>
	/// Values follow the order of unitList ("Air", "Ground", "Total"), which Init uses for both
	/// unitGroup and attackTarget.
	/// </summary>
	public enum UnitGroup
	{
		AIR = 0,
		GROUND,
		TOTAL,
		/// <summary>
		/// These two aliases share the values 0 and 1, so enum ToString on 0 or 1 may return either
		/// name; GetTargets depends on that result to build its localization key.
		/// </summary>
		AIR_ATTACK = AIR,
		GROUND_ATTACK = GROUND
	}

	/// <summary>
	/// Values 0 to 15 are the troop-bar types; the dictionaries below also use the unnamed keys 16
	/// to 20 for the five spells.
	/// </summary>
	public enum UnitType
	{
		//Soldier
		BARBARIAN = 0,
		ARCHER,
		GOBLIN,
		GIANT,
		WALL_BREAKER,
		BALLOON,
		WIZARD,
		HEALER,
		DRAGON,
		PEKKA,
		MINION,
		VALKYRIE,
		HOG_RIDER,
		CASTLE_CLAN,
		BARBARIAN_KING,
		ARCHER_QUEEN,
		/// <summary>
		/// TOTAL equals 16, the same number the sprite tables use for the first spell icon key.
		/// </summary>
		TOTAL,
		/// <summary>
		/// 17 to 20 are left unnamed here, which leaves them free for the spell keys in the sprite
		/// and order tables.
		/// </summary>
		GOLEMITE = 21,
		GOLEM = 22,
		WITCH = 23,
		SCORPION = 24,
		
		BUILDER = 30,
		VILLAGER_1 = 31,
		/// <summary>
		/// Takes 32 by following VILLAGER_1.
		/// </summary>
		VILLAGER_2,
		BOMBER = 33,
		DART_BLOWER = 34,
		BLACK_ARMY_MINION = 35,
		SOLDIER = 36,

		/// <summary>
		/// The last four members continue from SOLDIER and take 37 to 40.
		/// </summary>
		FAHAD,
		VILLAGER_3,
		VILLAGER_4,
		VILLAGER_5
	}

	// troop-bar slots of the clan castle troops (the rally point) and the heroes
	public const int RALLY_POINT_INDEX = (int)UnitType.CASTLE_CLAN;
	public const int KING_INDEX = (int)UnitType.BARBARIAN_KING;
	public const int QUEEN_INDEX = (int)UnitType.ARCHER_QUEEN;

	/// <summary>
	/// Types trained in the regular barracks; IsSoldier checks this list together with
	/// darkBarrackUnits.
	/// </summary>
	public static UnitType[] barrackUnits = new UnitType[]
	{
		UnitType.BARBARIAN,
		UnitType.ARCHER,
		UnitType.GIANT,
		UnitType.GOBLIN,
		UnitType.WALL_BREAKER,
		UnitType.BALLOON,
		UnitType.WIZARD,
		UnitType.HEALER,
		UnitType.DRAGON,
		UnitType.PEKKA
	};

	public static UnitType[] darkBarrackUnits = new UnitType[]
	{
		UnitType.MINION,
		UnitType.HOG_RIDER,
		UnitType.VALKYRIE,
		UnitType.GOLEM,
		UnitType.WITCH
	};

	/// <summary>
	/// Maps an integer unit key to a sound name; some keys share a name, for example every villager
	/// and both soldier entries.
	/// </summary>
	public static Dictionary<int, string> soundNames = new Dictionary<int, string>()
	{
		{(int)UnitType.BARBARIAN, "Mercenary"},
		{(int)UnitType.ARCHER, "Archer"},
		{(int)UnitType.GOBLIN, "Saluki"},
		{(int)UnitType.GIANT, "Giant"},
		{(int)UnitType.WALL_BREAKER, "Gerbil"},
		{(int)UnitType.BALLOON, "Falcon"},
		{(int)UnitType.WIZARD, "Rifleman"},
		{(int)UnitType.HEALER, "DoveNet"},
		{(int)UnitType.DRAGON, "GiantFalcon"},
		{(int)UnitType.PEKKA, "Camel"},
		{(int)UnitType.MINION, "Locust"},
		{(int)UnitType.VALKYRIE, "Warrior"},
		{(int)UnitType.HOG_RIDER, "SheepRider"},
		{(int)UnitType.CASTLE_CLAN, "Castle_Clan"},
		{(int)UnitType.BARBARIAN_KING, "Hero"},
		{(int)UnitType.ARCHER_QUEEN, "Teacher"},
		{(int)UnitType.TOTAL, "None"},
		{(int)UnitType.GOLEM, "Robot"},
		{(int)UnitType.WITCH, "KittyKid"},
		{(int)UnitType.BUILDER, "Carpenter"},
		{(int)UnitType.VILLAGER_1, "VillagerA"},
		{(int)UnitType.VILLAGER_2, "VillagerA"},		
		{(int)UnitType.BOMBER, "SirMolotov"},
		{(int)UnitType.DART_BLOWER, "ElectricalTowerGunner"},
		{(int)UnitType.BLACK_ARMY_MINION, "BlackArmyMinion"},
		{(int)UnitType.SOLDIER, "Soldier"},
		{(int)UnitType.FAHAD, "Soldier"},
		{(int)UnitType.VILLAGER_3, "VillagerA"},
		{(int)UnitType.VILLAGER_4, "VillagerA"},
		{(int)UnitType.VILLAGER_5, "VillagerA"},
		{(int)UnitType.GOLEMITE, "RobotSmall"},
		{(int)UnitType.SCORPION, "Kitty"}
	};

	/// <summary>
	/// Maps an integer unit key to a prefab name; GetPrefabLevel gives the level that goes with it.
	/// </summary>
	public static Dictionary<int, string> prefabNames = new Dictionary<int, string>()
	{
		{(int)UnitType.BARBARIAN, "SoldierMer"},
		{(int)UnitType.ARCHER, "Sniper"},
		{(int)UnitType.GOBLIN, "Thief"},
		{(int)UnitType.GIANT, "Giant"},
		{(int)UnitType.WALL_BREAKER, "Detonator"},
		{(int)UnitType.BALLOON, "Quadcopter"},
		{(int)UnitType.WIZARD, "SirMolotov"},
		{(int)UnitType.HEALER, "Medic"},
		{(int)UnitType.DRAGON, "Dragon"},
		{(int)UnitType.PEKKA, "Knight"},
		{(int)UnitType.MINION, "JetTrooper"},
		{(int)UnitType.VALKYRIE, "FireFighter"},
		{(int)UnitType.HOG_RIDER, "HoneyBadgerRider"},
		{(int)UnitType.CASTLE_CLAN, "Castle_Clan"},
		{(int)UnitType.BARBARIAN_KING, "Monkey"},
		{(int)UnitType.ARCHER_QUEEN, "LanrerixTank"},
		{(int)UnitType.TOTAL, "None"},
		{(int)UnitType.GOLEM, "Robot"},
		{(int)UnitType.WITCH, "KittyKid"},
		{(int)UnitType.BUILDER, "Worker"},
		{(int)UnitType.VILLAGER_1, "Abdullah"},
		{(int)UnitType.VILLAGER_2, "Alaa"},		
		{(int)UnitType.BOMBER, "SirMolotov"},
		{(int)UnitType.DART_BLOWER, "ElectricalTowerGunner"},
		{(int)UnitType.BLACK_ARMY_MINION, "Darbawi"},
		{(int)UnitType.SOLDIER, "Hadifeen"},
		{(int)UnitType.FAHAD, "Fahad"},
		{(int)UnitType.VILLAGER_3, "Ibrahim"},
		{(int)UnitType.VILLAGER_4, "Turki"},
		{(int)UnitType.VILLAGER_5, "Mohammed"},
		{(int)UnitType.GOLEMITE, "RobotSmall"},
		{(int)UnitType.SCORPION, "Kitty"}
	};

	/// <summary>
	/// Battle portrait per key, with keys 16 to 20 holding the five spell icons in spellNames
	/// order; types without an entry have no portrait here.
	/// </summary>
	public static Dictionary<int, string> unitSpriteNames = new Dictionary<int, string>()
	{
		{(int)UnitType.BARBARIAN, "Battle_Portriat_Soldier"},
		{(int)UnitType.ARCHER, "Battle_Portriat_Sniper"},
		{(int)UnitType.GOBLIN, "Battle_Portriat_Thief"},
		{(int)UnitType.GIANT, "Battle_Portriat_Giant"},
		{(int)UnitType.WALL_BREAKER, "Battle_Portriat_Detonator"},
		{(int)UnitType.BALLOON, "Battle_Portriat_Quadcopter"},
		{(int)UnitType.WIZARD, "Battle_Portriat_SirMolotov"},
		{(int)UnitType.HEALER, "Battle_Portriat_Medic"},
		{(int)UnitType.DRAGON, "Battle_Portriat_Dragon"},
		{(int)UnitType.PEKKA, "Battle_Portriat_Knight"},
		{(int)UnitType.MINION, "Battle_Portriat_JetTrooper"},
		{(int)UnitType.VALKYRIE, "Battle_Portriat_Firefighter"},
		{(int)UnitType.HOG_RIDER, "Battle_Portriat_HoneyBadgerRider"},
		{(int)UnitType.CASTLE_CLAN, "Castle_Clan"},
		{(int)UnitType.BARBARIAN_KING, "Battle_Portriat_Monkey"},
		{(int)UnitType.ARCHER_QUEEN, "Battle_Portriat_Lanrerix"},
		{16, "AirSupport_Icon_Bomb"},
		{17, "AirSupport_Icon_Heal"},
		{18, "AirSupport_Icon_Rage"},
		{19, "AirSupport_Icon_Jump"},
		{20, "AirSupport_Icon_Freeze"},
		{(int)UnitType.GOLEM, "Battle_Portriat_Robot"},
		{(int)UnitType.WITCH, "Battle_Portriat_KittyKid"},
	};

	/// <summary>
	/// Same keys as unitSpriteNames plus GOLEMITE and SCORPION, and SCORPION reuses the KittyKid
	/// picture.
	/// </summary>
	public static Dictionary<int, string> unitFullSpriteName = new Dictionary<int, string> ()
	{
		{(int)UnitType.BARBARIAN, "Training_Info_Soldier"},
		{(int)UnitType.ARCHER, "Training_Info_Sniper"},
		{(int)UnitType.GOBLIN, "Training_Info_Thief"},
		{(int)UnitType.GIANT, "Training_Info_Giant"},
		{(int)UnitType.WALL_BREAKER, "Training_Info_Detonator"},
		{(int)UnitType.BALLOON, "Training_Info_Quadcopter"},
		{(int)UnitType.WIZARD, "Training_Info_SirMolotov"},
		{(int)UnitType.HEALER, "Training_Info_Medic"},
		{(int)UnitType.DRAGON, "Training_Info_Dragon"},
		{(int)UnitType.PEKKA, "Training_Info_Knight"},
		{(int)UnitType.MINION, "Training_Info_JetTrooper"},
		{(int)UnitType.VALKYRIE, "Training_Info_Firefighter"},
		{(int)UnitType.HOG_RIDER, "Training_Info_HoneyBadgerRider"},
		{(int)UnitType.CASTLE_CLAN, "CLAN"},
		{(int)UnitType.BARBARIAN_KING, "Training_Info_Monkey"},
		{(int)UnitType.ARCHER_QUEEN, "Training_Info_Lanrerix"},
		{16, "Training_Info_Bomb"},
		{17, "Training_Info_Heal"},
		{18, "Training_Info_Rage"},
		{19, "Training_Info_Jump"},
		{20, "Training_Info_Freeze"},
		{(int)UnitType.GOLEM, "Training_Info_Robot"},
		{(int)UnitType.WITCH, "Training_Info_KittyKid"},
		{(int)UnitType.GOLEMITE, "Training_Info_RobotSmall"},
		{(int)UnitType.SCORPION, "Training_Info_KittyKid"}
	};	

	/// <summary>
	/// The two hero types point at view sprites instead of the Training_Portrait naming used by the
	/// other entries.
	/// </summary>
	public static Dictionary<int, string> unitTrainingSpriteName = new Dictionary<int, string> ()
	{
		{(int)UnitType.BARBARIAN, "Training_Portrait_Soldier"},
		{(int)UnitType.ARCHER, "Training_Portrait_Sniper"},
		{(int)UnitType.GOBLIN, "Training_Portrait_Thief"},
		{(int)UnitType.GIANT, "Training_Portrait_Giant"},
		{(int)UnitType.WALL_BREAKER, "Training_Portrait_Detonator"},
		{(int)UnitType.BALLOON, "Training_Portrait_Quadcopter"},
		{(int)UnitType.WIZARD, "Training_Portrait_SirMolotov"},
		{(int)UnitType.HEALER, "Training_Portrait_Medic"},
		{(int)UnitType.DRAGON, "Training_Portrait_Dragon"},
		{(int)UnitType.PEKKA, "Training_Portrait_Knight"},
		{(int)UnitType.MINION, "Training_Portrait_JetTrooper"},
		{(int)UnitType.VALKYRIE, "Training_Portrait_Firefighter"},
		{(int)UnitType.HOG_RIDER, "Training_Portrait_HoneyBadgerRider"},
		{(int)UnitType.CASTLE_CLAN, "CLAN"},
		{(int)UnitType.BARBARIAN_KING, "Hero_view"},
		{(int)UnitType.ARCHER_QUEEN, "Teacher_view"},
		{16, "Training_Portrait_Bomb"},
		{17, "Training_Portrait_Heal"},
		{18, "Training_Portrait_Rage"},
		{19, "Training_Portrait_Jump"},
		{20, "Training_Portrait_Freeze"},
		{(int)UnitType.GOLEM, "Training_Portrait_Robot"},
		{(int)UnitType.WITCH, "Training_Portrait_KittyKid"},
	};

	/// <summary>
	/// Five spell names in the same order as keys 16 to 20 in the sprite tables, so index i matches
	/// key 16 + i.
	/// </summary>
	public static string[] spellNames = 
	{
		"Lightning",
		"Healing",
		"Rage",
		"Jump",
		"Freeze"
	};
	#endregion
	//---------------------------------------------------------------//

	//===============================================================//
	#region Land Type
	//---------------------------------------------------------------//

	public static Dictionary<int, int> atlasType = new Dictionary<int, int>()
	{
		{(int)UnitType.BARBARIAN, 1},
		{(int)UnitType.ARCHER, 1},
		{(int)UnitType.GOBLIN, 3},
		{(int)UnitType.GIANT, 2},
		{(int)UnitType.WALL_BREAKER, 2},
		{(int)UnitType.BALLOON, 1},
		{(int)UnitType.WIZARD, 3},
		{(int)UnitType.HEALER, 2},
		{(int)UnitType.DRAGON, 2},
		{(int)UnitType.PEKKA, 3},
		{(int)UnitType.MINION, 3},
		{(int)UnitType.VALKYRIE, 2},
		{(int)UnitType.HOG_RIDER, 3},
		{(int)UnitType.CASTLE_CLAN, 0},
		{(int)UnitType.BARBARIAN_KING, 1},
		{(int)UnitType.ARCHER_QUEEN, 1},
		{(int)UnitType.GOLEM, 1},
		{(int)UnitType.GOLEMITE, 1},		
		{(int)UnitType.WITCH, 1},
		{(int)UnitType.SCORPION, 1},
		{(int)UnitType.BUILDER, 1},
		{(int)UnitType.VILLAGER_1, 3},
		{(int)UnitType.VILLAGER_2, 3},
		{(int)UnitType.BLACK_ARMY_MINION, 1}
	};
	#endregion
	//---------------------------------------------------------------//

	//===============================================================//
	#region Prefab
	//---------------------------------------------------------------//

	public static Dictionary<int, int> unitListOrder = new Dictionary<int, int>()
	{
		{(int)UnitType.BARBARIAN, 1},
		{(int)UnitType.ARCHER, 2},
		{(int)UnitType.GOBLIN, 3},
		{(int)UnitType.GIANT, 4},
		{(int)UnitType.WALL_BREAKER, 5},
		{(int)UnitType.BALLOON, 6},
		{(int)UnitType.WIZARD, 7},
		{(int)UnitType.HEALER, 8},
		{(int)UnitType.DRAGON, 9},
		{(int)UnitType.PEKKA, 10},
		{(int)UnitType.MINION, 11},
		{(int)UnitType.VALKYRIE, 12},
		{(int)UnitType.HOG_RIDER, 13},
		{(int)UnitType.GOLEM, 14},
		{(int)UnitType.WITCH, 15},
		{(int)UnitType.CASTLE_CLAN, 16},
		{(int)UnitType.BARBARIAN_KING, 17},
		{(int)UnitType.ARCHER_QUEEN, 18},
		{(int)UnitType.TOTAL, 19},
		{17, 20},
		{18, 21},
		{19, 22},
		{20, 23}
	};
	#endregion
	//---------------------------------------------------------------//

	//===============================================================//
	#region Sound
	//---------------------------------------------------------------//
	private int mPreferredTarget;
	/// <summary>
	/// The setter stores value XOR UnitTrainingManager.random and the getter XORs again, so the
	/// value comes back unchanged only while random keeps the value it had at set time; the other
	/// int properties below work the same way.
	/// </summary>
	public int preferredTarget
	{
		get { return (mPreferredTarget ^ UnitTrainingManager.random); }
		set { mPreferredTarget = (value ^ UnitTrainingManager.random); }
	}

	private int mAttackType;
	public int attackType
	{
		get { return (mAttackType ^ UnitTrainingManager.random); }
		set { mAttackType = (value ^ UnitTrainingManager.random); }
	}

	private int mAttackTarget;
	public int attackTarget
	{
		get { return (mAttackTarget ^ UnitTrainingManager.random); }
		set { mAttackTarget = (value ^ UnitTrainingManager.random); }
	}

	private int mPreferredDamageBonus;
	public int preferredDamageBonus
	{
		get { return (mPreferredDamageBonus ^ UnitTrainingManager.random); }
		set { mPreferredDamageBonus = (value ^ UnitTrainingManager.random); }
	}

	private int mDamageType;
	public int damageType
	{
		get { return (mDamageType ^ UnitTrainingManager.random); }
		set { mDamageType = (value ^ UnitTrainingManager.random); }
	}

	/// <summary>
	/// Float stats are stored as they are, since XOR is defined only for the integer fields.
	/// </summary>
	private float mDamageRadius;
	public float damageRadius
	{
		get { return mDamageRadius; }
		set { mDamageRadius = value; }
	}

	private int mMoveSpeed;
	public int moveSpeed
	{
		get { return (mMoveSpeed ^ UnitTrainingManager.random); }
		set { mMoveSpeed = (value ^ UnitTrainingManager.random); }
	}

	private float mAttackSpeed;
	public float attackSpeed
	{
		get { return mAttackSpeed; }
		set { mAttackSpeed = value; }
	}

	private float mAttackRange;
	public float attackRange
	{
		get { return mAttackRange; }
		set { mAttackRange = value; }
	}

	private int mSearchRadius;
	public int searchRadius
	{
		get { return (mSearchRadius ^ UnitTrainingManager.random); }
		set { mSearchRadius = (value ^ UnitTrainingManager.random); }
	}

	private int mHousingSpace;
	public int housingSpace
	{
		get { return (mHousingSpace ^ UnitTrainingManager.random); }
		set { mHousingSpace = (value ^ UnitTrainingManager.random); }
	}

	private int mTrainingTimeSeconds;
	public int trainingTimeSeconds
	{
		get { return (mTrainingTimeSeconds ^ UnitTrainingManager.random); }
		set { mTrainingTimeSeconds = (value ^ UnitTrainingManager.random); }
	}

	private int mBarracksRequireLevel;
	public int barracksRequireLevel
	{
		get { return (mBarracksRequireLevel ^ UnitTrainingManager.random); }
		set { mBarracksRequireLevel = (value ^ UnitTrainingManager.random); }
	}

	private int mMaxLevel;
	public int maxLevel
	{
		get { return (mMaxLevel ^ UnitTrainingManager.random); }
		set { mMaxLevel = (value ^ UnitTrainingManager.random); }
	}

	private int mSummonCooldown;
	public int summonCooldown
	{
		get { return (mSummonCooldown ^ UnitTrainingManager.random); }
		set { mSummonCooldown = (value ^ UnitTrainingManager.random); }
	}

	/// <summary>
	/// Plain fields holding the CSV unit key and the UnitGroup index; every lookup method in the
	/// class matches on unitType.
	/// </summary>
	public int unitType;
	public int unitGroup;
	/// <summary>
	/// Each instance builds its own copy of this table in the constructor, keyed by unit type and
	/// read only for the instance's own unitType.
	/// </summary>
	private Dictionary<int, float> hitTimes = new Dictionary<int, float>();

	/// <summary>
	/// Arguments arrive in the order Init reads them, which differs from the CSV column order.
	/// </summary>
	public SoldierReference(int uType, int uGroup, int pTarget, int pDamage, int aType, 
		int aTarget, int dType, float dRadius, int hSpace, int trainTime, int mSpeed, float aSpeed,
		int barracksRequire, float aRange, int sRadius, int aMaxLevel, int aSummonCooldown)
	{
		hitTimes.Add((int)UnitType.BARBARIAN, 0.5f);
		// ARCHER, BALLOON, DRAGON, GOLEM, GOLEMITE and SCORPION store -1, and SetUnitProperties
		// passes that value on as hitTime.
		hitTimes.Add((int)UnitType.ARCHER, -1);
		hitTimes.Add((int)UnitType.GOBLIN, 0.375f);
		hitTimes.Add((int)UnitType.GIANT, 0.34f);
		hitTimes.Add((int)UnitType.WALL_BREAKER, 0.875f);
		hitTimes.Add((int)UnitType.BALLOON, -1);
		hitTimes.Add((int)UnitType.WIZARD, 0.25f);
		hitTimes.Add((int)UnitType.HEALER, 0.5f);
		hitTimes.Add((int)UnitType.DRAGON, -1);
		hitTimes.Add((int)UnitType.PEKKA, 0.855f);
		hitTimes.Add((int)UnitType.MINION, 0.25f);
		hitTimes.Add((int)UnitType.VALKYRIE, 0.35f);
		hitTimes.Add((int)UnitType.HOG_RIDER, 0.5f);
		hitTimes.Add((int)UnitType.CASTLE_CLAN, 0);
		hitTimes.Add((int)UnitType.BARBARIAN_KING, 0.625f);
		hitTimes.Add((int)UnitType.ARCHER_QUEEN, 0.25f);
		hitTimes.Add((int)UnitType.WITCH, 0.5f);
		hitTimes.Add((int)UnitType.GOLEM, -1);
		hitTimes.Add((int)UnitType.GOLEMITE, -1);
		hitTimes.Add((int)UnitType.VILLAGER_1, 0.5f);
		hitTimes.Add((int)UnitType.VILLAGER_2, 0.5f);
		hitTimes.Add((int)UnitType.SOLDIER, 0.5f);
		hitTimes.Add((int)UnitType.BOMBER, 0.855f);
		hitTimes.Add((int)UnitType.DART_BLOWER, 0f);
		hitTimes.Add((int)UnitType.BLACK_ARMY_MINION, 0f);
		hitTimes.Add((int)UnitType.BUILDER, 0f);
		hitTimes.Add((int)UnitType.SCORPION, -1);

		// Assigning through the properties encodes each int with the current
		// UnitTrainingManager.random.
		unitType = uType;
		unitGroup = uGroup;

		preferredTarget = pTarget;
		preferredDamageBonus = pDamage;
		attackType = aType;
		attackTarget = aTarget;
		damageType = dType;
		damageRadius = dRadius;
		moveSpeed = mSpeed;
		attackSpeed = aSpeed;
		attackRange = aRange;
		searchRadius = sRadius;
		housingSpace = hSpace;
		trainingTimeSeconds = trainTime;
		barracksRequireLevel = barracksRequire;
		maxLevel = aMaxLevel;
		summonCooldown = aSummonCooldown;
	}

	/// <summary>
	/// Replaces listSoldiers with one record per CSV row; the row count comes from the out
	/// parameter of CSVReader.GetDataReference.
	/// </summary>
	public static void Init(string data)
	{
		// Clearing first means a second call replaces the records rather than adding duplicates.
		listSoldiers.Clear();
		int dumpVariable = 0;
		string[,] dataArr = CSVReader.GetDataReference("CombatUnits", data, out dumpVariable);

		int size = dumpVariable;
		for(int i = 0; i < size; i += 1)
		{
			// Prefixing "0" lets a blank cell parse as 0, and "012" still parses to 12. Text
			// lookups use Array.IndexOf, which gives -1 for text not in the array, for example
			// "Ranged" becomes 1 and "Flying" becomes -1. The float columns are parsed with the
			// invariant culture, so the decimal separator is always a dot.
			listSoldiers.Add(new SoldierReference(
				int.Parse("0" + dataArr[i, 17]),
				System.Array.IndexOf(unitList, dataArr[i, 1]),
				System.Array.IndexOf(targetGroup, dataArr[i, 2]), 
				int.Parse(dataArr[i, 3]),
				System.Array.IndexOf(attackList, dataArr[i, 4]), 
				System.Array.IndexOf(unitList, dataArr[i, 5]), 
				System.Array.IndexOf(damageList, dataArr[i, 6]), 
				float.Parse(dataArr[i, 7], System.Globalization.CultureInfo.InvariantCulture), 
				int.Parse(dataArr[i, 8]),
				int.Parse(dataArr[i, 9]),
				int.Parse(dataArr[i, 10]),
				float.Parse(dataArr[i, 11], System.Globalization.CultureInfo.InvariantCulture), 
				int.Parse(dataArr[i, 12]),
				float.Parse(dataArr[i, 13], System.Globalization.CultureInfo.InvariantCulture),
				int.Parse("0" + dataArr[i, 14]),
				int.Parse("0" + dataArr[i, 15]),
				int.Parse("0" + dataArr[i, 16])));
		}
	}

	/// <summary>
	/// Resets every output to 0, then copies the stats of the matching record and the level-based
	/// damage, hit points and death damage from SoldierLevelReference. An unknown unitType leaves
	/// all outputs at 0.
	/// </summary>
	public static void SetUnitProperties(int unitType, int unitLevel, out int unitGroup, out int unitSpace,
		out float hitDamage,
		out float attackSpeed, out float hitTime, out int attackTarget, 
		out float moveSpeed, out float strength,
		out int preferredTarget, out int damageBonus, out int damageType, out float damageRadius,
		out int soldierGroup,
		out float standDistance, out float searchRadius, out float damgeWDeath)
	{
		// C# requires every out parameter to be assigned, and these zeros are what the caller gets
		// when no record matches.
		hitDamage = attackSpeed = hitTime = moveSpeed = strength = 0;
		attackTarget = preferredTarget = damageBonus = damageType = soldierGroup = unitGroup = unitSpace = 0;
		damageRadius = standDistance = searchRadius = damgeWDeath = 0;

		for(int i = 0; i < listSoldiers.Count; i += 1)
		{
			// The loop has no break, so when two records share a unitType the last one wins.
			if(listSoldiers[i].unitType == unitType)
			{
				SoldierLevelReference.SetUnitProperties(unitType, unitLevel, out hitDamage, out strength,
					out damgeWDeath);
				
				attackSpeed = listSoldiers[i].attackSpeed;
				attackTarget = listSoldiers[i].attackTarget;
				unitGroup = listSoldiers[i].unitGroup;
				unitSpace = listSoldiers[i].housingSpace;
				moveSpeed = listSoldiers[i].moveSpeed;
				preferredTarget = listSoldiers[i].preferredTarget;
				damageBonus = listSoldiers[i].preferredDamageBonus;
				damageType = listSoldiers[i].damageType;
				damageRadius = listSoldiers[i].damageRadius;
				// soldierGroup and unitGroup both receive the same unitGroup value.
				soldierGroup = listSoldiers[i].unitGroup;
				standDistance = listSoldiers[i].attackRange;				
				searchRadius = listSoldiers[i].searchRadius;				
				// Throws KeyNotFoundException for a unit type missing from hitTimes, such as
				// VILLAGER_3 to VILLAGER_5.
				hitTime = listSoldiers[i].hitTimes[unitType];
			}
		}
	}

	/// <summary>
	/// Lighter overload for movement and timing: hit points come from
	/// SoldierLevelReference.GetUnitHitPoint, and standDistance is the record's attackRange.
	/// </summary>
	public static void SetUnitProperties(int unitType, int unitLevel, 
		out float attackSpeed, out float hitTime, 
		out float moveSpeed, out float strength, out float standDistance)
	{
		attackSpeed = hitTime = moveSpeed = strength = standDistance = 0;

		for(int i = 0; i < listSoldiers.Count; i += 1)
		{
			if(listSoldiers[i].unitType == unitType)
			{
				attackSpeed = listSoldiers[i].attackSpeed;
				moveSpeed = listSoldiers[i].moveSpeed;
				standDistance = listSoldiers[i].attackRange;
				
				strength = SoldierLevelReference.GetUnitHitPoint(unitType, unitLevel);
				hitTime = listSoldiers[i].hitTimes[unitType];
			}
		}
	}

	/// <summary>
	/// Gives the summon cooldown, converted from int to float, and the level-based summon and unit
	/// limits. All three stay 0 when no record matches.
	/// </summary>
	public static void SetUnitProperties(int unitType, int unitLevel, out float coolDowntime, out int maxSummon, out int maxUnit)
	{
		maxSummon = maxUnit = 0;
		coolDowntime = 0;
		for(int i = 0; i < listSoldiers.Count; i += 1)
		{
			if(listSoldiers[i].unitType == unitType)
			{
				coolDowntime = listSoldiers[i].summonCooldown;
				SoldierLevelReference.SetUnitProperties(unitType, unitLevel, out maxSummon, out maxUnit);
			}
		}
	}

	/// <summary>
	/// Returns the first record with the given unitType, or logs the type and returns null when
	/// none matches.
	/// </summary>
	public static SoldierReference Get(int type)
	{
		foreach(SoldierReference item in listSoldiers)
			if(item.unitType == type)
				return item;
		Utils.Log ("SoldierReference Get Error " + type);
		return null;
	}

	/// <summary>
	/// Like the getters below, this returns on the first match and falls back to a fixed default
	/// when none matches, here 1.0.
	/// </summary>
	public static float GetUnitAttackSpeed(int type)
	{
		foreach(SoldierReference item in listSoldiers)
			if (item.unitType == type)
				return item.attackSpeed;

		return (float)1.0;
	}

	public static float GetUnitMoveSpeed(int type)
	{
		foreach(SoldierReference item in listSoldiers)
			if (item.unitType == type)
				return item.moveSpeed;
		
		// An unknown type moves at speed 24.
		return (float)24.0f;
	}

	public static int GetUnitGroup(int type)
	{
		foreach(SoldierReference item in listSoldiers)
			if (item.unitType == type)
				return item.unitGroup;
		
		return (int)0;
	}

	public static int GetUnitHouseSpace(int type)
	{
		foreach(SoldierReference item in listSoldiers)
			if (item.unitType == type)
				return item.housingSpace;
		
		return (int)0;
	}

	public static int GetUnitTargetType(int type)
	{
		foreach(SoldierReference item in listSoldiers)
			if (item.unitType == type)
				return item.attackTarget;
		
		return (int)0;
	}

	/// <summary>
	/// Returns the record's searchRadius as a float, not attackRange, and returns 0 when the type
	/// is unknown.
	/// </summary>
	public static float GetUnitAttackRange(int type)
	{
		foreach(SoldierReference item in listSoldiers)
			if (item.unitType == type)
				return item.searchRadius;
		
		return (float)0;
	}

	/// <summary>
	/// Casts the index to UnitGroup and upper-cases its name, so index 1 gives the key
	/// "TargetType_GROUND"; an index outside 0 to 2 gives a number in the key.
	/// </summary>
	public static string GetTargets(int index)
	{
		return Localization.instance.Get("TargetType_" + ((UnitGroup)index).ToString().ToUpper(), false);
	}

	/// <summary>
	/// preferredTarget is an index into targetGroup, so 0 means Resources, 1 Walls and 2 Defenses,
	/// and index 3 (Other_Building) or -1 falls through to ANY.
	/// </summary>
	public static string GetPreferredTarget(SoldierReference unitRef)
	{
		// Registered before any string is built so the processed texts can read damageBonus.
		UIVariables.AddVar("damageBonus", unitRef.preferredDamageBonus.ToString());

		if (unitRef.preferredTarget == 0)
		{
			return StringProcessor.GetProcessString("PreferredTarget_RESOURCES", true);
		}
		else if (unitRef.preferredTarget == 1)
		{
			return StringProcessor.GetProcessString("PreferredTarget_WALL", true);
		}
		else if (unitRef.preferredTarget == 2)
		{
			// With a bonus of 1 or less, the plain store-panel label is shown instead of the
			// processed text.
			if (unitRef.preferredDamageBonus > 1)
				return StringProcessor.GetProcessString("PreferredTarget_DEFENSES", true);
			else
				return Localization.instance.Get("StorePanel_ButtonDefenses", false);
		}
		
		return StringProcessor.GetProcessString("PreferredTarget_ANY", true);
	}

	public static string GetDamageType(int index)
	{
		return Localization.instance.Get("DamageType_" + ((DamageType)index).ToString(), false);
	}

	/// <summary>
	/// Chooses the model tier for a unit at a given level from fixed per-type thresholds.
	/// </summary>
	public static int GetPrefabLevel(int unitType, int unitLevel)
	{
		// Types numbered above ARCHER_QUEEN return 1 before the switch unless they are DART_BLOWER
		// or BOMBER, and CASTLE_CLAN matches no case and also gives 1.
		if(unitType <= (int)UnitType.ARCHER_QUEEN || unitType == (int)UnitType.DART_BLOWER || unitType == (int)UnitType.BOMBER)
		{
			int prefabLevel = 1;
			switch(unitType)
			{
				case (int)UnitType.WITCH:
				case (int)UnitType.SCORPION:
				case (int)UnitType.BOMBER:
				{
					if(unitLevel <= 2)			prefabLevel = 1;
					else if (unitLevel <= 4)	prefabLevel = 2;
					else						prefabLevel = 3;
				}
				break;
				case (int)UnitType.BARBARIAN:
				case (int)UnitType.ARCHER:
				case (int)UnitType.GIANT:
				case (int)UnitType.BALLOON:
				case (int)UnitType.GOLEMITE:
				case (int)UnitType.GOLEM:
				case (int)UnitType.DART_BLOWER:
				{
					// For example a BARBARIAN at level 5 gets tier 3 and at level 6 gets tier 4.
					if(unitLevel <= 2)			prefabLevel = 1;
					else if (unitLevel <= 4)	prefabLevel = 2;
					else if (unitLevel <= 5)	prefabLevel = 3;
					else						prefabLevel = 4;
				}
				break;
				case (int)UnitType.DRAGON:
				case (int)UnitType.PEKKA:
				{
					// DRAGON and PEKKA use the unit level itself as the tier, with no upper limit.
					prefabLevel = unitLevel;
				}
				break;
				case (int)UnitType.GOBLIN:
				case (int)UnitType.WALL_BREAKER:
				case (int)UnitType.MINION:
				case (int)UnitType.HOG_RIDER:
				{
					if(unitLevel <= 2)			prefabLevel = 1;
					else if (unitLevel <= 4)	prefabLevel = 2;
					else						prefabLevel = 3;
				}
				break;
				case (int)UnitType.WIZARD:
				{
					if(unitLevel <= 2)			prefabLevel = 1;
					else if (unitLevel <= 4)	prefabLevel = 2;
					else if (unitLevel <= 5)	prefabLevel = 3;
					else						prefabLevel = 4;
				}
				break;
				case (int)UnitType.HEALER:
				case (int)UnitType.VALKYRIE:
				{
					if(unitLevel <= 2)			prefabLevel = 1;
					else						prefabLevel = 2;
				}
				break;
				case (int)UnitType.BARBARIAN_KING:
				case (int)UnitType.ARCHER_QUEEN:
				{
					// Hero levels 1 to 9 give tier 1, 10 to 19 give tier 2 and 20 and above give
					// tier 3.
					if(unitLevel <= 9)			prefabLevel = 1;
					else if (unitLevel <= 19)	prefabLevel = 2;
					else						prefabLevel = 3;
				}
				break;
			}
			return prefabLevel;
		}
		
		return 1;
	}

	/// <summary>
	/// The type must have a loaded record, because Get returns null otherwise. A barracks level
	/// equal to the requirement counts as unlocked.
	/// </summary>
	public static bool Unlocked(int type, int barrackLevel)
	{
		return barrackLevel >= Get(type).barracksRequireLevel;
	}

	/// <summary>
	/// True only for types in barrackUnits or darkBarrackUnits, so heroes, the clan castle,
	/// GOLEMITE, SCORPION and the villager types return false.
	/// </summary>
	public static bool IsSoldier (int uType)
	{
		for (int i = 0; i < barrackUnits.Length; i += 1)
			if (uType == (int)barrackUnits[i])
				return true;
		
		for (int i = 0; i < darkBarrackUnits.Length; i += 1)
			if (uType == (int)darkBarrackUnits[i])
				return true;
		
		return false;
	}

	public static bool IsHeroes (int uType)
	{
		return uType == (int)UnitType.BARBARIAN_KING || uType == (int)UnitType.ARCHER_QUEEN;
	}

	/// <summary>
	/// Adds the two heroes and CASTLE_CLAN to the trainable types checked by IsSoldier.
	/// </summary>
	public static bool IsHeroesSoldierClanCastle (int uType)
	{
		if (IsSoldier(uType))
			return true;
	
		if (IsHeroes(uType))
			return true;
	
		if (uType == (int)UnitType.CASTLE_CLAN)
			return true;
		
		return false;
	}

	//---------------------------------------------------------------//
	#endregion
	//===============================================================//

	//===============================================================//
	#region Static
	//---------------------------------------------------------------//

	private static string[] targetGroup = new string[]{"Resources", "Walls", "Defenses", "Other_Building"};
	/// <summary>
	/// Init matches CSV text against these arrays by position with case-sensitive comparison, so
	/// reordering them changes the numbers stored in every record.
	/// </summary>
	private static string[] attackList = new string[]{"Melee", "Ranged"};
	/// <summary>
	/// Used for both the unitGroup and the attackTarget columns, so "Total" gives 2 in either one.
	/// </summary>
	private static string[] unitList = new string[]{"Air", "Ground", "Total"};
	private static string[] damageList = new string[]{"Single", "Splash", "AreaSplash"};

	/// <summary>
	/// Filled only by Init and read by every static lookup with a linear scan, so lookups return
	/// nothing useful before Init has run.
	/// </summary>
	private static List<SoldierReference> listSoldiers = new List<SoldierReference>();
	//---------------------------------------------------------------//
	#endregion
	//===============================================================//
}
