// A clan castle troop defending the village: it searches the nearest attacking troop, walks to it and fights it until one of them dies.
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// SearchTarget picks an opponent and sets isAttackUnit. The path steps, ReachDestination and
/// AttackObject keep checking both of them. KillEnemyEvent clears both, so the next SearchTarget
/// can pick again.
/// </summary>
public class DefendUnit : SoldierBaseObject {

    public bool isSearchNearByTile;

    public override void Substart() {
        hitDamage = damagePerSecond;
        isAttackUnit = false;
        isShowAttackCircle = false;
        // The method is named as a string, so renaming SearchTarget breaks this repeat. It runs
        // every 0.1 s after a 0.5 s delay.
        InvokeRepeating("SearchTarget", 0.5f, 0.1f);
    }

    public virtual void SetHeroProperties(int unitHitPoints, List<Tile> targetPos, TileObject targetTile) {
    }

    // the attacking troop that brought the defenders out, chased first
    public override void SetOpponent(SoldierBaseObject opponent) {
        opponentUnit = opponent;
    }

    /// <summary>
    /// Look for an attacking troop in range; go for it, or fight it at once when it is close enough
    /// </summary>
    public virtual void SearchTarget() {
        // No new search while busy with an opponent, while a path search runs, after StopAction,
        // or when dead.
        if (isAttackUnit || isSearching || isActionStopped || IsDie()) {
            return;
        }
        // A given opponent is kept while it lives. Only otherwise is the nearest one within
        // searchRadius looked up.
        if (opponentUnit == null || opponentUnit.IsDie()) {
            opponentUnit = unitManager.SearchSoldier(thisTransform.position, 0, searchRadius, attackTarget, IsShootingUnitTryToAttack());
        }
        if (opponentUnit == null || opponentUnit.IsDie()) {
            opponentUnit = null;
            return;
        }
        // Set before the calls below, because ReachDestination goes idle when isAttackUnit is
        // false.
        isAttackUnit = true;
        opponentPreviousPos = opponentUnit.GetCurrentPos();
        UpdateMoveDirection(opponentPreviousPos);
        if (Utils.VectorDistance(thisTransform.position, opponentPreviousPos) <= attackDistance) {
            // The opponent is already in reach, so any old path is dropped and no stale step is
            // walked after the fight starts.
            pathCount = 0;
            movePath.Clear();
            wallPath.Clear();
            ReachDestination();
        } else {
            ResearchTarget();
        }
    }

    /// <summary>
    /// The opponent is dead or gone: stand and wait for the next search
    /// </summary>
    public virtual void KillEnemyEvent() {
        isAttackUnit = false;
        opponentUnit = null;
        SetState(State.IDLE, spriteDirection);
        UnitUpdateIdle();
    }

    public override void SearchPath() {
        if (pathFinder == null) {
            pathFinder = Director.Instance.CurrentScreen.GetFinder();
        }
        pathFinder.GetPath(thisTransform.position - snapOffset, this, preferredTarget, false);
    }

    // the path always leads to the opponent's tile
    public override bool IsIdenticalSearch() {
        return true;
    }

    public override TileNode GetTargetTile(Floor floor, int offsetX, int offsetY) {
        if (opponentUnit == null || opponentUnit.IsDie()) {
            KillEnemyEvent();
            return null;
        }
        // Also the reference point for GetNewPosEvent, which measures drift from where the path
        // was aimed.
        pointPos = opponentUnit.GetCurrentPos();
        opponentPreviousPos = pointPos;
        tmpTile = floor.WorldToTile(pointPos.x, pointPos.z);
        return new TileNode(tmpTile.xPos - offsetX, tmpTile.yPos - offsetY, 0, -1, 1);
    }

    public override void SetTarget(TileObject tileObject) {
        if (IsDie()) {
            return;
        }
        // An empty path ends the chase, so the next search may pick again.
        pathCount = movePath.Count;
        if (pathCount > 0) {
            isGetPos = false;
            isJumping = false;
            SetState(State.RUN, spriteDirection);
            UnitMoveEvent(false, opponentUnit == null ? -1 : opponentUnit.GetUnitEventId());
        } else {
            isAttackUnit = false;
        }
    }

    // check the opponent at each point of the path
    public override bool GetNewPosEvent() {
        if (!isAttackUnit) {
            return false;
        }
        if (opponentUnit == null || opponentUnit.IsDie()) {
            KillEnemyEvent();
            return true;
        }
        tmpVector3 = opponentUnit.GetCurrentPos();
        if (Utils.VectorDistance(thisTransform.position, tmpVector3) <= attackDistance) {
            ReachDestination();
            return true;
        }
        // Re-path once the opponent has moved more than attackDistance from the path's goal. For
        // example, attackDistance 30 and a move of 40 gives a new path.
        if (Utils.VectorDistance(opponentPreviousPos, tmpVector3) > attackDistance) {
            ResearchTarget();
            return true;
        }
        return false;
    }

