using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Boomlagoon.JSON;
using UnityEngine;
using Xunit;

// Area 8, the support pieces: codecs, data tables and settings, walls, the battle replay record, path finding.
public class SupportTests
{
	static string ResourceText(string path)
	{
		return ((TextAsset)Resources.Load(path, typeof(TextAsset))).text;
	}

	// TextFileManager is internal to the game's assembly, as in the first commit: its static methods are reached by name.
	static object TextFiles(string method, params object[] args)
	{
		return typeof(AchievementReference).Assembly.GetType("TextFileManager").GetMethod(method).Invoke(null, args);
	}

	// Jobs 95, 98, 99: the resources reply comes GZip+Base64 packed; SplashScreen unpacks it and TextFileManager fills the
	// tables and settings from it.
	[Fact]
	public void ResourcesReplyFillsTablesAndSettings()
	{
		TestEngine.Fresh();
		string achievements = ResourceText("Datafiles/Achievements");
		JSONObject resources = new JSONObject();
		resources.Add("Achievements", achievements);
		resources.Add("Setting_android", ResourceText("Datafiles/Setting_android"));
		JSONObject reply = new JSONObject();
		reply.Add("errorCode", 0);
		reply.Add("resources", resources);
		string packed = StringCompressor.Compress(reply.ToString());

		JSONObject json = JSONObject.Parse(StringCompressor.Decompress(packed));
		Assert.True((bool)TextFiles("UpdateAsset", json.GetObject("resources")));

		AchievementReference coffers = AchievementReference.Get((int)AchievementReference.AchievementType.UPGRADE_GOLD_STORAGE, 2);
		Assert.Equal(("Bigger Coffers", 8, 100, 5), (coffers.name, coffers.reqQuantity, coffers.expReward, coffers.gemReward));
		Assert.Null(AchievementReference.Get((int)AchievementReference.AchievementType.UPGRADE_GOLD_STORAGE, 9));

		Assert.Equal(1500, GameConstants.CHANGE_NAME_PRICE);
		Assert.Equal(75, GameConstants.MATCH_COST[3] ^ BuildingReference.random);
		Assert.Equal(new[] { 500, 14000 }, new[] { GameConstants.ENGLISH_PURCHASE_GEMS[0], GameConstants.ENGLISH_PURCHASE_GEMS[4] });
		Assert.Equal(14000, GameConstants.ARABIC_PURCHASE_GEMS[4]);
		Assert.Equal(new[] { 100, 150, 250 }, BuildingReference.listShields.Select(s => s.priceGem).ToArray());
	}

	// Job 95's rules: LZW's repeated-pattern case (a code used in the step that makes it), letters above 255, more codes
	// than a char holds, and the shrinking it is for; and a GZip text longer than one read of the stream.
	[Fact]
	public void CodecsKeepRepeatsAndLongText()
	{
		foreach (string text in new[] { "abababababababab", "TOBEORNOTTOBEORTOBEORNOT", "x", "0\t1\tBigger Coffers\r\n0\t2\tBigger Coffers\r\n", "0\t1\tخزائن أكبر\r\n0\t2\tخزائن أكبر\r\n" })
		{
			Assert.Equal(text, LZWCompression.Decompress(LZWCompression.Compress(text)));
		}
		string table = ResourceText("Datafiles/Achievements");
		Assert.True(LZWCompression.Compress(table).Length < table.Length * 3 / 4);
		// More codes than a char holds: a long text of mixed letters.
		System.Random random = new System.Random(1);
		StringBuilder letters = new StringBuilder();
		for (int i = 0; i < 130000; i++) letters.Append((char)random.Next(32, 127));
		Assert.Equal(letters.ToString(), LZWCompression.Decompress(LZWCompression.Compress(letters.ToString())));

		StringBuilder long_ = new StringBuilder();
		for (int i = 0; i < 20000; i++) long_.Append("row ").Append(i * 7919 % 10007).Append(" é\n");
		Assert.Equal(long_.ToString(), StringCompressor.Decompress(StringCompressor.Compress(long_.ToString())));
	}

	// A wall as the village builds it, short of the screen: its object stays inactive, so TileObject.Awake (which
	// needs the village screen) does not run, and PrepareAfterInit binds the wall's sprite.
	static Wall NewWall(int x, int y)
	{
		GameObject go = new GameObject("Wall");
		go.SetActive(false);
		Wall wall = go.AddComponent<Wall>();
		GameObject sprite = new GameObject("Sprite");
		sprite.transform.parent = go.transform;
		wall.buildingPrefab = go.AddComponent<BuildingPrefab>();
		wall.buildingPrefab.buildingSprite = sprite.AddComponent<BuildingSprite>();
		sprite.AddComponent<tk2dSprite>();
		wall.reference = new BuildingReference();
		wall.startTile = new Tile(x, y);
		wall.PrepareAfterInit();
		return wall;
	}

