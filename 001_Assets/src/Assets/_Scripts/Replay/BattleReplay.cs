/*
 * Replays a recorded battle by turning time-stamped troop, building and spell events into calls on
 * spawned units, map tile objects and spell effects. The owning FightScreen calls Init, then
 * StartReplay and SetMapObjects, then DoUpdate every frame. DoUpdate ticks the live units, waits
 * out a realtime buffer, and then fires each event the fight clock has reached, removing it from
 * its list. Troop events address units by their position in listBattleUnits, and building events
 * address tileObjects by index. Once all lists are empty and the screen reports the end time,
 * BattleEnd stops the units and explodes them one by one.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BattleReplay : MonoBehaviour {
	/// <summary>
	/// Loop index shared by all three event loops in DoUpdate; each loop resets it to zero.
	/// </summary>
	int iVar;
	Transform battleUnit; 
	Transform castleClan;
	Transform thisTransform;
	DortefenCharacter dortefenCharacter;
	FightScreen fightScreen;
	/// <summary>
	/// Units in spawn order; an event's unitIndex is a position here, so removing or reordering
	/// entries would send later events to the wrong unit.
	/// </summary>
	List<BattleUnit> listBattleUnits = new List<BattleUnit>();
	List<TroopEventData> troopEvents = new List<TroopEventData>();
	List<BuildingEventData> buildingEvents = new List<BuildingEventData>();
	public List<SpellEventData> spellEvents = new List<SpellEventData>();
	List<SpellEffect> spellEffects = new List<SpellEffect>();	public static bool isBattleEnd = false;
	
	List<TileObject> tileObjects = new List<TileObject>();
	
	/// <summary>
	/// Number of units DoUpdate ticks, and the bound for a valid troop unitIndex; BattleEnd zeroes
	/// it so ticking stops.
	/// </summary>
	int numUnit;
	
	BattleUnit s;
	
	/// <summary>
	/// Default effect lifetime per spellIndex, in the same order as spellType.
	/// </summary>
	int[] spellTime = new int[5]{5,14,20,10,15};
	/// <summary>
	/// Stays false until realtime reaches startTime; until then DoUpdate fires no events.
	/// </summary>
	bool isBufferReady = false;
	
	float bufferTime = 3.0f;
	
	int numBuildings;
	
	float startTime = Time.realtimeSinceStartup + 10;
	EffectReference.Type[] spellType = new EffectReference.Type[5];
	
	/// <summary>
	/// Position in listBattleUnits of the next unit ExplodeUnit will blow up.
	/// </summary>
	int numExplode;
	float Freeze_Spell_OffsetTime = 2.0f;

	/// <summary>
	/// Holds the speed XORed with BuildingReference.random; the getter XORs again, so while that
	/// value is unchanged, setting 2 stores 2^r and reading gives back 2.
	/// </summary>
	private static int mPlaySpeed = 1;	
	public static int playSpeed{
		get{ return mPlaySpeed ^ BuildingReference.random;}
		set{ mPlaySpeed = value ^ BuildingReference.random;}
	}
	
	/// <summary>
	/// Shares BattleEvent's static lists by reference, so events removed here are removed there
	/// too, and fills spellType in spellIndex order.
	/// </summary>
	public void Init (FightScreen fScreen) {
		playSpeed = 1;
		numUnit = 0;
		thisTransform = transform;
		fightScreen = fScreen;
		troopEvents = BattleEvent.troopEvents;
		buildingEvents = BattleEvent.buildingEvents;
		spellEvents = BattleEvent.spellEvents;
		
		spellType[0] = EffectReference.Type.AirSupportBombCrateLands;
		spellType[1] = EffectReference.Type.AirSupportHealingCrateLands;
		spellType[2] = EffectReference.Type.AirSupportRageCrateLands;
		spellType[3] = EffectReference.Type.AirSupportJumpCrateLands;
		spellType[4] = EffectReference.Type.AirSupportFreeze;
		startTime = Time.realtimeSinceStartup + 10;
		isBufferReady = false;
		isBattleEnd = false;
		
	}
	
	/// <summary>
	/// Events begin bufferTime (3) seconds of realtime from now.
	/// </summary>
	public void StartReplay() {
		startTime = Time.realtimeSinceStartup + bufferTime;
		isBufferReady = false;
	}
	
	public void SetMapObjects() {
		tileObjects = ObjectManager.Instance.GetTileObjects;
		numBuildings = tileObjects.Count;
	}
	
	/// <summary>
	/// A rise in speed, e.g. 1 to 2, gives spd 0.5 and a unit factor of 2; any other value,
	/// including the same speed, gives spd 4 and factor 0.25. The comparison needs the old
	/// playSpeed, so the assignment comes after it.
	/// </summary>
	public void SetSpeed(int xSpeed) {
		float spd = 0;
		spd = (xSpeed > playSpeed) ? 0.5f : 4.0f;
		for (int i = 0; i < spellEffects.Count; i++) {
			spellEffects[i].AdjustTime(spd);
		}
		playSpeed = xSpeed;
		for (int i = 0; i < listBattleUnits.Count; i++) {
			listBattleUnits[i].SetPlaySpeed((spd > 1) ? 0.25f : 2f);
		}
		Director.Instance.currentScreen.PlayerFaster((spd > 1) ? 0.25f : 2f);
	}
	
	/// <summary>
	/// Type 13 spawns a Bunker building at addPos, kept only in castleClan and never added to
	/// listBattleUnits, so it takes no unitIndex and leaves s unchanged.
	/// </summary>
	public void AddUnit(Vector3 unitOffset, int unitType, int unitLevel, Vector3 addPos, int sDirection, bool isDefend, Vector3 jumpPos) {
		bool isHero = false;
		if(unitType != 13)
		{
			battleUnit = MyPoolManager.Spawn(SoldierReference.prefabNames[unitType],false,true);
			dortefenCharacter = battleUnit.GetComponent<DortefenCharacter>() as DortefenCharacter;
			dortefenCharacter.Init(unitType,unitLevel);
		}
	
		switch(unitType) {
			case 4:
				s = battleUnit.gameObject.AddComponent<BattleUnitWallBreaker>();
				break;
			
			case 1:
			case 6:
			case 15:
				s = battleUnit.gameObject.AddComponent<BattleUnitShooting>();
				break;
			case 5:
			case 7:
			case 8:
			case 10:
				s = battleUnit.gameObject.AddComponent<BattleUnitFly>();
				isHero = true;
				break;
			case 13:
				castleClan = MyPoolManager.Spawn("Bunker", false, true);
				Utils.SetLayerRecursively(castleClan.gameObject,"Default");
				BuildingPrefab r = castleClan.GetComponent<BuildingPrefab>() as BuildingPrefab;
				r.Init("Bunker");
				r.SetLevel(10, false, TileObject.Type.NULL, false, false);
				r.HideAllShadow();
				break;
			default:
				s = battleUnit.gameObject.AddComponent<BattleUnit>();
				break;
		}
		
		// Type 15 gets both the shooting behaviour and a SoldierHero component.
		if(unitType == 14 || unitType == 15)
		{
			SoldierHero sH = battleUnit.gameObject.AddComponent<SoldierHero>();
			sH.SetManagerForReplay(s, dortefenCharacter);
		}
		// Appending here makes each unit's list position equal to the number of units spawned
		// before it.
		if(unitType != 13)
		{
			battleUnit.position = addPos;
			s.PlaySound("Deploy");
			s.Init(unitOffset, unitType, unitLevel, dortefenCharacter, sDirection, isDefend);
			battleUnit.parent = thisTransform;
			listBattleUnits.Add(s);
			numUnit++;
		}
		else
		{
			castleClan.position = addPos;
		}
	}
	
	/// <summary>
	/// Replaces an existing entry, so unitIndex must already lie inside the list.
	/// </summary>
	public void ManualAddSoldierToList(BattleUnit s, Vector3 unitOffset, DortefenCharacter characterControl, int unitType, int unitLevel, int unitIndex, int sDirection)
	{
		s.Init(unitOffset, unitType, unitLevel, characterControl, sDirection, false);
		listBattleUnits[unitIndex] = s;
	}
	
	/// <summary>
	/// Reaches every spawned unit, even after BattleEnd has zeroed numUnit.
	/// </summary>
	public void Destroy() {
		for (int i = 0; i < listBattleUnits.Count; i++) {
			listBattleUnits[i].EndScene();
		}
	}
	
	/// <summary>
	/// Spawns each action 11 event at once as a defender; the event's unitIndex must match the slot
	/// AddUnit just filled, and i-- keeps the next entry from being skipped.
	/// </summary>
	public void ShowHeroFirst() {
		for(int i=0; i<troopEvents.Count; i++) {
			if(troopEvents[i].action == 11) {
				AddUnit(troopEvents[i].snapOffset, troopEvents[i].soldierType, troopEvents[i].soldierLevel, troopEvents[i].startLocation, troopEvents[i].spriteDirection, true, Vector3.zero);
				listBattleUnits[troopEvents[i].unitIndex].StartFirstMove(troopEvents[i].targetPos, troopEvents[i].movePath, troopEvents[i].wallPath);
				troopEvents.RemoveAt(i);
				i--;
			}
		}
	}
	
	/// <summary>
	/// Units tick before the buffer check, so they keep animating while events are held back.
	/// </summary>
	public void DoUpdate() {
		for (iVar = 0; iVar < numUnit; iVar++) {
			listBattleUnits[iVar].DoUpdate();
		}
		if(!isBufferReady) {
			// Once the buffer runs out, the screen is reset and this call returns, so events start
			// firing on the next call.
			if(Time.realtimeSinceStartup >= startTime) {
				isBufferReady = true;
				(Director.Instance.currentScreen as FightScreen).ResetForReplay();
			}
			return;
		}
		
		for (iVar = 0; iVar < troopEvents.Count; iVar++) {
			// Fires once the start time is less than 0.02 ahead of the clock, so late events fire
			// at once; startTime 5.01 fires at 5.0 elapsed.
			if(troopEvents[iVar].startTime - FightScreen.GetPassTime() < 0.02) {
				if(troopEvents[iVar].action != 0) {
					// A non-spawn event naming no spawned unit is dropped, and DoUpdate returns,
					// leaving building and spell events for the next call.
					if(troopEvents[iVar].unitIndex >= numUnit || troopEvents[iVar].unitIndex < 0) {
						troopEvents.RemoveAt(iVar);
						iVar--;
						return;
					}
				}
				// Any action not matched below counts as a move: flying units head for a target
				// unit, others follow movePath and wallPath.
				if(troopEvents[iVar].action == 0) {
					AddUnit(troopEvents[iVar].snapOffset, troopEvents[iVar].soldierType, troopEvents[iVar].soldierLevel, troopEvents[iVar].startLocation, troopEvents[iVar].spriteDirection, troopEvents[iVar].isAttackMode, troopEvents[iVar].targetPos);
				} else if(troopEvents[iVar].action == 5) {
					if(troopEvents[iVar].getHitType == 4) {
						listBattleUnits[troopEvents[iVar].unitIndex].SetQuicksandPos(troopEvents[iVar].targetPos);
					}
					listBattleUnits[troopEvents[iVar].unitIndex].GetHit(troopEvents[iVar].hitDamage, troopEvents[iVar].getHitType, troopEvents[iVar].isAttackMode);
				}  else if(troopEvents[iVar].action == 7) { 
					listBattleUnits[troopEvents[iVar].unitIndex].UnitDieManually();
				} else if(troopEvents[iVar].action == 1) {
					listBattleUnits[troopEvents[iVar].unitIndex].StartIdle();
				} else if(troopEvents[iVar].action == 6) {
					if(troopEvents[iVar].isAttackMode == true) {
						listBattleUnits[troopEvents[iVar].unitIndex].UpdateUnitFace(troopEvents[iVar].targetPos, listBattleUnits[troopEvents[iVar].targetUnitIndex], troopEvents[iVar].isAttackMode);
					} else {
						listBattleUnits[troopEvents[iVar].unitIndex].UpdateUnitFace(troopEvents[iVar].targetPos, null, troopEvents[iVar].isAttackMode);
					}
				} else if(troopEvents[iVar].action == 8) {
					listBattleUnits[troopEvents[iVar].unitIndex].UpdateUnitRageSpell(troopEvents[iVar].spriteDirection);
				} else if(troopEvents[iVar].action == 9) {
					listBattleUnits[troopEvents[iVar].unitIndex].UpdateUnitJumpSpell();
				} else if(troopEvents[iVar].action == 10) {
					listBattleUnits[troopEvents[iVar].unitIndex].UpdateUnitFreezeSpell(troopEvents[iVar].hitDamage);
				} else if(troopEvents[iVar].action == 3) {
					listBattleUnits[troopEvents[iVar].unitIndex].StartUnitAttack(troopEvents[iVar].spriteDirection, troopEvents[iVar].targetPos);
				} else if(troopEvents[iVar].action == 4) {
					listBattleUnits[troopEvents[iVar].unitIndex].StopUnitAttack(troopEvents[iVar].spriteDirection);
				} else if(troopEvents[iVar].action == 12) {
					listBattleUnits[troopEvents[iVar].unitIndex].StartHeroAbility(troopEvents[iVar].hitDamage,troopEvents[iVar].spriteDirection);
				}
				else if(listBattleUnits[troopEvents[iVar].unitIndex].IsFlyUnit())
				{
					// A negative targetUnitIndex clears the flying unit's opponent.
					if(troopEvents[iVar].targetUnitIndex >= 0)
						listBattleUnits[troopEvents[iVar].unitIndex].SetOpponentUnit(listBattleUnits[troopEvents[iVar].targetUnitIndex]);
					else
						listBattleUnits[troopEvents[iVar].unitIndex].SetOpponentUnit(null);
					listBattleUnits[troopEvents[iVar].unitIndex].StartMoveAndAttackUnit(troopEvents[iVar].targetPos, troopEvents[iVar].isAttackMode);
				}else {
					// Duration is endTime minus startTime, e.g. 1.5 for an event from 2.0 to 3.5.
					listBattleUnits[troopEvents[iVar].unitIndex].StartMoveAction(troopEvents[iVar].endTime - troopEvents[iVar].startTime,
					troopEvents[iVar].targetPos,
					troopEvents[iVar].isAttackMode,
					troopEvents[iVar].movePath, 
					troopEvents[iVar].wallPath);	
				}
				troopEvents.RemoveAt(iVar);
				iVar--;
			}
		}
		for (iVar = 0; iVar < buildingEvents.Count; iVar++) {
			if(buildingEvents[iVar].startTime - FightScreen.GetPassTime() < 0.02) {
				// Discards indices at or past numBuildings, and negative ones except on a stop,
				// then returns for this frame. A trap past numBuildings but still inside
				// tileObjects first attacks targetPos with no unit.
				if(buildingEvents[iVar].objectIndex >= numBuildings || (buildingEvents[iVar].objectIndex < 0 && buildingEvents[iVar].actionType != 1)) {
					if(buildingEvents[iVar].objectIndex >= 0 && buildingEvents[iVar].objectIndex < tileObjects.Count && tileObjects[buildingEvents[iVar].objectIndex] != null && tileObjects[buildingEvents[iVar].objectIndex].IsTrap()) {
						tileObjects[buildingEvents[iVar].objectIndex].StartAttackReplay(buildingEvents[iVar].targetPos, null);
					}
					buildingEvents.RemoveAt(iVar);
					iVar--;
					return;
				}
				// Action 1 is skipped for a negative index, action 0 targets the unit only when
				// unitIndex is in range, and any other value needs a valid unitIndex.
				if(buildingEvents[iVar].actionType == 2) {
					tileObjects[buildingEvents[iVar].objectIndex].GetHitReplay(buildingEvents[iVar].hitDamage, buildingEvents[iVar].getHitType, buildingEvents[iVar].unitIndex);
				} else if(buildingEvents[iVar].actionType == 3) {
					tileObjects[buildingEvents[iVar].objectIndex].DisplayReplay();
				} else if(buildingEvents[iVar].actionType == 1) {
					if(buildingEvents[iVar].objectIndex >= 0)
						tileObjects[buildingEvents[iVar].objectIndex].StopAttackReplay();
				} else if(buildingEvents[iVar].actionType == 0) {
					
					if(buildingEvents[iVar].unitIndex >= 0 && buildingEvents[iVar].unitIndex < listBattleUnits.Count) {
						tileObjects[buildingEvents[iVar].objectIndex].StartAttackReplay(buildingEvents[iVar].targetPos, listBattleUnits[buildingEvents[iVar].unitIndex]);
					} else {
						tileObjects[buildingEvents[iVar].objectIndex].StartAttackReplay(buildingEvents[iVar].targetPos, null);
					}
				}
				else {
					tileObjects[buildingEvents[iVar].objectIndex].MoveToUnit(listBattleUnits[buildingEvents[iVar].unitIndex]);
				}
				buildingEvents.RemoveAt(iVar);
				iVar--;
			}
		}
		for (iVar = 0; iVar < spellEvents.Count; iVar++) {
			if(spellEvents[iVar].startTime - FightScreen.GetPassTime() < 0.02) {
				
				// battleUnit is reused to hold the spawned effect's transform.
				battleUnit = EffectManager.Instance.AddAndReturn(spellType[spellEvents[iVar].spellIndex],spellEvents[iVar].addPos);
				
				spellEffects.Add(battleUnit.gameObject.AddComponent<SpellEffect>());
				int idSpell = spellTime[spellEvents[iVar].spellIndex];
				
				// spellIndex 3 and 4 (the +16 values 19 and 20) use the recorded duration,
				// truncated to an int, instead of spellTime.
				if(spellEvents[iVar].spellIndex +16 == 19) {
					idSpell = (int)spellEvents[iVar].duration;
				}
				if(spellEvents[iVar].spellIndex +16 == 20) {
					idSpell = (int)spellEvents[iVar].duration;
				}
				// Integer division: 14 at speed 2 gives 7, and 5 at speed 2 gives 2.
				spellEffects[spellEffects.Count -1].Init(idSpell / playSpeed);
				
				// spellIndex 0 also shakes the camera after a delay.
				if(spellEvents[iVar].spellIndex +16 == 16) {
					StartCoroutine(ScreenShake());
				}
				
				AudioManager.Instance.PlaySound(SoldierReference.spellNames[spellEvents[iVar].spellIndex] + "_Deploy",1f);
				
				spellEvents.RemoveAt(iVar);
				iVar--;
			}
		}
		
		// Requires all three lists to be empty and the fight screen to report the end time.
		if(troopEvents.Count == 0 && buildingEvents.Count == 0 && spellEvents.Count == 0 && fightScreen.IsReplayEndTime()){
			BattleEnd();
		}
	}
	
	/// <summary>
	/// The delay uses the speed when the wait begins, e.g. 1.5 seconds at speed 2.
	/// </summary>
	IEnumerator ScreenShake() {
		
		yield return new WaitForSeconds(3.0f/playSpeed);
		(Director.Instance.currentScreen as FightScreen).gameCamera.Shake(0.5f, new Vector3(3.0f,3.0f,3.0f), ShakeType.Sine);
	}

	/// <summary>
	/// Drops pending troop and building events, stops each ticked unit and ends per-frame ticking.
	/// The battle is stopped only once the clock reaches BattleEvent.battleTime.
	/// </summary>
	public void BattleEnd() {
		isBattleEnd = true;
		troopEvents.Clear();
		buildingEvents.Clear();
		for (int i = 0; i < numUnit; i++) {
			listBattleUnits[i].StopAction();
		}
		numUnit = 0;
		numExplode  =0;
		// InvokeRepeating finds ExplodeUnit by its name, so renaming that method stops the
		// explosions.
		InvokeRepeating("ExplodeUnit",1.0f,0.3f);
		
		for (int i = 0; i < spellEffects.Count; i++) {
			spellEffects[i].BattleEnd();
		}		
		spellEffects.Clear();
		
		if (FightScreen.GetPassTime() >= BattleEvent.battleTime) {
			StartCoroutine(fightScreen.EventStopBattle(false, true));
		}
		
		if(castleClan != null)
		{
			Destroy(castleClan.gameObject);
			castleClan = null;
		}
	}
	
	/// <summary>
	/// Explodes one unit per call in list order and cancels the repeat once all are done.
	/// </summary>
	void ExplodeUnit() {
		
		if(numExplode < listBattleUnits.Count) {
			listBattleUnits[numExplode].Explode();
			numExplode ++;
		} else {
			CancelInvoke("ExplodeUnit");
		}
	}
}
