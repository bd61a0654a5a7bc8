using System;
using System.Linq;
using UnityEngine;
using Xunit;

// Jobs 68 and 71, the troop families in the match found from Attack!: the wall breaker blows up the wall in its way,
// fliers cross walls, shooters fire from afar, the witch raises skeletons; the mortar and the air defence shell them.
public class BattleTroopsTests : IDisposable
{
	/// <summary>
	/// Each test gets a new instance and so its own game.
	/// </summary>
	readonly GameRun game = new GameRun();

	public void Dispose()
	{
		game.Dispose();
	}

	// A short wall east of the example village, between the troops dropped at the east and the gold storage.
	static readonly string[] WallLine = Enumerable.Range(38, 6).Select(y => "{\"ty\": 7, \"uId\": \"w-" + y + "\", \"ti\": [50, " + y + ", 4, 1, false, \"null\"]}").ToArray();

	// The match found with an army of that many troops of that type, against the example village and these buildings;
	// a tap at that tile drops one of them.
	SoldierBaseObject Drop(int type, int x, int y, params string[] buildings)
	{
		// The army has zeros up to the chosen type and 3 of that type. For example, type 4 gives
		// "0, 0, 0, 0, 3".
		BattleTests.Army(game, string.Join(", ", Enumerable.Range(0, type + 1).Select(i => i == type ? "3" : "0")));
		// Without buildings, the opponent reply is left as it is.
		if (buildings.Length > 0) BattleTests.Opponent(game, buildings);
		BattleTests.OpenAttack(game);
		BattleTests.FindMatch();
		EngineHost.RunFrames(60);
		// Single throws unless the tap dropped exactly one troop.
		return BattleMoreTests.TouchTile(x, y).Single();
	}

	static int WallsStanding()
	{
		// FindObjectsOfType finds only active objects; walls flagged destroyed are left out of the
		// count.
		return UnityEngine.Object.FindObjectsOfType<Wall>().Count(w => !w.isDestroyed);
	}

	[Fact]
	public void WallBreakerBlowsUpTheWallInItsWay()
	{
		SoldierBaseObject breaker = Drop(4, 54, 41, WallLine);
		Assert.IsType<SoldierWallBreaker>(breaker);
		// The loop ends when the breaker is gone, because Unity's == reports a destroyed object as
		// null.
		for (int i = 0; i < 900 && breaker != null; i++) EngineHost.Frame();

		// Assert.Null would see the C# reference, which is still set, so Unity's == is used
		// instead.
		Assert.True(breaker == null);
		Assert.True(WallsStanding() < 6);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void DragonFliesOverTheWallAndBurnsTheStorage()
	{
		SoldierBaseObject dragon = Drop(8, 54, 41, WallLine);
		Assert.IsType<SoldierFly>(dragon);
		for (int i = 0; i < 900 && dragon.state != UnitBaseObject.State.ATTACK; i++) EngineHost.Frame();

		Assert.Equal(UnitBaseObject.State.ATTACK, dragon.state);
		Assert.Equal("GoldStorage", dragon.targetObj.name);
		// All six walls still stand because the flier crossed them.
		Assert.Equal(6, WallsStanding());
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void ArcherShootsArrowsFromAfar()
	{
		SoldierBaseObject archer = Drop(1, 54, 41);
		bool arrowSeen = false;
		for (int i = 0; i < 900 && !arrowSeen; i++)
		{
			EngineHost.Frame();
			arrowSeen = UnityEngine.Object.FindObjectsOfType<UnitBulletPrefab>().Any(b => b.name.StartsWith("Arrow_lvl1"));
		}

		Assert.True(arrowSeen);
		Tile at = Floor.Instance.WorldToTile(archer.transform.position.x, archer.transform.position.z);
		// The archer is dropped at x 54; at x 50 or less it has walked up to the storage instead
		// of shooting from afar.
		Assert.True(at.xPos > 50, "the archer went up to the storage, to " + at.xPos);
		Assert.Empty(EngineHost.Exceptions);
	}

	// The mortar lobs its shells at a ground troop outside its blind ring; the air defence fires its rockets at a dragon.
	[Theory]
	[InlineData(TileObject.Type.MORTAR, 0)]
	[InlineData(TileObject.Type.AIR_DEFENSE, 8)]
	public void DefenceShellsATroopInItsRange(TileObject.Type defence, int unit)
	{
		// The defence stands at 48, 48 and the troop is dropped at 55, 49. Unit 0 is a ground
		// troop; unit 8 is the dragon, as in the flier test.
		SoldierBaseObject troop = Drop(unit, 55, 49, "{\"ty\": " + (int)defence + ", \"uId\": \"d-1\", \"ti\": [48, 48, 4, 1, false, \"null\"]}");
		// The health bar may not exist until the troop is hit, so the loop waits for the bar and
		// for its value to drop below 1.
		for (int i = 0; i < 900 && (troop.healthProgress == null || troop.healthProgress.slider.sliderValue == 1f); i++) EngineHost.Frame();

		Assert.True(troop.healthProgress.slider.sliderValue < 1f);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void WitchRaisesSkeletons()
	{
		Drop(23, 54, 41);
		bool skeletons = false;
		for (int i = 0; i < 900 && !skeletons; i++)
		{
			EngineHost.Frame();
			// Type 23 is dropped; the skeletons it raises show up as type 24.
			skeletons = BattleMoreTests.Troops().Any(t => t.unitType == 24);
		}

		Assert.True(skeletons);
		Assert.Empty(EngineHost.Exceptions);
	}
}
