/*
 * Drives a defensive building or trap through village and battle life. It reads its stats from
 * DefensiveBuildingReference and shows animated range circles while it is selected or placed. In
 * battle it polls for a target every 0.1 s through GetSoldier, then fires from DoUpdate on a timer
 * held in lastShotFired. Bombs follow their own path: Attack waits explodeTime, deals area damage,
 * damages the bomb itself and marks it broken, which SubSave persists and Rearm clears for gold or
 * for free. Freezes pause firing until CheckFreezeEffect sees the time run out, and in replays
 * targets arrive as BattleUnit through StartAttackReplay.
 */
using System;
using System.Collections;
using Boomlagoon.JSON;
using UnityEngine;

public class DefensiveBuilding : BuildingAnimation
{
	// Attack range info
	public float rangeStart;
	public float rangeEnd;

	/// <summary>
	/// Range last shown by the circles, in tiles; ShowEndRange and ShowStartRange set these, not
	/// the stats load.
	/// </summary>
	public float currentRangeStart;
	public float currentRangeEnd;

	public float attackSpeed;
	
	// damage type of the defensive building
	public int damageType;
	public float damageRadius;

	public int targetType;

	public int preferredTarget;
	public float preferredBonus;

	public float hitPerSecond;
	public float hitPerShot;
	public int sizeLimit;
	public int airRange;
	public float explodeTime;
	
	protected SoldierManager soldierManager;
    protected SoldierBaseObject targetSoldier;
	protected BattleUnit targetUnit;

    public bool isAttack;

	protected Vector3 buildingPos;

	Transform endRangeCircle;
	/// <summary>
	/// Twice the circle's pooled scale. The shown circle scales to this times the range in tiles,
	/// and hiding shrinks it back to this value.
	/// </summary>
	Vector3 oldScaleOfEndRangeCircle;
	
	Transform startRangeCircle;
	Vector3 oldScaleOfStartRangeCircle;

	/// <summary>
	/// Seconds for the range circle grow tween; hiding uses half of it.
	/// </summary>
	float TIME_SCALE = 0.5f;

    protected bool isFightScreen;

	float shootDirection;
	/// <summary>
	/// Despite the name, this holds the earliest time the next action may happen: DoUpdate and
	/// GetSoldier act only once Time.time passes it.
	/// </summary>
	protected float lastShotFired;

	protected Vector3 targetSoldierPos;
	/// <summary>
	/// Set on the first target found in a battle, so only that first acquisition gets the min(1,
	/// attackSpeed) warm-up delay.
	/// </summary>
	bool isAttackTrigger;

	protected bool isDisable;

	protected bool isBombExploded;
	public bool isBroken;

	protected Tile buildingTile;
    protected Tile unitTile;
    protected float realDistance;

	protected bool isFreeze;
	/// <summary>
	/// Time.time at which the current freeze ends; CheckFreezeEffect compares against it.
	/// </summary>
	float freezeEffectTime;

	/// <summary>
	/// Sets the group type and loads range, speed, damage and targeting stats for the current type
	/// and level. Rearm calls it again for spring traps.
	/// </summary>
	public override void PrepareAfterInit()
	{
		reference.groupType = 2;
		DefensiveBuildingReference.SetProperties(reference.type, reference.level,
			out rangeStart, out rangeEnd, out explodeTime, out attackSpeed, out damageType, out damageRadius, out targetType,
			out preferredTarget, out preferredBonus, out sizeLimit, out airRange, out hitPerSecond, out hitPerShot);
	}

	public int GetRearmPrice() 
	{
		return (reference as DefensiveBuildingLevelReference).costToLoad;
	}

