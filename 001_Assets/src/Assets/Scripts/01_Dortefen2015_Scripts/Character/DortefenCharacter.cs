/*
 * Drives the sprite of a battle unit. Init builds the pool key and lets a subclass set
 * characterName through Substart. SetLevel then spawns or reuses a tk2d animator and swaps in the
 * animation library and material for the level. PlayAnimation and UpdateSubstate turn a unit
 * state, a direction substate and a facing flag into a clip name shaped
 * prefix_level_animation_direction, and play it only when it differs from the last one. Spell
 * tints are kept as bit flags in effectStatus, and each start or stop recomputes a blended color
 * and restarts a ping-pong tween. PrepareJump must run before UnitJump moves the unit along
 * jumpCurve each frame.
 */
using UnityEngine;
using System;

public class DortefenCharacter : MonoBehaviour
{
	/// <summary>
	/// Arc profile for jumps: evaluated at timer / distanceDivider and multiplied by the absolute X
	/// distance, then added to Z in UnitJump and FixedUpdate.
	/// </summary>
	public AnimationCurve jumpCurve;
	/// <summary>
	/// Hide destroys each of these when hiding and calls OnEnable when showing, so the array must
	/// be assigned before Hide runs with a live animator.
	/// </summary>
	public ShadowClient[] shadows;

	/// <summary>
	/// Pool sizes passed to MyPoolManager.SpawnPrefab: objectPreload and objectCullAbove for the
	/// animator prefab, and bulletCullAbove for bullets spawned by subclasses.
	/// </summary>
	public int objectPreload = 1;
	public int objectCullAbove = 10;
	public int bulletCullAbove = 5;
	/// <summary>
	/// SetLevel spawns a pooled animator only when this is true and no animator exists yet.
	/// </summary>
	public bool reUseObject = true;
	protected bool changeShaderOnCameraSizeChange = true;

	protected Transform thisTransform;
	/// <summary>
	/// Subclasses overwrite this in Substart before SetLevel uses it for the prefab folder, the
	/// animation library lookup and the clip prefix.
	/// </summary>
	protected string characterName = "Mercenary";
	protected string animationName = string.Empty;
	protected string animationDirection;
	protected UnitBaseObject.State state;
	protected tk2dSpriteAnimator animator, oldAnimator;
	protected tk2dSpriteAnimationClip animationClip;
	protected Substate substate;
	/// <summary>
	/// Guards that keep a spell effect from being started twice while it is already showing;
	/// RemoveCurrentEffect reads them to undo whatever is active.
	/// </summary>
	private bool currentRageEffect;
	private bool currentJumpEffect;
	private bool currentHealEffect;
	private bool isTweeningColor;
	protected float attackAnimationDuration = 1f, attackHitTime = 1f;
	protected float clipFps;
	protected bool isFastPlay;
	protected bool isFaceLeft;
	protected bool isPlayingQuicksand;
	/// <summary>
	/// Top of the sprite bounds, captured in SetLevel and returned by GetYBound.
	/// </summary>
	protected float yBoundValue;
	protected ClippingAnimator clipAnimator;

	protected Texture2D tex;
	protected string texname, bulletName, bulletPath, level = "lvl1";
	/// <summary>
	/// playAnimation is the requested clip name and currentPlayAnimation is the last one actually
	/// played; PlayAnim compares them, and an empty currentPlayAnimation makes IsAnimUpdate report
	/// a change.
	/// </summary>
	protected string playAnimation = string.Empty;
	protected string currentPlayAnimation = string.Empty;
	protected Renderer animatorRenderer;
	/// <summary>
	/// Renderer scale captured in SetLevel; ScaleUp and ResetScale multiply this base, so repeated
	/// tweens do not compound.
	/// </summary>
	protected Vector3 oldScale;
	/// <summary>
	/// Jump state written by PrepareJump and advanced by UnitJump and FixedUpdate.
	/// </summary>
	private float timer, bulletDistanceX, bulletDistanceZ, distanceDivider;
	private Vector3 startPos, currentPos;
	private Vector3 backDesPos;

