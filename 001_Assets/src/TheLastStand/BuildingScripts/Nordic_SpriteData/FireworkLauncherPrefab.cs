/*
 * Rotating launcher whose SubStart assigns the rock thrower bullet type.
 */
using UnityEngine;

public class FireworkLauncherPrefab : RotatingPrefab
{
		public override void SubStart ()
		{
				defensiveType = BulletPrefab.DefensiveType.ROCK_THROWER;
		}
}