	/// <summary>
	/// The free path, which FinishBuildingCallback uses, clears the broken flag without charging.
	/// The paid path proceeds only when CanPurchase approves the gold price. With isRearmAll,
	/// removal from the broken bomb list, deselection and, on the paid path, the gold deduction are
	/// all skipped here.
	/// </summary>
	public override void Rearm(bool isRearmAll = false, bool isFree = false)
    {
		if (CanRearm())
        {
			if (isFree) {
				isBroken = false;
				if (!isRearmAll) {
					ObjectManager.Instance.RemoveBrokenBomb(this);
					UnSelect();
				}
				HideInactiveTraps();
				if (type == Type.SPRING_TRAP) {
					PrepareAfterInit();
				}
                PlayVillageAnimation();
			} else {
				// The shortfall is the price minus current gold, converted to gems as well. For
				// example, a price of 500 with 300 gold gives 200; if gold already covers the
				// price the value is zero or negative.
				object[] objArr = new object[5] { UIPopupPurchaseResource.Type.REARM, this, HUDUser.UseResource.GOLD, UIShop.CalcResourceToGem(HUDUser.UseResource.GOLD, GetRearmPrice() - HUDUser.Instance.GetGold()), GetRearmPrice() - HUDUser.Instance.GetGold() };
				if (HUDUser.Instance.CanPurchase (HUDUser.UseResource.GOLD, GetRearmPrice(), objArr)) {
					isBroken = false;
					if (!isRearmAll) {
						ObjectManager.Instance.RemoveBrokenBomb(this);
						HUDUser.Instance.DeductResource (HUDUser.UseResource.GOLD, GetRearmPrice ());
						UnSelect ();
					}

					// A building still under construction keeps its current visuals; only the
					// broken flag and the animation change.
					if (!IsInConstruction)
                    {
						HideInactiveTraps();
						if (type == Type.SPRING_TRAP) {
							PrepareAfterInit();
						}
                    }

					PlayVillageAnimation();
				}
			}
        }
    }

	public virtual void PlayVillageAnimation()
	{
	}

    /// <summary>
    /// Unless the building was removed, a cancelled upgrade restores the destroyed-trap look if the
    /// building still needs rearming, and otherwise the normal asset.
    /// </summary>
    public override void CancelUpgradeCallback(bool isRemoved = false)
	{
		if (!isRemoved) {
			if (CanRearm ()) {
				ShowDestroyedBuilding ();
			} else { 
				HideInactiveTraps();
			}
		}
	}

	public override void FinishBuildingCallback()
	{
		if (CanRearm()) {
			Rearm (false, true);
		}
	}

	/// <summary>
	/// Reloads stats, then branches. Under construction it only stores the centre position and
	/// returns. On the fight screen it resets attack state, caches the tile and soldier manager and
	/// sets up the gun. Outside replays, and when not broken, it starts the GetSoldier poll after a
	/// random 0.1 to 1 s delay, which spreads the first searches of different buildings over time.
	/// </summary>
	public override void AfterInitForDefensiveBuilding ()
	{
		isDisable = false;
		reference.groupType = 2;
		DefensiveBuildingReference.SetProperties(reference.type, reference.level,
			out rangeStart, out rangeEnd, out explodeTime, out attackSpeed, out damageType, out damageRadius, out targetType, out preferredTarget, out preferredBonus, out sizeLimit, out airRange, out hitPerSecond, out hitPerShot);

		if (IsInConstruction) {
			buildingPos = GetCenterTilePos();
			if (Global.isViewingOther) {
				PrepareSubStart ();
			}
            return;
        }

        // Overrides the loaded attack speed. It must come after SetProperties, which would
        // otherwise overwrite it, and before PrepareGun, which passes attackSpeed to the bullet
        // setup.
        if (reference.type == Type.INFERNO_TOWER) {
        	attackSpeed = 0.5f;
        }

        isFightScreen = Director.Instance.IsFightScreen();
		if (isFightScreen) {
            isAttack = false;
			isAttackTrigger = false;
            targetSoldier = null;
			lastShotFired = Time.time;
            buildingPos = GetCenterTilePos();
			buildingTile = floor.WorldToTile(buildingPos.x, buildingPos.z);
            soldierManager = Director.Instance.CurrentScreen.GetSoldierManager();
			PrepareSubStart();
			PrepareGun();
            testName = name + UnityEngine.Random.Range(0, 100);

            if (!FightScreen.isReplay && !isBroken) {
                // Invoked by name, so renaming GetSoldier breaks polling; CancelInvoke in
                // GetSoldier uses the same string.
                InvokeRepeating("GetSoldier", UnityEngine.Random.Range(0.1f, 1f), 0.1f);
            }
		}

		if (Global.isViewingOther) {
			PrepareSubStart ();
		}
	}