	/// <summary>
	/// Pool key built in Init, for example unitType 3 gives "Unit3Prefab"; UnLoad despawns under
	/// the same key.
	/// </summary>
	protected string prefabName, oldPrefabName;
	protected int unitType;

	public SpriteAnimationCache spriteAnimationCache;
	/// <summary>
	/// Material of the loaded animation library; it is unloaded when a level change brings a
	/// different material, and in UnLoad.
	/// </summary>
	protected Material oldMat;
	protected SpriteAnimationInfo spriteAnimationInfo;
	protected int unitLevel;
	protected bool isCouroutineRunning;

	public enum Substate
	{
		CENTER, DOWN, UP, BOTTOM, TOP
	}

	/// <summary>
	/// Duration of one leg of the ping-pong color tweens.
	/// </summary>
	private float animateSeconds = 0.3f;
	public enum EffectType
	{
		SpellHealing, SpellRage, SpellJump
	}
	/// <summary>
	/// Bit values let several spells be active at once; for example, healing plus jump is 1 | 4 =
	/// 5, which GetColorEffect maps to spellHealingJumpColor.
	/// </summary>
	[Flags]
	public enum EffectStatus
	{
		None = 0, SpellHealing = 1, SpellRage = 2, SpellJump = 4
	}
	
	/// <summary>
	/// Tints for each single spell and each combination, chosen by GetColorEffect from
	/// effectStatus.
	/// </summary>
	private Color spellHealingColor = new Color (0.59f, 1f, 0.59f, 1f);
	private Color spellRageColor = new Color (1f, 102f / 255f, 102f / 255f, 1f);
	private Color spellJumpColor = new Color (1f, 1f, 0f / 255f, 1f);
	private Color spellHealingRageColor = new Color (0.725f, 0.8f, 0.52f, 1f);
	private Color spellRageJumpColor = new Color (1f, 0.8f, 0.13f, 1f);
	private Color spellHealingJumpColor = new Color (0.86f, 0.91f, 0.22f, 1f);
	private Color spellHealingJumpRageColor = new Color (0.88f, 0.913f, 0.22f, 1f);
	/// <summary>
	/// RGB packed into Vector3s so LeanTween can tween the three channels together; alpha is always
	/// set to 1.
	/// </summary>
	private Vector3 vFrom, vTo;
	protected Color c, fromColor, toColor;
	private EffectStatus effectStatus;

	/// <summary>
	/// Order matters. Substart must set characterName before SetLevel uses it, and
	/// SubstartAfterSetLevel runs once the animator exists. Effect and play flags are reset so a
	/// character that is initialized again starts without leftover state.
	/// </summary>
	public virtual void Init(int uType, int unitLevel)
	{
		this.unitType = uType;

		prefabName = "Unit" + unitType + "Prefab";
		currentPlayAnimation = string.Empty;
		thisTransform = transform;
		
		isFastPlay = false;
		isPlayingQuicksand = false;
		currentRageEffect = false;
		currentJumpEffect = false;
		currentHealEffect = false;
		isTweeningColor = false;

		Substart();

		// The requested level goes through SoldierReference.GetPrefabLevel first, and isUpgrade is
		// false, so no clip is played here.
		SetLevel(SoldierReference.GetPrefabLevel(unitType, unitLevel), false);

		SubstartAfterSetLevel();
	}

	public virtual void Substart(){}

	public virtual void SubstartAfterSetLevel(){}

	/// <summary>
	/// Effects are removed while the animator still exists, because StopColorEffect needs
	/// animator.Sprite; UnLoad then clears the animator.
	/// </summary>
	public void Destroy()
	{
		RemoveCurrentEffect();
		ForceRemoveBullet();
		UnLoad(true);
	}

	private void RemoveCurrentEffect()
	{
		// RageSpellEffect(false, …) resets the rage flag, shrinks the scale back and drops the
		// rage tint in one call.
		if(currentRageEffect)RageSpellEffect(false, 0f);
		if(currentJumpEffect)
		{
			currentJumpEffect = false;
			StopColorEffect(EffectType.SpellJump);
		}
		if(currentHealEffect)
		{
			currentHealEffect = false;
			StopColorEffect(EffectType.SpellHealing);
		}
	}

