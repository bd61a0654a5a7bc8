using System;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

// Area 5, heroes and special defences in battle (jobs 69, 72): the king and queen from their altars are dropped from
// the troop bar of the match found from Attack! and their ability fires from the crown; the opponent's X-bow,
// inferno tower and hidden tesla fire on a troop in range.
public class BattleHeroDefenceTests : IDisposable
{
	const string Bar = BattleTests.Fight + "MainUI/SetFight/BottomBar/UnitGrid/";

	readonly GameRun game = new GameRun();

	public void Dispose()
	{
		game.Dispose();
	}

	// Job 69: with the king's and queen's altars in the village (both awake at full health), the bar holds the king
	// with his level; a touch drops him, he shows his crown, and a tap on his slot fires his ability.
	[Fact]
	public void KingIsDroppedFromTheBarAndHisAbilityFiresFromTheCrown()
	{
		JsonNode load = game.Reply("user_service.80.json");
		JsonNode objects = load["gameState"]["Objects"];
		int n = (int)objects["nTiles"];
		foreach (int type in new[] { (int)TileObject.Type.BARBARIAN_KING_ALTAR, (int)TileObject.Type.ARCHER_QUEEN_ALTAR })
		{
			objects["tile" + n++] = JsonNode.Parse("{\"ty\": " + type + ", \"uId\": \"a-" + type + "\", \"ti\": [" + (type * 5 - 60) + ", 50, " + (int)BuildingReference.ListType.ARMY + ", 1, false, \"null\"], \"sd\": [true, false, \"null\", \"null\", " + (type == 22 ? 1700 : 580) + "]}");
		}
		objects["nTiles"] = n;
		game.Reply("user_service.80.json", load);
		BattleTests.Army(game);
		BattleTests.OpenAttack(game);
		BattleTests.FindMatch();
		EngineHost.RunFrames(60);
		Assert.Equal("1", BattleTests.Label(Bar + "17_3/Unit/HeroLevel/Label"));

		BattleTests.Tap(Bar + "17_3");
		SoldierBaseObject king = BattleMoreTests.TouchTile(24, 40).Single();
		EngineHost.RunFrames(10);
		string screen = Launcher.Screen();
		Assert.Equal("Monkey", king.name);
		Assert.Contains("FightScreen/Soldiers/Monkey/BtnHeroCrown/BtnHeroCrownButton(Clone)/Label \"1\"", screen);
		Assert.Contains("FightScreen/Soldiers/Monkey/HeroHealthBar/", screen);
		Assert.Contains(Bar + "17_3/Unit/HeroSkill [Battle_HeroSkill]", screen);

		// the king's skill (level 1): six barbarians summoned beside him, the crown spent
		BattleTests.Tap(Bar + "17_3");
		EngineHost.RunFrames(30);
		Assert.Equal(6, BattleMoreTests.Troops().Count(t => t.name == "SoldierMer"));
		Assert.DoesNotContain(Bar + "17_3/Unit/HeroSkill", Launcher.Screen());
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 72: the opponent's hidden tesla, X-bow (its saved ammo) or inferno tower (its ramping damage), standing
	// where the cannon was, fires on a troop dropped beside it: its shots hurt the troop (its health bar shows) until
	// it falls.
	[Theory]
	[InlineData(TileObject.Type.HIDDEN_TESLA, "")]
	[InlineData(TileObject.Type.X_BOW, ", \"sd\": [0, 100]")]
	[InlineData(TileObject.Type.INFERNO_TOWER, ", \"sd\": [0, 100]")]
	public void SpecialDefenceFiresOnATroopInRange(TileObject.Type type, string saved)
	{
		// the example opponent's cannon replaced by that defence
		JsonNode match = game.Reply("user_service.82.json");
		match["gameState"]["Objects"]["tile1"] = JsonNode.Parse("{\"ty\": " + (int)type + ", \"uId\": \"sd-1\", \"ti\": [34, 40, " + (int)BuildingReference.ListType.DEFENSES + ", 1, false, \"null\"]" + saved + "}");
		game.Reply("user_service.82.json", match);
		BattleTests.Army(game);
		BattleTests.OpenAttack(game);
		BattleTests.FindMatch();
		EngineHost.RunFrames(60);
		SoldierBaseObject troop = BattleMoreTests.TouchTile(30, 41).Single();
		bool hurt = false, shot = false;
		for (int i = 0; i < 900 && troop != null; i++)
		{
			EngineHost.Frame();
			shot |= UnityEngine.Object.FindObjectsOfType<BulletPrefab>().Any();
			hurt |= troop != null && troop.healthProgress != null && troop.healthProgress.gameObject.activeInHierarchy;
		}
		Assert.Empty(EngineHost.Exceptions);
		Assert.True(shot);
		Assert.True(hurt);
		Assert.True(troop == null);
	}
}
