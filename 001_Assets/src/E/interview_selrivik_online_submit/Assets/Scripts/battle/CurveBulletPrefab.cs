/*
 * Flies a projectile to its target and applies the hit, using one of two modes. In curved mode,
 * FixedUpdate places the bullet each step from startPos, the x/z distances and an offset sampled
 * from bulletCurve. For the direct-shooting defensive types, a linear HOTween tween moves it
 * instead. Reset must run first, since it fixes startPos, timer and distanceDivider and picks the
 * mode and trail effect. TrackTarget, repeated every 0.1s, retargets when the target drifts more
 * than 5 units and ends the flight within 4 units. Every ending goes through
 * OnBulletReachedDestination, which despawns the bullet, cancels pending invokes and calls
 * StopFlying, which applies HitToTarget.
 */
using Holoville.HOTween;
using UnityEngine;

public class CurveBulletPrefab : BulletPrefab
{
    /// <summary>
    /// Elapsed flight time in curved mode; progress is timer / distanceDivider.
    /// </summary>
    private float timer;

    private float bulletDistanceX;

    private float bulletDistanceY;

    /// <summary>
    /// Total flight time in curved mode (distance over speed), or the tween length before the
    /// playSpeed division in direct mode.
    /// </summary>
    private float distanceDivider;

    /// <summary>
    /// Current position in curved mode; its y comes from startPos + zOffset and only x and z change
    /// during flight.
    /// </summary>
    private Vector3 bulletPos = new Vector3(0f, 99f, 0f);

    private float bulletSpeed;

    private Vector3 startPos;

    private Transform effectTrans;

    private int bulletLevel = 1;

    private Vector3 nextPos;

    public void UnitShootCurve(float bulletSpeed = 1f)
    {
        // Reuses the targetPos and targetObj already held by the bullet, such as those stored by
        // AttackProperties.
        Reset(targetPos, targetObj, bulletSpeed, bulletPrefabName);
        InvokeRepeating("TrackTarget", 0f, 0.1f);
        parentUnitType = 6;
        if (unitManager == null)
        {
            unitManager = Director.Instance.CurrentScreen.GetSoldierManager();
        }
        effectTrans = EffectManager.Instance.AddAndReturn(EffectReference.Type.SirMolotovProjectileTrail, thisTransform.position);
        effectTrans.parent = thisTransform;
        // Schedules a forced landing at 90% of the computed flight time;
        // OnBulletReachedDestination cancels it if the bullet lands first.
        Invoke("MakeBombTime", distanceDivider * 0.9f);
    }

    private void MakeBombTime()
    {
        base.gameObject.SetActive(false);
        if (effectTrans != null)
        {
            Object.DestroyImmediate(effectTrans.gameObject);
        }
        // Setting timer to the full duration marks the curve as finished before the landing is
        // processed.
        timer = distanceDivider;
        OnBulletReachedDestination();
    }

    public override void AttackProperties(Vector3 objPos, float hitDamage, SoldierBaseObject tObject, TileObject bObject, string bulletPrefabName)
    {
        this.bulletPrefabName = bulletPrefabName;
        targetObj = tObject;
        buildingObj = bObject;
        targetPos = objPos;
        // Non-positive hitDamage keeps the damage already set.
        if (hitDamage > 0f)
        {
            damage = hitDamage;
        }
        isAttackUnit = targetObj != null;
    }

    private bool IsDirectShooting()
    {
        return defensiveType == DefensiveType.JAVELINE_LAUNCHER || defensiveType == DefensiveType.AUTO_CANNON || defensiveType == DefensiveType.FIRE_TOWER;
    }

