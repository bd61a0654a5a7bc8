using System;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using Sfs2X;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using UnityEngine;
using Xunit;

// Jobs 25-28, 31, 36-37, 39-40, 42-46, 53, 91-92, 96: the village's army, shop and edit screens, reached from the
// started village by the player's clicks on its buttons and taps on its buildings.
public class ArmyShopEditTests : IDisposable
{
	const string UI = "MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/";
	const string HUD = UI + "Panel/MainUI/";
	const string Popups = UI + "PanelPopup/Popup/UIPopup/";
	const string Village = "MiscObjects/Director/Container/GameScreen/ObjectManager/";
	const string Camp = "{\"ty\": 24, \"uId\": \"ac-1\", \"ti\": [30, 30, 2, 1, false, \"null\"]}";
	const string Barrack = "{\"ty\": 20, \"uId\": \"br-1\", \"ti\": [50, 30, 2, 1, false, \"null\"]}";
	const string Lab = "{\"ty\": 25, \"uId\": \"lab-1\", \"ti\": [50, 40, 2, 1, false, \"null\"]}";
	const string Tree = "{\"ty\": 2005, \"uId\": \"ob-1\", \"ti\": [22, 44, 7, 1, false, \"null\"]}";
	const string Factory = "{\"ty\": 26, \"uId\": \"sf-1\", \"ti\": [40, 50, 2, 1, false, \"null\"], \"sd\": [\"null\", \"null\", 0, \"null\", \"null\", \"null\", \"null\", \"null\", \"null\", \"null\"]}";

	readonly GameRun game = new GameRun();

	public void Dispose()
	{
		game.Dispose();
		ChapterManager.Reset();
	}

	// The example village with these buildings added to its LOAD reply, this elixir and these gems; started, the sign-in
	// reminder of the start closed.
	string Start(int elixir, int gems, params string[] buildings)
	{
		JsonNode load = game.Reply("user_service.80.json");
		JsonNode objects = load["gameState"]["Objects"];
		int n = (int)objects["nTiles"];
		foreach (string building in buildings)
		{
			objects["tile" + n++] = JsonNode.Parse(building);
		}
		objects["nTiles"] = n;
		load["gameState"]["HUD"]["hInfo"][3] = elixir;
		load["gameState"]["HUD"]["hInfo"][5] = gems;
		load["gameState"]["Units"] = JsonNode.Parse("{\"units\": [0, 0, 0, 0, 0], \"levels\": [1, 1, 1, 1, 1]}");
		game.Reply("user_service.80.json", load);
		game.Play();
		GameRun.Tap("DimBg");
		EngineHost.RunFrames(30);
		Assert.Empty(EngineHost.Exceptions);
		return Launcher.Screen();
	}

	// Elixir storages at that level (3 holds 6,000), in a row from that tile, to hold the elixir a test needs.
	static string[] Storages(int count, int level = 3)
	{
		return Enumerable.Range(0, count).Select(i => "{\"ty\": 17, \"uId\": \"es-" + i + "\", \"ti\": [" + (22 + i * 4) + ", 56, 1, " + level + ", false, \"null\"]}").ToArray();
	}

	// The example village's town hall at that level.
	void TownHall(int level)
	{
		JsonNode load = game.Reply("user_service.80.json");
		load["gameState"]["Objects"]["tile0"]["ti"][3] = level;
		game.Reply("user_service.80.json", load);
	}

	// The player taps a building of that type on the village.
	static void Select(TileObject.Type type)
	{
		TileObject building = ObjectManager.Instance.tileObjects.First(t => t.type == type);
		GameRun.Touch(GameRun.ScreenPoint(building));
		EngineHost.RunFrames(10);
	}

	// The player taps the button of that name and the game runs a second.
	static string Tap(string name, int frames = 30)
	{
		GameRun.Tap(name);
		EngineHost.RunFrames(frames);
		return Launcher.Screen();
	}

	// The player clicks the object at that path and the game runs a second.
	static string Click(string path, int frames = 30)
	{
		Assert.True(UICamera.Click(GameObject.Find(path)), "no " + path);
		EngineHost.RunFrames(frames);
		return Launcher.Screen();
	}

	// The game state of the last full save the game sent.
	static JsonNode LastSave()
	{
		return GameRun.Sent(Command.SAVE).Where(p => p.ContainsKey("gameState"))
			.Select(p => JsonNode.Parse(Encoding.UTF8.GetString(p.GetByteArray("gameState").Bytes))).Last();
	}