	/// <summary>
	/// Stops the clip, re-enables the renderer that Hide may have turned off, unloads the material
	/// and returns the animator to the pool under prefabName. If any step throws, the animator is
	/// still cleared, so later calls treat the unit as unloaded.
	/// </summary>
	public virtual void UnLoad(bool isForce = false)
	{
		try
		{
			if (animator != null)
			{
				animator.Stop();
				animatorRenderer.enabled = true;
				SpriteAnimationManager.Instance.UnloadUnitMaterial(oldMat, !Global.isOnGameScreen);
				MyPoolManager.DespawnPrefab(prefabName, animator.transform);
				
				animator = null;
			}
		}
		catch (Exception)
		{
			animator = null;
			Utils.Log("---------can not unload");
		}
	}

	public virtual string GetUnitLevel(int unitLevel)
	{
		return unitLevel.ToString();
	}

	/// <summary>
	/// Three paths. With no animator and reUseObject set, it spawns the level-1 animator prefab and
	/// loads the level's library. With an existing animator, it swaps the library and unloads the
	/// old material only if the new one differs. Otherwise nothing is loaded, and the code below
	/// still needs a non-null animator.
	/// </summary>
	public virtual void SetLevel(int unitLevel, bool isUpgrade)
	{
		this.unitLevel = unitLevel;

		level = "lvl" + unitLevel;
		if (reUseObject && animator == null)
		{
			// Instantiate new one
			animator = MyPoolManager.SpawnPrefab(prefabName, "Animator_lvl1", Global.prefabUnit + characterName + "/Animator_lvl1",
				objectPreload, objectCullAbove).gameObject.GetComponent<tk2dSpriteAnimator>();

			spriteAnimationCache = animator.GetComponent<SpriteAnimationCache>();
			spriteAnimationInfo = SpriteAnimationManager.Instance.GetUnitAnimLib(characterName, unitLevel, changeShaderOnCameraSizeChange);
			spriteAnimationCache.ChangeAnimationLib(spriteAnimationInfo);
			oldMat = spriteAnimationInfo.mat;
		}
		else if (animator != null)
		{
			// Have new one
			spriteAnimationInfo = SpriteAnimationManager.Instance.GetUnitAnimLib(characterName, unitLevel, changeShaderOnCameraSizeChange);
			spriteAnimationCache.ChangeAnimationLib(spriteAnimationInfo);

			if(oldMat != spriteAnimationInfo.mat)
			{
				SpriteAnimationManager.Instance.UnloadUnitMaterial(oldMat, true);
				oldMat = spriteAnimationInfo.mat;
			}
		}
		
		this.yBoundValue = animator.Sprite.GetBounds().max.y;

		// Re-parents the pooled animator object under this unit so it follows the unit's position.
		spriteAnimationCache.trans.SetParent(thisTransform);
		clipAnimator = spriteAnimationCache.clippingAnimator;

		// Invoked by name after 0.2 s, so renaming DisableClipAnimator breaks this call silently.
		if (clipAnimator != null)
			Invoke("DisableClipAnimator", 0.2f);

		// Replays the current state under the new level. Victory becomes Idle, so an upgrade with
		// state idle and substate down plays, for example, "SoldierMer_lvl2_Idle_Down".
		if (isUpgrade)
		{
			if (animationName == "Victory")
			{
				animationName = "Idle";
			}

			currentPlayAnimation = playAnimation = string.Join("_", new string[] { GetPrefixName(), level, animationName, animationDirection });

			UpdateFace();
			animator.Play(playAnimation);
		}

		if (Director.Instance.IsFightScreen())
		{
			SetWeapon();
		}

		// Resets the tint to the current material color, replacing any spell tint showing at the
		// time.
		animator.Sprite.color = Manager.materialManager.GetCurrentColor();
		animatorRenderer = animator.GetComponent<Renderer>();
		oldScale = animatorRenderer.transform.localScale;
	}

	public virtual void TweenHeroAbility(tk2dBaseSprite animatorSprite = null){}

	public virtual void EndTweenHeroAbility(tk2dBaseSprite animatorSprite = null){}

