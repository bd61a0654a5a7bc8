using System;
using System.IO;
using System.Linq;
using Boomlagoon.JSON;
using UnityEngine;
using Xunit;

// Area 7: the chapter runner (the tutorial as the village screen starts it) and the campaign map's data.
public class StoryTests : IDisposable
{
	// The game's statics outlive the engine's reset: leave them as a new start finds them.
	public void Dispose()
	{
		ChapterManager.Reset();
		ChapterManager.onChapterCompleted = null;
		ChapterManager.IsFirstStart = true;
		ChapterManager.ChapterManagerData = ChapterManager.ChapterManagerTemp = null;
		CampaignReference.listCampaigns.Clear();
		CampaignManager.listCampaigns.Clear();
		AccountManager.Self = null;
		AccountManager.username = string.Empty;
	}

	// A new game engine and the village's ChapterManager started on the given saved progress (the game state's
	// "ChapterManager" as the server sends it back), as GameData.LoadPlayerData and GameScreen.InitAfterLoadPrefab do.
	static ChapterManager StartTutorial(string savedProgress, string savedLevels = null, bool firstStart = true)
	{
		// A clean engine first, then the static tutorial state set as a new start finds it.
		TestEngine.Fresh();
		ChapterManager.Reset();
		ChapterManager.onChapterCompleted = null;
		ChapterManager.IsFirstStart = firstStart;
		ChapterManager.IsLevel01Played = ChapterManager.IsLevel02Played = false;
		ChapterManager.ChapterManagerTemp = null;
		// Null stands for a saved village with no chapter record.
		ChapterManager.Load(savedProgress == null ? null : JSONObject.Parse(savedProgress));
		LoadCampaigns(savedLevels);
		// The bubbles fill in this name, e.g. "Omar! Raiders are coming to …".
		AccountManager.username = "Omar";
		new GameObject("SFSConnector").AddComponent<AccountManager>();

		ChapterManager chapter = new GameObject("ChapterManager").AddComponent<ChapterManager>();
		chapter.Init();
		// Three frames let Init show its step's bubble.
		EngineHost.RunFrames(3);
		return chapter;
	}

	// The campaign table as TextFileManager feeds it, and the player's saved levels as GameData.LoadPlayerData reads them.
	static void LoadCampaigns(string savedLevels)
	{
		CampaignReference.Init(File.ReadAllText(Path.Combine(TestEngine.Repo, "001_Assets", "Resources", "Datafiles", "CampaignReference.txt")));
		CampaignManager.LoadData(savedLevels == null ? null : JSONObject.Parse(savedLevels));
	}

	/// <summary>
	/// The saved record of a tutorial at the given action, with nothing completed and neither level
	/// played.
	/// </summary>
	static string Saved(int action)
	{
		return "{\"Completed\":\"\",\"Chapter\":\"Tutorial\",\"Action\":" + action + ",\"Level01Played\":false,\"Level02Played\":false}";
	}

	static string Bubble(ChapterManager chapter)
	{
		return chapter.transform.Find("Tutorial/Left/Bubble/Label").GetComponent<UILabel>().text;
	}

	static void TapBubble(ChapterManager chapter)
	{
		UICamera.Click(chapter.transform.Find("Tutorial/Left/Bubble").gameObject);
	}

