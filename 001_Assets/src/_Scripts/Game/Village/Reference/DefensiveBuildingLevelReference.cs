/*
 * Loads per-level stats for defensive buildings from the "DefensiveBuildingLevel" CSV table into a
 * static list and answers lookups by building type and level. Init must run after
 * DefensiveBuildingReference.Init, because each row's constructor reads maxLevel and defensiveRef
 * through DefensiveBuildingReference.Get and would throw a NullReferenceException if that type had
 * no row. Get returns one row, and the SetProperties overloads copy a row's damage figures into
 * out parameters; one of them is called from DefensiveBuildingReference.SetProperties. Several
 * integer stats are stored XORed with the inherited random value and XORed again on read.
 */
using UnityEngine;
using System.Collections.Generic;

public class DefensiveBuildingLevelReference : BuildingReference
{
	int mDamagePerSecond;
	int mCostToLoad;
	/// <summary>
	/// Filled only by Init; every lookup below scans it from the start.
	/// </summary>
	static List<DefensiveBuildingLevelReference> listDefensiveBuildingsLevel = new List<DefensiveBuildingLevelReference>();
	int unitType;

	int mDamage1st;
	int mDamage2nd;
	int mDamageMultiTargets;
	int mNumbMultiTarget;

    public float damage1stTime;
	public float damage2ndTime;

	public float damageRadius;
	public float damagePerShot;
	public DefensiveBuildingReference defensiveRef;

	public DefensiveBuildingLevelReference (int unitType, int level, int damagePerSecond, float damagePerShot, float damageRadius, int hitPoints, int buildCostGold, int buildCostElixir, int buildCostDarkElixir, int sellGold, int sellDarkLixir, int upgradeTime, int experienceGained, int townHallRequire, int objectType, int aCostToLoad, string prefabName, string displayName, int numTileOneSide, int hasBase, int damage1st, float damage1stTime, int damage2nd, float damage2ndTime, int damageMultiTargets, int numbMultiTarget)
	{
		this.type = (TileObject.Type)unitType;
		this.unitType = unitType;
		this.level = level;
		this.damagePerSecond = damagePerSecond;
		this.damagePerShot = damagePerShot;
		this.hitPoints = hitPoints;
		this.buildCostGold = buildCostGold;
		this.buildCostElixir = buildCostElixir;
		this.buildCostDarkElixir = buildCostDarkElixir;
		this.buildTime = upgradeTime;
		this.experienceGained = experienceGained;
		this.townHallRequire = townHallRequire;
		// Needs a DefensiveBuildingReference row for unitType, since Get returns null otherwise
		// and reading maxLevel then throws.
		this.maxLevel = DefensiveBuildingReference.Get(unitType).maxLevel;
		// GetCostType reads the build costs, so this must stay after the cost fields are assigned
		// above.
		this.costType = GetCostType();
		this.defensiveRef = DefensiveBuildingReference.Get (unitType);
		this.costToLoad = aCostToLoad;

		this.prefabName = prefabName;
		this.displayName = displayName;
		this.numTileOneSide = numTileOneSide;
		this.hasBase = hasBase;
		this.damageRadius = damageRadius;

		// A zero per-shot value falls back to the DPS, so it must follow the damagePerSecond
		// assignment; damagePerSecond 20 with damagePerShot 0 gives damagePerShot 20.
		if (this.damagePerShot == 0)
			this.damagePerShot = this.damagePerSecond;

		this.damage1st = damage1st;
		this.damage2nd = damage2nd;
		this.damageMultiTargets = damageMultiTargets;
		this.numbMultiTarget = numbMultiTarget;
		this.damage1stTime = damage1stTime;
		this.damage2ndTime = damage2ndTime;
    }

    /// <summary>
    /// Kept as value ^ random and XORed with random again on read, so the getter returns what was
    /// set only while random keeps the same value; the other int properties below work the same
    /// way.
    /// </summary>
    public int damagePerSecond
	{
		get
		{
			return mDamagePerSecond ^ random;
		}
		set
		{
			mDamagePerSecond = value ^ random;
		}
	}

	public int costToLoad
	{
		get
		{
			return mCostToLoad ^ random;
		}
		set
		{
			mCostToLoad = value ^ random;
		}
	}

	public int damage1st
	{
		get
		{
			return mDamage1st ^ random;
		}
		set
		{
			mDamage1st = value ^ random;
		}
	}

	public int damage2nd
	{
		get
		{
			return mDamage2nd ^ random;
		}
		set
		{
			mDamage2nd = value ^ random;
		}
	}

	public int damageMultiTargets
	{
		get
		{
			return mDamageMultiTargets ^ random;
		}
		set
		{
			mDamageMultiTargets = value ^ random;
		}
	}

	public int numbMultiTarget
	{
		get
		{
			return mNumbMultiTarget ^ random;
		}
		set
		{
			mNumbMultiTarget = value ^ random;
		}
	}

