/*
 * Drives a defensive building that turns through a ring of sprite frames toward its target and
 * fires pooled curved bullets. SetWeapon caches mirror, bullet-origin and animator references from
 * the RotatingPrefabAnimationClips on buildingAssets and starts an idle loop in which RandomRotate
 * re-invokes itself. SetNewTargetPos turns the target direction into a frame and starts the
 * RotateTo coroutine, which steps currentFrame once per timePerRotationFrame and draws each step
 * through SetRotationFrame. It then calls Fire, which plays the attack pose and starts
 * CreateBullet, and that method spawns the bullet and hands it to StartBullet. StopAttackEvent
 * halts all of this and drops the cached references, which SetRotationFrame loads again when
 * needed.
 */
using System.Collections;
using UnityEngine;

public class RotatingPrefab : BuildingPrefab
{
    #region SerializableField

    public int bulletsAtTheSameTime = 1;

    //total number of animation frames needed for 360 rotation of the building
    public int totalFrames = 16;
    //time needed to rotate to next frame
    public float timePerRotationFrame = 0.05f;
    public bool mirrorImage = true;

    public bool onlyFireOnEvenFrames = false;

    #endregion

    protected tk2dSpriteAnimator[] tk2dObjectsToRotate;
    protected Animation fireAnimation;
    /// <summary>
    /// Indexed by the drawn frame. With mirroring, frames above half are drawn as lower ones, so 16
    /// frames need entries 0 to 8.
    /// </summary>
    protected AnimationClip[] clipAnimations;

    //curve for the bullets
    public AnimationCurve bulletCurve;
    public float bulletSpeed = 0;          // bullet fly speed
    /// <summary>
    /// Starts at 1 and is handed to each bullet's SetShootCurve.
    /// </summary>
    protected float multiplySpeed = 1f;

    public float bulletDelay = 0;          // Bullet creating dellay

    protected int currentBullet = 0;
    protected CurveBulletPrefab bullet;
    protected string bulletName = "_Bullet";
    protected string bulletPath = string.Empty;
    protected Transform bulletStartPosTransform;
    private Transform effectStartPosTransform;
    protected Transform mirrorTransform;

    /// <summary>
    /// The frame now shown, kept in 0 to totalFrames - 1. RotateTo moves it one step at a time and
    /// wraps it.
    /// </summary>
    protected int currentFrame = 0;
    private float angle = 0;
    /// <summary>
    /// True from SetNewTargetPos until StopFightEvent or StopAttackEvent. While it is true, the
    /// idle loop and PlayAnimation leave the rotation alone.
    /// </summary>
    private bool isShooting = false;

    /// <summary>
    /// Fire-tower multi-shot queue: FireWithoutRotate appends one target per shot and StartBullet
    /// removes the oldest, so targets are served in call order.
    /// </summary>
    private System.Collections.Generic.List<SoldierBaseObject> listSoldiers = new System.Collections.Generic.List<SoldierBaseObject>();
    /// <summary>
    /// The same queue for replays, filled by FireWithoutRotateReplay.
    /// </summary>
    private System.Collections.Generic.List<BattleUnit> listSoldiersReplay = new System.Collections.Generic.List<BattleUnit>();

    private bool differentAnimationsPerRotation = false;
    protected BulletPrefab.DefensiveType defensiveType;

    /// <summary>
    /// No new muzzle effect is added until Time.time passes this value.
    /// </summary>
    private float lastShootEffect = 0;
    /// <summary>
    /// A repeat of this position fires without turning again. It starts as Vector3.zero.
    /// </summary>
    private Vector3 oldgTargetPos;
    protected Vector3 direction;
    protected float bulletAngle = 0;
    private Transform effectTrans;
    /// <summary>
    /// Estimated turn time from the last SetNewTargetPos, returned by GetRotateTime.
    /// </summary>
    private float rotateTime = 0;

    protected RotatingPrefabAnimationClips rotatingPrefabAnimationClips;
    protected float attackSpeed = 0;
    protected float hitDamage = 0;
    protected int dType = 0;
    protected float dRadius = 0;
    protected int pTarget = 0;
    protected float pBonus = 0;
    protected bool mortalBullet = false;
    protected BattleUnit bUnit = null;
    public string weaponName = "";
    private bool isMultipleShooting = false;

