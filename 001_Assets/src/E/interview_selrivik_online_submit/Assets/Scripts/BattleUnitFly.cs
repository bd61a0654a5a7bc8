/*
 * Moves a flying battle unit straight toward a point on the ground plane, keeping its height, and
 * switches it to ATTACK state once it is within attackDistance of that point. When it is chasing
 * an opponent, pointPos is refreshed from the opponent each frame. The attack loop re-aims only
 * after the opponent has moved a set amount, and it fires on a cooldown. mySpeedBoost records how
 * much moveSpeed the rage effect added, so removing the effect can take back exactly that amount.
 */
using UnityEngine;

public class BattleUnitFly : BattleUnit
{
    /// <summary>
    /// Target position last used for aiming; ReachDestination seeds it and AttackObject compares
    /// against it to decide when to re-aim.
    /// </summary>
    private Vector3 opponentPreviousPos;

    /// <summary>
    /// Amount ApplyRageEffect added to moveSpeed; RemoveRageEffect subtracts this same amount, and
    /// zero means no boost is active.
    /// </summary>
    private int mySpeedBoost = 20;

    public override void Substart()
    {
        // Default health bar offset; unit types 5 and 10 replace it and also set their own
        // flyUnitZ.
        healthBarPos = new Vector3(-13f, 0, 60);
        switch (unitType)
        {
            case 5:
                healthBarPos = new Vector3(-13f, 0f, 53f);
                flyUnitZ = 53f;
                break;
            case 10:
                healthBarPos = new Vector3(-13f, 0f, 68f);
                flyUnitZ = 55f;
                break;
        }
        Utils.SetPositionY(thisTransform, snapOffset.y);
    }

    public override void MoveToObject()
    {
        if (isAttackUnit)
        {
            // A dead or missing opponent ends the chase and the unit goes idle, but the distance
            // check below still runs against the old pointPos.
            if (opponentUnit == null || opponentUnit.IsDie())
            {
                isAttackUnit = false;
                SetState(UnitBaseObject.State.IDLE, spriteDirection);
            }
            else
            {
                pointPos = opponentUnit.GetCurrentPos();
            }
        }
        // For a plain move, pointPos is a fixed destination; for a chase it is the opponent's
        // current position.
        if (Utils.VectorDistance(thisTransform.position, pointPos) <= attackDistance)
        {
            ReachDestination();
            return;
        }
        dir = pointPos - thisTransform.position;
        // Zeroing y keeps the flyer at its height, so it moves only in x and z.
        dir.y = 0f;
        // The step is clamped to the remaining distance so the unit never overshoots; e.g.
        // moveSpeed 40, playSpeed 2, deltaTime 0.02 gives a 1.6-unit step, or less if the
        // remaining distance is shorter.
        thisTransform.Translate(dir.normalized * Mathf.Min(dir.magnitude, moveSpeed * BattleReplay.playSpeed * Time.deltaTime));
        MoveShadow();
    }

    public override void AttackObject()
    {
        if (isAttackUnit)
        {
            if (opponentUnit != null && !opponentUnit.IsDie())
            {
                pointPos = opponentUnit.GetCurrentPos();
            }
            else
            {
                isAttackUnit = false;
                SetState(UnitBaseObject.State.IDLE, spriteDirection);
                return;
            }
            // Six units of slack beyond attackDistance keep a target near the edge of range from
            // flipping the unit between RUN and ATTACK every frame.
            if (Utils.VectorDistance(thisTransform.position, pointPos) > attackDistance + 6f)
            {
                SetState(UnitBaseObject.State.RUN, spriteDirection);
                return;
            }
            // Re-aims only when the opponent has moved at least half of FightScreen.FLOOR_HEIGHT
            // since the last aim.
            if (Utils.VectorDistance(opponentPreviousPos, pointPos) >= FightScreen.FLOOR_HEIGHT / 2)
            {
                opponentPreviousPos = pointPos;
                UpdateMoveDirection(opponentPreviousPos);
                characterControl.AttackPrepare(opponentUnit.GetTargetUnitPos());
            }
        }
        if (Time.time > lastAttackTime)
        {
            // Cooldown shrinks with replay speed but never drops below 0.1s; attackSpeed 1 at
            // playSpeed 4 gives 0.25s, at playSpeed 20 it gives 0.05, raised to 0.1.
            lastAttackTime = Time.time + Mathf.Max(0.1f, attackSpeed / BattleReplay.playSpeed);
            // Shooting units and type 7 skip the repeated attack animation, but still get the
            // sound and the delayed effect.
            if (!IsShootingUnit() && unitType != 7)
            {
                characterControl.RepeatAttackAnimation();
                characterControl.ReplayAttack();
            }
            PlaySound(GetAttackString());
            StartCoroutine(AttackEffect(0.5f));
        }
    }

    public override void ReachDestination()
    {
        base.transform.localPosition += arrivalOffset;
        if (isAttackUnit && opponentUnit != null && !opponentUnit.IsDie())
        {
            pointPos = opponentUnit.GetTargetUnitPos();
        }
        targetPos.x = pointPos.x;
        targetPos.z = pointPos.z;
        // Only x and z come from pointPos; y stays whatever targetPos already held.
        opponentPreviousPos = targetPos;
        UpdateMoveDirection(pointPos);
        // A plain move always ends in ATTACK; a chase ends in ATTACK only if the opponent is still
        // alive.
        if (!isAttackUnit || (opponentUnit != null && !opponentUnit.IsDie()))
        {
            SetState(UnitBaseObject.State.ATTACK, spriteDirection);
        }
        else
        {
            SetState(UnitBaseObject.State.IDLE, spriteDirection);
        }
    }

    public override void ApplyRageEffect(int speedBoost)
    {
        // The boost is at least 20; e.g. speedBoost 10 adds 20, speedBoost 35 adds 35.
        mySpeedBoost = Mathf.Max(20, speedBoost);
        moveSpeed += mySpeedBoost;
    }

    public override void RemoveRageEffect()
    {
        base.RemoveRageEffect();
        // The guard stops a second removal from subtracting the boost twice.
        if (mySpeedBoost > 0)
        {
            moveSpeed -= mySpeedBoost;
            mySpeedBoost = 0;
        }
    }

    public override bool IsFlyUnit()
    {
        return true;
    }

    public override bool IsWallEffect()
    {
        return false;
    }

    public override void ResetSpeedBoost()
    {
        // Clears the record without touching moveSpeed.
        mySpeedBoost = 0;
    }

    public override bool isSpeedBoost()
    {
        return mySpeedBoost > 0;
    }
}