	[Fact]
	public void FirstStartShowsTheFirstStepAndTappingOnSavesTheNextOne()
	{
		ChapterManager chapter = StartTutorial(null);

		Assert.True(ChapterManager.IsTutorialRunning);
		Assert.Equal("Welcome chief! Our village needs a leader. Tap to go on.", Bubble(chapter));

		TapBubble(chapter);

		JSONObject saved = JSONObject.Parse(ChapterManager.Save().ToString());
		Assert.Equal("Tutorial", saved.GetString("Chapter"));
		Assert.Equal(1, (int)saved.GetNumber("Action"));
		Assert.Equal("", saved.GetString("Completed"));
		Assert.False(ChapterManager.IsTutorialCompleted);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void SavedProgressResumesAtItsStepWithThePlayersName()
	{
		ChapterManager chapter = StartTutorial(Saved(2));

		Assert.Equal(2, chapter.CurrentAction);
		Assert.StartsWith("Omar! Raiders are coming to ", Bubble(chapter));
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void TheLastStepAsksForARatingAndTheTutorialIsNotPlayedAgain()
	{
		// Action 23 is the last step. Tapping it ends the tutorial and asks for a rating.
		ChapterManager chapter = StartTutorial(Saved(23));
		bool completed = false;
		ChapterManager.onChapterCompleted = () => completed = true;

		Assert.StartsWith("Well done Omar! ", Bubble(chapter));
		TapBubble(chapter);
		EngineHost.RunFrames(10);

		Assert.True(completed);
		Assert.False(ChapterManager.IsRunning);
		Assert.Equal(Localization.instance.Get("RateGame_Title"), MyAndroidPlugins.LastAlert[0]);
		Assert.Equal("Tutorial", JSONObject.Parse(ChapterManager.Save().ToString()).GetString("Completed"));
		Assert.Null(chapter.transform.Find("Tutorial"));
		Assert.Empty(EngineHost.Exceptions);

		string save = ChapterManager.Save().ToString();
		// A save with Completed "Tutorial" must not start the tutorial again.
		StartTutorial(save);
		Assert.False(ChapterManager.IsRunning);
		// a returning player whose saved village has no chapter record has done the tutorial
		StartTutorial(null, firstStart: false);
		Assert.False(ChapterManager.IsRunning);
	}

	[Fact]
	public void TheOutpostStepPraisesAWinAndConsolesALoss()
	{
		ChapterManager chapter = StartTutorial(Saved(20));
		// With no saved levels the outpost step consoles.
		Assert.Equal("We lost this time. Train again and keep going.", Bubble(chapter));

		// The second field is loot gold, the third loot water and the sixth stars, as the campaign
		// test's asserts show. A level saved with stars makes the step praise.
		chapter = StartTutorial(Saved(20), "{\"campaignData\":[\"1,120,80,0,True,2\",\"2,1000,1000,0,True,0\"]}");
		Assert.Equal("The outpost is ours! Let us make the town hall stronger.", Bubble(chapter));
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void CampaignMapOpensTheFirstTwoLevelsAndKeepsStarsAndLootLeft()
	{
		TestEngine.Fresh();
		LoadCampaigns(null);
		// With no saved levels only the first two of the four levels are open, and level 3 keeps
		// its full loot and no stars.
		Assert.Equal(new[] { true, true, false, false }, CampaignManager.listCampaigns.Select(c => c.isUnlock));
		Assert.Equal((3000, 3000, 0), (CampaignManager.Get(3).lootableGold, CampaignManager.Get(3).lootableWater, CampaignManager.Get(3).gainedStar));

		LoadCampaigns("{\"campaignData\":[\"1,120,80,0,True,2\",\"2,1000,1000,0,True,3\",\"3,3000,3000,0,True,0\"]}");
		// Level 4 is opened by hand. The save below must keep it open.
		CampaignManager.UnlockMap(4);
		Assert.Equal((120, 80, 2), (CampaignManager.Get(1).lootableGold, CampaignManager.Get(1).lootableWater, CampaignManager.Get(1).gainedStar));
		Assert.Equal("The Colonial Fort", CampaignManager.Get(3).displayName);

		string save = CampaignManager.Save().ToString();
		LoadCampaigns(save);
		Assert.Equal(new[] { true, true, true, true }, CampaignManager.listCampaigns.Select(c => c.isUnlock));
		// Stars survive a save and load: level 2's 3, level 3's 0.
		Assert.Equal(new[] { 2, 3, 0, 0 }, CampaignManager.listCampaigns.Select(c => c.gainedStar));
	}
}
