using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using Boomlagoon.JSON;
using Sfs2X;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

// Area 5, the battle (jobs 63-65, 77, 94): the started game's village with an army, its Attack! button, the match
// found from the server's LOAD_OPPONENT reply (Launcher/replies/user_service.82.json) and the campaign map.
public class BattleTests : IDisposable
{
	/// <summary>
	/// These are full scene paths for GameObject.Find; renaming any node on a path breaks every
	/// lookup that uses it.
	/// </summary>
	internal const string Fight = "MiscObjects/Director/Container/FightScreen/FightScreenUI/FightScreenUI/Camera/Anchor/Panel/";
	internal const string Campaign = "MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/UICampaign/";
	/// <summary>
	/// Map is built on Campaign, so both constants change together.
	/// </summary>
	internal const string Map = Campaign + "Right/MapPosition/SingleMap/MapNodes/";

	readonly ITestOutputHelper output;
	readonly GameRun game = new GameRun();
	public BattleTests(ITestOutputHelper output) { this.output = output; }

	public void Dispose()
	{
		game.Dispose();
	}

	// The example village's LOAD reply with this army (count per troop type, at level 1) and, if given, this much gold.
	internal static void Army(GameRun game, string units = "10, 5", int gold = -1, string campaigns = null)
	{
		// Reply with one argument reads the canned reply; with two it stores the edited one. Every
		// test calls this before OpenAttack, which starts the game.
		JsonNode load = game.Reply("user_service.80.json");
		// There is one level per troop type, 25 in all, while units may be shorter. For example,
		// "10, 5" gives units [10, 5] and levels [1, 1, ..., 1].
		load["gameState"]["Units"] = JsonNode.Parse("{\"units\": [" + units + "], \"levels\": [" + string.Join(", ", Enumerable.Repeat(1, 25)) + "]}");
		// Only a negative gold keeps the reply's own gold, because 0 is a real amount that one
		// test passes.
		if (gold >= 0) load["gameState"]["HUD"]["hInfo"][2] = gold;
		// Each campaign entry is a quoted string of comma-separated fields. null keeps the reply's
		// campaign data.
		if (campaigns != null) load["gameState"]["Campaigns"] = JsonNode.Parse("{\"campaignData\": [" + campaigns + "]}");
		game.Reply("user_service.80.json", load);
	}

	// The example opponent's village (the LOAD_OPPONENT reply's buildings) with these buildings added.
	internal static void Opponent(GameRun game, params string[] buildings)
	{
		JsonNode match = game.Reply("user_service.82.json");
		JsonNode objects = match["gameState"]["Objects"];
		// New tiles are numbered from the current count on. For example, with nTiles 40, two
		// buildings become tile40 and tile41 and nTiles becomes 42. With no buildings nothing
		// changes.
		int n = (int)objects["nTiles"];
		foreach (string building in buildings) objects["tile" + n++] = JsonNode.Parse(building);
		objects["nTiles"] = n;
		game.Reply("user_service.82.json", match);
	}

	// The player starts the game and taps the village's Attack! button.
	internal static void OpenAttack(GameRun game)
	{
		game.Play();
		Tap("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/MainUI/BottomLeft/BtnAttack");
		// These frames let the attack screen open before its labels are read.
		EngineHost.RunFrames(30);
	}

	// The player taps Find a match and waits for the opponent's village.
	internal static FightScreen FindMatch()
	{
		Tap(Campaign + "Left/Multiplayer/BtnWrapper/BtnFindMatch");
		// This waits at most 300 frames. When the fight screen never comes, the "as" below returns
		// null, which the error-path test relies on.
		for (int i = 0; i < 300 && !(Director.Instance.CurrentScreen is FightScreen); i++) EngineHost.Frame();
		// A few more frames let the fight screen fill its labels.
		EngineHost.RunFrames(5);
		return Director.Instance.CurrentScreen as FightScreen;
	}

	internal static void Tap(string path)
	{
		// The path is the assertion message, so a failed tap names the node.
		Assert.True(UICamera.Click(GameObject.Find(path)), path);
	}

	internal static string Label(string path)
	{
		// GameObject.Find returns null for a missing path, so a wrong path ends in a
		// NullReferenceException here.
		return GameObject.Find(path).GetComponent<UILabel>().text;
	}

	internal static string Sprite(string path)
	{
		return GameObject.Find(path).GetComponent<UISprite>().spriteName;
	}