	static string Sprite(Wall wall)
	{
		return wall.GetComponentInChildren<tk2dSprite>(true).spriteName;
	}

	// Each wall draws its joins towards its upper and right neighbours ("left", "right", "both", else "pillar"),
	// and its neighbours redraw as walls are placed and taken away.
	[Fact]
	public void WallSpritesFollowTheirNeighbours()
	{
		TestEngine.Fresh();
		WallManager.Reset();
		Wall a = NewWall(30, 30);
		WallManager.Add(a, false);
		Assert.Equal("pillar", Sprite(a));

		Wall right = NewWall(31, 30);
		WallManager.Add(right, false);
		Assert.Equal(("right", "pillar"), (Sprite(a), Sprite(right)));

		Wall up = NewWall(30, 29);
		WallManager.Add(up, false);
		Assert.Equal(("both", "pillar"), (Sprite(a), Sprite(up)));
		Assert.True(WallManager.HasWallConnect(up.startTile));

		WallManager.Remove(right);
		Assert.Equal("left", Sprite(a));
		WallManager.Remove(up);
		Assert.Equal("pillar", Sprite(a));
		Assert.False(WallManager.HasWallConnect(a.startTile));
	}

	static List<Vector3> Points(params float[] xz)
	{
		List<Vector3> list = new List<Vector3>();
		for (int i = 0; i < xz.Length; i += 2) list.Add(new Vector3(xz[i], 0f, xz[i + 1]));
		return list;
	}

	// A battle's events as the fight SAVE sends them (battleReplayByte), read back as the replay reads them.
	[Fact]
	public void BattleEventsSavedAreReadBackForTheReplay()
	{
		TestEngine.Fresh();
		// what FightScreen.SetOpponent does for the record (the rest of it needs the village's HUDUser)
		FightScreen.isReplay = false;
		BattleEvent.ClearData();
		int unit, castle;
		BattleEvent.StartTroopEvent(1, 3, 2, false, new Vector3(10f, 0f, 20f), new Vector3(0f, 0f, 1f), out unit);
		BattleEvent.StartTroopEvent(13, 1, 0, false, Vector3.zero, Vector3.zero, out castle);
		List<Vector3> path = Points(10, 20, 12, 22, 14, 24, 16, 26);
		int move = BattleEvent.AddTroopEvent(unit, 1, new Vector3(16f, 0f, 26f), -1, true, path, Points(16, 26));
		BattleEvent.UpdateTroopEvent(move, 2);
		BattleEvent.UnitGetHit(unit, -12.5f, 4, new Vector3(12f, 0f, 22f));
		BattleEvent.UnitIdle(castle);
		BattleEvent.BuildingGetHit(7, 30f, 3, 5);
		BattleEvent.SpellEvent(2, new Vector3(100.6f, 0f, 50f), 8);
		BattleEvent.StopBattle();
		byte[] sent = Utils.ToByteArray(BattleEvent.Save()).Bytes;

		FightScreen.SetReplayData(new JSONObject(), sent);
		Assert.Equal((0, -1), (unit, castle));
		List<TroopEventData> troops = BattleEvent.troopEvents;
		Assert.Equal(new[] { 0, 0, 2, 5 }, troops.Select(e => e.action).ToArray());
		Assert.Equal((1, 3, new Vector3(10f, 0f, 20f), new Vector3(0f, 0f, 1f)), (troops[0].soldierType, troops[0].soldierLevel, troops[0].startLocation, troops[0].snapOffset));
		Assert.Equal(13, troops[1].soldierType);
		Assert.Equal(Points(10, 20, 12, 22), troops[2].movePath);
		Assert.Empty(troops[2].wallPath);
		Assert.Equal((-12.5f, 4, new Vector3(12f, 0f, 22f)), (troops[3].hitDamage, troops[3].getHitType, troops[3].targetPos));
		BuildingEventData hit = Assert.Single(BattleEvent.buildingEvents);
		Assert.Equal((7, 2, 30f, 3, 5), (hit.objectIndex, hit.actionType, hit.hitDamage, hit.getHitType, hit.unitIndex));
		SpellEventData spell = Assert.Single(BattleEvent.spellEvents);
		Assert.Equal((2, new Vector3(100f, 0f, 50f), 8), (spell.spellIndex, spell.addPos, spell.duration));

		BattleEvent.UnitIdle(0);
		Assert.Equal(4, BattleEvent.troopEvents.Count);
	}

