/*
 * Holds four sound names per object code, read from the "Sounds" CSV into a static list. Init
 * clears the list and refills it. Both Get overloads then scan it by integer code, and on a miss
 * they log a message and return null. The Type enum lists the codes in ranges starting at 0, 1000,
 * 2000 and 3000.
 */
using UnityEngine;
using System.Collections.Generic;

public class AudioReference {
    /// <summary>
    /// Integer code that both Get overloads compare against; it is read from column 0.
    /// </summary>
    public int type;
    public string pickupSound;
    public string placeSound;
    public string collectSound;
    public string stealSound;

    public AudioReference(int type, string pickupSound, string placeSound, string collectSound, string stealSound)
    {
        this.type = type;
        this.pickupSound = pickupSound;
        this.placeSound = placeSound;
        this.collectSound = collectSound;
        this.stealSound = stealSound;
    }

    static List<AudioReference> listSounds = new List<AudioReference>();
    public static void Init()
    {
        listSounds.Clear();
        int num = 0;
        // This call passes string.Empty as the data argument instead of a string supplied by the
        // caller, as the other reference tables do.
        string[,] arrData = CSVReader.GetDataReference("Sounds", string.Empty, out num);
        for (int i = 0; i < num; i++) {
			// Column 0 holds the code, and an empty code cell becomes 0 through the "0" prefix.
			// Sound names are trimmed, so spaces around names in the CSV do not reach callers.
			listSounds.Add (new AudioReference (int.Parse ("0" + arrData [i, 0]), (string.Empty + arrData [i, 1]).Trim (), (string.Empty + arrData [i, 2]).Trim (), (string.Empty + arrData [i, 3]).Trim (), (string.Empty + arrData [i, 4]).Trim ()));
		}
    }

    /// <summary>
    /// Casts the tile type to its int value, so a TileObject.Type matches the row whose code equals
    /// that number. The first match wins.
    /// </summary>
    public static AudioReference Get(TileObject.Type type)
    {
        for(int i = listSounds.Count, j = 0; j < i; j++)
        {
            if (listSounds[j].type == (int) type) return listSounds[j];
        }
        Utils.Log("AudioReference Get Error "+type);
        return null;
    }
    /// <summary>
    /// Runs the same scan as the overload above, for callers that already hold the raw integer
    /// code.
    /// </summary>
    public static AudioReference Get(int type)
    {
    	for(int i = listSounds.Count, j = 0; j < i; j++)
    	{
    		if (listSounds[j].type == type) return listSounds[j];
    	}
    	Utils.Log("AudioReference Get Error "+type);
    	return null;
    }

    /// <summary>
    /// Values 1000 to 1019 equal DecorationReference.Type from STATUE to CAMP_CAMEL_SKELETON.
    /// Values 20 to 26, 29 and 30 equal ArmyBuildingReference.Type.
    /// </summary>
    public enum Type
    {
		CANNON = 0,
		ARCHER_TOWER = 1,
		MORTAR = 2,
		AIR_DEFENSE = 3,
		WIZARD_TOWER = 4,
		HIDDEN_TESLA = 5,
		X_BOW = 6,
		WALL = 7,
		BOMB = 8,
		SPRING_TRAP = 9,
		GIANT_BOMB = 10,
		AIR_BOMB = 11,
		SEEKING_AIR_MINE = 12,
		GOLD_MINE = 13,
		ELIXIR_COLLECTOR = 14,
		DARK_ELIXIR_DRILL = 15,
		GOLD_STORAGE = 16,
		ELIXIR_STORAGE = 17,
		DARK_ELIXIR_STORAGE = 18,
		BUILDERS_HUT = 19,
		BARRACK = 20,
		DARK_BARRACK = 21,
		BARBARIAN_KING_ALTAR = 22,
		ARCHER_QUEEN_ALTAR = 23,
		ARMY_CAMP = 24,
		LABORATORY = 25,
		SPELL_FACTORY = 26,
		TOWN_HALL = 27,
		CLAN_CASTLE = 28,
        SMALL_TENT = 29,
        COLONIAL_TENT = 30,
		INFERNO_TOWER = 31,
		STATUE = 1000,
		FLOWER = 1001,
		FLAG = 1002,
		TORCH = 1003,
		FLOWER_BED1 = 1004,
		FLOWER_BED2 = 1005,
		FLOWER_BED3 = 1006,
		PALM_TREE = 1007,
		RALLY_FLAG = 1008,
		CAMP_DEAD_PALM = 1009,
		CAMP_FLAG = 1010,
		CAMP_RALLY_FLAG = 1011,
		CAMP_ROCK_LARGE = 1012,
		CAMP_ROCK_MEDIUM = 1013,
		CAMP_ROCK_GROUP = 1014,
		CAMP_ROCK_SMALL = 1015,
		CAMP_SKULL = 1016,
		CAMP_TORCH = 1017,
		CAMP_TREE = 1018,
        CAMP_CAMEL_SKELETON = 1019,
        FLAG_ABUDHABI = 1020,
        FLAG_BAHRAIN = 1021,
        FLAG_BAHRAIN2 = 1022,
        FLAG_EGYPT = 1023,
        FLAG_FUJAIRAH = 1024,
        FLAG_HAIL = 1025,
        FLAG_HEJAZ = 1026,
        FLAG_JORDAN1 = 1027,
        FLAG_JORDAN2 = 1028,
        FLAG_KUWAIT1 = 1029,
        FLAG_KUWAIT2 = 1030,
        FLAG_OMAN = 1031,
        FLAG_QATAR1 = 1032,
        FLAG_QATAR2 = 1033,
        FLAG_SAUDI1 = 1034,
        FLAG_SAUDI2 = 1035,
        FLAG_SAUDI3 = 1036,
        FLAG_SAUDI4 = 1037,
        FLAG_SAUDI5 = 1038,
        FLAG_SYRIA = 1039,
        FLAG_UAE = 1040,
        FLAG_UMMALQUWAIN = 1041,
        MUSHROOM = 2000,
		BUSH = 2001,
		TRUNK1 = 2002,
		TRUNK2 = 2003,
		TRUNK_FALLEN = 2004,
		SMALL_TREE = 2005,
		MEDIUM_TREE = 2006,
		LARGE_TREE = 2007,
		SMALL_STONE1 = 2008,
		SMALL_STONE2 = 2009,
		SMALL_STONE3 = 2010,
		SMALL_STONE4 =2011,
		PILLAR_STONE = 2012,
		LARGE_STONE = 2013,
		TOMB_STONE = 2014,
        DARK_TOMB_STONE = 2015,
		RECEIVE_MOON = 3000,
		FINISH_TRAINING_UNIT = 3001,
		ADD_EXPERIENCE = 3002,
		REMOVE_GRAVES = 3003,
		SELL_DECORATIONS = 3004,
		ACTIVE_BOOST = 3005,
		GAIN_PEARL = 3006,
		LEVEL_UP = 3007,
		IN_APP_PURCHASE = 3008
    }
}
