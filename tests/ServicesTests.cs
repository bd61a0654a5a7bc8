using System;
using System.Linq;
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
}
