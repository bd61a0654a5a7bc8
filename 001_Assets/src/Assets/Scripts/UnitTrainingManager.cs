// The player's army: troop and spell counts, unit levels and hero hit points (kept XOR-ed with the key `random`), the
// army camps and barracks of the village and the troops idling in the camps, the clan castle's troops, and the troop
// bar of a fight. Loads and saves the game's "Units" block.
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;
using UnityEngine;

public class UnitTrainingManager : MonoBehaviour
{
	public const int MAX_UNIT_TYPES = 25;
	public const int MAX_UNIT_LEVEL = 6;
	public const int NUM_HEROES = 2;

	// key that every stored number is XOR-ed with, so that it cannot be found and changed in memory
	public static int random = new System.Random().Next(1, int.MaxValue);

	private static int[] units = NewArray(MAX_UNIT_TYPES);
	private static int[] unitLevels = NewLevelArray();
	private static int[] originalUnitLevels = new int[MAX_UNIT_TYPES];
	private static int[] heroHitPoints = NewArray(NUM_HEROES);

	// the troop bar of a fight: the unit type of each slot and how many are left in it
	public static int[] fightUnits = new int[0];
	private static int[] fightNumUnits = new int[0];
	private static int[] fightStartNumUnits = new int[0];

	// troops of the clan castle: the stacks, and for each (type, level) the stack's position + 1 (0: none)
	public static List<ClanUnitData> clanUnits = new List<ClanUnitData>();
	public static int[] existClanUnits = new int[MAX_UNIT_TYPES * MAX_UNIT_LEVEL + 1];
	private static List<ClanUnitData> usedClanUnits = new List<ClanUnitData>();

	public static List<BaseBarrack> listBarracks = new List<BaseBarrack>();

	private List<TileObject> listArmyCamps = new List<TileObject>();

	private static int[] NewArray(int size)
	{
		int[] arr = new int[size];
		for (int i = 0; i < size; i++)
		{
			arr[i] = 0 ^ random;
		}
		return arr;
	}

	private static int[] NewLevelArray()
	{
		int[] arr = new int[MAX_UNIT_TYPES];
		for (int i = 0; i < MAX_UNIT_TYPES; i++)
		{
			arr[i] = 1 ^ random;
		}
		return arr;
	}

	private static bool IsValidType(int unitType)
	{
		return unitType >= 0 && unitType < MAX_UNIT_TYPES;
	}

	#region Counts, levels, hit points
	public static int GetUnit(int unitType)
	{
		return IsValidType(unitType) ? units[unitType] ^ random : 0;
	}

	public static void SetUnit(int unitType, int num)
	{
		if (IsValidType(unitType))
		{
			units[unitType] = Mathf.Max(num, 0) ^ random;
		}
	}

	public static int GetUnitLevel(int unitType)
	{
		return IsValidType(unitType) ? unitLevels[unitType] ^ random : 1;
	}

	public static void SetUnitLevel(int unitType, int level)
	{
		if (IsValidType(unitType))
		{
			unitLevels[unitType] = level ^ random;
		}
	}

	// The levels the army had when the fight began (saved with the battle for its replay).
	public static int[] GetOriginalUnitLevelArr()
	{
		return (int[])originalUnitLevels.Clone();
	}

	public static int GetHeroHitPoint(int heroIndex)
	{
		return (heroIndex >= 0 && heroIndex < NUM_HEROES) ? heroHitPoints[heroIndex] ^ random : 0;
	}

	public static void SetHeroHitPoint(int heroIndex, int hitPoint)
	{
		if (heroIndex >= 0 && heroIndex < NUM_HEROES)
		{
			heroHitPoints[heroIndex] = hitPoint ^ random;
		}
	}

	// The army has something to attack with: troops, an available hero or spells.
	public static bool HasUnit()
	{
		for (int i = 0; i < MAX_UNIT_TYPES; i++)
		{
			if (i != SoldierReference.RALLY_POINT_INDEX && GetUnit(i) > 0)
			{
				return true;
			}
		}
		return false;
	}

	public static int GetTotalTrainingUnits()
	{
		int total = 0;
		for (int i = 0; i < listBarracks.Count; i++)
		{
			if (listBarracks[i] != null)
			{
				total += listBarracks[i].crtCapacity;
			}
		}
		return total;
	}
	#endregion

	#region Barracks
	public static void AddBarrack(BaseBarrack barrack)
	{
		if (!listBarracks.Contains(barrack))
		{
			listBarracks.Add(barrack);
		}
	}

	public static void RemoveBarrack(BaseBarrack barrack)
	{
		listBarracks.Remove(barrack);
	}

