/*
 * Drives a troop that attacks either a building target or an opposing unit, switching between them
 * through the isAttackUnit flag. Path requests go to pathFinder, and FinishSearch takes the
 * outcome. Building destruction, spells and incoming attacks feed in through ItemDestroy,
 * BoostEffect, JumpEffect and GetAttack, and each of these can clear the current path and call
 * ResearchTarget. The isLoadPath flag is set false whenever a forced re-search starts, so
 * overlapping triggers are ignored until FinishSearch or SubInteruptSearch sets it back to true.
 * Attacks are paced by two timestamps: lastAttackTime controls animation and sound, and
 * lastHitTime controls when damage lands. Spell expiry and repeated work run through Unity Invoke
 * calls named by string.
 */
using System;
using System.Collections;
using UnityEngine;

public class Soldier : SoldierBaseObject
{
    /// <summary>
    /// Extra damage added by the active boost. It is added in GetHitDamage and GetDeathDamage, and
    /// EnsureRageSpell sets it back to 0.
    /// </summary>
    protected int damageBoost;
    /// <summary>
    /// Amount the current boost added to moveSpeed, kept so the same amount can be taken off again
    /// when the boost is replaced or expires.
    /// </summary>
    private int speedBoost;
    /// <summary>
    /// Set in Substart when unitType is 12. While set, IsWallEffect reports that walls do not
    /// affect this unit.
    /// </summary>
    private bool isHogRider;
    public bool isJumpEffect;
    /// <summary>
    /// One-shot flag set by ItemDestroy. IsWallJustDestroy reads it and clears it.
    /// </summary>
    protected bool isWallJustDestroy;
    /// <summary>
    /// While set, GetTargetTile aims at pointPos instead of the opponent, and IsIdenticalSearch
    /// returns true.
    /// </summary>
    protected bool isWallSearchOldTarget;
    protected bool isJumpAtTimeSearching;
    /// <summary>
    /// Time at which the rage boost ends. EnsureRageSpell checks it every 0.1s.
    /// </summary>
    private float rageEffectTime;
    /// <summary>
    /// Time at which the jump spell ends. JumpEffect extends it, and GetNewPosEvent, IsWallEffect
    /// and IsJumpEffect compare it against Time.time.
    /// </summary>
    public float jumpEffectTime;
    /// <summary>
    /// Counts jump shader pulses. A value of 0 means no pulse loop is running, and JumpEffect only
    /// starts a new loop in that case.
    /// </summary>
    private int jumpShaderIndex;
    protected TileObject finalTargetObj;
    /// <summary>
    /// While set, the unit watches an opponent through ObserveDefendUnit instead of engaging it.
    /// wallPos and unitObservePos hold the wall and opponent positions used in that check.
    /// </summary>
    protected bool shouldObservedUnit;
    protected Vector3 unitObservePos;
    protected Vector3 wallPos;
    /// <summary>
    /// Set to false when a forced re-search starts and back to true when a search finishes or is
    /// interrupted. HiddenDartBlowerShow, ItemDestroy and JumpEffect do nothing while it is false,
    /// and its value is passed to GetPath.
    /// </summary>
    private bool isLoadPath = true;
    /// <summary>
    /// -1 means no boost is active. Otherwise it holds the effectType of the running boost, so
    /// repeats of the same effect only extend the timer.
    /// </summary>
    private int boostEffectType = -1;

    /// <summary>
    /// Resets per-spawn combat and spell state. For unitType 8, lastAttackTime is pushed 0.5s
    /// ahead, so the first ReachDestination idles and retries instead of attacking at once.
    /// </summary>
    public override void Substart()
    {
        this.isAttackUnit = false;
        this.damageBoost = 0;
        this.speedBoost = 0;
        this.isJumpEffect = false;
        this.rageEffectTime = 0f;
        this.jumpEffectTime = 0f;
        this.jumpShaderIndex = 0;
        this.isHogRider = 12 == this.unitType;
        if (8 == this.unitType)
        {
            this.lastAttackTime = Time.time + 0.5f;
        }
    }

    public override void SearchPath()
    {
        // Passes the unit position minus snapOffset so the search starts from the grid-aligned
        // point. It also passes the current preferred target and the isLoadPath flag.
        this.pathFinder.GetPath(base.thisTransform.position - base.snapOffset, this, this.preferredTarget, this.isLoadPath);
    }

    public override bool IsIdenticalSearch()
    {
        // Reports true while chasing a unit or while returning to an old attack point after a wall
        // fell.
        return this.isAttackUnit || this.isWallSearchOldTarget;
    }

    /// <summary>
    /// Returns the tile to search toward, relative to the given offsets. For example, a world tile
    /// (10,7) with offsets (2,3) gives node (8,4). In the wall case, pointPos was copied from
    /// attackPos by ItemDestroy. When the chased opponent is gone, the method drops the unit
    /// target, starts DelaySearch, and returns null.
    /// </summary>
    public override TileNode GetTargetTile(Floor floor, int offsetX, int offsetY)
    {
        if (this.isWallSearchOldTarget)
        {
            this.tmpTile = floor.WorldToTile(this.pointPos.x, this.pointPos.z);
            return new TileNode(this.tmpTile.xPos - offsetX, this.tmpTile.yPos - offsetY, 0, -1, 1);
        }
        else if (this.isAttackUnit && (null == this.opponentUnit || this.opponentUnit.IsDie()))
        {
            this.isAttackUnit = false;
            base.StartCoroutine(this.DelaySearch());
            return null;
        }

        // Records the opponent position as the search point. The distance checks in GetNewPosEvent
        // and AttackObject measure the opponent's later movement from here.
        this.pointPos = (this.opponentPreviousPos = this.opponentUnit.GetCurrentPos());
        this.tmpTile = floor.WorldToTile(this.pointPos.x, this.pointPos.z);
        return new TileNode(this.tmpTile.xPos - offsetX, this.tmpTile.yPos - offsetY, 0, -1, 1);
    }

