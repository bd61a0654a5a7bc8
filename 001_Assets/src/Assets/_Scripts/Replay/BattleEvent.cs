// Records a battle as it runs (troop, building and spell events with their times) for the replay, and keeps the battle clock.
using UnityEngine;
using System.Collections.Generic;
using Boomlagoon.JSON;
using Sfs2X.Util;

/// <summary>
/// Records a battle for its replay and keeps the battle clock. While recording (not stopped and not
/// a replay), each troop, building and spell call appends an event stamped with
/// FightScreen.GetPassTime() to one of three static lists. Troop events are keyed by a unit index
/// that only StartTroopEvent and StartHeroUnitEvent hand out. StopBattle freezes the clock, and
/// Save turns the lists into JSON for the fight SAVE. LoadData clears everything, sets isNewVersion
/// before building any event (the event constructors read it), and leaves the recorder stopped so
/// the replay only reads. ClearData must run before each new battle because all state is static.
/// </summary>
public static class BattleEvent {
	public static List<TroopEventData> troopEvents = new List<TroopEventData>();
	public static List<BuildingEventData> buildingEvents = new List<BuildingEventData>();
	public static List<SpellEventData> spellEvents = new List<SpellEventData>();

	// true when the loaded data keeps seconds and positions as they are (older replays kept them in thousandths)
	public static bool isNewVersion = true;

	/// <summary>
	/// Holds the frozen battle length once StopBattle or LoadData has run; it is 0 after ClearData.
	/// </summary>
	private static float mBattleTime = 0f;
	private static bool isStopped = false;
	/// <summary>
	/// The next unit index to hand out; it restarts at 0 on each ClearData, so the first deployed
	/// unit of a battle gets 0.
	/// </summary>
	private static int numUnits = 0;

	// the length of the battle: the running clock while recording, the saved length once stopped or loaded
	public static float battleTime {
		// While recording, this is the live clock, so Save called before StopBattle writes the
		// time elapsed so far.
		get { return (isStopped || FightScreen.isReplay) ? mBattleTime : FightScreen.GetPassTime(); }
	}

	/// <summary>
	/// Every recording method checks this, so calls made during a replay or after StopBattle add
	/// nothing.
	/// </summary>
	static bool IsRecording() {
		return !isStopped && !FightScreen.isReplay;
	}

	/// <summary>
	/// New lists are created rather than cleared, so a list reference taken earlier keeps its old
	/// events.
	/// </summary>
	public static void ClearData() {
		troopEvents = new List<TroopEventData>();
		buildingEvents = new List<BuildingEventData>();
		spellEvents = new List<SpellEventData>();
		mBattleTime = 0f;
		isStopped = false;
		isNewVersion = true;
		numUnits = 0;
	}

	public static void StopBattle() {
		// A second call returns here, so the first stop time is kept.
		if (isStopped) {
			return;
		}
		mBattleTime = FightScreen.GetPassTime();
		isStopped = true;
	}

	// Troops

	public static void StartTroopEvent(int soldierType, int soldierLevel, int sDirection, bool isDefend, Vector3 addPos, Vector3 snapOffset, out int unitIndex) {
		// -1 means no unit. AddTroopEvent and AddEvent reject negative indices, so later events
		// for an unrecorded unit are dropped too.
		unitIndex = -1;
		if (!IsRecording()) {
			return;
		}
		// the clan castle drop is shown by the replay but takes no unit index
		if (soldierType != SoldierReference.RALLY_POINT_INDEX) {
			// Post-increment: with numUnits at 4, this unit gets 4 and the next gets 5.
			unitIndex = numUnits++;
		}
		TroopEventData e = new TroopEventData(0, unitIndex);
		e.soldierType = soldierType;
		e.soldierLevel = soldierLevel;
		e.spriteDirection = sDirection;
		// The deploy event stores the isDefend flag in isAttackMode.
		e.isAttackMode = isDefend;
		e.startLocation = addPos;
		e.snapOffset = snapOffset;
		troopEvents.Add(e);
	}

	public static void StartHeroUnitEvent(int soldierType, int soldierLevel, int sDirection, Vector3 targetPos, Vector3 snapOffset, out int unitIndex, Vector3 startPos, List<Vector3> movePath, List<Vector3> wallPath) {
		unitIndex = -1;
		if (!IsRecording()) {
			return;
		}
		// A hero always takes an index; there is no rally point exception as in StartTroopEvent.
		unitIndex = numUnits++;
		TroopEventData e = new TroopEventData(11, unitIndex);
		e.soldierType = soldierType;
		e.soldierLevel = soldierLevel;
		e.spriteDirection = sDirection;
		e.isAttackMode = true;
		e.targetPos = targetPos;
		e.snapOffset = snapOffset;
		e.startLocation = startPos;
		// Copies of the caller's paths, so later edits to those lists do not change the record.
		e.movePath = new List<Vector3>(movePath);
		e.wallPath = new List<Vector3>(wallPath);
		troopEvents.Add(e);
	}

