/*
 * Creates defending units during a battle and attaches a behaviour to each based on its unit type.
 * AddBatchUnit staggers spawns through coroutines that end in AddUnit, while AddSkeleton and
 * AddHero spawn at once. Each spawn takes a pooled object, initialises its character, adds a
 * behaviour component, assigns it a manager and hands it to AddSoldierToList. The field s always
 * holds the most recently built unit, and AddSkeleton returns it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DefendUnitManager : UnitManager {

    int soldierIndex;
    SoldierBaseObject s;

    /// <summary>
    /// Manage a list of units in a battle
    /// </summary>

    /// <summary>
    /// Add a list of unit which have same type at a time
    /// </summary>
    /// <param name="addPos">the position to add</param>
    public void AddBatchUnit(Vector3 addPos, int unitType, int unitLevel, int quantity, SoldierBaseObject opponent) {
        // Each unit gets its own coroutine with a 1-based index, so quantity 3 spawns units after
        // 0.3, 0.6 and 0.9 seconds rather than all in one frame.
        for(int i = 0; i < quantity; i++) {
            StartCoroutine(CastleClanUnit(addPos, unitType, unitLevel, opponent, (i+1)));
        }
    }

	IEnumerator CastleClanUnit(Vector3 addPos, int unitType, int unitLevel, SoldierBaseObject opponent, int index){

		yield return new WaitForSeconds(0.3f * index);	

		AddUnit(addPos, unitType, unitLevel, opponent);

	}

    /// <summary>
    /// Returns s straight after AddUnit has set it, so the result is the unit just created and has
    /// no opponent.
    /// </summary>
    public override SoldierBaseObject AddSkeleton(int unitType, int unitLevel, Vector3 spawnPos, int parentId) {
        AddUnit(spawnPos, unitType, unitLevel, null);
        return s;
    }

    /// <summary>
    /// Archievement: add a type of unit to the battle
    /// </summary>
    /// <param name="addPos"></param>
    public void AddUnit(Vector3 addPos, int unitType, int unitLevel, SoldierBaseObject opponent = null) {
        bool isFlying = false;
        // The unit type indexes SoldierReference.prefabNames, so it must lie within that array.
        combatUnit = MyPoolManager.Spawn(SoldierReference.prefabNames[unitType],false, true);
        dortefenCharacter = combatUnit.GetComponent<DortefenCharacter>();
        dortefenCharacter.Init(unitType, unitLevel);
        // Types without a case, such as 0, fall to the default and get a plain DefendUnit.
        switch(unitType) {
            case 4:
                s = combatUnit.gameObject.AddComponent<DefendUnitWallBreaker>();
                break;
            case 7:
                s = combatUnit.gameObject.AddComponent<DefendUnitHealer>();
                break;
            case 1:                                     //new DefendUnitShooting
            case 6:
                s = combatUnit.gameObject.AddComponent<DefendUnitShooting>();
                break;
            case 5:										//Fly
            case 8:
            case 10:
                s = combatUnit.gameObject.AddComponent<DefendUnitFLy>();
                isFlying = true;
                break;
            case 23: 									//Wizard
                s = combatUnit.gameObject.AddComponent<DefendSoldierWitch>();
                (s as DefendSoldierWitch).SetSoldierManager(this);
                break;
            default:
                s = combatUnit.gameObject.AddComponent<DefendUnit>();
                break;
        }
        // Only healers (type 7) report to this manager; every other unit reports to the current
        // screen's soldier manager.
        if(unitType == 7) {
            s.SetManager(this);
        } else {
            s.SetManager(Director.Instance.CurrentScreen.GetSoldierManager());
        }

        s.SetOpponent(opponent);			//tan cong cai gi
        AddSoldierToList(s, addPos, unitType, unitLevel, isFlying);
    }

    public void AddHero(Vector3 addPos, int unitType, int unitLevel, int unitHitPoints, TileObject tileObject) {
        combatUnit = MyPoolManager.Spawn(SoldierReference.prefabNames[unitType], false, true);
        dortefenCharacter = combatUnit.GetComponent<DortefenCharacter>();
        dortefenCharacter.Init(unitType, unitLevel);
        s = combatUnit.gameObject.AddComponent<DefendUnitHero>();
	      	(s as DefendUnitHero).SetHeroProperties(unitHitPoints,tileObject.GetRunTile(),tileObject);
        s.SetManager(Director.Instance.CurrentScreen.GetSoldierManager());
        AddSoldierToList(s,addPos,unitType, unitLevel,false);
    }

	/// <summary>
	/// Calls StartDefendHeroAtFirst on the first numSoldierInList entries of listSoldiers, in list
	/// order.
	/// </summary>
	public void RecordHero(){					//hero tan cong

		for(int i = 0; i < numSoldierInList; i++){
			listSoldiers[i].StartDefendHeroAtFirst();
		}
	}

}