    public override void UnLoad()
    {
        fireAnimation = null;
        base.UnLoad();
    }

    /// <summary>
    /// The idle loop and the turn were started by name, so they are cancelled by the same names.
    /// </summary>
    void OnDisable()
    {
        CancelInvoke("RandomRotate");
        StopCoroutine("RotateTo");
    }

    public override void SetWeapon(bool isForce = false)
    {
        // Clears any earlier idle loop or turn, so a repeated call does not leave two loops
        // running.
        CancelInvoke("RandomRotate");
        StopCoroutine("RotateTo");
        isShooting = false;
        // Example: prefabName "Tower" gives the pool name "Tower_Bullet". CreateBullet appends the
        // level to bulletPath, giving for example "<buildingName>/Effects/Missile_lvl3".
        bulletName = prefabName + "_Bullet";

        bulletPath = buildingName + "/Effects/Missile_lvl";

        rotatingPrefabAnimationClips = buildingAssets.GetComponent<RotatingPrefabAnimationClips>();


        // Subclass hook. It runs after the clips component is found and before the weapon may be
        // destroyed outside the fight screen.
        SubStart();

        if (!Director.Instance.IsFightScreen())
        {
            DestroyWeapon();
        }

        // A forced call keeps the cached transforms and animators and only resets the animators
        // and restarts the idle loop.
        if (!isForce)
        {
            isMultipleShooting = false;
            mirrorTransform = rotatingPrefabAnimationClips.mirrorTransform;

            // The fire tower takes no bullet origin from the clips component here. The auto cannon
            // also takes an effect origin.
            if (defensiveType != BulletPrefab.DefensiveType.FIRE_TOWER)
            {
                if (defensiveType == BulletPrefab.DefensiveType.AUTO_CANNON)
                {
                    effectStartPosTransform = rotatingPrefabAnimationClips.effectStartPosTransform;
                }

                bulletStartPosTransform = rotatingPrefabAnimationClips.bulletStartPosTransform;
            }

            tk2dObjectsToRotate = rotatingPrefabAnimationClips.tk2dObjectsToRotate;
            currentFrame = 0;
            fireAnimation = GetComponentInChildren<Animation>();
            CacheFireAnimation();

            // Unless a subclass overrides it, this replaces bulletStartPosTransform with the
            // mirror's BulletPos child, so mirrorTransform must be set by this point.
            SetBulletPos();
        }

        ResetAnimators();

        // Random.Range with int arguments excludes the maximum, so the first idle turn comes after
        // 2 to 5 whole seconds.
        Invoke("RandomRotate", Random.Range(2, 6));
    }

    public virtual void SetBulletPos()
    {
        bulletStartPosTransform = mirrorTransform.Find("BulletPos");
    }

    /// <summary>
    /// Refills the clip array every time, and fills the mirror and animator references only when
    /// they are missing, as after StopAttackEvent.
    /// </summary>
    private void CacheFireAnimation()
    {
        clipAnimations = rotatingPrefabAnimationClips.clipAnimations;

        if (mirrorTransform == null)
        {
            mirrorTransform = rotatingPrefabAnimationClips.mirrorTransform;
        }

        if (tk2dObjectsToRotate == null)
        {
            tk2dObjectsToRotate = rotatingPrefabAnimationClips.tk2dObjectsToRotate;
        }
    }

    public virtual void SubStart()
    {
    }

    public override void SetBulletProperties(TileObject bObject, float attackSpeed, float hitDamage, int dType, float dRadius, int pTarget, float pBonus, bool mortalBullet = false)
    {
        buildingObject = bObject;
        this.attackSpeed = attackSpeed;
        // Auto cannons of level 3 and up store half the given damage, so 40 becomes 20.
        // ChangeHitDamage stores its value without this halving.
        this.hitDamage = (defensiveType == BulletPrefab.DefensiveType.AUTO_CANNON && level >= 3) ? hitDamage / 2 : hitDamage;
        this.dType = dType;
        this.dRadius = dRadius;
        this.pTarget = pTarget;
        this.pBonus = pBonus;
        this.mortalBullet = mortalBullet;
    }