	// The barrack before or after the given one (or the first one), going round.
	public BaseBarrack GetNextBarrack(BaseBarrack barrack, int increaseNum)
	{
		if (listBarracks.Count == 0)
		{
			return null;
		}
		int index = (barrack != null) ? listBarracks.IndexOf(barrack) : -1;
		if (index < 0)
		{
			index = (increaseNum < 0) ? 0 : -1;
		}
		index = ((index + increaseNum) % listBarracks.Count + listBarracks.Count) % listBarracks.Count;
		return listBarracks[index];
	}

	public bool ShowPrevAndNextButtonInBarrack()
	{
		return listBarracks.Count > 1;
	}
	#endregion

	#region Army camps
	public void AddArmyCamp(TileObject armyCamp)
	{
		if (!listArmyCamps.Contains(armyCamp))
		{
			listArmyCamps.Add(armyCamp);
		}
	}

	public void RemoveArmyCamp(TileObject armyCamp)
	{
		listArmyCamps.Remove(armyCamp);
	}

	public int FreeSpace()
	{
		int free = 0;
		for (int i = 0; i < listArmyCamps.Count; i++)
		{
			free += listArmyCamps[i].FreeCapacity();
		}
		return free;
	}

	public int CurrentOcuppiedCapacity()
	{
		int occupied = 0;
		for (int i = 0; i < listArmyCamps.Count; i++)
		{
			occupied += listArmyCamps[i].OcuppiedCapacity();
		}
		return occupied;
	}

	public int TotalCapacity()
	{
		return FreeSpace() + CurrentOcuppiedCapacity();
	}

	public void SetStatusForArmyCamps()
	{
		for (int i = 0; i < listArmyCamps.Count; i++)
		{
			listArmyCamps[i].ShowStatus();
		}
	}

	private TileObject FindCampWithSpace(int unitType, int campIndex)
	{
		int space = SoldierReference.GetUnitHouseSpace(unitType);
		if (campIndex >= 0 && campIndex < listArmyCamps.Count && listArmyCamps[campIndex].FreeCapacity() >= space)
		{
			return listArmyCamps[campIndex];
		}
		for (int i = 0; i < listArmyCamps.Count; i++)
		{
			if (listArmyCamps[i].FreeCapacity() >= space)
			{
				return listArmyCamps[i];
			}
		}
		return null;
	}

	// A troop trained in a barrack walks from initPos into a camp with room (the given camp first) and joins the army
	// (the saved army is put in the camps by LoadUnitToCamp, not through here).
	public void AddTroop(int unitType, int addIndex, Vector3 initPos, Vector3 addPos, bool isReload, bool isNewUnit)
	{
		TileObject camp = FindCampWithSpace(unitType, addIndex);
		if (camp == null)
		{
			return;
		}
		camp.AddTroopData(unitType);
		camp.AddTroop(unitType, initPos, addPos, isReload);
		SetUnit(unitType, GetUnit(unitType) + 1);
		SetStatusForArmyCamps();
	}

	public void AddTroopCoroutine(int unitType, Vector3 initPos, Vector3 addPos, bool isReload, bool isNewUnit)
	{
		StartCoroutine(DoAddTroop(unitType, initPos, addPos, isReload, isNewUnit));
	}

	private IEnumerator DoAddTroop(int unitType, Vector3 initPos, Vector3 addPos, bool isReload, bool isNewUnit)
	{
		yield return null;
		AddTroop(unitType, -1, initPos, addPos, isReload, isNewUnit);
	}

	// When the village is built: the saved troops stand in the camps again.
	public void LoadUnitToCamp()
	{
		int campIndex = 0;
		for (int unitType = 0; unitType < MAX_UNIT_TYPES; unitType++)
		{
			if (!SoldierReference.IsSoldier(unitType))
			{
				continue;
			}
			int num = GetUnit(unitType);
			for (int j = 0; j < num; j++)
			{
				TileObject camp = FindCampWithSpace(unitType, campIndex);
				if (camp == null)
				{
					break;
				}
				campIndex = listArmyCamps.IndexOf(camp);
				Vector3 pos = camp.GetCenterTilePos();
				camp.AddTroopData(unitType);
				camp.AddTroop(unitType, pos, pos, true);
			}
		}
		SetStatusForArmyCamps();
	}

	public void HideUnit(bool isHide)
	{
		for (int i = 0; i < listArmyCamps.Count; i++)
		{
			listArmyCamps[i].HideUnit(isHide);
		}
	}

	// A troop leaves its camp for a clanmate's castle.
	public void DonateUnit(int unitType)
	{
		for (int i = 0; i < listArmyCamps.Count; i++)
		{
			if (listArmyCamps[i].DonateUnit(unitType))
			{
				SetUnit(unitType, GetUnit(unitType) - 1);
				return;
			}
		}
	}

