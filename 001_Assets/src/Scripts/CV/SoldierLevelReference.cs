/*
 * Loads per-level soldier stats from a "UnitLevels" CSV table into one static list, and answers
 * lookups by unit type and level. Init must run first: until it does, every lookup finds nothing
 * and returns its fallback (null, zeros, 1 or 0). Most integer stats are kept in backing fields
 * XORed with BuildingReference.random, and the properties undo the XOR on read. The constructor
 * writes through those properties, so every stored value is encoded from the start. A missing
 * type/level pair never throws; each lookup has its own fallback value.
 */
using System.Collections.Generic;

public class SoldierLevelReference
{
    #region Constructor & Init References

    public int type;
    public int level;
    public float damagePerSec;
    public float damagePerHit;

    //Sum of accessor and reference
    private int mHitPoints;
    /// <summary>
    /// Like mHitPoints, these backing fields hold the value XORed with BuildingReference.random,
    /// never the plain number, so read them only through the matching property.
    /// </summary>
    private int mTrainingCostElixir;
    private int mTrainingCostDarkElixir;
    private int mUpgradeCostElixir;
    private int mUpgradeCostDarkElixir;
    private int mLabLevelRequire;
    private int mUpgradeTimeHours;
    private int mTownHallRequire;
    private int mRegenTimeMins;
    private int mSkillLevel;
    private int mDamageWhenDeath;
    private int mNumUnitSummoned;
    private int mMaxNumUnitSummoned;
    
    public SoldierReference soldierRef;

    /// <summary>
    /// Builds one table row, with parameters given in the order Init passes CSV columns. Assigning
    /// through the properties rather than the m-fields is what applies the XOR encoding.
    /// </summary>
    public SoldierLevelReference(int uType,
                                 int uLevel,
                                 float damagePerSecond,
                                 float damage,
                                 int hitPoint,
                                 int trainingCostElixir,
                                 int upgradeCostElixir,
                                 int labLevelRequire,
                                 int upgradeTime,
                                 int townHallRequired,
                                 int regenTime,
                                 int upgradeCostDarkElixir,
                                 int trainingCostDarkElixir,
                                 int skillLevel,
                                 int damageWhenDeath,
                                 int numUnitSummoned,
                                 int maxNumUnitSummoned)
    {
        type = uType;
        level = uLevel;
        damagePerHit = damage;
        hitPoints = hitPoint;
        this.trainingCostElixir = trainingCostElixir;
        this.trainingCostDarkElixir = trainingCostDarkElixir;
        this.upgradeCostElixir = upgradeCostElixir;
        this.upgradeCostDarkElixir = upgradeCostDarkElixir;
        this.labLevelRequire = labLevelRequire;
        upgradeTimeHours = upgradeTime;
        townHallRequire = townHallRequired;
        regenTimeMins = regenTime;
        damagePerSec = damagePerSecond;
        // A negative damage-per-second value falls back to the per-hit damage. For example,
        // arguments -1 and 20 leave damagePerSec at 20.
        if(damagePerSec < 0)
        {
            damagePerSec = damagePerHit;
        }
        this.skillLevel = skillLevel;
        this.damageWhenDeath = damageWhenDeath;
        this.numUnitSummoned = numUnitSummoned;
        this.maxNumUnitSummoned = maxNumUnitSummoned;
        // Looks up the shared per-type data. Unlocked dereferences it later, so it needs a
        // matching SoldierReference entry.
        soldierRef = SoldierReference.Get(type);
    }

    /// <summary>
    /// Shared by all instances and filled only by Init. Lookups scan it in insertion order.
    /// </summary>
    static List<SoldierLevelReference> listSoldiers = new List<SoldierLevelReference>();
    #endregion

    #region Accessors

    /// <summary>
    /// Reading XORs the stored bits with BuildingReference.random again, which gives back the value
    /// that was set, because x ^ r ^ r == x. This only holds if BuildingReference.random does not
    /// change between the set and the get.
    /// </summary>
    public int skillLevel
    {
        get
        {
            return this.mSkillLevel ^ BuildingReference.random;
        }
        set
        {
            this.mSkillLevel = (value ^ BuildingReference.random);
        }
    }


    public int hitPoints
    {
        get
        {
            return this.mHitPoints ^ BuildingReference.random;
        }
        set
        {
            this.mHitPoints = (value ^ BuildingReference.random);
        }
    }

