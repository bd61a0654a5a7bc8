using System;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using Boomlagoon.JSON;
using Sfs2X;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using UnityEngine;
using Xunit;

// Area 5, the battle continued (jobs 64, 66-68, 71, 73, 76): troops dropped by a finger on the ground of the match
// found from the village's Attack! button walk, fight and loot; the cannon shoots them; the end button ends the
// battle, whose result is shown and saved.
public class BattleMoreTests : IDisposable
{
	const string Bar = BattleTests.Fight + "MainUI/SetFight/BottomBar/UnitGrid/";

	readonly GameRun game = new GameRun();

	public void Dispose()
	{
		game.Dispose();
	}

	// The match found with this army, its preparation clock running.
	FightScreen Fight(string units = "10, 5")
	{
		BattleTests.Army(game, units);
		BattleTests.OpenAttack(game);
		FightScreen fight = BattleTests.FindMatch();
		EngineHost.RunFrames(60);
		return fight;
	}

	// The player's finger on the ground at that tile of the map, as the screen shows it; gives the troops on the field.
	internal static SoldierBaseObject[] TouchTile(int x, int y, int frames = 1)
	{
		GameRun.Touch(GameRun.ScreenPoint(Floor.Instance.TileToWorld(x, y)), frames);
		EngineHost.RunFrames(2);
		return Troops();
	}

	internal static SoldierBaseObject[] Troops()
	{
		return UnityEngine.Object.FindObjectsOfType<SoldierBaseObject>().Where(s => !(s is UnitCivilian)).ToArray();
	}

	static JSONObject Bytes(ISFSObject p, string key)
	{
		return JSONObject.Parse(Encoding.UTF8.GetString(p.GetByteArray(key).Bytes));
	}