    public override void ChangeHitDamage(float hitDamage)
    {
        this.hitDamage = hitDamage;
    }

    /// <summary>
    /// Idle loop: each call schedules the next one 2 to 5 seconds later. A fire tower in multi-shot
    /// mode ends the loop without scheduling again.
    /// </summary>
    public void RandomRotate()
    {
        if (defensiveType == BulletPrefab.DefensiveType.FIRE_TOWER && isMultipleShooting)
        {
            CancelInvoke("RandomRotate");
            StopCoroutine("RotateTo");
            return;
        }

        if (gameObject.activeInHierarchy && !isShooting)
        {
            CancelInvoke("RandomRotate");
            StopCoroutine("RotateTo");
            // The int range gives frames 1 to totalFrames - 2, which is 1 to 14 for 16 frames. The
            // turn is started by name so the StopCoroutine("RotateTo") calls can stop it.
            StartCoroutine("RotateTo", Random.Range(1, totalFrames - 1));
        }

        Invoke("RandomRotate", Random.Range(2, 6));
    }

    public void SetMultipleShooting()
    {
        isMultipleShooting = true;
    }

    /// <summary>
    /// Turns back to frame 0 and restarts the idle loop, unless a shot is in progress.
    /// </summary>
    public void PlayAnimation()
    {
        if (!isShooting)
        {
            StopCoroutine("RotateTo");
            CancelInvoke("RandomRotate");
            StartCoroutine("RotateTo", 0);
            Invoke("RandomRotate", Random.Range(2, 6));
        }
    }

    public void StopRotate()
    {
        StopCoroutine("RotateTo");
        CancelInvoke("RandomRotate");
        fireAnimation = null;
    }

    /// <summary>
    /// Cancels the pending idle turn but lets a running RotateTo finish.
    /// </summary>
    public override void SetNewTarget(SoldierBaseObject obj)
    {
        targetObj = obj;
        CancelInvoke("RandomRotate");
    }

    public override void SetReplayTarget(BattleUnit bUnit)
    {
        this.bUnit = bUnit;
    }

    public override float GetRotateTime()
    {
        return rotateTime;
    }

    public override void SetNewTargetPos(Vector3 gTargetPos)
    {
        rotateTime = 0;
        isShooting = true;

        // The same target as last time means the turret already faces it, so it fires at once and
        // rotateTime stays 0.
        if (oldgTargetPos == gTargetPos)
        {
            Fire();
        }
        else
        {
            StopCoroutine("RotateTo");
            targetPos = gTargetPos;
            oldgTargetPos = gTargetPos;

            float a = targetPos.x - thisTransform.position.x;
            float b = targetPos.z - thisTransform.position.z;

            // Maps the xz direction to 0–360 degrees. Atan2 gives -180..180, adding 270 shifts
            // that to 90..450, and the branch below pulls the 360..450 part (b > 0, a < 0) back to
            // 0..90. A target straight along +x gives 0 + 270 = 270.
            angle = Mathf.Atan2(b, a) * 180 / Mathf.PI;
            angle += 270;

            if (b > 0 && a < 0)
            {
                angle -= 360;
            }

            int frame = 0;
            // With 16 frames, each frame spans 22.5 degrees, so 270 degrees gives frame 12. The
            // even-only branch rounds to 45-degree steps and doubles the result, so 290 degrees
            // gives round(6.44) * 2 = 12 rather than 13.
            if (onlyFireOnEvenFrames)
            {
                frame = (int)Mathf.Round(angle / ((float)360 / totalFrames * 2));
                frame *= 2;
            }
            else
            {
                frame = (int)Mathf.Round(angle / ((float)360 / totalFrames));
            }
            

            // A target along +z gives 360 degrees, which is frame 16, and that wraps to 0.
            if (frame >= totalFrames)
            {
                frame -= totalFrames;
            }
            // Uses the plain frame difference, without wrap-around, plus two frames. From frame 2
            // to 12 at 0.05 s per frame this is (10 + 2) * 0.05 = 0.6 s.
            rotateTime = ((Mathf.Abs(frame - currentFrame) + 2) * timePerRotationFrame);


            StartCoroutine("RotateTo", frame);

            if (isShooting)
            {
                Fire();
            }
        }
    }

