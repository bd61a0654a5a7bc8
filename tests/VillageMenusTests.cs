using System;
using System.Linq;
using System.Text.Json.Nodes;
using Sfs2X;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using UnityEngine;
using Xunit;

// Area 4, village UI (jobs 47-62): the village started as the player starts it, the menus and popups opened by taps, and
// what they show or send, with the server answering from the test's copy of the replies folder.
public class VillageMenusTests : IDisposable
{
	const string HUD = "MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/MainUI/";
	const string Popups = "MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/PanelPopup/Popup/UIPopup/";

	readonly GameRun game = new GameRun();

	public void Dispose()
	{
		game.Dispose();
	}

	// The server's reply to a user_service command, with the fields given.
	void Reply(Command command, string fields)
	{
		// The fields are wrapped in braces; errorCode is 0 unless the fields give one, and ??=
		// keeps a given one such as 50.
		JsonObject json = JsonNode.Parse("{" + fields + "}").AsObject();
		json["errorCode"] ??= 0;
		json["ServerTime"] = "2026/01/01 12:00:05";
		// The reply file is named by the command's number. A later Reply for the same command
		// replaces it, and only the requests after that see the new fields.
		game.Reply("user_service." + (int)command + ".json", json);
	}

	// Job 58: the notices loaded at the start put the count of unread mail and defences on the inbox button, at most "99",
	// and the news count lights the settings button; the game tells the server which notices it showed.
	[Fact]
	public void NoticesLoadedAtTheStartShowOnTheButtons()
	{
		// "notices" is a JSON string that holds JSON, so its quotes are escaped twice. The inbox
		// count is 3 + 2 = 5 from the notices of types 1 and 0.
		Reply(Command.LOAD_NOTICES, "\"notices\": \"{\\\"list\\\": [{\\\"type\\\": 1, \\\"quantity\\\": 3}, {\\\"type\\\": 0, \\\"quantity\\\": 2}, {\\\"type\\\": 3, \\\"quantity\\\": 1}]}\"");

		string screen = game.Play();

		Assert.Contains(HUD + "BottomLeft/BtnInbox/Notice/Label \"5\"", screen);
		Assert.Contains(HUD + "BottomRight/BtnSetting/Notice", screen);
		// The notice with quantity 3 must be among those marked as shown.
		Assert.Contains(GameRun.Sent(Command.MARK_NOTICES), p => p.GetUtfString("markedNotices") != null && p.GetUtfString("markedNotices").Contains("\"quantity\":3"));
	}

	// Job 54: the defences while away, as the LOAD reply lists them: the five newest are shown with the attacker's name,
	// level and trophies (a won defence as "+N"), the net score counts them all, and "Okay" closes the report.
	[Fact]
	public void DefenceReportShowsTheNewestFiveAndTheNetTrophies()
	{
		JsonNode load = game.Reply("user_service.80.json");
		JsonArray defences = new JsonArray();
		// The newest come last: Raider0's 10 is not among the five rows. The net score still
		// counts all six: -(10 - 4 + 3 + 5 - 2 + 8) = -20. A row shows the sign flipped, so -4 is
		// "+4" and 8 is "-8".
		int[] gained = { 10, -4, 3, 5, -2, 8 };
		for (int i = 0; i < gained.Length; i++)
		{
			defences.Add(new JsonObject { ["username"] = "Raider" + i, ["level"] = 20 + i, ["gainedTrophies"] = gained[i], ["serverTime"] = "2026/01/01 11:00:05" });
		}
		// recentDefenses is sent as a JSON string, not as an array.
		load["recentDefenses"] = defences.ToJsonString();
		game.Reply("user_service.80.json", load);

		string screen = game.Play();

		string[] rows = screen.Split('\n').Where(line => line.Contains("DefenseInfoRow/LblName")).ToArray();
		Assert.Equal(5, rows.Length);
		Assert.DoesNotContain(rows, row => row.Contains("\"Raider0\""));
		Assert.Contains(screen.Split('\n'), line => line.Contains("DefenseInfoRow/LblGainedTrophy \"+4\""));
		Assert.Contains(screen.Split('\n'), line => line.Contains("DefenseInfoRow/LblGainedTrophy \"-8\""));
		Assert.Contains(screen.Split('\n'), line => line.EndsWith("PopupDefenseNotice/InfoPanel/ScoreTable/02_ScoreValue/Label \"-20\""));
		GameRun.Tap("BtnOK");
		EngineHost.RunFrames(30);
		Assert.DoesNotContain("PopupDefenseNotice", Launcher.Screen());
	}

