using System;
using System.Linq;
using System.Text.Json.Nodes;
using Sfs2X.Entities.Data;
using UnityEngine;
using Xunit;

// Area 3, the village's objects (jobs 18, 29, 30, 34): a LOAD reply holding one of each building type, each obstacle
// and grave, and decorations, loaded by the game from its own tables and views.
public class VillageObjectsTests : IDisposable
{
	/// <summary>
	/// Each test gets its own GameRun, and Dispose releases it, so no village state carries from
	/// one test into the next.
	/// </summary>
	readonly GameRun game = new GameRun();

	public void Dispose()
	{
		game.Dispose();
	}

	// The list each building type is saved under (ti[2]): resources, army, other buildings or defences.
	static int ListOf(int type)
	{
		if (type >= 13 && type <= 19) return (int)BuildingReference.ListType.RESOURCES;
		if (type >= 20 && type <= 26 || type >= 33 && type <= 35 || type == 37 || type == 38) return (int)BuildingReference.ListType.ARMY;
		if (type >= 27 && type <= 30 || type == 36) return (int)BuildingReference.ListType.OTHER_BUILDING;
		return (int)BuildingReference.ListType.DEFENSES;
	}

	// A saved object of that type on that tile, in that list and at that level.
	static JsonNode Tile(int type, int x, int y, int list, int level)
	{
		// List and level sit at ti[2] and ti[3]. The uId is built from type, x and y, so two tiles
		// of one type on one spot would share a uId.
		return JsonNode.Parse("{\"ty\": " + type + ", \"uId\": \"o-" + type + "-" + x + "-" + y + "\", \"ti\": [" + x + ", " + y + ", " + list + ", " + level + ", false, \"null\"]}");
	}

	// The example village replaced by one of each building type (the town hall at that level, the others at level 1),
	// each obstacle and grave, and these decorations, five tiles apart.
	public static void EveryObject(GameRun game, int townHall, params int[] decorations)
	{
		JsonNode load = game.Reply("user_service.80.json");
		JsonObject objects = new JsonObject();
		int n = 0;
		Action<int, int, int> add = (type, list, level) =>
		{
			// Eight objects to a row, five tiles apart from (21, 22). For example, n = 9 gives x =
			// 21 + 1·5 = 26 and y = 22 + 1·5 = 27.
			objects["tile" + n] = Tile(type, 21 + n % 8 * 5, 22 + n / 8 * 5, list, level);
			n++;
		};
		// The building types run up to and including INFERNO_TOWER_MULTI.
		for (int type = 0; type <= (int)TileObject.Type.INFERNO_TOWER_MULTI; type++)
		{
			add(type, ListOf(type), type == (int)TileObject.Type.TOWN_HALL ? townHall : 1);
		}
		// Obstacles and graves run from MUSHROOM up to TOTAL, not including TOTAL. Each is saved
		// at level 0.
		for (int type = (int)TileObject.Type.MUSHROOM; type < (int)TileObject.Type.TOTAL; type++)
		{
			add(type, (int)(BuildingReference.IsTombStone((TileObject.Type)type) ? BuildingReference.ListType.GRAVE : BuildingReference.ListType.OBSTACLES), 0);
		}
		foreach (int type in decorations)
		{
			add(type, (int)BuildingReference.ListType.DECORATIONS, 1);
		}
		// nTiles has to equal the number of tile entries written, which is the final n.
		objects["nTiles"] = n;
		load["gameState"]["Objects"] = objects;
		game.Reply("user_service.80.json", load);
	}

	const string Village = "MiscObjects/Director/Container/GameScreen/ObjectManager/";