	public virtual float GetRangeEnd()
	{
		return rangeEnd;
	}
	
	public override void SetState(TileObject.State newState)
	{
		base.SetState(newState);
		ShowRange(newState);
	}

	public virtual void ShowRange(TileObject.State newState)
	{
		switch (newState)
		{
		case State.PLACED:
			break;
		case State.SELECTING:
			// Shows the range when selecting a building that is not under construction, or a new
			// building that is not the first build.
			if((isNewBuilding && !IsFirstBuild()) || !IsInConstruction)
				ShowAttackRange();
			break;
		case State.FINISH_MOVING:
			HideAttackRange();
			break;
		}
	}

	public void ShowAttackRange()
	{
		// A negative range hides that circle, and the hidden tesla never shows an inner range
		// circle.
		if(rangeEnd >= 0)
			ShowEndRange(GetRangeEnd(), Color.white);
		if(rangeStart >= 0 && reference.type != Type.HIDDEN_TESLA)
			ShowStartRange(rangeStart, Color.red);
	}
	
	/// <summary>
	/// immediate despawns the circles at once; otherwise they shrink and fade first, then despawn
	/// when the tween ends.
	/// </summary>
	public void HideAttackRange(bool immediate = false)
	{
		if(rangeEnd >= 0)
		{
			if (immediate)
				DespawnEndRange();
			else
				DisableEndRange();
		}
			
		if(rangeStart >= 0 && reference.type != Type.HIDDEN_TESLA)
		{
			if (immediate)
				DespawnStartRange();
			else
				DisableStartRange();
		}
	}

    public override void ShowCancelConfirmButtons() 
	{
		base.ShowCancelConfirmButtons();
		ShowAttackRange ();
    }
    
	public override void CancelPurchase()
	{
        // While ChapterManager is running, cancelling is ignored entirely, so the range circles
        // stay up.
        if (ChapterManager.IsRunning) {
            return;
        }

		base.CancelPurchase();
		HideAttackRange();
	}
	
	public override void ConfirmPurchase()
	{
		base.ConfirmPurchase();
		HideAttackRange();
	}
	
	public override void Purchase()
	{
		base.Purchase();
		
		if(rangeEnd >= 0)
			DisableEndRange();
		if(rangeStart >= 0 && reference.type != Type.HIDDEN_TESLA)
			DisableStartRange();
	}
	
	public virtual void PrepareGun()
	{
		buildingPrefab.SetBulletProperties (this, attackSpeed, hitPerShot, damageType, 
			damageRadius, preferredTarget, preferredBonus, false);
	}

	public virtual void PrepareSubStart()
	{

	}

	/// <summary>
	/// Stops attacking and sends a stop event only if an attack was in progress; isKill also
	/// removes the weapon. Returns false in every case.
	/// </summary>
	public override bool BattleEnd(bool isKill = false)
	{
		if (buildingPrefab != null)
        {
	        if (isAttack)
	        {
                isAttack = false;
	            BattleEvent.BuildingAttack(objectIndex, false, Vector3.zero, -1);
	        }

			buildingPrefab.StopAttackEvent ();
	        if (isKill)
	        {
				buildingPrefab.DestroyWeapon ();
	        }
		}
		return false;
	}

	

