// Keeps the troops released in the current battle for the throttled RELEASE_TROOP request: counts by unit type, sent whole each time.
using System.Collections.Generic;
using Boomlagoon.JSON;

public static class ServerBattleRequest {
	private static SortedDictionary<int, int> releasedUnits = new SortedDictionary<int, int>();
	private static bool hasNewUnits = false;

	public static void Init() {
		releasedUnits.Clear();
		hasNewUnits = false;
	}

	public static void Add(int unitType) {
		int count;
		releasedUnits.TryGetValue(unitType, out count);
		releasedUnits[unitType] = count + 1;
		hasNewUnits = true;
	}

	// true when troops were released since the last send
	public static bool ShouldSend() {
		return hasNewUnits;
	}

	// every troop released in this battle, as {"unitType": count}
	public static JSONObject GetAll() {
		JSONObject units = new JSONObject();
		foreach (KeyValuePair<int, int> unit in releasedUnits) {
			units.Add(unit.Key.ToString(), unit.Value);
		}
		hasNewUnits = false;
		return units;
	}
}
