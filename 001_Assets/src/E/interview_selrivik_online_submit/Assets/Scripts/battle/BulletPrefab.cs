/*
 * Base projectile that stores damage settings and resolves impacts, while subclasses supply motion
 * through StartShoot, Reset, TrackTarget and OnBulletReachedDestination. Setup arrives through
 * SetVariables, SetShootCurve and SetUnitProperties before firing. On impact, HitToTarget plays
 * effects and, outside replays, routes damage either to a unit target or to a building. Which
 * damage path runs depends on the parent unit type number, damageType and the defensive tower
 * type.
 */
using Holoville.HOTween;
using UnityEngine;
using Random = UnityEngine.Random;

public class BulletPrefab : MonoBehaviour
{
    /// <summary>
    /// TOTAL is the default in SetShootCurve and means the bullet is not from one of the listed
    /// towers.
    /// </summary>
    public enum DefensiveType
    {
        JAVELINE_LAUNCHER,
        CATAPULT,
        ROCK_THROWER,
        AUTO_CANNON,
        FIRE_TOWER,
        TOTAL
    }

    [HideInInspector]
    public AnimationCurve bulletCurve;

    public tk2dSpriteAnimator bulletAnimator;

    protected bool shooting;

    public Transform thisTransform;

    public tk2dSprite sprite;

    public bool isOnTower;

    protected float damage;

    protected int damageType;

    protected int damageRadius;

    protected float preferredBonus;

    /// <summary>
    /// Chooses the branch in HitToTarget: true damages targetObj, false damages buildingObj.
    /// </summary>
    protected bool isAttackUnit;

    protected UnitManager unitManager;

    protected SoldierBaseObject targetObj;

    protected TileObject buildingObj;

    protected BattleUnit replayUnit;

    protected Vector3 targetPos;

    private SoldierManager soldierManager;

    protected bool isMortalBullet;

    protected GameCamera gameCamera;

    protected DefensiveType defensiveType;

    protected Tweener myTweener;

    protected bool isLookAtTarget;

    protected float bulletCurrentDistance;

    protected string bulletPrefabName;

    private bool isUnitGetHit;

    protected bool isFlyUnit;

    protected bool isDefendUnit;

    protected int unitGroup;

    /// <summary>
    /// -1 means no preferred target; it is passed to IsPreferredTarget.
    /// </summary>
    protected int preferredTarget = -1;

    /// <summary>
    /// -1 means no parent unit. Area damage then goes through SoldierManager instead of
    /// UnitManager.
    /// </summary>
    protected int parentUnitType = -1;

    protected float multiplySpeed = 1f;

    /// <summary>
    /// Replaced in SetShootCurve by the fight bullet depth plus the floor's maximum depth.
    /// </summary>
    protected Vector3 zOffset = new Vector3(0f, 50f, 0f);

    protected int speedMultiplier = 100;

    private void Awake()
    {
        thisTransform = base.transform;
    }

    public void MarkAsUnitOnTower()
    {
        isOnTower = true;
        isLookAtTarget = !isMortalBullet;
        if (parentUnitType == 6)
        {
            isLookAtTarget = false;
        }
    }

    public void SetReplayUnit(BattleUnit unit)
    {
        replayUnit = unit;
    }

    public virtual void SetBulletTime(float bTime, float mSpeed)
    {
    }

    public virtual void AttackProperties(Vector3 objPos, float hitDamage, SoldierBaseObject tObject, TileObject bObject, string bulletPrefabName)
    {
    }

    /// <summary>
    /// The base version keeps only the manager, parent type and damage type. The remaining
    /// parameters are for overrides.
    /// </summary>
    public virtual void SetVariables(UnitManager uManager, SoldierBaseObject manager, DortefenCharacter cControl, int dType, float dRadius, int unitType, float bTime, string bulletPrefabName)
    {
        unitManager = uManager;
        parentUnitType = unitType;
        damageType = dType;
        if (parentUnitType == 6)
        {
            isLookAtTarget = false;
        }
    }

    /// <summary>
    /// A non-positive hitDamage keeps the previous damage. The radius is rounded up, so 2.1 becomes
    /// 3.
    /// </summary>
    public void SetVariables(float hitDamage, int dType, float dRadius, int pTarget, float pBonus, bool mortalBullet = false)
    {
        preferredTarget = pTarget;
        if (hitDamage > 0f)
        {
            damage = hitDamage;
        }
        damageType = dType;
        damageRadius = (int)Mathf.Ceil(dRadius);
        preferredBonus = pBonus;
        isMortalBullet = mortalBullet;
        soldierManager = Director.Instance.currentScreen.GetSoldierManager();
        // Mortal bullets take the camera from the current screen cast to FightScreen, for the
        // shake in HitTargetEffect.
        if (isMortalBullet)
        {
            gameCamera = (Director.Instance.currentScreen as FightScreen).gameCamera;
        }
    }

    public virtual void SetParentUnitType(int unitType)
    {
        parentUnitType = unitType;
    }

    public void SetShootCurve(AnimationCurve bCurve, float mSpeed, DefensiveType dType = DefensiveType.TOTAL)
    {
        bulletCurve = bCurve;
        defensiveType = dType;
        multiplySpeed = mSpeed;
        // Only rock thrower bullets face their target after this call.
        isLookAtTarget = defensiveType == DefensiveType.ROCK_THROWER;
        zOffset = new Vector3(0f, ZDepthMap.Get(ZDepthMap.Type.FIGHT_BULLET) + (float)Floor.Instance.GetMaxZDepth(), 0f);
    }

