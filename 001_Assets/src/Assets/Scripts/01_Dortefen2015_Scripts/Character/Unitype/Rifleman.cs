/*
 * Ranged unit that throws Molotov bullets. Substart sets the bullet pool name and prefab path, and
 * SetBulletOffset picks a spawn offset from facing and substate. CreateBullet spawns a pooled
 * bullet, configures it and launches it along a curve.
 */
using UnityEngine;
using System.Collections;

public class Rifleman : Archer
{
	public AnimationCurve bulletCurve;
	protected tk2dSpriteAnimator[] bulletAnimators;


	public override void Substart()
	{
		characterName = "SirMolotov";
		bulletName = characterName + "_Bullet";
		bulletPath = Global.prefabUnit + characterName + "/Bullet/Molotov_";
		effectOffset = new Vector3(0, 0, 8f);

	}

	/// <summary>
	/// Prefix for the bullet pool entry; with level "lvl2" it gives the name "Molotov_lvl2" and the
	/// path bulletPath + "lvl2".
	/// </summary>
	public override string GetBulletString()
	{
		effectOffset = new Vector3(0, 0, 8f);
		return "Molotov_";
	}

	/// <summary>
	/// Flight time handed to the bullet in both configuration paths of CreateBullet.
	/// </summary>
	public override float ShootSpeed()
	{
		return 0.75f;
	}

	#region ChangesInThis

	public override void SetWeapon()
	{
		isStopFire = false;
	}

	public override void SetBulletProperties(UnitManager uManager, SoldierBaseObject manager, int dType, float dRadius, int unitType)
	{
		this.uManager = uManager;
		this.manager = manager;
		
		this.dType = dType;
		this.dRadius = dRadius;
		this.unitType = unitType;
	}

	/// <summary>
	/// X is mirrored by facing, then Z is raised by 10. For example, DOWN facing left gives (-8, 0,
	/// -6), and the final Z is 4.
	/// </summary>
	public override void SetBulletOffset ()
	{
		int faceLeft = isFaceLeft ? -1 : 1;
		switch (substate)
		{
			case Substate.CENTER: effectOffset = new Vector3(4 * faceLeft, 0, -3f);  break;
			case Substate.DOWN: effectOffset = new Vector3(8 * faceLeft, 0, -6f); break;
			case Substate.UP: effectOffset = new Vector3(-4 * faceLeft, 0, 0f); break;
			case Substate.BOTTOM: effectOffset = new Vector3(4 * faceLeft, 0, -4f); break;
			case Substate.TOP: effectOffset = new Vector3(-2 * faceLeft, 0, 0f); break;
		}

		effectOffset.z += 10;
	}
	#endregion

	/// <summary>
	/// The attack sound plays first and the bullet spawns 0.15 s later.
	/// </summary>
	public override IEnumerator CreateBullet()
	{
		if(buildingPrefab != null)
			buildingPrefab.PlaySound("Attack");
		
		yield return new WaitForSeconds(0.15f);
		
		bullet = MyPoolManager.SpawnPrefab(
			bulletName, GetBulletString() + level, bulletPath + level, objectPreload, bulletCullAbove).gameObject.GetComponent<BulletPrefab>();

		bullet.transform.parent = thisTransform;
		bullet.isOnTower = false;
		bullet.AttackProperties(this.targetUnitPos, this.hitDamage, tObject, bObject, bulletName);
		if (this.bUnit != null)
		{
			this.bullet.SetReplayUnit(this.bUnit);
		}

		// One path hands the bullet the unit manager and soldier references; the other sets
		// timing, curve and damage directly and marks it as a tower unit.
		if (isSetBulletProperties)
		{
			bullet.SetVariables(uManager, manager, this, this.dType, this.dRadius, unitType, ShootSpeed(), bulletName);
		}
		else
		{
			bullet.SetBulletTime(ShootSpeed(), multiplySpeed);
			bullet.SetShootCurve(bulletCurve, multiplySpeed, BulletPrefab.DefensiveType.TOTAL);
			bullet.SetVariables(this.hitDamage, this.dType, this.dRadius, this.pTarget, this.pBonus, this.mortalBullet);
			bullet.SetParentUnitType(6);
			bullet.MarkAsUnitOnTower();
		}

		// Targets closer than tileDistance use bulletOffsetNear and others use effectOffset; a
		// bulletPosTransform on the cache overrides both.
		if (tileDistance > 0 && Utils.VectorDistance(thisTransform.position, this.targetUnitPos) < tileDistance)
		{
			v3 = spriteAnimationCache.bulletPosTransform != null ? spriteAnimationCache.bulletPosTransform.position  : thisTransform.position + bulletOffsetNear;

			bullet.thisTransform.position = v3;
		}
		else
		{

			v3 = spriteAnimationCache.bulletPosTransform != null ? spriteAnimationCache.bulletPosTransform.position : thisTransform.position + effectOffset;

			bullet.thisTransform.position = v3;
		}

		// The bullet clip follows the unit's direction, for example "Molotov_Down"; the spawned
		// prefab must be a CurveBulletPrefab for the curve launch.
		bullet.bulletAnimator.Play("Molotov_" + animationDirection);
		(bullet as CurveBulletPrefab).UnitShootCurve();
	}

}
