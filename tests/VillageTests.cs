using System;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Sfs2X;
using Sfs2X.Requests;
using Xunit;

// Area 3, village buildings and map (jobs 17-24, 31-34): the village of the LOAD reply, used as the player uses it.
public class VillageTests : IDisposable
{
	/// <summary>
	/// Paths end at the panel that holds the HUD's corners. Expected strings add TopRight,
	/// TopMiddle or TopLeft and the label to this.
	/// </summary>
	const string HUD = "MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/MainUI/";
	const string UI = "MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/";
	const string Village = "MiscObjects/Director/Container/GameScreen/ObjectManager/";

	readonly GameRun game = new GameRun();

	public void Dispose()
	{
		game.Dispose();
	}

	// The village of the example LOAD reply with the player's gold set; started; gives its object of that type.
	TileObject Start(int gold, TileObject.Type type)
	{
		// The reply is changed and stored back before Play, because the village is built from it
		// when the game starts.
		JsonNode load = game.Reply("user_service.80.json");
		load["gameState"]["HUD"]["hInfo"][2] = gold;
		game.Reply("user_service.80.json", load);
		game.Play();
		// First throws if the save has no object of that type, so a test fails here rather than on
		// a null later.
		return ObjectManager.Instance.tileObjects.First(t => t.type == type);
	}

	// The player taps the building (at the middle of its tiles); gives what the screen shows a third of a second later
	// and then, the HUD's counters settled, two seconds later.
	static string Tap(TileObject obj)
	{
		// Ten frames are a third of a second and sixty are two, so the engine runs thirty frames a
		// second. The frame counts in these tests rely on that.
		GameRun.Touch(GameRun.ScreenPoint(obj));
		EngineHost.RunFrames(10);
		string soon = Launcher.Screen();
		EngineHost.RunFrames(50);
		// Both screens are returned because the flying text is gone by the second one, and the HUD
		// counter has not settled by the first.
		return soon + "\n" + Launcher.Screen();
	}

	// Job 24: the gold mine has produced for the hour since its start (200 an hour at level 1): a tap on it collects the
	// gold, which flies up from the mine and is added to the HUD; its collect mark goes.
	[Fact]
	public void TappingAMineCollectsWhatItProduced()
	{
		// The mine holds 200 after its hour. Collecting it takes the gold from 750 to 950.
		TileObject mine = Start(750, TileObject.Type.GOLD_MINE);
		Assert.Contains(Village + "GoldMine/GoldMine/CollectMarkGoldMine/CollectMarkGoldMineButton(Clone)/Background [Collect_Gold]", Launcher.Screen());

		string screen = Tap(mine);

		Assert.Empty(EngineHost.Exceptions);
		Assert.Contains(HUD + "TopRight/Table/01_Gold/CurrencyLabel \"950\"", screen);
		Assert.Contains("FlyTextHoler/LevelLabel/UILabel \"200\"", screen);
		Assert.DoesNotContain(Village + "GoldMine/GoldMine/CollectMarkGoldMine/CollectMarkGoldMineButton(Clone)/Background", screen);
	}

	// Job 24 with job 23's shared capacity (1,000 gold here): what does not fit stays in the mine; with the storages full
	// a tap collects nothing, tells the player to upgrade the storage and selects the mine.
	[Fact]
	public void CollectingStopsAtTheStorageCapacity()
	{
		// The capacity is 1,000 and the gold 900, so only 100 of the mine's 200 fits. The other
		// 100 stays in the mine.
		TileObject mine = Start(900, TileObject.Type.GOLD_MINE);

		string screen = Tap(mine);

		Assert.Contains(HUD + "TopRight/Table/01_Gold/CurrencyLabel \"1,000\"", screen);
		Assert.Contains("FlyTextHoler/LevelLabel/UILabel \"100\"", screen);
		// The mine keeps what did not fit. That is why the second tap has something to collect and
		// still collects nothing.
		Assert.Equal(100, mine.currentCapacity);

		screen = Tap(mine);

		Assert.Contains(HUD + "TopRight/Table/01_Gold/CurrencyLabel \"1,000\"", screen);
		Assert.Contains("FlyText(Clone)/UILabel \"Your Gold storages are full. Upgrade them to store more.\"", screen);
		Assert.Equal(100, mine.currentCapacity);
		// A tap that collects nothing selects the mine instead.
		Assert.Equal(TileObject.State.SELECTING, mine.state);
		Assert.Empty(EngineHost.Exceptions);
	}