    private IEnumerator RotateTo(int toFrame)
    {
        // No turning while the shop or campaign is opening.
        if (Global.openingShopOrCampaign)
        {
            yield break;
        }

        int halfFrame = totalFrames / 2;
        int distanceToDestination = toFrame - currentFrame;
        // Halts the attack clip and re-centres it before the turret turns.
        if (fireAnimation != null)
        {
            fireAnimation.Stop();
            fireAnimation.transform.localPosition = Vector3.zero;
        }

        // The loop test uses the distance from the previous pass. After the last step, one more
        // pass finds 0, redraws the same frame and waits once more before the loop ends.
        while (distanceToDestination != 0)
        {
            distanceToDestination = toFrame - currentFrame;

            // Takes the shorter way round. With 16 frames, going from 14 to 1 gives -13, which
            // becomes +3, so the turret steps to 15, 0 and 1. A distance of exactly ±8 is not
            // changed.
            if (distanceToDestination < -totalFrames / 2)
            {
                distanceToDestination += totalFrames;
            }
            else if (distanceToDestination > totalFrames / 2)
            {
                distanceToDestination -= totalFrames;
            }

            if (distanceToDestination > 0)
            {
                currentFrame++;
            }
            if (distanceToDestination < 0)
            {
                currentFrame--;
            }
            // Brings currentFrame back into 0 to totalFrames - 1 after a step past either end.
            if (currentFrame < 0)
            {
                currentFrame += totalFrames;
            }
            if (currentFrame >= totalFrames)
            {
                currentFrame -= totalFrames;
            }


            SetRotationFrame(currentFrame);

            yield return new WaitForSeconds(timePerRotationFrame);
        }
    }

    public virtual void SetRotationFrame(int toFrame)
    {
        // Nothing is drawn while the building sprite is missing or off screen, or for an
        // out-of-range frame, although RotateTo has already advanced currentFrame.
        if (buildingSprite == null || !buildingSprite.isVisible || toFrame >= totalFrames)
        {
            return;
        }

        int halfFrame = totalFrames / 2;

        if (mirrorTransform == null)
        {
            CacheFireAnimation();
        }

        if (mirrorImage && mirrorTransform != null)
        {
            // Frames past the half are drawn as the matching lower frame, flipped on x. With 16
            // frames, currentFrame 12 draws frame 4 at x scale -1. The test uses currentFrame, not
            // the argument.
            if (currentFrame > halfFrame && currentFrame < totalFrames)
            {
                toFrame = totalFrames - currentFrame;
                mirrorTransform.localScale = new Vector3(-1f, 1f, 1f);
            }
            else
            {
                mirrorTransform.localScale = new Vector3(1f, 1f, 1f);
            }
        }

        if (tk2dObjectsToRotate != null)
        {
            foreach (tk2dSpriteAnimator item in tk2dObjectsToRotate)
            {
                if (item == null)
                {
                    continue;
                }
                item.SetFrame(toFrame);
            }
        }

        // Loads the Animation and clips again if StopRotate or StopAttackEvent cleared them.
        if (fireAnimation == null)
        {
            fireAnimation = GetComponentInChildren<Animation>();
            CacheFireAnimation();
        }

        if (fireAnimation != null)
        {
            // Clip states are named from "1", so drawn frame 0 uses "1". Time and speed 0 hold the
            // clip's first pose until Fire sets the speed to 1.
            string clipFrame = (toFrame + 1).ToString();
            fireAnimation.clip = clipAnimations[toFrame];

            fireAnimation[clipFrame].time = 0;
            fireAnimation[clipFrame].speed = 0;
            fireAnimation.Play();
        }
    }