    public override void ReachDestination() {
        if (IsDie()) {
            return;
        }
        isReachDestination = true;
        // Drops any wait queued by the cooldown branch below, so only one retry is ever pending.
        CancelInvoke("ReachDestination");
        if (!IsFlyUnit()) {
            UnitUpdateMoveEvent(false, opponentUnit == null ? -1 : opponentUnit.GetUnitEventId());
        }
        if (!isAttackUnit || opponentUnit == null || opponentUnit.IsDie()) {
            KillEnemyEvent();
            return;
        }
        preSearchPos = thisTransform.position - snapOffset;
        tmpVector3 = opponentUnit.GetCurrentPos();
        // A 36-unit margin lets the opponent step slightly out of reach without a new path.
        if (Utils.VectorDistance(thisTransform.position, tmpVector3) > attackDistance + 36f) {
            ResearchTarget();
        } else if (Time.time < lastAttackTime) {
            SetState(State.IDLE, spriteDirection);
            // Retries 0.1 s after the cooldown ends. For example, lastAttackTime 5.0 at time 4.7
            // waits 0.4 s.
            Invoke("ReachDestination", (lastAttackTime - Time.time) + 0.1f);
        } else {
            lastAttackTime = Time.time + animationDelay;
            lastHitTime = Time.time + animationHitTime;
            opponentPreviousPos = tmpVector3;
            UpdateMoveDirection(tmpVector3);
            if (!IsFlyUnit()) {
                UnitAttackEvent(true, opponentUnit.GetTargetUnitPos());
            }
            SetState(State.ATTACK, spriteDirection);
        }
    }

    public override void SetState(State newState, DortefenCharacter.Substate substate = DortefenCharacter.Substate.CENTER) {
        // Spawned units never run or attack. Other states still pass.
        if (isSpawnUnit && (newState == State.ATTACK || newState == State.RUN)) {
            return;
        }
        // The attack is aimed before the base state change shows it.
        if (newState == State.ATTACK && opponentUnit != null) {
            characterControl.AttackPrepare(opponentUnit.GetTargetUnitPos(), GetHitDamage(), opponentUnit, null, false);
            PlaySound(GetAttackString());
        }
        base.SetState(newState, substate);
    }

    public override void AttackObject() {
        if (!isAttackUnit || opponentUnit == null || opponentUnit.IsDie()) {
            if (!IsFlyUnit()) {
                UnitAttackEvent(false, Vector3.zero);
            }
            KillEnemyEvent();
            return;
        }

        tmpVector3 = opponentUnit.GetCurrentPos();
        // A new path is searched only when the opponent both moved and is out of reach. A still
        // opponent at the edge is still hit.
        if (tmpVector3 != opponentPreviousPos && Utils.VectorDistance(thisTransform.position, tmpVector3) > attackDistance) {
            if (!IsFlyUnit()) {
                UnitAttackEvent(false, Vector3.zero);
            }
            ResearchTarget();
            return;
        }
        // Re-aims after a move of half a floor height or more. Smaller moves keep the old facing.
        if (Utils.VectorDistance(opponentPreviousPos, tmpVector3) >= FightScreen.FLOOR_HEIGHT / 2) {
            opponentPreviousPos = tmpVector3;
            UpdateMoveDirection(opponentPreviousPos);
            characterControl.AttackPrepare(opponentUnit.GetTargetUnitPos(), GetHitDamage(), opponentUnit, null, true);
            UnitUpdateFaceLook(false, opponentUnit.GetTargetUnitPos(), -1);
        }

        if (Time.time > lastAttackTime) {
            lastAttackTime = Time.time + attackSpeed;
            lastHitTime = Time.time + animationHitTime;
            if (!IsShootingUnit()) {
                characterControl.RepeatAttackAnimation();
            }
            PlaySound(GetAttackString());
            StartCoroutine(AttackEffect(0f));
        }

        if (Time.time > lastHitTime) {
            // Set before the early return below, so shooters and paladins don't pass this check on
            // every frame.
            lastHitTime = Time.time + animationHitTime + attackSpeed;
            // a shooter's bullet deals its damage
            if (IsShootingUnit() || unitType == (int)SoldierType.PALADIN) {
                return;
            }
            // Heroes hit through GetHitByKing instead of GetHit.
            if (unitType == (int)SoldierType.HERO) {
                opponentUnit.GetHitByKing(GetHitDamage());
            } else {
                opponentUnit.GetHit(GetHitDamage());
            }
            if (damageType == (int)SoldierReference.DamageType.SPLASH) {
                // The splash radius is rounded up, so 1.2 becomes 2.
                unitManager.AreaDamage(GetHitDamage(), thisTransform.position, (int)Mathf.Ceil(damageRadius), opponentUnit.GetUnitGroup(), opponentUnit, false);
                if (unitType == (int)SoldierReference.UnitType.WALL_BREAKER) {
                    // The wall breaker takes its full hit points as damage, so it dies right after
                    // its blast.
                    getHitType = (int)UnitBaseObject.unitHitType.HIT_SELF_BY_GERBIL;
                    isJumpOff = true;
                    GetHit(hitPoints);
                }
            }
        }
    }

    // the battle is over: no more searching
    public override void StopAction() {
        // The flag also stops SearchTarget if it runs once more.
        isActionStopped = true;
        CancelInvoke();
        base.StopAction();
    }

    public override bool IsDefendUnit() {
        return true;
    }

    public override bool IsLoadPath() {
        return false;
    }
}