	// Job 18: a village holding every building type, obstacle, grave and two decorations loads from the game's tables:
	// each object is made from the save at its level and drawn with its view; a town hall past level 3 no longer stops
	// the start.
	[Theory]
	[InlineData(4)]
	[InlineData(10)]
	public void EveryObjectOfTheSaveIsMadeAndDrawn(int townHall)
	{
		EveryObject(game, townHall, (int)TileObject.Type.FLAG, (int)TileObject.Type.FLAG_OMAN);

		string screen = game.Play();

		Assert.Empty(EngineHost.Exceptions);
		// EveryObject replaced the example village's objects, so this is the whole save: 57
		// building, obstacle and grave types plus the two flags.
		Assert.Equal(59, ObjectManager.Instance.tileObjects.Count);
		Assert.All(ObjectManager.Instance.tileObjects, t => Assert.True(t.buildingPrefab.buildingAssets.activeSelf, t.type + " not drawn"));
		// Walls are left out of the view-name check.
		Assert.All(ObjectManager.Instance.tileObjects.Where(t => (int)t.type <= (int)TileObject.Type.INFERNO_TOWER_MULTI && t.type != TileObject.Type.WALL),
			t => Assert.Equal("lvl" + t.level, t.buildingPrefab.buildingAssets.name));
		Assert.Contains(Village + "TownHall/TownHall/lvl" + townHall + "/Sprite [TownHall_lvl" + townHall + "]", screen);
		Assert.Contains(Village + "ArcherTower/SniperTower/lvl1/Sprite [SniperTower_lvl1]", screen);
		Assert.Contains(Village + "ArcherTower/SniperTower/Sniper/Animator_lvl1 [Sniper_lvl1]", screen);
		Assert.Contains(Village + "SpringTrap/HydraulicTrap/lvl1/TrapPlatform [HydraulicTrap_lvl1]", screen);
		Assert.Contains(Village + "XBow/LaserGun/lvl1/Sprite [LaserGun_lvl1]", screen);
		Assert.Contains(Village + "FireTower/FireTower/lvl1/Sprite [FireTower_lvl1]", screen);
		Assert.Contains(Village + "DarkElixirDrill/DarkElixirDrill/lvl1/Sprite [DarkElixirDrill_lvl1]", screen);
		Assert.Contains(Village + "SmallTent/SmallTent/lvl1/Sprite [SmallTent_lvl1]", screen);
		Assert.Contains(Village + "TileObject/Majlis/lvl1/Sprite [Majlis_lvl1]", screen);
		Assert.Contains(Village + "Obstacle/Grave_Dark/lvl1/Sprite [Grave_Dark]", screen);
		Assert.Contains(Village + "Obstacle/BoxOfPearls/lvl1/Sprite [BoxOfPearls]", screen);
		Assert.Contains(Village + "Decorations/Flag/DecoFlag/Sprite [DecoFlag]", screen);
		Assert.Contains(Village + "Decorations/Flag/Oman/Sprite [Oman]", screen);
	}