    public override void HideCharacter()
    {
       buildingPrefab.DestroyWeapon();
    }

	public override bool IsDefensiveBuilding()
	{
		return true;
	}

	/// <summary>
	/// Nothing runs while frozen or before lastShotFired. In battle, an attacking non-bomb building
	/// either drops its target and waits 0.3 s when the target died or left range, or fires and
	/// schedules its next shot. Outside battle the same timer gates SubUpdate and the base update.
	/// </summary>
	protected override void DoUpdate (float elapsedSeconds)
    {
        if (Time.time > lastShotFired && !isFreeze)
		{
            if (isFightScreen) {
                if (isAttack && !IsBomb()) {
                    if (IsTargetDie() || IsStopFire()) {
                        isAttack = false;
						targetSoldier = null;
						targetUnit = null;
						lastShotFired = Time.time + 0.3f;
                        buildingPrefab.StopFightEvent();

						if (!FightScreen.isReplay) {
            				BattleEvent.BuildingAttack(objectIndex, false, Vector3.zero , -1);
						}
                    } else {
                        // The shot interval scales with replay speed, and the turret rotation time
                        // is added on top. For example, attackSpeed 1 at playSpeed 2 with 0.2 s
                        // rotation puts the next shot 0.7 s later.
                        lastShotFired = Time.time + attackSpeed / BattleReplay.playSpeed;
                        Shooting();
                        lastShotFired += buildingPrefab.GetRotateTime();
                    }
                }
            } else {
                SubUpdate();        
                base.DoUpdate (elapsedSeconds);
            }
		}
    }

	public virtual void Shooting()
	{
        buildingPrefab.SetNewTargetPos(GetUnitSoldierPos());
	}

    public virtual void SubUpdate()
    {
    }

    /// <summary>
    /// Polled every 0.1 s. Once IsCancelFire holds (by default, when the building is killed),
    /// polling stops for good and any attack ends. Subclasses that handle several targets return
    /// true from SearchForAttackMulti to skip the single-target search.
    /// </summary>
    public void GetSoldier()
    {
        if (IsCancelFire())
        {
			CancelInvoke("GetSoldier");

            if (isAttack && !IsBomb()) {
                isAttack = false;
                buildingPrefab.StopFightEvent();

				if (!FightScreen.isReplay) {
	                BattleEvent.BuildingAttack(objectIndex, false, Vector3.zero , -1);
				}
            }
            return;
        }

		if (SearchForAttackMulti()) {
			return;
		}

        if (!isAttack && targetSoldier == null && Time.time > lastShotFired)
        {	
			// Searches only when idle and the timer allows; rangeStart and rangeEnd bound the
			// search around buildingPos.
			targetSoldier = soldierManager.SearchSoldierByTile(buildingPos, rangeStart, rangeEnd, targetType, IsSeekingAirBomb(), IsQuickSand(), IsBomb());
            
            if (targetSoldier != null) {
				if (!isAttackTrigger) {
					isAttackTrigger = true;
					// The first acquisition waits min(1, attackSpeed): attackSpeed 2.5 waits 1 s
					// and 0.5 waits 0.5 s. Later targets rely on the timer that DoUpdate set.
					lastShotFired = Time.time + Mathf.Min (1f, attackSpeed);
				}
                isAttack = true;
                PlaySound("Active");
                PrepareFight ();
            }
        }
    }
    
    public virtual bool IsQuickSand()
    {
        return false;
    }
    
    /// <summary>
    /// In replays the target is targetUnit, otherwise targetSoldier; the matching field must be
    /// non-null here.
    /// </summary>
    public Vector3 GetUnitSoldierPos()
    {
		if (FightScreen.isReplay) {
			return targetUnit.GetTargetUnitPos();
		}
        return targetSoldier.GetTargetUnitPos();
    }

