/// <summary>
/// Reports a unit as a shooting unit unless its unit type is 6 or 15.
/// </summary>
public class BattleUnitShooting : BattleUnit
{
    public override bool IsShootingUnit()
    {
        return unitType != 6 && unitType != 15;
    }
}