	/// <summary>
	/// Tweens a multiplier from 1 to toValue, applied to oldScale; estimated time keeps it
	/// independent of Time.timeScale.
	/// </summary>
	public void ScaleUp(float toValue, float animateSeconds = 0.25f)
	{
		LeanTween.value(animatorRenderer.gameObject, value => {
			animatorRenderer.transform.localScale = oldScale * value; }, 
			1f, toValue ,animateSeconds).setUseEstimatedTime(true);
	}

	/// <summary>
	/// Reverse of ScaleUp: tweens the multiplier from fromValue back to 1 on oldScale.
	/// </summary>
	public void ResetScale(float fromValue, float animateSeconds = 0.25f)
	{
		LeanTween.value(animatorRenderer.gameObject, value => {animatorRenderer.transform.localScale = oldScale * value;}, 
			fromValue, 1f, animateSeconds).setUseEstimatedTime(true);
	}

	private void DisableClipAnimator()
	{
		// Left enabled while quicksand is playing.
		if(!isPlayingQuicksand && clipAnimator != null)
			clipAnimator.enabled = false;
	}

	public virtual void SetWeapon(){}
	public virtual void DestroyWeapon(){}
	public virtual void AdjustShaderForFading(bool isFade){}

	/// <summary>
	/// Adds the spell's flag (OR-ing an already-set flag changes nothing), then ping-pongs the
	/// sprite between the material color and the combined tint for all active spells until
	/// LeanTween.cancel stops it. With no sprite found, the flag is not set.
	/// </summary>
	public void TweenColorEffect(EffectType effectType, tk2dBaseSprite animatorSprite = null)
	{
		if(animatorSprite == null && animator != null)
			animatorSprite = animator.Sprite;

		if(animatorSprite != null)
		{
			switch (effectType)
			{
			case EffectType.SpellHealing:
				if((effectStatus & EffectStatus.SpellHealing) != EffectStatus.SpellHealing)
					effectStatus |= EffectStatus.SpellHealing;
				break;

			case EffectType.SpellRage:
				if((effectStatus & EffectStatus.SpellRage) != EffectStatus.SpellRage)
					effectStatus |= EffectStatus.SpellRage;
				break;

			case EffectType.SpellJump:
				if((effectStatus & EffectStatus.SpellJump) != EffectStatus.SpellJump)
					effectStatus |= EffectStatus.SpellJump;
				break;
			}

			fromColor = Manager.materialManager.GetCurrentColor();
			toColor = GetColorEffect();

			vFrom.Set(fromColor.r, fromColor.g, fromColor.b);
			vTo.Set(toColor.r, toColor.g, toColor.b);

			LeanTween.value(animatorSprite.gameObject, (Vector3 value)=>{
				c = new Color(value.x, value.y, value.z, 1f);
				animatorSprite.color = c;
				} , 
				vFrom, vTo ,animateSeconds).setUseEstimatedTime(true).setLoopPingPong();
		}
	}

	/// <summary>
	/// Clears the spell's flag and cancels every LeanTween on the sprite's object. If other spells
	/// remain, it restarts the ping-pong from white to their combined tint. For example, with rage
	/// and jump active, stopping jump tweens toward spellRageColor. If no spell remains, it
	/// restores the material color.
	/// </summary>
	public void StopColorEffect(EffectType effectType, tk2dBaseSprite animatorSprite = null)
	{
		if(animatorSprite == null && animator != null)
			animatorSprite = animator.Sprite;

		if(animatorSprite == null)return;

		switch (effectType)
		{
		case EffectType.SpellHealing:
			if((effectStatus & EffectStatus.SpellHealing) == EffectStatus.SpellHealing)
				effectStatus &= ~EffectStatus.SpellHealing;
			break;
			
		case EffectType.SpellRage:
			if((effectStatus & EffectStatus.SpellRage) == EffectStatus.SpellRage)
				effectStatus &= ~EffectStatus.SpellRage;
			break;
			
		case EffectType.SpellJump:
			if((effectStatus & EffectStatus.SpellJump) == EffectStatus.SpellJump)
				effectStatus &= ~EffectStatus.SpellJump;
			break;
		}

		LeanTween.cancel(animatorSprite.gameObject);

		if((effectStatus & EffectStatus.SpellHealing) == EffectStatus.SpellHealing ||
			(effectStatus & EffectStatus.SpellRage) == EffectStatus.SpellRage ||
			(effectStatus & EffectStatus.SpellJump) == EffectStatus.SpellJump)
		{
			fromColor = Color.white;
			toColor = GetColorEffect();
			
			vFrom.Set(fromColor.r, fromColor.g, fromColor.b);
			vTo.Set(toColor.r, toColor.g, toColor.b);
			
			LeanTween.value(animatorSprite.gameObject, (Vector3 value)=>{
				c = new Color(value.x, value.y, value.z, 1f);
				animatorSprite.color = c;
			} , 
			vFrom, vTo ,animateSeconds).setUseEstimatedTime(true).setLoopPingPong();
		}
		else
		{
			animatorSprite.color = Manager.materialManager.GetCurrentColor();
		}
	}

