// The clan castle healer: it flies to the wounded defending troops and heals them and the troops next to them.
using UnityEngine;

/// <summary>
/// Doesn't call base.Substart, so SearchTarget is never scheduled; CheckForHeal drives the healer
/// instead.
/// </summary>
public class DefendUnitHealer : DefendUnit {

    /// <summary>
    /// While true, CheckForHeal keeps the current patient and looks for no other.
    /// </summary>
    private bool isRealHealing = false;
    private SoldierBaseObject previousUnit;

    public override void Substart() {
        isAttackUnit = false;
        isRealHealing = false;
        SetState(State.IDLE, spriteDirection);
        InvokeRepeating("CheckForHeal", 0f, 0.5f);
        healthBarPos = new Vector3(-13f, 0f, 70f);
        flyUnitZ = 60f;
    }

    // the healer looks for the wounded instead of enemies
    public override void SearchTarget() {
    }

    public override void SearchPath() {
        isSearching = false;
    }

    public void CheckForHeal() {
        if (isRealHealing || isActionStopped) {
            return;
        }
        // Kept to see whether the pick below changed.
        previousUnit = opponentUnit;
        opponentUnit = unitManager.GetWondedSoldier(gameObject, thisTransform.position, attackTarget, false);
        if (opponentUnit == null || opponentUnit.IsDie()) {
            return;
        }
        // Moves on when idle, when the pick needs healing, or when the pick changed. Otherwise it
        // keeps doing what it is doing.
        if (!isAttackUnit || opponentUnit.NeedHealer() || previousUnit != opponentUnit) {
            isAttackUnit = true;
            UnitMoveEvent(false, opponentUnit.GetUnitEventId());
            if (opponentUnit.NeedHealer()) {
                isRealHealing = true;
                // Lets the first heal come on the next attack frame.
                lastAttackTime = Time.time;
            }
            tmpVector3 = opponentUnit.GetCurrentPos();
            UpdateMoveDirection(tmpVector3);
            if (Utils.VectorDistance(thisTransform.position, tmpVector3) > attackDistance) {
                SetState(State.RUN, spriteDirection);
            } else if (state != State.ATTACK) {
                ReachDestination();
            }
        }
    }

    public override void KillEnemyEvent() {
        isAttackUnit = false;
        isRealHealing = false;
        SetState(State.IDLE, spriteDirection);
    }

    public override void MoveToObject() {
        if (opponentUnit == null || opponentUnit.IsDie()) {
            KillEnemyEvent();
            return;
        }
        if (isRealHealing && !opponentUnit.NeedHealer()) {
            isRealHealing = false;
        }
        tmpVector3 = opponentUnit.GetCurrentPos();
        // Matched to the healer's height, so distance and movement stay horizontal.
        tmpVector3.y = thisTransform.position.y;
        if (Utils.VectorDistance(thisTransform.position, tmpVector3) < attackDistance) {
            ReachDestination();
        } else {
            dir = tmpVector3 - thisTransform.position;
            thisTransform.Translate(dir.normalized * Mathf.Min(dir.magnitude, moveSpeed * Time.deltaTime), Space.World);
            MoveShadow();
        }
    }

    public override void AttackObject() {
        if (opponentUnit == null || opponentUnit.IsDie()) {
            KillEnemyEvent();
            return;
        }
        if (isRealHealing && !opponentUnit.NeedHealer()) {
            isRealHealing = false;
        }
        tmpVector3 = opponentUnit.GetCurrentPos();
        if (Utils.VectorDistance(thisTransform.position, tmpVector3) > attackDistance) {
            UpdateMoveDirection(tmpVector3);
            SetState(State.RUN, spriteDirection);
            return;
        }
        if (Utils.VectorDistance(opponentPreviousPos, tmpVector3) >= FightScreen.FLOOR_HEIGHT / 2) {
            opponentPreviousPos = tmpVector3;
            UpdateMoveDirection(opponentPreviousPos);
            characterControl.AttackPrepare(opponentUnit.GetTargetUnitPos(), GetHitDamage(), opponentUnit, null, true);
        }
        if (Time.time > lastAttackTime) {
            lastAttackTime = Time.time + attackSpeed;
            PlaySound(GetAttackString());
            opponentUnit.GetHeal(GetHitDamage(), false, false, false);
            // After the patient, the troops around its position are healed too.
            unitManager.Healing(GetHitDamage(), tmpVector3, opponentUnit.gameObject);
            StartCoroutine(AttackEffect(0.5f));
        }
    }

    public override void SetState(State newState, DortefenCharacter.Substate substate = DortefenCharacter.Substate.CENTER) {
        base.SetState(newState, substate);
        // Any return to idle clears both flags, so the next CheckForHeal starts fresh.
        if (newState == State.IDLE) {
            isRealHealing = false;
            isAttackUnit = false;
        }
    }

    /// <summary>
    /// No more heal checks after death, and an open move event is closed.
    /// </summary>
    public override void DieEvent() {
        CancelInvoke("CheckForHeal");
        if (currentEventId >= 0) {
            UnitUpdateMoveEvent(false, -1);
        }
    }

    public override bool IsFlyUnit() {
        return true;
    }

    public override bool IsShootingUnit() {
        return true;
    }
}
