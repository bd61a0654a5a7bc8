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
		JsonNode login = game.Reply("login.json");
		login["isNewUser"] = true;
		login["userId"] = "new-1";
		login["locale"] = "en";
		login["shieldActiveTime"] = "null";
		game.Reply("login.json", login);
		File.Delete(Path.Combine(game.replies, "user_service.80.json"));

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
}
