using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using Sfs2X;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using UnityEngine;
using Xunit;

// Area 2, saving and server exchange through the running village: the autosave and the saves of the game's code, the
// weak-connection sign, and what a purchase the server turns down leaves behind.
public class SaveTests : IDisposable
{
	const string HUD = "MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/MainUI/";

	readonly GameRun game = new GameRun();

	public void Dispose()
	{
		game.Dispose();
	}

	// The SAVE requests sent so far of that save type.
	static List<ISFSObject> Saves(SaveType type)
	{
		// Counts every SAVE of the type since the start, so tests note the count first and look
		// only past it.
		return SmartFox.SentRequests.OfType<ExtensionRequest>().Select(r => r.Params)
			.Where(p => p.GetInt("commandId") == (int)Command.SAVE && p.GetInt("saveType") == (int)type).ToList();
	}

	static JsonNode Part(ISFSObject save, string key)
	{
		// Each part travels as UTF-8 JSON bytes.
		return JsonNode.Parse(Encoding.UTF8.GetString(save.GetByteArray(key).Bytes));
	}

	static void WaitForAutosave()
	{
		// SAVE_INTERVAL seconds at 30 frames a second, plus two frames for the send; an interval
		// of 10 would take 302 frames.
		EngineHost.RunFrames(GameConstants.SAVE_INTERVAL * 30 + 2);
	}

