/*
 * Builds map tile objects from a TileObject.Type value: GetTileObject creates a new GameObject
 * with a fixed name and the component class for that type, and returns that component. Buildings,
 * defenses and traps each get their own component class. Decorations and obstacles share the
 * Decorations and Obstacle classes and get their exact type through SetType. Start keeps this
 * factory's own GameObject across scene loads; the objects it creates are not parented to it.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class CacheTileObject : Singleton<CacheTileObject>
{
	/// <summary>
	/// Holds only the object built by the latest GetTileObject call. Every call overwrites it, so
	/// callers should keep the return value and not read this field.
	/// </summary>
	private TileObject tmpTileObject;

	private Transform tileObjectCache;
	private bool inited;

	// Use this for initialization
	void Start ()
	{
		// inited starts false and nothing in this class sets it, so Start always calls
		// DontDestroyOnLoad on this object.
		if(!inited)
		{
			DontDestroyOnLoad(gameObject);
		}
	}

	private List<TileObject> listTileObjects = new List<TileObject>();
	public void AddToTileObjectList(TileObject obj)
	{
		return;
	}

	/// <summary>
	/// Each call creates a new GameObject in the active scene, at the origin and with no parent.
	/// The GameObject(name, types) constructor adds the listed component, and GetComponent fetches
	/// it back. Nothing is reused, so the caller owns the returned object and must destroy it when
	/// done. Example: WALL yields a GameObject named Wall that carries a Wall component.
	/// </summary>
	public TileObject GetTileObject(TileObject.Type type)
	{
		switch(type)
		{
		// In the core buildings the component class matches the enum name, but the GameObject name
		// can differ from it, as with CLAN_CASTLE, whose object is named Majlis.
		case TileObject.Type.TOWN_HALL:
			tmpTileObject = new GameObject("Town Hall", typeof(TownHall)).GetComponent<TownHall>();
			break;
		case TileObject.Type.CLAN_CASTLE:
			tmpTileObject = new GameObject("Majlis", typeof(ClanCastle)).GetComponent<ClanCastle>();
			break;
		case TileObject.Type.WALL:
			tmpTileObject = new GameObject("Wall", typeof(Wall)).GetComponent<Wall>();
			break;
		// ELIXIR_COLLECTOR, ELIXIR_STORAGE, GOLD_MINE, GOLD_STORAGE and DARK_ELIXIR_STORAGE all
		// produce objects named TileObject, the same name the default case uses. These objects can
		// be told apart only by their component type, not by GameObject name.
		case TileObject.Type.ELIXIR_COLLECTOR:
			tmpTileObject = new GameObject("TileObject", typeof(ElixirCollector)).GetComponent<ElixirCollector>();
			break;
		case TileObject.Type.ELIXIR_STORAGE:
			tmpTileObject = new GameObject("TileObject", typeof(ElixirStorage)).GetComponent<ElixirStorage>();
			break;
		case TileObject.Type.GOLD_MINE:
			tmpTileObject = new GameObject("TileObject", typeof(GoldMine)).GetComponent<GoldMine>();
			break;
		case TileObject.Type.GOLD_STORAGE:
			tmpTileObject = new GameObject("TileObject", typeof(GoldStorage)).GetComponent<GoldStorage>();
			break;
		case TileObject.Type.DARK_ELIXIR_DRILL:
			tmpTileObject = new GameObject("DarkElixirDrill", typeof(DarkElixirDrill)).GetComponent<DarkElixirDrill>();
			break;
		case TileObject.Type.DARK_ELIXIR_STORAGE:
			tmpTileObject = new GameObject("TileObject", typeof(DarkElixirStorage)).GetComponent<DarkElixirStorage>();
			break;
		case TileObject.Type.BUILDERS_HUT:
			tmpTileObject = new GameObject("BuildersHut", typeof(BuildersHut)).GetComponent<BuildersHut>();
			break;
		// Neither altar object name contains its enum word (TeacherOasis, HeroOasis); the
		// component classes ArcherQueenAltar and BarbarianKingAltar are what identify them.
		case TileObject.Type.ARCHER_QUEEN_ALTAR:
			tmpTileObject = new GameObject("TeacherOasis", typeof(ArcherQueenAltar)).GetComponent<ArcherQueenAltar>();
			break;
		case TileObject.Type.ARMY_CAMP:
			tmpTileObject = new GameObject("ArmyCamp", typeof(ArmyCamp)).GetComponent<ArmyCamp>();
			break;
		case TileObject.Type.BARBARIAN_KING_ALTAR:
			tmpTileObject = new GameObject("HeroOasis", typeof(BarbarianKingAltar)).GetComponent<BarbarianKingAltar>();
			break;
		// Barrack and DarkBarrack are separate component classes, not one class with a type
		// setting.
		case TileObject.Type.BARRACK:
			tmpTileObject = new GameObject("Barrack", typeof(Barrack)).GetComponent<Barrack>();
			break;
		case TileObject.Type.DARK_BARRACK:
			tmpTileObject = new GameObject("DarkBarrack", typeof(DarkBarrack)).GetComponent<DarkBarrack>();
			break;
		case TileObject.Type.LABORATORY:
			tmpTileObject = new GameObject("Laboratory", typeof(Laboratory)).GetComponent<Laboratory>();
			break;
		case TileObject.Type.SPELL_FACTORY:
			tmpTileObject = new GameObject("SpellFactory", typeof(SpellFactory)).GetComponent<SpellFactory>();
			break;
			
		// Every flag variant falls through to one body: each gets the name Flag and a Decorations
		// component, and the incoming type is passed to SetType so the variant is kept. SetType
		// returns a value assignable to TileObject, and the method stores and returns that value,
		// not GetComponent's result directly.
		case TileObject.Type.FLAG:
		case TileObject.Type.FLAG_FOLAIM:
		case TileObject.Type.FLAG_JOLLY_ROGER:
		case TileObject.Type.FLAG_KHAMBALA:
		case TileObject.Type.FLAG_LAYEKTHAR:
		case TileObject.Type.FLAG_TELFAZ:
		case TileObject.Type.FLAG_HAIL:
		case TileObject.Type.FLAG_HEJAZ:
		case TileObject.Type.FLAG_JORDAN1:
		case TileObject.Type.FLAG_JORDAN2:
		case TileObject.Type.FLAG_KUWAIT1:
		case TileObject.Type.FLAG_KUWAIT2:
		case TileObject.Type.FLAG_OMAN:
		case TileObject.Type.FLAG_QATAR1:
		case TileObject.Type.FLAG_QATAR2:
		case TileObject.Type.FLAG_SAUDI1:
		case TileObject.Type.FLAG_SAUDI2:
		case TileObject.Type.FLAG_SAUDI3:
		case TileObject.Type.FLAG_SAUDI4:
		case TileObject.Type.FLAG_SAUDI5:
		case TileObject.Type.FLAG_SYRIA:
		case TileObject.Type.FLAG_UAE:
		case TileObject.Type.FLAG_UMMALQUWAIN:
			tmpTileObject = new GameObject("Flag", typeof(Decorations)).GetComponent<Decorations>().SetType(type);
			break;

		// Unlike the flag cases, each single decoration passes its own enum constant literally to
		// SetType, so the name and the type are paired by hand in each case. A case copied for a
		// new decoration needs both of them changed.
		case TileObject.Type.STATUE:
			tmpTileObject = new GameObject("Statue", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.STATUE);
			break;
		
		case TileObject.Type.FLOWER:
			tmpTileObject = new GameObject("Flower", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.FLOWER);
			break;
		case TileObject.Type.TORCH:
			tmpTileObject = new GameObject("Torch", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.TORCH);
			break;
		case TileObject.Type.FLOWER_BED1:
			tmpTileObject = new GameObject("FlowerBed1", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.FLOWER_BED1);
			break;
		case TileObject.Type.FLOWER_BED2:
			tmpTileObject = new GameObject("FlowerBed2", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.FLOWER_BED2);
			break;
		case TileObject.Type.FLOWER_BED3:
			tmpTileObject = new GameObject("FlowerBed3", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.FLOWER_BED3);
			break;
		case TileObject.Type.PALM_TREE:
			tmpTileObject = new GameObject("DecoPalm", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.PALM_TREE);
			break;
		case TileObject.Type.RALLY_FLAG:
			tmpTileObject = new GameObject("RallyFlag", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.RALLY_FLAG);
			break;
		case TileObject.Type.BOWL_OF_DATES:
			tmpTileObject = new GameObject("BowlOfDates", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.BOWL_OF_DATES);
			break;
		case TileObject.Type.GIANT_LANTERN:
			tmpTileObject = new GameObject("GiantLantern", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.GIANT_LANTERN);
			break;
		case TileObject.Type.JUG_OF_BUTTERMILK:
			tmpTileObject = new GameObject("JugOfButtermilk", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.JUG_OF_BUTTERMILK);
			break;
		case TileObject.Type.LANTERNS:
			tmpTileObject = new GameObject("Lanterns", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.LANTERNS);
			break;
		case TileObject.Type.STRING_OF_LANTERNS:
			tmpTileObject = new GameObject("StringOfLanterns", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.STRING_OF_LANTERNS);
			break;
		// Camp decorations mostly carry an SP_ prefix. CAMP_CAMEL_SKELETON is named CamelSkeleton,
		// the same name the TRUNK_FALLEN obstacle gets below, but the two use different component
		// classes.
		case TileObject.Type.CAMP_DEAD_PALM:
			tmpTileObject = new GameObject("SP_DeadPalm", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.CAMP_DEAD_PALM);
			break;
		case TileObject.Type.CAMP_FLAG:
			tmpTileObject = new GameObject("SP_Flag", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.CAMP_FLAG);
			break;
		case TileObject.Type.CAMP_RALLY_FLAG:
			tmpTileObject = new GameObject("SP_RallyFlag", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.CAMP_RALLY_FLAG);
			break;
		case TileObject.Type.CAMP_ROCK_LARGE:
			tmpTileObject = new GameObject("SP_RockLarge", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.CAMP_ROCK_LARGE);
			break;
		case TileObject.Type.CAMP_ROCK_MEDIUM:
			tmpTileObject = new GameObject("SP_RockMedium", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.CAMP_ROCK_MEDIUM);
			break;
		case TileObject.Type.CAMP_ROCK_GROUP:
			tmpTileObject = new GameObject("SP_RocksGroup", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.CAMP_ROCK_GROUP);
			break;
		case TileObject.Type.CAMP_ROCK_SMALL:
			tmpTileObject = new GameObject("SP_RockSmall", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.CAMP_ROCK_SMALL);
			break;
		case TileObject.Type.CAMP_SKULL:
			tmpTileObject = new GameObject("SP_Skull", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.CAMP_SKULL);
			break;
		case TileObject.Type.CAMP_TORCH:
			tmpTileObject = new GameObject("SP_Torch", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.CAMP_TORCH);
			break;
		case TileObject.Type.CAMP_TREE:
			tmpTileObject = new GameObject("SP_Tree", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.CAMP_TREE);
			break;
		case TileObject.Type.CAMP_CAMEL_SKELETON:
			tmpTileObject = new GameObject("CamelSkeleton", typeof(Decorations)).GetComponent<Decorations>().SetType(TileObject.Type.CAMP_CAMEL_SKELETON);
			break;
		// The two tents follow the SP_ naming of the camp decorations but have their own component
		// classes, SmallTent and ColonialTent, and no SetType call.
		case TileObject.Type.SMALL_TENT:
			tmpTileObject = new GameObject("SP_SmallTent", typeof(SmallTent)).GetComponent<SmallTent>();
			break;
		case TileObject.Type.COLONIAL_TENT:
			tmpTileObject = new GameObject("SP_ColonialTent", typeof(ColonialTent)).GetComponent<ColonialTent>();
			break;
			
		// Each defense maps to its own component class. INFERNO_TOWER's class and object name are
		// FireTower, so here the enum name does not match the class.
		case TileObject.Type.ARCHER_TOWER:
			tmpTileObject = new GameObject("Archer Tower", typeof(ArcherTower)).GetComponent<ArcherTower>();
			break;
		case TileObject.Type.CANNON:
			tmpTileObject = new GameObject("Cannon", typeof(Cannon)).GetComponent<Cannon>();
			break;
		case TileObject.Type.HIDDEN_TESLA:
			tmpTileObject = new GameObject("HiddenTesla", typeof(HiddenTesla)).GetComponent<HiddenTesla>();
			break;
		case TileObject.Type.MORTAR:
			tmpTileObject = new GameObject("Mortar", typeof(Mortar)).GetComponent<Mortar>();
			break;
		case TileObject.Type.WIZARD_TOWER:
			tmpTileObject = new GameObject("WizardTower", typeof(WizardTower)).GetComponent<WizardTower>();
			break;
		case TileObject.Type.X_BOW:
			tmpTileObject = new GameObject("XBow", typeof(XBow)).GetComponent<XBow>();
			break;
		case TileObject.Type.INFERNO_TOWER:
			tmpTileObject = new GameObject("FireTower", typeof(FireTower)).GetComponent<FireTower>();
			break;

		// SEEKING_AIR_MINE builds a SeekingAirBomb named KamikazePigeon, so the enum, the class
		// and the object name all differ.
		case TileObject.Type.GIANT_BOMB:
			tmpTileObject = new GameObject("GiantBomb", typeof(GiantBomb)).GetComponent<GiantBomb>();
			break;
		case TileObject.Type.SEEKING_AIR_MINE:
			tmpTileObject = new GameObject("KamikazePigeon", typeof(SeekingAirBomb)).GetComponent<SeekingAirBomb>();
			break;
		case TileObject.Type.SPRING_TRAP:
			tmpTileObject = new GameObject("SpringTrap", typeof(SpringTrap)).GetComponent<SpringTrap>();
			break;
		
		// AIR_BOMB maps to AirBomb and AIR_DEFENSE to AirDefense, with object names PigeonBomb and
		// RockThrower that differ from both.
		case TileObject.Type.AIR_BOMB:
			tmpTileObject = new GameObject("PigeonBomb", typeof(AirBomb)).GetComponent<AirBomb>();
			break;
		case TileObject.Type.AIR_DEFENSE:
			tmpTileObject = new GameObject("RockThrower", typeof(AirDefense)).GetComponent<AirDefense>();
			break;
		case TileObject.Type.BOMB:
			tmpTileObject = new GameObject("Bomb", typeof(Bomb)).GetComponent<Bomb>();
			break;
			
		// Obstacles share the Obstacle class and, like decorations, get their type through
		// SetType. Their GameObject names do not follow the enum names; for example, MUSHROOM
		// becomes Bush2 and BUSH becomes Bush1.
		case TileObject.Type.MUSHROOM:
			tmpTileObject = new GameObject("Bush2", typeof(Obstacle)).GetComponent<Obstacle>().SetType(TileObject.Type.MUSHROOM);
			break;
		case TileObject.Type.BUSH:
			tmpTileObject = new GameObject("Bush1", typeof(Obstacle)).GetComponent<Obstacle>().SetType(TileObject.Type.BUSH);
			break;
		case TileObject.Type.TRUNK1:
			tmpTileObject = new GameObject("Tree", typeof(Obstacle)).GetComponent<Obstacle>().SetType(TileObject.Type.TRUNK1);
			break;
		case TileObject.Type.TRUNK2:
			tmpTileObject = new GameObject("DeadPalm", typeof(Obstacle)).GetComponent<Obstacle>().SetType(TileObject.Type.TRUNK2);
			break;
		case TileObject.Type.TRUNK_FALLEN:
			tmpTileObject = new GameObject("CamelSkeleton", typeof(Obstacle)).GetComponent<Obstacle>().SetType(TileObject.Type.TRUNK_FALLEN);
			break;
		case TileObject.Type.SMALL_TREE:
			tmpTileObject = new GameObject("MiniPalm", typeof(Obstacle)).GetComponent<Obstacle>().SetType(TileObject.Type.SMALL_TREE);
			break;
		case TileObject.Type.MEDIUM_TREE:
			tmpTileObject = new GameObject("PalmTree", typeof(Obstacle)).GetComponent<Obstacle>().SetType(TileObject.Type.MEDIUM_TREE);
			break;
		case TileObject.Type.LARGE_TREE:
			tmpTileObject = new GameObject("PalmGroup", typeof(Obstacle)).GetComponent<Obstacle>().SetType(TileObject.Type.LARGE_TREE);
			break;
		// The four SMALL_STONE variants differ only in object name and in the type passed to
		// SetType.
		case TileObject.Type.SMALL_STONE1:
			tmpTileObject = new GameObject("SmallRock", typeof(Obstacle)).GetComponent<Obstacle>().SetType(TileObject.Type.SMALL_STONE1);
			break;
		case TileObject.Type.SMALL_STONE2:
			tmpTileObject = new GameObject("XSmallRocks", typeof(Obstacle)).GetComponent<Obstacle>().SetType(TileObject.Type.SMALL_STONE2);
			break;
		case TileObject.Type.SMALL_STONE3:
			tmpTileObject = new GameObject("TinyRocks", typeof(Obstacle)).GetComponent<Obstacle>().SetType(TileObject.Type.SMALL_STONE3);
			break;
		case TileObject.Type.SMALL_STONE4:
			tmpTileObject = new GameObject("CrackedRock", typeof(Obstacle)).GetComponent<Obstacle>().SetType(TileObject.Type.SMALL_STONE4);
			break;
		case TileObject.Type.PILLAR_STONE:
			tmpTileObject = new GameObject("MediumRock", typeof(Obstacle)).GetComponent<Obstacle>().SetType(TileObject.Type.PILLAR_STONE);
			break;
		case TileObject.Type.LARGE_STONE:
			tmpTileObject = new GameObject("LargeRock", typeof(Obstacle)).GetComponent<Obstacle>().SetType(TileObject.Type.LARGE_STONE);
			break;
		case TileObject.Type.TOMB_STONE:
			tmpTileObject = new GameObject("Grave_Light", typeof(Obstacle)).GetComponent<Obstacle>().SetType(TileObject.Type.TOMB_STONE);
			break;
		case TileObject.Type.DARK_TOMB_STONE:
			tmpTileObject = new GameObject("Grave_Dark", typeof(Obstacle)).GetComponent<Obstacle>().SetType(TileObject.Type.DARK_TOMB_STONE);
			break;
		// BOX_OF_PEARLS is built as an obstacle, not a decoration, so it goes through the Obstacle
		// class.
		case TileObject.Type.BOX_OF_PEARLS:
			tmpTileObject = new GameObject("BoxOfPearls", typeof(Obstacle)).GetComponent<Obstacle>().SetType(TileObject.Type.BOX_OF_PEARLS);
			break;

		// Any type not listed above, including values added to the enum later, gets a bare
		// TileObject component named TileObject, and no type is assigned to it here.
		default:
			tmpTileObject = new GameObject("TileObject", typeof(TileObject)).GetComponent<TileObject>();
			break;
		}
		// Every branch assigns tmpTileObject before this return is reached.
		return tmpTileObject;
	}
}
