/*
 * Turns this soldier into a falcon launcher: SetTarget faces the target, reveals the unit the
 * first time, starts an event when none is set, then calls StartFalcon. StartFalcon plays the
 * attack animation and schedules two delayed steps: the falcon is spawned at 0.5 seconds and the
 * falconer sleeps at 1 second.
 */
using UnityEngine;

/// <summary>
/// This is the unit which create a Falcon soldier.	
/// </summary>
public class SoldierFalconer : SoldierBaseObject
{
    private Transform falcon;

    #region Method

    public void StartFalcon()
    {
        // unitType is changed before the delayed release so the falcon's Init and its list
        // registration both use the falcon type.
        unitType = (int)SoldierType.FALCON;
        SetState(State.ATTACK, spriteDirection);
        // Invoke finds these methods by name string, so renaming either method quietly stops the
        // calls.
        Invoke("ReleaseFalcon", 0.5f);
        Invoke("PlayIdleNoFalcon", 1.0f);
    }

    private void ReleaseFalcon()
    {
        falcon = MyPoolManager.Spawn("Falcon", false, true);       
        // The falcon appears 5 units ahead on its facing side; at x=10 facing left, it spawns at
        // x=5.
        falcon.position = new Vector3(isFaceLeft ? thisTransform.position.x - 5f : thisTransform.position.x + 5f, thisTransform.position.y, thisTransform.position.z);
        falcon.parent = thisTransform.parent;
        DortefenCharacter fDortefenCharacter = falcon.GetComponent<DortefenCharacter>();
        fDortefenCharacter.Init(unitType, unitLevel);
		SoldierBaseObject soldierObject = falcon.gameObject.AddComponent<SoldierFly>();
		soldierObject.SetInitialFace(spriteDirection, isFaceLeft, Director.Instance.CurrentScreen.GetDefendUnitManager() , this, unitEventId);
        unitManager.ManualAddSoldierToList(soldierObject, fDortefenCharacter, unitType, unitLevel, true);
    }

    private void PlayIdleNoFalcon()
    {
        SetState(State.SLEEP, spriteDirection);
    }

    public override void SearchPath()
    {
        pathFinder.GetPath(thisTransform.position - snapOffset, this, preferredTarget, true);
    }

    public override void SetTarget(TileObject tileObject)
    {
        targetObj = tileObject;
        if (targetObj != null && targetObj.IsExist())
        {
            UpdateMoveDirection(GetAttackEffectPos());
            UnitUpdateFaceLook(false, GetAttackEffectPos(), -1);

            if (isJustInit)
            {
                isJustInit = false;
                characterControl.Hide(false);
            }

        }

        // A negative unitEventId means no event is running yet.
        if (unitEventId < 0)
        {
            UnitStartEvent();
        }
        // This runs on every call, even when the target is null or gone.
        StartFalcon();

    }

    #endregion

    public override bool IsFlyUnit()
    {
        return true;
    }

    public override bool IsFalconer()
    {
        return true;
    }

    public override int GetStandDistance()
    {
        return 0;
    }

}
