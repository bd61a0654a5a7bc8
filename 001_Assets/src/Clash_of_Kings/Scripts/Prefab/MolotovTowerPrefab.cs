/*
 * Sniper tower variant that only sets its own unit offset and unit type.
 */
using UnityEngine;

public class MolotovTowerPrefab : SniperTowerPrefab 
{
	override public void SetUnitType ()
	{
		unitOffset = new Vector3(0, 5, 12.5f);
		unitType = 33;
	}
}
