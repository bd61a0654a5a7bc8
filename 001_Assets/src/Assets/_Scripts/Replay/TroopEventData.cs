// One recorded troop action of a battle (deploy, move, attack, hit, die...), saved with the battle and played back by BattleReplay.
using UnityEngine;
using System.Collections.Generic;
using Boomlagoon.JSON;

/// <summary>
/// Holds one troop event of a battle. Its fields are shared across actions and reused differently
/// by some of them. The (action, unitIndex) constructor stamps both times with the current clock.
/// Save writes a flat number array in a fixed order, with each path written as a count followed by
/// its points. The JSONArray constructor reads that same order back, so the two must change
/// together. For older data it divides positions and times by 1000.
/// </summary>
public class TroopEventData {
	// action: 0 deploy, 1 idle, 2 move, 3 start attack, 4 stop attack, 5 get hit, 6 turn face,
	// 7 die, 8 rage spell, 9 jump spell, 10 freeze spell, 11 defending hero at start, 12 hero ability
	public int action;
	public int unitIndex;
	public int soldierType;
	public int soldierLevel;
	public Vector3 startLocation;
	public Vector3 targetPos;
	/// <summary>
	/// -1 means the event has no target unit.
	/// </summary>
	public int targetUnitIndex = -1;
	public List<Vector3> movePath = new List<Vector3>();
	public List<Vector3> wallPath = new List<Vector3>();
	public Vector3 snapOffset;
	public int spriteDirection;
	public bool isAttackMode;
	public int getHitType;
	public float hitDamage;
	public float startTime;
	public float endTime;

	public TroopEventData() {
	}

	public TroopEventData(int aAction, int uIndex) {
		action = aAction;
		unitIndex = uIndex;
		startTime = FightScreen.GetPassTime();
		// The end time equals the start time until UpdateTroopEvent sets it when a move ends.
		endTime = startTime;
	}

	public TroopEventData(JSONArray tmpArray) {
		// Positions and times are divided by this scale; the action, indices, damage and counts
		// are not.
		float scale = BattleEvent.isNewVersion ? 1f : 1000f;
		int i = 0;
		action = (int)tmpArray[i++].Number;
		unitIndex = (int)tmpArray[i++].Number;
		soldierType = (int)tmpArray[i++].Number;
		soldierLevel = (int)tmpArray[i++].Number;
		startLocation = ReadVector(tmpArray, ref i, scale);
		targetPos = ReadVector(tmpArray, ref i, scale);
		targetUnitIndex = (int)tmpArray[i++].Number;
		snapOffset = ReadVector(tmpArray, ref i, scale);
		spriteDirection = (int)tmpArray[i++].Number;
		// The bool is saved as 1 or 0, and any nonzero value reads back as true.
		isAttackMode = tmpArray[i++].Number != 0;
		getHitType = (int)tmpArray[i++].Number;
		hitDamage = (float)tmpArray[i++].Number;
		startTime = (float)tmpArray[i++].Number / scale;
		endTime = (float)tmpArray[i++].Number / scale;
		// Each point takes 3 entries after its count, so a path of 2 points uses 7 entries.
		int count = (int)tmpArray[i++].Number;
		for (int k = 0; k < count; k++) {
			movePath.Add(ReadVector(tmpArray, ref i, scale));
		}
		count = (int)tmpArray[i++].Number;
		for (int k = 0; k < count; k++) {
			wallPath.Add(ReadVector(tmpArray, ref i, scale));
		}
	}

	static Vector3 ReadVector(JSONArray tmpArray, ref int i, float scale) {
		// Reads x, y and z from positions i to i+2, then moves i past them for the next field.
		Vector3 v = new Vector3((float)tmpArray[i].Number / scale, (float)tmpArray[i + 1].Number / scale, (float)tmpArray[i + 2].Number / scale);
		i += 3;
		return v;
	}

	static void AddVector(JSONArray tmpArray, Vector3 v) {
		tmpArray.Add(v.x);
		tmpArray.Add(v.y);
		tmpArray.Add(v.z);
	}

	public JSONObject Save() {
		JSONObject tmpJson = new JSONObject();
		JSONArray tmpArray = new JSONArray();
		tmpArray.Add(action);
		tmpArray.Add(unitIndex);
		tmpArray.Add(soldierType);
		tmpArray.Add(soldierLevel);
		AddVector(tmpArray, startLocation);
		AddVector(tmpArray, targetPos);
		tmpArray.Add(targetUnitIndex);
		AddVector(tmpArray, snapOffset);
		tmpArray.Add(spriteDirection);
		tmpArray.Add(isAttackMode ? 1 : 0);
		tmpArray.Add(getHitType);
		tmpArray.Add(hitDamage);
		tmpArray.Add(startTime);
		tmpArray.Add(endTime);
		tmpArray.Add(movePath.Count);
		for (int k = 0; k < movePath.Count; k++) {
			AddVector(tmpArray, movePath[k]);
		}
		tmpArray.Add(wallPath.Count);
		for (int k = 0; k < wallPath.Count; k++) {
			AddVector(tmpArray, wallPath[k]);
		}
		tmpJson.Add("e", tmpArray);
		return tmpJson;
	}
}
