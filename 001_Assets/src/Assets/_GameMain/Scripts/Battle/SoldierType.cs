// The troop kinds that the battle code tells apart, each equal to its SoldierReference.UnitType number.
public enum SoldierType
{
    /// <summary>
    /// Each member's number is taken from UnitType, so reordering UnitType moves these with it, and
    /// a cast to int gives the same unit number.
    /// </summary>
    SWORDSMAN = (int)SoldierReference.UnitType.BARBARIAN,
    FRAGMAN = (int)SoldierReference.UnitType.ARCHER,
    FALCON = (int)SoldierReference.UnitType.BALLOON,
    RIFELMAN = (int)SoldierReference.UnitType.WIZARD,
    HEALER = (int)SoldierReference.UnitType.HEALER,
    BATTLE_MACHINE = (int)SoldierReference.UnitType.PEKKA,
    MINION = (int)SoldierReference.UnitType.MINION,
    /// <summary>
    /// MINION_TWO and MINION_THREE hold VALKYRIE's and HOG_RIDER's numbers, not MINION's.
    /// </summary>
    MINION_TWO = (int)SoldierReference.UnitType.VALKYRIE,
    MINION_THREE = (int)SoldierReference.UnitType.HOG_RIDER,
    HERO = (int)SoldierReference.UnitType.BARBARIAN_KING,
    PALADIN = (int)SoldierReference.UnitType.ARCHER_QUEEN,
    /// <summary>
    /// GOBLIN is tied to GOLEMITE's number; nothing here bears a goblin name.
    /// </summary>
    GOBLIN = (int)SoldierReference.UnitType.GOLEMITE,
    GOLEM = (int)SoldierReference.UnitType.GOLEM,
    ASSASSIN = (int)SoldierReference.UnitType.WITCH,
    WHELP = (int)SoldierReference.UnitType.SCORPION
}