	/// <summary>
	/// Tests the triple combination first, then the pairs, then the single spells. The order
	/// matters, because a pair test would also match when all three flags are set. With no flags,
	/// the result is white.
	/// </summary>
	public Color GetColorEffect()
	{
		Color color = Color.white;
		if ((effectStatus & EffectStatus.SpellHealing) == EffectStatus.SpellHealing && (effectStatus & EffectStatus.SpellRage) == EffectStatus.SpellRage && (effectStatus & EffectStatus.SpellJump) == EffectStatus.SpellJump)
		{
			color = spellHealingJumpRageColor;
		}
		else if ((effectStatus & EffectStatus.SpellHealing) == EffectStatus.SpellHealing && (effectStatus & EffectStatus.SpellJump) == EffectStatus.SpellJump)
		{
			color = spellHealingJumpColor;
		}
		else if ((effectStatus & EffectStatus.SpellHealing) == EffectStatus.SpellHealing && (effectStatus & EffectStatus.SpellRage) == EffectStatus.SpellRage)
		{
			color = spellHealingRageColor;
		}
		else if ((effectStatus & EffectStatus.SpellJump) == EffectStatus.SpellJump && (effectStatus & EffectStatus.SpellRage) == EffectStatus.SpellRage)
		{
			color = spellRageJumpColor;
		}
		else if ((effectStatus & EffectStatus.SpellHealing) == EffectStatus.SpellHealing)
		{
			color = spellHealingColor;
		}
		else if ((effectStatus & EffectStatus.SpellJump) == EffectStatus.SpellJump)
		{
			color = spellJumpColor;
		}
		else if ((effectStatus & EffectStatus.SpellRage) == EffectStatus.SpellRage)
		{
			color = spellRageColor;
		}
		return color;
	}

	/// <summary>
	/// A 0.5 s one-shot tint; calls made while it is showing are ignored, and the removal is
	/// invoked by method name.
	/// </summary>
	public void UnitJumpEffect()
	{
		if(!currentJumpEffect)
		{
			currentJumpEffect = true;
			TweenColorEffect(EffectType.SpellJump);
			Invoke("RemoveUnitJumpEffect", 0.5f);
		}
	}

	public void RemoveUnitJumpEffect()
	{
		currentJumpEffect = false;
		StopColorEffect(EffectType.SpellJump);
	}

	/// <summary>
	/// Same 0.5 s one-shot pattern as UnitJumpEffect, for healing.
	/// </summary>
	public virtual void UnitHealEffect()
	{
		if(!currentHealEffect)
		{
			currentHealEffect = true;
			TweenColorEffect(EffectType.SpellHealing);
			Invoke("RemoveUnitHealEffect", 0.5f);
		}
	}

	public virtual void RemoveUnitHealEffect()
	{
		currentHealEffect = false;
		StopColorEffect(EffectType.SpellHealing);
	}

	public virtual void SetBulletPrefabProperties(AnimationCurve bulletCurve, float hitDamage, int dType, float dRadius, int pTarget, float pBonus, bool mortalBullet){}

	public virtual void ForceRemoveBullet(){}

