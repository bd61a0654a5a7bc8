using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using Sfs2X;
using Sfs2X.Requests;
using UnityEngine;
using Xunit;

// Area 4, the village UI (jobs 35-41, 45-46): the HUD, the main-screen buttons, the popups, the shops and the layouts,
// used through the started village as the player uses them.
public class VillageUiTests : IDisposable
{
	const string UI = "MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/";
	const string HUD = UI + "Panel/MainUI/";
	readonly GameRun game = new GameRun();

	public void Dispose()
	{
		game.Dispose();
	}

	// The village of the example LOAD reply, started, with no exception on the way.
	string Village()
	{
		// Play gives the screen as the start leaves it, with the sign-in reminder still open.
		string screen = game.Play();
		Assert.Empty(EngineHost.Exceptions);
		return screen;
	}

	// Job 35: collected gold counts up on the HUD and stops at the storages' capacity; spent gold counts down; enough
	// experience shows the "Level N!" banner and the new level.
	[Fact]
	public void HudFollowsResourcesAndLevel()
	{
		Village();
		// 750 + 400 = 1,150, which is cut to the storages' 1,000.
		HUDUser.Instance.AddResource(HUDUser.UseResource.GOLD, 400);
		EngineHost.RunFrames(60);
		Assert.Contains(HUD + "TopRight/Table/01_Gold/CurrencyLabel \"1,000\"", Launcher.Screen());
		Assert.Equal(1000, HUDUser.Instance.GetGold());
		// A negative amount spends. 1,000 − 300 = 700.
		HUDUser.Instance.AddResource(HUDUser.UseResource.GOLD, -300);
		EngineHost.RunFrames(60);
		Assert.Contains(HUD + "TopRight/Table/01_Gold/CurrencyLabel \"700\"", Launcher.Screen());

		// The experience needed for the level after the current one is added, enough to reach
		// level 4 from 3.
		HUDUser.Instance.AddExperience(HUDUser.CalNextLevelExpReq(HUDUser.Instance.GetLevel() + 1));
		EngineHost.RunFrames(2);
		string screen = Launcher.Screen();
		Assert.Contains(UI + "Panel/LevelUpAnimation/Number \"Level 4!\"", screen);
		Assert.Contains(HUD + "TopLeft/Level/LevelLabel \"4\"", screen);
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 36: Attack with no troops trained tells the player to train some, and no campaign opens.
	[Fact]
	public void AttackWithoutTroopsAsksForTroops()
	{
		JsonNode load = game.Reply("user_service.80.json");
		// Without "Units" in the save the player has no troops.
		load["gameState"].AsObject().Remove("Units");
		game.Reply("user_service.80.json", load);
		Village();
		GameRun.Tap("BtnAttack");
		EngineHost.RunFrames(5);
		string screen = Launcher.Screen();
		Assert.Contains("FlyText(Clone)/UILabel \"You need troops to attack! Train some in your barracks.\"", screen);
		Assert.DoesNotContain("UICampaign", screen);
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 38: the sign-in reminder that the start opens is shown over a dim at 0.7; a tap on the dim closes every popup and
	// the dim goes.
	[Fact]
	public void TapOnDimClosesThePopups()
	{
		string screen = Village();
		Assert.Contains(UI + "PanelPopup/Popup/UIPopup/PopupSignInReminder(Clone)/Content/Title \"Google Play\"", screen);
		// The last argument is the number of decimal places the alpha is compared to.
		Assert.Equal(0.7f, GameObject.Find("DimBg").GetComponent<UISprite>().alpha, 2);
		GameRun.Tap("DimBg");
		EngineHost.RunFrames(30);
		screen = Launcher.Screen();
		Assert.DoesNotContain("PopupSignInReminder", screen);
		Assert.Empty(UIPopup.listOpeningPopup);
		// A dim that is gone may be missing from the scene or just inactive, and either passes.
		Assert.False(GameObject.Find("DimBg") != null && GameObject.Find("DimBg").activeInHierarchy);
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 40, the treasure shop from the gem button: five gem packs priced by the store, and refills priced in gems; billing
	// answers unpaid, so a gem pack bought ends in the store's failure: no purchase reaches the server, no gems come.
	[Fact]
	public void TreasureShopGemPackStaysUnpaid()
	{
		Village();
		GameRun.Tap("BtnShopTreasure");
		EngineHost.RunFrames(5);
		string shop = UI + "Panel/UIShopTreasure/";
		string screen = Launcher.Screen();
		Assert.Contains(shop + "UICamera/Anchor/Panel/TopPanel/TitleLabel \"Treasure\"", screen);
		Assert.Contains(shop + "Anchor/Container/Panel/00_0/Child/NameLabel \"Pile of Gems\"", screen);
		Assert.Contains(shop + "Anchor/Container/Panel/04_4/Child/NameLabel \"Chest of Gems\"", screen);
		Assert.Contains(shop + "Anchor/Container/Panel/00_0/Price/PriceLabel \"$4.99\"", screen);
		Assert.Contains(shop + "Anchor/Container/Panel/04_4/Price/PriceLabel \"$99.99\"", screen);
		// gold 750 of 1,000: a tenth (100) costs 1 gem, the rest to full (250) costs 2
		Assert.Contains(shop + "Anchor/Container/Panel/05_5/Child/NameLabel \"10% Boost\"", screen);
		Assert.Contains(shop + "Anchor/Container/Panel/05_5/Price/PriceLabel \"1\"", screen);
		Assert.Contains(shop + "Anchor/Container/Panel/06_6/Child/NameLabel \"Fill Storages\"", screen);
		Assert.Contains(shop + "Anchor/Container/Panel/06_6/Price/PriceLabel \"2\"", screen);
		// The treasure shop hides the main UI while it is open.
		Assert.DoesNotContain(HUD, screen);

		GameRun.Tap("00_0");
		EngineHost.RunFrames(5);
		screen = Launcher.Screen();
		Assert.Contains(shop + "Anchor/Container/Panel/00_0/Price/PriceLabel \"$4.99\"", screen);
		Assert.DoesNotContain("PurchasingPopup", screen);
		// Billing does not pay, so no purchase is sent, no purchase is in progress and the gems
		// stay at 250.
		Assert.DoesNotContain(SmartFox.SentRequests.OfType<ExtensionRequest>(), r => r.Params.GetInt("commandId") == (int)Command.PURCHASE);
		Assert.False(Global.isPurchasing);
		Assert.Equal(250, HUDUser.Instance.GetGem());
		Assert.Empty(EngineHost.Exceptions);

		UICamera.Click(GameObject.Find(shop + "UICamera/Anchor/Panel/TopPanel/BtnClose/Btn"));
		EngineHost.RunFrames(30);
		screen = Launcher.Screen();
		Assert.DoesNotContain("UIShopTreasure", screen);
		Assert.Contains(HUD + "TopRight/Table/04_Gem/GemLabel \"250\"", screen);
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 39: the shop's resources tab shows each building's card (time, built n/m, price); a building the town hall does not
	// allow yet is refused with the level it needs; a gold mine chosen closes the shop and stands in the village to be placed.
	[Fact]
	public void ShopPlacesTheChosenBuilding()
	{
		Village();
		GameRun.Tap("BtnShop");
		GameRun.Tap("05_BtnResources");
		EngineHost.RunFrames(5);
		string cards = UI + "Panel/UIShopResources/Anchor/Container/Panel/";
		string screen = Launcher.Screen();
		Assert.Contains(cards + "02_GOLD_MINE/Display/FrontDisplay/English/NameLabel \"Gold Mine\"", screen);
		Assert.Contains(cards + "02_GOLD_MINE/Display/FrontDisplay/MatchRequire/TimeLabel \"1m\"", screen);
		// One gold mine stands of the two the town hall allows.
		Assert.Contains(cards + "02_GOLD_MINE/Display/FrontDisplay/MatchRequire/Build/BuildNumber \"1/2\"", screen);
		Assert.Contains(cards + "02_GOLD_MINE/Display/FrontDisplay/PriceTag/PriceLabel \"150\"", screen);
		Assert.Contains(cards + "04_BUILDERS_HUT/Display/FrontDisplay/PriceTag/PriceLabel \"500\"", screen);
		Assert.Contains(cards + "06_DARK_ELIXIR_DRILL/Display/FrontDisplay/NotMatchRequire/RequireLabel \"Requires Town Hall level 7\"", screen);
		Assert.Empty(EngineHost.Exceptions);

		GameRun.Tap("06_DARK_ELIXIR_DRILL");
		EngineHost.RunFrames(2);
		Assert.Contains("FlyText(Clone)/UILabel \"Upgrade your Town Hall to level 7 to unlock this building!\"", Launcher.Screen());
		// A refused building leaves nothing to place.
		Assert.Null(ObjectManager.Instance.currentObject);

		GameRun.Tap("02_GOLD_MINE");
		EngineHost.RunFrames(5);
		screen = Launcher.Screen();
		Assert.DoesNotContain("UIShopResources", screen);
		Assert.Contains(HUD + "BottomRight/BtnShop/Label \"Shop\"", screen);
		Assert.Equal(TileObject.Type.GOLD_MINE, ObjectManager.Instance.currentObject.type);
		Assert.Equal(TileObject.State.SELECTING, ObjectManager.Instance.currentObject.state);
		Assert.Equal(1, ObjectManager.Instance.currentObject.level);
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 37: a tap on a building of the save selects it and shows its buttons (the town hall: info and upgrade, no collect);
	// a second tap unselects it and the bar goes.
	[Fact]
	public void SelectedBuildingShowsItsButtons()
	{
		Village();
		// The sign-in reminder is closed first so that the presses reach the village.
		GameRun.Tap("DimBg");
		EngineHost.RunFrames(30);
		string bar = UI + "PanelPopup/UIObjectInfoPanel/Buttons/";
		TileObject townHall = ObjectManager.Instance.tileObjects.First(t => t.type == TileObject.Type.TOWN_HALL);
		Press(townHall);
		string screen = Launcher.Screen();
		Assert.Contains(bar + "INFO/Label \"Info\"", screen);
		Assert.Contains(bar + "UPGRADE_GOLD/Label \"Upgrade\"", screen);
		Assert.DoesNotContain(bar + "COLLECT_GOLD", screen);

		Press(townHall);
		Assert.DoesNotContain(bar, Launcher.Screen());

		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 41: the gold mine's info shows its name and level and a bar a stat (capacity, production, hitpoints); its upgrade
	// shows the next level, time and elixir price, and the upgrade button starts it: elixir spent, the bar offers cancel
	// and finish now.
	[Fact]
	public void InfoAndUpgradeOfAGoldMine()
	{
		Village();
		GameRun.Tap("DimBg");
		EngineHost.RunFrames(30);
		string popup = UI + "PanelPopup/Popup/UIPopup/PopupInfo/";
		TileObject mine = ObjectManager.Instance.tileObjects.First(t => t.type == TileObject.Type.GOLD_MINE);
		// the first tap collects what the mine holds, the second selects it
		Press(mine);
		Press(mine);
		GameRun.Tap("INFO");
		EngineHost.RunFrames(30);
		string screen = Launcher.Screen();
		Assert.Contains(popup + "TitleBackground/Title \"Gold Mine (Level 1)\"", screen);
		// The mine shows 0 because the first press emptied it.
		Assert.Contains(popup + "CommonInfo/BarGroup/00_InfoBarRow/Label \"Capacity: 0/500\"", screen);
		Assert.Contains(popup + "CommonInfo/BarGroup/01_InfoBarRow/Label \"Production rate: 200 per hour\"", screen);
		Assert.Contains(popup + "CommonInfo/BarGroup/02_InfoBarRow/Label \"Hitpoints: 400/400\"", screen);
		Assert.DoesNotContain(popup + "UpgradeInfo", screen);

		GameRun.Tap("BtnClose");
		EngineHost.RunFrames(30);
		Assert.DoesNotContain("PopupInfo", Launcher.Screen());
		Press(mine);
		Press(mine);
		GameRun.Tap("UPGRADE_ELIXIR");
		EngineHost.RunFrames(30);
		screen = Launcher.Screen();
		Assert.Contains(popup + "TitleBackground/Title \"Upgrade to level 2?\"", screen);
		Assert.Contains(popup + "UpgradeInfo/UpgradeTime/TimeUpgradeLabel \"5m\"", screen);
		Assert.Contains(popup + "UpgradeInfo/UpgradeBtn/Label \"300\"", screen);
		Assert.Contains(popup + "UpgradeInfo/UpgradeBtn/IconWater [Icon_Elixir]", screen);
		Assert.DoesNotContain(popup + "UpgradeInfo/UpgradeBtn/IconGold", screen);

		GameRun.Tap("UpgradeBtn");
		EngineHost.RunFrames(30);
		screen = Launcher.Screen();
		Assert.DoesNotContain("PopupInfo", screen);
		// 600 elixir less the upgrade's 300.
		Assert.Equal(300, HUDUser.Instance.GetWater());
		Assert.Contains(UI + "PanelPopup/UIObjectInfoPanel/Buttons/CANCEL", screen);
		Assert.Contains(UI + "PanelPopup/UIObjectInfoPanel/Buttons/FINISH_NOW", screen);
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 41: the town hall's Upgrade lists the buildings its next level unlocks, each in its frame with its count,
	// and its gold price.
	[Fact]
	public void TownHallUpgradeShowsItsUnlocksAndPrice()
	{
		Village();
		GameRun.Tap("DimBg");
		EngineHost.RunFrames(30);
		string popup = UI + "PanelPopup/Popup/UIPopup/PopupInfo/";
		Press(ObjectManager.Instance.tileObjects.First(t => t.type == TileObject.Type.TOWN_HALL));
		GameRun.Tap("UPGRADE_GOLD");
		EngineHost.RunFrames(30);
		string screen = Launcher.Screen();

		Assert.Empty(EngineHost.Exceptions);
		Assert.Contains(popup + "ListInfo/ListItem/10_UnitInfo/Background [Upgrade_BuildingFrame]", screen);
		Assert.Contains(popup + "ListInfo/ListItem/10_UnitInfo/BuildingIcon [Mortar]", screen);
		Assert.Contains(popup + "ListInfo/ListItem/10_UnitInfo/NumLabel \"New\"", screen);
		// The town hall's upgrade is priced in gold, 4,000 here.
		Assert.Contains(popup + "UpgradeInfo/UpgradeBtn/Label \"4,000\"", screen);
	}

	// A tap of the player's finger on a building of the village, at the middle of its tiles.
	static void Press(TileObject building)
	{
		GameRun.Touch(GameRun.ScreenPoint(building));
		// Five frames are enough for the selection and its bar to show before the screen is read.
		EngineHost.RunFrames(5);
	}
}