	// a move along a path; returns the event's id for UpdateTroopEvent
	public static int AddTroopEvent(int unitIndex, int sDirection, Vector3 targetPos, int targetUnitIndex, bool isShowAttackCircle, List<Vector3> movePath, List<Vector3> wallPath) {
		if (!IsRecording() || unitIndex < 0) {
			return -1;
		}
		TroopEventData e = new TroopEventData(2, unitIndex);
		e.spriteDirection = sDirection;
		e.targetPos = targetPos;
		e.targetUnitIndex = targetUnitIndex;
		e.isAttackMode = isShowAttackCircle;
		e.movePath = new List<Vector3>(movePath);
		e.wallPath = new List<Vector3>(wallPath);
		troopEvents.Add(e);
		// The id is the list position of the event just added; it stays valid because the list
		// only grows until ClearData replaces it.
		return troopEvents.Count - 1;
	}

	// the move has ended with pathCount points still to go: keep the part walked and its end time
	public static void UpdateTroopEvent(int eventId, int pathCount) {
		if (!IsRecording() || eventId < 0 || eventId >= troopEvents.Count) {
			return;
		}
		TroopEventData e = troopEvents[eventId];
		e.endTime = FightScreen.GetPassTime();
		// Example: a movePath of 5 points with pathCount 2 gives walked 3, and RemoveRange(3, 2)
		// keeps the first 3 points. A pathCount of 0 keeps the whole path. A pathCount larger than
		// the path makes walked negative, and nothing is trimmed.
		int walked = e.movePath.Count - pathCount;
		if (pathCount > 0 && walked >= 0) {
			e.movePath.RemoveRange(walked, pathCount);
			// Wall points that are no longer on the kept path are dropped with it.
			e.wallPath.RemoveAll(p => !e.movePath.Contains(p));
		}
	}

	public static void UnitAttack(int unitIndex, bool isAttack, int sDirection, Vector3 targetPos) {
		// Action 3 starts an attack and 4 stops it.
		TroopEventData e = AddEvent(isAttack ? 3 : 4, unitIndex);
		if (e != null) {
			e.spriteDirection = sDirection;
			e.targetPos = targetPos;
		}
	}

	// damage is negative for a hit, positive for a heal
	public static void UnitGetHit(int unitIndex, float damage, int getHitType, Vector3 hitPos, bool isShowEffect = true) {
		// Action 5; isAttackMode carries whether the hit effect is shown.
		TroopEventData e = AddEvent(5, unitIndex);
		if (e != null) {
			e.hitDamage = damage;
			e.getHitType = getHitType;
			e.targetPos = hitPos;
			e.isAttackMode = isShowEffect;
		}
	}

	public static void UnitIdle(int unitIndex) {
		AddEvent(1, unitIndex);
	}

	public static void UnitTurnFace(int unitIndex, bool isAttackCircle, Vector3 lookAtPos, int targetUnitIndex) {
		TroopEventData e = AddEvent(6, unitIndex);
		if (e != null) {
			// the replay looks the target unit up only in attack mode
			e.isAttackMode = isAttackCircle && targetUnitIndex >= 0;
			e.targetPos = lookAtPos;
			e.targetUnitIndex = targetUnitIndex;
		}
	}

	public static void UnitDisapear(int unitIndex) {
		AddEvent(7, unitIndex);
	}

	public static void HeroAbility(int unitIndex, float skillTime, int speedBoost) {
		// Action 12 reuses fields: hitDamage holds the skill time and spriteDirection holds the
		// speed boost.
		TroopEventData e = AddEvent(12, unitIndex);
		if (e != null) {
			e.hitDamage = skillTime;
			e.spriteDirection = speedBoost;
		}
	}

	public static void UnitRageSpellEffect(int unitIndex, int speedBoost) {
		// Action 8 stores the speed boost in spriteDirection.
		TroopEventData e = AddEvent(8, unitIndex);
		if (e != null) {
			e.spriteDirection = speedBoost;
		}
	}

	public static void UnitJumpSpellEffect(int unitIndex) {
		AddEvent(9, unitIndex);
	}

	/// <summary>
	/// Shared by the Unit* methods. It returns null when not recording or when the unit has no
	/// index, which is why each caller checks for null before filling fields.
	/// </summary>
	static TroopEventData AddEvent(int action, int unitIndex) {
		if (!IsRecording() || unitIndex < 0) {
			return null;
		}
		TroopEventData e = new TroopEventData(action, unitIndex);
		troopEvents.Add(e);
		return e;
	}

