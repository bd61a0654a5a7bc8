using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Sfs2X;
using Sfs2X.Requests;
using UnityEngine;
using Xunit;

// Area 10, the services around the village: the server's clock, its pushes, the store, Google sign-in, notifications,
// the error log and the currency by country, used as the player meets them.
public class ServicesTests : IDisposable
{
	/// <summary>
	/// Path prefixes that Launcher.Screen() lines begin with; HUD is the main UI, Village is the
	/// buildings' parent, Popups is the popup root.
	/// </summary>
	const string HUD = "MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/MainUI/";
	const string Village = "MiscObjects/Director/Container/GameScreen/ObjectManager/";
	const string Popups = "MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/PanelPopup/Popup/UIPopup/";

	readonly GameRun game = new GameRun();

	public void Dispose()
	{
		game.Dispose();
	}

	// Jobs 19, 26-28 and 32: the example server's replies tell its time, which runs on from the login; a gold mine bought
	// from the shop counts its minute down through the saves' replies and stands finished after it.
	[Fact]
	public void ABoughtBuildingFinishesOnTheServersClock()
	{
		// A reply file must be edited and written back before Play, because the start reads the
		// replies folder while it runs.
		game.Play();
		GameRun.Tap("DimBg");
		EngineHost.RunFrames(30);
		GameRun.Tap("BtnShop");
		GameRun.Tap("05_BtnResources");
		EngineHost.RunFrames(5);
		GameRun.Tap("02_GOLD_MINE");
		EngineHost.RunFrames(5);
		TileObject mine = ObjectManager.Instance.currentObject;
		UICamera.Click(mine.btnConfirm.buttonMessage.gameObject);
		EngineHost.RunFrames(60);
		// Sixty frames after the tap the minute has begun counting down, so the label already
		// reads 59s.
		Assert.Contains(Village + "GoldMine/GoldMine/BuildTimeLabel/UILabel \"59s\"", Launcher.Screen());

		// At 30 frames a second, 900 frames are 30 seconds, so 59s becomes 29s.
		EngineHost.RunFrames(900);
		Assert.Contains(Village + "GoldMine/GoldMine/BuildTimeLabel/UILabel \"29s\"", Launcher.Screen());
		// Another 30 seconds passes the end of the minute, so the build must be over.
		EngineHost.RunFrames(900);

		Assert.False(mine.isInConstruction);
		Assert.Equal(1, mine.level);
		Assert.DoesNotContain("BuildTimeLabel", Launcher.Screen());
		Assert.Empty(EngineHost.Exceptions);
	}

	// The server sends on its own what that file of the replies folder holds, as the launcher's "push" does; gives the
	// screen a few frames later.
	static string Push(string file)
	{
		// The launcher writes "pushed" only when it sent the file. Anything else fails here,
		// before the screen is read.
		StringWriter output = new StringWriter();
		Launcher.Command("push " + file, output);
		Assert.Equal("pushed", output.ToString().Trim());
		// Ten frames let the pushed event's handler run and the screen redraw.
		EngineHost.RunFrames(10);
		return Launcher.Screen();
	}