	internal static ISFSObject Sent(Command command)
	{
		// This takes the last request with that commandId, or null when none was sent; tests use
		// null to prove nothing went out.
		return SmartFox.SentRequests.OfType<ExtensionRequest>().Select(r => r.Params).LastOrDefault(p => p.GetInt("commandId") == (int)command);
	}

	internal void Dump(string tag)
	{
		// Only the first seven lines of each stack trace are logged. Logging fails nothing; the
		// assertion after it does.
		foreach (var e in EngineHost.Exceptions) output.WriteLine(tag + " " + e.ToString().Split('\n').Take(7).Aggregate((a, b) => a + "\n" + b));
	}

	// Job 63: Attack! opens the attack screen with the match cost; Find a match takes that gold, asks the server for an
	// opponent (LOAD_OPPONENT) and opens the opponent's village.
	[Fact]
	public void FindMatchPaysTheCostAndOpensTheOpponentsVillage()
	{
		Army(game);
		OpenAttack(game);
		// The match cost and the trophies come from the example LOAD reply.
		Assert.Equal("50", Label(Campaign + "Left/Multiplayer/MatchCost/Price"));
		Assert.Equal("420", Label(Campaign + "Left/Multiplayer/Trophy/NumTrophy"));

		FightScreen fight = FindMatch();

		Dump("FIND");
		Assert.Empty(EngineHost.Exceptions);
		Assert.NotNull(fight);
		// The trophy count shown is the one sent with LOAD_OPPONENT_DATA.
		Assert.Equal(420, Sent(Command.LOAD_OPPONENT_DATA).GetInt("trophies"));
		// 700 is the village's 750 gold less the 50 the match costs.
		Assert.Equal("700", Label("MiscObjects/Director/Container/FightScreen/TopRightUI/TopRight/Table/01_Gold/CurrencyLabel"));
		Assert.Equal("Rival", Label(Fight + "MainUI/SetFight/TopLeft/Table/01_Name"));
	}

	// Job 63's refusal: with less gold than the match costs, Find a match offers the missing gold for gems instead.
	[Fact]
	public void FindMatchWithTooLittleGoldOffersTheMissingGold()
	{
		// With 20 gold against a cost of 50, the missing amount is 50 - 20 = 30, as the popup
		// says.
		Army(game, gold: 20);
		OpenAttack(game);

		Tap(Campaign + "Left/Multiplayer/BtnWrapper/BtnFindMatch");
		EngineHost.RunFrames(30);

		Assert.Empty(EngineHost.Exceptions);
		string popup = "MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/PanelPopup/Popup/UIPopup/PopupNotEnough/Camera/";
		Assert.Equal("Not enough Gold!", Label(popup + "Title"));
		Assert.Equal("Buy the missing 30 Gold?", Label(popup + "FinishNow/Label"));
		// The refusal sends nothing to the server.
		Assert.Null(Sent(Command.LOAD_OPPONENT_DATA));
		Assert.True(Director.Instance.IsGameScreen());
	}