	// Job 25 with every trainable troop: an army holding one of each (the barracks' and the dark barracks' troops) loads
	// into four camps, each troop drawn by the camps with its own character; the king and queen stand by their altars.
	[Fact]
	public void ArmyOfEveryTroopStandsByTheCampsAndHeroesByTheirAltars()
	{
		JsonNode load = game.Reply("user_service.80.json");
		JsonNode objects = load["gameState"]["Objects"];
		int n = (int)objects["nTiles"];
		// Each entry is type, x, y. The five type-24 tiles are saved at level 3 and the rest at
		// level 1.
		foreach (int[] tile in new[] { new[] { 24, 22, 22 }, new[] { 24, 28, 22 }, new[] { 24, 22, 28 }, new[] { 24, 28, 28 }, new[] { 24, 34, 22 }, new[] { 22, 50, 50 }, new[] { 23, 55, 50 } })
		{
			objects["tile" + n++] = Tile(tile[0], tile[1], tile[2], (int)BuildingReference.ListType.ARMY, tile[0] == 24 ? 3 : 1);
		}
		// the heroes awake at full health (the altars' saved guard, regeneration, sleep times and hit points)
		objects["tile" + (n - 2)]["sd"] = JsonNode.Parse("[true, false, \"null\", \"null\", 1700]");
		objects["tile" + (n - 1)]["sd"] = JsonNode.Parse("[true, false, \"null\", \"null\", 580]");
		objects["nTiles"] = n;
		// Indexed by UnitType. Every barracks and dark-barracks troop is set to one, and all other
		// slots stay 0.
		int[] units = new int[24];
		foreach (SoldierReference.UnitType type in SoldierReference.barrackUnits.Concat(SoldierReference.darkBarrackUnits)) units[(int)type] = 1;
		load["gameState"]["Units"] = JsonNode.Parse("{\"units\": [" + string.Join(", ", units) + "]}");
		game.Reply("user_service.80.json", load);

		string screen = game.Play();

		Assert.Empty(EngineHost.Exceptions);
		// The camp space those troops take up together.
		Assert.Equal(135, ((GameScreen)Director.Instance.CurrentScreen).OcuppiedArmyCampSpace());
		foreach (string troop in new[] { "SoldierMer", "Sniper", "Thief", "Giant", "Detonator", "Quadcopter", "SirMolotov", "Medic", "Dragon", "Knight",
			"JetTrooper", "HoneyBadgerRider", "FireFighter", "Robot", "KittyKid" })
		{
			Assert.Contains("MiscObjects/Director/Container/GameScreen/Units/" + troop + "/Animator_lvl1 [" + troop + "_lvl1]", screen);
		}
		Assert.Contains(Village + "Monkey/Animator_lvl1 [Monkey_lvl1]", screen);
		Assert.Contains(Village + "Monkey/BtnHeroCrown/BtnHeroCrownButton(Clone)/Label \"1\"", screen);
		Assert.Contains(Village + "LanrerixTank/Animator_lvl1 [LanrerixTank_lvl1]", screen);
		Assert.DoesNotContain(Village + "LanrerixTank/Animator_lvl1/SleepingZ", screen);
	}

	const string Bar = "MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/PanelPopup/UIObjectInfoPanel/Buttons/";
	const string Popups = "MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/PanelPopup/Popup/UIPopup/";
	const string Gold = "MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/MainUI/TopRight/Table/01_Gold/CurrencyLabel";

	// The example village with these objects added to its LOAD reply; started; the sign-in reminder closed.
	TileObject[] Load(params JsonNode[] tiles)
	{
		JsonNode load = game.Reply("user_service.80.json");
		JsonNode objects = load["gameState"]["Objects"];
		int n = (int)objects["nTiles"];
		foreach (JsonNode tile in tiles)
		{
			// The tiles are appended after the example village's own, numbered on from its nTiles.
			objects["tile" + n++] = tile;
		}
		objects["nTiles"] = n;
		game.Reply("user_service.80.json", load);
		game.Play();
		// The reminder is closed first so that later taps land on the village.
		GameRun.Tap("DimBg");
		EngineHost.RunFrames(30);
		// The objects come back in the order the tiles were given, each matched by its uId.
		return tiles.Select(t => ObjectManager.Instance.tileObjects.First(o => o.uId == (string)t["uId"])).ToArray();
	}

	// The player taps the object where it stands on the screen.
	static string TapOn(TileObject obj)
	{
		GameRun.Touch(GameRun.ScreenPoint(obj));
		EngineHost.RunFrames(10);
		return Launcher.Screen();
	}

	// The example village with an object of that type added near its town hall, saved with that special data; started.
	TileObject LoadOne(TileObject.Type type, BuildingReference.ListType list, string saved)
	{
		// Saved at level 1 on tile (40, 46).
		JsonNode tile = Tile((int)type, 40, 46, (int)list, 1);
		tile["sd"] = JsonNode.Parse(saved);
		return Load(tile)[0];
	}

