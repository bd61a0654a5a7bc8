using System;
using System.Linq;
using System.Text.Json.Nodes;
using Sfs2X;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

// Area 4, the inbox, profiles, leaderboards, account linking and the game's alerts (jobs 48, 49, 56, 57, 59-62, 107):
// the village started as the player starts it, the screens opened by taps, with the server answering from the test's
// copy of the replies folder.
public class InboxProfileTests : IDisposable
{
	const string HUD = "MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/MainUI/";
	const string Popups = "MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/PanelPopup/Popup/UIPopup/";

	readonly GameRun game = new GameRun();
	readonly ITestOutputHelper output;

	public InboxProfileTests(ITestOutputHelper output)
	{
		this.output = output;
	}

	public void Dispose()
	{
		game.Dispose();
	}

	// Job 57: the inbox opens on the defence log of the BATTLE_LOG reply, newest first: who attacked, the trophies they
	// took, the loot, stars and troops, with Revenge and Replay where the log allows them; the attack log shows the
	// player's own attacks; the mail lists the INBOX messages, and a tournament reward is collected for its gems.
	[Fact]
	public void InboxShowsTheBattleLogsAndTheMail()
	{
		game.Play();

		GameRun.Tap("BtnInbox");
		EngineHost.RunFrames(30);
		string screen = Launcher.Screen();
		const string Log = Popups + "PopupInbox/BattleLogContent/DragContent/";
		// Opening the inbox sends exactly one BATTLE_LOG, asking for the defence log.
		Assert.False(GameRun.Sent(Command.BATTLE_LOG).Single().GetBool("isAttackLog"));
		Assert.Contains(Log + "000/child/Username \"Raider\"", screen);
		Assert.Contains(Log + "000/child/Result \"Defense lost\"", screen);
		// Trophies lost in a defence show with their minus sign.
		Assert.Contains(Log + "000/child/Trophy/Gained \"-12\"", screen);
		Assert.Contains(Log + "000/child/Loot/Gold/Label \"1,200\"", screen);
		Assert.Contains(Log + "000/child/ClanInfo/ClanName \"Night Owls\"", screen);
		Assert.Contains(Log + "000/child/Stars/2 [Achievements_StarSmall_Full]", screen);
		Assert.Contains(Log + "000/child/Units/Table/01/UnitNum \"x6\"", screen);
		Assert.Contains(Log + "000/child/BtnRevenge/Label \"Revenge\"", screen);
		Assert.Contains(Log + "000/child/BtnReplay/Label \"Replay\"", screen);
		Assert.Contains(Log + "001/child/Username \"Stormcaller\"", screen);
		Assert.Contains(Log + "001/child/Result \"Defense won\"", screen);
		Assert.Contains(Log + "001/child/Time \"1d\"", screen);
		// A row shows only what its log allows: the second has no Revenge, Replay or clan.
		Assert.DoesNotContain(Log + "001/child/BtnRevenge", screen);
		Assert.DoesNotContain(Log + "001/child/BtnReplay", screen);
		Assert.DoesNotContain(Log + "001/child/ClanInfo", screen);

		GameRun.TapPopup("PopupInbox/Tabs/1");
		EngineHost.RunFrames(30);
		screen = Launcher.Screen();
		// The attack tab sends a second BATTLE_LOG, so the newest request is the one that asks for
		// the attack log.
		Assert.True(GameRun.Sent(Command.BATTLE_LOG).Last().GetBool("isAttackLog"));
		Assert.Contains(Popups + "PopupInbox/Tabs/1 [Global_Window_TabActive]", screen);
		Assert.Contains(Log + "000/child/Username \"Sandwalker\"", screen);
		Assert.Contains(Log + "000/child/Result \"Victory\"", screen);
		Assert.Contains(Log + "000/child/Trophy/Gained \"15\"", screen);
		Assert.DoesNotContain(Log + "000/child/BtnRevenge", screen);
		// The attack log has a single row.
		Assert.DoesNotContain(Log + "001", screen);

		GameRun.TapPopup("PopupInbox/Tabs/2");
		EngineHost.RunFrames(30);
		screen = Launcher.Screen();
		const string Mail = Popups + "PopupInbox/InboxContent/DragContent/";
		Assert.Contains(Mail + "00_MessageRow/Child/LblMessage \"Welcome to the valley!\"", screen);
		Assert.Contains(Mail + "01_MessageRow/Child/LblMessage \"You have a tournament reward to collect.\"", screen);
		Assert.Contains(Mail + "01_MessageRow/Child/TournamentReward/LblPrice \"50\"", screen);
		Assert.Contains(Mail + "02_MessageRow/Child/InviteMessage/ClanName \"Night Owls\"", screen);
		// The mail replaces the battle log rather than showing under it.
		Assert.DoesNotContain("PopupInbox/BattleLogContent", screen);

		GameRun.TapPopup("PopupInbox/InboxContent/DragContent/01_MessageRow/Child/TournamentReward/BtnAccept");
		// The reward is answered by the server before the gem label and the message change.
		EngineHost.RunFrames(100);
		screen = Launcher.Screen();
		// The reward is sent as JSON text inside rewardMessage, and its gem count must survive in
		// it.
		Assert.Contains("\"numRewardedGems\":50", GameRun.Sent(Command.ACCEPT_TOURNAMENT_REWARD).Single().GetUtfString("rewardMessage"));
		Assert.Contains(HUD + "TopRight/Table/04_Gem/GemLabel \"300\"", screen);
		Assert.Contains(Mail + "01_MessageRow/Child/LblMessage \"You received your tournament reward!\"", screen);
		Assert.DoesNotContain(Mail + "01_MessageRow/Child/TournamentReward/BtnAccept", screen);
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 57: a clan's invitation in the mail: accepting it tells the clan service which clan and who invited, flies
	// the welcome and closes the inbox, and the game, put into the clan's room, logs in to the clan; rejecting it removes
	// the invitation.
	[Fact]
	public void ClanInvitationInTheMailIsAcceptedOrRejected()
	{
		game.Play();
		GameRun.Tap("BtnInbox");
		EngineHost.RunFrames(30);
		GameRun.TapPopup("PopupInbox/Tabs/2");
		EngineHost.RunFrames(30);

		// Rejecting is tried first; the accept below needs the invitation listed again.
		GameRun.TapPopup("PopupInbox/InboxContent/DragContent/02_MessageRow/Child/InviteMessage/BtnReject");
		EngineHost.RunFrames(10);
		Assert.Equal("clan-7", GameRun.Sent(Command.REJECT_CLAN_INVITE).Single().GetUtfString("clanId"));
		Assert.DoesNotContain("02_MessageRow", Launcher.Screen());

		// Leaving the mail and coming back lists the invitation again from the unchanged INBOX
		// reply, ready for the accept.
		GameRun.TapPopup("PopupInbox/Tabs/0");
		EngineHost.RunFrames(30);
		GameRun.TapPopup("PopupInbox/Tabs/2");
		EngineHost.RunFrames(30);
		GameRun.TapPopup("PopupInbox/InboxContent/DragContent/02_MessageRow/Child/InviteMessage/BtnAccept");
		EngineHost.RunFrames(30);
		ISFSObject accept = GameRun.Sent(Command.ACCEPT_CLAN_INVITE).Single();
		// The accept names both the clan and the player who invited.
		Assert.Equal(("clan-7", "other-4"), (accept.GetUtfString("clanId"), accept.GetUtfString("inviterId")));
		string screen = Launcher.Screen();
		Assert.Contains("FlyText(Clone)/UILabel \"You have joined Night Owls!\"", screen);
		Assert.DoesNotContain("PopupInbox", screen);
		// Joining the clan's room and logging in to the clan take these frames after the welcome.
		EngineHost.RunFrames(300);
		Assert.Equal("clan-7", GameRun.Sent(Command.LOGIN_CLAN).Last().GetUtfString("clanId"));
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 57: an accepted invitation that the server refuses (error 48) shows the error, and the invitation can still be
	// answered.
	[Fact]
	public void ClanInvitationRefusedByTheServerCanBeAnsweredAgain()
	{
		// Rewritten before Play, so the game answers from the edited file when it asks.
		JsonNode refused = game.Reply("clan_service.41.json");
		refused["errorCode"] = 48;
		game.Reply("clan_service.41.json", refused);
		game.Play();
		GameRun.Tap("BtnInbox");
		EngineHost.RunFrames(30);
		GameRun.TapPopup("PopupInbox/Tabs/2");
		EngineHost.RunFrames(30);
		GameRun.TapPopup("PopupInbox/InboxContent/DragContent/02_MessageRow/Child/InviteMessage/BtnAccept");
		EngineHost.RunFrames(10);
		Assert.Contains("FlyText(Clone)/UILabel \"Something went wrong. Please try again.\"", Launcher.Screen());
		// A refused accept never logs in to that clan.
		Assert.DoesNotContain(GameRun.Sent(Command.LOGIN_CLAN), login => login.GetUtfString("clanId") == "clan-7");

		// The invitation row is still there after the refusal and can be rejected.
		GameRun.TapPopup("PopupInbox/InboxContent/DragContent/02_MessageRow/Child/InviteMessage/BtnReject");
		EngineHost.RunFrames(10);
		Assert.Equal("clan-7", GameRun.Sent(Command.REJECT_CLAN_INVITE).Single().GetUtfString("clanId"));
		Assert.DoesNotContain("02_MessageRow", Launcher.Screen());
		Assert.Empty(EngineHost.Exceptions);
	}

	// The village of the LOAD reply whose play-time check last passed an hour before the reply's time.
	void PlayingForAnHour()
	{
		JsonNode load = game.Reply("user_service.80.json");
		// The check point is set an hour before the reply's time, so the play-time limit has
		// passed when the village loads.
		load["gameState"]["HUD"]["onlineCheckPoint"] = "2026/01/01 11:00:00";
		game.Reply("user_service.80.json", load);
		game.Play();
	}

	// Job 61: past the play-time limit the check asks whether the player is there; "Continue" brings the pearl, and three
	// taps on it give the pearl reward in gems with the success popup; tapping beside it counts as a miss.
	[Fact]
	public void PlayTimeCheckRewardsThreeTapsOnThePearl()
	{
		PlayingForAnHour();
		Assert.Contains(Popups + "PopupPlayLongTime/Title \"Are you still there?\"", Launcher.Screen());
		GameRun.TapPopup("PopupPlayLongTime/BtnContinue");
		EngineHost.RunFrames(20);
		string screen = Launcher.Screen();
		Assert.DoesNotContain("PopupPlayLongTime", screen);
		// The count starts at 1/3 as soon as the pearl shows.
		Assert.Contains(Popups + "PopupHumanConfirm/ClickNumber \"1/3\"", screen);

		GameRun.TapPopup("PopupHumanConfirm/Pearl");
		// A tap beside the pearl shows the miss message but does not advance the count: one pearl
		// tap and one miss give 2/3, and two more pearl taps finish.
		GameRun.TapPopup("PopupHumanConfirm/Background");
		EngineHost.RunFrames(5);
		Assert.Contains(Popups + "PopupHumanConfirm/ClickNumber \"2/3\"", Launcher.Screen());
		Assert.Contains(Popups + "PopupHumanConfirm/ClickOutMessage \"Missed! Tap the pearl.\"", Launcher.Screen());
		GameRun.TapPopup("PopupHumanConfirm/Pearl");
		GameRun.TapPopup("PopupHumanConfirm/Pearl");
		EngineHost.RunFrames(100);
		screen = Launcher.Screen();
		Assert.DoesNotContain("PopupHumanConfirm", screen);
		Assert.Contains(Popups + "PopupClickPearlSuccess/Content \"You got 3 pearls!\"", screen);
		Assert.Contains(HUD + "TopRight/Table/04_Gem/GemLabel \"253\"", screen);
		// One passed check adds one to the success count.
		Assert.Equal(1, AccountManager.AUTOTAP_CLICK_PEARL_SUCCESS_NUMB);
		GameRun.TapPopup("PopupClickPearlSuccess/BtnOkay");
		EngineHost.RunFrames(30);
		Assert.DoesNotContain("PopupClickPearlSuccess", Launcher.Screen());

		// the next check comes only after the next limit
		EngineHost.RunFrames(900);
		Assert.DoesNotContain("PopupPlayLongTime", Launcher.Screen());
	}

	// Job 61: a pearl left untapped past its idle time fails the check: it is counted as failed, the passes start again,
	// and the save tells the server to kick the player.
	[Fact]
	public void UntappedPearlFailsTheCheckAndAsksForAKick()
	{
		PlayingForAnHour();
		GameRun.TapPopup("PopupPlayLongTime/BtnContinue");
		// 31 rounds of 30 frames (930), past the pearl's idle time with no tap.
		EngineHost.RunFrames(31 * 30);
		Assert.DoesNotContain("PopupHumanConfirm", Launcher.Screen());
		Assert.Equal(1, AccountManager.AUTOTAP_CLICK_PEARL_FAIL_NUMB);
		// The failure is carried to the server by the newest SAVE's flag.
		Assert.True(GameRun.Sent(Command.SAVE).Last().GetBool("kickOnlineTooLong"));
		// A failed check adds nothing to the success count.
		Assert.Equal(0, AccountManager.AUTOTAP_CLICK_PEARL_SUCCESS_NUMB);
	}

	// Job 61: the question left unanswered past its idle time: the village is saved and the game asks for a break.
	[Fact]
	public void IgnoredPlayTimeCheckAsksForABreak()
	{
		PlayingForAnHour();
		Assert.Contains("PopupPlayLongTime", Launcher.Screen());
		// 300 rounds of 30 frames (9,000) with the question unanswered.
		EngineHost.RunFrames(300 * 30);
		// The native alert shows on the screen as title, message and button joined by bars.
		Assert.Contains("alert: Take a break! | You have been online for a long time. | Reload", Launcher.Screen());
	}

	// Jobs 59 and 107: the leaderboard of the player, in the bronze league, opens on the league of the LIST_LEAGUE reply,
	// ranked by trophies, with the season's bonus; the top clans show the tournament and the clans of LIST_CLANS; the
	// top players of LIST_PLAYERS show their rank, and the fifteen players share ten row views.
	[Fact]
	public void LeaderboardListsMyLeagueTopClansAndTopPlayers()
	{
		game.Play();

		GameRun.Tap("BtnLeaderboard");
		EngineHost.RunFrames(30);
		string screen = Launcher.Screen();
		const string Board = Popups + "PopupLeaderboard/";
		// The league is asked once when the leaderboard opens.
		Assert.Single(GameRun.Sent(Command.LIST_LEAGUE));
		Assert.Contains(Board + "MyLeague/ListPlayers/DragRoot/LeagueBoxRow/LeagueBox/Left/LblLeagueName \"Bronze League III\"", screen);
		Assert.Contains(Board + "MyLeague/ListPlayers/DragRoot/LeagueBoxRow/LeagueBox/Left/LblSeason \"Season ends in 1d 23h", screen);
		Assert.Contains(Board + "MyLeague/ListPlayers/DragRoot/LeagueBoxRow/LeagueBox/Right/Table/01_Gold/LblValue \"1,000\"", screen);
		Assert.Contains(Board + "MyLeague/ListPlayers/NextLeague/Name \"Bronze League II\"", screen);
		Assert.Contains(Board + "MyLeague/ListPlayers/DragRoot/DragContent/000/child/Child/NameTable/Name \"Saladin\"", screen);
		Assert.Contains(Board + "MyLeague/ListPlayers/DragRoot/DragContent/000/child/Child/Trophies \"700\"", screen);
		// Rows are numbered from 000, so row 003 shows rank "4.".
		Assert.Contains(Board + "MyLeague/ListPlayers/DragRoot/DragContent/003/child/Child/Index \"4.\"", screen);
		Assert.Contains(Board + "MyLeague/ListPlayers/DragRoot/DragContent/007/child/Child/NameTable/Name \"Samira\"", screen);
		Assert.Contains(Board + "MyLeague/ListPlayers/DragRoot/DragContent/000/child/Child/AttacksWon \"Attacks won : 20\"", screen);

		GameRun.TapPopup("PopupLeaderboard/Tabs/1");
		EngineHost.RunFrames(30);
		screen = Launcher.Screen();
		Assert.Single(GameRun.Sent(Command.LIST_CLANS));
		Assert.Contains(Board + "TopClansContent/DragRoot/TournamentRow/_TournamentBox/Child/Middle/Wrapper/TimeLabel \"Tournament ends in 3d\"", screen);
		// The tournament price shows without a thousands separator, unlike the trophies.
		Assert.Contains(Board + "TopClansContent/DragRoot/TournamentRow/_TournamentBox/Child/Right/Row1/PriceLabel \"1000\"", screen);
		Assert.Contains(Board + "TopClansContent/DragRoot/DragContent/000/child/ClanName \"Night Owls\"", screen);
		Assert.Contains(Board + "TopClansContent/DragRoot/DragContent/000/child/RankIcon [Leaderboard_Standing_Gold]", screen);
		Assert.Contains(Board + "TopClansContent/DragRoot/DragContent/001/child/Trophies \"50,500\"", screen);
		Assert.DoesNotContain("PopupLeaderboard/MyLeague", screen);

		GameRun.TapPopup("PopupLeaderboard/Tabs/2");
		EngineHost.RunFrames(30);
		screen = Launcher.Screen();
		const string Top = Board + "TopPlayersContent/DragContent/";
		Assert.Equal("", GameRun.Sent(Command.LIST_PLAYERS).Single().GetUtfString("locale"));
		Assert.Contains(Top + "000/child/Child/NameTable/Name \"Saladin\"", screen);
		Assert.Contains(Top + "000/child/Child/RankIcon [Leaderboard_Standing_Gold]", screen);
		Assert.Contains(Top + "002/child/Child/RankStatus/Change/Icon [Leaderboard_Standing_RankDown]", screen);
		Assert.Contains(Top + "009/child/Child/NameTable/Name \"Amira\"", screen);
		// Only ten of the fifteen rows hold a row view; the rows beyond them show no child until
		// they come into view.
		Assert.DoesNotContain(Top + "010/child", screen);
		Assert.Equal(15, GameObject.Find(Board + "TopPlayersContent/DragContent").transform.childCount);
		Assert.Equal(10, GameObject.Find(Board + "TopPlayersContent/DragContent").GetComponentsInChildren<ViewClanRowScript>().Length);
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 107: dragging the top players' list up brings its last rows into view; they take the ten row views from the
	// rows that left it, filled with their players.
	[Fact]
	public void DraggedListReusesTheRowViewsOfRowsOutOfSight()
	{
		game.Play();
		GameRun.Tap("BtnLeaderboard");
		EngineHost.RunFrames(30);
		GameRun.TapPopup("PopupLeaderboard/Tabs/2");
		EngineHost.RunFrames(30);
		const string Top = Popups + "PopupLeaderboard/TopPlayersContent/DragContent/";

		// Drag is true only when the drag started on the row; 1,200 up over 10 frames moves the
		// list to its end.
		Assert.True(UICamera.Drag(GameObject.Find(Top + "000/child"), new Vector2(0f, 1200f), 10));
		EngineHost.RunFrames(5);
		string screen = Launcher.Screen();
		Assert.Contains(Top + "014/child/Child/NameTable/Name \"Faris\"", screen);
		Assert.Contains(Top + "010/child/Child/NameTable/Name \"Khalid\"", screen);
		Assert.Contains(Top + "009/child/Child/NameTable/Name \"Amira\"", screen);
		// The first rows have left the view and given up their row views.
		Assert.DoesNotContain(Top + "000/child", screen);
		// Still ten row views after the drag.
		Assert.Equal(10, GameObject.Find(Top.TrimEnd('/')).GetComponentsInChildren<ViewClanRowScript>().Length);
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 59: a player of the league's list opens their profile inside the leaderboard, and Back returns to the list.
	[Fact]
	public void LeagueRowOpensThePlayersProfile()
	{
		game.Play();
		GameRun.Tap("BtnLeaderboard");
		EngineHost.RunFrames(30);

		GameRun.TapPopup("PopupLeaderboard/MyLeague/ListPlayers/DragRoot/DragContent/000/child");
		EngineHost.RunFrames(5);
		// A tap on the row opens the tip box with the player's name, not the profile.
		Assert.Contains(Popups + "PopupLeaderboard/MyLeague/ListPlayers/TipBox/Content/Label \"Saladin\"", Launcher.Screen());
		GameRun.TapPopup("PopupLeaderboard/MyLeague/ListPlayers/TipBox/Content/Table/00_BtnViewProfile");
		EngineHost.RunFrames(30);
		string screen = Launcher.Screen();
		// The profile asked for is the row's player, but the shown name is the GET_USER_PROFILE
		// reply's, so it need not match the row.
		Assert.Equal("other-1", GameRun.Sent(Command.GET_USER_PROFILE).Single().GetUtfString("profileId"));
		Assert.Contains(Popups + "PopupLeaderboard/PopupViewProfile/Content/Summary/Username \"Raider\"", screen);
		Assert.DoesNotContain("PopupLeaderboard/MyLeague", screen);

		GameRun.TapPopup("PopupLeaderboard/BtnBack");
		EngineHost.RunFrames(10);
		screen = Launcher.Screen();
		// Back removes the profile and shows the list again.
		Assert.DoesNotContain("PopupLeaderboard/PopupViewProfile/Content", screen);
		Assert.Contains("PopupLeaderboard/MyLeague/ListPlayers/DragRoot/DragContent/000/child/Child/NameTable/Name \"Saladin\"", screen);
	}

	// Job 58's news and job 48's More tab: Settings' News tab asks the server for the news (GET_NEWS) and lists them;
	// the More tab's Help opens the help topics.
	[Fact]
	public void SettingsNewsTabListsTheNewsAndMoreTabOpensHelp()
	{
		game.Play();
		GameRun.Tap("BtnSetting");
		EngineHost.RunFrames(20);
		GameRun.TapPopup("PopupSettings/Tabs/0");
		EngineHost.RunFrames(20);
		string screen = Launcher.Screen();
		Assert.Single(GameRun.Sent(Command.GET_NEWS));
		Assert.Contains(Popups + "PopupSettings/ContentNews/Table/000/Title \"New season\"", screen);
		Assert.Contains(Popups + "PopupSettings/ContentNews/Table/001/Content \"Clans can now invite players from the leaderboard.\"", screen);
		Assert.DoesNotContain("PopupSettings/ContentSetting/", screen);

		GameRun.TapPopup("PopupSettings/Tabs/2");
		// Tapped in the same frame as the tab, so the More tab's Help button must exist as soon as
		// the tab is tapped.
		GameRun.TapPopup("PopupSettings/ContentMore/BtnHelp");
		EngineHost.RunFrames(20);
		Assert.Contains("PopupHelp", Launcher.Screen());
		Assert.Empty(EngineHost.Exceptions);
	}

	// Jobs 48 and 49: Settings' About shows the game's version, and its Back returns to the help; Link Device on a
	// device not signed in to Google Play asks to sign in first, and signing in from it (which stays signed out here)
	// closes it without asking the server for a code.
	[Fact]
	public void SettingsOpenAboutAndLinkDevice()
	{
		game.Play();
		GameRun.Tap("BtnSetting");
		EngineHost.RunFrames(20);
		GameRun.TapPopup("PopupSettings/ContentSetting/BtnAbout");
		EngineHost.RunFrames(20);
		string screen = Launcher.Screen();
		Assert.Contains(Popups + "PopupAbout/Version \"" + ServerConfig.Instance.GetVersion() + " (" + ServerConfig.Instance.GetBuildNumber() + ")\"", screen);
		Assert.Contains(Popups + "PopupAbout/Content \"Made by the game's team. Thanks for playing!\"", screen);
		GameRun.TapPopup("PopupAbout/BtnBack");
		EngineHost.RunFrames(20);
		screen = Launcher.Screen();
		Assert.DoesNotContain("PopupAbout/Version", screen);
		Assert.Contains("PopupHelp", screen);

		// The first button named BtnClose on the screen is tapped.
		GameRun.Tap("BtnClose");
		EngineHost.RunFrames(20);
		GameRun.Tap("BtnSetting");
		EngineHost.RunFrames(20);
		GameRun.TapPopup("PopupSettings/ContentSetting/Account/BtnLinkDevice");
		EngineHost.RunFrames(20);
		screen = Launcher.Screen();
		Assert.Contains(Popups + "PopupLinkDevice/NotLoggedIn/Title \"Not signed in to your Google Play account\"", screen);
		Assert.DoesNotContain("PopupLinkDevice/MainPanel", screen);
		// Signing in stays signed out here; the popup closes anyway.
		GameRun.TapPopup("PopupLinkDevice/NotLoggedIn/BtnLogIn");
		EngineHost.RunFrames(20);
		Assert.DoesNotContain("PopupLinkDevice/", Launcher.Screen());
		Assert.False(MyGooglePlay.IsConnectedToGooglePlay());
		// No link code is asked without a sign-in.
		Assert.Empty(GameRun.Sent(Command.GET_LINK_CODE));
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 62: an error reply to a request: a campaign level's save refused by the server opens the game's error popup
	// over the village, and its close button closes it.
	[Fact]
	public void ErrorReplyOpensTheErrorPopup()
	{
		BattleTests.Army(game);
		BattleTests.OpenAttack(game);
		BattleTests.Tap(BattleTests.Map + "Level_1/CampaignNode");
		EngineHost.RunFrames(40);
		// Reply files are named by service and command id. Editing the save's reply only now lets
		// any earlier save succeed, so only the level's save is refused.
		JsonNode refused = game.Reply("user_service." + (int)Command.SAVE + ".json");
		refused["errorCode"] = 5;
		game.Reply("user_service." + (int)Command.SAVE + ".json", refused);

		BattleTests.Tap(BattleTests.Map + "Level_1/CampaignNode/Unlocked/Selected/Button");
		EngineHost.RunFrames(60);
		string screen = Launcher.Screen();
		// The refusal leaves the player on the village screen, not in the battle.
		Assert.True(Director.Instance.IsGameScreen());
		Assert.Contains(Popups + "PopupError/Content \"Something went wrong. Please try again.\"", screen);
		GameRun.TapPopup("PopupError/BtnClose");
		EngineHost.RunFrames(30);
		Assert.DoesNotContain("PopupError/Content", Launcher.Screen());
	}
}
