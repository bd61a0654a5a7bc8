// Area 7 on the running village (job 91): the tutorial chapter as a new player's village starts it.
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

public class TutorialTests : IDisposable
{
	const string Tutorial = "MiscObjects/Director/Container/GameScreen/ChapterManager/Tutorial/";
	const string Bubble = Tutorial + "Left/Bubble/Label";
	const string UI = "MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/PanelPopup/Popup/UIPopup/";
	const string Village = "MiscObjects/Director/Container/GameScreen/ObjectManager/";

	readonly GameRun game = new GameRun();

	public void Dispose()
	{
		game.Dispose();
		// The chapter state is static, so it is cleared after the game closes for the next test.
		ChapterManager.Reset();
	}

	// Job 91: a new player reads the comic, and the village opens on the tutorial's first step, whose tap moves it on.
	[Fact]
	public void NewPlayersVillageOpensOnTheTutorial()
	{
		NewPlayer();
		string screen = game.Play();

		Assert.True(ChapterManager.IsTutorialRunning);
		Assert.Contains(Tutorial + "Left/Bubble/Label \"Welcome chief! Our village needs a leader. Tap to go on.\"", screen);
		Assert.Empty(EngineHost.Exceptions);

		GameRun.Tap("Bubble");
		EngineHost.RunFrames(5);
		Assert.Equal(1, ChapterManager.Instance.CurrentAction);
		Assert.DoesNotContain("Welcome chief!", Launcher.Screen());
	}

	// Job 91: a returning player whose village was saved before chapters were recorded gets no tutorial.
	[Fact]
	public void ReturningPlayersVillageHasNoTutorial()
	{
		string screen = game.Play();

		Assert.True(Global.isScreenLoaded);
		Assert.False(ChapterManager.IsRunning);
		Assert.DoesNotContain(Tutorial, screen);
	}

	// Job 92: the tutorial's name step waits for the player: no name keeps the popup up; a name given moves the
	// tutorial on and its next words use the name.
	[Fact]
	public void TutorialMovesOnWhenThePlayerGivesAName()
	{
		NewPlayer();
		game.Play();
		GameRun.Tap("Bubble");
		EngineHost.RunFrames(5);
		Assert.Contains("Popup1stStart/Input/Label \"Type here...\"", Launcher.Screen());

		// With no name typed, Continue only shows the warning, and the tutorial stays on action 1.
		GameRun.Tap("BtnContinue");
		EngineHost.RunFrames(2);
		Assert.Contains("\"Please enter a name.\"", Launcher.Screen());
		Assert.Equal(1, ChapterManager.Instance.CurrentAction);

		UICamera.Type(UIPopup.Instance.popup1stStart.transform.Find("Input").gameObject, "Saladin");
		GameRun.Tap("BtnContinue");
		EngineHost.RunFrames(5);
		string screen = Launcher.Screen();
		Assert.Equal("Saladin", AccountManager.username);
		Assert.DoesNotContain("Popup1stStart", screen);
		Assert.Equal(2, ChapterManager.Instance.CurrentAction);
		Assert.Contains(Tutorial + "Left/Bubble/Label \"Saladin! Raiders are coming to Saladin's village. Let us build a cannon.\"", screen);
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 93: a new player named, the cannon bought and finished as the tutorial asks: the next tap starts the first
	// battle; the raiders walk in, the cannon shoots each of them down, and the tutorial moves on to its victory words;
	// the fallen raiders leave graves, which stand where they fell (nothing to confirm).
	[Fact]
	public void FirstBattleCannonShootsTheRaidersDown()
	{
		NewPlayer();
		game.Play();
		GameRun.Tap("Bubble");
		EngineHost.RunFrames(5);
		UICamera.Type(UIPopup.Instance.popup1stStart.transform.Find("Input").gameObject, "Saladin");
		foreach (string button in new[] { "BtnContinue", "Bubble", "BtnShop", "00_CANNON" })
		{
			GameRun.Tap(button);
			EngineHost.RunFrames(30);
		}
		// The cannon bought from the shop is the selected object, waiting for its Confirm.
		TileObject cannon = ObjectManager.Instance.currentObject;
		UICamera.Click(cannon.btnConfirm.buttonMessage.gameObject);
		EngineHost.RunFrames(60);
		foreach (string button in new[] { "FINISH_NOW", "FinishBtn" })
		{
			GameRun.Tap(button);
			EngineHost.RunFrames(60);
		}
		Assert.Contains(Tutorial + "Left/Bubble/Label \"Here they come! The cannon will defend us.\"", Launcher.Screen());

		GameRun.Tap("Bubble");
		EngineHost.RunFrames(30);
		Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType<UnitTutorial>());
		// At most 200 runs of 30 frames; if action 7 never comes, the assertion below fails.
		for (int i = 0; i < 6000 && ChapterManager.Instance.CurrentAction < 7; i += 30) EngineHost.RunFrames(30);
		// Thirty more frames so the victory words are on the screen.
		EngineHost.RunFrames(30);

		Assert.Equal(7, ChapterManager.Instance.CurrentAction);
		string screen = Launcher.Screen();
		Assert.Contains(Tutorial + "Left/Bubble/Label \"Victory! Now we need builders.\"", screen);
		Assert.Contains("ObjectManager/Obstacle/Grave_Dark/lvl1/Sprite [Grave_Dark]", screen);
		// Graves show no Confirm button, so there is nothing for the player to place.
		Assert.DoesNotContain("Grave_Dark/BtnConfirm", screen);
		Assert.Empty(EngineHost.Exceptions);
	}

