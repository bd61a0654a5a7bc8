// Area 7 on the running village (job 91): the tutorial chapter as a new player's village starts it.
using System;
using System.IO;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

public class TutorialTests : IDisposable
{
	const string Tutorial = "MiscObjects/Director/Container/GameScreen/ChapterManager/Tutorial/";

	readonly GameRun game = new GameRun();

	public void Dispose()
	{
		game.Dispose();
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
	// battle; the raiders walk in, the cannon shoots each of them down, and the tutorial moves on to its victory words.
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
		for (int i = 0; i < 6000 && ChapterManager.Instance.CurrentAction < 7; i += 30) EngineHost.RunFrames(30);
		EngineHost.RunFrames(30);

		Assert.Equal(7, ChapterManager.Instance.CurrentAction);
		Assert.Contains(Tutorial + "Left/Bubble/Label \"Victory! Now we need builders.\"", Launcher.Screen());
		Assert.Empty(EngineHost.Exceptions);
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
		File.Delete(Path.Combine(game.replies, "user_service.80.json"));
	}
}
