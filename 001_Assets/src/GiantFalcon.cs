/*
 * Dragon that spawns a new pooled attack wave for every shot. SetBulletProperties stores the
 * manager references. AttackPrepare updates the spawn offset for facing and substate, lifts the
 * target by 10 in y, stores damage and targets, and fires at once when the cooldown has passed.
 * DoUpdate keeps firing in the ATTACK state. CreateBullet configures each wave with the stored
 * values, places it at the offset from this unit and starts it.
 */
using UnityEngine;
using System.Collections;

public class GiantFalcon : DortefenCharacter
{
    private float lastShotFired;
    private bool isStopFire;
    private float bulletDelay = 0.5f;

    private UnitBulletPrefab wave;
    private int nWaves = 10;
    /// <summary>
    /// Default spawn offset until SetBulletOffset replaces it.
    /// </summary>
    private Vector3 effectOffset = new Vector3(5f, 0f, 50f);
    private float lastEffectTime;
    private Vector3 targetPos;
    private tk2dSprite animSprite;

    private int currentWave;

    protected UnitManager uManager;
    protected SoldierBaseObject manager;
    protected int dType;
    protected float dRadius;
    protected float hitDamage;
    protected SoldierBaseObject tObject;
    protected TileObject bObject;
    protected bool isUpdatePos;

    public override void Substart()
    {
        characterName = "Dragon";
        bulletName = characterName + "_Bullet";
        bulletPath = Global.prefabUnit + characterName + "/AttackWave/AttackWave_";
    }

    public override string GetAttackAnimation()
    {
        return "Idle";
    }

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

    override public void DestroyWeapon()
    {
        isStopFire = true;
    }

    public override void ForceRemoveBullet() { }

    public override void DoUpdate()
    {
        if (!isStopFire && state == UnitBaseObject.State.ATTACK && Time.time > lastShotFired)
        {
            // Attack sets lastShotFired, so this condition blocks further shots until the duration
            // has passed.
            StartCoroutine(Attack());
        }
    }

    public override void ReplayAttack()
    {
        // Fires without checking the cooldown or the stop flag.
        StartCoroutine(Attack());
    }

    private IEnumerator Attack()
    {
        lastShotFired = Time.time + attackAnimationDuration;

        StartCoroutine("CreateBullet");

        yield return new WaitForSeconds(attackAnimationDuration);
    }

    private IEnumerator CreateBullet()
    {
        wave = MyPoolManager.SpawnPrefab(bulletName, "AttackWave_" + level, bulletPath + level, objectPreload, bulletCullAbove, new Vector3()).gameObject.GetComponent<UnitBulletPrefab>();
        // Parented to this unit's parent, so later moves of the dragon do not carry the wave.
        wave.thisTransform.parent = thisTransform.parent;
        // Speed argument fixed at 1.
        wave.SetVariables(uManager, manager, this, dType, dRadius, unitType, 1f, bulletName);
        wave.AttackProperties(targetPos, hitDamage, tObject, bObject, bulletName);
        wave.UpdateAttackDamage(hitDamage);

        // Placed after configuration, at the offset chosen in the last SetBulletOffset call.
        wave.thisTransform.position = thisTransform.position + effectOffset;

        animSprite = wave.sprite;
        wave.StartShoot();

        yield return null;
    }

    public override void AttackPrepare(Vector3 tPos, float hitDamage, SoldierBaseObject tObject, TileObject bObject, bool isUpdatePos = false)
    {
        SetBulletOffset();
        // A target at (50, 0, 80) becomes (50, 10, 80).
        targetPos = tPos + new Vector3(0f, 10f, 0f);
        lastEffectTime = Time.time + attackAnimationDuration + 0.23f;

        // Zero or negative damage keeps the stored value.
        if (hitDamage > 0)
            this.hitDamage = hitDamage;

        this.tObject = tObject;
        this.bObject = bObject;
        this.isUpdatePos = isUpdatePos;

        // Position-only updates wait for DoUpdate; a new target fires at once if the cooldown has
        // passed.
        if (!isUpdatePos && Time.time > lastShotFired)
        {
            StartCoroutine(Attack());
        }
    }

    public override void UpdateAttackDamage(float hitDamage)
    {
        if (hitDamage > 0)
            this.hitDamage = hitDamage;
    }

    public override void SetBulletOffset()
    {
        // x is mirrored by facing, so CENTER facing left gives (-18, 0, 53); BOTTOM and TOP have x
        // = 0 and do not depend on facing.
        int num = (isFaceLeft) ? -1 : 1;

        switch (substate)
        {
            case Substate.CENTER:
                effectOffset = new Vector3(18f * num, 0f, 53f);
                break;
            case Substate.DOWN:
                effectOffset = new Vector3(17f * num, 10f, 42.2f);
                break;
            case Substate.UP:
                effectOffset = new Vector3(14f * num, -10f, 60f);
                break;
            case Substate.BOTTOM:
                effectOffset = new Vector3(0f, -10f, 40f);
                break;
            case Substate.TOP:
                effectOffset = new Vector3(0f, 0f, 65f);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Fire-hit effect at the impact point, passed the value 2.5.
    /// </summary>
    public override void AddHitTargetEffect(Vector3 hitPos)
    {
        EffectManager.Instance.Add(EffectReference.Type.DragonFireHits, hitPos, 2.5f);
    }
}
