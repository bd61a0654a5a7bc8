// A flying clan castle troop defending the village: it flies straight at the nearest attacking troop, over walls, and shoots it.
using UnityEngine;

public class DefendUnitFLy : DefendUnit {

    public override void Substart() {
        base.Substart();
        // standDistance is at least 1.
        standDistance = Mathf.Max(standDistance, 1f);
        healthBarPos = new Vector3(-13f, 0f, 60f);
        switch (unitType) {
            case (int)SoldierReference.UnitType.BALLOON:
                healthBarPos = new Vector3(-13f, 0f, 53f);
                flyUnitZ = 53f;
                break;
            case (int)SoldierReference.UnitType.MINION:
                healthBarPos = new Vector3(-13f, 0f, 68f);
                flyUnitZ = 55f;
                break;
        }
        Utils.SetPositionY(thisTransform, snapOffset.y);
    }

    // no path: fly at the opponent
    public override void SearchPath() {
        // No path search runs, so isSearching is cleared at once. Left set, SearchTarget's guard
        // would never pass.
        isSearching = false;
        if (opponentUnit == null || opponentUnit.IsDie()) {
            KillEnemyEvent();
            return;
        }
        opponentPreviousPos = opponentUnit.GetCurrentPos();
        pointPos = opponentPreviousPos;
        UpdateMoveDirection(pointPos);
        SetState(State.RUN, spriteDirection);
        UnitMoveEvent(false, opponentUnit.GetUnitEventId());
    }

    public override void MoveToObject() {
        // GetNewPosEvent may already reach the opponent, re-path or go idle. In that case this
        // frame moves nothing.
        if (GetNewPosEvent()) {
            return;
        }
        // Catches a flyer that is no longer chasing; GetNewPosEvent returns false for it.
        if (!isAttackUnit || opponentUnit == null) {
            KillEnemyEvent();
            return;
        }
        pointPos = opponentUnit.GetCurrentPos();
        if (Utils.VectorDistance(thisTransform.position, pointPos) < attackDistance) {
            ReachDestination();
        } else {
            dir = pointPos - thisTransform.position;
            // A flat direction keeps the flight height. The step is capped at the distance left,
            // so it never overshoots: with 3 left and a step of 5 it moves 3.
            dir.y = 0f;
            thisTransform.Translate(dir.normalized * Mathf.Min(dir.magnitude, moveSpeed * Time.deltaTime), Space.World);
            MoveShadow();
        }
    }

    public override bool IsFlyUnit() {
        return true;
    }

    public override bool IsShootingUnit() {
        return true;
    }
}