    public override void Reset(Vector3 objPos, SoldierBaseObject tObject, float bSpeed, string bulletPrefabName)
    {
        this.bulletPrefabName = bulletPrefabName;
        targetObj = tObject;
        isAttackUnit = targetObj != null;
        startPos = thisTransform.position;
        bulletPos = startPos + zOffset;
        targetPos = objPos + zOffset;
        // Scaling by playSpeed makes curved flights shorter at faster replay.
        bulletSpeed = bSpeed * BattleReplay.playSpeed;
        timer = 0f;
        SetUnitProperties(tObject);
        if (!IsDirectShooting())
        {
            bulletDistanceX = targetPos.x - startPos.x;
            bulletDistanceY = targetPos.z - startPos.z;
            // E.g. distance 200, bSpeed 50, playSpeed 1, speedMultiplier 2 gives 200/(50*2) = 2
            // seconds, so UnitShootCurve forces the landing at 1.8s.
            distanceDivider = Utils.VectorDistance(targetPos, startPos) / (bulletSpeed * (float)speedMultiplier);
        }
        // Mortal bullets, auto cannons and fire towers neither face nor track their target.
        if (!isMortalBullet && defensiveType != DefensiveType.AUTO_CANNON && defensiveType != DefensiveType.FIRE_TOWER)
        {
            ChangeBulletFace();
            InvokeRepeating("TrackTarget", 0.2f, 0.1f);
        }
        shooting = true;
        if (IsDirectShooting())
        {
            // Direct mode replaces the curved duration; e.g. multiplySpeed 0.01 over 300 units
            // gives 3, so the tween lasts 1.5s at playSpeed 2.
            distanceDivider = multiplySpeed * Utils.VectorDistance(targetPos, startPos);
            TweenShooting();
            if (defensiveType == DefensiveType.JAVELINE_LAUNCHER)
            {
                effectTrans = EffectManager.Instance.AddAndReturn(EffectReference.Type.CannonProjectileTrail, thisTransform.position);
                effectTrans.parent = thisTransform;
            }
        }
        else if (defensiveType == DefensiveType.CATAPULT)
        {
            effectTrans = EffectManager.Instance.AddAndReturn(EffectReference.Type.JunkMortarProjectileTrail, thisTransform.position);
            effectTrans.parent = thisTransform;
        }
        else if (defensiveType == DefensiveType.ROCK_THROWER)
        {
            effectTrans = EffectManager.Instance.AddAndReturn(EffectReference.Type.FireworkLauncherProjectileTrail, thisTransform.position);
            effectTrans.parent = thisTransform;
            effectTrans.localPosition = Vector3.zero;
            thisTransform.localScale = new Vector3(1f, 1f, 1f);
            thisTransform.localRotation = Quaternion.Euler(-90f, 0f, 0f);
        }
    }

    private void TweenShooting()
    {
        // Clearing shooting keeps FixedUpdate from also moving the bullet, and TrackTarget reads
        // !shooting as tween mode.
        shooting = false;
        // The target is flattened to zOffset.y so the tween travels level.
        targetPos.y = zOffset.y;
        Utils.SetPositionY(thisTransform, zOffset.y);
        myTweener = HOTween.To(thisTransform, distanceDivider / BattleReplay.playSpeed, new TweenParms().Prop("position", targetPos).Ease(EaseType.Linear).OnComplete(OnBulletReachedDestination));
    }

    public override void TrackTarget()
    {
        // In a replay with neither a target nor a replay unit there is nothing to follow, so
        // tracking stops.
        if (targetObj == null && FightScreen.isReplay == true && replayUnit == null)
        {
            CancelInvoke("TrackTarget");
            return;
        }
        bulletCurrentDistance = Utils.VectorDistance(thisTransform.position, targetPos);
        if (bulletCurrentDistance < 4f)
        {
            shooting = false;
            if (myTweener != null)
            {
                // The tween is killed so its OnComplete cannot run the landing a second time.
                myTweener.Kill();
            }
            OnBulletReachedDestination();
            return;
        }
        // Retargets only when the tracked unit has moved more than 5 units from targetPos; in a
        // replay the replay unit takes priority.
        if (targetObj != null && Utils.VectorDistance(targetObj.GetTargetUnitPos(), targetPos) > 5f || (FightScreen.isReplay == true && replayUnit != null && Utils.VectorDistance(replayUnit.GetTargetUnitPos(), targetPos) > 5f))
        {
            targetPos = ((FightScreen.isReplay == true && replayUnit != null) ? replayUnit.GetTargetUnitPos() : targetObj.GetTargetUnitPos());

            if (defensiveType == DefensiveType.JAVELINE_LAUNCHER)
            {
                // Javelin launcher shots aim at a fixed height of 5, 10 units further along z.
                targetPos = new Vector3(targetPos.x, 5f, targetPos.z + 10);
            }
		
            Invoke("ChangeBulletFace", 0.05f);
            if (!shooting)
            {
                // Tween mode restarts from the current position, with a duration based on the
                // remaining distance.
                distanceDivider = multiplySpeed * Utils.VectorDistance(thisTransform.position, targetPos);
                myTweener.ResetAndChangeParms(TweenType.Restart, distanceDivider / BattleReplay.playSpeed, new TweenParms().Prop("position", targetPos).Ease(EaseType.Linear).OnComplete(OnBulletReachedDestination));
                return;
            }
            // Curved mode recomputes the path from the original startPos while timer keeps
            // running, so the next FixedUpdate puts the bullet at the same progress fraction on
            // the new path.
            bulletDistanceX = targetPos.x - startPos.x;
            bulletDistanceY = targetPos.z - startPos.z;
            distanceDivider = Utils.VectorDistance(targetPos, startPos) / (bulletSpeed * (float)speedMultiplier);
            if (defensiveType == DefensiveType.ROCK_THROWER)
            {
                // GetNexPos also advances timer as it samples a point ahead.
                Quaternion rotation = Quaternion.LookRotation(thisTransform.position - GetNexPos(), Vector3.up);
                rotation.x = 0f;
                rotation.z = 0f;
                thisTransform.rotation = rotation;
            }
        }
    }

