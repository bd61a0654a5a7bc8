using System;
using System.Linq;
using Sfs2X.Entities.Data;
using UnityEngine;
using Xunit;

// Job 64's stars past the town hall: the troops go on from a fallen building to the next.
public class BattleStarsTests : IDisposable
{
	/// <summary>
	/// xUnit builds a new instance for every test, so each test gets its own GameRun, and Dispose
	/// ends it.
	/// </summary>
	readonly GameRun game = new GameRun();

	public void Dispose()
	{
		game.Dispose();
	}

	// Troops dropped beside the town hall bring it down, then go on to the buildings still standing: half the village
	// falls, then all of it, and the result is a victory with the whole village destroyed, which the SAVE says.
	[Fact]
	public void TroopsGoOnFromTheFallenTownHallToTheNextBuildings()
	{
		// This gives twenty troops of the first type and ten of the second, all at level 1.
		BattleTests.Army(game, "20, 10");
		BattleTests.OpenAttack(game);
		BattleTests.FindMatch();
		EngineHost.RunFrames(60);
		BattleMoreTests.TouchTile(48, 44, 60);
		string damage = BattleTests.Fight + "MainUI/SetFight/OverallDamage/";
		string percent = "0%";
		// The loop stops on the first frame that reads exactly "50%". If the label skips past it,
		// the loop runs all 6000 frames and the assertion on percent fails.
		for (int i = 0; i < 6000 && percent != "50%"; i++)
		{
			EngineHost.Frame();
			percent = BattleTests.Label(damage + "Percent");
		}
		// i counts frames in steps of 30, so this waits at most 6000 frames, checking the screen
		// 200 times.
		for (int i = 0; i < 6000 && !Launcher.Screen().Contains("PopupResult/Title"); i += 30) EngineHost.RunFrames(30);
		EngineHost.RunFrames(60);

		Assert.Equal("50%", percent);
		// More than one destroyed tile shows the troops went on past the first building that fell.
		Assert.True(ObjectManager.Instance.tileObjects.Count(t => t.isDestroyed) > 1);
		Assert.Equal("Victory", BattleTests.Label(BattleTests.Fight + "PopupResult/Title"));
		Assert.Equal("100%", BattleTests.Label(BattleTests.Fight + "PopupResult/TotalDamage/Value"));
		// Sent returns null when no SAVE went out, so this line throws instead of failing the
		// assertion.
		Assert.True(BattleTests.Sent(Command.SAVE).GetBool("isWin"));
		Assert.Empty(EngineHost.Exceptions);
	}
}
