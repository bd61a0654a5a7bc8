using System;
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
	const string HUD = "MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/MainUI/";
	const string Village = "MiscObjects/Director/Container/GameScreen/ObjectManager/";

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
		Assert.Contains(Village + "GoldMine/GoldMine/BuildTimeLabel/UILabel \"59s\"", Launcher.Screen());

		EngineHost.RunFrames(900);
		Assert.Contains(Village + "GoldMine/GoldMine/BuildTimeLabel/UILabel \"29s\"", Launcher.Screen());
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
		StringWriter output = new StringWriter();
		Launcher.Command("push " + file, output);
		Assert.Equal("pushed", output.ToString().Trim());
		EngineHost.RunFrames(10);
		return Launcher.Screen();
	}

	// Job 14: a clan mate's donation, pushed as a private message, flies in its text and the troop comes to the rebuilt
	// clan castle; the admin's maintenance message saves the village first and then tells the player.
	[Fact]
	public void PushedDonationAndMaintenanceReachThePlayer()
	{
		JsonNode load = game.Reply("user_service.80.json");
		load["gameState"]["Objects"]["nTiles"] = 5;
		load["gameState"]["Objects"]["tile4"] = JsonNode.Parse("{\"ty\": 28, \"uId\": \"cc-1\", \"ti\": [46, 46, 3, 1, false, \"null\"]}");
		game.Reply("user_service.80.json", load);
		game.Play();

		string screen = Push("push.donation.json");

		Assert.Contains("FlyText(Clone)/UILabel \"Friend sent you Level 1 Barbarian\"", screen);
		Assert.Contains("GameScreen/Builders/SoldierMer/Animator_lvl1 [SoldierMer_lvl1]", screen);

		int saves = SmartFox.SentRequests.OfType<ExtensionRequest>().Count(r => r.Params.GetInt("commandId") == (int)Command.SAVE);
		screen = Push("push.maintenance.json");

		Assert.Equal(saves + 1, SmartFox.SentRequests.OfType<ExtensionRequest>().Count(r => r.Params.GetInt("commandId") == (int)Command.SAVE));
		Assert.Contains("alert: Maintenance | The server is going down for maintenance. | OK", screen);
		Assert.Empty(EngineHost.Exceptions);
	}
}
