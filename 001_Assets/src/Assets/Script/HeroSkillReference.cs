/*
 * Holds hero skill stats loaded from CSV text in one static list and looks them up by skill type
 * and level. Init must run first; until it does, Get finds nothing and returns null. Each stat is
 * stored XORed with UnitTrainingManager.random, and its property applies the same XOR on read.
 * Values read back correctly only while that random value stays the same as when they were
 * written.
 */
using UnityEngine;
using System.Collections.Generic;

public class HeroSkillReference {
    public enum SkillType {
        KING_SKILL,
        QUEEN_SKILL,
    }
    /// <summary>
    /// Shared by every caller and rebuilt by each Init call.
    /// </summary>
    static List<HeroSkillReference> listHeroSkills = new List<HeroSkillReference>();

    private int mSkillType;
    /// <summary>
    /// XOR twice with the same key gives the original value, for example 5 ^ 3 = 6 and 6 ^ 3 = 5.
    /// </summary>
    public int skillType {get{return mSkillType ^ UnitTrainingManager.random;} set{mSkillType = value ^ UnitTrainingManager.random;}}
    private int mLevel;
    public int level {get{return mLevel ^ UnitTrainingManager.random;} set{mLevel = value ^ UnitTrainingManager.random;}}
    private int mDamageIncrease;
    public int damageIncrease {get{return mDamageIncrease ^ UnitTrainingManager.random;} set{mDamageIncrease = value ^ UnitTrainingManager.random;}}
    private int mHealthRecovery;
    public int healthRecovery {get{return mHealthRecovery ^ UnitTrainingManager.random;} set{mHealthRecovery = value ^ UnitTrainingManager.random;}}
    private int mNumbSummonedUnit;
    public int numbSummonedUnit {get{return mNumbSummonedUnit ^ UnitTrainingManager.random;} set{mNumbSummonedUnit = value ^ UnitTrainingManager.random;}}
    private int mSummonedUnitType;
    public int summonedUnitType {get{return mSummonedUnitType ^ UnitTrainingManager.random;} set{mSummonedUnitType = value ^ UnitTrainingManager.random;}}
    private int mDuration;
    public int duration {get{return mDuration ^ UnitTrainingManager.random;} set{mDuration = value ^ UnitTrainingManager.random;}}
    private int mSpeedIncrease;
    public int speedIncrease {get{return mSpeedIncrease ^ UnitTrainingManager.random;} set{mSpeedIncrease = value ^ UnitTrainingManager.random;}}

    public HeroSkillReference(int type, int level, int damageIncrease, int healthRecovery, int speedIncrease, int numbSummonedUnit, int summonedUnitType, int duration) {
        this.skillType = type;
        this.level = level;
        this.damageIncrease = damageIncrease;
        this.healthRecovery = healthRecovery;
        this.speedIncrease = speedIncrease;
        this.numbSummonedUnit = numbSummonedUnit;
        this.summonedUnitType = summonedUnitType;
        this.duration = duration;
    }

    public static void Init(string data) {
        // Clearing first means a second Init replaces the old rows rather than appending to them.
        listHeroSkills.Clear();
        int rowLength;
        string[,] rowData;
        rowData = CSVReader.GetDataReference("HeroSkills", data, out rowLength);
        for (int i = 0; i < rowLength; i++) {
            // Column 0 is skipped. Columns 1 to 8 map in order to type, level, damage, health,
            // speed, summon count, summon type and duration, so speed comes before the summon
            // columns. int.Parse throws on any non-numeric cell.
            listHeroSkills.Add(new HeroSkillReference(int.Parse(rowData[i, 1]),
                                                      int.Parse(rowData[i, 2]),
                                                      int.Parse(rowData[i, 3]),
                                                      int.Parse(rowData[i,4]),
                                                      int.Parse(rowData[i,5]),
                                                      int.Parse(rowData[i,6]),
                                                      int.Parse(rowData[i,7]),
                                                      int.Parse(rowData[i,8])));
        }
    }

    /// <summary>
    /// A linear scan that returns the first row matching both type and level, so a duplicate pair
    /// resolves to the earlier row. It returns null when nothing matches.
    /// </summary>
    public static HeroSkillReference Get(int type, int level) {
        int length = listHeroSkills.Count;
        for (int i = 0; i < length; i++) {
            if (listHeroSkills[i].skillType == type &&
                listHeroSkills[i].level == level) {
                return listHeroSkills[i];
            }
        }
        return null;
    }
}
