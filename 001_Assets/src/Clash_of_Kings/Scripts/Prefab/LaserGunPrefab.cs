/*
 * Tower that, after a delay, spawns pooled curve bullets, configures them and launches them at
 * targetPos. CreateBullet is a coroutine: it adjusts targetPos, spawns one bullet (two from level
 * 3) and sets each bullet's curve, level and damage. It then calls StartBullet, which uses
 * FireBullet to place, aim and reset the bullets. SetBulletPos must run first, because FireBullet
 * reads the muzzle transforms it looks up.
 */
using UnityEngine;
using System.Collections;

public class LaserGunPrefab : RotatingPrefab 
{
	private SpriteAnimator[]		animators;
	private Transform				bulletStartPosTransform2;
	protected CurveBulletPrefab		bullet2;
	protected float					bullet2Angle;
	private Transform				bulletTransform;
	private Transform				bullet2Transform;
	
	override public IEnumerator CreateBullet ()
	{
		yield return new WaitForSeconds(bulletDelay);
		
		// If the building object is gone when the delay ends, nothing is spawned.
		if (buildingObject == null)
			yield break;
		
		// Javeline targets are aimed at a fixed height of 5 and moved 10 units further on z, so
		// (3, 0, 7) becomes (3, 5, 17). Other targets are only raised by 5.
		if(IsJaveline())
		{
			targetPos = new Vector3(targetPos.x, 5f, targetPos.z + 10f);
		}
		else
		{
			targetPos.y += 5;	// center mass of unit
		}
		
		buildingObject.PlaySound("Attack");
		
		bullet = MyPoolManager.SpawnPrefab(bulletName, "Missile_lvl"+level, bulletPath+level, objectPreload, objectCullAbove, thisTransform.position).gameObject.GetComponent<CurveBulletPrefab>();
		
		if(level >= 3)
		{
			// The second bullet comes from the same pool key and gets zero damage in SetVariables.
			bullet2 = MyPoolManager.SpawnPrefab(bulletName, "Missile_lvl"+level, bulletPath+level, objectPreload, objectCullAbove, thisTransform.position).gameObject.GetComponent<CurveBulletPrefab>();
			bullet2.transform.parent = thisTransform.parent;
			bullet2.SetShootCurve(bulletCurve, multiplySpeed, defensiveType);
			bullet2.SetBulletLevel(level);
			bullet2.SetVariables(0, dType, dRadius, pTarget, pBonus, mortalBullet);
		}
		
		bullet.transform.parent = thisTransform.parent;
		bullet.SetShootCurve(bulletCurve, multiplySpeed, defensiveType);
		bullet.SetBulletLevel(level);
		bullet.SetVariables(hitDamage, dType, dRadius, pTarget, pBonus, mortalBullet);
		
		if (bUnit != null)
		{
			bullet.SetReplayUnit(bUnit);
		}
		
		buildingObject.PlaySound("Attack");

		StartBullet();
	}
	
	public override void SubStart ()
	{
		multiplySpeed = 0.00133f;
		defensiveType = BulletPrefab.DefensiveType.AUTO_CANNON;
		// Cached so ResetAnimators can put each animator found back on frame 1.
		animators = buildingAssets.GetComponentsInChildren<SpriteAnimator>();
	}

	public override void ResetAnimators ()
	{
		if(animators != null)
        {
            for (int i = 0; i < animators.Length; i++)
            {
                if (animators[i] != null)
                {
                    animators[i].SetFrame(1);
                }
            }
		}
	}

	public override void SetBulletPos ()
	{
		if(level >= 3)
		{
			// From level 3 the two muzzles are BulletPos1 and BulletPos2 under mirrorTransform.
			// Lower levels use a single BulletPos.
			bulletStartPosTransform =  mirrorTransform.Find("BulletPos1");
			bulletStartPosTransform2 =  mirrorTransform.Find("BulletPos2");
		}
		else
		{
			bulletStartPosTransform =  mirrorTransform.Find("BulletPos");
		}
	}
	
	public override void StartBullet()
	{
		FireBullet(0);
		
		if(level >= 3)
		{
			FireBullet(1);
		}
	}
	
	public void FireBullet(int bulletNo)
	{
		bulletTransform = bullet.transform;
		if(bulletNo == 0)
		{
			bulletTransform.position = bulletStartPosTransform.position;
		}
		else
		{
			bullet2Transform.position = bulletStartPosTransform2.position;
		}
		
		direction = (targetPos - bulletTransform.position);
		// Yaw is atan2(x, z) in degrees, offset by 90 about the up axis. A direction of (0, 0, 1)
		// gives angle 0 and a 90 degree rotation.
		bulletAngle = Mathf.Atan2 (direction.x, direction.z) * Mathf.Rad2Deg;
		bulletTransform.rotation = Quaternion.AngleAxis(bulletAngle+90, Vector3.up);
		
		bullet.Reset(targetPos, targetObj, bulletSpeed, bulletName);
		
		ShootEffect(bulletTransform.position);
		
		// fire twice
		if(level >= 3)
		{
			bullet2Transform = bullet2.transform;
			bullet2Angle = Mathf.Atan2 (direction.x, direction.z) * Mathf.Rad2Deg;
			bullet2Transform.rotation = Quaternion.AngleAxis(bulletAngle+90, Vector3.up);
			bullet2.Reset(targetPos, targetObj, bulletSpeed, bulletName);
			
			ShootEffect(bullet2Transform.position);
		}
		
		return;
	}
}
