/*
 * Holds the campaign level table read from the "CampaignReference" CSV, and loads each level's
 * JSON file from Resources. Init fills listCampaigns and Get finds a row by type. GetMap and
 * GetUnitInfor both read Datafiles/Campaign/Level_<type>, loading and parsing the file again on
 * every call.
 */
using UnityEngine;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class CampaignReference {
	public enum TownHallType
	{
		ColonialBarracks = 0,
		LargeTent = 1,
		Land = 2
	}
	
	public const string CampaignPath = "Datafiles/Campaign/";

	public int type;
	public string displayName;
	public int requireToUnlock;
	public int lootableGold;
	public int lootableWater;
	public int lootableDarkWater;
	public TownHallType townHallType;

	public CampaignReference(int aType, string aDisplayName, int aRequire, int aLootableGold, int aLootableWater, int aLootableDarkWater, int aTownHallType)
	{
		type = aType;
		displayName = aDisplayName;
		requireToUnlock = aRequire;
		lootableGold = aLootableGold;
		lootableWater = aLootableWater;
		lootableDarkWater = aLootableDarkWater;
		townHallType = (TownHallType)aTownHallType;
	}

	public static List<CampaignReference> listCampaigns = new List<CampaignReference>();
	public static void Init(string data)
	{
		listCampaigns.Clear ();
		int amount = 0;
		string[,] arrData = CSVReader.GetDataReference ("CampaignReference", data, out amount);
		for (int i = 0; i < amount; i++) {
			// Columns 0 and 2 have no "0" prefix, so an empty cell there makes int.Parse throw.
			// Empty loot or town hall cells become 0. The town hall number is cast to TownHallType
			// without a range check.
			listCampaigns.Add (new CampaignReference (int.Parse(arrData[i, 0]),
					arrData[i, 1].Trim(),
					int.Parse(arrData[i, 2]),
					int.Parse("0"+arrData[i, 3]),
					int.Parse("0"+arrData[i, 4]),
					int.Parse("0"+arrData[i, 5]),
					int.Parse("0"+arrData[i, 6])
				)
			);
		}
	}

	public static CampaignReference Get(int type)
	{
		for(int i = listCampaigns.Count, j = 0; j < i; j++)
		{
			if (listCampaigns[j].type == type) 
				return listCampaigns[j];
		}
		Utils.Log("CampaignReference Get Error "+type);
		return null;
	}

	public static JSONObject GetMap(int type)
	{
        // Resources.Load takes the path without a file extension; for example, type 3 loads
        // "Datafiles/Campaign/Level_3". If no such asset exists, datafile is null and the method
        // returns null.
        TextAsset datafile = Resources.Load(CampaignPath + "Level_" + type.ToString()) as TextAsset;
		if(datafile!=null){
            JSONObject json = JSONObject.Parse(datafile.text);
            JSONObject map00 = json.GetObject("map");
			JSONObject objectJSON = map00.GetObject("Objects");
			
			return objectJSON;
		}
		return null;
	}
	
	/// <summary>
	/// Returns three counts in a fixed order: index 0 from "hadifeen", index 1 from "darbawiya" and
	/// index 2 from "fahad". Returns null if the level file is missing.
	/// </summary>
	public static int[] GetUnitInfor(int type)
	{
		TextAsset datafile = Resources.Load(CampaignPath + "Level_" + type.ToString()) as TextAsset;
		if(datafile!=null){
			int[] infor = new int[3];
			JSONObject json = JSONObject.Parse(datafile.text);
			infor[0] = json.GetInt("hadifeen");
			infor[1] = json.GetInt("darbawiya");
			infor[2] = json.GetInt("fahad");
			return infor;
		}
		return null;
	}

}
