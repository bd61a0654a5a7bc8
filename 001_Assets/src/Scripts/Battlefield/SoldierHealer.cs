/*
 * Flying healer that treats wounded allies instead of fighting, reusing opponentUnit as its heal
 * target. A timer started in Substart runs CheckForHeal, which asks the unit manager for a wounded
 * soldier and sends the healer there. MoveToObject flies toward that soldier, and AttackObject
 * heals it on an attackSpeed cooldown. isRealHealing keeps CheckForHeal from picking again until
 * the target no longer needs healing, dies, or the state becomes IDLE. SetState(IDLE) clears both
 * flags.
 */
using UnityEngine;

public class SoldierHealer : Soldier
{
    /// <summary>
    /// Set while healing a unit whose NeedHealer is true; while it is set, CheckForHeal does not
    /// choose a target.
    /// </summary>
    private bool isRealHealing = false;
    /// <summary>
    /// Target from the previous check, used to see whether the choice changed.
    /// </summary>
    private SoldierBaseObject previousUnit;

    #region implemented abstract members of SoldierBaseObject

    public override void Substart()
	{
        isAttackUnit = false;
        isRealHealing = false;
        SetState(State.IDLE, spriteDirection);
        // First check runs at once, then every 0.5 s.
        InvokeRepeating("CheckForHeal", 0f, 0.5f);
        healthBarPos = new Vector3(-13f, 0f, 70f);
        flyUnitZ = 60f;
    }

    public override void SearchPath()
    {
        //unit healer no need patrol
    }

    public override void ItemDestroy(int objectIndex, bool wallDestroy)
    {
        //unit healer not patrol like soldier
    }

    public void CheckForHeal()
    {
        if(!isRealHealing)
        {
            previousUnit = opponentUnit;
            // opponentUnit now holds whatever unit the manager returns, possibly null.
            opponentUnit = unitManager.GetWondedSoldier(this.gameObject, thisTransform.position, attackTarget, false);

            if(opponentUnit != null && !opponentUnit.IsDie())
            {
                // Orders are given again only when the healer is not following anyone, when the
                // target needs healing, or when the target changed. The same healthy target
                // already being followed is left alone.
                if(!isAttackUnit || opponentUnit.NeedHealer() || previousUnit != opponentUnit)
                {
                    isAttackUnit = true;
                    UnitMoveEvent(false, opponentUnit.GetUnitEventId());
                    if(opponentUnit.NeedHealer())
                    {
                        isRealHealing = true;
                        // Lets AttackObject heal on its first frame after this moment.
                        lastAttackTime = Time.time;
                    }
                    UpdateMoveDirection(opponentUnit.GetCurrentPos());
                    tmpVector3 = opponentUnit.GetCurrentPos();
                    // Out of range the healer runs; in range it calls ReachDestination, unless it
                    // is already in ATTACK.
                    if(Utils.VectorDistance(thisTransform.position, tmpVector3) > attackDistance)
                    {
                        UpdateMoveDirection(tmpVector3);
                        SetState(State.RUN, spriteDirection);
                    }
                    else if(state != State.ATTACK)
                    {
                        ReachDestination();
                    }
                }
            }
        }
    }

    //Healer going to ground unit to heal
    public override void MoveToObject()
    {
        // Target lost: drop both flags and go idle.
        if(opponentUnit == null || opponentUnit.IsDie())
        {
            isAttackUnit = false;
            isRealHealing = false;
            SetState(State.IDLE, spriteDirection);
            return;
        }

        if(isRealHealing && !opponentUnit.NeedHealer())
        {
            // Healing finished, so CheckForHeal may pick another unit.
            isRealHealing = false;
        }

        tmpVector3 = opponentUnit.GetCurrentPos();
        // Matching the target's height to the healer's keeps both the distance and the movement
        // horizontal.
        tmpVector3.y = thisTransform.position.y;
        if (Utils.VectorDistance(thisTransform.position, tmpVector3) < attackDistance)
        {
            ReachDestination();
        }
        else
        {
            dir = tmpVector3 - thisTransform.position;
            // The step is clamped to the remaining distance so the healer does not pass the
            // target.
            thisTransform.Translate(dir.normalized * Mathf.Min(dir.magnitude, moveSpeed * Time.deltaTime), Space.World);
            MoveShadow();
        }
    }

