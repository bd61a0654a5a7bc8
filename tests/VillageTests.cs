using System;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

// Area 3, village buildings and map (jobs 17-24, 31-34): the village of the LOAD reply, used as the player uses it.
public class VillageTests : IDisposable
{
	const string HUD = "MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/MainUI/";
	const string Village = "MiscObjects/Director/Container/GameScreen/ObjectManager/";

	readonly GameRun game = new GameRun();

	public void Dispose()
	{
		game.Dispose();
	}

	// The village of the example LOAD reply with the player's gold set; started; gives its object of that type.
	TileObject Start(int gold, TileObject.Type type)
	{
		JsonNode load = game.Reply("user_service.80.json");
		load["gameState"]["HUD"]["hInfo"][2] = gold;
		game.Reply("user_service.80.json", load);
		game.Play();
		return ObjectManager.Instance.tileObjects.First(t => t.type == type);
	}

	// The player taps the building (its own press handler, as the touch on its tiles hands it over); gives what the
	// screen shows a third of a second later and then, the HUD's counters settled, two seconds later.
	static string Tap(TileObject obj)
	{
		obj.SendMessage("HandleButtonPress", new UniTouch());
		EngineHost.RunFrames(10);
		string soon = Launcher.Screen();
		EngineHost.RunFrames(50);
		return soon + "\n" + Launcher.Screen();
	}

	// Job 24: the gold mine has produced for the hour since its start (200 an hour at level 1): a tap on it collects the
	// gold, which flies up from the mine and is added to the HUD; its collect mark goes.
	[Fact]
	public void TappingAMineCollectsWhatItProduced()
	{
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
		TileObject mine = Start(900, TileObject.Type.GOLD_MINE);

		string screen = Tap(mine);

		Assert.Contains(HUD + "TopRight/Table/01_Gold/CurrencyLabel \"1,000\"", screen);
		Assert.Contains("FlyTextHoler/LevelLabel/UILabel \"100\"", screen);
		Assert.Equal(100, mine.currentCapacity);

		screen = Tap(mine);

		Assert.Contains(HUD + "TopRight/Table/01_Gold/CurrencyLabel \"1,000\"", screen);
		Assert.Contains("FlyText(Clone)/UILabel \"Your Gold storages are full. Upgrade them to store more.\"", screen);
		Assert.Equal(100, mine.currentCapacity);
		Assert.Equal(TileObject.State.SELECTING, mine.state);
		Assert.Empty(EngineHost.Exceptions);
	}
}