	// Job 63 under a shield: Find a match first warns that attacking ends the shield; going on finds the match.
	[Fact]
	public void FindMatchUnderAShieldAsksFirst()
	{
		Army(game);
		JsonNode load = game.Reply("user_service.80.json");
		// The shield time is one the game reads as still running, which is what makes the warning
		// popup come first.
		load["shieldActiveTime"] = "2026/01/01 14:00:00";
		game.Reply("user_service.80.json", load);
		OpenAttack(game);

		Tap(Campaign + "Left/Multiplayer/BtnWrapper/BtnFindMatch");
		EngineHost.RunFrames(30);
		string popup = "MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/PanelPopup/Popup/UIPopup/PopupConfirm/Camera/";
		Assert.Equal("Your shield is active", Label(popup + "Title"));
		Assert.Equal("Attacking now removes your shield. Continue?", Label(popup + "Normal/Text"));
		// Nothing is asked of the server until the warning is confirmed.
		Assert.Null(Sent(Command.LOAD_OPPONENT_DATA));

		Tap(popup + "BtnConfirm");
		for (int i = 0; i < 300 && !(Director.Instance.CurrentScreen is FightScreen); i++) EngineHost.Frame();
		Assert.NotNull(Sent(Command.LOAD_OPPONENT_DATA));
		Assert.True(Director.Instance.IsFightScreen());
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 63's Next: during the preparation Next pays the match cost again and asks for another opponent, naming the
	// one left (previousOpponentId), whose village replaces this one.
	[Fact]
	public void NextPaysAgainForAnotherOpponent()
	{
		Army(game);
		OpenAttack(game);
		FightScreen first = FindMatch();
		EngineHost.RunFrames(60);

		Tap(Fight + "MainUI/SetFight/BtnNextAnchor/BtnNext");
		// The wait ends when the current screen is a different object from the first fight screen,
		// so a new fight screen has replaced it.
		for (int i = 0; i < 300 && Director.Instance.CurrentScreen == first; i++) EngineHost.Frame();
		EngineHost.RunFrames(30);

		Assert.Empty(EngineHost.Exceptions);
		Assert.True(Director.Instance.IsFightScreen());
		ISFSObject next = Sent(Command.LOAD_OPPONENT_DATA);
		// Next sends the previous opponent's id and deducts the 50 again.
		Assert.Equal(("u-rival", 50), (next.GetUtfString("previousOpponentId"), next.GetInt("deductValue")));
		// 650 is 700 less the second 50.
		Assert.Equal("650", Label("MiscObjects/Director/Container/FightScreen/TopRightUI/TopRight/Table/01_Gold/CurrencyLabel"));
	}

	// Job 63's error path: the server has no opponent to offer (ATTACK_NOT_AVAILABLE): the player stays home, gets the
	// match cost back and reads why.
	[Fact]
	public void NoOpponentAvailableGivesTheCostBack()
	{
		Army(game);
		// The whole opponent reply is replaced by an error with no gameState, so Opponent cannot
		// be used after this line.
		game.Reply("user_service.82.json", JsonNode.Parse("{\"errorCode\": 11, \"ServerTime\": \"2026/01/01 12:00:10\"}"));
		OpenAttack(game);

		// Here FindMatch waits its 300 frames and returns null.
		FindMatch();

		Assert.Empty(EngineHost.Exceptions);
		Assert.True(Director.Instance.IsGameScreen());
		Assert.NotNull(Sent(Command.LOAD_OPPONENT_DATA));
		EngineHost.RunFrames(30);
		Assert.Contains("/PopupError/Content \"Attacking is not available right now.\"", Launcher.Screen());
		GameRun.Tap("BtnClose");
		EngineHost.RunFrames(30);
		Tap(Campaign + "Right/BtnClose/Btn");
		EngineHost.RunFrames(60);
		// 750 is the 700 left after paying plus the 50 given back.
		Assert.Equal("750", Label("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/MainUI/TopRight/Table/01_Gold/CurrencyLabel"));
	}

	// Jobs 64 and 65: the fight screen shows the opponent, the loot its storages hold, the trophies at stake, the
	// next-match cost, the 30 s preparation clock, and the player's troops in the bar.
	[Fact]
	public void FightScreenShowsOpponentLootTrophiesClockAndTroopBar()
	{
		Army(game);
		OpenAttack(game);
		FindMatch();
		// Like the other waits, this one counts 30 frames per game second.
		EngineHost.RunFrames(120);

		Assert.Empty(EngineHost.Exceptions);
		string set = Fight + "MainUI/SetFight/";
		Assert.Equal("5", Label(set + "TopLeft/Table/01_Name/Level"));
		Assert.Equal(("1,000", "1,000"), (Label(set + "TopLeft/Table/03_Loot/Gold"), Label(set + "TopLeft/Table/03_Loot/Water")));
		Assert.Equal(("30", "-12"), (Label(set + "TopLeft/Table/04_Trophies/Win/Label"), Label(set + "TopLeft/Table/04_Trophies/Lose/Label")));
		Assert.Equal("50", Label(set + "BtnNextAnchor/BtnNext/Cost"));
		Assert.Equal("Battle starts in:", Label(set + "Top/PrepareTimeText"));
		// A few seconds of the 30 s preparation have gone by.
		Assert.Equal("27s", Label(set + "Top/TimeText"));
		Assert.Equal(("x10", "x5"), (Label(set + "BottomBar/UnitGrid/01_1/Unit/Label"), Label(set + "BottomBar/UnitGrid/02_2/Unit/Label")));
		Assert.Equal("Battle_Portriat_Sniper", Sprite(set + "BottomBar/UnitGrid/02_2/Unit/UnitIcon"));
	}

	// Job 64's clock: when the 30 s preparation runs out the battle clock starts at 3 minutes and the game reports
	// the battle to the server (BATTLE_STATUS) while it lasts; when it runs out with no star won, the defeat is shown
	// and saved.
	[Fact]
	public void BattleClockStartsAfterThePreparationAndEndsTheBattle()
	{
		Army(game);
		OpenAttack(game);
		FightScreen fight = FindMatch();
		// 33 * 30 frames is 33 s, past the 30 s preparation.
		EngineHost.RunFrames(33 * 30);

		Assert.True(fight.isBattleStarted);
		Assert.Equal("Battle ends in:", Label(Fight + "MainUI/SetFight/Top/PrepareTimeText"));
		// The 3-minute clock has been running about 3 s, so it reads 2m and some seconds.
		Assert.StartsWith("2m", Label(Fight + "MainUI/SetFight/Top/TimeText"));
		// This waits one second past the first BATTLE_STATUS send time.
		EngineHost.RunFrames((int)GameConstants.SEND_BATLLE_STATUS_FIRST_TIME_SECONDS * 30 + 30);
		Assert.False(Sent(Command.BATTLE_STATUS).GetBool("isHQ"));
		// A troop is sent in before the clock runs out; the defeat and its SAVE below follow that.
		BattleMoreTests.TouchTile(24, 40);
		// 180 * 30 frames is the battle clock's full 3 minutes.
		EngineHost.RunFrames(180 * 30);
		Assert.Equal("Defeat", Label(Fight + "PopupResult/Title"));
		Assert.False(Sent(Command.SAVE).GetBool("isWin"));
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 65's end button: with no troop sent in, ending the battle takes the player straight home, nothing saved.
	[Fact]
	public void EndingWithoutTroopsGoesHome()
	{
		Army(game);
		OpenAttack(game);
		FindMatch();
		// Clearing the sent requests makes the check below see only what the stop button sends.
		SmartFox.SentRequests.Clear();

		Tap(Fight + "MainUI/SetFight/BtnStop");
		for (int i = 0; i < 300 && !Director.Instance.IsGameScreen(); i++) EngineHost.Frame();

		Assert.Empty(EngineHost.Exceptions);
		Assert.True(Director.Instance.IsGameScreen());
		// Only a SAVE with saveType FIGHT counts here; other saves would pass.
		Assert.DoesNotContain(SmartFox.SentRequests.OfType<ExtensionRequest>(), r => r.Params.GetInt("commandId") == (int)Command.SAVE && r.Params.GetInt("saveType") == (int)SaveType.FIGHT);
	}

	// Job 94: the campaign map beside Find a match: the levels won show their stars, the next two are open and later
	// ones locked; the total of stars and the loot still in the selected level are shown, and tapping a level selects it.
	[Fact]
	public void CampaignMapShowsStarsLootAndLockedLevels()
	{
		// The last field is the stars: level 1 has 2 and level 2 has 0. Level 2's 400 and 300 are
		// the loot shown below, and level 1's zeros are the 0 and 0 shown after the tap. The total
		// is 2 + 0 = 2 of 150.
		Army(game, campaigns: "\"1,0,0,0,True,2\", \"2,400,300,0,True,0\"");
		OpenAttack(game);

		Assert.Empty(EngineHost.Exceptions);
		Assert.Equal("The Outpost", Label(Map + "Level_1/CampaignNode/Name"));
		Assert.Equal(new[] { "Achievements_StarSmall_Full", "Achievements_StarSmall_Full", "Achievements_StarSmall_Empty" },
			Enumerable.Range(1, 3).Select(i => Sprite(Map + "Level_1/CampaignNode/Unlocked/StarIcons/" + i)));
		Assert.Equal("2/150", Label(Campaign + "Right/CampaignStar/Label"));
		// At first the level after the last one won is selected.
		Assert.True(GameObject.Find(Map + "Level_2/CampaignNode/Unlocked/Selected").activeInHierarchy);
		Assert.Equal(("400", "300"), (Label(Campaign + "Right/CampaignLoot/Wrapper/Gold/Label"), Label(Campaign + "Right/CampaignLoot/Wrapper/Water/Label")));
		Assert.True(GameObject.Find(Map + "Level_3/CampaignNode/Locked").activeInHierarchy);
		// A locked level has no Unlocked child at all, so Find returns null.
		Assert.Null(GameObject.Find(Map + "Level_3/CampaignNode/Unlocked"));

		Tap(Map + "Level_1/CampaignNode");
		EngineHost.RunFrames(40);
		Assert.True(GameObject.Find(Map + "Level_1/CampaignNode/Unlocked/Selected").activeInHierarchy);
		Assert.Equal(("0", "0"), (Label(Campaign + "Right/CampaignLoot/Wrapper/Gold/Label"), Label(Campaign + "Right/CampaignLoot/Wrapper/Water/Label")));
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 77: a level of the map is attacked: its village (Datafiles/Campaign/Level_1) opens with the campaign's own
	// town hall, the level's name and the loot it still holds, and the player's troops in the bar.
	[Fact]
	public void CampaignLevelOpensFromTheMap()
	{
		Army(game);
		OpenAttack(game);
		Tap(Map + "Level_1/CampaignNode");
		EngineHost.RunFrames(40);

		Tap(Map + "Level_1/CampaignNode/Unlocked/Selected/Button");
		for (int i = 0; i < 300 && !(Director.Instance.CurrentScreen is FightScreen); i++) EngineHost.Frame();
		EngineHost.RunFrames(30);

		Dump("CAMPAIGN");
		Assert.Empty(EngineHost.Exceptions);
		string screen = Launcher.Screen();
		Assert.Contains("MiscObjects/Director/Container/FightScreen/ObjectManager/TownHall/TownHall/lvl2/Sprite [LargeTent_lvl2]", screen);
		Assert.Equal("The Outpost", Label(Fight + "MainUI/SetFight/TopLeft/Table/01_Name"));
		Assert.Equal("500", Label(Fight + "MainUI/SetFight/TopLeft/Table/03_Loot/Gold"));
		Assert.Equal("x10", Label(Fight + "MainUI/SetFight/BottomBar/UnitGrid/01_1/Unit/Label"));
	}
	// Job 77's end: the campaign's town hall, all its village, brought down, the battle ends: The Outpost, which shows 500
	// gold to loot, gives the player its 500 and no more, its loot label counting down to 0, not below; the victory is
	// shown, and the campaign SAVE carries the level's three stars; the third level stays locked until the second is won.
	[Fact]
	public void CampaignLevelWonLootsWhatItShowsAndIsSaved()
	{
		// Starting at 0 gold makes the gold after the win equal the loot, 500.
		Army(game, "20, 10", 0);
		OpenAttack(game);
		Tap(Map + "Level_1/CampaignNode");
		EngineHost.RunFrames(40);
		Tap(Map + "Level_1/CampaignNode/Unlocked/Selected/Button");
		for (int i = 0; i < 300 && !(Director.Instance.CurrentScreen is FightScreen); i++) EngineHost.Frame();
		EngineHost.RunFrames(60);
		Assert.Equal("500", Label(Fight + "MainUI/SetFight/TopLeft/Table/03_Loot/Gold"));
		BattleMoreTests.TouchTile(41, 37, 60);
		string damage = Fight + "MainUI/SetFight/OverallDamage/";
		// This waits at most 3600 frames for the whole village to be destroyed.
		for (int i = 0; i < 3600 && Label(damage + "Percent") != "100%"; i++) EngineHost.Frame();
		// The loot label reads 0 and not a negative number, though the village is fully destroyed.
		Assert.Equal("0", Label(Fight + "MainUI/SetFight/TopLeft/Table/03_Loot/Gold"));
		EngineHost.RunFrames(120);

		Assert.Equal("Victory", Label(Fight + "PopupResult/Title"));
		Assert.Equal("500", Label(Fight + "PopupResult/Rewards/01_Gold/Label"));
		Assert.Equal(500, HUDUser.Instance.GetGold());
		ISFSObject save = Sent(Command.SAVE);
		Assert.Equal((int)SaveType.CAMPAIGN, save.GetInt("saveType"));
		// The campaigns arrive as UTF-8 bytes of JSON.
		string campaigns = Encoding.UTF8.GetString(save.GetByteArray("campaigns").Bytes);
		// Level 1 now has 3 stars, and level 2 follows it.
		Assert.StartsWith("{\"campaignData\":[\"1,0,0,0,True,3\",\"2,", campaigns);
		// No entry for level 3 means it stays locked.
		Assert.DoesNotContain("\"3,", campaigns);
		Assert.Empty(EngineHost.Exceptions);
	}
}