	// The player presses that button of the bar; gives what the screen shows those frames later.
	static string Press(string button, int frames)
	{
		GameRun.Tap(button);
		EngineHost.RunFrames(frames);
		return Launcher.Screen();
	}

	// Job 30's rearming: a bomb that went off in a defence is saved broken and lies as rubble; tapped, its bar offers to
	// rearm it; rearmed, it costs the bomb's 250 gold, stands armed again and is saved so.
	[Fact]
	public void BrokenBombIsRearmedForGold()
	{
		TileObject trap = LoadOne(TileObject.Type.BOMB, BuildingReference.ListType.DEFENSES, "[true]");
		Assert.Contains(Village + "Bomb/DestructionBuildings", Launcher.Screen());
		Assert.Contains(Bar + "REARM/Label \"Rearm\"", TapOn(trap));

		string screen = Press("REARM", 90);

		Assert.Empty(EngineHost.Exceptions);
		// The example village starts with 750 gold, so 750 − 250 leaves 500.
		Assert.Contains(Gold + " \"500\"", screen);
		Assert.Contains(Village + "Bomb/Explosives/lvl1/Sprite [Explosives_lvl1]", screen);
		Assert.DoesNotContain(Village + "Bomb/DestructionBuildings", screen);
		Assert.False(((DefensiveBuilding)trap).isBroken);
		Assert.DoesNotContain(Bar + "REARM", TapOn(trap));
	}

	// Job 30's rearming all: with two bombs broken, a broken bomb's bar also offers to rearm all traps; the box asks the
	// 500 gold of both, and confirmed, both stand armed again for those 500 gold.
	[Fact]
	public void TwoBrokenBombsAreRearmedAllForTheirPrice()
	{
		JsonNode first = Tile((int)TileObject.Type.BOMB, 40, 46, (int)BuildingReference.ListType.DEFENSES, 1);
		first["sd"] = JsonNode.Parse("[true]");
		JsonNode second = Tile((int)TileObject.Type.BOMB, 44, 46, (int)BuildingReference.ListType.DEFENSES, 1);
		second["sd"] = JsonNode.Parse("[true]");
		TileObject[] traps = Load(first, second);
		Assert.Contains(Bar + "REARM_ALL/Label \"Rearm All\"", TapOn(traps[0]));

		string screen = Press("REARM_ALL", 30);
		// The price asked is two bombs at 250 each.
		Assert.Contains(Popups + "PopupConfirm/Camera/Normal/Text \"Rearm all traps for 500 gold?\"", screen);

		GameRun.TapPopup("PopupConfirm/Camera/BtnConfirm", 90);
		screen = Launcher.Screen();

		Assert.Empty(EngineHost.Exceptions);
		// 750 − 500 = 250.
		Assert.Contains(Gold + " \"250\"", screen);
		Assert.DoesNotContain(Village + "Bomb/DestructionBuildings", screen);
		Assert.All(traps, t => Assert.False(((DefensiveBuilding)t).isBroken));
	}

	// Job 34: the shop's decorations tab lists the decorations of the game's table with their prices; a flag bought there
	// is placed in the village, drawn with its flag view, and costs its 500 gold.
	[Fact]
	public void FlagBoughtFromTheDecorationsTab()
	{
		const string Tab = "MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/UIShopDecorations/Anchor/Container/Panel/";
		Load();
		GameRun.Tap("BtnShop");
		GameRun.Tap("06_BtnDecoration");
		EngineHost.RunFrames(5);
		string screen = Launcher.Screen();

		// One shop card per entry of the game's decorations table.
		Assert.Equal(BuildingReference.shopDecorations.Length, screen.Split('\n').Count(l => l.StartsWith(Tab) && l.Contains("/Display/FrontDisplay/Background [Shop_Card]")));
		Assert.Contains(Tab + "00_FLAG/Display/FrontDisplay/PriceTag/PriceLabel \"500\"", screen);
		// Prices are shown with a thousands separator.
		Assert.Contains(Tab + "12_FLAG_TELFAZ/Display/FrontDisplay/PriceTag/PriceLabel \"10,000\"", screen);

		GameRun.Tap("00_FLAG");
		EngineHost.RunFrames(5);
		// Confirms placement of the flag being held, using its own confirm button.
		UICamera.Click(ObjectManager.Instance.currentObject.btnConfirm.buttonMessage.gameObject);
		EngineHost.RunFrames(60);
		screen = Launcher.Screen();

		Assert.Empty(EngineHost.Exceptions);
		// 750 − 500 = 250.
		Assert.Contains(Gold + " \"250\"", screen);
		Assert.Contains(Village + "Decorations/Flag/DecoFlag/Sprite [DecoFlag]", screen);
		Assert.Single(ObjectManager.Instance.tileObjects, t => t.type == TileObject.Type.FLAG);
	}

