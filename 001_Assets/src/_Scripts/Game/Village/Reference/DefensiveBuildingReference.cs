/*
 * Holds the level-independent stats of each defensive building type, read from the
 * "DefensiveBuildings" CSV table, and formats some of them as localized text for info screens.
 * Init fills a static list that Get searches by type; DefensiveBuildingLevelReference's
 * constructor relies on Get, so this table has to be loaded first. SetProperties merges a type's
 * row with its level row from DefensiveBuildingLevelReference into one set of out parameters.
 * Damage and target text are stored as indexes into damageList and unitList, and the formatters
 * turn them back into localization keys.
 */
using UnityEngine;
using System.Collections.Generic;

public class DefensiveBuildingReference : BuildingReference
{
	/// <summary>
	/// Rows are matched against these values through unitType, which Init reads from column 14;
	/// TOTAL comes after the last real type.
	/// </summary>
	public enum DefensiveType
	{
		CANNON = 0,
		ARCHER_TOWER,
		MORTAR,
		AIR_DEFENSE,
		WIZARD_TOWER,
		HIDDEN_TESLA,
		X_BOW,
		WALL,
		BOMB,
		SPRING_TRAP,
		GIANT_BOMB,
		AIR_BOMB,
		SEEKING_AIR_MINE,
		TOTAL
	}

	/// <summary>
	/// One display name per DefensiveType before TOTAL, in the same order.
	/// </summary>
	public static string[] names = {
		"Cannon",
		"Archer Tower",
		"Mortar",
		"Air Defense",
		"Wizard Tower",
		"Hidden Tesla",
		"X-Bow",
		"Walls",
		"Bomb",
		"Spring Trap",
		"Giant Bomb",
		"Air Bomb",
		"Seeking Air Mine"
	};

	/// <summary>
	/// Init stores a row's target text as its index in this array, so text not listed here becomes
	/// -1; damageList below is used the same way for damage text.
	/// </summary>
	static string[] unitList = {
		"Air",
		"Ground",
		"Total"
	};

	static string[] damageList = {
		"Single",
		"Splash"
	};

	public static List<DefensiveBuildingReference> listDefensiveBuildings = new List<DefensiveBuildingReference>();

	public int unitType;
	public float rangeAttackStart;
	public float rangeAttackEnd;
	public float explodeTime;
	public float attackSpeed;
	public int damageType;
	public float damageRadius;
	public int unitTypeTargeted;
	public int preferredTarget;
	public float preferredTargetBonus;
	public float numberOfRounds;
	public int maxLevel;
	public int sizeLimit;
	public int airRange;

	public string displayName;

	public DefensiveBuildingReference (int unitType, float rangeAttackStart, float rangeAttackEnd, float explodeTime, float attackSpeed, int damageType, float damageRadius, int unitTypeTargeted, int preferredTarget, float preferredTargetBonus, float numberOfRounds, int maxLevel, int sizeLimit, int airRange, string displayName)
	{
		this.unitType = unitType;

		this.rangeAttackStart = rangeAttackStart;
		this.rangeAttackEnd = rangeAttackEnd;
		this.explodeTime = explodeTime;

		this.attackSpeed = attackSpeed;
		this.damageType = damageType;
		this.damageRadius = damageRadius;
		this.unitTypeTargeted = unitTypeTargeted;
		this.preferredTarget = preferredTarget;
		this.preferredTargetBonus = preferredTargetBonus;
		this.numberOfRounds = numberOfRounds;
		this.maxLevel = maxLevel;
		this.sizeLimit = sizeLimit;
		this.airRange = airRange;
		this.displayName = displayName;
	}

	public static void Init (string data)
	{
		listDefensiveBuildings.Clear ();

		int lineCount = 0;
		// Column 14 supplies unitType and column 0 the display name; the other columns feed the
		// constructor in order, with empty numeric cells read as 0 through the "0" prefix.
		string[,] csvLines = CSVReader.GetDataReference("DefensiveBuildings", data, out lineCount);
		for (int i = 0; i < lineCount; ++i) {
			listDefensiveBuildings.Add(new DefensiveBuildingReference(
				int.Parse ("0" + csvLines [i, 14]), 
				float.Parse ("0" + csvLines[i, 1], System.Globalization.CultureInfo.InvariantCulture),
				float.Parse ("0" + csvLines[i, 2], System.Globalization.CultureInfo.InvariantCulture),
				float.Parse ("0" + csvLines[i, 3], System.Globalization.CultureInfo.InvariantCulture),
				float.Parse ("0" + csvLines[i, 4], System.Globalization.CultureInfo.InvariantCulture),
				System.Array.IndexOf (damageList, csvLines [i, 5].Trim ()),
				float.Parse ("0" + csvLines[i, 6], System.Globalization.CultureInfo.InvariantCulture),
				System.Array.IndexOf (unitList, csvLines [i, 7].Trim ()),
				int.Parse ("0" + csvLines[i, 8]),
				float.Parse ("0" + csvLines[i, 9], System.Globalization.CultureInfo.InvariantCulture),
				int.Parse ("0" + csvLines[i, 10]), 
				int.Parse ("0" + csvLines[i, 11]), 
				int.Parse ("0" + csvLines[i, 12]), 
				int.Parse ("0" + csvLines[i, 13]), 
				csvLines [i, 0].Trim ()
			));
		}
	}