    public override void TargetDieBeforeReach()
    {
        isAttackUnit = false;
        isRealHealing = false;
    }

    public override void AttackObject()
    {
        if(opponentUnit == null || opponentUnit.IsDie())
        {
            // Restarts the check timer with a 1 s period, first call at once.
            CancelInvoke("CheckForHeal");
            InvokeRepeating("CheckForHeal", 0f, 1f);
            isAttackUnit = false;
            isRealHealing = false;
            return;
        }
        if(isRealHealing && !opponentUnit.NeedHealer())
        {
            // The target is healed, so the 1 s timer resumes picking while the healer keeps
            // treating this unit.
            CancelInvoke("CheckForHeal");
            InvokeRepeating("CheckForHeal", 0f, 1f);
            isRealHealing = false;
        }

        tmpVector3 = opponentUnit.GetCurrentPos();
        // Target moved out of range: chase it again instead of healing.
        if (Utils.VectorDistance(thisTransform.position, tmpVector3) > attackDistance)
        {
            UpdateMoveDirection(tmpVector3);
            SetState(State.RUN, spriteDirection);
            return;
        }

        // Aims again only after the target has moved at least half of FightScreen.FLOOR_HEIGHT
        // since the last aim, not on every frame.
        if (Utils.VectorDistance(opponentPreviousPos, tmpVector3) >= FightScreen.FLOOR_HEIGHT / 2)
        {
            opponentPreviousPos = tmpVector3;
            UpdateMoveDirection(opponentPreviousPos);
            characterControl.AttackPrepare(opponentUnit.GetTargetUnitPos(), GetHitDamage(), opponentUnit, null, true);
        }

        if (Time.time > lastAttackTime)
        {
            // The next heal is allowed attackSpeed seconds after this one.
            lastAttackTime = Time.time + attackSpeed;
            PlaySound(GetAttackString());
            // The hit damage value is used as the heal amount and is also reported to the unit
            // manager.
            opponentUnit.GetHeal(GetHitDamage(), false, false, false);
            unitManager.Healing(GetHitDamage(), tmpVector3, opponentUnit.gameObject);
            StartCoroutine(AttackEffect(0.5f));
        }
    }

    public override void SetState(State newState, DortefenCharacter.Substate substate = 0)
    {
        if (newState == State.ATTACK)
        {
            if (isAttackUnit)
            {
                // With no target the attack is prepared toward Vector3.zero.
                characterControl.AttackPrepare(opponentUnit == null ? Vector3.zero :  opponentUnit.GetTargetUnitPos(), GetHitDamage(), opponentUnit, null, false);
                // Unit type 15 starts no AttackEffect here.
                if(unitType != 15)
                {
                    StartCoroutine(AttackEffect(0f));
                }
            }
            else
            {
                characterControl.AttackPrepare(targetObj == null ? Vector3.zero : targetObj.GetCenterTilePos(), GetHitDamage(), null, targetObj, false);
                if(unitType != 15)
                {
                    StartCoroutine(AttackEffect(0f));
                }
            }
            PlaySound(GetAttackString());
        }

        // Once in VICTORY the state and animation stay fixed, though the attack setup above still
        // runs.
        if (state != State.VICTORY)
        {
            state = newState;
            characterControl.PlayAnimation(state, substate, isFaceLeft);
        }

        // Entering IDLE ends any heal in progress.
        if (newState == State.IDLE)
        {
            isRealHealing = false;
            isAttackUnit = false;
        }
    }

    public override void DieEvent()
    {
        // Stops the timer on death and releases the move event if one is held.
        CancelInvoke("CheckForHeal");
        if (currentEventId >= 0)
        {
            UnitUpdateMoveEvent(false, -1);
        }
    }

    public override bool IsFlyUnit()
    {
        return true;
    }

    public override bool IsShootingUnit()
    {
        return true;
    }

    #endregion
}