	// Job 34's sale: a flag's bar offers to sell it; the box offers a tenth of its 500 gold; sold, the gold comes back, the
	// flag is gone from the village, and the next save tells the server it went.
	[Fact]
	public void FlagIsSoldForATenthOfItsCost()
	{
		TileObject flag = Load(Tile((int)TileObject.Type.FLAG, 40, 46, (int)BuildingReference.ListType.DECORATIONS, 1))[0];
		Assert.Contains(Bar + "SELL/Label \"Sell\"", TapOn(flag));

		string screen = Press("SELL", 30);
		Assert.Contains(Popups + "PopupConfirm/Camera/Normal/Text \"Sell the Flag for 50 Gold?\"", screen);

		// Waits past one save interval, counted at 30 frames each and with 2 to spare, so a SAVE
		// has gone out before the checks.
		GameRun.TapPopup("PopupConfirm/Camera/BtnConfirm", GameConstants.SAVE_INTERVAL * 30 + 2);
		screen = Launcher.Screen();

		Assert.Empty(EngineHost.Exceptions);
		// 750 + 50 (a tenth of 500) = 800.
		Assert.Contains(Gold + " \"800\"", screen);
		Assert.DoesNotContain(Village + "Decorations", screen);
		Assert.DoesNotContain(ObjectManager.Instance.tileObjects, t => t.type == TileObject.Type.FLAG);
		ISFSObject save = GameRun.Sent(Command.SAVE).Last();
		JsonNode objects = JsonNode.Parse(System.Text.Encoding.UTF8.GetString(save.GetByteArray("gameState").Bytes))["Objects"];
		// The removed uId follows Tile's pattern o-type-x-y, which makes the flag's type 1002.
		Assert.Equal("[\"o-1002-40-46\"]", objects["removed"].ToJsonString());
	}

	const string Gems = "MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/MainUI/TopRight/Table/04_Gem/GemLabel";

