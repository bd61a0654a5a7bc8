// One recorded building action of a battle (start/stop attack, hit or freeze, shown), saved with the battle and played back by BattleReplay.
using UnityEngine;
using Boomlagoon.JSON;

public class BuildingEventData {
	// actionType: 0 start attack, 1 stop attack, 2 get hit, 3 show (hidden building or trap appears)
	public int objectIndex;
	public int actionType;
	public int unitIndex = -1;		// the target unit, or the duration of a freeze for a hit
	public Vector3 targetPos;
	public int getHitType;
	public float hitDamage;
	public float startTime;

	public BuildingEventData() {
	}

	public BuildingEventData(int oIndex, int aType) {
		objectIndex = oIndex;
		actionType = aType;
		startTime = FightScreen.GetPassTime();
	}

	public BuildingEventData(JSONArray tmpArray) {
		float scale = BattleEvent.isNewVersion ? 1f : 1000f;
		objectIndex = (int)tmpArray[0].Number;
		actionType = (int)tmpArray[1].Number;
		unitIndex = (int)tmpArray[2].Number;
		targetPos = new Vector3((float)tmpArray[3].Number / scale, (float)tmpArray[4].Number / scale, (float)tmpArray[5].Number / scale);
		getHitType = (int)tmpArray[6].Number;
		hitDamage = (float)tmpArray[7].Number;
		startTime = (float)tmpArray[8].Number / scale;
	}

	public JSONObject Save() {
		JSONObject tmpJson = new JSONObject();
		JSONArray tmpArray = new JSONArray();
		tmpArray.Add(objectIndex);
		tmpArray.Add(actionType);
		tmpArray.Add(unitIndex);
		tmpArray.Add(targetPos.x);
		tmpArray.Add(targetPos.y);
		tmpArray.Add(targetPos.z);
		tmpArray.Add(getHitType);
		tmpArray.Add(hitDamage);
		tmpArray.Add(startTime);
		tmpJson.Add("e", tmpArray);
		return tmpJson;
	}
}