    /// <summary>
    /// Clears isSearching and sets isLoadPath to true, which lets spell and destruction events
    /// trigger re-searches again. preferredTarget is replaced only if IsAbleToChangePreferTarget
    /// allows it, which it does not in this class.
    /// </summary>
    public override void FinishSearch(bool isWall, int preferredBuilding, Vector3 endPos, Vector3 aPos, bool isTargetFound)
    {
        this.isWallOnWay = isWall;
        this.isSearching = false;
        this.isLoadPath = true;
        if (this.IsAbleToChangePreferTarget())
        {
            this.preferredTarget = preferredBuilding;
        }

        if (isTargetFound)
        {
            this.isFirstMove = false;
            if (this.IsFlyUnit())
            {
                this.UpdateMoveDirection(endPos);
            }

            // The first successful search reveals the hidden character. Unit types 7 and 5 skip
            // the scale-up.
            if (this.isJustInit)
            {
                this.isJustInit = false;
                this.characterControl.Hide(false);
                if (7 != this.unitType && 5 != this.unitType)
                {
                    this.ScaleUp();
                }
            }

            this.isSetPreSearchPos = true;
            this.isReachDestination = false;
            this.isFirstMove = true;
            // attackPos is kept so that RemoveOldPath can later tell the finder which path to
            // discard.
            this.preSearchPos = endPos;
            this.attackPos = aPos;
        }

        // The start event is raised whether or not a target was found, as long as no event id has
        // been assigned yet.
        if (0 > this.unitEventId)
        {
            this.UnitStartEvent();
        }
    }

    /// <summary>
    /// Fetches the finder from the current screen on first use. Returns true when the preferred
    /// target no longer exists, which is the only case where SearchDenfendUnit looks for opposing
    /// units.
    /// </summary>
    private bool IsUnitSearching()
    {
        if (null == this.pathFinder)
        {
            this.pathFinder = Director.Instance.CurrentScreen.GetFinder();
        }

        return !this.pathFinder.IsPreferedTargetExist(this.preferredTarget);
    }