	// Job 14: a clan mate's donation, pushed as a private message, flies in its text and the troop comes to the rebuilt
	// clan castle; the admin's maintenance message saves the village first and then tells the player.
	[Fact]
	public void PushedDonationAndMaintenanceReachThePlayer()
	{
		JsonNode load = game.Reply("user_service.80.json");
		// Tiles are read from tile0 up to nTiles, so adding tile4 means raising nTiles to 5.
		load["gameState"]["Objects"]["nTiles"] = 5;
		load["gameState"]["Objects"]["tile4"] = JsonNode.Parse("{\"ty\": 28, \"uId\": \"cc-1\", \"ti\": [46, 46, 3, 1, false, \"null\"]}");
		game.Reply("user_service.80.json", load);
		game.Play();

		string screen = Push("push.donation.json");

		Assert.Contains("FlyText(Clone)/UILabel \"Friend sent you Level 1 Barbarian\"", screen);
		Assert.Contains("GameScreen/Builders/SoldierMer/Animator_lvl1 [SoldierMer_lvl1]", screen);

		// The SAVE requests counted before the maintenance push, so exactly one more afterwards
		// shows that it saved.
		int saves = GameRun.Sent(Command.SAVE).Length;
		screen = Push("push.maintenance.json");

		Assert.Equal(saves + 1, GameRun.Sent(Command.SAVE).Length);
		Assert.Contains("alert: Maintenance | The server is going down for maintenance. | OK", screen);
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 15: with a store that the test's own call makes answer paid, the gem pack the player taps in the treasure shop
	// is bought, its receipt goes to the server, and the gems of the server's answer are added.
	[Fact]
	public void AGemPackPaidForBringsTheServersGems()
	{
		// The PURCHASE reply answers with productValue 500; the gem label below checks that sum
		// was added.
		game.Reply("user_service." + (int)Command.PURCHASE + ".json", JsonNode.Parse("{\"errorCode\": 0, \"productValue\": 500, \"transaction\": \"{\\\"productId\\\": \\\"com.lanrerix.gems.pile\\\", \\\"orderId\\\": \\\"TEST.1\\\"}\", \"signature\": \"\", \"price\": 4.99, \"currencyCode\": \"USD\", \"ServerTime\": \"2026/01/01 12:00:00\"}"));
		game.Play();
		GameRun.Tap("BtnShopTreasure");
		EngineHost.RunFrames(5);
		try
		{
			// The store is set to answer paid only around the tap that buys.
			GoogleIAB.SetTestStore(new List<GoogleSkuInfo>(), true);
			GameRun.Tap("00_0");
		}
		finally
		{
			// Cleared in finally so that a failing assert does not leave later tests with a paying
			// store.
			GoogleIAB.SetTestStore(null, false);
		}
		EngineHost.RunFrames(90);

		// Single: the tap must send exactly one PURCHASE request, and its transaction bytes carry
		// the pack's product id.
		ExtensionRequest purchase = SmartFox.SentRequests.OfType<ExtensionRequest>().Single(r => r.Params.GetInt("commandId") == (int)Command.PURCHASE);
		Assert.Contains("\"productId\":\"com.lanrerix.gems.pile\"", System.Text.Encoding.UTF8.GetString(purchase.Params.GetByteArray("transaction").Bytes));
		string screen = Launcher.Screen();
		Assert.Contains("FlyText(Clone)/UILabel \"You bought the Pile of Gems!\"", screen);
		// The 250 gems of the example village plus the 500 of the reply give 750.
		Assert.Contains("UIShopTreasure/UICamera/Anchor/Panel/BottomPanel/GemPanel/Label \"750\"", screen);
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 108: the player buys a gold mine while a day of shield is left, then leaves the app: the build's and the shield's
	// reminders, which the last save gathered, and the come-back reminder are scheduled with their texts.
	[Fact]
	public void LeavingTheAppSchedulesTheVillagesReminders()
	{
		JsonNode load = game.Reply("user_service.80.json");
		// A shield ending a day after the example server's time gives the shield reminder
		// something to schedule.
		load["shieldActiveTime"] = "2026/01/02 12:00:00";
		game.Reply("user_service.80.json", load);
		game.Play();
		GameRun.Tap("DimBg");
		EngineHost.RunFrames(30);
		GameRun.Tap("BtnShop");
		GameRun.Tap("05_BtnResources");
		EngineHost.RunFrames(5);
		GameRun.Tap("02_GOLD_MINE");
		EngineHost.RunFrames(5);
		UICamera.Click(ObjectManager.Instance.currentObject.btnConfirm.buttonMessage.gameObject);
		// SAVE_INTERVAL seconds at 30 frames a second, plus two frames, so the autosave has run
		// and gathered the build's and shield's reminders.
		EngineHost.RunFrames(GameConstants.SAVE_INTERVAL * 30 + 2);   // the autosave
		// Cleared so that only what leaving the app schedules is checked.
		MyAndroidPlugins.scheduledNotifications.Clear();

		GameRun.Pause(true);

		Assert.Contains(MyAndroidPlugins.scheduledNotifications, n => n.EndsWith(" | Lanrerix | The Gold Mine has been upgraded!"));
		Assert.Contains(MyAndroidPlugins.scheduledNotifications, n => n.EndsWith(" | Lanrerix | Your shield has run out!"));
		// 172800 seconds is two days: 2 × 86400.
		Assert.Contains("172800 | Lanrerix | Your village misses you! Come back and play.", MyAndroidPlugins.scheduledNotifications);
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 109: an admin message the game cannot read, pushed as the village loads, throws in its handler; the game's
	// error handler keeps the stack on the device, and once the village shows it is sent to the server as the LOG request
	// (the server's settings say so).
	[Fact]
	public void AnExceptionIsKeptAndSentToTheServer()
	{
		string settings = File.ReadAllText(Path.Combine(TestEngine.Repo, "001_Assets", "Resources", "Datafiles", "Setting_android.txt"));
		// The repository's Android settings are sent as the resources reply with
		// SEND_LOG_TO_WEBSERVICE at 0, so the log goes out as the user_service LOG request.
		game.Compressed("resources.txt", new JsonObject { ["errorCode"] = 0, ["resources"] = new JsonObject { ["Setting_android"] = settings.Replace("SEND_LOG_TO_WEBSERVICE\t1", "SEND_LOG_TO_WEBSERVICE\t0") } }.ToJsonString());
		// The message field is empty, so OnAdminMessage throws when it reads it.
		game.Reply("push.unreadable.json", JsonNode.Parse("{\"event\": \"adminMessage\", \"message\": \"\"}"));
		Launcher.Start(EngineHost.ResourcesRoot, game.data, game.replies);
		// Up to 40 rounds of one second. Tapping through the comic and the language choice does
		// nothing when they are not showing.
		for (int i = 0; i < 40 && SFSConnector.serverTime == null; i++)   // until the village's LOAD has answered
		{
			EngineHost.RunFrames(30);
			GameRun.ReadComic();
			GameRun.Tap("English");
		}

		Push("push.unreadable.json");

		// Exactly one exception: the pushed message's. Any other error in the start fails here
		// too.
		Assert.Single(EngineHost.Exceptions);
		Assert.Contains("OnAdminMessage", PlayerPrefs.GetString("LogManager"));
		// Before the village shows, the log is only kept, not sent.
		Assert.DoesNotContain(SmartFox.SentRequests.OfType<ExtensionRequest>(), r => r.Params.GetInt("commandId") == (int)Command.LOG);

		// Forty more seconds give the village time to show and the log time to go out.
		for (int i = 0; i < 40; i++)
		{
			EngineHost.RunFrames(30);
			GameRun.ReadComic();
			GameRun.Tap("English");
		}

		ExtensionRequest log = SmartFox.SentRequests.OfType<ExtensionRequest>().Single(r => r.Params.GetInt("commandId") == (int)Command.LOG);
		Assert.Contains("OnAdminMessage", System.Text.Encoding.UTF8.GetString(log.Params.GetByteArray("logByte").Bytes));
		// The gem label shows that the village did show after the exception.
		Assert.Contains(HUD + "TopRight/Table/04_Gem/GemLabel \"250\"", Launcher.Screen());
	}

	// Job 110: at the login the game asks the country service (a setting that points here at the replies folder) about
	// the player's address; on a device whose store does not price the packs itself, the treasure shop prices the gem
	// packs in the country's currency from that answer.
	[Fact]
	public void TheTreasureShopPricesGemsInTheCountrysCurrency()
	{
		JsonNode country = game.Reply("country.json");
		country["geoplugin_currencyCode"] = "GBP";
		// A converter of 2 doubles each dollar price: 4.99 becomes £9.98 and 99.99 becomes
		// £199.98.
		country["geoplugin_currencyConverter"] = 2;
		game.Reply("country.json", country);
		// On iPhone the store does not price the packs here, so the shop falls back on the
		// country's currency.
		EngineHost.Platform = RuntimePlatform.IPhonePlayer;
		try
		{
			game.Play();
			GameRun.Tap("BtnShopTreasure");
			EngineHost.RunFrames(5);
			string screen = Launcher.Screen();
			Assert.Contains("UIShopTreasure/Anchor/Container/Panel/00_0/Price/PriceLabel \"\u00A39.98\"", screen);
			Assert.Contains("UIShopTreasure/Anchor/Container/Panel/04_4/Price/PriceLabel \"\u00A3199.98\"", screen);
			Assert.Empty(EngineHost.Exceptions);
		}
		finally
		{
			// EngineHost.Platform outlives the test, so it is set back to Android even when an
			// assert fails.
			EngineHost.Platform = RuntimePlatform.Android;
		}
	}

	// The user_service requests of that command sent so far.
	static ExtensionRequest[] Sent(Command command)
	{
		return SmartFox.SentRequests.OfType<ExtensionRequest>().Where(r => r.Params.GetInt("commandId") == (int)command).ToArray();
	}

	// Job 50: with a Google account on the device, "Sign In" in the settings signs in; the server knows no village for
	// that account, so the game offers to link it, and "Link" ties the account to this village: the settings then offer
	// "Sign Out".
	[Fact]
	public void GoogleSignInFromTheSettingsTiesTheAccount()
	{
		// The test's Google account. CHECK_GAME_SERVICE_ID must carry its playerId and account.
		game.Reply("google_account.json", JsonNode.Parse("{\"playerId\": \"g-1\", \"name\": \"Chief\", \"account\": \"chief@example.com\"}"));
		game.Play();
		GameRun.Tap("BtnCancel");   // the sign-in reminder: later
		EngineHost.RunFrames(30);
		GameRun.Tap("BtnSetting");
		EngineHost.RunFrames(20);
		UICamera.Click(GameObject.Find(Popups + "PopupSettings/ContentSetting/GooglePlay/BtnGooglePlay"));
		EngineHost.RunFrames(30);

		ExtensionRequest check = Sent(Command.CHECK_GAME_SERVICE_ID).First();
		Assert.Equal("g-1", check.Params.GetUtfString("gameServiceId"));
		Assert.Equal("chief@example.com", check.Params.GetUtfString("email"));
		string screen = Launcher.Screen();
		Assert.Contains(Popups + "PopupAddGameServiceToAccount/BtnConfirm/Label \"Link\"", screen);

		GameRun.Tap("BtnConfirm");
		EngineHost.RunFrames(30);
		// Single: linking loads that account's services once, with the same id.
		Assert.Equal("g-1", Sent(Command.LOAD_GAME_SERVICES).Single().Params.GetUtfString("gameServiceId"));
		GameRun.Tap("BtnSetting");
		EngineHost.RunFrames(20);

		Assert.Contains(Popups + "PopupSettings/ContentSetting/GooglePlay/BtnGooglePlay/Label \"Sign Out\"", Launcher.Screen());
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 50: a Google account that the server knows as another player's village asks whether to load it, shows that
	// village's chief and town hall, and confirmed restarts the game on that player's village.
	[Fact]
	public void GoogleAccountOfAnotherVillageAsksAndLoadsIt()
	{
		game.Reply("google_account.json", JsonNode.Parse("{\"playerId\": \"g-1\", \"name\": \"Chief\", \"account\": \"chief@example.com\"}"));
		// The CHECK_GAME_SERVICE_ID reply (91) is edited so that it names another player's
		// village.
		JsonNode check = game.Reply("user_service.91.json");
		check["accStatus"] = 2;   // another account's village
		check["userId"] = "other-7";
		check["townHallLevel"] = 4;
		check["name"] = "Other Chief";
		check["level"] = 12;
		game.Reply("user_service.91.json", check);
		game.Play();
		GameRun.Tap("BtnCancel");   // the sign-in reminder: later
		EngineHost.RunFrames(30);
		GameRun.Tap("BtnSetting");
		EngineHost.RunFrames(20);
		GameRun.TapPopup("PopupSettings/ContentSetting/GooglePlay/BtnGooglePlay", 30);
		Assert.Contains(Popups + "PopupConfirm/Camera/Normal/Text \"This Google account holds the village of Other Chief (town hall level 4). Load that village?\"", Launcher.Screen());

		GameRun.TapPopup("PopupConfirm/Camera/BtnConfirm", 30);
		string screen = Launcher.Screen();
		Assert.Contains(Popups + "PopupConfirmReplaceVillage/TownHall \"Town Hall level 4\"", screen);
		Assert.Contains(Popups + "PopupConfirmReplaceVillage/LevelIcon/Level \"12\"", screen);
		// 300 frames let the game restart on the other village and send its LOAD.
		GameRun.TapPopup("PopupConfirmReplaceVillage/BtnOK", 300);

		// The last LOAD is the one after the restart, so it must ask for the other user id.
		Assert.Equal("other-7", GameRun.Sent(Command.LOAD).Last().GetUtfString("userId"));
		Assert.Empty(EngineHost.Exceptions);
	}
}