    public void SetUnitProperties(SoldierBaseObject tObject)
    {
        if (tObject != null)
        {
            isFlyUnit = tObject.IsFlyUnit();
            isDefendUnit = tObject.IsDefendUnit();
            unitGroup = tObject.GetUnitGroup();
        }
    }

    public virtual void StartShoot()
    {
    }

    public virtual void Reset(Vector3 objPos, SoldierBaseObject tObject, float bulletSpeed, string bulletPrefabName)
    {
    }

    public virtual void TrackTarget()
    {
    }

    public void UpdateAttackDamage(float hitDamage)
    {
        // Ignores non-positive values, as SetVariables does.
        if (hitDamage > 0f)
        {
            damage = hitDamage;
        }
    }

    public virtual void ChangeBulletFace()
    {
        if (isLookAtTarget)
        {
            thisTransform.LookAt(targetPos);
        }
    }

    protected virtual void OnBulletReachedDestination()
    {
    }

    public virtual void HitToTarget(Vector3 hitPos)
    {
        // Impact effects still play in replays, but damage applies only in live fights.
        HitTargetEffect(hitPos);
        if (FightScreen.isReplay)
        {
            return;
        }
        if (isAttackUnit)
        {
            // If the target is missing or dead, nothing happens and there is no fallback to the
            // building.
            if (!(targetObj != null) || targetObj.IsDie())
            {
                return;
            }
            // Flying targets have the impact point moved onto them so the direct-hit distance
            // check can pass.
            if (targetObj.IsFlyUnit())
            {
                hitPos = targetObj.GetTargetUnitPos();
            }
            // Fetched here in case the float SetVariables was never called.
            if (soldierManager == null)
            {
                soldierManager = Director.Instance.currentScreen.GetSoldierManager();
            }
            // damageType 1 is splash damage. It counts as a direct hit only within 2.5 floor
            // heights; a FLOOR_HEIGHT of 10 gives under 25 units. That flag is then passed on to
            // the area damage call.
            if (damageType == 1)
            {                
                if (Utils.VectorDistance(hitPos, targetObj.GetTargetUnitPos()) < FightScreen.FLOOR_HEIGHT * 2.5f)
                {
                    // With DontRequireReceiver, a target without a GetHit method takes no damage
                    // and raises no error.
                    targetObj.SendMessage("GetHit", damage, SendMessageOptions.DontRequireReceiver);                    
                    isUnitGetHit = true;
                }
                else
                {
                    isUnitGetHit = false;
                }
                // With no parent unit, splash goes through SoldierManager. Parent type 5
                // additionally damages buildings around the point when the target is a defending
                // unit.
                if (parentUnitType == -1)
                {
                    soldierManager.AreaDamage(damage, hitPos, (int)Mathf.Ceil(damageRadius), targetObj.GetUnitGroup(), targetObj, isUnitGetHit);
                }
                else
                {
                    unitManager.AreaDamage(damage, hitPos, (int)Mathf.Ceil(damageRadius), targetObj.GetUnitGroup(), targetObj, isUnitGetHit);
                    if (parentUnitType == 5 && targetObj.IsDefendUnit())
                    {
                        TileMap.AreaDamageBuildingFromUnit(hitPos, damage);
                    }
                }                
            }
            else if (parentUnitType == 15 || parentUnitType == 6)
            {
                targetObj.SendMessage("GetHitByQueen", damage, SendMessageOptions.DontRequireReceiver);
            }
            else if (targetObj.IsPreferredTarget(preferredTarget))
            {
                targetObj.gameObject.SendMessage("GetHit", damage * preferredBonus, SendMessageOptions.DontRequireReceiver);
            }
            else if (defensiveType == DefensiveType.FIRE_TOWER)
            {
                targetObj.gameObject.SendMessage("GetHitByFireTower", damage, SendMessageOptions.DontRequireReceiver);
            }
            else
            {
                targetObj.gameObject.SendMessage("GetHit", damage, SendMessageOptions.DontRequireReceiver);
            }
        }
        else if (buildingObj != null)
        {
            BuildingDamage(hitPos);
        }
    }

    private void BuildingDamage(Vector3 hitPos)
    {
        // Splash applies to buildings unless the parent type is 6 or 8. Type 8 with damageType 1
        // falls through to plain GetHit.
        if (damageType == 1 && parentUnitType != 6 && parentUnitType != 8)
        {
            TileMap.AreaDamageBuilding(hitPos, buildingObj.GetCenterTilePos(), damage, -1, 0f);
        }
        else if (parentUnitType == 15 || parentUnitType == 6)
        {
            buildingObj.SendMessage("GetHitByShoot", damage, SendMessageOptions.DontRequireReceiver);
        }
        else
        {
            buildingObj.SendMessage("GetHit", damage, SendMessageOptions.DontRequireReceiver);
        }
    }

    public virtual void HitTargetEffect(Vector3 hitPos)
    {
        if (isMortalBullet || parentUnitType == 5)
        {
            gameCamera.Shake(0.5f, new Vector3(3f, 3f, 3f));
        }
        if (defensiveType == DefensiveType.FIRE_TOWER)
        {
            EffectManager.Instance.Add(EffectReference.Type.FireTowerHit, hitPos, 2.5f);
        }
    }
}