	// Job 38: with two defences while away, the defence report opens at the start, and once its OK has closed it the
	// Google Play reminder that greets a signed-out player is open, and "Later" puts it off.
	[Fact]
	public void SignInReminderIsOpenOnceTheDefenceReportCloses()
	{
		JsonNode load = game.Reply("user_service.80.json");
		// The net score of these two is -(10 - 4) = -6.
		load["recentDefenses"] = "[{\"username\": \"Raider0\", \"level\": 20, \"gainedTrophies\": 10, \"serverTime\": \"2026/01/01 11:00:05\"},"
			+ " {\"username\": \"Raider1\", \"level\": 21, \"gainedTrophies\": -4, \"serverTime\": \"2026/01/01 11:00:05\"}]";
		game.Reply("user_service.80.json", load);
		Assert.Contains(Popups + "PopupDefenseNotice/InfoPanel/ScoreTable/02_ScoreValue/Label \"-6\"", game.Play());

		GameRun.TapPopup("PopupDefenseNotice/BtnOK", 30);
		string screen = Launcher.Screen();

		Assert.DoesNotContain("PopupDefenseNotice", screen);
		Assert.Contains(Popups + "PopupSignInReminder(Clone)/Content/BtnCancel/Label \"Later\"", screen);
		GameRun.TapPopup("PopupSignInReminder(Clone)/Content/BtnCancel", 30);
		Assert.DoesNotContain("PopupSignInReminder", Launcher.Screen());
		// No popup may be left opening or waiting in the queue.
		Assert.Empty(UIPopup.listOpeningPopup);
		Assert.Empty(UIPopup.listQueuePopup);
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 47: the settings popup from the village: music and sound turn off and are kept in PlayerPrefs, credits show
	// their text, the current language is named, and the cheat panels stay hidden in this production build.
	[Fact]
	public void SettingsTurnMusicAndSoundOffAndShowCredits()
	{
		game.Play();

		GameRun.Tap("BtnSetting");
		EngineHost.RunFrames(20);
		GameRun.Tap("BtnMusic");
		GameRun.Tap("BtnSound");
		EngineHost.RunFrames(5);
		string screen = Launcher.Screen();

		const string Settings = Popups + "PopupSettings/";
		// The default of 1 means a 0 here can only come from the saved value; at the later check
		// the default of 0 does the same for 1.
		Assert.Equal(0f, PlayerPrefs.GetFloat("music", 1));
		Assert.Equal(0f, PlayerPrefs.GetFloat("sound", 1));
		Assert.Equal(0, AudioManager.Instance.music);
		Assert.Contains(Settings + "ContentSetting/Sound/BtnMusic/Label \"Off\"", screen);
		Assert.Contains(Settings + "ContentSetting/Sound/BtnSound/Label \"Off\"", screen);
		Assert.Contains(Settings + "ContentSetting/Language/BtnCurrentLanguage/Label \"English\"", screen);
		Assert.DoesNotContain("CheatPanel", screen);
		GameRun.Tap("BtnMusic");
		Assert.Equal(1f, PlayerPrefs.GetFloat("music", 0));

		GameRun.Tap("BtnCredits");
		EngineHost.RunFrames(5);
		Assert.Contains(Settings + "CreditPanel/Content \"Made by the game's team. Thanks for playing!\"", Launcher.Screen());
	}

	// Job 47 in a development build (its settings file): Settings show the cheat panels and the version marked ".dev";
	// the gold cheat fills the gold to the storages' capacity, the gem cheat adds 99,999 gems.
	[Fact]
	public void DevelopmentBuildSettingsShowTheCheats()
	{
		game.DevelopmentBuild();
		game.Play();
		GameRun.Tap("BtnSetting");
		EngineHost.RunFrames(20);
		const string Cheats = Popups + "PopupSettings/ContentSetting/CheatPanel/";
		Assert.Contains(Cheats + "AddGold/Label \"+ Gold\"", Launcher.Screen());

		GameRun.TapPopup("PopupSettings/ContentSetting/CheatPanel/AddGold");
		GameRun.TapPopup("PopupSettings/ContentSetting/CheatPanel/AddGem", 60);

		Assert.Empty(EngineHost.Exceptions);
		Assert.Equal(HUDUser.Instance.GetMaxGoldCapacity(), HUDUser.Instance.GetGold());
		// The 250 gems of the village before the cheat, plus the cheat's 99,999.
		Assert.Equal(250 + 99999, HUDUser.Instance.GetGem());
		Assert.EndsWith(".dev\"", Launcher.Screen().Split('\n').Single(l => l.StartsWith(Popups + "PopupSettings/ContentSetting/CopyRight ")));
	}

	// Job 50: the village reminds the signed-out player of Google Play once; signing in from the reminder or from the
	// settings stays signed out (the sign-in is not completed here), so nothing is tied to a Google account and the
	// settings button still offers "Sign In".
	[Fact]
	public void GooglePlaySignInStaysSignedOut()
	{
		string screen = game.Play();

		Assert.Contains(Popups + "PopupSignInReminder(Clone)/Content/BtnSignIn/Label \"Sign In\"", screen);
		// The reminder was shown once, and the key records it.
		Assert.Equal(1, PlayerPrefs.GetInt(GoogleAchievement.GoogleSignInReminderKey, 0));
		GameRun.Tap("BtnSignIn");
		EngineHost.RunFrames(30);
		GameRun.Tap("BtnSetting");
		EngineHost.RunFrames(20);
		GameRun.TapPopup("PopupSettings/ContentSetting/GooglePlay/BtnGooglePlay");
		EngineHost.RunFrames(40);

		Assert.False(MyGooglePlay.IsConnectedToGooglePlay());
		Assert.Empty(GameRun.Sent(Command.CHECK_GAME_SERVICE_ID));
		Assert.Empty(GameRun.Sent(Command.LOAD_GAME_SERVICES));
		Assert.Contains(Popups + "PopupSettings/ContentSetting/GooglePlay/BtnGooglePlay/Label \"Sign In\"", Launcher.Screen());
	}

	// Jobs 51-52: a rename from the settings: the name is checked free on the server, the gem confirmation asks
	// (changes+1) x 1,500 gems, and paying keeps the new name on the HUD and saves it; a taken name is refused.
	[Fact]
	public void RenameChecksTheNameAndCostsGems()
	{
		JsonNode load = game.Reply("user_service.80.json");
		// 2000 here, so paying the rename's 1500 leaves the 500 checked on the HUD.
		load["gameState"]["HUD"]["hInfo"][5] = 2000;
		game.Reply("user_service.80.json", load);
		// The first check says the name exists, so it is refused.
		Reply(Command.CHECK_UNIQUE_USERNAME, "\"exist\": true");
		game.Play();

		GameRun.Tap("BtnSetting");
		EngineHost.RunFrames(20);
		GameRun.TapPopup("PopupSettings/ContentSetting/Account/BtnChangeName");
		EngineHost.RunFrames(20);
		UICamera.Type(GameObject.Find(Popups + "PopupChangeName/Input"), "taken");
		GameRun.TapPopup("PopupChangeName/BtnConfirm");
		EngineHost.RunFrames(20);
		Assert.Equal("taken", GameRun.Sent(Command.CHECK_UNIQUE_USERNAME).Last().GetUtfString("username"));
		Assert.Contains("FlyText(Clone)/UILabel \"This name is already taken.\"", Launcher.Screen());
		// A taken name never reaches the gem confirmation.
		Assert.DoesNotContain("PopupNotEnough/Camera/FinishNow", Launcher.Screen());

		Reply(Command.CHECK_UNIQUE_USERNAME, "\"exist\": false");
		UICamera.Type(GameObject.Find(Popups + "PopupChangeName/Input"), "saladin");
		GameRun.TapPopup("PopupChangeName/BtnConfirm");
		EngineHost.RunFrames(20);
		// The cost is (changes + 1) × 1,500 with no change yet: (0 + 1) × 1,500 = 1500. After
		// paying, changeNameTime is 1.
		Assert.Contains(Popups + "PopupNotEnough/Camera/FinishNow/FinishBtn/Label \"1500\"", Launcher.Screen());
		GameRun.TapPopup("PopupNotEnough/Camera/FinishNow/FinishBtn");
		EngineHost.RunFrames(200);

		string screen = Launcher.Screen();
		Assert.Contains(HUD + "TopLeft/Level/UsernameTable/01_Username \"saladin\"", screen);
		Assert.Contains(HUD + "TopRight/Table/04_Gem/GemLabel \"500\"", screen);
		Assert.Equal(1, AccountManager.changeNameTime);
		ISFSObject save = GameRun.Sent(Command.SAVE).Last();
		Assert.Equal("saladin", save.GetUtfString("username"));
		// gemSpent is sent as the UTF-8 bytes of a JSON text.
		Assert.Contains("\"spent\":1500", System.Text.Encoding.UTF8.GetString(save.GetByteArray("gemSpent").Bytes));
	}

	// Job 48: help from the settings lists the help topics of the text table; a reported connection issue opens a mail
	// to support whose body carries the player's id, the village's name and the client's version.
	[Fact]
	public void HelpListsTopicsAndMailsSupport()
	{
		game.Play();

		GameRun.Tap("BtnSetting");
		EngineHost.RunFrames(20);
		GameRun.TapPopup("PopupSettings/ContentSetting/BtnHelp");
		EngineHost.RunFrames(20);
		string screen = Launcher.Screen();
		Assert.Contains(Popups + "PopupHelp/Content/DragContent/01_HelpText/Table/01_Title \"Building your village\"", screen);
		Assert.Contains(Popups + "PopupHelp/Content/DragContent/02_HelpText/Table/01_Title \"Attacking\"", screen);

		GameRun.TapPopup("PopupHelp/Bottom/BtnReport");
		GameRun.TapPopup("PopupHelp/SubButton/Table/02_BtnConnectionIssue");

		// The mailto URL is unescaped before its subject and body are compared.
		string mail = Uri.UnescapeDataString(EngineHost.OpenedUrls.Last());
		Assert.StartsWith("mailto:support@example.com?subject=Connection issue&body=Please describe the problem:", mail);
		Assert.Contains("Player ID: " + AccountManager.userId + "\n", mail);
		Assert.Contains("Village name: Chief\n", mail);
		Assert.Contains("Client version: " + ServerConfig.Instance.GetVersion() + "\n", mail);
	}

	// Job 55: the achievements of the LOAD reply, with the village's 420 trophies making "Reach 75 trophies" claimable
	// too: a goal in progress shows "q/req" and its stars, the count of stars won is out of 60, and claiming a reward
	// adds its gems and moves the goal to its next star.
	[Fact]
	public void AchievementsShowProgressAndClaimAddsGems()
	{
		JsonNode load = game.Reply("user_service.80.json");
		load["gameState"]["Achievement"] = JsonNode.Parse("[{\"type\": 0, \"quantity\": 5, \"level\": 1, \"state\": 1}, {\"type\": 1, \"quantity\": 4, \"level\": 1, \"state\": 0}, {\"type\": 2, \"quantity\": 12, \"level\": 3, \"state\": 2}]");
		game.Reply("user_service.80.json", load);
		string screen = game.Play();
		// Two achievements can be claimed at the start, so the notice shows "2".
		Assert.Contains(HUD + "TopLeft/BtnAchievements/Notice/Label \"2\"", screen);

		GameRun.Tap("BtnAchievements");
		EngineHost.RunFrames(20);
		screen = Launcher.Screen();
		const string Rows = Popups + "PopupAchievements/Anchor/Container/Panel/Grid/";
		Assert.Contains(Rows + "01_Row/Title \"Bigger Coffers\"", screen);
		Assert.DoesNotContain(Rows + "01_Row/BarPanel", screen);
		Assert.Contains(Rows + "02_Row/Description \"Win 10 stars in the campaign\"", screen);
		Assert.Contains(Rows + "02_Row/BarPanel/CurrentPass \"4/10\"", screen);
		Assert.Contains(Rows + "02_Row/Stars/1 [Achievements_StarMed_Empty]", screen);
		Assert.Contains(Rows + "03_Row/Stars/3 [Achievements_StarMed_Full]", screen);
		Assert.Contains(Popups + "PopupAchievements/Anchor/Container/BottomPanel/CompletePanel/RankLabel \"3/60\"", screen);

		GameRun.TapPopup("PopupAchievements/Anchor/Container/Panel/Grid/01_Row/BtnClaim");
		EngineHost.RunFrames(100);
		// The claim adds 2 gems: 250 → 252. Then one achievement is left to claim, and the stars
		// won go from 3/60 to 4/60.
		Assert.Contains(HUD + "TopRight/Table/04_Gem/GemLabel \"252\"", Launcher.Screen());
		Assert.Contains(HUD + "TopLeft/BtnAchievements/Notice/Label \"1\"", Launcher.Screen());
		GameRun.Tap("BtnAchievements");
		EngineHost.RunFrames(20);
		screen = Launcher.Screen();
		Assert.Contains(Rows + "01_Row/BarPanel/CurrentPass \"5/8\"", screen);
		Assert.Contains(Rows + "01_Row/Stars/1 [Achievements_StarMed_Full]", screen);
		Assert.Contains(Popups + "PopupAchievements/Anchor/Container/BottomPanel/CompletePanel/RankLabel \"4/60\"", screen);
	}

	// The player opens the inbox, taps the first defence's row and, in its tip box, the attacker's profile.
	void OpenAttackersProfile()
	{
		GameRun.Tap("BtnInbox");
		EngineHost.RunFrames(30);
		// Row "000" is the first defence in the log.
		GameRun.TapPopup("PopupInbox/BattleLogContent/DragContent/000/child");
		GameRun.TapPopup("PopupInbox/TipBoxPanel/Tipbox/Table/00_BtnViewProfile");
		EngineHost.RunFrames(30);
	}

	// Jobs 56 and 60: the attacker's profile from the inbox's defence log asks GET_USER_PROFILE for them and shows their
	// level, league, trophies, clan and stats; its Visit asks the server for LOAD_OTHER with their id; the village of the
	// reply is shown with its owner's name and trophies, and "Return home" brings back the player's own village.
	[Fact]
	public void VisitFromAProfileShowsTheOtherVillageAndReturnsHome()
	{
		// The other village is a copy of the player's LOAD reply, with its name and trophies
		// changed, so the visit can be told apart.
		JsonNode other = game.Reply("user_service.80.json");
		other["name"] = "Raider";
		other["gameState"]["HUD"]["trophies"] = 777;
		game.Reply("user_service.83.json", other);
		game.Play();

		OpenAttackersProfile();
		string screen = Launcher.Screen();
		const string Profile = Popups + "PopupViewProfile/Content/";
		Assert.Equal("other-1", GameRun.Sent(Command.GET_USER_PROFILE).Single().GetUtfString("profileId"));
		Assert.Contains(Profile + "Summary/Username \"Raider\"", screen);
		Assert.Contains(Profile + "Summary/Level \"12\"", screen);
		Assert.Contains(Profile + "Summary/Trophies \"455\"", screen);
		Assert.Contains(Profile + "Summary/League/Icon [League_Badge_Rank01]", screen);
		Assert.Contains(Profile + "Summary/ClanInfo/ClanName \"Night Owls\"", screen);
		Assert.Contains(Profile + "Summary/ClanInfo/ClanPosition \"Elder\"", screen);
		Assert.Contains(Profile + "Stats/AttacksWon/Value \"31\"", screen);
		Assert.Contains(Profile + "Stats/TroopsDonated/Value \"120\"", screen);
		Assert.Contains(Profile + "Units/Troops/00_unit/Level/Label \"2\"", screen);
		Assert.DoesNotContain(Profile + "Units/Troops/03_unit/Level", screen);
		Assert.Contains(Profile + "Units/Spells/16_spell/Level/Label \"1\"", screen);
		Assert.Contains(Profile + "Achievements/Table/00_AchievementRowSmall/BarPanel/CurrentPass \"5/8\"", screen);
		Assert.Contains(Profile + "Achievements/Table/00_AchievementRowSmall/Stars/1 [Achievements_StarMed_Full]", screen);
		Assert.DoesNotContain("PopupInbox", screen);

		GameRun.TapPopup("PopupViewProfile/Content/Buttons/BtnVisit");
		EngineHost.RunFrames(200);
		screen = Launcher.Screen();

		const string Other = "MiscObjects/Director/Container/ViewOtherScreen/";
		Assert.Equal("other-1", GameRun.Sent(Command.LOAD_OTHER).Single().GetUtfString("accountId"));
		Assert.Contains(Other + "GameScreenUI/Camera/Anchor/Panel/ViewOtherMainUI/TopLeft/Level/UsernameTable/01_Username \"Raider\"", screen);
		Assert.Contains(Other + "GameScreenUI/Camera/Anchor/Panel/ViewOtherMainUI/TopLeft/Cup/CupLabel \"777\"", screen);
		Assert.Contains(Other + "ObjectManager/TownHall/TownHall/lvl2/Sprite [TownHall_lvl2]", screen);
		// A visited village offers no Attack button.
		Assert.DoesNotContain("MainUI/BottomLeft/BtnAttack", screen);

		GameRun.Tap("BtnReturnHome");
		EngineHost.RunFrames(300);
		screen = Launcher.Screen();
		Assert.DoesNotContain("ViewOtherScreen", screen);
		Assert.Contains(HUD + "TopLeft/Level/UsernameTable/01_Username \"Chief\"", screen);
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 62 through a visit: the server's error 50 asks for the newer version, whose button opens the store; error 49
	// tells the player the other village runs an older one, with no button; another error only flies its text and the
	// player stays home.
	[Fact]
	public void VisitErrorsAskForTheUpdateOrFlyTheError()
	{
		Reply(Command.LOAD_OTHER, "\"errorCode\": 50");
		game.Play();

		OpenAttackersProfile();
		GameRun.TapPopup("PopupViewProfile/Content/Buttons/BtnVisit");
		EngineHost.RunFrames(60);
		string screen = Launcher.Screen();
		Assert.Contains(Popups + "PopupUpdateGame/Camera/Content \"This player has a newer version of the game. Update to visit them.\"", screen);
		GameRun.Tap("BtnUpdate");
		// The store URL must be opened by the tap itself, before any frame runs.
		Assert.Equal(ServerConfig.Instance.GetAppStoreUrl(), EngineHost.OpenedUrls.Last());
		EngineHost.RunFrames(60);
		Assert.DoesNotContain("PopupUpdateGame", Launcher.Screen());

		// The profile was closed by the visit above, so it is opened again from the inbox.
		Reply(Command.LOAD_OTHER, "\"errorCode\": 49");
		OpenAttackersProfile();
		GameRun.TapPopup("PopupViewProfile/Content/Buttons/BtnVisit");
		EngineHost.RunFrames(60);
		screen = Launcher.Screen();
		Assert.Contains(Popups + "PopupUpdateGame/Camera/Content \"This player has an older version of the game.\"", screen);
		Assert.DoesNotContain("PopupUpdateGame/Camera/BtnUpdate", screen);
		GameRun.TapPopup("PopupUpdateGame/Camera/BtnClose");
		EngineHost.RunFrames(60);

		// the profile is still open under the closed box
		Reply(Command.LOAD_OTHER, "\"errorCode\": 5");
		GameRun.TapPopup("PopupViewProfile/Content/Buttons/BtnVisit");
		EngineHost.RunFrames(20);
		screen = Launcher.Screen();
		Assert.Contains("FlyText(Clone)/UILabel \"Something went wrong. Please try again.\"", screen);
		Assert.DoesNotContain("PopupUpdateGame", screen);
		// The village's owner is still "Chief", so the player stayed home.
		Assert.Contains(HUD + "TopLeft/Level/UsernameTable/01_Username \"Chief\"", screen);
	}
}
