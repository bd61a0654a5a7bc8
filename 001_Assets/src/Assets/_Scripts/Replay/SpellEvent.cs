/*
 * Records a spell cast for replay: one constructor stamps the current fight time, another rebuilds
 * an event from a saved JSON array, and Save writes it back under "e" as index, time, x, y, z,
 * duration.
 */
using UnityEngine;
using Boomlagoon.JSON;

public class SpellEventData {
	public int spellIndex;
	public float startTime;
	public int duration;
	public Vector3 addPos;
	
	public SpellEventData() {
	}
	
	public SpellEventData(int objIndex, Vector3 objPos, int sDuration) {
		spellIndex = objIndex;
		duration = sDuration;
		startTime = FightScreen.GetPassTime();
		addPos = objPos;
	}
	public SpellEventData(JSONArray tmpArray) {
		spellIndex = int.Parse(tmpArray[0].ToString());
		// New-format arrays hold time and position as-is, while older ones store them scaled by
		// 1000, so 2500 reads as 2.5.
		if (BattleEvent.isNewVersion){
			startTime = float.Parse(tmpArray[1].ToString());
			addPos = new Vector3(float.Parse(tmpArray[2].ToString()),float.Parse(tmpArray[3].ToString()),float.Parse(tmpArray[4].ToString()));
		}else{
			startTime = float.Parse(tmpArray[1].ToString())/1000;
			addPos = new Vector3(float.Parse(tmpArray[2].ToString())/1000,float.Parse(tmpArray[3].ToString())/1000,float.Parse(tmpArray[4].ToString())/1000);
		}
		// Arrays without a sixth element get the default duration of 10.
		if(tmpArray.Length > 5) {
			duration = int.Parse (tmpArray[5].ToString ());
		}else{
			duration = 10;
		}

	}
	
	public JSONObject Save() {
		JSONObject tmpJson = new JSONObject();
		JSONArray tmpArray = new JSONArray();
		tmpArray.Add((double)spellIndex);
		tmpArray.Add((int)startTime);
		tmpArray.Add((int)addPos.x);
		tmpArray.Add((int)addPos.y);
		tmpArray.Add((int)addPos.z);
		tmpArray.Add(duration);
		tmpJson.Add("e",tmpArray);
		return tmpJson;
	}
}