    public int trainingCostElixir
    {
        get
        {
            return this.mTrainingCostElixir ^ BuildingReference.random;
        }
        set
        {
            this.mTrainingCostElixir = (value ^ BuildingReference.random);
        }
    }

    public int trainingCostDarkElixir
    {
        get
        {
            return this.mTrainingCostDarkElixir ^ BuildingReference.random;
        }
        set
        {
            this.mTrainingCostDarkElixir = (value ^ BuildingReference.random);
        }
    }

    public int upgradeCostElixir
    {
        get
        {
            return this.mUpgradeCostElixir ^ BuildingReference.random;
        }
        set
        {
            this.mUpgradeCostElixir = (value ^ BuildingReference.random);
        }
    }

    public int upgradeCostDarkElixir
    {
        get
        {
            return this.mUpgradeCostDarkElixir ^ BuildingReference.random;
        }
        set
        {
            this.mUpgradeCostDarkElixir = (value ^ BuildingReference.random);
        }
    }

    public int labLevelRequire
    {
        get
        {
            return this.mLabLevelRequire ^ BuildingReference.random;
        }
        set
        {
            this.mLabLevelRequire = (value ^ BuildingReference.random);
        }
    }

    public int upgradeTimeHours
    {
        get
        {
            return this.mUpgradeTimeHours ^ BuildingReference.random;
        }
        set
        {
            this.mUpgradeTimeHours = (value ^ BuildingReference.random);
        }
    }

    public int townHallRequire
    {
        get
        {
            return this.mTownHallRequire ^ BuildingReference.random;
        }
        set
        {
            this.mTownHallRequire = (value ^ BuildingReference.random);
        }
    }

    public int regenTimeMins
    {
        get
        {
            return this.mRegenTimeMins ^ BuildingReference.random;
        }
        set
        {
            this.mRegenTimeMins = (value ^ BuildingReference.random);
        }
    }

    public int damageWhenDeath
    {
        get
        {
            return this.mDamageWhenDeath ^ BuildingReference.random;
        }
        set
        {
            this.mDamageWhenDeath = (value ^ BuildingReference.random);
        }
    }

    public int numUnitSummoned
    {
        get
        {
            return this.mNumUnitSummoned ^ BuildingReference.random;
        }
        set
        {
            this.mNumUnitSummoned = (value ^ BuildingReference.random);
        }
    }

    public int maxNumUnitSummoned
    {
        get
        {
            return this.mMaxNumUnitSummoned ^ BuildingReference.random;
        }
        set
        {
            this.mMaxNumUnitSummoned = (value ^ BuildingReference.random);
        }
    }
    #endregion
    /// <summary>
    /// Replaces the whole table: the list is cleared first, so calling Init twice does not
    /// duplicate rows.
    /// </summary>
    public static void Init(string data)
    {
        listSoldiers.Clear();
        int length;

        // length is the number of data rows to read, and each row's columns are read by fixed
        // index below.
        string[,] grid = CSVReader.GetDataReference("UnitLevels", data, out length);
        
        // Prefixing "0" lets an empty cell parse as 0, and "0" + "12" still parses as 12. The
        // level, damage and hit-point columns have no prefix, so an empty cell there makes Parse
        // throw. The type comes from column 14, out of column order.
        for (int i = 0; i < length; i++)
        {
            listSoldiers.Add(new SoldierLevelReference(
                int.Parse("0" + grid[i, 14]),           //type
                int.Parse(grid[i, 1]),           //level
                float.Parse(grid[i, 2], System.Globalization.CultureInfo.InvariantCulture),           //DamagePerSec
                float.Parse(grid[i, 3], System.Globalization.CultureInfo.InvariantCulture),           //DamagePerHit
                int.Parse(grid[i, 4]),           //HitPoints
                int.Parse("0" + grid[i, 5]),           //TrainingCostElixir
                int.Parse("0" + grid[i, 6]),           //UpgradeCostElixir
                int.Parse("0" + grid[i, 7]),           //LabLevelReq
                int.Parse("0" + grid[i, 8]),           //UpgradeTimeInHours
                int.Parse("0" + grid[i, 9]),           //TownHallLvRequired
                int.Parse("0" + grid[i, 10]),           //RegenTimeInMin
                int.Parse("0" + grid[i, 11]),           //UpgradeCostDarkElixir
                int.Parse("0" + grid[i, 12]),           //TrainingCostDarkElixir
                int.Parse("0" + grid[i, 13]),           //SkillLevel
                int.Parse("0" + grid[i, 15]),   //DamageWhenDeath
                int.Parse("0" + grid[i, 16]),   //NumUnitSummoned
                int.Parse("0" + grid[i, 17]))); //MaxNumUnitSummoned
        }
    }