	// Jobs 91 and 92: a new player plays the whole tutorial with the player's taps: the name, the cannon against the
	// raiders, a second builder's hut confirmed by a tap at the screen point of its Confirm (whose path is the first
	// hut's too), the collector and storages, the barracks and its 20 troops, the outpost fight with the help text under
	// the hand, and the town hall's upgrade, up to the last words.
	[Fact]
	public void NewPlayerPlaysTheWholeTutorial()
	{
		NewPlayer();
		Assert.DoesNotContain("Long ago, our people lived in peace by the oasis.", game.Play());
		Tap("Bubble", 10);
		UICamera.Type(GameObject.Find(UI + "Popup1stStart/Input"), "Saladin");
		Tap("BtnContinue", 10);
		Tap("Bubble");
		Buy("00_CANNON", "Cannon");
		Tap("Bubble");
		for (int i = 0; i < 200 && ChapterManager.Instance.CurrentAction < 7; i++) EngineHost.RunFrames(30);
		Tap("Bubble");
		Tap("BtnShop");
		Tap("04_BUILDERS_HUT");
		string confirm = Village + "BuildersHut/BuildersHut/BtnConfirm/BtnConfirmButton(Clone)/Background [Btn_Confirm] at ";
		// Single needs exactly one line with this prefix, so only the new hut may show its
		// Confirm. The line ends in " at x,y", and the split gives x and y.
		string[] at = Launcher.Screen().Split('\n').Single(l => l.StartsWith(confirm)).Substring(confirm.Length).Split(',');
		Assert.True(Launcher.Command("click " + at[0] + " " + at[1], TextWriter.Null));
		EngineHost.RunFrames(60);
		Assert.Equal(2, ObjectManager.Instance.tileObjects.Count(t => t.type == TileObject.Type.BUILDERS_HUT));
		Assert.Contains(Bubble + " \"Buy a well to collect water.\"", Launcher.Screen());

		Buy("00_ELIXIR_COLLECTOR", "ElixirCollector");
		Buy("01_ELIXIR_STORAGE", "ElixirStorage");
		Buy("03_GOLD_STORAGE", "GoldStorage");
		Buy("01_BARRACK", "Barrack");
		Tap("TRAIN_TROOPS");
		// Twenty taps on the first troop card, 3 frames apart.
		for (int i = 0; i < 20; i++) Tap("00_0", 3);
		Assert.Contains(Bubble + " \"Finish the training now.\"", Launcher.Screen());
		Tap("BtnFinishtraining", 200);
		string fight = "MiscObjects/Director/Container/FightScreen/FightScreenUI/FightScreenUI/Camera/Anchor/";
		Assert.Contains(fight + "TutorialHelptext/Label \"Tap or hold on the ground to send your troops\"", Launcher.Screen());
		GameRun.Touch(new Vector2(640, 150), 60);
		// Waits up to 200 runs of 30 frames for the result's Return button.
		for (int i = 0; i < 200 && GameObject.Find(fight + "Panel/PopupResult/BtnReturn") == null; i++) EngineHost.RunFrames(30);
		UICamera.Click(GameObject.Find(fight + "Panel/PopupResult/BtnReturn"));
		EngineHost.RunFrames(300);
		Assert.Contains(Bubble + " \"The outpost is ours! Let us make the town hall stronger.\"", Launcher.Screen());

		Tap("Bubble");
		GameRun.Touch(GameRun.ScreenPoint(ObjectManager.Instance.tileObjects.First(t => t.type == TileObject.Type.TOWN_HALL)));
		EngineHost.RunFrames(30);
		Tap("UPGRADE_GOLD");
		Tap("UpgradeBtn", 60);
		Finish();
		Assert.Contains(Bubble + " \"Well done Saladin! Saladin's village is ready. Good luck!\"", Launcher.Screen());
		Tap("Bubble", 60);
		Assert.False(ChapterManager.IsTutorialRunning);
		Assert.Empty(EngineHost.Exceptions);
	}

	// The player taps the button of that name and the game runs that many frames.
	static void Tap(string name, int frames = 30)
	{
		GameRun.Tap(name);
		EngineHost.RunFrames(frames);
	}

	// A building bought from the shop's card that the tutorial points at, placed with its Confirm and finished for gems.
	static void Buy(string card, string building)
	{
		Tap("BtnShop");
		Tap(card);
		Assert.True(UICamera.Click(GameObject.Find(Village + building + "/" + building + "/BtnConfirm/BtnConfirmButton(Clone)")), "no Confirm on " + building);
		EngineHost.RunFrames(60);
		Finish();
	}

	/// <summary>
	/// FINISH_NOW opens the gem confirmation, and FinishBtn pays it.
	/// </summary>
	static void Finish()
	{
		Tap("FINISH_NOW", 60);
		Tap("FinishBtn", 60);
	}

	// A new player: the login reply says so and brings no village.
	void NewPlayer()
	{
		JsonNode login = game.Reply("login.json");
		login["isNewUser"] = true;
		login["userId"] = "new-1";
		login["locale"] = "en";
		login["shieldActiveTime"] = "null";
		game.Reply("login.json", login);
		// Without the LOAD reply file, the server brings no village.
		File.Delete(Path.Combine(game.replies, "user_service.80.json"));
	}
}
