/*
 * Runs a tower whose weapon is a pooled soldier character standing on the building. SetWeapon
 * spawns and places that unit and records its scale and position bounds. SetBulletProperties
 * passes it damage settings and a back-reference to this tower. SetNewTargetPos turns it toward
 * the target and starts an attack. Most calls assume SetWeapon has run, and Update drives the
 * character only while isShooting is set.
 */
using System;
using System.Collections;
using Holoville.HOTween;
using UnityEngine;

public class SniperTowerPrefab : BuildingPrefab
{
	public AnimationCurve bulletCurve;

	private bool isFaceLeft = true;

	private bool isFirstShooting = true;

	private DortefenCharacter.Substate spriteDirection;

	protected int unitType;

	protected Vector3 unitOffset;

	private float dirX;

	private float dirY;

	private float standAngle;

	protected DortefenCharacter dortefenCharacter;

	protected Transform unit;

	private bool isShooting;

	private Vector3 maxScale;

	private Vector3 minScale;

	private Vector3 minPosition;

	private Vector3 maxPosition;

	/// <summary>
	/// Both the scale and the position tweens use this duration; the position tweens run for it
	/// divided by 1.5, about 0.073 s.
	/// </summary>
	private float animateSeconds = 0.11f;

	public override void UnLoad()
	{
		base.UnLoad();
		DestroyWeapon();
	}

	public override void ActiveUnit(bool isActive)
	{
		if (!(unit == null))
		{
			if (isActive)
			{
				NGUITools.SetActive(unit.gameObject, true);
			}
			else
			{
				NGUITools.SetActive(unit.gameObject, false);
			}
		}
	}

	public override void SubAnimateScale(Vector3 maxScaleValue, float animateSecondsValue, Hashtable optional)
	{
		// The passed scale, duration and options are ignored. The bounce uses the bounds captured
		// in SetWeapon, growing to 1.1 times the scale and +7 in local z, and ScaleDown reverses
		// both when the scale tween completes.
		unit.localPosition = minPosition;
		HOTween.To(unit, animateSeconds, new TweenParms().Prop("localScale", maxScale).OnComplete(ScaleDown));
		HOTween.To(unit, animateSeconds / 1.5f, new TweenParms().Prop("localPosition", maxPosition).Ease(EaseType.Linear));
	}

	private void ScaleDown()
	{
		HOTween.To(unit, animateSeconds, new TweenParms().Prop("localScale", minScale));
		HOTween.To(unit, animateSeconds / 1.5f, new TweenParms().Prop("localPosition", minPosition).Ease(EaseType.Linear));
	}

	public override void SetWeapon(bool isForce = false)
	{
		SetUnitType();
		unit = MyPoolManager.Spawn(SoldierReference.prefabNames[unitType], false);
		dortefenCharacter = unit.GetComponent<DortefenCharacter>();
		dortefenCharacter.Init(unitType, level);
		dortefenCharacter.SetGuard();
		unit.position = thisTransform.position + unitOffset;
		unit.parent = thisTransform;
		// SetZdepth pins local y to 0.1 before the bounds below are captured, so minPosition
		// already holds that height.
		SetZdepth();
		maxScale = unit.localScale * 1.1f;
		minScale = unit.localScale;
		minPosition = unit.localPosition;
		maxPosition = unit.localPosition + new Vector3(0f, 0f, 7f);
	}

	public override void SetZdepth(float offsetY = 0f)
	{
		if (unit != null)
		{
			unit.localPosition = new Vector3(unit.localPosition.x, 0.1f, unit.localPosition.z);
		}
	}

	/// <summary>
	/// Subclasses override this to choose another unit and offset; it must set unitType before
	/// SetWeapon indexes SoldierReference.prefabNames with it.
	/// </summary>
	public virtual void SetUnitType()
	{
		unitOffset = new Vector3(0f, 1f, 10f);
		unitType = 1;
	}

	public override void DestroyWeapon()
	{
		isShooting = false;
		if (unit != null)
		{
			dortefenCharacter.DestroyWeapon();
			dortefenCharacter.Destroy();
			MyPoolManager.Despawn(unit);
			unit = null;
		}
	}

	public override void SetBulletProperties(TileObject bObject, float attackSpeed, float hitDamage, int dType, float dRadius, int pTarget, float pBonus, bool mortalBullet = false)
	{
		// Unit type 33 always fires mortal bullets, whatever the caller passed.
		if (unitType == 33)
		{
			mortalBullet = true;
		}
		buildingObject = bObject;
		dortefenCharacter.SetBulletPrefabProperties(bulletCurve, hitDamage, dType, dRadius, pTarget, pBonus, mortalBullet);
		dortefenCharacter.SetAttackSpeed(attackSpeed);
		dortefenCharacter.SetBuildingPrefab(this);
	}

