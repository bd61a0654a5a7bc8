/*
 * Drives a ranged character that fires pooled bullets while it is in the ATTACK state. DoUpdate
 * allows at most one shot per attackAnimationDuration, restarts the attack clip and starts Attack,
 * which runs CreateBullet: after 0.15 s it spawns a bullet, configures it, places it and starts
 * it. SetBulletProperties and SetBulletPrefabProperties each set one flag and clear the other, and
 * CreateBullet configures the bullet through whichever was called last. AttackPrepare supplies the
 * target position, damage and target objects that each shot reads when it spawns.
 */
using UnityEngine;
using System.Collections;

public class Archer : DortefenCharacter
{
    /// <summary>
    /// Spawn offset from this unit used when the target is nearer than tileDistance and the sprite
    /// cache has no bullet anchor transform.
    /// </summary>
    protected Vector3 bulletOffsetNear;
    /// <summary>
    /// Per-facing spawn offsets; Bomber's CreateBullet picks one of these by isFaceLeft.
    /// </summary>
    protected Vector3 bulletOffsetRight = new Vector3(-10f, 10f, 6.4f);
    protected Vector3 bulletOffsetLeft = new Vector3(-10f, 10f, 6.4f);

    protected BulletPrefab bullet;
    protected bool isStopFire;
    /// <summary>
    /// Game time that must be passed before the next shot; DoUpdate sets it to Time.time +
    /// attackAnimationDuration.
    /// </summary>
    protected float lastShotFired;
    protected BuildingPrefab buildingPrefab;

    protected float multiplySpeed;
    private float bulletDelay = 0.5f;
    /// <summary>
    /// Far spawn offset, written by both GetBulletString and SetBulletOffset, so the last writer
    /// wins; CreateBullet reads it before calling GetBulletString.
    /// </summary>
    protected Vector3 effectOffset;
    protected Vector3 targetUnitPos;
    /// <summary>
    /// Distance threshold for the near offset, compared with Utils.VectorDistance; 0 turns the near
    /// branch off.
    /// </summary>
    protected int tileDistance = 72;

    /// <summary>
    /// Exactly one of these two flags is true after either setup method runs; CreateBullet branches
    /// on the first.
    /// </summary>
    protected bool isSetBulletProperties;
    protected bool isSetBulletPrefabProperties;
    protected UnitManager uManager;
    protected SoldierBaseObject manager;
    protected int dType;
    protected float dRadius;
    protected AnimationCurve bulletCurve;
    protected float hitDamage;
    protected int pTarget;
    protected float pBonus;
    protected bool mortalBullet;
    protected BattleUnit bUnit;

    protected SoldierBaseObject tObject;
    protected TileObject bObject;
    protected bool isUpdatePos;

    protected Vector3 v3;

    public override void Substart()
    {
        characterName = "Sniper";
        bulletName = characterName + "_Bullet";
        // The level is appended at spawn time, so the final path is Global.prefabUnit +
        // "Sniper/Arrow/Arrow_" plus the level.
        bulletPath = Global.prefabUnit + characterName + "/Arrow/Arrow_";
        multiplySpeed = 0.0042f;
        bulletOffsetNear = new Vector3(0f, 0f, 10f);
    }

    /// <summary>
    /// Returns the prefab name prefix to which CreateBullet appends the level, so level 3 gives
    /// "Arrow_3"; as a side effect it resets effectOffset to (-10, 10, 6.4).
    /// </summary>
    public virtual string GetBulletString()
    {
        effectOffset = new Vector3(-10f, 10f, 6.4f);
        return "Arrow_";
    }

    public override void SetWeapon()
    {
        isStopFire = false;
    }

    /// <summary>
    /// Selects the manager-based setup path: CreateBullet will hand these references to the
    /// bullet's SetVariables overload.
    /// </summary>
    public override void SetBulletProperties(UnitManager uManager, SoldierBaseObject manager, int dType, float dRadius, int unitType)
    {
        isSetBulletProperties = true;
        isSetBulletPrefabProperties = false;

        this.uManager = uManager;
        this.manager = manager;
        this.dType = dType;
        this.dRadius = dRadius;
        this.unitType = unitType;
    }

    public override void SetBuildingPrefab(BuildingPrefab bPrefab)
    {
        buildingPrefab = bPrefab;
    }

    /// <summary>
    /// Selects the curve-based setup path. A hitDamage of zero or less keeps the damage already
    /// stored.
    /// </summary>
    public override void SetBulletPrefabProperties(AnimationCurve bulletCurve, float hitDamage, int dType, float dRadius, int pTarget, float pBonus, bool mortalBullet)
    {
        isSetBulletProperties = false;
        isSetBulletPrefabProperties = true;

        this.bulletCurve = bulletCurve;
        if (hitDamage > 0)
            this.hitDamage = hitDamage;
        this.dType = dType;
        this.dRadius = dRadius;
        this.pTarget = pTarget;
        this.pBonus = pBonus;
        this.mortalBullet = mortalBullet;
    }

    /// <summary>
    /// Hook that CreateBullet calls after setting up a curve-path bullet; empty here.
    /// </summary>
    public virtual void SetParentUnitType()
    {
    }

