/*
 * Runs a tank-like "LanrerixTank" unit on top of Archer. Three child overlays, Base, Tank_Dazed
 * and SleepingZ, start hidden, and PlayAnim switches them on for victory, stun and sleep. Each
 * shot spawns a muzzle effect at a facing-mirrored offset, turned toward the target, plus a
 * separate hit effect. TweenHeroAbility swaps the renderer to an additive HSV material,
 * EndTweenHeroAbility restores the material cached after SetLevel, and LateUpdate holds the swap
 * in place between the two.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Teacher : Archer
{
    private GameObject effectObj;
    private GameObject tankBase;
    private GameObject tankDaze;
    private GameObject sleepingZ;

    private Transform effectTrans;
    private float bulletAngle;
    private Vector3 direction;

    private Material oldMaterial;
    private Material additiveMaterial;
    private Material currentMaterial;

    private bool isTweeningEffect;

    public override void Substart()
    {
        base.Substart();

        characterName = "LanrerixTank";
        bulletName = characterName + "_Bullet";
        bulletPath = Global.prefabUnit + characterName + "/Effects/Bullet_";

        // Created only once, so a second Substart reuses the same material.
        if (additiveMaterial == null)
        {
            additiveMaterial = new Material(Shader.Find("EasySprite2D/HSV_EasyS2D"));
        }

        isTweeningEffect = false;
    }

    public override void SubstartAfterSetLevel()
    {
        // Transform.Find returns null for a missing child, so each of these children must exist
        // under the animator.
        tankBase = animator.transform.Find("Base").gameObject;
        tankDaze = animator.transform.Find("Tank_Dazed").gameObject;
        sleepingZ = animator.transform.Find("SleepingZ").gameObject;

        sleepingZ.SetActive(false);
        tankBase.SetActive(false);
        tankDaze.SetActive(false);
    }

    public override void SetLevel(int unitLevel, bool isUpgrade)
    {
        // Cleared before base.SetLevel so the base setup sees it as false.
        changeShaderOnCameraSizeChange = false;
        base.SetLevel(unitLevel, isUpgrade);

        // The global teacher flag and level are set only on the game screen.
        if (Global.isOnGameScreen)
        {
            Global.hasTeacher = true;
            Global.teacherLevel = unitLevel;
        }

        StartCoroutine(CacheMaterial());
    }

    IEnumerator CacheMaterial()
    {
        // Waiting one frame reads the renderer's material after this frame's setup.
        // EndTweenHeroAbility restores that material.
        yield return null;

        oldMaterial = animatorRenderer.sharedMaterial;
        currentMaterial = animatorRenderer.sharedMaterial;
    }

    protected IEnumerator HidePartsObject () {
        yield return 1;
        
        sleepingZ.SetActive(false);
        tankBase.SetActive(false);
        tankDaze.SetActive(false);
    }

    public override string GetBulletString()
    {
        return "Bullet_";
    }

    public override float ShootSpeed()
    {
        return 0.1f;
    }

    public override string GetAttackAnimation()
    {
        return "Idle";
    }

    public override string GetStunAnimation()
    {
        return "Knockdown";
    }

    public override string GetSleepAnimation()
    {
        return "Sleep";
    }

    public override void PlayAnim()
    {
        // Work happens only when the requested clip changes, so repeated calls with the same name
        // do nothing.
        if (!currentPlayAnimation.Equals(playAnimation))
        {
            currentPlayAnimation = playAnimation;

            if (isFastPlay)
            {

                animationClip = animator.GetClipByName(playAnimation);
                clipFps = animationClip.fps;

                // Plays from the start with the frame rate scaled by replay speed: a 12 fps clip
                // at speed 2 runs at 24, while clipFps keeps the unscaled 12.
                animator.Play(animationClip, 0, clipFps * BattleReplay.playSpeed);
            }
            else
            {
                animator.Play(playAnimation);
                clipFps = animator.CurrentClip.fps;
            }

            // The base and daze overlays are only switched on here. SleepingZ alone is also
            // switched off when the state is not sleep.
            if (state == UnitBaseObject.State.VICTORY)
            {
                tankBase.SetActive(true);
            }

            if (state == UnitBaseObject.State.STUN)
            {
                tankDaze.SetActive(true);
            }

            if (state == UnitBaseObject.State.SLEEP)
            {
                sleepingZ.SetActive(true);
            }
            else if(sleepingZ.activeInHierarchy)
            {
                sleepingZ.SetActive(false);
            }
        }
    }

    public override void UpdateFace(bool isUpgrade = false)
    {
        base.UpdateFace(isUpgrade);

        // SubstartAfterSetLevel finds the overlays again and hides all three, so a sleeping unit
        // gets SleepingZ back at once.
        if (isUpgrade)
        {
            this.SubstartAfterSetLevel();

            if (state == UnitBaseObject.State.SLEEP)
            {
                sleepingZ.SetActive(true);
            }
        }
    }

    public override void SetBulletOffset()
    {
        int direction = isFaceLeft ? -1 : 1;

        switch (substate)
        {
            // x is mirrored by facing: TOP facing left gives (0.7, 1, 15.5). A substate not listed
            // here keeps the previous offset.
            case Substate.CENTER: effectOffset = new Vector3(14*direction, 1, 4); break;
            case Substate.DOWN: effectOffset = new Vector3(10*direction, 1, -4); break;
            case Substate.UP: effectOffset = new Vector3(9.78f*direction, 1, 11.15f); break;
            case Substate.BOTTOM: effectOffset = new Vector3(-1*direction, 1, -8); break;
            case Substate.TOP: effectOffset = new Vector3(-0.7f*direction, 1, 15.5f); break;
        }
    }

    public override void AddGunShootEffect()
    {
        effectTrans = EffectManager.Instance.AddAndReturn(EffectReference.Type.LanrerixTankProjectileFires, thisTransform.position);
        effectTrans.position = thisTransform.position + effectOffset;
        
        direction = (targetUnitPos - effectTrans.position);
        
        // Atan2(x, z) gives the yaw from +Z toward +X in degrees. A target along +X gives 90, and
        // the added 180 makes the rotation 270.
        bulletAngle = Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg;
        
        effectTrans.rotation = Quaternion.AngleAxis(bulletAngle + 180, Vector3.up);

        effectTrans.name = "01_" + effectTrans.name;
        MyPoolManager.Despawn(effectTrans, 2.5f);
    }

    public override void AddHitTargetEffect(Vector3 hitPos)
    {
        EffectManager.Instance.Add(EffectReference.Type.LanrerixTankProjectileHits, hitPos, 2.5f);
    }

    public override void TweenHeroAbility (tk2dBaseSprite animatorSprite = null) {
        if (animatorSprite == null && animator != null) {
            animatorSprite = animator.Sprite;
        }

        if (animatorSprite != null) {
            // The additive material takes the current texture so the sprite still draws. It is
            // assigned to the renderer and marked current for LateUpdate.
            additiveMaterial.mainTexture = animatorRenderer.sharedMaterial.mainTexture;
            
            animatorRenderer.material = additiveMaterial;
            additiveMaterial.SetFloat("_Alpha", 0.35f);

            currentMaterial = additiveMaterial;

            c = Manager.materialManager.GetCurrentColor();
            c = new Color(c.r, c.g, c.b, 0.5f);

            animatorSprite.color = c;

            // _Val fades from 1 to 0 over 0.25 s on LeanTween's estimated time rather than scaled
            // game time.
            LeanTween.value (animatorSprite.gameObject, (float value) => {
                additiveMaterial.SetFloat("_Val", value);
            }, 1, 0, 0.25f).setUseEstimatedTime (true);

            isTweeningEffect = true;
        }
    }

    public override void EndTweenHeroAbility (tk2dBaseSprite animatorSprite = null) {
        if (animatorSprite == null && animator != null) {
            animatorSprite = animator.Sprite;
        }

        // Acts only while a tween is active, so a second call does nothing. The material it
        // restores is the one CacheMaterial captured after SetLevel.
        if (animatorSprite != null && isTweeningEffect) {
            animatorSprite.color = Manager.materialManager.GetCurrentColor();

            c = Manager.materialManager.GetCurrentColor();
            c = new Color(c.r, c.g, c.b, 1);

            additiveMaterial.SetFloat("_Alpha", 0);
            additiveMaterial.SetFloat("_Val", 1);

            animatorRenderer.material = oldMaterial; 
            currentMaterial = oldMaterial;
            isTweeningEffect = false;
        }
    }

    void LateUpdate() {
        // During the tween, if anything else has replaced the shared material, the renderer's
        // instance is destroyed and currentMaterial is put back each frame.
        if (animatorRenderer != null && currentMaterial != null && animatorRenderer.sharedMaterial != currentMaterial && isTweeningEffect) {
            Destroy(animatorRenderer.material);
            animatorRenderer.material = currentMaterial;
        }
    }
}