	public void UnitLevelUp(int unitType, int unitLevel)
	{
		SetUnitLevel(unitType, unitLevel);
		for (int i = 0; i < listArmyCamps.Count; i++)
		{
			listArmyCamps[i].UnitLevelUp(unitType, unitLevel);
		}
	}

	public void ItemFinishMoving(GameObject gameObj)
	{
		for (int i = 0; i < listArmyCamps.Count; i++)
		{
			listArmyCamps[i].ItemFinishMoving(gameObj);
		}
	}

	public void AddSpell(int spellType)
	{
		SetUnit(spellType, GetUnit(spellType) + 1);
	}

	public int CurrentNumSpell()
	{
		int num = 0;
		for (int i = 0; i < MAX_UNIT_TYPES; i++)
		{
			if (SpellReference.IsSpell(i))
			{
				num += GetUnit(i);
			}
		}
		return num;
	}

	public void DoUpdate()
	{
		for (int i = 0; i < listArmyCamps.Count; i++)
		{
			listArmyCamps[i].UpdateTroop();
		}
	}

	public void Destroy()
	{
		listArmyCamps.Clear();
		Object.Destroy(this);
	}
	#endregion

	#region Clan castle troops
	// A new stack of donated troops.
	public static void AddCastleUnit(int unitType, int unitLevel, int quantity)
	{
		clanUnits.Add(new ClanUnitData(unitType, unitLevel, quantity));
		existClanUnits[unitType * MAX_UNIT_LEVEL + unitLevel] = clanUnits.Count;
	}

	// The stack at the index now holds the given quantity.
	public static void AddCastleUnit(int unitType, int unitLevel, int quantity, int index)
	{
		if (index >= 0 && index < clanUnits.Count)
		{
			clanUnits[index].quantity = quantity;
			existClanUnits[unitType * MAX_UNIT_LEVEL + unitLevel] = index + 1;
		}
		else
		{
			AddCastleUnit(unitType, unitLevel, quantity);
		}
	}

	// The castle's troops were called out in a fight: they are used up.
	public static void ReleaseCastle()
	{
		for (int i = 0; i < clanUnits.Count; i++)
		{
			if (clanUnits[i].quantity > 0)
			{
				usedClanUnits.Add(new ClanUnitData(clanUnits[i].unitType, clanUnits[i].unitLevel, clanUnits[i].quantity));
				clanUnits[i].quantity = 0;
			}
		}
		System.Array.Clear(existClanUnits, 0, existClanUnits.Length);
	}

	// The castle troops used in the last fight, for the server ("occupied" housing space and the stacks).
	public static JSONObject SaveUsedClanUnit()
	{
		JSONObject data = new JSONObject();
		int occupied = 0;
		JSONArray arr = new JSONArray();
		for (int i = 0; i < usedClanUnits.Count; i++)
		{
			arr.Add(usedClanUnits[i].Save());
			occupied += usedClanUnits[i].GetTotalHousingSpace();
		}
		data.Add("occupied", occupied);
		data.Add("units", arr);
		return data;
	}

	// After a fight: the empty stacks go and the index is rebuilt.
	public static void RefineDataAfterFight()
	{
		clanUnits.RemoveAll(u => u.quantity <= 0);
		System.Array.Clear(existClanUnits, 0, existClanUnits.Length);
		for (int i = 0; i < clanUnits.Count; i++)
		{
			existClanUnits[clanUnits[i].unitType * MAX_UNIT_LEVEL + clanUnits[i].unitLevel] = i + 1;
		}
		usedClanUnits.Clear();
	}

	private static bool HasClanUnits()
	{
		for (int i = 0; i < clanUnits.Count; i++)
		{
			if (clanUnits[i].quantity > 0)
			{
				return true;
			}
		}
		return false;
	}
	#endregion

	#region Fight
	// The troop bar of a fight: the troops, the clan castle, the available heroes, then the spells.
	public static void PrepareUnit()
	{
		List<int> types = new List<int>();
		List<int> nums = new List<int>();
		for (int i = 0; i < MAX_UNIT_TYPES; i++)
		{
			if (SoldierReference.IsSoldier(i) && GetUnit(i) > 0)
			{
				types.Add(i);
				nums.Add(GetUnit(i));
			}
		}
		if (HasClanUnits())
		{
			types.Add(SoldierReference.RALLY_POINT_INDEX);
			nums.Add(1);
		}
		if (GetUnit(SoldierReference.KING_INDEX) > 0)
		{
			types.Add(SoldierReference.KING_INDEX);
			nums.Add(1);
		}
		if (GetUnit(SoldierReference.QUEEN_INDEX) > 0)
		{
			types.Add(SoldierReference.QUEEN_INDEX);
			nums.Add(1);
		}
		for (int i = 0; i < MAX_UNIT_TYPES; i++)
		{
			if (SpellReference.IsSpell(i) && GetUnit(i) > 0)
			{
				types.Add(i);
				nums.Add(GetUnit(i));
			}
		}
		fightUnits = types.ToArray();
		fightNumUnits = nums.ToArray();
		fightStartNumUnits = nums.ToArray();
		for (int i = 0; i < MAX_UNIT_TYPES; i++)
		{
			originalUnitLevels[i] = GetUnitLevel(i);
		}
		usedClanUnits.Clear();
	}

