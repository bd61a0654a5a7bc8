/*
 * Sets a mortar to fire catapult-type shots with no delay.
 */
using UnityEngine;

public class MortarPrefab : RotatingPrefab 
{
	public override void SubStart ()
	{
		bulletDelay = 0;
		
		defensiveType = BulletPrefab.DefensiveType.CATAPULT;
	}
}
