// The cannon: a defensive building that turns and fires at one ground troop at a time; in the first-battle tutorial it shoots the scripted enemies.
using UnityEngine;
using System.Collections;

public class Cannon : DefensiveBuilding
{
	private bool isTutorialShooting;

	// the first battle happens in the village: get the gun ready outside a fight
	public void StartTutorial()
	{
		buildingPos = GetCenterTilePos();
		PrepareGun();
		isTutorialShooting = true;
		isAttack = false;
		targetSoldier = null;
		lastShotFired = Time.time;
	}

	// aim at a scripted enemy after the delay and fire until it dies
	public IEnumerator SetTargetSoldier(SoldierBaseObject unit, float delay)
	{
		yield return new WaitForSeconds(delay);

		if (!isTutorialShooting || unit == null || unit.IsDie())
			yield break;

		targetSoldier = unit;
		buildingPrefab.SetNewTarget(unit);
		isAttack = true;
	}

	public void EndShootTutorial()
	{
		isTutorialShooting = false;
		isAttack = false;
		targetSoldier = null;
		buildingPrefab.StopFightEvent();
	}

	// the turret starts turning idly, as a finished cannon does in the village
	public void StartRotate()
	{
		RotatingPrefab turret = buildingPrefab as RotatingPrefab;
		if (turret != null)
			turret.RandomRotate();
	}

	protected override void DoUpdate(float elapsedSeconds)
	{
		if (!isTutorialShooting)
		{
			base.DoUpdate(elapsedSeconds);
			return;
		}

		if (isAttack && Time.time > lastShotFired)
		{
			if (targetSoldier == null || targetSoldier.IsDie())
			{
				isAttack = false;
				targetSoldier = null;
				buildingPrefab.StopFightEvent();
			}
			else
			{
				lastShotFired = Time.time + attackSpeed;
				Shooting();
				lastShotFired += buildingPrefab.GetRotateTime();
			}
		}
	}
}