	public static int GetUnitTypeByIndex(int index)
	{
		return (index >= 0 && index < fightUnits.Length) ? fightUnits[index] : -1;
	}

	public static int GetNumUnitByIndex(int index)
	{
		return (index >= 0 && index < fightNumUnits.Length) ? fightNumUnits[index] : 0;
	}

	// One unit of the slot goes into the fight; returns how many are left in it.
	public static int TakeUnitByIndex(int index)
	{
		if (index < 0 || index >= fightNumUnits.Length)
		{
			return 0;
		}
		if (fightNumUnits[index] > 0)
		{
			fightNumUnits[index]--;
		}
		return fightNumUnits[index];
	}

	public static bool IsRemainUnit()
	{
		for (int i = 0; i < fightNumUnits.Length; i++)
		{
			if (fightNumUnits[i] > 0)
			{
				return true;
			}
		}
		return false;
	}

	public static bool HasParticularUnit(int unitType)
	{
		for (int i = 0; i < fightUnits.Length; i++)
		{
			if (fightUnits[i] == unitType && fightNumUnits[i] > 0)
			{
				return true;
			}
		}
		return false;
	}

	// After a fight the troops and spells that went in are gone from the army (heroes come back).
	public static void PrepareUnitAfterFight()
	{
		for (int i = 0; i < fightUnits.Length; i++)
		{
			int unitType = fightUnits[i];
			if (SoldierReference.IsHeroes(unitType) || unitType == SoldierReference.RALLY_POINT_INDEX)
			{
				continue;
			}
			int used = fightStartNumUnits[i] - fightNumUnits[i];
			SetUnit(unitType, GetUnit(unitType) - used);
		}
		fightUnits = new int[0];
		fightNumUnits = new int[0];
		fightStartNumUnits = new int[0];
	}
	#endregion

	#region Load and save
	// "units": count per unit type, "levels": level per unit type, "heroesHP": the heroes' hit points.
	public static void LoadData(JSONObject data)
	{
		ClearData();
		JSONArray arr = data.GetArray("units");
		for (int i = 0; arr != null && i < arr.Length && i < MAX_UNIT_TYPES; i++)
		{
			SetUnit(i, (int)arr[i].Number);
		}
		arr = data.GetArray("levels");
		for (int i = 0; arr != null && i < arr.Length && i < MAX_UNIT_TYPES; i++)
		{
			SetUnitLevel(i, Mathf.Max((int)arr[i].Number, 1));
		}
		arr = data.GetArray("heroesHP");
		for (int i = 0; arr != null && i < arr.Length && i < NUM_HEROES; i++)
		{
			SetHeroHitPoint(i, (int)arr[i].Number);
		}
	}

	public static JSONObject Save()
	{
		JSONObject data = new JSONObject();
		int[] counts = new int[MAX_UNIT_TYPES];
		int[] levels = new int[MAX_UNIT_TYPES];
		for (int i = 0; i < MAX_UNIT_TYPES; i++)
		{
			counts[i] = GetUnit(i);
			levels[i] = GetUnitLevel(i);
		}
		int[] heroesHP = new int[NUM_HEROES];
		for (int i = 0; i < NUM_HEROES; i++)
		{
			heroesHP[i] = GetHeroHitPoint(i);
		}
		data.Add("units", new JSONArray(counts));
		data.Add("levels", new JSONArray(levels));
		data.Add("heroesHP", new JSONArray(heroesHP));
		return data;
	}

	public static void ClearData()
	{
		units = NewArray(MAX_UNIT_TYPES);
		unitLevels = NewLevelArray();
		heroHitPoints = NewArray(NUM_HEROES);
	}

	// A new screen: the fight bar and the barracks of the old one are forgotten.
	public static void ResetStaticVars()
	{
		fightUnits = new int[0];
		fightNumUnits = new int[0];
		fightStartNumUnits = new int[0];
		listBarracks.Clear();
	}

	// A new game (another account): everything is forgotten.
	public static void ResetAllStaticVars()
	{
		ResetStaticVars();
		ClearData();
		clanUnits.Clear();
		usedClanUnits.Clear();
		existClanUnits = new int[MAX_UNIT_TYPES * MAX_UNIT_LEVEL + 1];
		originalUnitLevels = new int[MAX_UNIT_TYPES];
	}
	#endregion
}