    public Vector3 GetSoldierPosForCheckingDistance()
    {
		if (FightScreen.isReplay) {
			// Bombs measure to the target position, while other buildings measure to the unit's
			// current position.
			return IsBomb() ? targetUnit.GetTargetUnitPos() : targetUnit.GetCurrentPos();
		}
		return IsBomb() ? targetSoldier.GetTargetUnitPos() : targetSoldier.GetCurrentPos();
    }

    public override void PrepareFight()
    {
		buildingPrefab.SetNewTarget(targetSoldier);
		if (!IsBomb() && targetSoldier != null && !targetSoldier.IsDie()) {
        	BattleEvent.BuildingAttack(objectIndex, true, GetUnitSoldierPos() , targetSoldier.GetUnitEventId());
		}
    }

	/// <summary>
	/// Evaluates as (fight screen and built) or (viewing another player who is not in the same
	/// clan).
	/// </summary>
	public bool ShouldHideObject()
	{
		return isFightScreen && !IsInConstruction || Global.isViewingOther && !ViewOtherScreen.IsSameClan();
	}

	/// <summary>
	/// Also true when this building itself is killed, so a destroyed tower drops its target.
	/// </summary>
	bool IsTargetDie()
	{
		if (FightScreen.isReplay) {
			return isKill || targetUnit == null || targetUnit.IsDie() || targetUnit.IsSkillVisible();
		}
		return isKill || targetSoldier == null || targetSoldier.IsDie() || targetSoldier.IsSkillVisible();
	}
    
    /// <summary>
    /// Replays never stop by range, because recorded events end attacks there. Otherwise it uses
    /// straight-line distance in tile units: building tile (10,10) and unit tile (13,14) give 5,
    /// which stops fire when rangeEnd is 4.5. The minimum range is not rechecked.
    /// </summary>
    public virtual bool IsStopFire()
    {
		if (FightScreen.isReplay) {
			return false;
		}

		targetSoldierPos = GetSoldierPosForCheckingDistance();
        unitTile = floor.WorldToTile(targetSoldierPos.x, targetSoldierPos.z);
        realDistance = Mathf.Sqrt (Mathf.Pow (buildingTile.xPos - unitTile.xPos, 2) + Mathf.Pow (buildingTile.yPos - unitTile.yPos, 2));
		return realDistance > rangeEnd;
    }

    public virtual bool IsCancelFire()
    {
        return isKill;
    }

	public override void PlaySound(string action)
	{
		if (isKill || isDisable) {
			return;
		}
		// The clip name is the object name, an underscore and the action, for example the name
		// plus _Active when a target is found.
		AudioManager.Instance.PlaySound(name + "_" + action, 1f);
	}

	public void ShowEndRange(float numTiles, Color aColor)
	{
		numTiles = numTiles == 0 ? 0 : numTiles;
		currentRangeEnd = numTiles;

		// The circle is spawned once and reused, and later calls only re-tween its colour and
		// scale. The scale target is oldScaleOfEndRangeCircle times numTiles: a pooled scale of 1
		// gives 2 per tile, so 9 tiles gives 18.
		if(endRangeCircle == null){ 
			endRangeCircle = MyPoolManager.Spawn("Circle").transform;
			endRangeCircle.parent = thisTransform;
			endRangeCircle.position = shadowPos;	
			Utils.SetPositionY (endRangeCircle, ZDepthMap.Get (ZDepthMap.Type.HIGHLIGHT));
			oldScaleOfEndRangeCircle = endRangeCircle.localScale * 2;
		}
		
		Hashtable optScale = new Hashtable();
		optScale.Add("ease", LeanTweenType.easeOutBack);

		// Pending tweens are cancelled first, so a running hide tween does not finish and despawn
		// the circle after it is shown again.
		SpriteManager.Cancel(endRangeCircle.gameObject);
		SpriteManager.ColorTo(endRangeCircle.gameObject, aColor, TIME_SCALE);
		LeanTween.cancel(endRangeCircle.gameObject);
		LeanTween.scale(endRangeCircle.gameObject, oldScaleOfEndRangeCircle * numTiles, TIME_SCALE, optScale);
	}
	