	/// <summary>
	/// Returns false when there is no animator, or when something has already played and state,
	/// substate and facing are unchanged. The empty currentPlayAnimation after Init forces the
	/// first update.
	/// </summary>
	public virtual bool IsAnimUpdate(UnitBaseObject.State stateValue, Substate subStateValue, bool faceLeft)
	{
		if (animator == null || (currentPlayAnimation != string.Empty && this.state == stateValue && this.substate == subStateValue && this.isFaceLeft == faceLeft))
		{
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// Maps the state to an animation name through the virtual getters; states not listed keep the
	/// previous animationName. The change check is done here, and the state has already been
	/// overwritten, so UpdateSubstate is told to skip its own check.
	/// </summary>
	public void PlayAnimation(UnitBaseObject.State stateValue, Substate subStateValue, bool faceLeft)
	{
		if (!IsAnimUpdate(stateValue, subStateValue, faceLeft)) return;

		this.state = stateValue;
		switch (this.state)
		{
		case UnitBaseObject.State.IDLE:
		case UnitBaseObject.State.INIT_JUMP:
			animationName = GetIdleAnimation();
			break;
		case UnitBaseObject.State.WORK:
			animationName = GetWorkAnimation();
			break;
		case UnitBaseObject.State.RUN:
			animationName = GetRunAnimation();
			break;
		case UnitBaseObject.State.VICTORY:
			animationName = "Victory";
			break;
		case UnitBaseObject.State.SLEEP:
			animationName = GetSleepAnimation();
			break;
		case UnitBaseObject.State.STUN:
			animationName = GetStunAnimation();
			// Stun also drops every active spell tint and the rage scale.
			RemoveCurrentEffect();
			break;
		case UnitBaseObject.State.ATTACK:
			animationName = GetAttackAnimation();
			break;
		case UnitBaseObject.State.FREEZE:
			animationName = "Freeze";
			break;
		}

		UpdateSubstate(subStateValue, faceLeft, false);
	}

	public virtual string GetIdleAnimation()
	{
		return "Idle";
	}
	
	public virtual string GetRunAnimation()
	{
		return "Run";
	}

	public virtual string GetWorkAnimation()
	{
		return "Idle";
	}

	public virtual string GetAttackAnimation()
	{
		return "Attack1";
	}

	public virtual string GetSleepAnimation()
	{
		return "Idle";
	}
	
	public virtual string GetStunAnimation()
	{
		return "Knockout";
	}
	
	public virtual string GetPrefixName()
	{
		return characterName;
	}
	
	/// <summary>
	/// Direct calls check against the current state. The name is built from prefix, level,
	/// animation and direction: for example, "SoldierMer", "lvl2", Run and DOWN give
	/// "SoldierMer_lvl2_Run_Down". Knockout, Victory and Knockdown leave the direction out, giving
	/// "SoldierMer_lvl2_Knockout".
	/// </summary>
	public void UpdateSubstate(Substate subStateValue, bool faceLeft = false, bool isDirectUpdate = true)
	{
		if (isDirectUpdate && !IsAnimUpdate(this.state, subStateValue, faceLeft)) return;
		
		this.substate = subStateValue;
		this.isFaceLeft = faceLeft;
		UpdateFace();
		
		switch (subStateValue)
		{
			case Substate.CENTER:
				animationDirection = "Center";
				break;
			case Substate.DOWN:
				animationDirection = "Down";
				break;
			case Substate.UP:
				animationDirection = "Up";
				break;
			case Substate.BOTTOM:
				animationDirection = "Bottom";
				break;
			case Substate.TOP:
				animationDirection = "Top";
				break;
		}

		if (animationName == "Knockout" || animationName == "Victory" || animationName == "Knockdown")
		{
			playAnimation = string.Join("_", new string[] { GetPrefixName(), GetLevel(), animationName });
		}
		else
		{
				playAnimation = string.Join("_", new string[] { GetPrefixName(), GetLevel(), animationName, animationDirection});
		}

		PlayAnim();
	}

	public virtual string GetLevel()
	{
		return level;
	}
	
	/// <summary>
	/// Facing left mirrors the sprite horizontally instead of using separate left clips.
	/// </summary>
	public virtual void UpdateFace(bool isUpgrade = false)
	{
		if (isFaceLeft)
		{
			animator.Sprite.FlipX = true;
		}
		else
		{
			animator.Sprite.FlipX = false;
		}
	}
	
	/// <summary>
	/// Skips the call when the clip is already playing, so its frames are not restarted. Fast play
	/// looks up the clip and runs it at fps × BattleReplay.playSpeed, for example 12 fps × 2 = 24.
	/// Normal play records the clip's fps for PlayFasterSpeed.
	/// </summary>
	public virtual void PlayAnim()
	{
		if (currentPlayAnimation.Equals(playAnimation))
			return;
		
		currentPlayAnimation = playAnimation;

		if (isFastPlay)
		{
			animationClip = animator.GetClipByName(playAnimation);
			clipFps = animationClip.fps;
			animator.Play(animationClip, 0f, clipFps * BattleReplay.playSpeed);
		}
		else
		{
			animator.Play(playAnimation);
			clipFps = animator.CurrentClip.fps;
		}
	}
	
	/// <summary>
	/// Restarts the current clip from time 0 at the scaled rate. isFastPlay stays set until Init,
	/// so later clips from PlayAnim also run fast.
	/// </summary>
	public virtual void PlayFasterSpeed()
	{
		if (animator == null) 
			return;

		isFastPlay = true;
		
		animator.Play(animator.CurrentClip, 0f, clipFps * BattleReplay.playSpeed);
	}
	
	public void SetAttackSpeed(float attackSpeed, float attackHit = 1f)
	{
		this.attackAnimationDuration = attackSpeed;
		this.attackHitTime = attackHit;
	}

	/// <summary>
	/// Renderers, cached child renderers and shadows are toggled together; nothing happens before
	/// an animator and renderer exist.
	/// </summary>
	public virtual void Hide(bool isHide)
	{
		if (animator != null && animatorRenderer != null)
		{
			animatorRenderer.enabled = !isHide;
			spriteAnimationCache.HideAllRenderers(!isHide);

			for(int i=0; i<shadows.Length; ++i)
			{
				if(isHide)
				{
					shadows[i].Destroy();
				}
				else
				{
					shadows[i].OnEnable();
				}
			}
		}
	}

	public bool IsActive()
	{
		return animator.gameObject.activeSelf;
	}

	public float GetYBound()
	{
		return yBoundValue;
	}

	/// <summary>
	/// Forces idle facing down while keeping the current facing, bypassing the change check;
	/// PlayAnim still skips the call if that clip is already playing.
	/// </summary>
	public void SetGuard()
	{
		this.state = UnitBaseObject.State.IDLE;
		animationName = "Idle";
		UpdateSubstate(Substate.DOWN, isFaceLeft, false);
	}

	public virtual void DoUpdate(){}

	/// <summary>
	/// Stop then Play restarts the same clip from its first frame, which PlayAnim would skip as
	/// unchanged.
	/// </summary>
	public virtual void RepeatAttackAnimation()
	{
		animator.Stop();
		animator.Play(this.currentPlayAnimation);
	}

	public virtual void ReplayAttack(){}

	/// <summary>
	/// Runs only while quicksand plays with a curve set, for under 0.2 s of accumulated time, and
	/// while at least 2 units from backDesPos. Inside FixedUpdate, Time.deltaTime is the fixed
	/// step.
	/// </summary>
	private void FixedUpdate()
	{
		if(!isPlayingQuicksand || jumpCurve == null || timer >= 0.2 || Utils.VectorDistance(currentPos, backDesPos) < 2 )
			return;

		timer += Time.deltaTime;
		currentPos.x = timer / distanceDivider * bulletDistanceX + startPos.x;
		currentPos.z = timer / distanceDivider * bulletDistanceZ + startPos.z + jumpCurve.Evaluate(timer / distanceDivider) * Mathf.Abs(bulletDistanceX);
		
		thisTransform.position = currentPos;
	}

	public virtual void SetBulletProperties(UnitManager uManager, SoldierBaseObject manager, int dType, float dRadius, int unitType){}

	public virtual void SetBuildingPrefab(BuildingPrefab bPrefab){}
	public virtual void AttackPrepare(Vector3 targetPos, float hitDamage = 0f, SoldierBaseObject tObject = null, TileObject bObject = null, bool isUpdatePos = false){}

	public virtual void UpdateAttackDamage(float hitDamage){}
	public virtual void SetReplayTarget(BattleUnit bUnit){}

	public virtual void SetBulletOffset(){}

	public virtual void AddShootEffect(){}
	public virtual void AddHitTargetEffect(Vector3 hitPos){}
	
	/// <summary>
	/// Acts only on a change of state. Turning rage on updates damage, scales the sprite to 1.2 and
	/// adds the rage tint; turning it off reverses both.
	/// </summary>
	public virtual void RageSpellEffect(bool isEffect, float hitDamage)
	{
		if(currentRageEffect != isEffect)
		{
			currentRageEffect = isEffect;
			UpdateAttackDamage(hitDamage);

			if(currentRageEffect)
			{
				ScaleUp(1.2f, 0.25f);
				TweenColorEffect(EffectType.SpellRage);
			}
			else
			{
				StopColorEffect(EffectType.SpellRage);
				ResetScale(1.2f, 0.25f);
			}
		}
	}
	
	/// <summary>
	/// Sets up the motion UnitJump follows. Zero X or Z deltas become 0.1, and the divider, the
	/// jump duration in seconds, is kept at 0.1 or above. For example, if Utils.VectorDistance
	/// gives 10 with jumpSpeed 5 and playSpeed 1, the divider is 2.
	/// </summary>
	public void PrepareJump(Vector3 objPos, float jumpSpeed)
	{
		timer = 0f;
		startPos = thisTransform.position;
		bulletDistanceX = objPos.x - startPos.x;
		bulletDistanceZ = objPos.z - startPos.z;

		if (bulletDistanceX == 0)
			bulletDistanceX = 0.1f;

		if (bulletDistanceZ == 0)
			bulletDistanceZ = 0.1f;

		// Height stays fixed for the whole jump at the higher of the start and target y.
		currentPos.y = Mathf.Max(objPos.y, thisTransform.position.y);
		distanceDivider = Utils.VectorDistance(objPos, thisTransform.position) / (jumpSpeed * BattleReplay.playSpeed);
		
		if (Mathf.Abs(distanceDivider) <= 0.1)
			distanceDivider = 0.1f;
	}

	/// <summary>
	/// Call once per frame after PrepareJump; progress is timer / distanceDivider and is not
	/// clamped at 1, so the caller decides when to stop. With start x 0, X delta 10 and divider 2,
	/// timer 1 gives x 5 and adds curve(0.5) × 10 to Z. jumpZPos returns the Z without the arc.
	/// </summary>
	public void UnitJump(out float jumpZPos)
	{
		timer += Time.deltaTime;
		currentPos.x = timer / distanceDivider * bulletDistanceX + startPos.x;
		jumpZPos = timer / distanceDivider * bulletDistanceZ + startPos.z;
		currentPos.z = jumpZPos + jumpCurve.Evaluate(timer / distanceDivider) * Mathf.Abs(bulletDistanceX);
		
		thisTransform.position = currentPos;
	}

	public virtual void JumpOff(){}

	public virtual void PlayQuickSand()
	{
		PlayJumpOff();
	}

	/// <summary>
	/// Lifts y to the effect depth above the floor's maximum depth so the unit draws over the
	/// scene, then plays the SpringTrap sprite clip together with a random legacy Animation clip.
	/// </summary>
	public void PlayJumpOff()
	{
		Vector3 temppos = thisTransform.position;
		
		temppos.y = ZDepthMap.Get(ZDepthMap.Type.EFFECT) + Floor.Instance.GetMaxZDepth();
		
		thisTransform.position = temppos;
		
		string playAnimation = string.Join("_", new string[] { GetPrefixName(), GetLevel(), "SpringTrap" });
		animator.Play(playAnimation);
		
		int random = UnityEngine.Random.Range(1, 6);//>> 1-->5
		string animationName = "SpringTrap" + random + "_anim";
		animator.GetComponent<Animation>().Play(animationName);    
	}
}
