/*
 * JetTrooper is an archer that fires no bullet. AttackPrepare stores the target, damage and muzzle
 * offset. Each Attack spawns a shotgun flash aimed at the target. At most once per attack
 * animation duration it also adds a hit effect and sends GetHit to a living target unit or,
 * failing that, an existing building.
 */
using UnityEngine;
using System.Collections;

public class Locust : Archer
{
	Transform effectTrans;
	float bulletAngle;
	Vector3 direction;
	float lastEffectTime;
	
	SoldierBaseObject unitObj;
	TileObject buildingObj;
	bool isAttackUnit;
	float hitDamage;
	Vector3 hitPos;

	public override void Substart ()
	{
		characterName = "JetTrooper";

		isAttackUnit = false;
	}

	/// <summary>
	/// Only the stop flag is cleared, so this override skips any weapon setup in the base class.
	/// </summary>
	public override void SetWeapon()
	{
		isStopFire = false;
	}

	/// <summary>
	/// Empty so that no base bullet configuration runs.
	/// </summary>
	public override void SetBulletProperties (UnitManager uManager, SoldierBaseObject manager, int dType, float dRadius, int unitType)
	{

	}

	public override void AttackPrepare (Vector3 targetPos, float hDamage, SoldierBaseObject tObject, TileObject bObject, bool isUpdatePos = false)
	{
		SetBulletOffset ();

		// Setting this to the current time lets the first shot after preparing pass the check in
		// AddGunShootEffect.
		lastEffectTime = Time.time;

		// hitPos keeps the true target, while the aim point is raised by 40 on z for the flash
		// rotation only.
		targetUnitPos = hitPos = targetPos;
		targetUnitPos.z += 40f;

		isAttackUnit = tObject != null;
		unitObj = tObject;
		buildingObj = bObject;
		hitDamage = hDamage;


	}

	/// <summary>
	/// Empty, so damage keeps the value given to AttackPrepare.
	/// </summary>
	public override void UpdateAttackDamage (float hitDamage)
	{

	}

    public override void SetBulletOffset()
	{
		// The sign mirrors the x offset. Facing left in CENTER gives (-14.3, 0, 66).
		int modifyValue = (isFaceLeft) ? -1 : 1;
		
		switch (substate) {

		case Substate.CENTER:
			effectOffset = new Vector3(14.3f*modifyValue, 0, 66);
			break;
		case Substate.DOWN:
			effectOffset = new Vector3(10f*modifyValue, 0, 59);
			break;
		case Substate.UP:
			effectOffset = new Vector3(8f*modifyValue, 0, 72.4f);

			break;
		case Substate.BOTTOM:
			effectOffset = new Vector3(2f*modifyValue, 0, 54.9f);
			break;
		case Substate.TOP:
			effectOffset = new Vector3(-2.8f*modifyValue, 0, 74.6f);
			break;

		}
	}

	protected override IEnumerator Attack()
	{
		AddGunShootEffect();

		yield return new WaitForSeconds (attackAnimationDuration);

	}


	
	void AddGunShootEffect ()
	{
		effectTrans = EffectManager.Instance.AddAndReturn(EffectReference.Type.JetpackTrooperShotgunFire, thisTransform.position);
		effectTrans.position = thisTransform.position + effectOffset;
		
		direction = targetUnitPos - effectTrans.position;
		// Atan2 of x over z gives the heading in degrees. A direction of (0, 0, 10) gives 0, so
		// the flash is rotated 180 degrees about the up axis.
		bulletAngle = (Mathf.Atan2 (direction.x, direction.z)) * Mathf.Rad2Deg;
		
		effectTrans.rotation = Quaternion.AngleAxis (bulletAngle + 180, Vector3.up);
		
		effectTrans.name = "01_" + effectTrans.name;
		
		// The flash returns to the pool after 2.5 seconds.
		MyPoolManager.Despawn (effectTrans, 2.5f);
		
		// Shots fired within one animation duration of the last hit add no further hit effect or
		// damage.
		if(Time.time >= lastEffectTime)
		{
			lastEffectTime = Time.time + attackAnimationDuration;
			EffectManager.Instance.AddAndLimit(EffectReference.Type.JetpackTrooperProjectileHits, hitPos, attackAnimationDuration);
			// A dead or missing unit falls through to the building branch when a building was also
			// given.
			if(isAttackUnit && unitObj != null && unitObj.IsDie() == false)
			{
				unitObj.gameObject.SendMessage("GetHit", hitDamage, SendMessageOptions.DontRequireReceiver);
			}
			// If target is the building
			else if(buildingObj != null && buildingObj.IsExist())
			{
				buildingObj.gameObject.SendMessage("GetHit", hitDamage, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
