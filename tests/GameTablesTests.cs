using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Sfs2X;
using Sfs2X.Requests;
using UnityEngine;
using Xunit;

// Jobs 4, 99 and 106: the settings, tables and texts that ship with the game in Resources/Datafiles.
public class GameTablesTests : IDisposable
{
	const string UI = "MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/";
	const string Shop = UI + "Panel/UIShopTreasure/Anchor/Container/Panel/";
	const string Popups = UI + "PanelPopup/Popup/UIPopup/";

	/// <summary>
	/// xUnit builds a new instance for each test, so every test gets its own device and replies
	/// copy.
	/// </summary>
	readonly GameRun game = new GameRun();

	public void Dispose()
	{
		game.Dispose();
	}

	string TreasureShop()
	{
		game.Play();
		GameRun.Tap("BtnShopTreasure");
		// The shop needs a few frames to open before its labels show.
		EngineHost.RunFrames(5);
		return Launcher.Screen();
	}

	// Job 99: the example resources reply carries no tables, so the shipped Setting_android is read at the start: its gem
	// packs are what the treasure shop offers.
	[Fact]
	public void ShippedSettingsAreReadAtTheStart()
	{
		string screen = TreasureShop();

		// Quantities show with thousands separators, as 14,000 below shows.
		Assert.Contains(Shop + "00_0/Child/QuantityLabel \"500 Gems\"", screen);
		Assert.Contains(Shop + "04_4/Child/QuantityLabel \"14,000 Gems\"", screen);
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 4: a settings table in the resources reply wins over the shipped one; a value the game cannot read stops the
	// start with its own connection error, and no login is tried.
	[Fact]
	public void ReplySettingsWinAndABadValueGetsTheGamesError()
	{
		// Written before Play, because the resources reply is read at the start. The table is
		// tab-separated, and the English column's 700 replaces the shipped pack.
		game.Compressed("resources.txt", "{\"errorCode\": 0, \"resources\": {\"Setting_android\": \"Key\\tValue\\tEnglish\\tArabic\\nPile_Of_Gems\\t\\t700\\t750\\n\"}}");
		Assert.Contains(Shop + "00_0/Child/QuantityLabel \"700 Gems\"", TreasureShop());

		// A second run with its own replies folder, so the table above is not read again.
		using (GameRun bad = new GameRun())
		{
			// "free" is not a number, which is the unreadable value.
			bad.Compressed("resources.txt", "{\"errorCode\": 0, \"resources\": {\"Setting_android\": \"Key\\tValue\\nCHANGE_NAME_PRICE\\tfree\\n\"}}");
			bad.Play();
			Assert.Equal(new[] { "Connection Error", "Unable to connect with server. Check your internet connection and try again.", "Try Again" }, MyAndroidPlugins.LastAlert);
			// The start stops before any login request is sent.
			Assert.DoesNotContain(SmartFox.SentRequests, r => r is LoginRequest);
			Assert.False(Global.isScreenLoaded);
		}
	}

	// The shipped word lists are the chat filter's until the server sends its own: a new name holding one of them is refused
	// before it is checked on the server.
	[Fact]
	public void ShippedFilterWordsRefuseANewName()
	{
		game.Play();
		GameRun.Tap("BtnSetting");
		EngineHost.RunFrames(20);
		UICamera.Click(GameObject.Find(Popups + "PopupSettings/ContentSetting/Account/BtnChangeName"));
		EngineHost.RunFrames(20);
		// The name holds a word of the shipped lists, and the refusal shows the generic name
		// message.
		UICamera.Type(GameObject.Find(Popups + "PopupChangeName/Input"), "BigShitter");
		UICamera.Click(GameObject.Find(Popups + "PopupChangeName/BtnConfirm"));
		EngineHost.RunFrames(5);

		Assert.Contains("FlyText(Clone)/UILabel \"Please enter a name.\"", Launcher.Screen());
		// The refusal comes before the server is asked whether the name is taken.
		Assert.DoesNotContain(SmartFox.SentRequests.OfType<ExtensionRequest>(), r => r.Params.GetInt("commandId") == (int)Command.CHECK_UNIQUE_USERNAME);
	}

	static HashSet<string> Keys(string language)
	{
		// A missing text file fails here with a null reference instead of giving an empty set.
		string text = ((TextAsset)Resources.Load("Datafiles/" + language, typeof(TextAsset))).text;
		return new HashSet<string>(new ByteReader(Encoding.UTF8.GetBytes(text)).ReadDictionary().Keys);
	}

	// Job 106: every key the action bar (UIObjectInfo_<button>) and the info popup (InfoBarRow_<row>, <TYPE>_NAME) build has
	// a line in English and in Arabic, so no raw key is shown.
	[Fact]
	public void EveryBuiltKeyOfTheActionBarAndInfoRowsHasItsTexts()
	{
		// Only the shipped texts are read, so a fresh device is enough and no game is played.
		TestEngine.Fresh();
		List<string> built = new List<string>();
		built.AddRange(Enum.GetValues(typeof(UIObjectInfo.ButtonType)).Cast<UIObjectInfo.ButtonType>().Select(b => "UIObjectInfo_" + b));
		// The bar types are upper-cased but the button types are not, matching the keys as they
		// are built.
		built.AddRange(Enum.GetValues(typeof(UIPopupInfo.BarType)).Cast<UIPopupInfo.BarType>().Select(r => "InfoBarRow_" + r.ToString().ToUpper()));
		// This key is built apart from any enum value, so it is added by hand.
		built.Add("InfoBarRow_LOADING_COST_OIL");
		// NULL and TOTAL are not buildings and have no name key.
		built.AddRange(Enum.GetValues(typeof(TileObject.Type)).Cast<TileObject.Type>()
			.Where(t => t != TileObject.Type.NULL && t != TileObject.Type.TOTAL).Select(t => t.ToString().ToUpper() + "_NAME"));

		foreach (string language in new[] { "English", "Arab" })
		{
			HashSet<string> keys = Keys(language);
			// Each missing key is prefixed with its language, so a failure lists every missing key
			// of both files.
			Assert.Empty(built.Where(k => !keys.Contains(k)).Select(k => language + ": " + k));
		}
	}

	// The rule that jobs 19-30 rest on: every price of the tables fits what a village holds where it is asked:
	// the town hall's own level-1 capacity and, for each storage that TownHallLevel allows at that town hall, the largest
	// level whose TownHallRequire it meets. A building's level is asked at its TownHallRequire (a town hall's at the level
	// below), a spell at the town hall of the factory level it needs, a troop's research at town hall 10.
	[Fact]
	public void EveryPriceFitsWhatAVillageCanHold()
	{
		game.Play();
		// Count allowed at that hall times the largest capacity among levels whose TownHallRequire
		// it meets: 2 storages of best capacity 1,500 hold 3,000. Max throws when no level
		// qualifies, so every storage needs a level at town hall 1.
		Func<TileObject.Type, int, int> holds = (storage, hall) => TownHallLevelReference.Get(storage).numBuilding[hall - 1]
			* Enumerable.Range(1, BuildingReference.Get(storage).maxLevel).Select(level => BuildingReference.Get(storage, level))
				.Where(row => row.townHallRequire <= hall).Max(row => row.capacity);
		// The town hall's own level-1 capacity is added to the storages'.
		Func<int, int> gold = hall => ObjectManager.townHallCapacity + holds(TileObject.Type.GOLD_STORAGE, hall);
		Func<int, int> elixir = hall => ObjectManager.townHallCapacity + holds(TileObject.Type.ELIXIR_STORAGE, hall);
		// Dark elixir is always measured at town hall 10, whatever hall a price is asked at.
		int dark = holds(TileObject.Type.DARK_ELIXIR_STORAGE, 10);
		List<string> beyond = new List<string>();
		foreach (TileObject.Type type in BuildingReference.shopResourceBuildings.Concat(BuildingReference.shopArmyBuildings)
			.Concat(BuildingReference.shopDefenseBuildings).Concat(BuildingReference.otherBuildings))
		{
			// The first town hall allowing one of the type: numBuilding {0, 0, 1, …} gives 3. A
			// type allowed at no hall gives 0, leaving TownHallRequire to decide.
			int first = Array.FindIndex(TownHallLevelReference.Get(type).numBuilding, n => n > 0) + 1;
			for (int level = 1; level <= BuildingReference.Get(type).maxLevel; level++)
			{
				BuildingReference row = BuildingReference.Get(type, level);
				// A town hall's level n is bought from level n − 1, never below 1.
				int hall = type == TileObject.Type.TOWN_HALL ? Math.Max(1, level - 1) : Math.Max(first, row.townHallRequire);
				if (row.buildCostGold > gold(hall) || row.buildCostElixir > elixir(hall) || row.buildCostDarkElixir > dark)
				{
					beyond.Add(type + " level " + level);
				}
			}
		}
		// Only levels 1 to 5 are checked; a missing level gives null and is skipped.
		for (int level = 1; level <= 5; level++)
		{
			foreach (SoldierReference.UnitType unit in Enum.GetValues(typeof(SoldierReference.UnitType)))
			{
				SoldierLevelReference troop = SoldierLevelReference.Get((int)unit, level);
				if (troop != null && (troop.upgradeCostElixir > elixir(10) || troop.upgradeCostDarkElixir > dark))
				{
					beyond.Add(unit + " research " + level);
				}
			}
			// Each of the ids 16 to 20 needs a SpellReference row, because its hall is looked up
			// before the null check of its level.
			for (int type = 16; type <= 20; type++)
			{
				SpellLevelReference spell = SpellLevelReference.Get(type, level);
				int hall = BuildingReference.Get(TileObject.Type.SPELL_FACTORY, SpellReference.Get(type).spellFactoryReq).townHallRequire;
				// A spell's build cost and upgrade cost are both asked at the same town hall, so
				// the larger must fit.
				if (spell != null && Math.Max(spell.buildCostElixir, spell.upgradeCostElixir) > elixir(hall))
				{
					beyond.Add("spell " + type + " level " + level);
				}
			}
		}
		// Everything beyond reach is gathered first, so one failure lists every price at once.
		Assert.Empty(beyond);
	}

	// In Arabic, the leaderboard's title, tabs, league name and bonus, and the top clans' and top players' tabs,
	// show their Arabic texts: no label of it shows a key of the texts.
	[Fact]
	public void ArabicLeaderboardShowsNoKey()
	{
		game.Play("Arab");
		GameRun.Tap("BtnLeaderboard");
		EngineHost.RunFrames(30);
		string screen = Launcher.Screen();
		// The three tabs' screens are joined, and a key shown on any of them fails the test.
		GameRun.TapPopup("PopupLeaderboard/Tabs/1", 30);
		screen += Launcher.Screen();
		GameRun.TapPopup("PopupLeaderboard/Tabs/2", 30);
		screen += Launcher.Screen();

		HashSet<string> keys = Keys("English");
		// Keeps the text after the first space and quote of each leaderboard label.
		string[] texts = screen.Split('\n').Where(l => l.StartsWith(Popups + "PopupLeaderboard/") && l.Contains(" \"")).Select(l => l.Substring(l.IndexOf(" \"") + 2)).ToArray();
		// A label fails when it is exactly an English key or a key followed by a space, as in a
		// key shown with a value after it.
		Assert.DoesNotContain(texts, t => keys.Any(k => t.StartsWith(k + "\"") || t.StartsWith(k + " ")));
		// The league name must be the Arabic text, not the English one or a key.
		Assert.Contains(Popups + "PopupLeaderboard/MyLeague/ListPlayers/DragRoot/LeagueBoxRow/LeagueBox/Left/LblLeagueName \"الدوري البرونزي III\"", screen);
	}
}
