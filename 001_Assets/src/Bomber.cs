/*
 * Archer variant that lobs a bomb along a curve. Unlike Archer, CreateBullet spawns the bomb at
 * the origin, configures it first and only then moves it to the anchor or to a side offset chosen
 * by facing. Before it starts the bomb, it calls UnitShootCurve, so the pooled bomb must be a
 * CurveBulletPrefab. DoUpdate follows Archer's cooldown but does not start AttackEffect.
 */
using UnityEngine;
using System.Collections;

public class Bomber : Archer
{
	public override void Substart()
    {
        this.characterName = "Bomber";
        this.multiplySpeed = 0.0086f;
        // With 0 the near-target condition in CreateBullet is always false, so bombs use the side
        // offsets unless an anchor exists.
        this.tileDistance = 0;
    }

    /// <summary>
    /// The prefix includes a folder, so level 2 gives "/Bombs/Bomb_2".
    /// </summary>
    public override string GetBulletString()
    {
        this.effectOffset = new Vector3(0f, 0f, -2f);
        return "/Bombs/Bomb_";
    }

    /// <summary>
    /// Bomb flight time, longer than Archer's 0.3.
    /// </summary>
    public override float ShootSpeed()
    {
        return 0.75f;
    }

    public override void SetBulletOffset()
    {
        // x is mirrored by facing; CENTER facing left gives (-6.039, 0, 5.328).
        int num = (isFaceLeft) ? -1 : 1;

        switch (substate)
        {
            case Substate.CENTER:
                this.effectOffset = new Vector3(6.039f * num, 0f, 5.328f);
                break;
            case Substate.DOWN:
                this.effectOffset = new Vector3(-1.243f * num, 0f, 4.44f);
                break;
            case Substate.UP:
                this.effectOffset = new Vector3(7.28f * num, 0f, 7.813f);
                break;
            case Substate.BOTTOM:
                this.effectOffset = new Vector3(-6.393f * num, 0f, 7.459f);
                break;
            case Substate.TOP:
                this.effectOffset = new Vector3(5.328f * num, 0f, 12.254f);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Same cooldown and animation restart as Archer, without the AttackEffect coroutine.
    /// </summary>
    public override void DoUpdate()
    {
        if (!isStopFire && state == UnitBaseObject.State.ATTACK && Time.time > lastShotFired)
        {
            lastShotFired = Time.time + attackAnimationDuration;

            animator.Stop();
            animator.Play(currentPlayAnimation);

            StartCoroutine(Attack());
        }
    }

    public override IEnumerator CreateBullet()
    {
        if (buildingPrefab != null)
            buildingPrefab.PlaySound("Attack");
        yield return new WaitForSeconds(0.15f);

        // Spawned at the origin; the position is set below, after configuration.
        bullet = MyPoolManager.SpawnPrefab(bulletName, GetBulletString() + level, bulletPath + level, objectPreload, bulletCullAbove, new Vector3()).gameObject.GetComponent<BulletPrefab>();
        bullet.isOnTower = false;
        bullet.AttackProperties(targetUnitPos, hitDamage, tObject, bObject, bulletName);

        if (this.bUnit != null)
            bullet.SetReplayUnit(this.bUnit);

        if (isSetBulletProperties)
            bullet.SetVariables(uManager, manager, this, dType, dRadius, unitType, ShootSpeed(), bulletName);
        else
        {
            bullet.SetBulletTime(ShootSpeed(), multiplySpeed);
            bullet.SetShootCurve(bulletCurve, multiplySpeed, BulletPrefab.DefensiveType.TOTAL);
            bullet.SetVariables(hitDamage, dType, dRadius, pTarget, pBonus, mortalBullet);
            bullet.MarkAsUnitOnTower();
            SetParentUnitType();
        }

        // Stays false for Bomber because tileDistance is 0, unless a subclass changes it.
        if (tileDistance > 0 && Utils.VectorDistance(thisTransform.position, this.targetUnitPos) < tileDistance)
        {
            v3 = spriteAnimationCache.bulletPosTransform != null ? spriteAnimationCache.bulletPosTransform.position : thisTransform.position + this.bulletOffsetNear;
            bullet.thisTransform.position = v3;
        }
        else
        {
            // With their initial values both side offsets are (-10, 10, 6.4), so facing changes
            // nothing until one of them is reassigned.
            v3 = spriteAnimationCache.bulletPosTransform != null ? spriteAnimationCache.bulletPosTransform.position : thisTransform.position + ((isFaceLeft) ? bulletOffsetLeft : bulletOffsetRight);
            bullet.thisTransform.position = v3;
        }

        (bullet as CurveBulletPrefab).UnitShootCurve(1f);
        bullet.StartShoot();

        this.BulletEffect(bullet.thisTransform.position);
    }
}
