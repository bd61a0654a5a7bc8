using System;
using System.Linq;
using System.Text;
using Boomlagoon.JSON;
using Sfs2X;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

// Area 5, the battle continued (jobs 66-68, 71, 73, 76): troops dropped on the floor walk, fight and loot; the
// cannon shoots them; the fight is saved with the troops used.
public class BattleMoreTests
{
	readonly ITestOutputHelper output;
	readonly BattleTests battle;
	public BattleMoreTests(ITestOutputHelper output) { this.output = output; battle = new BattleTests(output); }

	// The fight entered as BattleTests enters it, with the troops' views baked and the effects table read, as the
	// loading would.
	FightScreen Fight()
	{
		FightScreen fight = battle.EnterFight();
		foreach (string name in new[] { "SoldierMer", "Sniper" }) BattleTests.BakeCharacter(name);
		EffectReference.Init();
		new GameObject("EffectPrefabManager").AddComponent<EffectPrefabManager>();
		battle.Dump("ENTER");
		return fight;
	}

	// The player's troop dropped at a tile, as the floor hands a tap to the screen.
	static SoldierBaseObject Drop(FightScreen fight, int x, int y)
	{
		Assert.True(fight.TouchFloor(new Tile(x, y)));
		return UnityEngine.Object.FindObjectsOfType<SoldierBaseObject>().Last(s => !(s is UnitCivilian));
	}

	static ISFSObject Sent(Command command)
	{
		return SmartFox.SentRequests.OfType<ExtensionRequest>().Last(r => r.Params.GetInt("commandId") == (int)command).Params;
	}

	static JSONObject Bytes(ISFSObject p, string key)
	{
		return JSONObject.Parse(Encoding.UTF8.GetString(p.GetByteArray(key).Bytes));
	}

	// Jobs 66-68: a tap on the floor drops the selected troop (the bar counts it down), it runs to the nearest building,
	// the town hall, turns to attack it, and each blow takes gold from the loot still on offer.
	[Fact]
	public void TappedTroopRunsToTheTownHallAndLootsIt()
	{
		FightScreen fight = Fight();
		SoldierBaseObject troop = Drop(fight, 52, 44);
		Assert.Equal("x9", BattleTests.Text(fight, "MainUI/SetFight/BottomBar/UnitGrid/01_1/Unit/Label"));
		tk2dSpriteAnimator animator = troop.characterControl.GetComponentInChildren<tk2dSpriteAnimator>();
		Vector3 start = troop.transform.position;
		EngineHost.RunFrames(60);
		Assert.Equal(UnitBaseObject.State.RUN, troop.state);
		Assert.Equal("TownHall", troop.targetObj.name);
		Assert.StartsWith("SoldierMer_lvl1_Run_", animator.CurrentClip.name);
		Assert.True(Vector3.Distance(troop.transform.position, troop.targetObj.transform.position) < Vector3.Distance(start, troop.targetObj.transform.position));

		for (int i = 0; i < 600 && troop.state != UnitBaseObject.State.ATTACK; i++) EngineHost.Frame();
		EngineHost.RunFrames(60);
		Assert.Equal("SoldierMer_lvl1_Attack1_Center", animator.CurrentClip.name);
		Assert.True(int.Parse(BattleTests.Text(fight, "MainUI/SetFight/TopLeft/Table/03_Loot/Gold").Replace(",", "")) < 1000);
		Assert.Empty(EngineHost.Exceptions);
	}

	// Jobs 71 and 73: a troop dropped beside the cannon is fired on: shells fly from the cannon, its health bar shows,
	// and it falls; the village is not damaged.
	[Fact]
	public void CannonShellsATroopInRangeUntilItFalls()
	{
		FightScreen fight = Fight();
		SoldierBaseObject troop = Drop(fight, 30, 40);
		bool shellSeen = false;
		for (int i = 0; i < 900 && troop != null; i++)
		{
			EngineHost.Frame();
			shellSeen |= UnityEngine.Object.FindObjectsOfType<CurveBulletPrefab>().Any(b => b.name.StartsWith("Missile_lvl"));
			if (troop != null && troop.healthProgress != null) Assert.True(troop.healthProgress.gameObject.activeInHierarchy);
		}
		Assert.True(shellSeen);
		Assert.True(troop == null);
		Assert.Equal(0, fight.percentDamage);
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 76 with troops used: ending the battle shows the result and sends the fight SAVE, lost with no star, with the
	// troops that went in and the battle's record for the replay.
	[Fact]
	public void EndingAfterDroppingTroopsSavesTheFight()
	{
		FightScreen fight = Fight();
		Drop(fight, 52, 44);
		EngineHost.RunFrames(30);
		fight.FightUIManager.StopBattle(false);
		EngineHost.RunFrames(60);

		Assert.Equal("Defeat", BattleTests.Text(fight, "PopupResult/Title"));
		ISFSObject save = Sent(Command.SAVE);
		Assert.False(save.GetBool("isWin"));
		Assert.Equal(-12, save.GetInt("gainedTrophy"));
		Assert.Equal("u-rival", save.GetUtfString("opponentId"));
		Assert.True(save.GetByteArray("battleReplayByte").Length > 0);
		JSONObject battleData = Bytes(save, "battleData");
		Assert.Equal(1, (int)battleData.GetArray("units")[0].Number);
		Assert.Equal(0, (int)battleData.GetArray("units")[1].Number);
		Assert.Equal(2, (int)battleData.GetArray("unitLevel")[0].Number);
		Assert.Empty(EngineHost.Exceptions);
	}
}
