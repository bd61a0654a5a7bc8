using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using Sfs2X;
using Sfs2X.Requests;
using UnityEngine;
using Xunit;

// Area 1, the start: the launcher's scene builders from the splash to the village screen, the SmartFox stand-in and the
// server-finding and resources requests answering from a replies folder that each test makes from the example one.
public class StartTests : IDisposable
{
	const string HUD = "MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/MainUI/";
	const string Village = "MiscObjects/Director/Container/GameScreen/ObjectManager/";

	readonly GameRun game = new GameRun();

	public void Dispose()
	{
		game.Dispose();
	}

	// Jobs 1-2, 6-9 (and the builders, walls and device id that the start hands on): a returning player's village.
	[Fact]
	public void ReturningPlayerSeesTheVillageOfTheLoadReply()
	{
		JsonNode load = game.Reply("user_service.80.json");
		load["name"] = "Saladin";
		load["shouldRegisterPushNotification"] = true;
		// 812, 455 and 37 in hInfo come back below as the gold, water and gem labels.
		load["gameState"]["HUD"]["hInfo"] = new JsonArray(3, 120, 812, 455, 0, 37, 2);
		load["gameState"]["HUD"]["trophies"] = 1234;
		JsonNode objects = load["gameState"]["Objects"];
		// Two walls are added as tile4 and tile5, and nTiles is raised to 6 to count them.
		// WallManager must then hold 2.
		objects["tile4"] = JsonNode.Parse("{\"ty\": 7, \"uId\": \"w-1\", \"ti\": [44, 44, 4, 1, false, \"null\"]}");
		objects["tile5"] = JsonNode.Parse("{\"ty\": 7, \"uId\": \"w-2\", \"ti\": [45, 44, 4, 1, false, \"null\"]}");
		objects["nTiles"] = 6;
		game.Reply("user_service.80.json", load);

		string screen = game.Play();

		Assert.True(Global.isScreenLoaded);
		Assert.Empty(EngineHost.Exceptions);
		Assert.Null(MyAndroidPlugins.LastAlert);
		Assert.Equal("English", PlayerPrefs.GetString("Language"));
		Assert.Contains(HUD + "TopLeft/Level/UsernameTable/01_Username \"Saladin\"", screen);
		// The trophy count is shown with a thousands separator: 1234 becomes "1,234".
		Assert.Contains(HUD + "TopLeft/Cup/CupLabel \"1,234\"", screen);
		Assert.Contains(HUD + "TopRight/Table/01_Gold/CurrencyLabel \"812\"", screen);
		Assert.Contains(HUD + "TopRight/Table/02_Water/LiquidLabel \"455\"", screen);
		Assert.Contains(HUD + "TopRight/Table/04_Gem/GemLabel \"37\"", screen);
		Assert.Contains(HUD + "TopMiddle/Builder/NumBuilderLabel \"1/1\"", screen);
		Assert.Contains(Village + "TownHall/TownHall/lvl2/Sprite [TownHall_lvl2]", screen);
		Assert.Contains(Village + "GoldMine/GoldMine/lvl1/Sprite [GoldMine_lvl1]", screen);
		Assert.Contains(Village + "ElixirCollector/ElixirCollector/lvl1/Sprite [ElixirCollector_lvl1]", screen);
		Assert.Contains(Village + "BuildersHut/BuildersHut/lvl1/Sprite [BuildersHut_lvl1]", screen);
		Assert.Equal(2, WallManager.Walls.Count);
		Assert.Contains("MiscObjects/Director/Container/GameScreen/Builders/Abdullah/Animator_lvl1 [Abdullah_lvl1]", screen);
		// Single: the start saves the device id exactly once, as its own save type.
		Sfs2X.Entities.Data.ISFSObject deviceId = SmartFox.SentRequests.OfType<ExtensionRequest>().Select(r => r.Params)
			.Single(p => p.GetInt("commandId") == (int)Command.SAVE && p.GetInt("saveType") == (int)SaveType.DEVICE_ID);
		Assert.Equal(SystemInfo.deviceUniqueIdentifier, deviceId.GetUtfString("deviceId"));
	}

	// The LOAD reply carries an error code: the player is told the connection failed and no village is shown.
	[Fact]
	public void LoadErrorShowsConnectionError()
	{
		JsonNode load = game.Reply("user_service.80.json");
		// Any nonzero errorCode is taken as a failed load.
		load["errorCode"] = 5;
		game.Reply("user_service.80.json", load);

		string screen = game.Play();

		// With the error no village is built, so the screen holds no GameScreen at all.
		Assert.False(Global.isScreenLoaded);
		Assert.Equal(new[] { "Connection Error", "Unable to connect with server. Check your internet connection and try again.", "Try Again" }, MyAndroidPlugins.LastAlert);
		Assert.DoesNotContain("GameScreen", screen);
	}