	// Job 66: a tap on the ground drops one troop of the kind chosen in the bar where the finger is, the bar counts it
	// down and the server hears of it (RELEASE_TROOP); the sniper chosen in the bar drops a sniper; one tapped on the
	// town hall lands beside it, not on it.
	[Fact]
	public void TapDropsTheChosenTroopWhereTheFingerIs()
	{
		Fight();

		SoldierBaseObject[] troops = TouchTile(24, 40);
		Assert.Equal("x9", BattleTests.Label(Bar + "01_1/Unit/Label"));
		SoldierBaseObject troop = Assert.Single(troops);
		Assert.Equal("SoldierMer", troop.name);
		Tile at = Floor.Instance.WorldToTile(troop.transform.position.x, troop.transform.position.z);
		Assert.InRange(at.xPos, 23, 25);
		Assert.InRange(at.yPos, 39, 41);
		Assert.Equal("{\"0\":1}", BattleTests.Sent(Command.RELEASE_TROOP).GetUtfString("releasedTroops"));

		BattleTests.Tap(Bar + "02_2");
		troops = TouchTile(24, 50);
		Assert.Equal(("x9", "x4"), (BattleTests.Label(Bar + "01_1/Unit/Label"), BattleTests.Label(Bar + "02_2/Unit/Label")));
		Assert.Contains(troops, t => t.name == "Sniper");

		troops = TouchTile(41, 41);
		at = Floor.Instance.WorldToTile(troops.Last().transform.position.x, troops.Last().transform.position.z);
		Assert.Equal("x3", BattleTests.Label(Bar + "02_2/Unit/Label"));
		Assert.False(at.xPos >= 40 && at.xPos <= 43 && at.yPos >= 40 && at.yPos <= 43, "dropped on the town hall at " + at.xPos + "," + at.yPos);
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 66's castle troops: the clan castle's slot in the bar, dropped by the town hall, sets the castle down there
	// and lets out the three troops it holds, which run to the town hall and loot it.
	[Fact]
	public void CastleTroopsDroppedComeOutAndLoot()
	{
		System.Text.Json.Nodes.JsonNode load = game.Reply("user_service.80.json");
		load["gameState"]["Objects"]["tile4"] = System.Text.Json.Nodes.JsonNode.Parse("{\"ty\": 28, \"uId\": \"cc-1\", \"ti\": [34, 46, 3, 1, false, \"null\"]}");
		load["gameState"]["Objects"]["nTiles"] = 5;
		load["gameState"]["clanUnits"] = System.Text.Json.Nodes.JsonNode.Parse("{\"units\": [{\"type\": 0, \"level\": 1, \"num\": 3}], \"cap\": 10}");
		game.Reply("user_service.80.json", load);
		Fight();

		BattleTests.Tap(Bar + "16_3");
		TouchTile(41, 37);
		EngineHost.RunFrames(120);
		Assert.Contains("FightScreen/Soldiers/Bunker/lvl10/Sprite [Bunker_lvl10]", Launcher.Screen());
		Assert.Equal(3, Troops().Count(t => t.name == "SoldierMer"));
		Assert.Equal("x0", BattleTests.Label(Bar + "16_3/Unit/Label"));

		string gold = BattleTests.Fight + "MainUI/SetFight/TopLeft/Table/03_Loot/Gold";
		for (int i = 0; i < 900 && BattleTests.Label(gold) == "1,000"; i++) EngineHost.Frame();
		Assert.NotEqual("1,000", BattleTests.Label(gold));
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 66's end of the army: with the last troop dropped, another tap drops nothing and says no troops are left.
	[Fact]
	public void NoTroopLeftIsSaid()
	{
		Fight("1, 0");
		TouchTile(24, 40);
		Assert.Equal("x0", BattleTests.Label(Bar + "01_1/Unit/Label"));

		SoldierBaseObject[] troops = TouchTile(24, 44);

		Assert.Single(troops);
		Assert.Contains("\"No troops left!\"", Launcher.Screen());
		Assert.Empty(EngineHost.Exceptions);
	}

	// Jobs 67 and 68: a dropped troop runs to the nearest building, the town hall, drawn running towards it, turns to
	// attack it, and each blow takes gold from the loot still on offer.
	[Fact]
	public void DroppedTroopRunsToTheTownHallAndLootsIt()
	{
		Fight();
		SoldierBaseObject troop = TouchTile(41, 37).Single();
		tk2dSpriteAnimator animator = troop.characterControl.GetComponentInChildren<tk2dSpriteAnimator>();
		Vector3 start = troop.transform.position;
		EngineHost.RunFrames(60);
		Assert.Equal(UnitBaseObject.State.RUN, troop.state);
		Assert.Equal("TownHall", troop.targetObj.name);
		Assert.StartsWith("SoldierMer_lvl1_Run_", animator.CurrentClip.name);
		Assert.True(Vector3.Distance(troop.transform.position, troop.targetObj.transform.position) < Vector3.Distance(start, troop.targetObj.transform.position));

		for (int i = 0; i < 600 && troop.state != UnitBaseObject.State.ATTACK; i++) EngineHost.Frame();
		EngineHost.RunFrames(60);
		Assert.StartsWith("SoldierMer_lvl1_Attack1_", animator.CurrentClip.name);
		Assert.True(int.Parse(BattleTests.Label(BattleTests.Fight + "MainUI/SetFight/TopLeft/Table/03_Loot/Gold").Replace(",", "")) < 1000);
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 64's stars: troops held down beside the town hall bring it down: a quarter of the village is destroyed and
	// the town hall's star is won.
	[Fact]
	public void FallenTownHallWinsAStar()
	{
		Fight("20, 10");
		TouchTile(41, 37, 60);
		string damage = BattleTests.Fight + "MainUI/SetFight/OverallDamage/";
		for (int i = 0; i < 1800 && BattleTests.Label(damage + "Percent") == "0%"; i++) EngineHost.Frame();
		EngineHost.RunFrames(60);

		Assert.Equal("25%", BattleTests.Label(damage + "Percent"));
		Assert.Equal(("Achievements_StarSmall_Full", "Achievements_StarSmall_Empty"), (BattleTests.Sprite(damage + "Star1"), BattleTests.Sprite(damage + "Star2")));
		Assert.True(ObjectManager.Instance.tileObjects.Single(t => t.type == TileObject.Type.TOWN_HALL).isDestroyed);
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 97: a short wall stands between the dropped troop and the nearest building, the gold storage: the troop's
	// path goes round its end to the storage, never making for the wall, and the wall is left standing.
	[Fact]
	public void TroopWalksRoundAWallToTheNearestBuilding()
	{
		BattleTests.Opponent(game, Enumerable.Range(38, 6).Select(y => "{\"ty\": 7, \"uId\": \"w-" + y + "\", \"ti\": [50, " + y + ", 4, 1, false, \"null\"]}").ToArray());
		Fight();
		SoldierBaseObject troop = TouchTile(54, 41).Single();

		for (int i = 0; i < 900 && troop.state != UnitBaseObject.State.ATTACK; i++)
		{
			EngineHost.Frame();
			Assert.False(troop.targetObj != null && troop.targetObj.IsWall(), "the troop went for the wall");
		}
		Assert.Equal(UnitBaseObject.State.ATTACK, troop.state);
		Assert.Equal("GoldStorage", troop.targetObj.name);
		Assert.Equal(6, UnityEngine.Object.FindObjectsOfType<Wall>().Count(w => !w.isDestroyed));
		Assert.Empty(EngineHost.Exceptions);
	}

	// Jobs 71 and 73: a troop dropped beside the cannon is fired on: shells fly from the cannon, the troop's health bar
	// shows, and it falls; the village is not damaged.
	[Fact]
	public void CannonShellsATroopInRangeUntilItFalls()
	{
		FightScreen fight = Fight();
		SoldierBaseObject troop = TouchTile(30, 41).Single();
		bool shellSeen = false, hurt = false;
		for (int i = 0; i < 900 && troop != null; i++)
		{
			EngineHost.Frame();
			shellSeen |= UnityEngine.Object.FindObjectsOfType<CurveBulletPrefab>().Any(b => b.name.StartsWith("Missile_lvl"));
			hurt |= troop != null && troop.healthProgress != null && troop.healthProgress.gameObject.activeInHierarchy;
		}
		Assert.True(shellSeen);
		Assert.True(hurt);
		Assert.True(troop == null);
		Assert.Equal("0%", BattleTests.Label(BattleTests.Fight + "MainUI/SetFight/OverallDamage/Percent"));
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 76: troops sent in and no star won: the end button asks to surrender; yes shows the defeat with the
	// trophies lost and sends the fight SAVE (lost, the trophies, the troops used, the battle's record for the
	// replay, after the last troops released); Return Home brings the player back to the village of the save's reply,
	// with its trophies, and the next SAVE sends that village.
	[Fact]
	public void SurrenderShowsTheDefeatAndSavesTheFight()
	{
		JsonNode home = game.Reply("user_service.81.4.json");
		home["gameState"]["HUD"]["trophies"] = 408;   // the server's answer to the fight's save: the player's village
		game.Reply("user_service.81.4.json", home);
		Fight();
		TouchTile(24, 40);
		TouchTile(24, 44);
		EngineHost.RunFrames(30);

		BattleTests.Tap(BattleTests.Fight + "MainUI/SetFight/BtnStop");
		EngineHost.RunFrames(20);
		string confirm = "MiscObjects/Director/Container/FightScreen/FightScreenUI/FightScreenUI/Camera/Anchor/PanelPopup/Popup/UIPopup/PopupConfirm/Camera/";
		Assert.Equal("Surrender?", BattleTests.Label(confirm + "Title"));
		Assert.Equal("Surrender and end the battle?", BattleTests.Label(confirm + "Normal/Text"));
		BattleTests.Tap(confirm + "BtnConfirm");
		EngineHost.RunFrames(60);

		Assert.Equal("Defeat", BattleTests.Label(BattleTests.Fight + "PopupResult/Title"));
		Assert.Equal("-12", BattleTests.Label(BattleTests.Fight + "PopupResult/Rewards/04_Trophy/Label"));
		Assert.Equal("{\"0\":2}", BattleTests.Sent(Command.RELEASE_TROOP).GetUtfString("releasedTroops"));
		ISFSObject save = BattleTests.Sent(Command.SAVE);
		Assert.Equal((int)SaveType.FIGHT, save.GetInt("saveType"));
		Assert.False(save.GetBool("isWin"));
		Assert.Equal(-12, save.GetInt("gainedTrophy"));
		Assert.Equal("u-rival", save.GetUtfString("opponentId"));
		Assert.Equal("battle-1", save.GetUtfString("battleId"));
		Assert.True(save.GetByteArray("battleReplayByte").Length > 0);
		Assert.Equal(2, (int)Bytes(save, "battleData").GetArray("units")[0].Number);

		int saves = GameRun.Sent(Command.SAVE).Length;
		BattleTests.Tap(BattleTests.Fight + "PopupResult/BtnReturn");
		for (int i = 0; i < 300 && !Director.Instance.IsGameScreen(); i++) EngineHost.Frame();
		EngineHost.RunFrames(60);
		string screen = Launcher.Screen();
		Assert.Contains("MainUI/TopLeft/Cup/CupLabel \"408\"", screen);
		Assert.Contains("GameScreen/ObjectManager/GoldMine/GoldMine/lvl1/Sprite", screen);
		Assert.DoesNotContain("GameScreen/ObjectManager/Cannon", screen);
		ISFSObject next = GameRun.Sent(Command.SAVE)[saves];
		Assert.Equal("gm-1", Bytes(next, "gameState").GetObject("Objects").GetObject("tile1").GetString("uId"));
		Assert.Empty(EngineHost.Exceptions);
	}
}