	public void DisableEndRange()
	{	
		if (endRangeCircle != null){
			LeanTween.cancel(endRangeCircle.gameObject);
			
			Hashtable optScale = new Hashtable();
			// onComplete sends DespawnEndRange by name to this gameObject, so the method name must
			// stay as it is.
			optScale.Add("onComplete", "DespawnEndRange");
			optScale.Add("onCompleteTarget", gameObject);
			optScale.Add("ease", LeanTweenType.easeInQuint);
			
			// Shrinks to the one-tile size and fades alpha to 0 over 0.25 s.
			LeanTween.scale(endRangeCircle.gameObject, oldScaleOfEndRangeCircle, TIME_SCALE / 2, optScale);
			SpriteManager.ColorTo(endRangeCircle.gameObject, new Color(1, 1, 1, 0), TIME_SCALE / 2);
		}		
	}
	
	public void ShowStartRange(float numTiles, Color aColor)
	{
		numTiles = numTiles == 0 ? 0 : numTiles;
		currentRangeStart = numTiles;

		if(startRangeCircle == null){ 
			startRangeCircle = MyPoolManager.Spawn("Circle").transform;
			startRangeCircle.parent = thisTransform;
			startRangeCircle.position = shadowPos;	
			Utils.SetPositionY (startRangeCircle, ZDepthMap.Get (ZDepthMap.Type.HIGHLIGHT));
			oldScaleOfStartRangeCircle = startRangeCircle.localScale * 2;
		}
		
		SpriteManager.Cancel(startRangeCircle.gameObject);
		SpriteManager.ColorTo(startRangeCircle.gameObject, aColor, TIME_SCALE);

		Hashtable optScale = new Hashtable();
		optScale.Add("ease", LeanTweenType.easeOutBack);

		LeanTween.cancel(startRangeCircle.gameObject);
		LeanTween.scale(startRangeCircle.gameObject, oldScaleOfStartRangeCircle * numTiles, TIME_SCALE, optScale);
	}
	
	public void DisableStartRange()
	{			
		if (startRangeCircle != null)
		{
			LeanTween.cancel(startRangeCircle.gameObject);
			
			Hashtable optScale = new Hashtable();
			optScale.Add("onComplete", "DespawnStartRange");
			optScale.Add("onCompleteTarget", gameObject);
			optScale.Add("ease", LeanTweenType.easeInQuint);
			
			// Same shrink and fade as the outer circle; DespawnStartRange runs by name when the
			// tween completes.
			LeanTween.scale(startRangeCircle.gameObject, oldScaleOfStartRangeCircle, TIME_SCALE / 2, optScale);
			SpriteManager.ColorTo(startRangeCircle.gameObject, new Color(1,1,1,0), TIME_SCALE / 2);
		}
	}

	public void DespawnStartRange()
	{
		if (startRangeCircle != null)
		{
			// Clearing the reference lets the next ShowStartRange spawn a fresh circle.
			MyPoolManager.Despawn(startRangeCircle);
			startRangeCircle = null;		
		}
	}

	public void DespawnEndRange()
	{
		if (endRangeCircle != null)
		{
			MyPoolManager.Despawn(endRangeCircle);
			endRangeCircle = null;
		}
	}

	/// <summary>
	/// Unity calls this when the object is disabled; isDisable then mutes PlaySound.
	/// </summary>
	void OnDisable()
	{
		isDisable = true;
	}
    
    public virtual bool IsShowScreenShake()
    {
        return false;
    }