    private Vector3 GetNexPos()
    {
        // Moves the shared timer forward by twice the frame time, which also moves the curved
        // flight ahead.
        timer += Time.deltaTime * 2f;
        nextPos.x = timer / distanceDivider * bulletDistanceX + startPos.x;
        // The sideways bow equals the curve value times the absolute x distance; a shot with no x
        // distance gets no bow.
        nextPos.z = timer / distanceDivider * bulletDistanceY + startPos.z + bulletCurve.Evaluate(timer / distanceDivider) * Mathf.Abs(bulletDistanceX);
        return nextPos;
    }

    private void FixedUpdate()
    {
        if (!shooting || bulletCurve == null)
        {
            return;
        }
        // Flight ends when its time is used up or the bullet is within 10 units of the target.
        if (timer >= distanceDivider || Utils.VectorDistance(bulletPos, targetPos) < 10f)
        {
            OnBulletReachedDestination();
            return;
        }
        timer += Time.deltaTime;
        bulletPos.x = timer / distanceDivider * bulletDistanceX + startPos.x;
        // E.g. timer 1 of 2 is halfway: x = start.x + 0.5*dx and z = start.z + 0.5*dz +
        // curve(0.5)*|dx|; with dx 100 and curve(0.5) 0.3, z gains 30.
        bulletPos.z = timer / distanceDivider * bulletDistanceY + startPos.z + bulletCurve.Evaluate(timer / distanceDivider) * Mathf.Abs(bulletDistanceX);
        thisTransform.position = bulletPos;
        if (defensiveType == DefensiveType.ROCK_THROWER)
        {
            Quaternion rotation = Quaternion.LookRotation(targetPos - thisTransform.position, Vector3.up);
            // Zeroing the quaternion's x and z leaves only its y and w parts, a turn about the
            // vertical axis.
            rotation.x = 0f;
            rotation.z = 0f;
            thisTransform.rotation = rotation;
        }
    }

    protected override void OnBulletReachedDestination()
    {
        // Cancels the pending forced landing so the hit is not applied twice.
        CancelInvoke("MakeBombTime");

        // Named bullets go back to the pool after 0.25s; unnamed ones are just deactivated.
        if (string.IsNullOrEmpty(bulletPrefabName))
        {
            base.gameObject.SetActive(false);
        }
        else
        {
            MyPoolManager.DespawnPrefab(bulletPrefabName, thisTransform, 0.25f);
        }

        CancelInvoke("TrackTarget");
        shooting = false;
        if (defensiveType == DefensiveType.FIRE_TOWER)
        {
            // Fire tower shots show the hit effect at once and apply damage 0.2s later.
            EffectManager.Instance.Add(EffectReference.Type.FireTowerHit, targetPos, 2.5f);
            Invoke("StopFlying", 0.2f);
        }
        else
        {
            StopFlying();
        }
    }

    private void StopFlying()
    {
        HitToTarget(targetPos);
        base.gameObject.SetActive(false);
    }

    public override void HitTargetEffect(Vector3 hitPos)
    {
        // Set by UnitShootCurve; adds a landing effect on top of any defensive-type effect below.
        if (parentUnitType == 6)
        {
            EffectManager.Instance.Add(EffectReference.Type.SirMolotovProjectileLands, hitPos, 2.5f);
        }
        switch (defensiveType)
        {
            case DefensiveType.JAVELINE_LAUNCHER:
                EffectManager.Instance.Add(EffectReference.Type.ConnonProjectileHits, hitPos, 2.5f);
                break;
            case DefensiveType.CATAPULT:                
                gameCamera.Shake(0.5f, new Vector3(3f, 3f, 3f));
                EffectManager.Instance.Add(EffectReference.Type.JunkMortarProjectileHits, hitPos, 2.5f);
                break;
            case DefensiveType.ROCK_THROWER:                
                EffectManager.Instance.Add(EffectReference.Type.FireworkLauncherProjectileHits, hitPos, 2.5f);
                break;
            case DefensiveType.AUTO_CANNON:                
                // Levels below 4 use the first lightning effect, 4 and above the second.
                EffectManager.Instance.Add((bulletLevel < 4) ? EffectReference.Type.CannonBulletHitLightning1 : EffectReference.Type.CannonBulletHitLightning2, hitPos, 2.5f);
                break;
            case DefensiveType.FIRE_TOWER:
                EffectManager.Instance.Add(EffectReference.Type.FireTowerHit, hitPos, 2.5f);
                break;
            default:
                break;
        }
    }

    public void SetBulletLevel(int bLevel)
    {
        bulletLevel = bLevel;
    }
}