	// Job 12: the player collects the gold mine; the next autosave sends what changed: the mine and the new gold.
	[Fact]
	public void TheAutosaveSendsTheCollectedMineAndTheNewGold()
	{
		game.Play();
		int saves = Saves(SaveType.ACTION).Count;

		GameRun.Tap("CollectMarkGoldMineButton(Clone)");
		WaitForAutosave();

		Assert.Contains(HUD + "TopRight/Table/01_Gold/CurrencyLabel \"950\"", Launcher.Screen());
		ISFSObject save = Saves(SaveType.ACTION).Skip(saves).Single();
		JsonNode state = Part(save, "gameState");
		// Only what changed: one tile here, where the full save below has all four.
		Assert.Equal(1, (int)state["Objects"]["nTiles"]);
		Assert.Equal("gm-1", (string)state["Objects"]["tile0"]["uId"]);
		// Index 2 holds the gold the HUD shows.
		Assert.Equal(950, (int)state["HUD"]["hInfo"][2]);
		Assert.NotNull(state["Units"]);
		Assert.NotNull(state["Campaigns"]);
		Assert.Equal("[]", Part(save, "removedObstacles").ToJsonString());
		Assert.Equal("[]", Part(save, "soldItems").ToJsonString());
		Assert.Equal("[]", Part(save, "gemSpent").ToJsonString());
		Assert.Equal("token-1", save.GetUtfString("token"));
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 12: a full save from the game's code (as the name change does) carries the whole village and the gems spent since
	// the last save; those are sent once, and the autosave after it has nothing of the village to send.
	[Fact]
	public void AFullSaveCarriesTheWholeVillageAndTheGemsSpentOnce()
	{
		game.Play();
		// Deducted first, so GetGem gives what is left after spending: 200, the "rest" checked
		// below.
		HUDUser.Instance.DeductResource(HUDUser.UseResource.GEM, 50);   // as the resource purchase with gems does
		GemTracking.AddGemUsed(GemTracking.BUY_RESOURCES, 50, HUDUser.Instance.GetGem(), "resourceType: GOLD | quantity:200");

		Manager.gameData.Save(true);
		// Two frames let the full save leave before the autosave wait.
		EngineHost.RunFrames(2);
		WaitForAutosave();

		ISFSObject full = Saves(SaveType.ALL).Last();
		JsonNode state = Part(full, "gameState");
		Assert.Equal(4, (int)state["Objects"]["nTiles"]);
		Assert.Equal(200, (int)state["HUD"]["hInfo"][5]);
		JsonNode spent = Part(full, "gemSpent")[0];
		Assert.Equal(("buyResources", 50, 200), ((string)spent["type"], (int)spent["spent"], (int)spent["rest"]));
		ISFSObject next = Saves(SaveType.ACTION).Last();
		// The gems spent went with the full save only; the next autosave sends none of them and no
		// tiles.
		Assert.Equal(0, (int)Part(next, "gameState")["Objects"]["nTiles"]);
		Assert.Equal("[]", Part(next, "gemSpent").ToJsonString());
	}

	// Job 12: no save leaves while the player edits the village or saving is switched off; the autosave goes on after.
	[Fact]
	public void SavesWaitWhileTheVillageIsEditedOrSavingIsOff()
	{
		game.Play();
		int saves = Saves(SaveType.ACTION).Count;

		Global.isEditMode = true;
		WaitForAutosave();
		Global.isEditMode = false;
		GameData.DisableSaveGame();
		Manager.gameData.Save(true);
		WaitForAutosave();
		Assert.Equal(saves, Saves(SaveType.ACTION).Count);
		// A full save asked for while saving is off is not sent either.
		Assert.Empty(Saves(SaveType.ALL).Skip(1));

		GameData.EnableSaveGame();
		WaitForAutosave();
		// One save, not the missed ones in a row.
		Assert.Equal(saves + 1, Saves(SaveType.ACTION).Count);
	}

	// Job 13: on the village, a request the server does not answer shows the weak-connection sign after the set time.
	[Fact]
	public void AnUnansweredRequestShowsTheWeakConnectionSign()
	{
		game.Play();
		File.Delete(Path.Combine(game.replies, "user_service.81.json"));   // the server stops answering saves
		Transform sign = Director.Instance.screenDim.weakConnectionIndicator.transform;

		float sent = 0, shown = 0;
		// Up to 120 seconds at 30 frames a second, stopping on the first frame the sign shows.
		for (int i = 0; i < 120 * 30 && shown == 0; i++)
		{
			int saves = Saves(SaveType.ACTION).Count;
			EngineHost.Frame();
			// Each new autosave moves the start, so the gap is measured from the last one before
			// the sign.
			if (Saves(SaveType.ACTION).Count > saves) sent = Time.time;   // the autosave leaves
			if (sign.gameObject.activeInHierarchy) shown = Time.time;
		}
		Assert.True(sent > 0);
		// Allows up to three frames past the set time.
		Assert.InRange(shown - sent, GameConstants.WEAK_CONNECTION_TIME_SECONDS, GameConstants.WEAK_CONNECTION_TIME_SECONDS + 0.1f);
		Assert.True(Global.isWeakConnection);
	}

	// A paid purchase on the village, set up by this test's own store; the server answers the PURCHASE with that reply.
	void BuyGems(string reply)
	{
		File.WriteAllText(Path.Combine(game.replies, "user_service." + (int)Command.PURCHASE + ".json"), reply);
		// Micros are millionths: 4990000 is 4.99 EUR.
		GoogleSkuInfo bag = new GoogleSkuInfo { productId = InAppBillingAndroid.strGems[1], priceAmountMicros = 4990000, priceCurrencyCode = "EUR" };
		try
		{
			GoogleIAB.SetTestStore(new List<GoogleSkuInfo> { bag }, true);
			InAppBillingAndroid.RequestProductsInfo();
			InAppBillingAndroid.purchaseProduct(bag.productId);   // as the treasure shop's gem item does
		}
		finally
		{
			// The test store is always taken down, so a failing purchase leaves none behind for
			// other tests.
			GoogleIAB.SetTestStore(null, false);
			}
		for (int i = 0; i < 600 && SFSConnector.Self.isWaitingPurchaseCallback; i++) EngineHost.Frame();   // the PURCHASE waits its turn
		EngineHost.Frame();
	}

	// Job 15: the server confirms the receipt: the gems of the reply are added, the player is told, the receipt is let go.
	[Fact]
	public void AConfirmedGemPurchaseAddsTheGems()
	{
		game.Play();
		BuyGems("""{"errorCode":0,"productValue":500,"transaction":"{\"productId\":\"com.lanrerix.gems.bag\",\"orderId\":\"TEST.1\"}","signature":"","price":4.99,"currencyCode":"EUR","ServerTime":"2026/01/01 12:01:00"}""");
		Assert.Equal("[]", PlayerPrefs.GetString("PendingPurchases", "[]"));
		Assert.Contains("FlyText(Clone)/UILabel \"You bought the Bag of Gems!\"", Launcher.Screen());
		EngineHost.RunFrames(60);   // the gem count runs up
		// The 250 held before the purchase plus the reply's productValue of 500.
		Assert.Contains(HUD + "TopRight/Table/04_Gem/GemLabel \"750\"", Launcher.Screen());
		Assert.False(SFSConnector.Self.isWaitingPurchaseCallback);
	}

	// Job 15 and 12: the server turns the receipt down (an error its handler gets, or one only shown as red text): no gems,
	// the receipt is let go, and the village is saved again as before.
	[Fact]
	public void ARejectedGemPurchaseDoesNotStopTheSaves()
	{
		game.Play();
		foreach (int error in new[] { 5, 2 })
		{
			BuyGems("{\"errorCode\":" + error + ",\"transaction\":\"{\\\"productId\\\":\\\"com.lanrerix.gems.bag\\\",\\\"orderId\\\":\\\"TEST.1\\\"}\",\"signature\":\"\",\"price\":4.99,\"currencyCode\":\"EUR\",\"ServerTime\":\"2026/01/01 12:01:00\"}");
			Assert.Contains("FlyText(Clone)/UILabel \"Something went wrong. Please try again.\"", Launcher.Screen());
			int saves = Saves(SaveType.ACTION).Count;
			WaitForAutosave();

			// Still the 250 the player had.
			Assert.Contains(HUD + "TopRight/Table/04_Gem/GemLabel \"250\"", Launcher.Screen());
			Assert.Equal("[]", PlayerPrefs.GetString("PendingPurchases", "[]"));
			Assert.Equal(saves + 1, Saves(SaveType.ACTION).Count);
		}
	}
}
