/*
 * Moves a unit's projectile to its target and applies the hit when it lands. SetVariables sets it
 * up from the shooter, and AttackProperties sets the target and damage for each shot. StartShoot
 * attaches a trail and starts a linear HOTween move. TrackTarget polls to follow a moving unit or
 * end the flight early. OnBulletReachedDestination applies the hit, then deactivates the bullet or
 * returns it to the pool. Most branches key on the integer parentUnitType, and this class's
 * HitToTarget applies damage only outside replays.
 */
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class UnitBulletPrefab : BulletPrefab
{
	private SoldierBaseObject parentObj;
	private DortefenCharacter characterControl;
	private float bulletTime;
	private UnityEngine.Transform effectTrans;
	private bool effectAdded;
	private UnityEngine.TrailRenderer trailRenderer;
	public override void SetVariables(UnitManager uManager, SoldierBaseObject manager, DortefenCharacter cControl, int dType, float dRadius, int unitType, float bTime, string bulletPrefabName)
	{
		this.damageType = dType;
		// The radius is rounded up, so 2.3 becomes 3.
		this.damageRadius = (int)UnityEngine.Mathf.Ceil(dRadius);
		this.unitManager = uManager;
		this.parentObj = manager;
		this.parentUnitType = unitType;
		this.bulletTime = bTime;
		this.characterControl = cControl;
		// Mortal bullets keep their orientation instead of turning toward the target.
		this.isLookAtTarget = !this.isMortalBullet;
		this.bulletPrefabName = bulletPrefabName;
		// Only type 5 fetches the camera, and HitTargetEffect uses it only for that type.
		if (this.parentUnitType == 5)
		{
			this.gameCamera = (Director.Instance.currentScreen as FightScreen).gameCamera;
		}
	}
	public override void SetParentUnitType(int unitType)
	{
		this.parentUnitType = unitType;
	}
	public override void SetBulletTime(float bTime, float mSpeed)
	{
		this.multiplySpeed = mSpeed;
		this.bulletTime = bTime;
	}
	public override void AttackProperties(UnityEngine.Vector3 objPos, float hitDamage, SoldierBaseObject tObject, TileObject bObject, string bulletPrefabName)
	{
		this.targetObj = tObject;
		this.buildingObj = bObject;
		this.targetPos = objPos;
		this.bulletPrefabName = bulletPrefabName;
		// A hitDamage of zero or less keeps the damage set by an earlier shot.
		if (hitDamage > 0f)
		{
			this.damage = hitDamage;
		}
		this.isAttackUnit = (this.targetObj != null);
		// A multiplier below 1 turns bulletTime into time per unit of distance; for example, 0.02
		// × 50 units gives 1 second. Otherwise the time set earlier stays.
		if (this.multiplySpeed < 1f)
		{
			this.bulletTime = this.multiplySpeed * Utils.VectorDistance(this.thisTransform.position, this.targetPos);
		}
		// SubPrepare runs before SetUnitProperties so a subclass can prepare state first.
		this.SubPrepare();
		this.SetUnitProperties(tObject);
	}
	public bool IsRifleMan()
	{
		return this.parentUnitType == 6;
	}
	public bool IsFalcon()
	{
		return this.parentUnitType == 5 || this.parentUnitType == 8;
	}
	public virtual void SubPrepare()
	{
	}
	public override void StartShoot()
	{
		if (!this.isMortalBullet)
		{
			// The trail is created once per instance and stays parented, so reused bullets only
			// reset it.
			if (!this.effectAdded)
			{
				if (this.parentUnitType == 1)
				{
					this.effectTrans = EffectManager.Instance.AddAndReturn(EffectReference.Type.SniperProjectileTrail, this.thisTransform.position);
					this.effectTrans.parent = this.thisTransform;
					this.trailRenderer = this.effectTrans.gameObject.GetComponent<UnityEngine.TrailRenderer>();
				}
				else if (this.parentUnitType == 15)
				{
					this.effectTrans = EffectManager.Instance.AddAndReturn(EffectReference.Type.LanrerixTankProjectileTrail, this.thisTransform.position);
					this.effectTrans.parent = this.thisTransform;
					this.trailRenderer = this.effectTrans.gameObject.GetComponent<UnityEngine.TrailRenderer>();
				}
				this.effectAdded = true;
			}
			if (this.trailRenderer != null)
			{
				this.trailRenderer.Reset(this);
			}
			// Type 5 levels the target to its own height and flies flat without turning.
			if (this.parentUnitType != 5)
			{
				this.ChangeBulletFace();
			}
			else
			{
				this.targetPos.y = this.thisTransform.position.y;
			}
			// Dividing by playSpeed scales the flight to replay speed; for example, 1 second at
			// speed 2 becomes 0.5 seconds.
			this.myTweener = HOTween.To(this.thisTransform, this.bulletTime / BattleReplay.playSpeed, new TweenParms().Prop("position", this.targetPos).Ease(EaseType.Linear).OnComplete(new TweenDelegate.TweenCallback(this.OnBulletReachedDestination)));
			// Types 5 and 8 fly to the first aim point and never retarget.
			if (!this.IsFalcon())
			{
				base.InvokeRepeating("TrackTarget", 0f, 0.1f);
			}
		}
	}
	/// <summary>
	/// Returns 90 when forward equals Vector2.up and 0 for every other vector.
	/// </summary>
	private static float GetForwardDiffPoint(UnityEngine.Vector2 forward)
	{
		if (object.Equals(forward, UnityEngine.Vector2.up))
		{
			return 90f;
		}
		if (!object.Equals(forward, UnityEngine.Vector2.right))
		{
			return 0f;
		}
		return 0f;
	}
	public override void ChangeBulletFace()
	{
		if (this.parentUnitType == 23)
		{
			return;
		}
		if (this.isLookAtTarget)
		{
			this.thisTransform.LookAt(this.targetPos);
			if (this.parentUnitType == 8)
			{
				// For type 8, a pitch just above 0 or above 350 becomes 20; for example, x = 5 or
				// x = 355 gives 20.
				if ((this.transform.localEulerAngles.x > 0f && this.transform.localEulerAngles.x < 20f) || this.transform.localEulerAngles.x > 350f)
				{
					this.transform.localEulerAngles = new UnityEngine.Vector3(20f, this.transform.localEulerAngles.y, this.transform.localEulerAngles.z);
				}
				else if ((this.transform.localEulerAngles.x < 0f && this.transform.localEulerAngles.x > -20f) || this.transform.localEulerAngles.x < -350f)
				{
					this.transform.localEulerAngles = new UnityEngine.Vector3(-20f, this.transform.localEulerAngles.y, this.transform.localEulerAngles.z);
				}
			}
		}
	}
	public override void TrackTarget()
	{
		// In a replay with neither a live target nor a replay unit, nothing can be followed, so
		// polling stops.
		if (this.targetObj == null && FightScreen.isReplay && this.replayUnit == null)
		{
			base.CancelInvoke("TrackTarget");
			return;
		}
		this.bulletCurrentDistance = Utils.VectorDistance(this.thisTransform.position, this.targetPos);
		// Within 4 units the hit lands at once, and the tweener is killed first so its OnComplete
		// does not trigger a second hit.
		if (this.bulletCurrentDistance < 4f)
		{
			if (this.myTweener != null)
			{
				this.myTweener.Kill();
			}
			this.OnBulletReachedDestination();
			return;
		}
		// The bullet retargets only when the target has drifted more than 5 units from the aim
		// point, which avoids restarting the tween on every poll.
		if (this.isAttackUnit && ((this.targetObj != null && Utils.VectorDistance(this.targetObj.GetTargetUnitPos(), this.targetPos) > 5f) || (this.replayUnit != null && Utils.VectorDistance(this.replayUnit.GetTargetUnitPos(), this.targetPos) > 5f)))
		{
			// In a replay the recorded replay unit supplies the position instead of the live
			// target.
			this.targetPos = ((FightScreen.isReplay && this.replayUnit != null) ? this.replayUnit.GetTargetUnitPos() : this.targetObj.GetTargetUnitPos());
			if (!this.isMortalBullet)
			{
				// Non-mortal bullets aim 3 units further along z and turn 0.05 seconds later.
				this.targetPos = new UnityEngine.Vector3(this.targetPos.x, this.targetPos.y, this.targetPos.z + 3f);
				base.Invoke("ChangeBulletFace", 0.05f);
			}
			if (this.multiplySpeed < 1f)
			{
				this.bulletTime = this.multiplySpeed * Utils.VectorDistance(this.thisTransform.position, this.targetPos);
			}
			// The existing tweener is reused with the new duration and destination rather than a
			// new one being created.
			this.myTweener.ResetAndChangeParms(TweenType.To, this.bulletTime / BattleReplay.playSpeed, new TweenParms().Prop("position", this.targetPos).Ease(EaseType.Linear).OnComplete(new TweenDelegate.TweenCallback(this.OnBulletReachedDestination)));
		}
	}
	protected override void OnBulletReachedDestination()
	{
		// Polling is cancelled first so TrackTarget cannot run against a bullet that is being
		// despawned.
		base.CancelInvoke("TrackTarget");
		if (this.characterControl != null)
		{
			this.characterControl.AddHitTargetEffect(this.thisTransform.position);
		}
		// Tower bullets use the base hit at the aim point; the others use this class's hit at
		// where the bullet actually is.
		if (this.isOnTower)
		{
			base.HitToTarget(this.targetPos);
		}
		else
		{
			this.HitToTarget(this.thisTransform.position);
		}
		// Bullets without a pool name are just deactivated.
		if (string.IsNullOrEmpty(this.bulletPrefabName))
		{
			base.gameObject.SetActive(false);
		}
		else
		{
			MyPoolManager.DespawnPrefab(this.bulletPrefabName, this.thisTransform, 0f);
		}
	}
	public override void HitToTarget(UnityEngine.Vector3 hitPos)
	{
		// The effect plays in replays too, while damage below is skipped there.
		this.HitTargetEffect(hitPos);
		if (!FightScreen.isReplay)
		{
			if (this.isAttackUnit)
			{
				if (this.targetObj != null && !this.targetObj.IsDie())
				{
					// Flying units are hit at their own target position, not at the bullet's
					// position.
					if (this.targetObj.IsFlyUnit())
					{
						hitPos = this.targetObj.GetTargetUnitPos();
					}
					// Damage type 1 hits the unit and also splashes the area around it. Type 5
					// hitting a defending unit additionally damages buildings.
					if (this.damageType == 1)
					{
						this.unitManager.HitTheGroundUnit(hitPos, this.targetObj, this.damage);
						this.unitManager.AreaDamage(this.damage, hitPos, (int)UnityEngine.Mathf.Ceil((float)this.damageRadius), this.targetObj.GetUnitGroup(), this.targetObj, false, false, false);
						if (this.parentUnitType == 5 && this.targetObj.IsDefendUnit())
						{
							TileMap.AreaDamageBuildingFromUnit(hitPos, this.damage, -1, 0f);
						}
					}
					else if (this.parentUnitType == 15)
					{
						this.targetObj.SendMessage("GetHitByQueen", this.damage, UnityEngine.SendMessageOptions.DontRequireReceiver);
					}
					else
					{
						this.targetObj.SendMessage("GetHit", this.damage, UnityEngine.SendMessageOptions.DontRequireReceiver);
					}
				}
				else if (this.damageType == 1)
				{
					this.unitManager.AreaDamage(this.damage, hitPos, (int)UnityEngine.Mathf.Ceil((float)this.damageRadius), this.unitGroup, this.targetObj, false, false, false);
					if (this.parentUnitType == 5 && this.isDefendUnit)
					{
						TileMap.AreaDamageBuildingFromUnit(hitPos, this.damage, -1, 0f);
					}
				}
			}
			else if (this.buildingObj != null)
			{
				this.BuildingDamage(hitPos);
			}
		}
	}
	private void BuildingDamage(UnityEngine.Vector3 hitPos)
	{
		// Damage type 1 splashes buildings except for types 6, 8 and 23, which fall through to a
		// single hit on the building.
		if (this.damageType == 1 && this.parentUnitType != 6 && this.parentUnitType != 8 && this.parentUnitType != 23)
		{
			TileMap.AreaDamageBuilding(hitPos, this.buildingObj.GetCenterTilePos(), this.damage, -1, 0f);
		}
		else if (this.parentUnitType == 10)
		{
			this.buildingObj.SendMessage("GetHitByLocust", this.damage, UnityEngine.SendMessageOptions.DontRequireReceiver);
		}
		else
		{
			this.buildingObj.SendMessage("GetHit", this.damage, UnityEngine.SendMessageOptions.DontRequireReceiver);
		}
	}
	public override void HitTargetEffect(UnityEngine.Vector3 hitPos)
	{
		if (this.parentUnitType == 5)
		{
			// Type 5 impacts shake the camera, and type 1 spawns a hit effect.
			this.gameCamera.Shake(0.5f, new UnityEngine.Vector3(3f, 3f, 3f), ShakeType.SMALL);
		}
		else if (this.parentUnitType == 1)
		{
			EffectManager.Instance.Add(EffectReference.Type.SniperProjectileHits, hitPos, 2.5f, -1000f, -1000, default(UnityEngine.Color));
		}
	}
}