	// Job 29: a king hurt in a defence (850 of his 1,700 hit points) sleeps by his altar with a countdown until he has
	// healed; tapped, the altar offers to heal him now, which asks for 2 gems (the 4.5 minutes left); confirmed, he wakes
	// at full health by his altar, the countdown goes and the bar offers to send him to sleep.
	[Fact]
	public void HurtKingHealsNowForGems()
	{
		// the altar's saved guard, regeneration, sleep times and hit points
		string screen = TapOn(LoadOne(TileObject.Type.BARBARIAN_KING_ALTAR, BuildingReference.ListType.ARMY, "[true, false, \"null\", \"null\", 850]"));
		// Only the minutes are matched, so the seconds left on the countdown don't matter.
		Assert.Contains(Village + "BarbarianKingAltar/MonkeyAltar/BuildTimeLabel/UILabel \"4m", screen);
		Assert.DoesNotContain(Village + "Monkey/Animator_lvl1", screen);
		Assert.Contains(Bar + "FINISH_REGEN/Label", screen);

		screen = Press("FINISH_REGEN", 30);
		Assert.Contains(Popups + "PopupNotEnough/Camera/FinishNow/Label \"Heal the Barbarian King now for 2 gems?\"", screen);
		// The gem count before paying; 248 afterwards is 250 − 2.
		Assert.Contains(Gems + " \"250\"", screen);

		GameRun.TapPopup("PopupNotEnough/Camera/FinishNow/FinishBtn", 90);
		screen = Launcher.Screen();

		Assert.Empty(EngineHost.Exceptions);
		Assert.Contains(Gems + " \"248\"", screen);
		Assert.DoesNotContain(Village + "BarbarianKingAltar/MonkeyAltar/BuildTimeLabel", screen);
		Assert.Contains(Village + "Monkey/Animator_lvl1 [Monkey_lvl1]", screen);
		Assert.Contains(Bar + "SLEEP/Label", screen);
		Assert.DoesNotContain(Bar + "FINISH_REGEN", screen);
		// The hero in slot 0 is back to the 1,700 hit points that the test's own comment gives as
		// the king's full health.
		Assert.Equal(1700, UnitTrainingManager.GetHeroHitPoint(0));
	}

	const string Elixir = "MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/MainUI/TopRight/Table/02_Water/LiquidLabel";

	// Job 30's modes and ammunition: an X-bow saved shooting ground troops with 700 of its 1,000 arrows offers to shoot
	// air and ground and to reload; switched, it offers ground only again; reloaded for the 300 elixir of the missing
	// arrows, it says it is full. An inferno tower saved on a single target with full ammunition offers several targets;
	// switched, it offers a single target again. Both are saved in their new state.
	[Fact]
	public void DefencesSwitchModesAndReload()
	{
		JsonNode bow = Tile((int)TileObject.Type.X_BOW, 40, 46, (int)BuildingReference.ListType.DEFENSES, 1);
		// Mode 0 with 700 arrows.
		bow["sd"] = JsonNode.Parse("[0, 700]");
		JsonNode tower = Tile((int)TileObject.Type.INFERNO_TOWER, 46, 46, (int)BuildingReference.ListType.DEFENSES, 1);
		// Mode 0 with 20 ammunition, which the bar reports as full.
		tower["sd"] = JsonNode.Parse("[0, 20]");
		TileObject[] defences = Load(bow, tower);
		string screen = TapOn(defences[0]);
		Assert.Contains(Bar + "ATTACK_GROUND/Label", screen);
		Assert.Contains(Bar + "XBOW_RELOAD/Label", screen);

		screen = Press("ATTACK_GROUND", 10);
		Assert.Contains(Bar + "ATTACK_AIR_GROUND/Label", screen);
		Assert.DoesNotContain(Bar + "ATTACK_GROUND/Label", screen);

		screen = Press("XBOW_RELOAD", 90);
		// 1,000 − 700 = 300 arrows were missing, and the label shows the elixir left after paying
		// for them.
		Assert.Contains(Elixir + " \"300\"", screen);
		Assert.Contains(Bar + "XBOW_FULL_ARROW/Label", screen);

		screen = TapOn(defences[1]);
		Assert.Contains(Bar + "ATTACK_MULTI/Label", screen);
		Assert.Contains(Bar + "INFERNO_FULL_AMMO/Label", screen);

		screen = Press("ATTACK_MULTI", 10);

		Assert.Empty(EngineHost.Exceptions);
		Assert.Contains(Bar + "ATTACK_SINGLE/Label", screen);
		Assert.DoesNotContain(Bar + "ATTACK_MULTI/Label", screen);
		// After the switch and the reload: mode 1 and 1,000 arrows. The tower keeps its 20 and
		// changes only its mode.
		Assert.Equal("[1,1000]", defences[0].SubSave().ToString().Replace(" ", ""));
		Assert.Equal("[1,20]", defences[1].SubSave().ToString().Replace(" ", ""));
	}
}