	/// <summary>
	/// Clears and rebuilds the list, so a second call replaces rows rather than appending them. The
	/// "0" prefix lets an empty cell parse as 0 without changing real numbers ("15" becomes "015",
	/// 15; "1.5" becomes "01.5"). Columns 0, 18 and 19 get no prefix, so an empty cell there throws
	/// FormatException. Floats use InvariantCulture so '.' is the decimal separator on any device
	/// locale.
	/// </summary>
	public static void Init (string data)
    {
		listDefensiveBuildingsLevel.Clear ();   
		int lineCount = 0;
        string[,] csvLines = CSVReader.GetDataReference("DefensiveBuildingLevel", data, out lineCount);		

		for (int i = 0; i < lineCount; ++i) {
			listDefensiveBuildingsLevel.Add(new DefensiveBuildingLevelReference (
								int.Parse (csvLines [i, 0]),
								int.Parse ("0" + csvLines [i, 1]),
								int.Parse ("0" + csvLines [i, 2]),
								float.Parse ("0" + csvLines[i, 3], System.Globalization.CultureInfo.InvariantCulture),
								float.Parse ("0" + csvLines[i, 4], System.Globalization.CultureInfo.InvariantCulture),
								int.Parse ("0" + csvLines [i, 5]),
								int.Parse ("0" + csvLines [i, 6]),
								int.Parse ("0" + csvLines [i, 7]),
								int.Parse ("0" + csvLines [i, 8]),
								int.Parse ("0" + csvLines [i, 9]),
								int.Parse ("0" + csvLines [i, 10]),
								int.Parse ("0" + csvLines [i, 11]),
								int.Parse ("0" + csvLines [i, 12]),
								int.Parse ("0" + csvLines [i, 13]),
								int.Parse ("0" + csvLines [i, 14]),
								int.Parse ("0" + csvLines [i, 15]),
								string.Empty + csvLines [i, 16].Trim (),
								string.Empty + csvLines [i, 17].Trim (),
								int.Parse (string.Empty + csvLines [i, 18]),
								int.Parse (string.Empty + csvLines [i, 19]),
								int.Parse ("0" + csvLines [i, 20]),
								float.Parse ("0" + csvLines [i, 21], System.Globalization.CultureInfo.InvariantCulture),
								int.Parse ("0" + csvLines [i, 22]),
								float.Parse ("0" + csvLines [i, 23], System.Globalization.CultureInfo.InvariantCulture),
								int.Parse ("0" + csvLines [i, 24]),
								int.Parse ("0" + csvLines [i, 25])
								));
		}
	}

	/// <summary>
	/// Linear scan returning the first row that matches both type and level, or null if none does;
	/// level defaults to 1.
	/// </summary>
	public static DefensiveBuildingLevelReference Get (TileObject.Type type, int level = 1)
	{
		for (int i = listDefensiveBuildingsLevel.Count, j = 0; j < i; j++) {
			if (listDefensiveBuildingsLevel [j].type == type && listDefensiveBuildingsLevel [j].level == level) {
				return listDefensiveBuildingsLevel [j];
			}
		}
		return null;
	}

	/// <summary>
	/// Outputs start at zero and stay zero when no row matches; the loop never stops early, so with
	/// duplicate type and level rows the last match wins.
	/// </summary>
	public static void SetProperties (TileObject.Type unitType, int unitLevel, out float hitPerSecond, out float hitPerShot)
	{
		hitPerSecond = hitPerShot = 0;

		foreach (DefensiveBuildingLevelReference item in listDefensiveBuildingsLevel) {
	
			if (item.type == unitType && item.level == unitLevel) {
				
				hitPerSecond = item.damagePerSecond;
				hitPerShot = item.damagePerShot;
			}
		}
	}

	/// <summary>
	/// Same matching and zero defaults as the overload above; damage1st is copied to
	/// after2SecondDPS and damage2nd to after5SecondDPS, with their times in AggregateTime1 and
	/// AggregateTime2.
	/// </summary>
	public static void SetProperties (TileObject.Type unitType, int unitLevel, out int initialDPS, out int after2SecondDPS, 
		out int after5SecondDPS, out int multiTargetDPS, out int numMultiTargets, out float AggregateTime1, out float AggregateTime2)
	{
		initialDPS = after2SecondDPS = after5SecondDPS = multiTargetDPS = numMultiTargets = 0;
		AggregateTime1 = AggregateTime2 = 0f;
		
		foreach (DefensiveBuildingLevelReference item in listDefensiveBuildingsLevel) {
			
			if (item.type == unitType && item.level == unitLevel) {
				
				initialDPS = item.damagePerSecond;
				after2SecondDPS = item.damage1st;
				after5SecondDPS = item.damage2nd;
				multiTargetDPS = item.damageMultiTargets;
				numMultiTargets = item.numbMultiTarget;
				AggregateTime1 = item.damage1stTime;
				AggregateTime2 = item.damage2ndTime;
				
			}

		}
	}

	/// <summary>
	/// Checks costs in a fixed order: gold, then elixir (WATER), then dark elixir (DARK_WATER),
	/// then gems. For example, gold 0, elixir 500 and dark elixir 10 give WATER. All-zero costs
	/// also give GEM.
	/// </summary>
	public HUDUser.UseResource GetCostType ()
	{
		if (buildCostGold > 0) {
			return HUDUser.UseResource.GOLD;
		}
		if (buildCostElixir > 0) {
			return HUDUser.UseResource.WATER;
		}
		if (buildCostDarkElixir > 0) {
			return HUDUser.UseResource.DARK_WATER;
		}
		if (buildCostGem > 0) {
			return HUDUser.UseResource.GEM;
		}
		return HUDUser.UseResource.GEM;
	}
}