    /// <summary>
    /// Returns the first row whose type and level both match, with level defaulting to 1. When
    /// nothing matches, it logs the pair and returns null, so callers must check for null.
    /// </summary>
    public static SoldierLevelReference Get(int type, int level = 1)
    {
        foreach (SoldierLevelReference ur in listSoldiers)
            if (ur.type == type && ur.level == level)
                return ur;
        Utils.Log("SoldierLevelReference Get Error " + type + ":" + level);
        return null;
    }

    /// <summary>
    /// Outputs start at 0 and stay 0 when no row matches. The loop does not stop at a match, so if
    /// the table holds duplicate type/level rows, the last one wins, unlike Get, which returns the
    /// first.
    /// </summary>
    public static void SetUnitProperties(int unitType, int unitLevel, out float hitDamage, out float strength, out float damgeWDeath)
    {
        hitDamage = strength = damgeWDeath = 0f;
        //get properties of unit
        for(int i =0; i < listSoldiers.Count; i++)
        {
            if(listSoldiers[i].type == unitType && listSoldiers[i].level == unitLevel)
            {
                hitDamage = listSoldiers[i].damagePerHit;
                // The integer hit points are widened to float for the strength output.
                strength = listSoldiers[i].hitPoints;
                damgeWDeath = listSoldiers[i].damageWhenDeath;
            }
        }
    }

    /// <summary>
    /// Same scan as the overload above: zeros when nothing matches, last matching row wins.
    /// </summary>
    public static void SetUnitProperties(int unitType, int unitLevel, out int maxSummon, out int maxUnit)
    {
        maxSummon = maxUnit = 0;
        //get properties of unit
        for(int i =0; i < listSoldiers.Count; i++)
        {
            if(listSoldiers[i].type == unitType && listSoldiers[i].level == unitLevel)
            {
                maxSummon = listSoldiers[i].numUnitSummoned;
                maxUnit = listSoldiers[i].maxNumUnitSummoned;
            }
        }
    }

    /// <summary>
    /// Returns the first matching row's hit points. When nothing matches it returns 1, not 0, so
    /// the caller still gets a nonzero value.
    /// </summary>
    public static float GetUnitHitPoint(int unitType, int unitLevel)
    {
        for(int i = 0; i < listSoldiers.Count; i++)
        {
            if(listSoldiers[i].type == unitType && listSoldiers[i].level == unitLevel)
            {
                return listSoldiers[i].hitPoints;
            }
        }
        return 1f;
    }

    //is a barrack unlocked a certain unit to be trained
    public bool Unlocked(int barrackLevel)
    {
        // The barracks requirement comes from the per-type SoldierReference, not from this level
        // row, so every level of a type unlocks at the same barracks level.
        return barrackLevel >= soldierRef.barracksRequireLevel;
    }

    //based on laby level to check if soldier is upgradable
    public bool CanUpgrade(int labLevel)
    {
        // Compares against the decoded lab requirement of this level row. A required level of 0,
        // as an empty CSV cell gives, always allows the upgrade.
        return labLevel >= this.labLevelRequire;
    }

    /// <summary>
    /// Finds the unit level at which a type reaches the given skill level, returning the first such
    /// row in table order. For example, if rows for type 3 hold skill levels 1, 1 and 2 at levels
    /// 1, 2 and 3, asking for skill 2 returns 3. It returns 0 when no row matches.
    /// </summary>
    public static int GetLevelForNextSkill(int unitType, int nextSkillLevel)
    {
        for(int i =0; i < listSoldiers.Count; i++)
        {
            if(listSoldiers[i].type == unitType && listSoldiers[i].skillLevel == nextSkillLevel)
            {
                return listSoldiers[i].level;
            }
        }
        return 0;
    }
}
