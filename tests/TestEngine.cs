using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

// The engine and the game keep static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts each test on a fresh engine that reads the game's Resources folder and keeps its files in a new folder.
public static class TestEngine
{
	public static readonly string Repo = FindRepo();

	public static string Fresh()
	{
		// A folder named by a new GUID under the temp path, so no test sees files another test
		// left behind; nothing here deletes it.
		string data = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(data);
		// Reset comes first and the host's paths after it; ReadBuildSettings runs last, after
		// Global.Reset, so isCheat and isProd are the ones the build's settings give.
		EngineHost.Reset();
		EngineHost.QuietLog = true;
		EngineHost.ResourcesRoot = Path.Combine(Repo, "001_Assets", "Resources");
		EngineHost.PersistentDataPath = data;
		EngineHost.PlayerPrefsPath = Path.Combine(data, "PlayerPrefs.txt");
		GameConstants.Init(string.Empty);
		// what an earlier game in this process left: its account and its Google account, its requests waiting and those it sent, its alert,
		// and the static state that the game's own restart clears
		AccountManager.Self = null;
		ServerRequestQueue.Clear();
		Sfs2X.SmartFox.SentRequests.Clear();
		MyAndroidPlugins.LastAlert = null;
		MyPoolManager.alreadyInit = false;
		BundleManager.IsLoaded = false;
		Global.Reset();
		AccountManager.Reset();
		AccountManager.googleId = AccountManager.googleEmail = string.Empty;
		SFSConnector.ResetStatic();
		UIClanChat.globalMessages.Clear();
		UIClanChat.globalMessageQueue.Clear();
		UIInbox.ResetStatic();
		UnitTrainingManager.ResetAllStaticVars();
		UIPopupEditVillage.Reset();
		UIShopResources.showNewBuilding = UIShopDecorations.showNewBuilding = UIShopArmy.showNewBuilding = UIShopDefenses.showNewBuilding = 0;
		ClanCastle.ClearData();
		Clan.Reset();
		ChapterManager.IsFirstStart = true;
		ChapterManager.IsLevel01Played = false;
		ChapterManager.ChapterManagerData = ChapterManager.ChapterManagerTemp = null;
		SFSConnector.serverTime = null;
		TouchController.ResetInstance();
		// lastGetServerTime is private, so it is reached by reflection; if the field is renamed or
		// stops being static, GetField returns null and this line throws.
		typeof(SFSConnector).GetField("lastGetServerTime", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0f);
		ReadBuildSettings();
		return data;
	}

	// The build's settings (Config/ProjectSettings of the Resources folder), read as a new start of the app reads them.
	public static void ReadBuildSettings()
	{
		// The cached instance is cleared so Instance reads the settings file again; the same
		// reflection rule holds for the field "instance".
		typeof(ProjectSettings).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		Global.isCheat = ProjectSettings.Instance.enableCheating;
		Global.isProd = ProjectSettings.Instance.isProduction;
	}

	// The folder above tests/, where this file was compiled; else the first folder holding Game.sln above the test's.
	static string FindRepo([CallerFilePath] string thisFile = "")
	{
		// CallerFilePath is the path at compile time, and two GetDirectoryName calls go from
		// tests/TestEngine.cs up to the folder above tests/.
		string compiled = Path.GetDirectoryName(Path.GetDirectoryName(thisFile));
		if (File.Exists(Path.Combine(compiled, "Game.sln"))) return compiled;
		// The walk ends at the root, whose Parent is null.
		for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
		{
			if (File.Exists(Path.Combine(dir.FullName, "Game.sln"))) return dir.FullName;
		}
		throw new DirectoryNotFoundException("Game.sln not found");
	}
}
