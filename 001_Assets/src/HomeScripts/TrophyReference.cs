/*
 * Loads rows of a range-difference threshold with a higher and a lower probability from "Trophy"
 * CSV data into a static list. Lookups return the probability from the first row whose threshold
 * is at least the given difference.
 */
using System;
using System.Collections.Generic;


public class TrophyReference
{
	public int rangeDiff;
	public float probabilityHigher;
	public float probabilityLower;

	public TrophyReference(int rDiff, float pHigher, float pLower)
	{
		rangeDiff = rDiff;
		probabilityHigher = pHigher;
		probabilityLower = pLower;
	}

	private static List<TrophyReference> list = new List<TrophyReference>();
	/// <summary>
	/// Clears before loading, so calling it again replaces the table. Probabilities are parsed in
	/// the invariant culture and rounded to two decimals.
	/// </summary>
	public static void Init(String data)
	{
		list.Clear();
		int rows;
		String[,] GameData = CSVReader.GetDataReference("Trophy", data, out rows);
		for(int i = 0; i < rows; i++)
		{
			list.Add(new TrophyReference(int.Parse(GameData[i, 0]),(float)Math.Round(float.Parse(GameData[i,1], System.Globalization.CultureInfo.InvariantCulture), 2), (float)Math.Round(float.Parse(GameData[i,2], System.Globalization.CultureInfo.InvariantCulture), 2)));
		}
	}

	/// <summary>
	/// Scans rows in list order. For example, with thresholds 100 then 200, a difference of 150
	/// returns the second row. Differences above every threshold fall back to the last row, so Init
	/// must have loaded at least one row.
	/// </summary>
	public static float GetHigherByRange(int rDiff)
	{
		for(int i=0; i < list.Count; i++)
		{
			if(rDiff <= list[i].rangeDiff){
				return list[i].probabilityHigher;
			}
		}
		return list[list.Count -1].probabilityHigher;
	}

	/// <summary>
	/// Same lookup as GetHigherByRange, returning the lower probability.
	/// </summary>
	public static float GetLowerByRange(int rDiff)
	{
		for(int i=0; i < list.Count; i++)
		{
			if(rDiff <= list[i].rangeDiff){
				return list[i].probabilityLower;
			}
		}
		return list[list.Count -1].probabilityLower;
	}
}