	/// <summary>
	/// For bombs, the first saved element is the broken flag, and a null or empty array means not
	/// broken. Broken bombs on the game screen are registered with ObjectManager for rearming, and
	/// non-bombs ignore the data.
	/// </summary>
	public override void SubInit(JSONArray dataArr) {
		if (IsBomb()) {
			if (dataArr != null && dataArr.Length > 0) {
				isBroken = dataArr[0].Boolean;
				if (isBroken && Global.isOnGameScreen) {
					ObjectManager.Instance.AddBrokenBomb(this);
				}
			} else {
				isBroken = false;
			}
		}
	}

	/// <summary>
	/// Mirrors SubInit: bombs write one boolean, and other buildings write an empty array.
	/// </summary>
	public override JSONArray SubSave() {
        JSONArray jsonArray = new JSONArray();
		if (IsBomb()) {
			jsonArray.Add(isBroken);
		}
        return jsonArray;
	}

	/// <summary>
	/// The shake coroutine also waits explodeTime, so it starts with the explosion. The damage
	/// radius is converted from tiles to world units by tile height, so 1.5 tiles at height 2 gives
	/// 3. The bomb then hits itself with its own strength, is marked broken and is handed to
	/// ObjectManager for rearming.
	/// </summary>
	public virtual IEnumerator Attack()
	{
		if (IsShowScreenShake()) {
			StartCoroutine (ScreenShake (explodeTime));
		}

       	yield return new WaitForSeconds(explodeTime);

		isBombExploded = true;
		soldierManager.AreaDamageByDistance(hitPerShot, buildingPos, damageRadius * floor.GetTileHeight()
			, sizeLimit, preferredTarget, preferredBonus, isBombExploded, false);
		GetHit(strength);

		isBroken = true;
		
		ObjectManager.Instance.ChangeBombToRearm(this);
		BattleEvent.BuildingAttack(objectIndex, true, Vector3.zero , -1);
	}
    
    /// <summary>
    /// Hides the normal asset. Only if no placeholder exists, it spawns a pooled destruction
    /// placeholder at the centre tile showing the rearm state for this level and type.
    /// </summary>
    public override void ShowInactiveTraps(bool isRecover = false)
    {
        buildingPrefab.HideBuildingAsset();
		if (destroyedBuilding != null) {
			return;
		}

		destroyedBuilding = MyPoolManager.Spawn("DestructionBuildings");
		Utils.SetParent(thisTransform, destroyedBuilding);
		destroyedBuilding.position = GetCenterTilePos();

		destroyedBuildingObj = destroyedBuilding.GetComponent<BuildingPrefab>();
		destroyedBuildingObj.Init("Construction_Destruction_Lanrerix");
		destroyedBuildingObj.SetReArmTrapsLevel (level, false, type, false);
	}

	public override void HideInactiveTraps(bool isRecover = false)
	{
		if (destroyedBuilding != null) {
			// The placeholder's material is released from the material manager before the object
			// returns to the pool.
			Manager.materialManager.Remove (destroyedBuilding.GetComponent<BuildingPrefab> ().buildingSprite.GetComponent<Renderer> ().sharedMaterial, true);
			MyPoolManager.Despawn (destroyedBuilding.transform);
			destroyedBuilding = null;
		}
        buildingPrefab.ShowBuildingAsset();
	}

	public virtual bool IsSeekingAirBomb()
	{
		return false;
    }

    public override void StopAttackReplay()
    {
       if (!IsBomb()) {
        	isAttack = false;
			targetUnit = null;
			lastShotFired = Time.time + 0.3f;
			buildingPrefab.StopFightEvent();
		}
    }

    /// <summary>
    /// Non-bomb buildings lock onto the recorded unit if it is alive, and the inferno tower is
    /// delegated to ReplayAttack. Bombs run BombAttackReplay, which shakes and hits itself after
    /// explodeTime without dealing area damage.
    /// </summary>
    public override void StartAttackReplay(Vector3 targetPos, BattleUnit tUnit)
    {
        if (!IsBomb()) {
			if (tUnit != null && !tUnit.IsDie()) {
				if (reference.type == Type.INFERNO_TOWER) {
					ReplayAttack(tUnit);
				} else {
                    isAttack = true;
                    targetUnit = tUnit;
					buildingPrefab.SetReplayTarget(targetUnit);
				}
			}
		} else {
			StartCoroutine (BombAttackReplay());
        }
    }

