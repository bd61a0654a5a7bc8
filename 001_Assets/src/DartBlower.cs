/*
 * Archer variant that fires a missile at the target. AttackPrepare lowers the target's z by 10 and
 * precomputes a fallback spawn point halfway between this unit and that target in x and z, at this
 * unit's height. CreateBullet spawns the missile, configures it through the same two setup paths,
 * places it at the bullet anchor or that midpoint, turns it toward the target and passes the spawn
 * point to an AniSpriteBulletPrefab.
 */
using UnityEngine;
using System.Collections;

public class DartBlower : Archer
{
    private Vector3 bulletPos;

	public override void Substart()
    {
        // Path becomes Global.prefabUnit + "ElectricalTowerGunner/Effects/Missile_" plus the level
        // at spawn time.
        characterName = "ElectricalTowerGunner";
        bulletName = characterName + "_Bullet";
        bulletPath = Global.prefabUnit + characterName + "/Effects/Missile_";
        multiplySpeed = 0.0036f;
    }

    public override string GetBulletString()
    {
        return "Missile_";
    }

    public override string GetAttackAnimation()
    {
        return "Attack";
    }

    public override float ShootSpeed()
    {
        return 0.25f;
    }

    public override void DoUpdate()
    {
        // Unity cannot start coroutines on an inactive GameObject, so the shot is skipped
        // entirely.
        if (!gameObject.activeSelf)
            return;

        if (!isStopFire && state == UnitBaseObject.State.ATTACK && Time.time > lastShotFired)
        {
            lastShotFired = Time.time + attackAnimationDuration;

            animator.Stop();
            animator.Play(currentPlayAnimation);

            StartCoroutine(Attack());
        }
    }

    public override void AttackPrepare(Vector3 targetPos, float hitDamage, SoldierBaseObject tObject, TileObject bObject, bool isUpdatePos = false)
    {
        targetUnitPos = targetPos;
        // A target at (100, 0, 200) is aimed at as (100, 0, 190).
        targetUnitPos.z -= 10;
        // With this unit at (0, 5, 0) and the adjusted target (100, 0, 190), the fallback spawn
        // point is (50, 5, 95).
        bulletPos = new Vector3((thisTransform.position.x + targetUnitPos.x) / 2, thisTransform.position.y, (thisTransform.position.z + targetUnitPos.z) / 2);
        if (hitDamage > 0)
            this.hitDamage = hitDamage;
        this.tObject = tObject;
        this.bObject = bObject;
        this.isUpdatePos = isUpdatePos;
    }

    public override IEnumerator CreateBullet()
    {
        if (buildingPrefab != null)
            buildingPrefab.PlaySound("Attack");
        yield return new WaitForSeconds(0.15f);

        bullet = MyPoolManager.SpawnPrefab(bulletName, GetBulletString() + level, bulletPath + level, objectPreload, bulletCullAbove, new Vector3()).gameObject.GetComponent<BulletPrefab>();
        bullet.isOnTower = false;
        bullet.AttackProperties(targetUnitPos, hitDamage, tObject, bObject, bulletName);

        if (this.bUnit != null)
            bullet.SetReplayUnit(this.bUnit);

        if (isSetBulletProperties)
            bullet.SetVariables(uManager, manager, this, dType, dRadius, unitType, ShootSpeed(), null);
        else
        {
            bullet.SetBulletTime(ShootSpeed(), multiplySpeed);
            bullet.SetShootCurve(bulletCurve, multiplySpeed, BulletPrefab.DefensiveType.TOTAL);
            bullet.SetVariables(hitDamage, dType, dRadius, pTarget, pBonus, mortalBullet);
            bullet.MarkAsUnitOnTower();
            SetParentUnitType();
        }

        v3 = spriteAnimationCache.bulletPosTransform != null ? spriteAnimationCache.bulletPosTransform.position : bulletPos;
        bullet.transform.position = v3;

        // Points the missile's forward axis at the adjusted target before it starts.
        bullet.transform.LookAt(targetUnitPos);
        (bullet as AniSpriteBulletPrefab).SetEffectPos(v3);
        bullet.StartShoot();
    }
}
