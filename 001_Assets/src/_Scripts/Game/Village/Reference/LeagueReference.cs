/*
 * Holds league tiers read from "LeagueData" rows, each giving kind, level, trophy start and end,
 * demotion, and gold, water and oil bonuses in columns 0 to 7. Init fills the static listLeague,
 * and Get finds a row by kind and level. GetLeagueName builds a localized label from the kind's
 * enum name, and IsTrophyInFalonLeague compares a trophy count against one row's start.
 */
using UnityEngine;
using System.Collections.Generic;

public class LeagueReference : BuildingReference
{
	public enum LeagueType
	{
		BRONZE = 0,
		SILVER,
		GOLD,
		CRYSTAL,
		MASTER,
		CHAMPION,
		TOTAL
	}
	
	public int type;
	public int level;
	public int trophyStart;
	public int trophyEnd;
	public int demotion;
	public int goldBonus;
	public int waterBonus;
	public int oilBonus;
	
	public LeagueReference (int aType, int aLevel, int aTrophyStart, int aTrophyEnd, int aDemotion, int aGoldBonus, int aWaterBonus, int aOilBonus)
	{
		this.type = aType;
		this.level = aLevel;
		this.trophyStart = aTrophyStart;
		this.trophyEnd = aTrophyEnd;
		this.demotion = aDemotion;
		this.goldBonus = aGoldBonus;
		this.waterBonus = aWaterBonus;
		this.oilBonus = aOilBonus;
	}
	
	public static List<LeagueReference> listLeague = new List<LeagueReference>();
	
	public static void Init (string data)
	{
		listLeague.Clear ();
		
		int lineCount = 0;
		// Each of the eight columns is trimmed and parsed as an int, so a blank or non-numeric
		// cell makes int.Parse throw and stops loading at that row.
		string[,] csvLines = CSVReader.GetDataReference("LeagueData", data, out lineCount);
		for (int i = 0; i < lineCount; ++i) {
			listLeague.Add (new LeagueReference (int.Parse (csvLines [i, 0].Trim ()),
			                                     int.Parse (csvLines [i, 1].Trim ()),
			                                     int.Parse (csvLines [i, 2].Trim ()),
			                                     int.Parse (csvLines [i, 3].Trim ()),
			                                     int.Parse (csvLines [i, 4].Trim ()),
			                                     int.Parse (csvLines [i, 5].Trim ()),
			                                     int.Parse (csvLines [i, 6].Trim ()),
			                                     int.Parse (csvLines [i, 7].Trim ())));
		}
	}
	
	public static LeagueReference Get (int type, int level)
	{
		// This is a linear scan. The first row matching both kind and level is returned; otherwise
		// the miss is logged and null comes back.
		for (int i = listLeague.Count, j = 0; j < i; j++) {
			LeagueReference reference = listLeague [j];
			if (reference.type == type && reference.level == level) {
				return reference;
			}
		}
		Utils.Log ("LeagueReference Get Error " + type + " level " + level);
		return null;
	}

	public static string GetLeagueName (int aType, int aLevel = 0)
	{
		// The enum name becomes the localization key: aType 2 gives GOLD and the key "GOLD_NAME".
		LeagueType type = (LeagueType)aType;
		string leagueName = type.ToString ();
		string result = Localization.instance.Get (leagueName + "_NAME");

		// Kind 5 (CHAMPION) always gets the plain name with no rank numeral.
		if (aType == 5)
		{
			return result;
		}
		
		// Levels map to reversed numerals: level 1 adds " III" and level 3 adds " I". Any other
		// level keeps the plain name.
		if (aLevel == 1) {
			result = Localization.instance.Get (leagueName + "_NAME") + " III";
		} else if (aLevel == 2) {
			result = Localization.instance.Get (leagueName + "_NAME") + " II";
		} else if (aLevel == 3) {
			result = Localization.instance.Get (leagueName + "_NAME") + " I";
		}
		
		return result;
	}

	public static bool IsTrophyInFalonLeague (int trophy)
	{
		// The threshold is the trophyStart of kind 5, level 1. If that value is 5000, a count of
		// 5000 returns true and 4999 returns false.
		LeagueReference reference = LeagueReference.Get (5, 1);
		return trophy >= reference.trophyStart;
	}
}