    /// <summary>
    /// Flight time handed to the bullet on both setup paths.
    /// </summary>
    public virtual float ShootSpeed()
    {
        return 0.3f;
    }

    /// <summary>
    /// Only stops new shots; bullets already spawned keep flying.
    /// </summary>
    override public void DestroyWeapon()
    {
        isStopFire = true;
    }

    public override void ForceRemoveBullet() { }

    /// <summary>
    /// Fires only while firing is enabled, the unit is attacking and the cooldown has passed; with
    /// a 1.2 s duration, a shot at t = 10 allows the next one only after t = 11.2.
    /// </summary>
    public override void DoUpdate()
    {
        if (!isStopFire && state == UnitBaseObject.State.ATTACK && Time.time > lastShotFired)
        {
            lastShotFired = Time.time + attackAnimationDuration;

            // Stopping first makes the attack clip play again for every shot instead of continuing
            // the running one.
            animator.Stop();
            animator.Play(currentPlayAnimation);

            StartCoroutine(Attack());
            StartCoroutine(AttackEffect());
        }
    }

    protected virtual IEnumerator Attack()
    {
        // Started by name, so it can also be stopped by name through StopCoroutine.
        StartCoroutine("CreateBullet");
        yield return new WaitForSeconds(attackAnimationDuration);
    }

    public virtual IEnumerator CreateBullet()
    {
        if (buildingPrefab != null)
            buildingPrefab.PlaySound("Attack");
        // Target fields below are read after this delay, so an AttackPrepare call within those
        // 0.15 s changes the shot.
        yield return new WaitForSeconds(0.15f);

        // A bullet anchor transform always wins; otherwise a target at distance 50 (< 72) uses
        // position + (0, 0, 10), and a farther one uses effectOffset.
        if (tileDistance > 0 && Utils.VectorDistance(thisTransform.position, this.targetUnitPos) < tileDistance)
            v3 = spriteAnimationCache.bulletPosTransform != null ? spriteAnimationCache.bulletPosTransform.position : thisTransform.position + this.bulletOffsetNear;
        else
            v3 = spriteAnimationCache.bulletPosTransform != null ? spriteAnimationCache.bulletPosTransform.position : thisTransform.position + this.effectOffset;

        // Pool key is bulletName, and the prefab name is the prefix plus the level.
        bullet = MyPoolManager.SpawnPrefab(bulletName, GetBulletString() + level, bulletPath + level, objectPreload, bulletCullAbove, v3).gameObject.GetComponent<BulletPrefab>();
        bullet.isOnTower = false;
        bullet.AttackProperties(targetUnitPos, hitDamage, tObject, bObject, bulletName);
        bullet.SetParentUnitType(this.unitType);

        if (this.bUnit != null)
            bullet.SetReplayUnit(this.bUnit);

        // Manager path when SetBulletProperties was called last; otherwise the curve path with
        // values from SetBulletPrefabProperties.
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

        bullet.thisTransform.position = v3;
        bullet.StartShoot();

        // Hook for subclasses, given the bullet's final start position.
        this.BulletEffect(bullet.thisTransform.position);
    }

    public virtual void AddGunShootEffect()
    {
    }

    public virtual void BulletEffect(Vector3 effectPos) { }

    public override void SetReplayTarget(BattleUnit bUnit)
    {
        // Kept and passed to every later bullet through SetReplayUnit.
        this.bUnit = bUnit;
    }

    /// <summary>
    /// Stores the target for the next CreateBullet; damage is replaced only when positive.
    /// </summary>
    public override void AttackPrepare(Vector3 targetPos, float hitDamage, SoldierBaseObject tObject, TileObject bObject, bool isUpdatePos = false)
    {
        this.targetUnitPos = targetPos;
        if (hitDamage > 0)
            this.hitDamage = hitDamage;
        this.tObject = tObject;
        this.bObject = bObject;
        this.isUpdatePos = isUpdatePos;
    }

    public override void UpdateAttackDamage(float hitDamage)
    {
        if (hitDamage > 0)
            this.hitDamage = hitDamage;
    }

    public override void SetBulletOffset()
    {
        // num mirrors the x offset by facing; for CENTER facing left the offset is (1.5, 10, 14).
        // An unlisted substate leaves effectOffset unchanged.
        int num = (isFaceLeft) ? -1 : 1;

        switch (substate)
        {
            case Substate.CENTER:
                effectOffset = new Vector3(-1.5f * num, 10f, 14f);
                break;
            case Substate.DOWN:
                effectOffset = new Vector3(-3f * num, 10f, 11f);
                break;
            case Substate.UP:
                effectOffset = new Vector3(3.3f * num, 10f, 12.5f);
                break;
            case Substate.BOTTOM:
                effectOffset = new Vector3(-5.5f * num, 10f, 10.45f);
                break;
            case Substate.TOP:
                effectOffset = new Vector3(-1.5f * num, 10f, 10f);
                break;
            default:
                break;
        }
    }

    public IEnumerator AttackEffect()
    {
        yield return new WaitForSeconds(0.35f);
    }
}