	// Job 36: the main screen's buttons show their art, and each opens its screen: the shop, the treasure shop, the
	// layouts, the settings, the achievements, the inbox and the leaderboard; each closes back to the village.
	[Fact]
	public void MainScreenButtonsOpenTheirScreens()
	{
		string screen = Start(600, 250);
		foreach (string button in new[] { "TopLeft/BtnAchievements/Background [Btn_Achievements]", "TopLeft/BtnGooglePlay/Background [Btn_GooglePlay]",
			"TopRight/Table/04_Gem/BtnShopTreasure/Background [Btn_AddGem]", "BottomLeft/BtnInbox/Background [Btn_Inbox]",
			"BottomRight/BtnEditVillage/Background [Btn_EditVillage]", "BottomRight/BtnLeaderboard/Background [Btn_Leaderboard]",
			"BottomRight/BtnSetting/Background [Btn_Setting]" })
		{
			Assert.Contains(HUD + button, screen);
		}

		screen = Tap("BtnShop");
		Assert.Contains(UI + "Panel/UIShopPhone/Anchor/Container/Panel/01_BtnArmy/Label \"Army\"", screen);
		screen = Click(UI + "Panel/UIShopPhone/UICamera/Anchor/Panel/TopPanel/BtnClose/Btn");
		Assert.Contains(HUD + "BottomRight/BtnShop/Label \"Shop\"", screen);

		screen = Tap("BtnShopTreasure");
		Assert.Contains(UI + "Panel/UIShopTreasure/UICamera/Anchor/Panel/TopPanel/TitleLabel \"Treasure\"", screen);
		screen = Click(UI + "Panel/UIShopTreasure/UICamera/Anchor/Panel/TopPanel/BtnClose/Btn");
		Assert.Contains(HUD + "BottomRight/BtnShop/Label \"Shop\"", screen);

		screen = Tap("BtnEditVillage");
		Assert.Contains(UI + "Panel/PopupEditVillage/Title \"Village Layouts\"", screen);
		Assert.DoesNotContain(HUD, screen);
		screen = Click(UI + "Panel/PopupEditVillage/BtnClose");
		Assert.Contains(HUD + "BottomRight/BtnShop/Label \"Shop\"", screen);

		screen = Tap("BtnSetting");
		Assert.Contains(Popups + "PopupSettings", screen);
		Tap("DimBg");

		screen = Tap("BtnAchievements");
		Assert.Contains(Popups + "PopupAchievements", screen);
		Tap("DimBg");

		screen = Tap("BtnInbox");
		Assert.Contains(Popups + "PopupInbox", screen);
		Tap("DimBg");

		screen = Tap("BtnLeaderboard");
		Assert.Contains(Popups + "PopupLeaderboard", screen);
		Tap("DimBg");
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 40: a shield from the shop's shield tab costs gems: the one-day shield asks for its 100 gems, saying what a
	// shield does, and paying them starts the shield, shown on the HUD, and saves.
	[Fact]
	public void ShieldIsBoughtForGems()
	{
		Start(600, 250);
		Tap("BtnShop");
		string screen = Tap("03_BtnShield");
		string cards = UI + "Panel/UIShopShield/Anchor/Container/Panel/";
		Assert.Contains(cards + "0/Display/FrontDisplay/PriceTag/PriceLabel \"100\"", screen);
		Assert.Contains(cards + "2/Display/FrontDisplay/BuildingIcon [Store_Shield_level03]", screen);

		screen = Tap("0");
		Assert.Contains(Popups + "PopupNotEnough/Camera/FinishNow/FinishBtn/Label \"100\"", screen);
		Assert.Contains(Popups + "PopupNotEnough/Camera/FinishNow/Label \"No one can attack your village while the shield lasts. Its time is added to a shield still active.\"", screen);
		screen = Tap("FinishBtn", 60);

		Assert.Empty(EngineHost.Exceptions);
		Assert.Equal(150, HUDUser.Instance.GetGem());
		Assert.NotNull(HUDUser.Instance.GetShieldActiveTime());
		Assert.Contains(HUD + "TopRight/Table/04_Gem/GemLabel \"150\"", screen);
		Assert.DoesNotContain(HUD + "TopMiddle/Shield/ShieldLabel \"None\"", screen);
		Assert.NotEmpty(GameRun.Sent(Command.SAVE));
	}

	// Jobs 27 and 43: the idle laboratory's "Research" opens its list of troops and spells with their prices; the
	// barbarian's card shows the next level's cost and time, and researching it spends the elixir and starts the
	// laboratory's countdown; paying the gems the popup asks finishes it: the troop is a level up, and the save says so.
	[Fact]
	public void LaboratoryResearchStartsAndFinishes()
	{
		TownHall(3);
		Start(55000, 1000, new[] { Lab, Barrack }.Concat(Storages(2, 6)).ToArray());
		string lab = Village + "Laboratory/Laboratory/";
		string popup = Popups + "PopupResearch/";

		string screen = Click(lab + "StatusImage/StatusImageButton(Clone)");
		Assert.Contains(popup + "UpgradeList/Bottom/ResearchItemList/000_0/Unlocked/MatchRequire/PriceLabel \"50,000\"", screen);
		screen = Tap("000_0");
		Assert.Contains(popup + "UnitInfo/UpgradeTime/Label \"6h\"", screen);
		screen = Tap("BtnUpgrade", 60);

		Assert.Empty(EngineHost.Exceptions);
		Assert.Equal(5000, HUDUser.Instance.GetWater());
		Assert.Contains(popup + "UpgradeList/Top/Upgrading/UnitName \"Barbarian <Level 2>\"", screen);
		Assert.Contains(popup + "UpgradeList/Top/Upgrading/BtnFinishUpgrade/Label \"72\"", screen);
		Assert.Contains(lab + "TrainingUnitIcon/TrainingUnitIconImage(Clone) [Training_Portrait_Soldier]", screen);
		Assert.Equal(1, UnitTrainingManager.GetUnitLevel(0));

		Tap("BtnFinishUpgrade");
		screen = Tap("FinishBtn", 60);

		Assert.Empty(EngineHost.Exceptions);
		Assert.Equal(2, UnitTrainingManager.GetUnitLevel(0));
		Assert.Equal(928, HUDUser.Instance.GetGem());
		Assert.DoesNotContain(lab + "TrainingUnitIcon", screen);
		Manager.gameData.Save();
		Assert.Equal(2, (int)LastSave()["Units"]["levels"][0]);
	}

	// Jobs 28 and 44: the idle spell factory's "Create" opens its spells; the lightning spell chosen is queued ("1x"), its
	// elixir spent and its brewing shown on the factory; the finish button pays the gems it shows: the spell is ready,
	// the factory full.
	[Fact]
	public void SpellIsBrewedAndFinished()
	{
		TownHall(5);
		Start(19000, 1000, new[] { Factory }.Concat(Storages(2, 4)).ToArray());
		string factory = Village + "SpellFactory/SpellFactory/";
		string popup = Popups + "PopupCreateSpells/CreateSpellPanel/";

		string screen = Click(factory + "StatusImage/StatusImageButton(Clone)");
		Assert.Contains(popup + "SpellList/00_16/Info/Bottom/GoldLabel \"15000\"", screen);
		Assert.Contains(popup + "Table/02_SpellReadyNum \"0/1\"", screen);
		screen = Tap("00_16");

		Assert.Empty(EngineHost.Exceptions);
		// 19,000 held, less the spell's 15,000
		Assert.Equal(4000, HUDUser.Instance.GetWater());
		Assert.Contains(popup + "SpellList/00_16/Info/Num \"1x\"", screen);
		Assert.Contains(popup + "Top/TopRight/BtnFinishNow/Label \"20\"", screen);
		Assert.Contains(factory + "TrainingUnitIcon/TrainingUnitIconImage(Clone) [Training_Portrait_Bomb]", screen);

		screen = Tap("BtnFinishNow", 60);

		Assert.Empty(EngineHost.Exceptions);
		Assert.Equal(1, UnitTrainingManager.GetUnit(16));
		Assert.Equal(980, HUDUser.Instance.GetGem());
		Assert.DoesNotContain(factory + "TrainingUnitIcon", screen);
		Assert.Contains(popup + "Table/02_SpellReadyNum \"1/1\"", screen);
		Assert.Contains(popup + "SpellReadyList/00_16/SpellIcon [AirSupport_Icon_Bomb]", screen);
		Assert.Contains(factory + "StatusImage/StatusImageButton(Clone)/Label \"Full\"", screen);
	}

	// Job 75: the jump and freeze spells need spell factory levels 4 and 5; a level-5 factory at town hall 9, whose four
	// storages and town hall hold 25,000 elixir, offers both, and brews the freeze spell, the dearest.
	[Fact]
	public void LevelFiveSpellFactoryBrewsTheFreezeSpell()
	{
		TownHall(9);
		string screen = Start(25000, 1000, new[] { Factory.Replace("2, 1, false", "2, 5, false") }.Concat(Storages(4)).ToArray());
		string popup = Popups + "PopupCreateSpells/CreateSpellPanel/";
		Assert.Contains(Village + "SpellFactory/SpellFactory/lvl5/Sprite [SpellFactory_lvl5]", screen);

		screen = Click(Village + "SpellFactory/SpellFactory/StatusImage/StatusImageButton(Clone)");
		Assert.Contains(popup + "Table/02_SpellReadyNum \"0/5\"", screen);
		Assert.Contains(popup + "SpellList/03_19/Info/Bottom/GoldLabel \"23000\"", screen);
		screen = Tap("04_20");

		Assert.Empty(EngineHost.Exceptions);
		Assert.Equal(1000, HUDUser.Instance.GetWater());
		Assert.Contains(popup + "SpellList/04_20/Info/Num \"1x\"", screen);
	}

	// Job 39: the shop's army, defences and decorations tabs list their buildings with time, count and price; a cannon
	// chosen from the defences closes the shop and stands to be placed; confirmed, it costs its 250 gold and is built by
	// the builder over its minute.
	[Fact]
	public void CannonBoughtFromTheDefencesIsPlacedAndBuilt()
	{
		Start(600, 250, Barrack);
		string shop = UI + "Panel/UIShop";
		Tap("BtnShop");
		string screen = Tap("01_BtnArmy");
		Assert.Contains(shop + "Army/Anchor/Container/Panel/01_BARRACK/Display/FrontDisplay/MatchRequire/Build/BuildNumber \"1/2\"", screen);
		Assert.Contains(shop + "Army/Anchor/Container/Panel/02_LABORATORY/Display/FrontDisplay/English/NameLabel \"Laboratory\"", screen);
		Click(shop + "Army/UICamera/Anchor/Panel/TopPanel/BtnClose/Btn");
		Tap("BtnShop");
		screen = Tap("06_BtnDecoration");
		Assert.Contains(shop + "Decorations/Anchor/Container/Panel/00_FLAG/Display/FrontDisplay/English/NameLabel \"Flag\"", screen);
		Click(shop + "Decorations/UICamera/Anchor/Panel/TopPanel/BtnClose/Btn");
		Tap("BtnShop");
		screen = Tap("02_BtnDefenses");
		string cannonCard = shop + "Defenses/Anchor/Container/Panel/00_CANNON/Display/FrontDisplay/";
		Assert.Contains(cannonCard + "MatchRequire/TimeLabel \"1m\"", screen);
		Assert.Contains(cannonCard + "MatchRequire/Build/BuildNumber \"0/2\"", screen);
		Assert.Contains(cannonCard + "PriceTag/PriceLabel \"250\"", screen);

		screen = Tap("00_CANNON", 5);
		Assert.DoesNotContain("UIShopDefenses", screen);
		TileObject cannon = ObjectManager.Instance.currentObject;
		Assert.Equal(TileObject.Type.CANNON, cannon.type);
		Assert.Equal(TileObject.State.SELECTING, cannon.state);
		UICamera.Click(cannon.btnConfirm.buttonMessage.gameObject);
		EngineHost.RunFrames(60);
		screen = Launcher.Screen();
		Assert.Equal(500, HUDUser.Instance.GetGold());
		Assert.True(cannon.isInConstruction);
		Assert.Contains(Village + "Cannon/Cannon/BuildTimeLabel/UILabel", screen);

		EngineHost.RunFrames(1800);
		Assert.False(cannon.isInConstruction);
		Assert.Equal(1, cannon.level);
		Assert.DoesNotContain(Village + "Cannon/Construction_Lanrerix", Launcher.Screen());
		Assert.Empty(EngineHost.Exceptions);
	}

	// Jobs 39 and 28: a town hall 5 and its two elixir storages hold 13,000 elixir; the shop's spell factory asks 8,000
	// of it, and placed and confirmed it is built.
	[Fact]
	public void SpellFactoryIsBoughtAtTownHallFive()
	{
		TownHall(5);
		string screen = Start(13000, 250, Storages(2));
		Assert.Contains(HUD + "TopRight/Table/02_Water/MaxLiquidLabel \"Max: 13,000\"", screen);
		Tap("BtnShop");
		screen = Tap("01_BtnArmy");
		Assert.Contains(UI + "Panel/UIShopArmy/Anchor/Container/Panel/03_SPELL_FACTORY/Display/FrontDisplay/PriceTag/PriceLabel \"8,000\"", screen);

		Tap("03_SPELL_FACTORY", 5);
		TileObject factory = ObjectManager.Instance.currentObject;
		UICamera.Click(factory.btnConfirm.buttonMessage.gameObject);
		EngineHost.RunFrames(60);

		Assert.Empty(EngineHost.Exceptions);
		Assert.Equal(TileObject.Type.SPELL_FACTORY, factory.type);
		Assert.True(factory.isInConstruction);
		Assert.Equal(5000, HUDUser.Instance.GetWater());
	}

	// Job 40: the builder's hut from the resources tab costs gems (500 for the second); bought and placed it is a second
	// builder at once, and the gems are spent.
	[Fact]
	public void BuildersHutIsBoughtForGems()
	{
		Start(600, 1000);
		Tap("BtnShop");
		string screen = Tap("05_BtnResources");
		Assert.Contains(UI + "Panel/UIShopResources/Anchor/Container/Panel/04_BUILDERS_HUT/Display/FrontDisplay/PriceTag/PriceLabel \"500\"", screen);

		Tap("04_BUILDERS_HUT", 5);
		TileObject hut = ObjectManager.Instance.currentObject;
		Assert.Equal(TileObject.Type.BUILDERS_HUT, hut.type);
		UICamera.Click(hut.btnConfirm.buttonMessage.gameObject);
		EngineHost.RunFrames(90);
		screen = Launcher.Screen();

		Assert.Empty(EngineHost.Exceptions);
		Assert.Equal(500, HUDUser.Instance.GetGem());
		Assert.Contains(HUD + "TopMiddle/Builder/NumBuilderLabel \"2/2\"", screen);
		Assert.Equal(2, ObjectManager.Instance.tileObjects.Count(t => t.type == TileObject.Type.BUILDERS_HUT));
	}

	// The example village at town hall level 5, where two layouts are open, with an army camp, a spell factory and these.
	string StartAtTownHallFive(params string[] more)
	{
		TownHall(5);
		return Start(600, 250, new[] { Camp, Factory }.Concat(more).ToArray());
	}

	// The layouts the game sent to the server: each SAVE of saveType LAYOUTS, the layout it holds read back.
	static VillageLayout.LayoutMap[] SentLayouts()
	{
		return GameRun.Sent(Command.SAVE).Where(p => p.ContainsKey("layouts")).Select(p =>
		{
			ISFSArray layouts = p.GetSFSArray("layouts");
			int i = Enumerable.Range(0, layouts.Size()).First(k => !layouts.IsNull(k));
			return ProtoVillageLayoutLoader.deserializeProtoObject<VillageLayout.LayoutMap>(layouts.GetByteArray(i).Bytes);
		}).ToArray();
	}

	// Jobs 45 and 96: the layouts popup shows the active layout, an empty second one and a third that needs town hall 7;
	// the active one copied onto the empty one is sent to the server as that layout's protobuf bytes, holding every
	// movable building at its place; made active, the copy is the village's layout and the popup says so.
	[Fact]
	public void LayoutIsCopiedAndMadeActive()
	{
		StartAtTownHallFive();
		string popup = UI + "Panel/PopupEditVillage/";
		string screen = Tap("BtnEditVillage");
		Assert.Contains(popup + "Layouts/Layout1/ActiveLabel", screen);
		Assert.Contains(popup + "Layouts/Layout2/Empty \"Empty\"", screen);
		Assert.Contains(popup + "Layouts/Layout3/TownHallRequire", screen);
		Assert.DoesNotContain(popup + "Layouts/Layout2/ActiveLabel", screen);

		Tap("BtnCopyLayout");
		screen = Click(popup + "Layouts/Layout2");

		Assert.Empty(EngineHost.Exceptions);
		VillageLayout.LayoutMap copy = SentLayouts().Single();
		Assert.Equal(2, copy.index);
		TileObject camp = ObjectManager.Instance.tileObjects.First(t => t.type == TileObject.Type.ARMY_CAMP);
		Assert.Equal((30, 30), (copy.layoutMap[camp.uId].xPos, copy.layoutMap[camp.uId].yPos));
		Assert.Equal(ObjectManager.Instance.tileObjects.Count(t => t.CanMoveInEditMode()), copy.layoutMap.Count);
		Assert.DoesNotContain(popup + "Layouts/Layout2/Empty", screen);

		Click(popup + "Layouts/Layout2");
		screen = Tap("BtnSetActiveLayout");
		Assert.Empty(EngineHost.Exceptions);
		Assert.Equal(2, HUDUser.Instance.layout);
		Assert.Contains(popup + "Layouts/Layout2/ActiveLabel", screen);
		Assert.DoesNotContain(popup + "Layouts/Layout1/ActiveLabel", screen);
	}

	// Job 45: a layout copied onto one that is not empty asks first; confirmed, the copy replaces it on the server.
	[Fact]
	public void LayoutCopiedOntoAUsedOneAsksFirst()
	{
		StartAtTownHallFive();
		string popup = UI + "Panel/PopupEditVillage/";
		Tap("BtnEditVillage");
		Tap("BtnCopyLayout");
		Click(popup + "Layouts/Layout2");
		Click(popup + "Layouts/Layout1");
		Tap("BtnCopyLayout");
		string screen = Click(popup + "Layouts/Layout2");
		Assert.Contains(Popups + "PopupReplaceLayout/Text \"Replace this layout with the copied one?\"", screen);
		Assert.Single(SentLayouts());

		screen = Click(Popups + "PopupReplaceLayout/BtnConfirm");
		Assert.Empty(EngineHost.Exceptions);
		Assert.Equal(new[] { 2, 2 }, SentLayouts().Select(l => l.index).ToArray());
		Assert.DoesNotContain("PopupReplaceLayout", screen);
	}

	// Job 46: in the edit mode of a layout, "remove all" asks first and then takes every building into the bar; saved,
	// the changed layout goes to the server and the popup shows it empty. The active layout cannot be saved with its
	// buildings in the bar: the player is told so, and cancelling asks and puts the village back as it was.
	[Fact]
	public void EditModeRemovesAllAndSaves()
	{
		StartAtTownHallFive();
		string popup = UI + "Panel/PopupEditVillage/";
		TileObject camp = ObjectManager.Instance.tileObjects.First(t => t.type == TileObject.Type.ARMY_CAMP);
		Tap("BtnEditVillage");
		Tap("BtnCopyLayout");
		Click(popup + "Layouts/Layout2");
		Click(popup + "Layouts/Layout2");
		string screen = Tap("BtnEditLayout");
		Assert.Contains(UI + "Panel/EditVillageUI/Bottom/BtnEraseMode/Label", screen);
		Assert.DoesNotContain(HUD, screen);

		screen = Tap("BtnRemoveAll");
		Assert.Contains(UI + "Panel/EditVillageUI/Bottom/ScrollView/Grid/0024_01/Quantity \"x1\"", screen);
		Assert.Contains(UI + "Panel/EditVillageUI/Bottom/BtnSave/Label \"Finish later\"", screen);
		screen = Click(UI + "Panel/EditVillageUI/Bottom/BtnSave", 60);

		Assert.Empty(EngineHost.Exceptions);
		VillageLayout.LayoutMap saved = SentLayouts().Last();
		Assert.Equal(2, saved.index);
		Assert.Empty(saved.layoutMap);
		Assert.Contains("FlyText(Clone)/UILabel \"Layout saved!\"", screen);
		Assert.Contains(popup + "Layouts/Layout2/Empty \"Empty\"", screen);
		Assert.Equal((30, 30), (camp.startTile.xPos, camp.startTile.yPos));
	}

	// Job 46: the server's second layout puts the gold mine where a tree stands now; that layout opened in edit mode
	// says so, and the gold mine waits in the bar.
	[Fact]
	public void EditModeOfALayoutBlockedByATreeSaysSo()
	{
		VillageLayout.LayoutMap second = new VillageLayout.LayoutMap { index = 2 };
		second.layoutMap["gm-1"] = new VillageLayout.BuildingPosition(13, "gm-1", 1, 22, 44, 3);
		JsonNode load = game.Reply("user_service.80.json");
		load["layouts"] = new JsonArray(null, new JsonArray(ProtoVillageLayoutLoader.serializeProtoObject(second).Select(b => (JsonNode)(int)b).ToArray()), null);
		game.Reply("user_service.80.json", load);
		StartAtTownHallFive(Tree);
		string popup = UI + "Panel/PopupEditVillage/";
		Tap("BtnEditVillage");
		Click(popup + "Layouts/Layout2");
		string screen = Tap("BtnEditLayout");

		Assert.Empty(EngineHost.Exceptions);
		Assert.Contains(Popups + "PopupMoveBlockedBuilding/Title \"Buildings in the way\"", screen);
		Assert.Contains("/Icon [GoldMine]", screen);
		screen = Click(Popups + "PopupMoveBlockedBuilding/BtnOk");
		Assert.DoesNotContain("PopupMoveBlockedBuilding", screen);
	}

	// Jobs 42, 26 and 25: the selected barrack's Train opens its troops with their prices; three barbarians tapped are
	// queued ("3x", the title counting the camp room 3/20) for 75 elixir; trained over their minute they walk to the army
	// camp, whose Info lists them beside its empty boxes.
	[Fact]
	public void TroopsQueuedInTheBarrackEndInTheCamp()
	{
		Start(600, 250, Camp, Barrack);
		string popup = Popups + "PopupTraining/";
		Select(TileObject.Type.BARRACK);
		string screen = Tap("TRAIN_TROOPS");
		Assert.Contains(popup + "CreateUnitPanel/BarrackUnitList/00_0/MatchRequire/Price/Label \"25\"", screen);
		Tap("00_0", 2);
		Tap("00_0", 2);
		screen = Tap("00_0");

		Assert.Empty(EngineHost.Exceptions);
		Assert.Contains(popup + "TitleBackground/Title \"Train troops (3/20)\"", screen);
		Assert.Contains(popup + "CreateUnitPanel/BarrackUnitList/00_0/MatchRequire/TrainingNumLabel \"3x\"", screen);
		Assert.Contains(popup + "CreateUnitPanel/Top/TopRight/TotalTimeCountLabel \"58s\"", screen);
		Assert.Equal(525, HUDUser.Instance.GetWater());

		Tap("DimBg");
		EngineHost.RunFrames(1900);
		screen = Launcher.Screen();
		Assert.Equal(3, screen.Split('\n').Count(l => l.StartsWith("MiscObjects/Director/Container/GameScreen/Units/SoldierMer/Animator_lvl1")));
		Assert.Equal(3, UnitTrainingManager.GetUnit(0));

		Select(TileObject.Type.ARMY_CAMP);
		screen = Tap("INFO");
		Assert.Empty(EngineHost.Exceptions);
		Assert.Contains(Popups + "PopupInfo/ListInfo/ListItem/0_BARBARIAN/NumLabel \"x3\"", screen);
		Assert.Equal(14, screen.Split('\n').Count(l => l.StartsWith(Popups + "PopupInfo/ListInfo/ListItem/Box/Background [PopupInfo_EmptySlot]")));
	}

	// Jobs 91 and 92: a new player's tutorial asks for a cannon with an arrow on the shop; the shop opens on the
	// defences with the arrow on the cannon's card; the cannon bought and placed moves the tutorial on to finishing it.
	[Fact]
	public void TutorialsCannonStepGoesThroughTheShop()
	{
		JsonNode login = game.Reply("login.json");
		login["isNewUser"] = true;
		login["userId"] = "new-1";
		login["locale"] = "en";
		login["shieldActiveTime"] = "null";
		game.Reply("login.json", login);
		System.IO.File.Delete(System.IO.Path.Combine(game.replies, "user_service.80.json"));
		game.Play();
		Tap("Bubble", 5);
		UICamera.Type(UIPopup.Instance.popup1stStart.transform.Find("Input").gameObject, "Saladin");
		Tap("BtnContinue", 5);
		string bubble = "MiscObjects/Director/Container/GameScreen/ChapterManager/Tutorial/Left/Bubble/Label";

		string screen = Tap("Bubble");
		Assert.Contains(bubble + " \"Open the shop and buy a cannon.\"", screen);
		Assert.Contains(HUD + "BottomRight/BtnShop/Animation/Background/HintArrow/HintArrow [HintArrow]", screen);
		screen = Tap("BtnShop");
		Assert.Contains(UI + "Panel/UIShopDefenses/Anchor/Container/Panel/00_CANNON/Display/FrontDisplay/BuildingIcon/HintArrow/HintArrow [HintArrow]", screen);
		Assert.DoesNotContain(HUD + "BottomRight/BtnShop/Animation/Background/HintArrow", screen);

		Tap("00_CANNON");
		TileObject cannon = ObjectManager.Instance.currentObject;
		Assert.Equal(TileObject.Type.CANNON, cannon.type);
		UICamera.Click(cannon.btnConfirm.buttonMessage.gameObject);
		EngineHost.RunFrames(60);
		screen = Launcher.Screen();

		Assert.Empty(EngineHost.Exceptions);
		Assert.True(cannon.isInConstruction);
		Assert.Contains(bubble + " \"Tap the cannon and finish it now.\"", screen);
	}

	// Job 53: cancelling a gold mine's upgrade asks first; the box's Cancel keeps the upgrade going, its Confirm stops it
	// and gives half the elixir back.
	[Fact]
	public void ConfirmBoxAsksBeforeCancellingAnUpgrade()
	{
		Start(600, 250);
		string confirm = Popups + "PopupConfirm/Camera/";
		TileObject mine = ObjectManager.Instance.tileObjects.First(t => t.type == TileObject.Type.GOLD_MINE);
		// the first tap collects what the mine holds, the second selects it
		Select(TileObject.Type.GOLD_MINE);
		Select(TileObject.Type.GOLD_MINE);
		Tap("UPGRADE_ELIXIR");
		Tap("UpgradeBtn");
		Assert.True(mine.isUpgrading);
		Assert.Equal(300, HUDUser.Instance.GetWater());

		string screen = Tap("CANCEL");
		Assert.Contains(confirm + "Normal/Text \"Cancel the upgrade? Only half of its cost is given back.\"", screen);
		screen = Click(confirm + "BtnCancel");
		Assert.DoesNotContain(confirm, screen);
		Assert.Contains(UI + "PanelPopup/UIObjectInfoPanel/Buttons/CANCEL", screen);
		Assert.True(mine.isUpgrading);
		Assert.Equal(300, HUDUser.Instance.GetWater());

		Tap("CANCEL");
		screen = Click(confirm + "BtnConfirm", 60);
		Assert.Empty(EngineHost.Exceptions);
		Assert.False(mine.isUpgrading);
		Assert.Equal(450, HUDUser.Instance.GetWater());
	}

	// Job 31: a wall of a row of three, selected, offers to select its row; the row selected shows the arrows to move
	// it, and dragged three tiles along it goes there whole, each wall at its new tile.
	[Fact]
	public void WallRowIsSelectedAndMoved()
	{
		Start(600, 250, Enumerable.Range(0, 3).Select(i => "{\"ty\": 7, \"uId\": \"w-" + i + "\", \"ti\": [" + (30 + i) + ", 25, 4, 1, false, \"null\"]}").ToArray());
		Wall first = (Wall)ObjectManager.Instance.tileObjects.First(t => t.uId == "w-0");
		GameRun.Touch(GameRun.ScreenPoint(first));
		EngineHost.RunFrames(10);
		string screen = Tap("SELECT_ROW");
		Assert.Contains(Village + "WallMover/DirectionArrows/NE [DirectionArrow_NE]", screen);
		Assert.Contains(UI + "PanelPopup/UIObjectInfoPanel/Buttons/ROTATE_ROW", screen);

		Vector2 from = GameRun.ScreenPoint(first);
		Vector2 to = GameRun.ScreenPoint(Floor.Instance.TileToWorld(new Tile(30, 28)));
		GameRun.Drag(from, to, 20);
		EngineHost.RunFrames(30);
		screen = Launcher.Screen();

		Assert.Empty(EngineHost.Exceptions);
		Assert.Equal(new[] { (30, 28), (31, 28), (32, 28) }, ObjectManager.Instance.tileObjects.OfType<Wall>().OrderBy(w => w.uId).Select(w => (w.startTile.xPos, w.startTile.yPos)).ToArray());
	}

	// Job 31: in edit mode, with a wall of a row of three taken out into the bar, the wall at the row's end touched
	// shows the ghost walls that the one in the bar could add on each free side.
	[Fact]
	public void WallTouchedInEditModeShowsTheGhostWalls()
	{
		StartAtTownHallFive(Enumerable.Range(0, 3).Select(i => "{\"ty\": 7, \"uId\": \"w-" + i + "\", \"ti\": [" + (36 + i) + ", 46, 4, 1, false, \"null\"]}").ToArray());
		Wall[] walls = ObjectManager.Instance.tileObjects.OfType<Wall>().OrderBy(w => w.uId).ToArray();
		Tap("BtnEditVillage");
		Tap("BtnEditLayout");
		Tap("BtnEraseMode");
		GameRun.Touch(GameRun.ScreenPoint(walls[0]));
		Tap("BtnEraseMode");
		GameRun.Touch(GameRun.ScreenPoint(walls[2]));
		EngineHost.RunFrames(10);
		string screen = Launcher.Screen();

		Assert.Empty(EngineHost.Exceptions);
		Assert.Matches("EditVillageUI/Bottom/ScrollView/Grid/[^/]+/Icon \\[Wall\\]", screen);
		Assert.Equal(3, screen.Split('\n').Count(l => l.StartsWith("BarrierPrefabPool/lvl1/Sprite [pillar]")));
	}

	// Job 37: the action bar of a selected building shows its own buttons, each opening its screen: the laboratory's
	// Research, the spell factory's Create spells.
	[Fact]
	public void ActionBarButtonsOpenTheirScreens()
	{
		Start(600, 250, Lab, Factory);
		string bar = UI + "PanelPopup/UIObjectInfoPanel/Buttons/";
		Select(TileObject.Type.LABORATORY);
		string screen = Launcher.Screen();
		Assert.Contains(bar + "INFO", screen);
		Assert.Contains(bar + "RESEARCH", screen);
		Assert.DoesNotContain(bar + "CREATE_SPELLS", screen);
		screen = Tap("RESEARCH");
		Assert.Contains(Popups + "PopupResearch/UpgradeList/Top/NoUpgrading/Label \"Research\"", screen);
		Tap("DimBg");

		Select(TileObject.Type.SPELL_FACTORY);
		screen = Launcher.Screen();
		Assert.Contains(bar + "CREATE_SPELLS", screen);
		Assert.DoesNotContain(bar + "RESEARCH", screen);
		screen = Tap("CREATE_SPELLS");
		Assert.Contains(Popups + "PopupCreateSpells/CreateSpellPanel/Table/02_SpellReadyNum \"0/1\"", screen);
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 44, the queue's limits: a level 1 factory holds one spell, so a second one is refused as full and costs
	// nothing; the queued spell tapped asks whether to cancel it, and cancelling gives half its elixir back and
	// empties the queue. The queued spell, which the game names by the clock, is tapped at the path that screen shows.
	[Fact]
	public void FullSpellFactoryRefusesAndCancelGivesElixirBack()
	{
		TownHall(5);
		Start(19000, 1000, new[] { Factory }.Concat(Storages(2, 4)).ToArray());
		string popup = Popups + "PopupCreateSpells/CreateSpellPanel/";
		Click(Village + "SpellFactory/SpellFactory/StatusImage/StatusImageButton(Clone)");
		Tap("00_16");
		Assert.Equal(4000, HUDUser.Instance.GetWater());

		string screen = Tap("00_16");
		Assert.Contains("FlyText(Clone)/UILabel \"The spell factory is full!\"", screen);
		Assert.Equal(4000, HUDUser.Instance.GetWater());
		Assert.Contains(popup + "SpellList/00_16/Info/Num \"1x\"", screen);

		string queued = screen.Split('\n').First(l => l.StartsWith(popup + "Top/AddSpellList/"));
		screen = Click(queued.Substring(0, queued.IndexOf('/', (popup + "Top/AddSpellList/").Length)));
		Assert.Contains(Popups + "PopupConfirm/Camera/Normal/Text \"Cancel brewing this spell?\"", screen);
		screen = Click(Popups + "PopupConfirm/Camera/BtnConfirm", 60);

		Assert.Empty(EngineHost.Exceptions);
		// half the spell's 15,000 back
		Assert.Equal(11500, HUDUser.Instance.GetWater());
		Assert.DoesNotContain(popup + "SpellList/00_16/Info/Num \"1x\"", screen);
		Assert.Equal(0, UnitTrainingManager.GetUnit(16));
	}
}
