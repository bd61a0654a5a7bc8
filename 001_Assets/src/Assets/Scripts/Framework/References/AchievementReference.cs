/*
 * Loads the achievement table from CSV into a static list and looks entries up by type and star.
 * Each numeric value is stored XORed with the inherited random, and the properties XOR it again on
 * read. A value is read back correctly only if random is the same when it is read as when it was
 * written.
 */
using System;
using System.Collections.Generic;

public class AchievementReference : BuildingReference
{
	public enum AchievementType
	{
		UPGRADE_GOLD_STORAGE = 0,
		WIN_STARS = 1,
		UPGRADE_TOWN_HALL = 2,
		REMOVE_OBSTACLES = 3,
		UNLOCK = 4,
		STEAL_GOLD = 5,
		STEAL_ELIXIR = 6,
		ACHIEVE_TROPHIES = 7,
		UPGRADE_CLAN_CASTLE = 8,
		DESTROY_WALLS = 9,
		DESTROY_TOWN_HALL = 10,
		DESTROY_BUILDER_HUT = 11,
		WIN_BATTLES = 12,
		SUCCESSFULLY_DEFENSE = 13,
		DONATE_TROOPS = 14,
		DESTROY_MORTARS = 15,
		STEAL_DARK_ELIXIR = 16,
		LEAGUE_ALL_STAR = 17,
		DESTROY_CANNON = 18,
		DESTROY_FIRE_TOWER = 19,
		TOTAL = 20
	}



	/// <summary>
	/// new hides the base member of the same name, so this value is seen only through an
	/// AchievementReference.
	/// </summary>
	public new int type
	{
		get { return _type ^ random; }
		set { _type = value ^ random; }
	}

	public new int star
	{
		get { return _star ^ random; }
		set { _star = value ^ random; }
	}

	public int expReward
	{
		get { return _expReward ^ random; }
		set { _expReward = value ^ random; }
	}

	public int gemReward
	{
		get { return _gemReward ^ random; }
		set { _gemReward = value ^ random; }
	}

	public int reqQuantity
	{
		get { return _reqQuantity ^ random; }
		set { _reqQuantity = value ^ random; }
	}

	private int _type;
	public new string name;
	private int _star;
	public string description;
	private int _expReward;
	private int _gemReward;
	private int _reqQuantity;

	public static List<AchievementReference> listAchievement = new List<AchievementReference>();

	public AchievementReference(int aType, int aStar, string aName, string aDescription, int aExpReward, int aGemReward, int aReqQuantity)
	{
		type = aType;
		name = aName;
		star = aStar;
		description = aDescription;
		expReward = aExpReward;
		gemReward = aGemReward;
		reqQuantity = aReqQuantity;
	}

	/// <summary>
	/// Replaces the list with the rows of the "Achievements" table. Every column except type is
	/// prefixed with "0", so an empty cell parses as 0 and "5" becomes "05", which is 5. An empty
	/// type cell makes the parse throw.
	/// </summary>
	public static void Init(string data)
	{
		listAchievement.Clear();

		int row;
		string[,] values = CSVReader.GetDataReference ("Achievements", data, out row);

		for (int i = 0; i < row; i++) 
		{
			listAchievement.Add(new AchievementReference(
				int.Parse(values[i, 0].Trim()),//type
				int.Parse("0" + values[i, 1].Trim()),//star
				values[i, 2].Trim(),//name
				values[i, 3].Trim(),//description
				int.Parse("0" + values[i, 4].Trim()),//expReward
				int.Parse("0" + values[i, 5].Trim()),//gemReward
				int.Parse("0" + values[i, 6].Trim())//reqQuantity
			));
		}
	}
		
	/// <summary>
	/// Linear search for the first entry with the matching type and star (default 1); if none
	/// matches, it logs and returns null, so callers must check.
	/// </summary>
	public static AchievementReference Get(int type, int star = 1)
	{
		var listLen = listAchievement.Count;
		AchievementReference d;

		for (int i = 0; i < listLen; i++)
		{
			d = listAchievement [i] as AchievementReference;

			if (d.type == type && d.star == star) return d;
		}

		Utils.Log ("AchievementReference Get Error " + type + " " + star);

		return null;
	}
}