	// The replay's older format (no "v") keeps times and positions in thousandths; a spell without a duration lasts 10.
	[Fact]
	public void OldReplaysAreReadFromThousandths()
	{
		TestEngine.Fresh();
		JSONObject old = JSONObject.Parse("{\"time\":93500,\"troop\":[{\"e\":[0,0,1,2,10000,0,20000,0,0,0,-1,0,0,1000,3,0,0,0,2500,2500,1,4000,0,6000,0]}]," +
			"\"building\":[],\"spell\":[{\"e\":[1,40000,70000,0,90000]}]}");
		FightScreen.SetReplayData(new JSONObject(), old);
		Assert.Equal(93.5f, BattleEvent.battleTime);
		TroopEventData deploy = Assert.Single(BattleEvent.troopEvents);
		Assert.Equal((new Vector3(10f, 0f, 20f), new Vector3(0f, 0f, 1f), 2.5f), (deploy.startLocation, deploy.snapOffset, deploy.startTime));
		Assert.Equal(Points(4, 6), deploy.movePath);
		SpellEventData spell = Assert.Single(BattleEvent.spellEvents);
		Assert.Equal((40f, new Vector3(70f, 0f, 90f), 10), (spell.startTime, spell.addPos, spell.duration));
	}

	// A finder's search over a floor map, set up as DijkstraFinder.DoProcess sets it up for a troop; the troop's and the
	// finder's objects stay inactive (their Awake and the floor's tile positions need the battle screen). Returns the
	// tiles walked from the start to the building's tile, read back through the search's parent links.
	static List<TileNode> Search(FloorMap map, int startX, int startY, TileNode building)
	{
		GameObject go = new GameObject("Search");
		go.SetActive(false);
		Floor floor = go.AddComponent<Floor>();
		UnitBaseObject troop = go.AddComponent<UnitBaseObject>();
		PathFinderProcess finder = new PathFinderProcess(go.AddComponent<DijkstraFinder>(), floor, map.GetNumRows(), map.GetNumCols(), 0);
		Assert.True(finder.PrepareData(map, new List<TileNode> { building }, troop, -1, 1));
		finder.ComputePaths(startX, startY);
		List<TileNode> path = new List<TileNode>();
		for (TileNode node = map.GetNode(building.xPos, building.yPos); node != null; node = node.parent) path.Insert(0, node);
		return path;
	}

	// Job 97: the path goes around occupied tiles, and through one wall tile where a wall closes the way.
	[Fact]
	public void PathGoesAroundOccupiedTilesAndThroughAClosedWall()
	{
		TestEngine.Fresh();
		FloorMap floor = new FloorMap(46, 46);
		for (int y = 7; y <= 13; y++) floor.MarkTileAsBlocked(12, y);
		List<TileNode> path = Search(floor, 10, 10, new TileNode(14, 10, 0, 5));
		Assert.Equal((10, 10), (path[0].xPos, path[0].yPos));
		Assert.Equal((14, 10), (path[path.Count - 1].xPos, path[path.Count - 1].yPos));
		Assert.DoesNotContain(path, n => n.blocked);
		Assert.Contains(path, n => n.xPos == 12 && (n.yPos < 7 || n.yPos > 13));
		for (int i = 1; i < path.Count; i++)
		{
			Assert.True(System.Math.Abs(path[i].xPos - path[i - 1].xPos) <= 1 && System.Math.Abs(path[i].yPos - path[i - 1].yPos) <= 1);
		}

		FloorMap closed = new FloorMap(46, 46);
		for (int y = 0; y < 46; y++) closed.SetWallArea(12, y, 1, 1f);
		List<TileNode> through = Search(closed, 10, 10, new TileNode(14, 10, 0, 5));
		Assert.Equal((14, 10), (through[through.Count - 1].xPos, through[through.Count - 1].yPos));
		Assert.Single(through, n => n.IsWall());
	}

	// Job 106: "~name~" in a text of the language table is filled from UIVariables, or from the values the caller
	// gives (as SplashScreen gives the minutes of a maintenance), on a label through its StringProcessor too.
	[Fact]
	public void TextVariablesAreFilledIn()
	{
		string data = TestEngine.Fresh();
		string saved = Path.Combine(data, "English");
		File.WriteAllText(saved, "WELCOME = Welcome back, ~playerName~!\nMAINTENANCE = Back in ~time~ minutes\n");
		Localization.instance.currentLanguage = "English";
		Localization.instance.Init();
		UIVariables.vars["playerName"] = "Bob";
		try
		{
			Assert.Equal("Welcome back, Bob!", StringProcessor.GetProcessString("WELCOME"));
			Assert.Equal("Back in 15 minutes", StringProcessor.GetProcessString("MAINTENANCE", new[] { "time" }, new[] { "15" }));
			Assert.Equal("NO_SUCH_TEXT", StringProcessor.GetProcessString("NO_SUCH_TEXT"));

			GameObject go = new GameObject("Label");
			UILabel label = go.AddComponent<UILabel>();
			StringProcessor processor = go.AddComponent<StringProcessor>();
			processor.ProcessString("WELCOME");
			Assert.Equal("Welcome back, Bob!", label.text);
			UIVariables.vars["playerName"] = "Ann";
			processor.ProcessString("WELCOME");
			Assert.Equal("Welcome back, Ann!", label.text);
		}
		finally
		{
			// the table is kept by a static Localization: read the shipped one again for the tests after this one
			File.Delete(saved);
			Localization.instance.Init();
		}
	}
}