	const string Bar = "MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/PanelPopup/UIObjectInfoPanel/Buttons/";

	// The example village left running (its server answers pings and saves without resetting the clock), the sign-in
	// reminder closed; gives its object of that type.
	TileObject Running(TileObject.Type type)
	{
		foreach (string reply in new[] { "user_service.17.json", "user_service.81.json" })
		{
			JsonNode answer = game.Reply(reply);
			// A "null" ServerTime in the ping and save replies keeps the game's clock where it is,
			// so timed work runs on frames alone.
			answer["ServerTime"] = "null";
			game.Reply(reply, answer);
		}
		game.Play();
		// The start opens the sign-in reminder over a dim. Tapping the dim closes it, so later
		// touches reach the village.
		GameRun.Tap("DimBg");
		EngineHost.RunFrames(30);
		return ObjectManager.Instance.tileObjects.First(t => t.type == type);
	}

	// The running village with the collector of that tile of the example at level 5 (the level collectors boost from)
	// and, if given, that many gems; the collector selected, its bar's Boost is tapped. Gives the collector.
	TileObject OpenBoost(string tile, TileObject.Type type, int gems = -1)
	{
		JsonNode load = game.Reply("user_service.80.json");
		// The collector's level is set to 5, the first level that offers Boost.
		load["gameState"]["Objects"][tile]["ti"][3] = 5;
		load["gameState"]["Objects"][tile]["sd"][0] = "null";
		// A negative count, the default, leaves the save's gems as they are.
		if (gems >= 0) load["gameState"]["HUD"]["hInfo"][5] = gems;
		game.Reply("user_service.80.json", load);
		TileObject collector = Running(type);
		// Two touches are needed: the first collects what the collector holds, and the second
		// selects it and opens its bar.
		GameRun.Touch(GameRun.ScreenPoint(collector));
		EngineHost.RunFrames(10);
		GameRun.Touch(GameRun.ScreenPoint(collector));
		EngineHost.RunFrames(10);
		// This asserts that Boost is on the bar before tapping it, so a missing button fails here
		// and not at the tap.
		Assert.Contains(Bar + "BOOST/Label", Launcher.Screen());
		GameRun.Tap("BOOST");
		EngineHost.RunFrames(10);
		return collector;
	}