	public override void SetNewTarget(SoldierBaseObject obj)
	{
		targetObj = obj;
	}

	public override void SetReplayTarget(BattleUnit bUnit)
	{
		dortefenCharacter.SetReplayTarget(bUnit);
	}

	public override void SetNewTargetPos(Vector3 gTargetPos)
	{
		isShooting = true;
		// For every unit type except 33, the aim point is shifted +3 in z; type 33 aims at the
		// exact position.
		if (unitType != 33)
		{
			targetPos = new Vector3(gTargetPos.x, gTargetPos.y, gTargetPos.z + 3f);
		}
		else
		{
			targetPos = gTargetPos;
		}
		UpdateMoveDirection();
		dortefenCharacter.SetBulletOffset();
		if (isFirstShooting)
		{
			isFirstShooting = false;
			dortefenCharacter.AttackPrepare(targetPos, 0f, targetObj, null, false);
		}
		else
		{
			dortefenCharacter.AttackPrepare(targetPos, 0f, targetObj, null, true);
		}
	}

	private void UpdateMoveDirection()
	{
		// Floor rounds toward negative infinity. A tower at x 10.4 and a target at x 10.6
		// therefore give dirX -1, not 0.
		dirX = Mathf.Floor(thisTransform.position.x - targetPos.x);
		dirY = Mathf.Floor(thisTransform.position.z - targetPos.z);
		// Example: a tower at (10, y, 10) and a target at (10, y, 0) give dirX 0 and dirY 10.
		// Atan2 returns 90 degrees, which falls in the 67.5 to 114.5 band, so BOTTOM is chosen.
		standAngle = Mathf.Atan2(dirY, dirX) * 180f / (float)Math.PI;
		if (standAngle > -18.5 && standAngle <= 22.5 || (standAngle > 162.5 && standAngle <= 180f) || (standAngle >= -180f && standAngle <= -160.5))
		{
			spriteDirection = DortefenCharacter.Substate.CENTER;
		}
		else if (standAngle > 22.5 && standAngle <= 67.5 || (standAngle > 114.5 && standAngle <= 162.5))
		{
			spriteDirection = DortefenCharacter.Substate.DOWN;
		}
		else if (standAngle > 67.5 && standAngle <= 114.5)
		{
			spriteDirection = DortefenCharacter.Substate.BOTTOM;
		}
		else if (standAngle > -112.5 && standAngle <= -53.5)
		{
			spriteDirection = DortefenCharacter.Substate.TOP;
		}
		else if ((standAngle > -53.5 && standAngle <= -18.5) || (standAngle > -160.5 && standAngle <= -112.5))
		{
			spriteDirection = DortefenCharacter.Substate.UP;
		}
		// A positive dirX, meaning the target is at lower x, faces the sprite left; a dirX of
		// exactly 0 keeps the previous facing.
		if (dirX > 0f && !isFaceLeft)
		{
			isFaceLeft = true;
		}
		else if (dirX < 0f && isFaceLeft)
		{
			isFaceLeft = false;
		}
		dortefenCharacter.PlayAnimation(UnitBaseObject.State.ATTACK, spriteDirection, isFaceLeft);
	}

	public override void GrayScaleOn(int eTime)
	{
		buildingPrefabData.ChangeColorTo(new Color(0.13f, 0.74f, 1f, 1f), 0.25f, true, eTime, 0.25f);
		dortefenCharacter.spriteAnimationCache.ChangeColorTo(new Color(0.13f, 0.74f, 1f, 1f), 0.25f, true, eTime, 0.25f);
	}

	/// <summary>
	/// The character gets no per-frame update until a target position is set after the last
	/// DestroyWeapon.
	/// </summary>
	private void Update()
	{
		if (isShooting)
		{
			dortefenCharacter.DoUpdate();
		}
	}

	public override void StopAttackEvent()
	{
		if (unit != null)
		{
			dortefenCharacter.SetGuard();
		}
	}

	public override void StopFightEvent()
	{
		// AttackPrepare receives false for the first attack after a load or after this reset, and
		// true for every attack that follows.
		isFirstShooting = true;
		if (unit != null)
		{
			dortefenCharacter.SetGuard();
		}
	}
}
