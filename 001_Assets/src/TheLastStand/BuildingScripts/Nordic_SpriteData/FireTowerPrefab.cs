/*
 * Rotating fire tower: sets its speed factor, fire bullet type and barrel bullet origin.
 */
using UnityEngine;

public class FireTowerPrefab : RotatingPrefab
{
		public override void SubStart ()
		{
				multiplySpeed = 0.002f;
				defensiveType = BulletPrefab.DefensiveType.FIRE_TOWER;
		}

	  
		public override void SetBulletPos ()
		{
				bulletStartPosTransform = mirrorTransform.Find ("Barrel/BulletPos");
		}
}
