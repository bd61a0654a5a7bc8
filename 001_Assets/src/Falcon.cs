using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// Flying unit that reuses one pooled bomb, held as a hidden child, instead of spawning one per
/// shot. Init sets the names, level and animator height, then finds the "Character" child.
/// SetWeapon spawns and hides the bomb, and SetBulletProperties, AttackPrepare and
/// UpdateAttackDamage all configure that same UnitBulletPrefab, so SetWeapon has to run before
/// them. Each shot moves the bomb 41 units above the unit in z, activates it and calls StartShoot,
/// aimed at the ground just under the unit. AttackPrepare can fire at once, and PlayAnim shows the
/// Character child only while idle, working or attacking.
/// </summary>
public class Falcon : DortefenCharacter
{
    private float lastShotFired;
    private GameObject bullet;
    private UnitBulletPrefab bulletPrefab;
    private bool isStopFire;
    /// <summary>
    /// Passed as the speed argument of the bomb's SetVariables.
    /// </summary>
    private float bulletSpeed = 0.6f;

    private GameObject character;
    protected tk2dSpriteAnimator characterAnimator;
    /// <summary>
    /// Shot start point relative to this unit; bulletGroundOffset is the impact point relative to
    /// this unit.
    /// </summary>
    private Vector3 bulletOffset = new Vector3(0f, 5f, 41f);
    private Vector3 bulletGroundOffset = new Vector3(0f, 0f, 5f);

    /// <summary>
    /// Does not call base.Init. Substart runs before SetLevel, and GetCharacter runs last, after
    /// the animator has been moved.
    /// </summary>
    public override void Init(int unitType, int unitLevel)
    {
        prefabName = "UnitFalconPrefab";
        currentPlayAnimation = string.Empty;
        this.thisTransform = base.transform;
        isFastPlay = false;

        Substart();
        this.SetLevel(SoldierReference.GetPrefabLevel(unitType, unitLevel), false);

        this.animator.transform.localPosition = new Vector3(0f, 0f, 53f);

        GetCharacter();
    }

    public override void Substart()
    {
        // Base defaults are set first and then overwritten with the Quadcopter names.
        base.Substart();

        this.characterName = "Quadcopter";
        this.bulletName = characterName + "_Bullet";
        this.bulletPath = Global.prefabUnit + characterName + "/Bomb/Bomb_";
    }

    private void GetCharacter()
    {
        // Throws if the animator has no child named "Character".
        character = this.animator.transform.Find("Character").gameObject;
        characterAnimator = character.transform.GetComponent<tk2dSpriteAnimator>();
    }

    public override string GetAttackAnimation()
    {
        return "Idle";
    }

    private void SetMaterialBox()
    {
    }

    override public void SetWeapon()
    {
        // Returns any earlier bomb to the pool, so repeated calls keep a single bomb.
        if (bullet != null)
        {
            MyPoolManager.DespawnPrefab(bulletName, bullet.transform);
            bullet = null;
        }

        isStopFire = false;
        bullet = MyPoolManager.SpawnPrefab(bulletName, "Bomb_" + level, bulletPath + level, objectPreload, bulletCullAbove, new Vector3()).gameObject;
        bulletPrefab = bullet.GetComponent<UnitBulletPrefab>();

        // Parented to the unit and hidden until a shot activates it.
        bullet.transform.parent = thisTransform;
        bullet.SetActive(false);

        SetMaterialBox();
    }

    public override void SetBulletProperties(UnitManager uManager, SoldierBaseObject manager, int dType, float dRadius, int unitType)
    {
        bulletPrefab.SetVariables(uManager, manager, this, dType, dRadius, unitType, bulletSpeed, null);
    }

    override public void DestroyWeapon()
    {
        isStopFire = true;
    }

    public override void ForceRemoveBullet()
    {
        // Destroys the bomb instead of returning it to the pool.
        if (bullet != null)
        {
            Destroy(bullet);
            bullet = null;
        }
    }

    public override void PlayAnim()
    {
        // Acts only when the requested clip differs from the current one. In fast play the clip's
        // fps is scaled by BattleReplay.playSpeed, so a 12 fps clip at speed 2 plays at 24.
        if (!currentPlayAnimation.Equals(playAnimation))
        {
            currentPlayAnimation = playAnimation;

            if (isFastPlay)
            {
                animationClip = animator.GetClipByName(playAnimation);
                clipFps = animationClip.fps;
                animator.Play(animationClip, 0, clipFps * BattleReplay.playSpeed);
            }
            else
            {
                animator.Play(playAnimation);
                clipFps = animator.CurrentClip.fps;
            }

            if (state == UnitBaseObject.State.IDLE || state == UnitBaseObject.State.WORK || state == UnitBaseObject.State.ATTACK)
                character.SetActive(true);
            else
                character.SetActive(false);
        }
    }

    public override void UpdateFace(bool isUpgrade = false)
    {
        if (isFaceLeft)
        {
            this.animator.Sprite.FlipX = true;
        }
        else
        {
            this.animator.Sprite.FlipX = false;
        }

        // Re-finds the child when it is missing or when isUpgrade is set.
        if (character == null || isUpgrade)
            GetCharacter();

        character.SetActive(true);
    }

    public override void DoUpdate()
    {
        // Unlike Archer, this does not restart an animation; Attack sets the cooldown itself.
        if (!isStopFire && state == UnitBaseObject.State.ATTACK && Time.time > lastShotFired)
        {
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
        // The cooldown is set before the shot, so DoUpdate does not start a second one in the same
        // frame.
        lastShotFired = Time.time + attackAnimationDuration;
        bullet.transform.position = thisTransform.position + bulletOffset;

        StartCoroutine("CreateBullet");

        yield return new WaitForSeconds(attackAnimationDuration);
    }

    private IEnumerator CreateBullet()
    {
        bullet.SetActive(true);
        this.bulletPrefab.StartShoot();
        yield return null;
    }

    public override void AttackPrepare(Vector3 targetPos, float hitDamage, SoldierBaseObject tObject, TileObject bObject, bool isUpdatePos = false)
    {
        // Ignores targetPos: the bomb always lands at this unit's position + (0, 0, 5), so a unit
        // at (10, 0, 20) bombs (10, 0, 25).
        this.bulletPrefab.AttackProperties(thisTransform.position + bulletGroundOffset, hitDamage, tObject, bObject, null);

        // A fresh target fires immediately if the cooldown has passed; position-only updates wait
        // for DoUpdate.
        if (!isUpdatePos && Time.time > lastShotFired)
        {
            StartCoroutine(Attack());
        }
    }

    public override void UpdateAttackDamage(float hitDamage)
    {
        // Forwarded only when positive, so zero or negative values keep the bomb's current damage.
        if (hitDamage > 0)
            this.bulletPrefab.UpdateAttackDamage(hitDamage);
    }

    public override void AddHitTargetEffect(Vector3 hitPos)
    {
        EffectManager.Instance.Add(EffectReference.Type.QuadcopterBombLands, hitPos, 2.5f);
    }
}
