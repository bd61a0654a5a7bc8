using System;
using System.IO;
using System.Linq;
using Boomlagoon.JSON;
using Sfs2X;
using Sfs2X.Requests;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

// Area 5, the battle (jobs 63-78).
public class BattleTests
{
	readonly ITestOutputHelper output;
	public BattleTests(ITestOutputHelper output) { this.output = output; }

	internal static string Data(string name)
	{
		return File.ReadAllText(Path.Combine(TestEngine.Repo, "tests", "data", "battle", name));
	}

	internal void Dump(string tag)
	{
		foreach (var e in EngineHost.Exceptions) output.WriteLine(tag + " " + e.ToString().Split('\n').Take(7).Aggregate((a, b) => a + "\n" + b));
		EngineHost.Exceptions.Clear();
	}

	// The game started and signed in, the player's village data (tests/data/battle/player.json) loaded as the LOAD
	// reply loads it, then the opponent found by LOAD_OPPONENT_DATA handed to the fight screen as UICampaign hands it.
	internal FightScreen EnterFight(string opponentFile = "opponent.json")
	{
		string data = TestEngine.Fresh();
		MyPoolManager.alreadyInit = false;   // the pools went with the old engine: a new start makes them again
		string replies = Path.Combine(data, "replies");
		Directory.CreateDirectory(replies);
		foreach (string f in Directory.GetFiles(Path.Combine(TestEngine.Repo, "Launcher", "replies"))) File.Copy(f, Path.Combine(replies, Path.GetFileName(f)));
		Launcher.Start(EngineHost.ResourcesRoot, data, replies);
		for (int i = 0; i < 300 && (SFSConnector.Self == null || !SFSConnector.Self.IsLoggedIn()); i++) EngineHost.Frame();
		EngineHost.RunFrames(5);
		Dump("START");
		foreach (string name in new[] { "Ibrahim", "Turki", "Mohammed" }) BakeCharacter(name);
		AudioReference.Init();   // the sounds table, which the loading does not read yet
		AccountManager.userId = "u-me";
		AccountManager.username = "Chief";
		SFSConnector.serverTime = new DateTime(2026, 1, 1, 12, 0, 0);
		UnityEngine.Object.FindObjectOfType<GameData>().LoadData(JSONObject.Parse(Data("player.json")));
		// the village's UI, which the fight reaches through UIManager.Instance, put away as leaving the village does
		UIManager village = MyPoolManager.Spawn("GameScreenUIPhone").GetComponent<UIManager>();
		village.Init();
		village.CancelInvoke();
		village.gameObject.SetActive(false);
		EngineHost.RunFrames(2);
		Dump("VILLAGE");
		SmartFox.SentRequests.Clear();
		FightScreen.SetOpponent(JSONObject.Parse(Data(opponentFile)), "u-rival", "Rival", 5, "", "", 0, 900, 1000, 1000, 0, false, 0, 0, 0, 1, null, new[] { 10, 20, 30, -12 });
		Director.Instance.SetScreen((int)Director.ScreenType.FIGHT);
		EngineHost.RunFrames(5);
		return (FightScreen)Director.Instance.CurrentScreen;
	}

	// The villagers of a fight not yet among the launcher's characters: their animation library registered and their
	// animators found, as the editor bakes them.
	internal static void BakeCharacter(string name)
	{
		string folder = "Prefabs/Units/" + name;
		SpriteAnimationManager.Instance.AddToUnit(name + "_SA_lvl1", Resources.Load<tk2dSpriteAnimation>(folder + "/" + name + "_SA_lvl1"), folder);
		GameObject animator = Resources.Load<GameObject>(folder + "/Animator_lvl1");
		animator.GetComponent<SpriteAnimationCache>().FindAnimators(animator);
		GameObject character = Resources.Load<GameObject>("Prefabs/Screens/Common/Characters/" + name);
		character.GetComponent<DortefenCharacter>().shadows = character.GetComponentsInChildren<ShadowClient>();
	}

	internal static string Text(FightScreen fight, string path)
	{
		return fight.transform.Find("FightScreenUI/FightScreenUI/Camera/Anchor/Panel/" + path).GetComponent<UILabel>().text;
	}