    /// <summary>
    /// Looks for an opposing unit to fight. It only does so when the unit is idle in the search
    /// sense, its preferred target is gone, and it is not already observing. Returns true when it
    /// engages a unit.
    /// </summary>
    public bool SearchDenfendUnit()
    {
        if (!this.isAttackUnit && !this.isSearching && this.IsUnitSearching() && !this.shouldObservedUnit)
        {
            this.opponentUnit = this.unitManager.SearchSoldierByPos(this.thisTransform.position, this.thisTransform.position, this.targetObj.GetCenterTilePos(), this.attackTarget, this.IsShootingUnitTryToAttack());
            bool isWallInMiddle = false;
            // A ground melee unit heading for a wall gives up if the wall lies between it and the
            // opponent, so it keeps working on the wall.
            if (!this.IsFlyUnit() && !this.IsShootingUnit() && null != this.targetObj && this.targetObj.IsWall() && null != this.opponentUnit)
            {
                isWallInMiddle = this.IsWallInMiddle(this.thisTransform.position, this.opponentUnit.GetCurrentPos(), this.targetObj.GetCenterTilePos());
                if (isWallInMiddle)
                {
                    return false;
                }
            }

            if (null != this.opponentUnit && !this.opponentUnit.IsDie())
            {
                this.isAttackUnit = true;
                this.SetState(State.IDLE, this.spriteDirection);
                this.opponentPreviousPos = this.opponentUnit.GetCurrentPos();
                // If the opponent is already within attackDistance, the pending path is cleared
                // and the attack starts at once. Otherwise a new search is made toward the
                // opponent.
                if (Utils.VectorDistance(this.thisTransform.position, this.opponentPreviousPos) <= this.attackDistance)
                {
                    this.pathCount = 0;
                    this.movePath.Clear();
                    this.wallPath.Clear();
                    this.ReachDestination();
                    if (this.IsFlyUnit())
                    {
                        this.DisplayTargetCircle();
                    }
                }
                else
                {
                    this.ResearchTarget();
                }

                this.UpdateMoveDirection(this.opponentPreviousPos);
                this.UnitUpdateFaceLook(false, this.opponentUnit.GetTargetUnitPos(), this.opponentUnit.GetUnitEventId());
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Shows the target marker only once per isShowAttackCircle request, and the marker is
    /// despawned after 2.5s. Failures while creating the effect are caught, so UnitMoveEvent is
    /// still sent. When attacking a unit, the effect is renamed with "01_" and handed to the
    /// opponent. The event id is -1 when there is no unit target.
    /// </summary>
    public void DisplayTargetCircle()
    {
        this.hasAttackCircle = false;
        if (this.isShowAttackCircle)
        {
            this.isShowAttackCircle = false;
            if (this.isAttackUnit)
            {
                if (null != this.opponentUnit && this.opponentUnit.ShowAttackCircle())
                {
                    this.hasAttackCircle = true;
                    try
                    {
                        this.effectTrans = EffectManager.Instance.AddAndReturnTarget(EffectReference.Type.TroopTargetLocated, this.opponentUnit.GetTargetUnitPos());
                        this.effectTrans.name = "01_" + this.effectTrans.name;
                        MyPoolManager.Despawn(this.effectTrans, 2.5f);
                        this.opponentUnit.SetEffectTrans(this.effectTrans);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            else if (null != this.targetObj && this.targetObj.ShowAttackCircle())
            {
                try
                {
                    this.hasAttackCircle = true;
                    this.effectTrans = EffectManager.Instance.AddAndReturnTarget(EffectReference.Type.TroopTargetLocated, this.GetAttackEffectPos());
                    MyPoolManager.DespawnPrefab(this.effectTrans, 2.5f);
                }
                catch (Exception)
                {
                }
            }
        }

        this.UnitMoveEvent(this.hasAttackCircle, (this.isAttackUnit && null != this.opponentUnit) ? this.opponentUnit.GetUnitEventId() : -1);
    }

    /// <summary>
    /// Checked when the unit reaches a new path point. Returns true when it changed course, either
    /// by re-searching or by arriving.
    /// </summary>
    public override bool GetNewPosEvent()
    {
        // The jump has expired, with 0.1s grace, while a wall path is still queued. If the current
        // point is not on a wall, the old path is dropped and the unit searches again on foot.
        if (this.isJumpEffect && Time.time > this.jumpEffectTime + 0.1f && this.wallPath.Count > 0)
        {
            this.buildingObj = TileMap.GetBuilding(this.pointPos - this.snapOffset);
            if (null == this.buildingObj || !this.buildingObj.IsWall())
            {
                this.isJumpEffect = false;
                this.RemoveOldPath();
                this.ResearchTarget();
                return true;
            }
        }

        if (this.isAttackUnit)
        {
            if (null == this.opponentUnit || this.opponentUnit.IsDie())
            {
                this.buildingObj = TileMap.GetBuilding(this.pointPos - this.snapOffset);
                // A lost opponent triggers a new search, but only when the unit is not standing on
                // a wall tile.
                if (null == this.buildingObj || !this.buildingObj.IsWall())
                {
                    this.isAttackUnit = false;
                    this.ResearchTarget();
                    return true;
                }
            }
            else
            {
                this.tmpVector3 = this.opponentUnit.GetCurrentPos();
                if (Utils.VectorDistance(this.thisTransform.position, this.tmpVector3) <= this.attackDistance)
                {
                    this.buildingObj = TileMap.GetBuilding(this.pointPos - this.snapOffset);
                    if (null == this.buildingObj || !this.buildingObj.IsWall())
                    {
                        this.ReachDestination();
                        return true;
                    }
                }
                else if (!this.opponentUnit.IsAttackingTarget(base.gameObject) && Utils.VectorDistance(this.opponentPreviousPos, this.tmpVector3) > this.attackDistance)
                {
                    this.ResearchTarget();
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Handles arrival at the attack point. Any pending delayed call to this method is cancelled
    /// first, so at most one retry is queued. The checks then run in order: the opponent drifted
    /// away, the attack is still cooling down, the unit is dead, the target is gone, and otherwise
    /// the attack begins.
    /// </summary>
    public override void ReachDestination()
    {
        this.isReachDestination = true;
        base.transform.localPosition += this.arrivalOffset;
        if (!this.IsFlyUnit())
        {
            this.UnitUpdateMoveEvent(this.hasAttackCircle, (this.isAttackUnit && null != this.opponentUnit) ? this.opponentUnit.GetUnitEventId() : -1);
        }

        if (this.isAttackUnit)
        {
            this.preSearchPos = this.thisTransform.position - this.snapOffset;
        }
        else if (this.shouldObservedUnit)
        {
            this.ObserveDefendUnit();
        }

        base.CancelInvoke("ReachDestination");
        // An extra 36 units of leeway keeps small opponent movements from forcing a new search on
        // arrival.
        if (this.isAttackUnit && null != this.opponentUnit && Utils.VectorDistance(this.thisTransform.position, this.opponentUnit.GetCurrentPos()) > (this.attackDistance + 36f))
        {
            this.ResearchTarget();
        }
        else if (Time.time < this.lastAttackTime)
        {
            this.SetState(State.IDLE, this.spriteDirection);
            // Idles and retries 0.1s after the cooldown ends. For example, if lastAttackTime is
            // now+0.4, the retry runs in 0.5s.
            base.Invoke("ReachDestination", (this.lastAttackTime - Time.time) + 0.1f);
        }
        else if (this.hitPoints <= 0f)
        {
        }
        else if ((this.isAttackUnit && null == this.opponentUnit) || (!this.isAttackUnit && null == this.targetObj))
        {
            this.TargetDieBeforeReach();
        }
        else
        {
            // Sets both attack timers here, except for unit type 4. Those timers then drive the
            // hit timing in AttackObject.
            if (4 != this.unitType)
            {
                this.lastAttackTime = Time.time + this.animationDelay;
                this.lastHitTime = Time.time + this.animationHitTime;
            }

            this.tmpVector3 = this.isAttackUnit ? this.opponentUnit.GetCurrentPos() : this.targetObj.GetCenterTilePos();
            this.UpdateMoveDirection(this.tmpVector3);
            if (!this.IsFlyUnit())
            {
                this.UnitAttackEvent(true, this.isAttackUnit ? this.opponentUnit.GetTargetUnitPos() : this.targetObj.GetCenterTilePos());
            }

            this.SetState(State.ATTACK, this.spriteDirection);
        }
    }

    public virtual void TargetDieBeforeReach()
    {
        this.isAttackUnit = false;
        this.ResearchTarget();
    }

    /// <summary>
    /// Skeleton jumping allows only INIT_JUMP, and spawn units ignore ATTACK and RUN. Entering
    /// ATTACK prepares the strike against the opponent or building, plays the sound, and starts the
    /// effect coroutines. Once the state is VICTORY, it never changes and no further animation is
    /// played.
    /// </summary>
    public override void SetState(State newState, DortefenCharacter.Substate substate = 0)
    {
        if ((this.isSkeletonJumping && newState != State.INIT_JUMP) || (this.isSpawnUnit && (newState == State.ATTACK || newState == State.RUN)))
        {
            return;
        }

        if (this.isSpawnUnit && newState == State.NONE)
        {
            this.oldState = newState;
        }

        if (State.ATTACK == newState)
        {
            if (this.isAttackUnit)
            {
                this.characterControl.AttackPrepare(null == this.opponentUnit ? Vector3.zero : this.opponentUnit.GetTargetUnitPos(), this.GetHitDamage(), this.opponentUnit, null, false);

                if (this.unitType != 15)
                {
                    base.StartCoroutine(this.AttackEffect(0f));
                }
            }
            else
            {
                this.characterControl.AttackPrepare(null == this.targetObj ? Vector3.zero : this.targetObj.GetCenterTilePos(), this.GetHitDamage(), null, this.targetObj, false);

                if (this.unitType != 15)
                {
                    base.StartCoroutine(this.AttackEffect(0f));
                }
            }

            base.PlaySound(this.GetAttackString());

            if (4 != this.unitType)
            {
                base.StartCoroutine(SetAttackEffectFirstTime());
            }
        }

        if (State.VICTORY != this.state)
        {
            this.state = newState;
            this.characterControl.PlayAnimation(base.state, substate, (bool)this.isFaceLeft);
        }
    }

	/// <summary>
	/// Captures the target position at the start of the attack, then spawns a type-specific hit
	/// effect there after a fixed delay. For example, unit type 11 waits 0.3s and unit type 9 waits
	/// 0.65s. Unit types not listed here get no effect.
	/// </summary>
	private IEnumerator SetAttackEffectFirstTime()
	{
        Vector3 effectPos = Vector3.zero;
        if ((this.isAttackUnit && null != this.opponentUnit) || (!this.isAttackUnit && null != this.targetObj))
        {
            effectPos = this.isAttackUnit ? this.opponentUnit.GetTargetUnitPos() : this.targetObj.GetCenterTilePos();
            if (11 == this.unitType)
            {
                yield return new WaitForSeconds(0.3f);
                EffectManager.Instance.AddAndLimit(EffectReference.Type.FirefighterAttack, effectPos, 0.5f);
            }
            else if (12 == this.unitType)
            {
                yield return new WaitForSeconds(0.45f);
                EffectManager.Instance.AddAndLimit(EffectReference.Type.HoneyBadgerRiderAttack, effectPos, 0.5f);
            }
            else if (0 == this.unitType)
            {
                yield return new WaitForSeconds(0.5f);
                EffectManager.Instance.AddAndLimit(EffectReference.Type.SoldierAttack, effectPos, 0.5f);
            }
            else if (14 == this.unitType)
            {
                yield return new WaitForSeconds(0.65f);
                EffectManager.Instance.AddAndLimit(EffectReference.Type.MonkeyAttack, effectPos, 0.5f);
            }
            else if (9 == this.unitType)
            {
                yield return new WaitForSeconds(0.65f);
                EffectManager.Instance.AddAndLimit(EffectReference.Type.KnightAttack, effectPos, 0.5f);
            }
        }
	}

    /// <summary>
    /// Runs the attack loop. It first drops a dead or missing target and re-searches. It then
    /// checks that a chased opponent is still in range. After that, lastAttackTime paces the
    /// repeated animation and sound, and lastHitTime paces the damage.
    /// </summary>
    public override void AttackObject()
    {
        if ((!this.isAttackUnit && (null == this.targetObj || !this.targetObj.IsExist())) || (this.isAttackUnit && (null == this.opponentUnit || this.opponentUnit.IsDie())))
        {
            if (!this.isAttackUnit && !this.IsFlyUnit())
            {
                this.UnitAttackEvent(false, Vector3.zero);
            }

            this.isAttackUnit = false;
            this.ResearchTarget();
            return;
        }

        if (this.isAttackUnit)
        {
            this.tmpVector3 = this.opponentUnit.GetCurrentPos();
            // A change in position alone does not stop the attack. The opponent must also be
            // outside attackDistance.
            if (this.tmpVector3 != this.opponentPreviousPos && Utils.VectorDistance(this.thisTransform.position, this.tmpVector3) > this.attackDistance)
            {
                if (!this.IsFlyUnit())
                {
                    this.UnitAttackEvent(false, Vector3.zero);
                }

                this.ResearchTarget();
                return;
            }

            // Re-aims only after the opponent has moved at least half a FLOOR_HEIGHT, which avoids
            // re-preparing the attack on every small step.
            if (Utils.VectorDistance(this.opponentPreviousPos, this.tmpVector3) >= FightScreen.FLOOR_HEIGHT / 2)
            {
                this.opponentPreviousPos = this.tmpVector3;
                this.UpdateMoveDirection(this.opponentPreviousPos);
                this.characterControl.AttackPrepare(this.opponentUnit.GetTargetUnitPos(), this.GetHitDamage(), this.opponentUnit, null, true);
                this.UnitUpdateFaceLook(false, this.opponentUnit.GetTargetUnitPos(), -1);
            }
        }

        if (Time.time > this.lastAttackTime)
        {
            this.lastAttackTime = Time.time + this.attackSpeed;
            this.lastHitTime = Time.time + this.animationHitTime;
            if (!this.IsShootingUnit())
            {
                if (4 != this.unitType)
                {
                    this.characterControl.RepeatAttackAnimation();
                }
            }

            base.PlaySound(this.GetAttackString());
            if (this.unitType != 15)
            {
                base.StartCoroutine(this.AttackEffect(0f));
            }
        }

        if (Time.time > this.lastHitTime)
        {
            // The next hit waits for animationHitTime plus attackSpeed. For example, with 0.4 and
            // 1.0, a hit at t=5 schedules the next one at t=6.4.
            this.lastHitTime = (Time.time + this.animationHitTime) + this.attackSpeed;
            // Shooting units deal no direct damage in this method.
            if (this.IsShootingUnit())
            {
                return;
            }

            if (this.isAttackUnit)
            {
                // damageType 1 is splash. Unit type 11 damages units of group 1 around itself.
                // Other types, except type 6, hit the opponent and splash its own group. If the
                // opponent is on the ground, buildings in the area are damaged as well.
                if (1 == this.damageType)
                {
                    if (11 == this.unitType)
                    {
                        this.opponentUnit.SendMessage("GetHit", this.GetHitDamage(), SendMessageOptions.DontRequireReceiver);
                        this.unitManager.AreaDamage(this.GetHitDamage(), this.thisTransform.position, (int)Mathf.Ceil(this.damageRadius), 1, this.opponentUnit, false, false, false);
                    }
                    else if (6 != this.unitType)
                    {
                        this.opponentUnit.SendMessage("GetHit", this.GetHitDamage(), SendMessageOptions.DontRequireReceiver);
                        this.unitManager.AreaDamage(this.GetHitDamage(), this.thisTransform.position, (int)Mathf.Ceil(this.damageRadius), this.opponentUnit.GetUnitGroup(), this.opponentUnit, false, false, false);

                        if (4 == this.unitType)
                        {
                            // After a hit, unit type 4 applies damage to itself equal to its own
                            // current hitPoints, with getHitType 5 and isJumpOff set.
                            this.getHitType = 5;
                            this.isJumpOff = true;
                            GetHit(this.hitPoints);
                        }
                    }

                    if (!this.opponentUnit.IsFlyUnit())
                    {
                        TileMap.AreaDamageBuilding(this.thisTransform.position, this.opponentUnit.GetCurrentPos(), this.GetHitDamage(), -1, 0f);
                    }
                }
                else
                {
                    if (14 == this.unitType)
                    {
                        // Single-target hits send GetHitByKing for unit type 14 and GetHit for the
                        // other types. Unit type 15 sends nothing.
                        this.opponentUnit.SendMessage("GetHitByKing", this.GetHitDamage());
                    }
                    else if (15 != this.unitType)
                    {
                        this.opponentUnit.SendMessage("GetHit", this.GetHitDamage());
                    }
                }
            }
            else
            {
                this.BuildingDamage();                
            }
        }
    }

    /// <summary>
    /// Deals damage to the building target. For splash units, type 11 damages buildings around the
    /// target and units of group 1 around itself. Types other than 6 and 8 use building area damage
    /// centred on the target. Type 6 sends GetHitByShoot, and type 8 sends GetHit. For non-splash
    /// units, every type except 15 sends GetHit.
    /// </summary>
    public virtual void BuildingDamage()
    {
        if (1 == this.damageType)
        {
            if (11 == this.unitType)
            {
                if (null != this.targetObj)
                {
                    TileMap.AreaDamageBuilding(this.thisTransform.position, this.targetObj.GetCenterTilePos(), this.GetHitDamage(), -1, 0f);
                }

                this.unitManager.AreaDamage(this.GetHitDamage(), this.thisTransform.position, (int)Mathf.Ceil(this.damageRadius), 1, null, false, false, false);
            }
            else if (6 != this.unitType && 8 != this.unitType)
            {
                if (null != this.targetObj)
                {
                    TileMap.AreaDamageBuildingFromUnit(this.targetObj.GetCenterTilePos(), this.GetHitDamage(), -1, 0f);
                }
            }
            else if (6 == this.unitType)
            {
                this.targetObj.SendMessage("GetHitByShoot", this.GetHitDamage(), SendMessageOptions.DontRequireReceiver);
            }
            else
            {
                this.targetObj.SendMessage("GetHit", this.GetHitDamage(), SendMessageOptions.DontRequireReceiver);
            }
        }
        else
        {
            if (15 != this.unitType)
            {
                this.targetObj.SendMessage("GetHit", this.GetHitDamage(), SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    /// <summary>
    /// Forces a new search with the target cleared and path memory off. It does nothing when the
    /// unit is dead, when a forced search is already pending, or when the unit is attacking or has
    /// arrived and preferredTarget is not 2.
    /// </summary>
    public override void HiddenDartBlowerShow()
    {
        if (this.hitPoints <= 0f || !this.isLoadPath)
        {
            return;
        }
        else if ((this.state == State.ATTACK || this.isReachDestination) && this.preferredTarget != 2)
        {
            return;
        }
        else
        {
            base.CancelInvoke("ReachDestination");
            this.targetObj = null;
            this.isLoadPath = false;
            this.shouldRememberPath = false;
            this.RemoveOldPath();
            this.ResearchTarget();
        }
    }

    /// <summary>
    /// Reacts to a destroyed building identified by objectIndex. Nothing happens while the unit is
    /// dead, searching, jumping, skeleton jumping, or already re-searching.
    /// </summary>
    public override void ItemDestroy(int objectIndex, bool wallDestroy)
    {
        if (this.hitPoints <= 0f || this.isSearching || this.isJumping || !this.isLoadPath || this.isSkeletonJumping)
        {
            return;
        }
        else if (null == this.targetObj || objectIndex == this.targetObj.GetIndex() || (null != this.finalTargetObj && objectIndex == this.finalTargetObj.GetIndex()) || (!this.IsWallBreaker() && wallDestroy && this.targetObj.IsWall()))
        {
            base.CancelInvoke("ReachDestination");
            // When the wall being attacked falls on the way to a target that is not a wall, the
            // next search returns to the stored attackPos through GetTargetTile.
            if (null != this.targetObj && wallDestroy && null != this.finalTargetObj && objectIndex == this.targetObj.GetIndex() && !this.finalTargetObj.IsWall())
            {
                this.isWallSearchOldTarget = true;
                this.pointPos = this.attackPos;
            }

            // An observing unit whose wall target just fell switches to attacking the opponent it
            // was watching.
            if (this.shouldObservedUnit && wallDestroy && null != this.targetObj && objectIndex == targetObj.GetIndex())
            {
                this.isAttackUnit = true;
                this.CancelObserveDenfendUnit();
            }

            this.targetObj = null;
            this.isWallJustDestroy = wallDestroy;
            this.isLoadPath = false;
            // Records the grid-aligned position at the moment the re-search starts.
            this.lastMovePos = this.thisTransform.position - this.snapOffset;
            this.RemoveOldPath();
            this.ResearchTarget();
        }
        else if (wallDestroy && this.isWallOnWay && State.RUN == this.state)
        {
            base.CancelInvoke("ReachDestination");
            this.targetObj = null;
            this.isWallJustDestroy = wallDestroy;
            this.isLoadPath = false;
            this.lastMovePos = this.thisTransform.position - this.snapOffset;
            this.RemoveOldPath();
            this.ResearchTarget();
        }
    }

    /// <summary>
    /// A boost of a new or different type starts the EnsureRageSpell poll and recomputes the damage
    /// boost. A percentage boost is based on hitDamage: hitDamage 40 at 25% gives 10. Otherwise the
    /// flat boostDamage is used. A repeat of the same type only resets the expiry.
    /// </summary>
    public override void BoostEffect(int boostDamage, int boostPercentage, int boostSpeed, int eTime, int effectType)
    {
        if (this.boostEffectType < 0 || this.boostEffectType != effectType)
        {
            base.InvokeRepeating("EnsureRageSpell", 0f, 0.1f);

            if (boostPercentage > 0)
            {
                this.damageBoost = (int)((float)this.hitDamage * boostPercentage / 100f);
            }
            else
            {
                this.damageBoost = boostDamage;
            }

            // When one boost type replaces another, the old speed bonus is removed first so the
            // two bonuses do not stack.
            if (this.boostEffectType >= 0 && this.boostEffectType != effectType)
            {
                this.moveSpeed -= this.speedBoost;
            }

            this.speedBoost = boostSpeed;
            this.moveSpeed += this.speedBoost;

            // The visual effect and event are skipped only for unit type 15 with a flat boost.
            if (boostPercentage > 0 || 15 != this.unitType)
            {
                this.characterControl.RageSpellEffect(true, this.GetHitDamage());
                BattleEvent.UnitRageSpellEffect(this.unitEventId, this.speedBoost);
            }

            this.boostEffectType = effectType;
        }

        // The expiry is reset to now plus eTime, not added to the remaining time.
        this.rageEffectTime = Time.time + eTime;
    }

    /// <summary>
    /// Polled every 0.1s. On death or expiry, it stops polling, takes back the speed and damage
    /// bonuses, and clears boostEffectType so the next BoostEffect starts fresh.
    /// </summary>
    public void EnsureRageSpell()
    {
        if (IsDie() || Time.time > this.rageEffectTime)
        {
            base.CancelInvoke("EnsureRageSpell");
            this.characterControl.RageSpellEffect(false, this.GetHitDamage());

            this.moveSpeed -= this.speedBoost;
            this.damageBoost = 0;
            this.speedBoost = 0;
            this.boostEffectType = -1;
        }
    }

    /// <summary>
    /// Starts or extends the jump spell. A fresh jump re-paths only when more than 3s have passed
    /// since the last jump ended. It also requires that the unit is not striking a building other
    /// than a wall, is not fighting a live opponent, and has no forced search pending. While the
    /// jump is active, each call just pushes out the expiry.
    /// </summary>
    public override void JumpEffect(int eTime)
    {
        if (!this.isJumpEffect || Time.time >= this.jumpEffectTime)
        {
            this.isJumpEffect = true;
            int timeInterval = 3;
            if (Time.time > this.jumpEffectTime + timeInterval && (State.ATTACK != this.state || null == this.targetObj || this.targetObj.IsWall()) && !(this.isAttackUnit && null != this.opponentUnit && !this.opponentUnit.IsDie()) && this.isLoadPath)
            {
                this.isLoadPath = false;
                this.jumpEffectTime = Time.time + eTime;
                if (!this.isSkeletonJumping)
                {
                    this.RemoveOldPath();
                    this.ResearchTarget();
                }

                // The shader pulse loop starts 0.2s later, but only if no loop is already running.
                if (0 == this.jumpShaderIndex)
                {
                    base.Invoke("JumpSpellEffect", 0.2f);
                }
            }
        }
        else
        {
            this.jumpEffectTime = Time.time + eTime;
        }
    }

    /// <summary>
    /// Together with ResetShader, produces two pulses. The index goes 0 to 1, ResetShader runs 0.5s
    /// later and calls back after 0.1s, the index goes to 2, and ResetShader then sets it back to
    /// 0. The spell event is sent only on the first pulse. Death or expiry ends the loop and clears
    /// isJumpEffect.
    /// </summary>
    public void JumpSpellEffect()
    {
        if (IsDie())
        {
            this.isJumpEffect = false;
            base.CancelInvoke("JumpSpellEffect");
        }
        else if (Time.time > this.jumpEffectTime)
        {
            this.isJumpEffect = false;
            base.CancelInvoke("JumpSpellEffect");
        }
        else
        {
            this.jumpShaderIndex++;
            base.Invoke("ResetShader", 0.5f);
            this.characterControl.UnitJumpEffect();
            if (1 == this.jumpShaderIndex)
            {
                BattleEvent.UnitJumpSpellEffect(this.unitEventId);
            }
        }
    }

    private void ResetShader()
    {
        if (IsDie())
        {
            return;
        }

        if (1 == this.jumpShaderIndex)
        {
            base.Invoke("JumpSpellEffect", 0.1f);
        }
        else
        {
            this.jumpShaderIndex = 0;
        }
    }

    /// <summary>
    /// Against a building that matches preferredTarget, damage is multiplied by
    /// preferredAttackBonus before the boost is added. For example, hitDamage 20, bonus 2 and boost
    /// 5 give 45. Against any other target, the same values give 25.
    /// </summary>
    public override float GetHitDamage()
    {
        if (!this.isAttackUnit && null != this.targetObj && this.targetObj.IsPreferredTarget(this.preferredTarget))
        {
            return (this.damageBoost > 0) ? ((float)this.hitDamage * this.preferredAttackBonus + (float)this.damageBoost) : ((float)this.hitDamage * this.preferredAttackBonus);
        }
        return (this.damageBoost > 0) ? ((float)this.hitDamage + (float)this.damageBoost) : ((float)this.hitDamage);
    }

    public override float GetDeathDamage()
    {
        return (this.damageBoost > 0) ? (this.damgeWhenDeath + (float)this.damageBoost) : this.damgeWhenDeath;
    }

    public override bool IsWallEffect()
    {
        // Evaluates as isHogRider or an active, unexpired jump. The result is cached in
        // isJumpAtTimeSearching, and true from this method means walls affect the search.
        this.isJumpAtTimeSearching = (this.isHogRider || Time.time <= this.jumpEffectTime && this.isJumpEffect);
        return !this.isJumpAtTimeSearching;
    }

    /// <summary>
    /// Returns false here, so FinishSearch keeps the existing preferredTarget. Subclasses can
    /// override this to accept the finder's choice.
    /// </summary>
    public virtual bool IsAbleToChangePreferTarget()
    {
        return false;
    }

    /// <summary>
    /// Returns true once per wall destruction, then clears the flag.
    /// </summary>
    public override bool IsWallJustDestroy()
    {
        if (this.isWallJustDestroy)
        {
            this.isWallJustDestroy = false;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Watches an opponent while the unit stands at a wall. If the opponent comes within
    /// attackDistance, the unit attacks at once. If the opponent has moved less than 2 *
    /// FLOOR_HEIGHT from opponentPreviousPos, nothing changes. Otherwise the two wall tests mirror
    /// IsWallInMiddle, and when the wall no longer separates the two, the unit switches to a unit
    /// attack and re-searches.
    /// </summary>
    public void ObserveDefendUnit()
    {
        if (null == this.opponentUnit || this.opponentUnit.IsDie() || !this.shouldObservedUnit)
        {
            this.CancelObserveDenfendUnit();
        }
        else
        {
            this.unitObservePos = this.opponentUnit.GetCurrentPos();
            if (Utils.VectorDistance(this.thisTransform.position, this.unitObservePos) < this.attackDistance)
            {
                this.isAttackUnit = true;
                this.CancelObserveDenfendUnit();
                this.ReachDestination();
            }

            if (Utils.VectorDistance(this.unitObservePos, this.opponentPreviousPos) < (FightScreen.FLOOR_HEIGHT * 2))
            {
                return;
            }
            else if ((this.wallPos.x >= this.thisTransform.position.x && this.wallPos.x >= this.unitObservePos.x && this.wallPos.z >= this.thisTransform.position.z && this.wallPos.z >= this.unitObservePos.z) || (this.wallPos.x <= this.thisTransform.position.x && this.wallPos.x <= this.unitObservePos.x && this.wallPos.z <= this.thisTransform.position.z && this.wallPos.z <= this.unitObservePos.z))
            {
                this.isAttackUnit = true;
                this.CancelObserveDenfendUnit();
                this.ResearchTarget();
            }
            else if (((this.wallPos.x >= this.thisTransform.position.x && this.wallPos.x >= this.unitObservePos.x) || (this.wallPos.x <= this.thisTransform.position.x && this.wallPos.x <= this.unitObservePos.x))
                && ((this.wallPos.z >= this.thisTransform.position.z && this.wallPos.z >= this.unitObservePos.z) || (this.wallPos.z <= this.thisTransform.position.z && this.wallPos.z <= this.unitObservePos.z))
                && ((this.unitObservePos.x > this.thisTransform.position.x && this.unitObservePos.z < this.thisTransform.position.z) || (this.unitObservePos.x < this.thisTransform.position.x && this.unitObservePos.z > this.thisTransform.position.z)))
            {
                this.isAttackUnit = true;
                this.CancelObserveDenfendUnit();
                this.ResearchTarget();
            }
        }
    }

    /// <summary>
    /// Stops observing, including any pending ObserveDefendUnit invocation.
    /// </summary>
    private void CancelObserveDenfendUnit()
    {
        this.shouldObservedUnit = false;
        base.CancelInvoke("ObserveDefendUnit");
    }

    /// <summary>
    /// Reacts to being attacked by attackUnit. The unit ignores the attacker if it is dead, cannot
    /// hit the attacker's group, has a preferred target, or is already fighting a reachable
    /// opponent (unless it is observing from a wall). Unit type 7, and unit type 4 while targeting
    /// a wall, also ignore it.
    /// </summary>
    public override void GetAttack(SoldierBaseObject attackUnit)
    {
        bool isSupport = attackUnit.IsSupportUnitAttack(this.GetUnitGroup(), this.IsShootingUnitTryToAttack());
        bool isSupportCurrentTarget = true;
        if (this.isAttackUnit && null != this.opponentUnit)
        {
            isSupportCurrentTarget = this.IsSupportUnitAttack(this.opponentUnit.GetUnitGroup(), this.opponentUnit.IsShootingUnitTryToAttack());
        }

        if (this.IsDie() || !isSupport || this.preferredTarget >= 0 || (this.isAttackUnit && isSupportCurrentTarget && (!this.shouldObservedUnit || null == this.targetObj || !this.targetObj.IsWall())) || (4 == this.unitType && null != this.targetObj && this.targetObj.IsWall()) || 7 == this.unitType)
        {
            return;
        }

        this.opponentUnit = attackUnit;
        if (this.opponentUnit != null && !this.opponentUnit.IsDie() && !this.isSkeletonJumping)
        {
            this.isAttackUnit = true;
            this.SetState(State.IDLE, this.spriteDirection);
            this.opponentPreviousPos = this.opponentUnit.GetCurrentPos();
            // The range check allows an extra 18 units, unlike SearchDenfendUnit. For example,
            // with attackDistance 30, an attacker at 45 is engaged on the spot instead of
            // triggering a new search.
            if (Utils.VectorDistance(this.thisTransform.position, this.opponentPreviousPos) <= (this.attackDistance + 18f))
            {
                this.pathCount = 0;
                this.movePath.Clear();
                this.wallPath.Clear();
                this.ReachDestination();
                if (this.IsFlyUnit())
                {
                    this.DisplayTargetCircle();
                }
            }
            else
            {
                this.ResearchTarget();
            }

            this.UpdateMoveDirection(this.opponentPreviousPos);
        }
    }

    public override bool IsJumpEffect()
    {
        // True only while the jump is active and has not yet expired.
        if (this.isJumpEffect && Time.time <= this.jumpEffectTime)
        {
            return true;
        }
        return false;
    }

    public override bool IsLoadPath()
    {
        return this.isLoadPath;
    }

    /// <summary>
    /// An interrupted search restores isLoadPath so that later events can trigger re-searches
    /// again.
    /// </summary>
    public override void SubInteruptSearch()
    {
        this.isLoadPath = true;
    }

    /// <summary>
    /// Tells the finder to discard the path for this unit type that ends at the attackPos stored by
    /// the last FinishSearch.
    /// </summary>
    private void RemoveOldPath()
    {
        this.pathFinder.RemoveObsoletePath(this.unitType, this.attackPos);
    }

    /// <summary>
    /// Returns false when the wall is at or beyond both points on both axes in the same direction.
    /// It also returns false when the wall is outside their range on each axis separately and the
    /// points run with x rising as z falls. Every other case returns true. For example, with pos1
    /// (0,0) and pos2 (10,10), a wall at (5,20) gives true and a wall at (20,20) gives false.
    /// </summary>
    private bool IsWallInMiddle(Vector3 pos1, Vector3 pos2, Vector3 wallPos)
    {
        if ((wallPos.x >= pos1.x && wallPos.x >= pos2.x && wallPos.z >= pos1.z && wallPos.z >= pos2.z) || (wallPos.x <= pos1.x && wallPos.x <= pos2.x && wallPos.z <= pos1.z && wallPos.z <= pos2.z))
        {
            return false;
        }
        else if (((wallPos.x >= pos1.x && wallPos.x >= pos2.x) || (wallPos.x <= pos1.x && wallPos.x <= pos2.x))
            && ((wallPos.z >= pos1.z && wallPos.z >= pos2.z) || (wallPos.z <= pos1.z && wallPos.z <= pos2.z))
            && ((pos2.x > pos1.x && pos2.z < pos1.z) || (pos2.x < pos1.x && pos2.z > pos1.z)))
        {
            return false;
        }

        return true;
    }
}