	// Jobs 7-8, a new user: the login reply brings no village, so the player gets the one the game makes for a new player.
	[Fact]
	public void NewPlayerGetsTheStartingVillage()
	{
		JsonNode login = game.Reply("login.json");
		login["isNewUser"] = true;
		login["userId"] = "new-1";
		login["locale"] = "en";
		login["shieldActiveTime"] = "null";
		game.Reply("login.json", login);
		// Without a LOAD reply, the village shown can only be the one made for a new player.
		File.Delete(Path.Combine(game.replies, "user_service.80.json"));

		string screen = game.Play();

		Assert.True(Global.isScreenLoaded);
		Assert.Equal("new-1", PlayerPrefs.GetString("userId"));
		Assert.Contains(HUD + "TopRight/Table/01_Gold/CurrencyLabel \"1,000\"", screen);
		Assert.Contains(HUD + "TopMiddle/Builder/NumBuilderLabel \"1/1\"", screen);
		foreach (string building in new[] { "TownHall/TownHall/lvl1", "BuildersHut/BuildersHut/lvl1", "ArmyCamp/ArmyCamp/lvl1", "GoldMine/GoldMine/lvl1", "ClanCastle/ClanCastle/lvl0" })
		{
			Assert.Contains(Village + building + "/Sprite", screen);
		}
		// The starting village holds 14 obstacles.
		Assert.Equal(14, screen.Split('\n').Count(line => line.StartsWith(Village + "Obstacle/")));
		// job 9: the village's ids are not fixed yet, so the whole village is saved on the server
		string saved = SmartFox.SentRequests.OfType<ExtensionRequest>().Select(r => r.Params)
			.Where(p => p.GetInt("commandId") == (int)Command.SAVE && p.GetInt("saveType") == (int)SaveType.ALL)
			.Select(p => Encoding.UTF8.GetString(p.GetByteArray("gameState").Bytes)).Last();
		Assert.Contains("\"ty\":27", saved);
		Assert.Contains("\"ty\":2013", saved);
	}

	// Job 8: the LOAD reply holds another player's village: it is not shown, the player is asked to reload, and the game
	// starts again from the splash.
	[Fact]
	public void AnotherPlayersVillageAsksToReload()
	{
		JsonNode load = game.Reply("user_service.80.json");
		// A village whose UserId differs from the logged-in player's is refused.
		load["gameState"]["UserId"] = "someone-else";
		game.Reply("user_service.80.json", load);

		string screen = game.Play();

		Assert.False(Global.isScreenLoaded);
		Assert.DoesNotContain("GameScreen", screen);
		Assert.Equal(new[] { "Your village is out of sync. Please reload.", "Reload", "Yes" }, MyAndroidPlugins.LastAlert);
		// Tapping Yes on the alert must send the game back to the Splash scene.
		GameObject.Find("Common").GetComponent<CustomAlertManager>().alertViewClickedButton("Yes");
		EngineHost.RunFrames(3);
		Assert.Equal("Splash", Application.loadedLevelName);
	}

	// Job 3: the resources request answers 101: the loading screen says the server is under maintenance and goes no further.
	[Fact]
	public void ServerUnderMaintenanceIsShown()
	{
		// Code 101 means maintenance: the loading label says so and no login is sent.
		game.Compressed("resources.txt", "{\"errorCode\": 101}");

		string screen = game.Play();

		Assert.Contains("MiscObjects/Director/Container/SplashScreen/Loading/Camera/Anchor/Panel/Label \"The server is under maintenance. Please come back later.\"", screen);
		Assert.DoesNotContain(SmartFox.SentRequests, r => r is LoginRequest);
		Assert.False(Global.isScreenLoaded);
	}

	// Job 4: the resources reply holds no tables: the game reads its own data files, and the village is built from them.
	[Fact]
	public void WithoutServerTablesTheDataFilesAreRead()
	{
		game.Compressed("resources.txt", "{\"errorCode\": 0, \"resources\": {}}");
		// ResourceBuildingReference is static and keeps a table from an earlier test. Resetting it
		// to just a header makes the data files the only source.
		ResourceBuildingReference.Init("Name\n");     // no table left from an earlier start in this process

		string screen = game.Play();

		Assert.True(Global.isScreenLoaded);
		// The max of 1,000 gold can only come from the game's own data files here.
		Assert.Contains(HUD + "TopRight/Table/01_Gold/MaxCurrencyLabel \"Max: 1,000\"", screen);
		Assert.Contains(Village + "TownHall/TownHall/lvl2/Sprite [TownHall_lvl2]", screen);
		Assert.Contains(Village + "GoldMine/GoldMine/lvl1/Sprite [GoldMine_lvl1]", screen);
	}

	// Job 5: the packs are downloaded from the game.replies folder (the art then comes from Resources); a missing pack stops the
	// start with the download alert, whose button quits.
	[Fact]
	public void MissingBundleShowsDownloadFailed()
	{
		// One pack is removed from the replies folder's bundles, so its download fails.
		File.Delete(Path.Combine(game.replies, "bundles", "hdres03_1_Android.upk"));

		game.Play();

		Assert.Equal(new[] { "Error", "Download failed. Please check your internet connection and try again.", "Exit" }, MyAndroidPlugins.LastAlert);
		// The game quits only when Exit is tapped, never on the alert alone.
		Assert.False(EngineHost.QuitRequested);
		GameObject.Find("Common").GetComponent<CustomAlertManager>().alertViewClickedButton("Exit");
		Assert.True(EngineHost.QuitRequested);
	}
}