	// Jobs 64 and 65: the fight screen opens on the opponent's village with the opponent, the loot its storages hold,
	// the trophies at stake, the next-match cost, the 30 s preparation clock and the player's troops in the bar.
	[Fact]
	public void FightScreenShowsOpponentLootTrophiesClockAndTroopBar()
	{
		FightScreen fight = EnterFight();
		EngineHost.RunFrames(150);

		Assert.Empty(EngineHost.Exceptions);
		Assert.Equal("Rival", Text(fight, "MainUI/SetFight/TopLeft/Table/01_Name"));
		Assert.Equal("5", Text(fight, "MainUI/SetFight/TopLeft/Table/01_Name/Level"));
		Assert.Equal("1,000", Text(fight, "MainUI/SetFight/TopLeft/Table/03_Loot/Gold"));
		Assert.Equal("1,000", Text(fight, "MainUI/SetFight/TopLeft/Table/03_Loot/Water"));
		Assert.Equal(("30", "-12"), (Text(fight, "MainUI/SetFight/TopLeft/Table/04_Trophies/Win/Label"), Text(fight, "MainUI/SetFight/TopLeft/Table/04_Trophies/Lose/Label")));
		Assert.Equal("50", Text(fight, "MainUI/SetFight/BtnNextAnchor/BtnNext/Cost"));
		Assert.Equal("Battle starts in:", Text(fight, "MainUI/SetFight/Top/PrepareTimeText"));
		Assert.Equal("26s", Text(fight, "MainUI/SetFight/Top/TimeText"));
		Assert.Equal("x10", Text(fight, "MainUI/SetFight/BottomBar/UnitGrid/01_1/Unit/Label"));
		Assert.Equal("x5", Text(fight, "MainUI/SetFight/BottomBar/UnitGrid/02_2/Unit/Label"));
		Assert.Equal("Battle_Portriat_Sniper", fight.transform.Find("FightScreenUI/FightScreenUI/Camera/Anchor/Panel/MainUI/SetFight/BottomBar/UnitGrid/02_2/Unit/UnitIcon").GetComponent<UISprite>().spriteName);
	}

	// Job 64's stars: 50 % destroyed gives one, the town hall one, all of it three; the damage label follows and the
	// trophies won are the ones offered for that many stars.
	[Fact]
	public void DestroyedBuildingsGiveStarsForHalfTownHallAndAll()
	{
		FightScreen fight = EnterFight();
		EngineHost.RunFrames(2);

		fight.ChangeTownObject(0f, false);     // the cannon: 25 %
		Assert.Equal((0, 25), (fight.numStars, fight.percentDamage));
		fight.ChangeTownObject(0f, false);     // a storage: 50 %
		Assert.Equal((1, 50), (fight.numStars, fight.percentDamage));
		fight.ChangeTownObject(0f, true);      // the town hall
		Assert.Equal((2, 75), (fight.numStars, fight.percentDamage));
		Assert.Equal(20, fight.CalculateTrophy(true));
		fight.ChangeTownObject(0f, false);     // the last one
		Assert.Equal((3, 100), (fight.numStars, fight.percentDamage));
		Assert.Equal("100%", Text(fight, "MainUI/SetFight/OverallDamage/Percent"));
		Assert.Equal(30, fight.CalculateTrophy(true));
		Assert.Equal(-12, fight.CalculateTrophy(false));
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 76: the preparation runs out, half the village falls and the player ends the battle: the result popup shows
	// the victory, the damage and no trophies, since no troop went in; and with no troop used nothing is saved.
	[Fact]
	public void EndingTheBattleShowsTheResultAndSavesNothingWithoutTroops()
	{
		FightScreen fight = EnterFight();
		EngineHost.RunFrames(33 * 30);
		Assert.True(fight.isBattleStarted);
		Assert.Equal("Battle ends in:", Text(fight, "MainUI/SetFight/Top/PrepareTimeText"));
		fight.ChangeTownObject(0f, false);
		fight.ChangeTownObject(0f, true);

		fight.FightUIManager.StopBattle(false);
		EngineHost.RunFrames(60);

		Assert.Empty(EngineHost.Exceptions);
		Assert.Equal("Victory", Text(fight, "PopupResult/Title"));
		Assert.Equal("50%", Text(fight, "PopupResult/TotalDamage/Value"));
		Assert.Equal("0", Text(fight, "PopupResult/Rewards/04_Trophy/Label"));
		Assert.True(fight.FightUIManager.finishSaveData);
		Assert.DoesNotContain(SmartFox.SentRequests.OfType<ExtensionRequest>(), r => r.Params.GetInt("commandId") == (int)Command.SAVE);
	}
}
