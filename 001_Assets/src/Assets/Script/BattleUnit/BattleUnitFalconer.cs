#region Using Statements
using UnityEngine;
using System.Collections.Generic;
#endregion

/*
 * Description : Player unit - Falconer
 */
public class BattleUnitFalconer : BattleUnit
{
	private Transform falcon;
	private BattleReplay battleReplay;
	private bool isKeepFalconData;
	private bool isAttackModeOn;
	private int unitIndex = -1;
	
	/* Set battle replay data manager. */
    public override void SetManager(BattleReplay replay, int uIndex)
    {
		battleReplay = replay;
		unitIndex = uIndex;
	}
	
	/* Substart - plays the release animation, then releases the falcon and goes to sleep */
	public override void Substart()
	{
		isAttackModeOn = false;
		isKeepFalconData = false;

		SetState(State.ATTACK, spriteDirection);
		Invoke("ReleaseFalcon", 0.4f/BattleReplay.playSpeed);
		Invoke("PlayIdleNoFalcon", 1.0f/BattleReplay.playSpeed);
	}
	
	private void ReleaseFalcon() {
		
		falcon = MyPoolManager.Spawn("Falcon", false, true);
		falcon.position = new Vector3(isFaceLeft ? thisTransform.position.x - 5.0f : thisTransform.position.x + 5.0f, thisTransform.position.y, thisTransform.position.z) ;
		falcon.parent = thisTransform.parent;
		
		DortefenCharacter character = falcon.GetComponent<DortefenCharacter>();
		character.Init(unitType, unitLevel);
		
		BattleUnit battleUnit = falcon.gameObject.AddComponent<BattleUnitFly>() as BattleUnit;
		battleUnit.SetInitialFace(this, spriteDirection, isFaceLeft);
		battleReplay.ManualAddSoldierToList(battleUnit, snapOffset, character, unitType, unitLevel, unitIndex, (int) spriteDirection);
		
		if (isKeepFalconData) {
			isKeepFalconData = false;
			battleUnit.StartMoveAction(actionTime, targetPos, isAttackModeOn, movePath, wallPath); // let the falcon go into the movement stored here
		}
	}
	
	/* Sleeping falconer without the falcon */
	private void PlayIdleNoFalcon() {
		
		SetState(State.SLEEP, spriteDirection);
	}
    
	/* The falconer does not move itself; the move data is stored and handed to the falcon when it is released */
	public override void StartMoveAction(float aTime, Vector3 objPos, bool isAttackMode, List<Vector3> mPath, List<Vector3> wPath) {
		
		isKeepFalconData = true;
		isAttackModeOn = isAttackMode;
		actionTime = aTime;
		targetPos = objPos;
		movePath.Clear();
		wallPath.Clear();
		movePath = mPath;
		wallPath = wPath;
		
	}
	
	public override bool IsFalconer() {
		return true;
	}
}