	public virtual void ReplayAttack(BattleUnit tUnit)
	{
		// handle each tower if needed
	}

    public virtual IEnumerator BombAttackReplay()
    {
        if (IsShowScreenShake()) {
			StartCoroutine (ScreenShake());
		}

        yield return new WaitForSeconds(explodeTime);
        GetHit(strength);
    }

	public IEnumerator ScreenShake(float waitTime = 0f)
    {
		yield return new WaitForSeconds (waitTime);
        (Director.Instance.currentScreen as FightScreen).gameCamera.Shake(0.5f, new Vector3(3f, 3f, 3f), ShakeType.linear);
    }

    public override void GetFreeze(int eTime) 
    {
	   	// Applies only when the building is shown or is a hidden tesla, and for bombs only when
	   	// IsExist is false. Grayscale and the paused animation last eTime, and the animation
	   	// resumes through an Invoke of PlayAnimation.
	   	if (IsShow() || type == Type.HIDDEN_TESLA) {
			if (!IsBomb() || (IsBomb() && !IsExist())) {
				buildingPrefab.GrayScaleOn(eTime);
				GrayScaleConstruction(eTime);

				if (isPlayingAnimation) {
					Invoke ("PlayAnimation", eTime);
					StopAnimation ();
				}

				isFreeze = true;
				freezeEffectTime = Time.time + eTime;
				CancelInvoke("CheckFreezeEffect");
				// Any earlier freeze poll is cancelled, so a repeat freeze restarts it. Polling
				// starts 0.2 s before the end and repeats every 0.2 s: with eTime 4 it checks from
				// 3.8 s on until Time.time passes freezeEffectTime.
				InvokeRepeating("CheckFreezeEffect", eTime - 0.2f, 0.2f);
				OtherEffect(true);

				if (!FightScreen.isReplay) {
					// Type 3 is set only for this event and reset to 0 afterwards.
					getHitType = 3;
					BattleEvent.BuildingGetHit(objectIndex, 0, getHitType, eTime);
					getHitType = 0;
				}
			}
	   	}
    }

	void CheckFreezeEffect() {
		// Ends the freeze early when the building no longer exists.
		if (!IsExist()) {
			StopFreezeEffect();
			return;
		}

		if (Time.time > freezeEffectTime) {
			StopFreezeEffect();
		}
	}

	void StopFreezeEffect() {
		// The isFreeze guard makes repeated calls, such as BuildingDestroyEvent after a timeout,
		// run the end effect only once.
		if (isFreeze) {
			isFreeze = false;
			OtherEffect(false);
			CancelInvoke("CheckFreezeEffect");
		}
	}

	public override void BuildingDestroyEvent() {
		StopFreezeEffect ();
	}
    
    /// <summary>
    /// Called with true at freeze start and false at freeze end. Both calls drop the current
    /// target, stop the fight animation and hold off the next action by 0.3 s.
    /// </summary>
    public virtual void OtherEffect(bool isStartEffect) 
    {
		isAttack = false;
		targetSoldier = null;
		targetUnit = null;
		lastShotFired = Time.time + 0.3f;
		buildingPrefab.StopFightEvent();

		if (!FightScreen.isReplay) {
            BattleEvent.BuildingAttack(objectIndex, false, Vector3.zero , -1);
		}
	}

	/// <summary>
	/// Overrides return true after handling their own targeting, so GetSoldier skips the
	/// single-target search.
	/// </summary>
	public virtual bool SearchForAttackMulti() {
		return false;
	}
}