	/// <summary>
	/// Returns the first row whose unitType matches; otherwise it logs the type and returns null.
	/// </summary>
	public static DefensiveBuildingReference Get (int type)
	{
		for (int i = listDefensiveBuildings.Count, j = 0; j < i; j++)
		{
			if (listDefensiveBuildings[j].unitType == type)
			{
				return listDefensiveBuildings[j];
			}
		}
		Utils.Log ("DefensiveBuildingReference Get Error " + type);
		return null;
	}

	/// <summary>
	/// All outputs default to zero, and each matching row overwrites them. A preferredTarget of 0
	/// is reported as -1. For GIANT_BOMB the radius comes from the level row rather than the type
	/// row, so a missing level row makes Get return null and this throws. The hit values come from
	/// DefensiveBuildingLevelReference.SetProperties, so both tables must be loaded.
	/// </summary>
	public static void SetProperties (TileObject.Type unitType, int unitLevel, 
		out float rangeStart, out float rangeEnd, out float explodeTime, out float attackSpeed, out int damageType, out float damageRadius, 
		out int targetType, out int preferredTarget, out float preferredBonus, out int sizeLimit, out int airRange, 
		out float hitPerSecond, out float hitPerShot)
	{
		damageType = targetType = preferredTarget = sizeLimit = airRange = 0;
		rangeStart = rangeEnd = attackSpeed = damageRadius = hitPerSecond = hitPerShot = explodeTime = preferredBonus = 0;

		foreach (DefensiveBuildingReference item in listDefensiveBuildings)
		{
			if (item.unitType == (int)unitType)
			{
				rangeStart = item.rangeAttackStart;
				rangeEnd = item.rangeAttackEnd;
				explodeTime = item.explodeTime;
				attackSpeed = item.attackSpeed;
				damageType = item.damageType;
				damageRadius = item.damageRadius;
				targetType = item.unitTypeTargeted;
				preferredTarget = item.preferredTarget == 0 ? -1 : item.preferredTarget;
				preferredBonus = item.preferredTargetBonus;
				sizeLimit = item.sizeLimit;
				airRange = item.airRange;
				if (item.unitType == (int)DefensiveType.GIANT_BOMB)
				{
					damageRadius = DefensiveBuildingLevelReference.Get (unitType, unitLevel).damageRadius;
				}

				DefensiveBuildingLevelReference.SetProperties (unitType, unitLevel, out hitPerSecond, out hitPerShot);
			}
		}
	}

	/// <summary>
	/// damageType comes from Array.IndexOf in Init, so unknown text (-1) gives an empty string;
	/// index 1 builds the key "DamageType_SPLASH".
	/// </summary>
	public string GetDamageType ()
	{
		if (damageType >= 0 && damageType < damageList.Length)
		{
			return Localization.instance.Get ("DamageType_" + damageList[damageType].ToString ().ToUpper ());
		}
		return string.Empty;
	}

	/// <summary>
	/// Same bounds check as GetDamageType; index 0 builds "TargetType_AIR".
	/// </summary>
	public string GetTargets ()
	{
		if (unitTypeTargeted >= 0 && unitTypeTargeted <= unitList.Length - 1)
		{
			return Localization.instance.Get ("TargetType_" + unitList[unitTypeTargeted].ToString ().ToUpper ());
		}
		return string.Empty;
	}

	/// <summary>
	/// Reads the field, where 0 still means no preference; the -1 mapping in SetProperties applies
	/// only to its out parameter. The unit's enum name, upper-cased, forms the key
	/// "Soldier_&lt;NAME&gt;_NAME". Both variables are registered before the template string is
	/// processed.
	/// </summary>
	public string GetFavoriteTargets ()
	{
		if (preferredTarget != 0)
		{
			UIVariables.AddVar ("unitName", Localization.instance.Get ("Soldier_" + ((SoldierReference.UnitType)preferredTarget).ToString ().ToUpper () + "_NAME"));
			UIVariables.AddVar ("value", preferredTargetBonus.ToString ());
			return StringProcessor.GetProcessString ("BuildingInfo_FavoriteTarget");
		}
		return Localization.instance.Get ("PreferredTarget_ANY");
	}

	/// <summary>
	/// For X_BOW, rangeAttackEnd is shown only when isGroundMode is true, and airRange otherwise.
	/// HIDDEN_TESLA shows only the end range. Other types show "start-end" when rangeAttackStart is
	/// non-zero; start 4 and end 11 give "4-11" followed by the localized TextRange word.
	/// </summary>
	public string GetRange (bool isGroundMode = false)
	{
		string strRange = "";
		if (unitType == (int)DefensiveType.X_BOW)
		{
			if (isGroundMode) {
				strRange = rangeAttackEnd + " " + Localization.instance.Get ("TextRange");
			} else {
				strRange = airRange + " " + Localization.instance.Get ("TextRange");
			}
			return strRange;
		} else if (unitType == (int)DefensiveType.HIDDEN_TESLA) {
			strRange = rangeAttackEnd + " " + Localization.instance.Get ("TextRange");
			return strRange;
		}

		if (rangeAttackStart != 0)
		{
			strRange += rangeAttackStart + "-";
		}
		strRange += rangeAttackEnd + " " + Localization.instance.Get ("TextRange");
		return strRange;
	}

	/// <summary>
	/// Uses rangeAttackEnd alone, with no start range even when one is set.
	/// </summary>
	public string GetTriggerRadius ()
	{
		string strRange = "";
		strRange = rangeAttackEnd + " " + Localization.instance.Get ("TextRange");
		return strRange;
	}

	public string GetDamageRadius ()
	{
		string strRange = "";
		strRange = damageRadius + " " + Localization.instance.Get ("TextRange");
		return strRange;
	}
}