    /// <summary>
    /// Shoots without turning. It queues the target for StartBullet and sets multi-shot mode, which
    /// ends the idle loop at its next call.
    /// </summary>
    public override void FireWithoutRotate(SoldierBaseObject targetUnit)
    {
        targetObj = targetUnit;
        isMultipleShooting = true;
        listSoldiers.Add(targetUnit);

        StartCoroutine("CreateBullet");
    }

    public override void FireWithoutRotateReplay(BattleUnit bTargetUnit)
    {
        isMultipleShooting = true;
        listSoldiersReplay.Add(bTargetUnit);

        StartCoroutine("CreateBullet");
    }

    protected virtual void Fire()
    {
        if (fireAnimation != null)
        {
            // Lets the held pose of the current clip play through.
            fireAnimation[fireAnimation.clip.name].speed = 1;
            fireAnimation.Play();
        }

        ParticleSystem[] particleSystems = GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem ps in particleSystems)
        {
            ps.Play();
        }

        // CancelInvoke with no name cancels every pending Invoke on this component, including the
        // idle RandomRotate.
        CancelInvoke();
        StartCoroutine("CreateBullet");
    }

    public virtual IEnumerator CreateBullet()
    {
        yield return new WaitForSeconds(bulletDelay);

        // buildingObject comes from SetBulletProperties. Without it, no bullet is made.
        if (buildingObject == null)
        {
            yield break;
        }

        // Javelins aim at height 5, 10 units further along z. Other bullets aim 5 units above the
        // target.
        if (IsJaveline())
        {
            targetPos = new Vector3(targetPos.x, 5f, targetPos.z + 10);
        }
        else
        {
            targetPos.y += 5;
        }

        buildingObject.PlaySound("Attack");

        // The fire tower's bullet is spawned 18 units further along z than the building.
        if (defensiveType == BulletPrefab.DefensiveType.FIRE_TOWER)
        {
            Vector3 tmpPos = thisTransform.position;
            tmpPos.z += 18.0f;
            bullet = MyPoolManager.SpawnPrefab(bulletName, "Missile_lvl" + level, bulletPath + level, objectPreload, objectCullAbove, tmpPos).gameObject.GetComponent<CurveBulletPrefab>();
        }
        else
        {
            // The pool name, clip name and resource path carry the level, so level 3 loads
            // bulletPath + "3".
            bullet = MyPoolManager.SpawnPrefab(bulletName, "Missile_lvl" + level, bulletPath + level, objectPreload, objectCullAbove, thisTransform.position).gameObject.GetComponent<CurveBulletPrefab>();
        }

        // The bullet sits beside the building rather than under it, so later changes to the
        // building's transform do not move it.
        bullet.transform.parent = thisTransform.parent;
        bullet.SetShootCurve(bulletCurve, multiplySpeed, defensiveType);
        bullet.SetBulletLevel(level);
        bullet.SetVariables(hitDamage, dType, dRadius, pTarget, pBonus, mortalBullet);

        // Replay bullets also get the unit set by SetReplayTarget.
        if (bUnit != null)
        {
            bullet.SetReplayUnit(bUnit);
        }


        buildingObject.PlaySound("Attack");

        StartBullet();
    }

    public virtual void StartBullet()
    {
        // The bullet starts at the bullet-origin marker, with its rotation, when one is known, and
        // otherwise at the building.
        if (bulletStartPosTransform != null)
        {
            bullet.thisTransform.position = bulletStartPosTransform.position;
			bullet.thisTransform.rotation = bulletStartPosTransform.rotation;
        }
        else
        {
            bullet.thisTransform.position = thisTransform.position;
        }


        
        if (IsJaveline())
        {
            targetPos = new Vector3(targetPos.x, 5f, targetPos.z + 10);
        }
        else
        {
            targetPos.y += 5;
        }

        // Fire-tower multi-shot: takes the oldest queued target and removes it whether or not a
        // bullet goes out. A null or dead target destroys the bullet just spawned, and a live one
        // is aimed at its current position from the building's position.
        if (defensiveType == BulletPrefab.DefensiveType.FIRE_TOWER && isMultipleShooting)
        {
            bullet.thisTransform.position = new Vector3(thisTransform.position.x, thisTransform.position.y, thisTransform.position.z);

            if (FightScreen.isReplay)
            {
                bUnit = listSoldiersReplay[0];

                if (bUnit != null && !bUnit.IsDie())
                {
                    targetPos = bUnit.GetTargetUnitPos();
                    bullet.SetReplayUnit(bUnit);
                    bullet.Reset(targetPos, targetObj, bulletSpeed, bulletName);
                }
                else
                {
                    Destroy(bullet.gameObject);
                }
                listSoldiersReplay.RemoveAt(0);
            }
            else
            {
                targetObj = listSoldiers[0];

                if (targetObj != null && !targetObj.IsDie())
                {
                    targetPos = targetObj.GetTargetUnitPos();
                    bullet.Reset(targetPos, targetObj, bulletSpeed, bulletName);
                }
                else
                {
                    Destroy(bullet.gameObject);
                }
                listSoldiers.RemoveAt(0);
            }
        }
        else
        {
            // Single-target path: aims at targetPos and shows the muzzle effect where the bullet
            // starts.
            bullet.Reset(targetPos, targetObj, bulletSpeed, bulletName);
            ShootEffect(bullet.thisTransform.position);
        }
    }

    public void ShootEffect(Vector3 effectPos)
    {
        // At most one effect per 0.1 s, since each effect shown pushes lastShootEffect 0.1 s
        // ahead.
        if (Time.time > lastShootEffect)
        {
            lastShootEffect = Time.time + 0.1f;

            // Defensive types not listed here add no effect.
            switch (defensiveType)
            {
                case BulletPrefab.DefensiveType.JAVELINE_LAUNCHER:
                    direction = targetPos - effectPos;
                    // Yaw of the shot, in degrees, from the xz direction. The effect is turned the
                    // opposite way (+180) and despawned after 0.5 s.
                    bulletAngle = Mathf.Atan2(direction.x, direction.z) * 180 / Mathf.PI;
                    effectTrans = EffectManager.Instance.AddAndReturn(EffectReference.Type.CannonFireProjectile, effectPos);
                    effectTrans.name = "01_" + effectTrans.name;
                    MyPoolManager.Despawn(effectTrans, 0.5f);

                    effectTrans.rotation = Quaternion.AngleAxis(bulletAngle + 180, Vector3.up);
                    break;

                case BulletPrefab.DefensiveType.CATAPULT:
                    EffectManager.Instance.Add(EffectReference.Type.JunkMortarFireProjectile, effectPos);
                    break;

                case BulletPrefab.DefensiveType.ROCK_THROWER:
                    EffectManager.Instance.Add(EffectReference.Type.FireworkLauncherProjectile, effectPos);
                    break;

                case BulletPrefab.DefensiveType.AUTO_CANNON:
                    EffectManager.Instance.Add(EffectReference.Type.LaserGunProjectile, effectPos);
                    break;

                case BulletPrefab.DefensiveType.FIRE_TOWER:
                    EffectManager.Instance.Add(EffectReference.Type.FireTowerProjectile, effectPos);
                    break;
            }
        }
    }

    /// <summary>
    /// Ends shooting but keeps the cached references, resets the animators and restarts the idle
    /// loop.
    /// </summary>
    public override void StopFightEvent()
    {
        isShooting = false;

        if (fireAnimation != null)
        {
            fireAnimation.Stop();
        }

        ResetAnimators();
        Invoke("RandomRotate", Random.Range(2, 6));
    }

    /// <summary>
    /// Stops every invoke and coroutine, including bullets still waiting in CreateBullet, and
    /// clears the cached references. SetRotationFrame loads them again if drawing resumes.
    /// </summary>
    public override void StopAttackEvent()
    {
        isShooting = false;
        CancelInvoke();
        StopAllCoroutines();

        if (fireAnimation != null)
        {
            fireAnimation.Stop();
            fireAnimation = null;
        }

        mirrorTransform = null;
        tk2dObjectsToRotate = null;
    }

    /// <summary>
    /// A subclass that returns true moves the aim point to height 5, 10 units along z, in
    /// CreateBullet and StartBullet.
    /// </summary>
    public virtual bool IsJaveline()
    {
        return false;
    }
}