	// Job 24's boost: a level-5 gold mine (the level collectors boost from) offers Boost; boosted for its 6 gems it glows,
	// hands over what it holds and then produces twice its 1,000 an hour: 21 gold in the 38 seconds until it is tapped
	// again (a tap puts it down, the next collects).
	[Fact]
	public void LevelFiveMineBoostedForGemsProducesTwiceAsFast()
	{
		TileObject mine = OpenBoost("tile1", TileObject.Type.GOLD_MINE);
		string popup = UI + "PanelPopup/Popup/UIPopup/PopupNotEnough/Camera/";
		Assert.Contains(popup + "Title \"Boost now?\"", Launcher.Screen());
		Assert.Contains(popup + "FinishNow/Label \"Make the production work 2 times faster for 6h?\"", Launcher.Screen());
		GameRun.Tap("FinishBtn");
		EngineHost.RunFrames(30);
		// The gold is read after the boost is paid and the mine's contents handed over, so only
		// what it makes from now on is counted.
		int gold = HUDUser.Instance.GetGold();

		// 36 × 30 frames is 36 seconds. The first Tap adds 2 more, so the second Tap collects 38
		// seconds of production.
		EngineHost.RunFrames(36 * 30);
		string screen = Tap(mine) + Tap(mine);

		// 38 s × 2,000 an hour / 3,600 = 21.1, which rounds down to 21 gold.
		Assert.Equal(gold + 21, HUDUser.Instance.GetGold());
		// 250 gems at the start, less the boost's 6.
		Assert.Contains(HUD + "TopRight/Table/04_Gem/GemLabel \"244\"", screen);
		Assert.Contains(Village + "GoldMine/BoostAnimation [BoostAnimation]", screen);
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 24's boost with no gems: the boost popup's button shows the treasure offer instead; closed, it gives the
	// village back the finger (a drag pans).
	[Fact]
	public void BoostWithTooFewGemsOffersTheTreasureShop()
	{
		OpenBoost("tile2", TileObject.Type.ELIXIR_COLLECTOR, 0);
		GameRun.Tap("FinishBtn");
		EngineHost.RunFrames(30);
		string popup = UI + "PanelPopup/Popup/UIPopup/PopupNotEnough/Camera/";
		Assert.Contains(popup + "Title \"Not enough gems! Get more in the treasure shop?\"", Launcher.Screen());

		GameRun.TapPopup("PopupNotEnough/Camera/BtnClose", 30);
		Vector3 before = Camera.main.transform.position;
		// The drag only moves the camera if the closed popup no longer catches the finger.
		GameRun.Drag(new Vector2(300, 600), new Vector2(100, 500), 10);
		EngineHost.RunFrames(10);
		Assert.NotEqual(before, Camera.main.transform.position);
		Assert.DoesNotContain(popup, Launcher.Screen());
		Assert.Empty(EngineHost.Exceptions);
	}

	// A level-5 mine collected during a boost that has since ended makes twice its rate only until the boost's end.
	[Fact]
	public void MineCollectedInABoostThatHasEndedProducesTwiceAsFastOnlyUntilItsEnd()
	{
		// Collected 12 minutes before the tap (which comes at about 12:00:35), boosted for 6 hours until 6 minutes before it.
		JsonNode load = game.Reply("user_service.80.json");
		load["gameState"]["Objects"]["tile1"]["ti"][3] = 5;
		// The three times are the last collect (11:48:35), the boost's start (05:54:35) and the
		// boost's end (11:54:35), six hours after its start.
		load["gameState"]["Objects"]["tile1"]["sd"] = new JsonArray("2026/01/01 11:48:35", "2026/01/01 05:54:35", "2026/01/01 11:54:35");
		game.Reply("user_service.80.json", load);
		// Gold starts at 0, so the HUD shows exactly what was collected.
		TileObject mine = Start(0, TileObject.Type.GOLD_MINE);

		string screen = Tap(mine);

		int rate = 1000; // gold an hour at level 5 (ResourceBuildings.txt)
		// 6 min doubled is 360 × 2 × 1,000 / 3,600 = 200, and 6 min at the plain rate is 100, for
		// 300 in all. The product comes before the division because 1,000 / 3,600 is 0 in integer
		// arithmetic.
		string gold = "\"" + (6 * 60 * 2 * rate / 3600 + 6 * 60 * rate / 3600) + "\"";
		Assert.Contains(HUD + "TopRight/Table/01_Gold/CurrencyLabel " + gold, screen);
		Assert.Contains("FlyTextHoler/LevelLabel/UILabel " + gold, screen);
		Assert.Empty(EngineHost.Exceptions);
	}

	// The running village with a gold mine bought from the shop and confirmed on its place; gives the new mine.
	TileObject BuyGoldMine()
	{
		// The town hall is only asked for to have the village running. The mine is the one bought.
		Running(TileObject.Type.TOWN_HALL);
		GameRun.Tap("BtnShop");
		GameRun.Tap("05_BtnResources");
		EngineHost.RunFrames(5);
		GameRun.Tap("02_GOLD_MINE");
		EngineHost.RunFrames(5);
		TileObject mine = ObjectManager.Instance.currentObject;
		// A click on the placement's confirm button is what puts the bought mine down and starts
		// its building.
		UICamera.Click(mine.btnConfirm.buttonMessage.gameObject);
		EngineHost.RunFrames(60);
		return mine;
	}

	// Jobs 19, 20 and 22: a gold mine bought and placed costs its 150 elixir, takes the only builder (who walks out to it)
	// and stands behind a fence with a one-minute countdown; when the minute is over the fence goes, the mine stands at
	// level 1, the builder is free again and the player has the 7 experience points of building it.
	[Fact]
	public void BoughtBuildingIsBuiltByABuilder()
	{
		TileObject mine = BuyGoldMine();
		string screen = Launcher.Screen();
		// 600 elixir less the mine's 150.
		Assert.Contains(HUD + "TopRight/Table/02_Water/LiquidLabel \"450\"", screen);
		Assert.Contains(HUD + "TopMiddle/Builder/NumBuilderLabel \"0/1\"", screen);
		Assert.Contains(Village + "GoldMine/Construction_Lanrerix/Construction_Fence_lvl3/Sprite [Construction_Fence_lvl3]", screen);
		Assert.Contains(Village + "GoldMine/GoldMine/BuildTimeLabel/UILabel \"59s\"", screen);
		Assert.Contains("Builders/Worker/Animator_lvl1 [Worker_lvl1]", screen);
		Assert.True(mine.isInConstruction);

		// 1,800 frames are the minute of building.
		EngineHost.RunFrames(1800);
		screen = Launcher.Screen();
		Assert.False(mine.isInConstruction);
		Assert.Equal(1, mine.level);
		Assert.DoesNotContain("Construction_Fence", screen);
		Assert.DoesNotContain("BuildTimeLabel", screen);
		Assert.Contains(HUD + "TopMiddle/Builder/NumBuilderLabel \"1/1\"", screen);
		// 120 experience points plus the 7 for building the mine.
		Assert.Contains(HUD + "TopLeft/Level/ExpLabel \"127\"", screen);
		// There are two mines: the save's one and the bought one.
		Assert.Equal(2, ObjectManager.Instance.tileObjects.Count(t => t.type == TileObject.Type.GOLD_MINE));
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 20's builder limit and job 19's cancel: with the only builder busy, an elixir collector asks to free the builder
	// for a gem; paid, the mine is finished and the builder goes to the collector, which shows cancel and finish-now on its
	// bar; cancelled, the collector leaves the village, half its 150 gold comes back and the builder is free.
	[Fact]
	public void NoFreeBuilderAndCancelGivesHalfBack()
	{
		TileObject mine = BuyGoldMine();
		GameRun.Tap("BtnShop");
		GameRun.Tap("05_BtnResources");
		EngineHost.RunFrames(5);
		GameRun.Tap("00_ELIXIR_COLLECTOR");
		EngineHost.RunFrames(5);
		TileObject second = ObjectManager.Instance.currentObject;
		UICamera.Click(second.btnConfirm.buttonMessage.gameObject);
		// Only 10 frames are run, so the popup is read before anything else closes it. The
		// collector is not under construction while it waits for a builder.
		EngineHost.RunFrames(10);
		string screen = Launcher.Screen();
		string popup = UI + "PanelPopup/Popup/UIPopup/PopupNotEnough/Camera/";
		Assert.Contains(popup + "Title \"All builders are busy\"", screen);
		Assert.Contains(popup + "FinishNow/Label \"Finish the building closest to done now to free its builder?\"", screen);
		Assert.Contains(popup + "FinishNow/FinishBtn/Label \"1\"", screen);
		Assert.False(second.isInConstruction);

		GameRun.Tap("FinishBtn");
		EngineHost.RunFrames(60);
		screen = Launcher.Screen();
		Assert.False(mine.isInConstruction);
		Assert.True(second.isInConstruction);
		// The freed builder costs 1 gem, taking 250 to 249.
		Assert.Contains(HUD + "TopRight/Table/04_Gem/GemLabel \"249\"", screen);
		// 750 gold less the collector's 150.
		Assert.Contains(HUD + "TopRight/Table/01_Gold/CurrencyLabel \"600\"", screen);
		Assert.Contains(HUD + "TopMiddle/Builder/NumBuilderLabel \"0/1\"", screen);

		Assert.Contains(Bar + "CANCEL/Label \"Cancel\"", screen);
		Assert.Contains(Bar + "FINISH_NOW/Label \"Finish Now\"", screen);

		second.CancelUpgrade(); // what the cancel box's confirm does (its view is not built yet)
		EngineHost.RunFrames(60);
		screen = Launcher.Screen();
		// A cancelled building leaves the object list, not just the screen. Only the save's
		// collector is left.
		Assert.DoesNotContain(second, ObjectManager.Instance.tileObjects);
		Assert.Equal(1, ObjectManager.Instance.tileObjects.Count(t => t.type == TileObject.Type.ELIXIR_COLLECTOR));
		// Half the collector's 150, which is 75, comes back: 600 + 75 = 675.
		Assert.Contains(HUD + "TopRight/Table/01_Gold/CurrencyLabel \"675\"", screen);
		Assert.Contains(HUD + "TopMiddle/Builder/NumBuilderLabel \"1/1\"", screen);
		Assert.Empty(EngineHost.Exceptions);
	}

	// Jobs 19, 21 and 22, an upgrade: the mine selected shows the upgrade box (level 2 for 300 elixir, 5 minutes); upgraded,
	// the elixir is spent, the level-1 mine stands inside the fence (no first-build phase) and the builder goes to work;
	// finished now from its bar for gems, the mine is drawn at level 2, and its production restarted empty.
	[Fact]
	public void UpgradedBuildingIsDrawnAtItsNewLevel()
	{
		TileObject mine = Running(TileObject.Type.GOLD_MINE);
		// The first touch collects what the mine holds, and the second selects it. The long run
		// between them lets the collect finish.
		GameRun.Touch(GameRun.ScreenPoint(mine));
		EngineHost.RunFrames(60);
		GameRun.Touch(GameRun.ScreenPoint(mine));
		EngineHost.RunFrames(10);
		GameRun.Tap("UPGRADE_ELIXIR");
		EngineHost.RunFrames(10);
		string box = UI + "PanelPopup/Popup/UIPopup/PopupInfo/";
		string screen = Launcher.Screen();
		Assert.Contains(box + "TitleBackground/Title \"Upgrade to level 2?\"", screen);
		Assert.Contains(box + "UpgradeInfo/UpgradeTime/TimeUpgradeLabel \"5m\"", screen);
		Assert.Contains(box + "UpgradeInfo/UpgradeBtn/Label \"300\"", screen);

		GameRun.Tap("UpgradeBtn");
		EngineHost.RunFrames(60);
		screen = Launcher.Screen();
		Assert.DoesNotContain("PopupInfo", screen);
		Assert.True(mine.isUpgrading);
		// 600 elixir less the upgrade's 300.
		Assert.Contains(HUD + "TopRight/Table/02_Water/LiquidLabel \"300\"", screen);
		Assert.Contains(HUD + "TopMiddle/Builder/NumBuilderLabel \"0/1\"", screen);
		Assert.Contains(Village + "GoldMine/GoldMine/lvl1/Sprite [GoldMine_lvl1]", screen);
		Assert.Contains(Village + "GoldMine/Construction_Lanrerix/Construction_Fence_lvl3/Sprite [Construction_Fence_lvl3]", screen);
		Assert.DoesNotContain("Construction3", screen);
		// The first touch emptied the mine, and nothing is produced while it is upgrading.
		Assert.Equal(0, mine.currentCapacity);

		GameRun.Tap("FINISH_NOW");
		EngineHost.RunFrames(10);
		string popup = UI + "PanelPopup/Popup/UIPopup/PopupNotEnough/Camera/";
		screen = Launcher.Screen();
		Assert.Contains(popup + "FinishNow/Label \"Finish the upgrade of the Gold Mine now for 2 Gems?\"", screen);
		GameRun.Tap("FinishBtn");
		EngineHost.RunFrames(60);
		screen = Launcher.Screen();
		Assert.Equal(2, mine.level);
		Assert.False(mine.isInConstruction);
		Assert.Contains(Village + "GoldMine/GoldMine/lvl2/Sprite [GoldMine_lvl2]", screen);
		Assert.DoesNotContain("GoldMine_lvl1", screen);
		Assert.DoesNotContain("Construction_Fence", screen);
		// 250 gems less the 2 of finishing now.
		Assert.Contains(HUD + "TopRight/Table/04_Gem/GemLabel \"248\"", screen);
		Assert.Contains(HUD + "TopMiddle/Builder/NumBuilderLabel \"1/1\"", screen);
		Assert.Contains(HUD + "TopLeft/Level/ExpLabel \"137\"", screen);
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 32: a small tree of the save, tapped, offers its removal; removed, its 250 elixir is spent and the builder works
	// on it for 10 seconds; then the tree is gone, the builder is free, 3 experience points are won and the gem found in
	// it is added and announced.
	[Fact]
	public void ClearingATreeFindsAGem()
	{
		JsonNode load = game.Reply("user_service.80.json");
		// nTiles counts the tileN entries, so it goes up by one for each tile added to the save.
		load["gameState"]["Objects"]["nTiles"] = 5;
		load["gameState"]["Objects"]["tile4"] = JsonNode.Parse("{\"ty\": 2005, \"uId\": \"ob-1\", \"ti\": [30, 30, 7, 1, false, \"null\"]}");
		game.Reply("user_service.80.json", load);
		TileObject tree = Running(TileObject.Type.SMALL_TREE);
		GameRun.Touch(GameRun.ScreenPoint(tree));
		EngineHost.RunFrames(10);
		string screen = Launcher.Screen();
		Assert.Contains(Village + "Obstacle/TreeSmall/lvl1/Sprite [TreeSmall]", screen);
		Assert.Contains(Village + "Obstacle/TreeSmall/NameLabel/UILabel \"Small Tree\"", screen);
		Assert.Contains(Bar + "REMOVE_ELIXIR/Label \"Remove\"", screen);

		GameRun.Tap("REMOVE_ELIXIR");
		// Two seconds of the tree's ten have gone, and the label shows the rest rounded up.
		EngineHost.RunFrames(60);
		screen = Launcher.Screen();
		// 600 elixir less the removal's 250.
		Assert.Contains(HUD + "TopRight/Table/02_Water/LiquidLabel \"350\"", screen);
		Assert.Contains(HUD + "TopMiddle/Builder/NumBuilderLabel \"0/1\"", screen);
		Assert.Contains(Village + "Obstacle/TreeSmall/BuildTimeLabel/UILabel \"9s\"", screen);

		// 200 frames are about 6.7 s. The seed is set before the work ends at 10 s, and the last
		// 100 frames carry it past the end.
		EngineHost.RunFrames(200);
		UnityEngine.Random.InitState(3);   // the gems are drawn at random as the work ends: from a known seed, one
		EngineHost.RunFrames(100);
		screen = Launcher.Screen();
		Assert.DoesNotContain("TreeSmall", screen);
		Assert.DoesNotContain(tree, ObjectManager.Instance.tileObjects);
		Assert.Contains(HUD + "TopMiddle/Builder/NumBuilderLabel \"1/1\"", screen);
		// 120 experience points plus the 3 for the tree.
		Assert.Contains(HUD + "TopLeft/Level/ExpLabel \"123\"", screen);
		// 250 gems plus the one found.
		Assert.Contains(HUD + "TopRight/Table/04_Gem/GemLabel \"251\"", screen);
		Assert.Contains("FlyText(Clone)/UILabel \"You found a gem in the Small Tree!\"", screen);
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 32's graves: a grave of the save, tapped, pays its 300 elixir, which flies up from it, and fades away.
	[Fact]
	public void TappedGravePaysAndGoes()
	{
		JsonNode load = game.Reply("user_service.80.json");
		load["gameState"]["Objects"]["nTiles"] = 5;
		load["gameState"]["Objects"]["tile4"] = JsonNode.Parse("{\"ty\": " + (int)TileObject.Type.TOMB_STONE + ", \"uId\": \"gr-1\", \"ti\": [30, 30, " + (int)BuildingReference.ListType.GRAVE + ", 1, false, \"null\"]}");
		game.Reply("user_service.80.json", load);
		TileObject grave = Running(TileObject.Type.TOMB_STONE);
		Assert.Contains(Village + "Obstacle/Grave_Light/lvl1/Sprite [Grave_Light]", Launcher.Screen());

		string screen = Tap(grave);
		// The extra two seconds let the grave's fade finish before it is checked to be gone.
		EngineHost.RunFrames(60);
		screen += Launcher.Screen();

		Assert.Empty(EngineHost.Exceptions);
		// 600 elixir plus the grave's 300.
		Assert.Contains(HUD + "TopRight/Table/02_Water/LiquidLabel \"900\"", screen);
		Assert.Contains("UILabel \"300\"", screen);
		Assert.DoesNotContain("Grave_Light", Launcher.Screen());
		Assert.DoesNotContain(grave, ObjectManager.Instance.tileObjects);
	}

	// Job 33, the town hall gate: the ruined clan castle (level 0) shows its upgrade button, but rebuilding it needs town
	// hall 3: the player is told so, no gold is spent and the castle stays a ruin.
	[Fact]
	public void RuinedClanCastleNeedsTownHallThree()
	{
		JsonNode load = game.Reply("user_service.80.json");
		load["gameState"]["Objects"]["nTiles"] = 5;
		load["gameState"]["Objects"]["tile4"] = JsonNode.Parse("{\"ty\": 28, \"uId\": \"cc-1\", \"ti\": [46, 46, 3, 0, false, \"null\"]}");
		game.Reply("user_service.80.json", load);
		TileObject castle = Running(TileObject.Type.CLAN_CASTLE);
		Assert.Contains(Village + "ClanCastle/ClanCastle/lvl0/Sprite [ClanCastle_lvl0]", Launcher.Screen());
		GameRun.Touch(GameRun.ScreenPoint(castle));
		EngineHost.RunFrames(10);
		Assert.Contains(Bar + "UPGRADE_GOLD/Label \"Upgrade\"", Launcher.Screen());

		GameRun.Tap("UPGRADE_GOLD");
		EngineHost.RunFrames(10);
		string screen = Launcher.Screen();
		Assert.Contains("FlyText(Clone)/UILabel \"Upgrade your Town Hall to level 3 first!\"", screen);
		Assert.Equal(0, castle.level);
		Assert.False(castle.isInConstruction);
		// The gold is unchanged at 750, so the refusal comes before any payment.
		Assert.Contains(HUD + "TopRight/Table/01_Gold/CurrencyLabel \"750\"", screen);
		// Not even a build request goes to the server.
		Assert.DoesNotContain(SmartFox.SentRequests.OfType<ExtensionRequest>(), r => r.Params.GetInt("commandId") == (int)Command.BUILD_CLAN_CASTLE);
		Assert.Empty(EngineHost.Exceptions);
	}

	// Jobs 19 and 23: a town hall 3 village whose two gold storages stand at level 6, the last its town hall allows,
	// holds the 25,000 gold that town hall level 4 asks. The upgrade box shows the 1,000 the town hall itself holds;
	// upgraded, the gold is spent and the town hall goes under construction.
	[Fact]
	public void TownHallThreeUpgradesFromItsStorages()
	{
		JsonNode load = game.Reply("user_service.80.json");
		JsonNode objects = load["gameState"]["Objects"];
		// Only the town hall's level is raised to 3. The two storages at level 6 are added as
		// tile4 and tile5.
		objects["tile0"]["ti"][3] = 3;
		objects["tile4"] = JsonNode.Parse("{\"ty\": 16, \"uId\": \"gs-1\", \"ti\": [34, 46, 1, 6, false, \"null\"]}");
		objects["tile5"] = JsonNode.Parse("{\"ty\": 16, \"uId\": \"gs-2\", \"ti\": [46, 46, 1, 6, false, \"null\"]}");
		// tile0 to tile5 make six tiles.
		objects["nTiles"] = 6;
		game.Reply("user_service.80.json", load);
		TileObject hall = Start(91000, TileObject.Type.TOWN_HALL);
		// Start does not close the sign-in reminder as Running does, so the dim is tapped here.
		GameRun.Tap("DimBg");
		EngineHost.RunFrames(30);
		// The maximum is 91,000: the 1,000 the town hall holds and 90,000 in the two storages.
		// Start's 91,000 gold fills them.
		Assert.Contains(HUD + "TopRight/Table/01_Gold/MaxCurrencyLabel \"Max: 91,000\"", Launcher.Screen());

		GameRun.Touch(GameRun.ScreenPoint(hall));
		EngineHost.RunFrames(10);
		GameRun.Tap("UPGRADE_GOLD");
		EngineHost.RunFrames(10);
		string box = UI + "PanelPopup/Popup/UIPopup/PopupInfo/";
		string screen = Launcher.Screen();
		Assert.Contains(box + "CommonInfo/BarGroup/00_InfoBarRow/Label \"Storage capacity: 1000\"", screen);
		Assert.Contains(box + "UpgradeInfo/UpgradeBtn/Label \"25,000\"", screen);

		GameRun.Tap("UpgradeBtn");
		EngineHost.RunFrames(60);
		Assert.Empty(EngineHost.Exceptions);
		Assert.True(hall.isUpgrading);
		// 91,000 less the 25,000 of the upgrade.
		Assert.Contains(HUD + "TopRight/Table/01_Gold/CurrencyLabel \"66,000\"", Launcher.Screen());
	}
}
