// One stack of troops donated to the clan castle: unit type, level and how many.
using Boomlagoon.JSON;

public class ClanUnitData
{
	public int unitType;
	public int unitLevel;
	public int quantity;

	public ClanUnitData(int type, int level, int aQuantity)
	{
		unitType = type;
		unitLevel = level;
		quantity = aQuantity;
	}

	public JSONObject Save()
	{
		JSONObject data = new JSONObject();
		data.Add("type", unitType);
		data.Add("level", unitLevel);
		data.Add("num", quantity);
		return data;
	}

	public int GetTotalHousingSpace()
	{
		return SoldierReference.GetUnitHouseSpace(unitType) * quantity;
	}
}