	// Spells and buildings

	public static void SpellEvent(int spellIndex, Vector3 addPos, int duration) {
		if (!IsRecording()) {
			return;
		}
		spellEvents.Add(new SpellEventData(spellIndex, addPos, duration));
	}

	public static void BuildingAttack(int objectIndex, bool isAttack, Vector3 targetPos, int unitIndex = -1) {
		// Building action 0 starts an attack and 1 stops it.
		BuildingEventData e = AddBuildingEvent(objectIndex, isAttack ? 0 : 1);
		if (e != null) {
			e.targetPos = targetPos;
			e.unitIndex = unitIndex;
		}
	}

	// damage is positive for a hit and negative for a heal; duration is the time of a freeze (getHitType 3)
	public static void BuildingGetHit(int objectIndex, float damage, int getHitType, int duration = 0) {
		BuildingEventData e = AddBuildingEvent(objectIndex, 2);
		if (e != null) {
			e.hitDamage = damage;
			e.getHitType = getHitType;
			// For a hit, unitIndex carries the freeze duration instead of a unit.
			e.unitIndex = duration;
		}
	}

	public static void BuildingShow(int objectIndex) {
		AddBuildingEvent(objectIndex, 3);
	}

	/// <summary>
	/// Unlike troop events, there is no index check here; any objectIndex is recorded.
	/// </summary>
	static BuildingEventData AddBuildingEvent(int objectIndex, int actionType) {
		if (!IsRecording()) {
			return null;
		}
		BuildingEventData e = new BuildingEventData(objectIndex, actionType);
		buildingEvents.Add(e);
		return e;
	}

	// Saving and loading: what the fight SAVE sends as battleReplayByte

	public static string Save() {
		JSONObject tmpJson = new JSONObject();
		// Only the presence of "v" matters: LoadData tests ContainsKey and never reads the value.
		tmpJson.Add("v", 1);
		tmpJson.Add("time", battleTime);
		JSONArray tmpArray = new JSONArray();
		for (int i = 0; i < troopEvents.Count; i++) {
			tmpArray.Add(troopEvents[i].Save());
		}
		tmpJson.Add("troop", tmpArray);
		tmpArray = new JSONArray();
		for (int i = 0; i < buildingEvents.Count; i++) {
			tmpArray.Add(buildingEvents[i].Save());
		}
		tmpJson.Add("building", tmpArray);
		tmpArray = new JSONArray();
		for (int i = 0; i < spellEvents.Count; i++) {
			tmpArray.Add(spellEvents[i].Save());
		}
		tmpJson.Add("spell", tmpArray);
		return tmpJson.ToString();
	}

	public static void LoadData(byte[] bEventData) {
		// The bytes are turned into a string by Utils.FromByteArray, then parsed as JSON.
		LoadData(JSONObject.Parse(Utils.FromByteArray(new ByteArray(bEventData))));
	}

	public static void LoadData(JSONObject bEventData) {
		// Runs first, so null input leaves empty lists, a zero time, isNewVersion true and the
		// recorder not stopped.
		ClearData();
		if (bEventData == null) {
			return;
		}
		// This must be set before the loops below, because each event constructor divides by a
		// scale chosen from it.
		isNewVersion = bEventData.ContainsKey("v");
		// Example: an older save with time 95500 loads as 95.5 seconds; a newer one with 95.5
		// stays 95.5.
		mBattleTime = (float)bEventData.GetNumber("time") / (isNewVersion ? 1f : 1000f);
		// Once stopped, battleTime returns the loaded length and the recording methods ignore
		// calls.
		isStopped = true;
		JSONArray tmpArray = bEventData.GetArray("troop");
		if (tmpArray != null) {
			for (int i = 0; i < tmpArray.Length; i++) {
				// Each element is an object whose "e" array holds the event's fields in the order
				// its Save wrote them.
				troopEvents.Add(new TroopEventData(tmpArray[i].Obj.GetArray("e")));
			}
		}
		tmpArray = bEventData.GetArray("building");
		if (tmpArray != null) {
			for (int i = 0; i < tmpArray.Length; i++) {
				buildingEvents.Add(new BuildingEventData(tmpArray[i].Obj.GetArray("e")));
			}
		}
		tmpArray = bEventData.GetArray("spell");
		if (tmpArray != null) {
			for (int i = 0; i < tmpArray.Length; i++) {
				spellEvents.Add(new SpellEventData(tmpArray[i].Obj.GetArray("e")));
			}
		}
	}
}
