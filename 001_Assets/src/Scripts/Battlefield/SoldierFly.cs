/*
 * Flying shooting soldier that sets its health-bar and fly-height values at start, then chases a
 * building or a defending unit in a straight line over the map, ignoring walls. SetTarget fixes
 * pointPos and switches to RUN, or starts a delayed search when nothing valid remains. Each
 * MoveToObject call first lets GetNewPosEvent check the opponent again. That check may stop the
 * move, start a new search or call ReachDestination. Otherwise the unit steps toward pointPos
 * until it is within attackDistance.
 */
using System;
using UnityEngine;

public class SoldierFly : SoldierShooting
{
    #region implemented abstract members of SoldierBaseObject

    public override void Substart()
    {
        base.Substart();
        // Keeps the stand distance at 1 or more, whatever the base start left in it.
        standDistance = Mathf.Max(standDistance, 1f);
        healthBarPos = new Vector3(-13f, 0f, 60f);
        // Unit types 5 and 10 replace the default health-bar height and also set flyUnitZ; every
        // other type keeps the values set above.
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
        // Lifts the unit to the fly height held in snapOffset.y.
        Utils.SetPositionY(thisTransform, snapOffset.y);
        testName = "Fly" + UnityEngine.Random.Range(0, 100);
    }

    public override void SetTarget(TileObject tileObject)
    {
        if(IsDie())
        {
            return;
        }

        this.targetObj = tileObject;

        // A target is accepted when the building still exists, or when a path is queued while a
        // unit is being chased; otherwise the search is retried later.
        if ( (this.targetObj != null && this.targetObj.IsExist() ) ||
            (this.movePath.Count > 0 && this.isAttackUnit) )
        {
            if (SearchDenfendUnit())
            {
                return;
            }
            // The aim point gets the same offset the unit flies at, so the distance test compares
            // points at the same height.
            pointPos = GetAttackEffectPos() + snapOffset;

            if (Utils.VectorDistance(thisTransform.position, pointPos) < this.attackDistance)
            {
                // Already in range: only the height is snapped back before running, and the state
                // still becomes RUN.
                Utils.SetPositionY(thisTransform, snapOffset.y);
            }

            this.SetState(State.RUN, this.spriteDirection);
            this.DisplayTargetCircle();
        }
        else
        {
            this.StartCoroutine(this.DelaySearch());
        }
    }

    #region ACTION: moving - transform

    public override void MoveToObject()
    {
        if(GetNewPosEvent())
        {
            return;
        }

        if(isAttackUnit && opponentUnit != null)
        {
            pointPos = opponentUnit.GetCurrentPos();
        }

        if(isAttackUnit && opponentUnit != null)
        {
            pointPos = opponentUnit.GetCurrentPos();
        }

        if (Utils.VectorDistance(thisTransform.position, pointPos) < this.attackDistance)
        {
            this.ReachDestination();
        }
        else
        {
            // Movement is kept horizontal, and each step is clamped to the remaining distance so
            // it never overshoots. For example, 3 units away at speed 100 with a 0.05 s frame
            // moves 3, not 5.
            dir = pointPos - thisTransform.position;
            dir.y = 0f;
            thisTransform.Translate(dir.normalized * Mathf.Min(dir.magnitude, moveSpeed * Time.deltaTime), Space.World);
            MoveShadow();
        }
    }

    //check opponent change
    public override bool GetNewPosEvent()
    {
        if (isAttackUnit)
        {
            //opponents is null or die
            if (opponentUnit == null || opponentUnit.IsDie())
            {
                // Returning true tells MoveToObject to skip moving this frame; the same holds for
                // every branch below.
                isAttackUnit = false;
                ResearchTarget();
                return true;
            }
            tmpVector3 = opponentUnit.GetCurrentPos();
            //check for new position
            if (Utils.VectorDistance(thisTransform.position, tmpVector3) <= attackDistance)
            {
                ReachDestination();
                return true;
            }

            //opponents going other way
            if (!opponentUnit.IsAttackingTarget(gameObject) && Utils.VectorDistance(opponentPreviousPos, tmpVector3) > attackDistance)
            {
                // Reached when the chased unit is not attacking this one and has moved more than
                // attackDistance from opponentPreviousPos.
                ResearchTarget();
                return true;
            }
        }
        //no opponents for a while
        else if (targetObj == null || !targetObj.IsExist())
        {
            ResearchTarget();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Flying units report no wall effect and a stand distance of 0.
    /// </summary>
    public override bool IsFlyUnit()
    {
        return true;
    }

    public override bool IsWallEffect()
    {
        return false;
    }

    public override int GetStandDistance()
    {
        return 0;
    }

    #endregion

    #endregion
}
