using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Boomlagoon.JSON;
using Sfs2X;
using Sfs2X.Requests;
using Sfs2X.Entities.Data;
using UnityEngine;
using Xunit;

// Area 6, clans and chat (jobs 79-88), played from the started village: the clan castle, the clan popup and the chat.
public class ClanTests : IDisposable
{
	/// <summary>
	/// The player's id is written to the device data before each start.
	/// </summary>
	const string Me = "u-me";
	const string UI = "MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/";
	const string Castle = "MiscObjects/Director/Container/GameScreen/ObjectManager/ClanCastle/";
	readonly GameRun game = new GameRun();

	public void Dispose()
	{
		game.Dispose();
	}

	// A returning player's device (its id kept from an earlier start) and a village with a rebuilt clan castle; in a clan,
	// the server's LOAD and GET_CLAN answers name it. The village is started as the player starts it.
	string Village(string clanId = "c-77", int role = ClanRole.OWNER, bool camp = false)
	{
		// Writing the user id before Play makes the game start as a returning device.
		File.WriteAllText(Path.Combine(game.data, "PlayerPrefs.txt"), "s\tuserId\t" + Me + "\n");
		JsonNode load = game.Reply("user_service.80.json");
		load["clanId"] = clanId;
		load["clanRole"] = role;
		JsonObject objects = load["gameState"]["Objects"].AsObject();
		// The castle is added at the next free tile number, and the count is raised after it.
		objects["tile" + objects["nTiles"]] = JsonNode.Parse("{\"ty\":28,\"uId\":\"cc-1\",\"ti\":[34,34,3,1,false,\"null\"]}");
		objects["nTiles"] = (int)objects["nTiles"] + 1;
		if (camp)
		{
			// The extra tile is added only on request; the donation test asks for it.
			objects["tile" + objects["nTiles"]] = JsonNode.Parse("{\"ty\":24,\"uId\":\"ac-1\",\"ti\":[30,30,2,1,false,\"null\"]}");
			objects["nTiles"] = (int)objects["nTiles"] + 1;
		}
		game.Reply("user_service.80.json", load);
		// GET_CLAN names the same clan as LOAD. An empty clanId stands for a player with no clan.
		JsonNode getClan = game.Reply("user_service.39.json");
		getClan["clanId"] = clanId;
		game.Reply("user_service.39.json", getClan);
		string screen = game.Play();
		EngineHost.RunFrames(120);
		// On failure, every exception is listed in the message.
		Assert.True(EngineHost.Exceptions.Count == 0, string.Join("\n", EngineHost.Exceptions));
		return Launcher.Screen();
	}

	// Job 79: a player who is in a clan starts into the village with the clan's name and flag over the castle, and the
	// chat shows the clan.
	[Fact]
	public void PlayerInAClanSeesTheClanOverTheCastle()
	{
		string screen = Village();
		Assert.Contains(Castle + "ClanCastle/ClanName/UILabel \"Desert Hawks\"", screen);
		Assert.Contains(Castle + "TribeFlagLanrerix/lvl1/Sprite", screen);
		Assert.Contains(UI + "PanelChat/LeftCenter/Container/ClanChat/ClanInfoTable/02_Name \"Desert Hawks\"", screen);
		Assert.DoesNotContain("Loading clan info", screen);
	}

	// A fresh engine, the player signed in as Me in clan c-77, and the server's clock set as a reply sets it.
	const string Popup = UI + "PanelPopup/Popup/UIPopup/PopupClan/";
	const string Chat = UI + "PanelChat/LeftCenter/Container/";
	const string Confirm = UI + "PanelPopup/Popup/UIPopup/PopupConfirm/Camera/";

	// The player taps the clan's name on the chat, which opens the clan popup on the player's clan (as the castle's Clan
	// button does).
	string OpenMyClan()
	{
		// Each test taps BtnCancel after Village, before it touches the village.
		GameRun.Tap("BtnCancel");
		EngineHost.RunFrames(30);
		GameRun.Tap("03_BtnClanInfo");
		EngineHost.RunFrames(30);
		return Launcher.Screen();
	}

	// The player types a line into the chat's box and sends it.
	static void Say(string text)
	{
		UICamera.Type(GameObject.Find("02_InputChat"), text);
		GameRun.Tap("01_SendBtn");
		EngineHost.RunFrames(40);
	}

	/// <summary>
	/// This takes the command as an int, so callers cast Command.
	/// </summary>
	static ISFSObject Sent(int command)
	{
		return SmartFox.SentRequests.OfType<ExtensionRequest>().Select(r => r.Params).LastOrDefault(p => p.GetInt("commandId") == command);
	}

	// Job 79: the castle's Clan button opens the clan popup on the player's clan, with the tabs a member has: My Clan
	// (chosen) and Search Clans.
	[Fact]
	public void ClanButtonOpensThePopupOnMyClan()
	{
		Village();
		GameRun.Tap("BtnCancel");
		EngineHost.RunFrames(30);
		CastleButton("CLAN");
		string screen = Launcher.Screen();
		Assert.Contains(Popup + "Tabs/0_Tab_CLAN_CASTLE_MY_CLAN/Label \"My Clan\"", screen);
		Assert.Contains(Popup + "Tabs/0_Tab_CLAN_CASTLE_MY_CLAN/Background [Global_Window_TabActive]", screen);
		Assert.Contains(Popup + "Tabs/1_Tab_CLAN_CASTLE_SEARCH_CLAN/Label \"Search Clans\"", screen);
		Assert.DoesNotContain("_Tab_CLAN_CASTLE_JOIN_CLAN", screen);
		Assert.Contains(Popup + "MyClan/DragContent/00_0TitleBox/Child/TextAlignLeft/ClanName \"Desert Hawks\"", screen);
		// 4/50 matches the four members listed in the next test.
		Assert.Contains(Popup + "MyClan/DragContent/00_0TitleBox/Child/TextAlignRight/LblMembers \"4/50\"", screen);
		Assert.Equal("c-77", Sent((int)Command.LOAD_CLAN).GetUtfString("clanId"));
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 83: my clan lists the members with their ranks; a tap on a member shows what the leader may do to that rank,
	// a tap on the player's own row shows nothing.
	[Fact]
	public void MyClanListsMembersAndTheLeadersActions()
	{
		Village();
		string screen = OpenMyClan();
		// These arrays are in row order: the row index matches the array index.
		string[] names = { "Chief", "Faris", "Lina", "Omar" };
		string[] ranks = { "Leader", "Elder", "Co-leader", "Member" };
		for (int i = 0; i < 4; i++)
		{
			Assert.Contains(Popup + "MyClan/DragContent/0" + i + "_ViewClanRow/Child/NameTable/Name \"" + names[i] + "\"", screen);
			Assert.Contains(Popup + "MyClan/DragContent/0" + i + "_ViewClanRow/Child/NameTable/Role \"" + ranks[i] + "\"", screen);
		}
		Transform table = UIClan.Instance.transform.Find("MyClan/TipBox/Content/Table");
		Func<string[]> shown = () => table.Cast<Transform>().Where(b => b.gameObject.activeSelf).Select(b => b.name).ToArray();

		GameRun.Tap("03_ViewClanRow");
		Assert.Contains(Popup + "MyClan/TipBox/Content/Label \"Omar\"", Launcher.Screen());
		// Each button list is in table order and depends on the tapped member's rank.
		Assert.Equal(new[] { "00_BtnViewProfile", "01_BtnVisit", "04_BtnPromoteElder", "07_BtnKickOut" }, shown());
		GameRun.Tap("01_ViewClanRow");
		Assert.Equal(new[] { "00_BtnViewProfile", "01_BtnVisit", "03_BtnPromoteCoLeader", "05_BtnDemote", "07_BtnKickOut" }, shown());
		GameRun.Tap("02_ViewClanRow");
		Assert.Equal(new[] { "00_BtnViewProfile", "01_BtnVisit", "02_BtnPromoteLeader", "06_BtnDemoteElder", "07_BtnKickOut" }, shown());
		GameRun.Tap("00_ViewClanRow");
		// table.parent.parent is the TipBox; tapping the player's own row leaves it hidden.
		Assert.False(table.parent.parent.gameObject.activeSelf);
		Assert.Empty(EngineHost.Exceptions);
	}

	// Jobs 81 and 82: a search by name lists the matching clans; a tap on one shows its members and no Leave or Edit for a
	// clan not the player's; a search with no match says so.
	[Fact]
	public void SearchByNameShowsMatchesAndTheirMembers()
	{
		Village();
		OpenMyClan();
		GameRun.Tap("1_Tab_CLAN_CASTLE_SEARCH_CLAN");
		EngineHost.RunFrames(5);
		UICamera.Type(GameObject.Find("TxtSearchBox"), "Sand");
		GameRun.Tap("BtnSearch");
		EngineHost.RunFrames(30);
		string screen = Launcher.Screen();
		Assert.Equal("Sand", Sent((int)Command.SEARCH_CLAN).GetUtfString("searchInput"));
		Assert.Contains(Popup + "SearchClanContent/SearchBox/LblSearchBox \"Clans found for \"Sand\"\"", screen);
		Assert.Contains(Popup + "SearchClanContent/DragContent/0/ClanName \"Sand Storm\"", screen);
		Assert.Contains(Popup + "SearchClanContent/DragContent/0/Members \"8/50\"", screen);
		Assert.Contains(Popup + "SearchClanContent/DragContent/0/Trophies \"950\"", screen);

		// The LOAD_CLAN reply is switched to the other clan before the tap. Its only member, at
		// role 0, shows as Leader.
		JsonNode clan = game.Reply("clan_service.23.json");
		clan["clan"]["clanId"] = "c-11";
		clan["clan"]["name"] = "Sand Storm";
		clan["clan"]["users"] = JsonNode.Parse("[{\"userId\":\"u-8\",\"name\":\"Hala\",\"level\":20,\"trophies\":950,\"clanRole\":0,\"clanTroopsDonated\":5,\"clanTroopsReceived\":9,\"rankChanged\":0,\"leagueLevel\":3}]");
		game.Reply("clan_service.23.json", clan);
		GameRun.Tap("0");
		EngineHost.RunFrames(30);
		screen = Launcher.Screen();
		Assert.Equal("c-11", Sent((int)Command.LOAD_CLAN).GetUtfString("clanId"));
		Assert.Contains(Popup + "ViewClanContent/DragContent/00_0TitleBox/Child/TextAlignLeft/ClanName \"Sand Storm\"", screen);
		Assert.Contains(Popup + "ViewClanContent/DragContent/00_ViewClanRow/Child/NameTable/Name \"Hala\"", screen);
		Assert.Contains(Popup + "ViewClanContent/DragContent/00_ViewClanRow/Child/NameTable/Role \"Leader\"", screen);
		Transform title = UIClan.Instance.transform.Find("ViewClanContent/DragContent/00_0TitleBox/Child");
		Assert.False(title.Find("BtnLeave").gameObject.activeSelf);
		Assert.False(title.Find("BtnEdit").gameObject.activeSelf);

		JsonNode none = game.Reply("clan_service.28.json");
		none["clans"] = "[]";
		game.Reply("clan_service.28.json", none);
		GameRun.Tap("BtnBack");
		EngineHost.RunFrames(5);
		UICamera.Type(GameObject.Find("TxtSearchBox"), "Nobody");
		GameRun.Tap("BtnSearch");
		EngineHost.RunFrames(30);
		Assert.True(UIClan.Instance.transform.Find("SearchClanContent/SearchBox/LblError").gameObject.activeInHierarchy);
		// The new search leaves no result rows from the earlier one.
		Assert.Empty(UIClan.Instance.transform.Find("SearchClanContent/DragContent").Cast<Transform>());
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 80: the leader edits the clan from its title: the form holds the clan, an emptied name is refused, a new name is
	// sent with EDIT_CLAN and shows on the chat.
	[Fact]
	public void LeaderEditsTheClan()
	{
		Village();
		OpenMyClan();
		GameRun.Tap("BtnEdit");
		EngineHost.RunFrames(10);
		UIInput name = GameObject.Find("InputName").GetComponent<UIInput>();
		Assert.Equal("Desert Hawks", name.value);
		Assert.Contains(Popup + "ClanContent/BtnPolicy/Label \"Anyone can join\"", Launcher.Screen());

		// Two spaces count as an empty name.
		UICamera.Type(name.gameObject, "  ");
		GameRun.Tap("BtnConfirm");
		EngineHost.RunFrames(5);
		Assert.Contains("FlyText(Clone)/UILabel \"Enter a name for your clan!\"", Launcher.Screen());
		Assert.Null(Sent((int)Command.EDIT_CLAN));

		UICamera.Type(name.gameObject, "desert falcons");
		// Together, these two taps give the closed policy and the 100 trophies sent below.
		GameRun.Tap("BtnPolicy");
		GameRun.Tap("BtnMore");
		GameRun.Tap("BtnConfirm");
		EngineHost.RunFrames(30);
		ISFSObject edit = Sent((int)Command.EDIT_CLAN);
		Assert.Equal(("c-77", "desert falcons", ClanPolicy.CLOSED, 100), (edit.GetUtfString("clanId"), edit.GetUtfString("name"), edit.GetInt("joinPolicy"), edit.GetInt("requiredTrophies")));
		Assert.Contains(Chat + "ClanChat/ClanInfoTable/02_Name \"desert falcons\"", Launcher.Screen());
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 85: from the chat button the panel slides open on the clan's chat, with the clan's earlier messages; two lines
	// sent show under "You"; on the Global tab two more lines show there, with the player's clan. The lines go out as
	// public messages to the clan's room and the free room that the clan login put the player into, and the copies that
	// come back from the rooms show no second time.
	[Fact]
	public void ClanAndGlobalChatShowWhatIsSent()
	{
		Village();
		GameRun.Tap("BtnCancel");
		EngineHost.RunFrames(30);
		Transform panel = UIClanChat.Instance.transform.Find("Container");
		float closed = panel.localPosition.x;
		GameRun.Tap("BtnOpenChat");
		EngineHost.RunFrames(30);
		// Opening slides the panel 408 units left.
		Assert.Equal(closed - 408f, panel.localPosition.x, 1);
		Assert.Equal("c-77", Sent((int)Command.LOAD_CLAN_MESSAGES).GetUtfString("clanId"));
		Say("hello hawks");
		Say("need archers");
		string[] tribe = Lines(Launcher.Screen(), "Panel/ChatTable/");
		Assert.Equal(new[] { "Faris: Welcome to the Hawks!", "You: hello hawks", "You: need archers" }, tribe);

		GameRun.Tap("BtnGlobalChat");
		EngineHost.RunFrames(10);
		Say("hi all");
		Say("anyone from oman?");
		string screen = Launcher.Screen();
		Assert.Equal(new[] { "You: hi all", "You: anyone from oman?" }, Lines(screen, "GlobalPanel/ChatTable/"));
		Assert.Contains(Chat + "GlobalPanel/ChatTable/000/child/Normal/ClanName \"Desert Hawks\"", screen);
		Assert.Contains(Chat + "ClanChat/BtnGlobalChat/Background [Global_Window_TabActive]", screen);
		// Each text goes out with "eom" appended, which is stripped here. Exactly four messages
		// show that each line was sent once.
		Assert.Equal(new[] { "clan clanc-77 hello hawks", "clan clanc-77 need archers", "freeclan freeclan1 hi all", "freeclan freeclan1 anyone from oman?" },
			SmartFox.SentRequests.OfType<PublicMessageRequest>().Select(m => m.Room.GroupId + " " + m.Room.Name + " " + JSONObject.Parse(m.Message).GetString("text").Replace("eom", "")));
		Assert.Empty(EngineHost.Exceptions);
	}

	// The chat lines a list shows, oldest first, as "sender: text".
	static string[] Lines(string screen, string list)
	{
		// Rows are grouped by the first path segment under the list, such as "000".
		var rows = screen.Split('\n').Where(l => l.StartsWith(Chat + list)).Select(l => l.Substring((Chat + list).Length))
			.GroupBy(l => l.Substring(0, l.IndexOf('/')));
		// The keys are zero-padded and row 000 is the newest. Sorting descending (002, 001, 000)
		// puts the oldest first; this holds only while keys have the same length.
		return rows.OrderByDescending(g => g.Key)
			.Select(g => Text(g, "Username") + ": " + Text(g, "Message")).ToArray();
	}

	static string Text(IGrouping<string, string> row, string label)
	{
		// This takes the text between the first quote and the line's last character. For example,
		// `.../Normal/Message "hi all"` gives hi all.
		string line = row.First(l => l.Contains("/Normal/" + label + " "));
		line = line.Substring(line.IndexOf('"') + 1);
		return line.Substring(0, line.Length - 1);
	}

	// Job 86: a bad word that the server's list names is masked in a global line before it goes out.
	[Fact]
	public void GlobalChatMasksFilteredWords()
	{
		// The filter words are separated by CRLF; "heck" goes out as "****".
		game.Compressed("resources.txt", "{\"errorCode\": 0, \"resources\": {\"EnglishFilterWords\": \"darn\\r\\nheck\\r\\n\"}}");
		Village();
		GameRun.Tap("BtnCancel");
		GameRun.Tap("BtnOpenChat");
		EngineHost.RunFrames(30);
		GameRun.Tap("BtnGlobalChat");
		EngineHost.RunFrames(10);
		Say("what the heck");
		Assert.Equal(new[] { "You: what the ****" }, Lines(Launcher.Screen(), "GlobalPanel/ChatTable/"));
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 83: the leader promotes a member to elder and demotes an elder, each after the game's question; the server is
	// asked to change each rank.
	[Fact]
	public void LeaderPromotesAndDemotes()
	{
		Village();
		OpenMyClan();
		GameRun.Tap("03_ViewClanRow");
		GameRun.Tap("04_BtnPromoteElder");
		EngineHost.RunFrames(30);
		Assert.Contains(Confirm + "Normal/Text \"Promote Omar to elder?\"", Launcher.Screen());
		UICamera.Click(GameObject.Find(Confirm + "BtnConfirm"));
		EngineHost.RunFrames(30);
		ISFSObject change = Sent((int)Command.CHANGE_CLAN_ROLE);
		// Omar, on row 03, is u-3.
		Assert.Equal(("c-77", "u-3", ClanRole.ELDER), (change.GetUtfString("clanId"), change.GetUtfString("memberId"), change.GetInt("newRole")));

		// The reply to the next change is set before the tap, and the clan is reopened so the rows
		// show the changes.
		JsonNode reply = game.Reply("clan_service.29.json");
		reply["memberId"] = "u-1";
		reply["memberNewRole"] = ClanRole.MEMBER;
		game.Reply("clan_service.29.json", reply);
		OpenMyClan();
		GameRun.Tap("01_ViewClanRow");
		GameRun.Tap("05_BtnDemote");
		EngineHost.RunFrames(30);
		Assert.Contains(Confirm + "Normal/Text", Launcher.Screen());
		UICamera.Click(GameObject.Find(Confirm + "BtnConfirm"));
		EngineHost.RunFrames(30);
		change = Sent((int)Command.CHANGE_CLAN_ROLE);
		Assert.Equal(("u-1", ClanRole.MEMBER), (change.GetUtfString("memberId"), change.GetInt("newRole")));
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 83: the leader kicks a member out after the game's question; a refused kick leaves the question open and
	// Confirm sends again; the server's answer closes the question and the clan, opened again, lists the member no more.
	[Fact]
	public void LeaderKicksAMemberOut()
	{
		JsonNode kick = game.Reply("clan_service.30.json");
		// An errorCode other than 0 makes the first kick be refused.
		kick["errorCode"] = 5;
		game.Reply("clan_service.30.json", kick);
		Village();
		OpenMyClan();
		GameRun.Tap("03_ViewClanRow");
		GameRun.Tap("07_BtnKickOut");
		EngineHost.RunFrames(30);
		Assert.Contains(Confirm + "ClanMsg/ClanName \"Kick Omar out of the clan?\"", Launcher.Screen());
		UICamera.Click(GameObject.Find(Confirm + "BtnConfirm"));
		EngineHost.RunFrames(30);
		Assert.Contains(Confirm + "ClanMsg/ClanName \"Kick Omar out of the clan?\"", Launcher.Screen());
		kick["errorCode"] = 0;
		game.Reply("clan_service.30.json", kick);
		JsonNode clan = game.Reply("clan_service.23.json");
		// Index 3 is Omar, so the reopened clan lacks him.
		clan["clan"]["users"].AsArray().RemoveAt(3);
		game.Reply("clan_service.23.json", clan);
		UICamera.Click(GameObject.Find(Confirm + "BtnConfirm"));
		EngineHost.RunFrames(30);
		Assert.Equal(("c-77", "u-3"), (Sent((int)Command.KICK_OUT_CLAN_MEMBER).GetUtfString("clanId"), Sent((int)Command.KICK_OUT_CLAN_MEMBER).GetUtfString("memberId")));
		// Two sends were made: the refused kick and the retry.
		Assert.Equal(2, GameRun.Sent(Command.KICK_OUT_CLAN_MEMBER).Length);
		Assert.DoesNotContain("PopupConfirm", Launcher.Screen());

		string screen = OpenMyClan();
		// Lina stays at row 02 once Omar, after her, is gone.
		Assert.Contains(Popup + "MyClan/DragContent/02_ViewClanRow/Child/NameTable/Name \"Lina\"", screen);
		Assert.DoesNotContain("Omar", screen);
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 88: a clan mate's request for troops shows in the clan chat with its room; Donate opens the player's troops, a
	// tap on one sends it (DONATE_CLAN_TROOPS), and the troop leaves the player's army; once that is answered, a second
	// tap in the same box sends a second troop.
	[Fact]
	public void RequestIsFilledByADonation()
	{
		JsonNode load = game.Reply("user_service.80.json");
		// The player has five troops of type 0 and three of type 1.
		load["gameState"]["Units"] = JsonNode.Parse("{\"units\": [5, 3, 0, 0, 0], \"levels\": [1, 1, 1, 1, 1]}");
		game.Reply("user_service.80.json", load);
		JsonNode messages = game.Reply("clan_service.34.json");
		// The request holds 0 of a capacity of 10, hence "0/10".
		messages["messages"] = "[{\"type\":3,\"clanGroupId\":\"clan\",\"userId\":\"u-1\",\"username\":\"Faris\",\"clanRole\":1,\"cL\":6,\"text\":\"Need archerseom\",\"serverTime\":\"2026/01/01 11:55:00\",\"clanSpace\":0,\"clanCapacity\":10,\"donators\":[],\"createdAt\":1767268500000}]";
		game.Reply("clan_service.34.json", messages);
		Village(camp: true);
		GameRun.Tap("BtnCancel");
		GameRun.Tap("BtnOpenChat");
		EngineHost.RunFrames(30);
		Assert.Contains(Chat + "Panel/ChatTable/000/child/RequestTroopPanel/BottomWidgets/UnitCountLabel \"0/10\"", Launcher.Screen());

		GameRun.Tap("BtnDonate");
		EngineHost.RunFrames(30);
		string donate = UI + "PanelPopup/Popup/UIPopup/PopupDonateTroops/";
		// "5 left" is the five type-0 troops.
		Assert.Contains(donate + "Table/0/DonateUnit/NumberLeft \"5 left\"", Launcher.Screen());
		GameRun.Tap("0");
		EngineHost.RunFrames(30);
		ISFSObject sent = Sent((int)Command.DONATE_CLAN_TROOPS);
		Assert.Equal(("u-1", 0, 1), (sent.GetUtfString("memberId"), sent.GetInt("unitType"), sent.GetInt("unitLevel")));
		string screen = Launcher.Screen();
		Assert.Contains("FlyText(Clone)/UILabel \"Troop sent!\"", screen);
		Assert.Contains(donate + "Table/0/DonateUnit/NumberLeft \"4 left\"", screen);
		Assert.Contains(donate + "DonateNum \"1/5\"", screen);
		// One donation takes the army from 5 to 4; the second takes it to 3.
		Assert.Equal(4, UnitTrainingManager.GetUnit(0));

		GameRun.Tap("0");
		EngineHost.RunFrames(30);
		Assert.Equal(2, GameRun.Sent(Command.DONATE_CLAN_TROOPS).Length);
		Assert.Contains(donate + "DonateNum \"2/5\"", Launcher.Screen());
		Assert.Equal(3, UnitTrainingManager.GetUnit(0));
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 84: a closed clan's join request shows in the leader's clan chat with Accept and Reject; Accept sends
	// ACCEPT_JOIN_CLAN_REQUEST for that player and the row then names who accepted.
	[Fact]
	public void LeaderAcceptsAJoinRequestFromTheChat()
	{
		JsonNode messages = game.Reply("clan_service.34.json");
		messages["messages"] = "[{\"type\":2,\"clanGroupId\":\"clan\",\"userId\":\"u-9\",\"username\":\"Nadia\",\"clanId\":\"c-77\",\"cL\":2,\"status\":0,\"text\":\"let me ineom\",\"serverTime\":\"2026/01/01 11:55:00\"}]";
		game.Reply("clan_service.34.json", messages);
		Village();
		GameRun.Tap("BtnCancel");
		GameRun.Tap("BtnOpenChat");
		EngineHost.RunFrames(30);
		string row = Chat + "Panel/ChatTable/000/child/AskToJoinClanPanel/BottomWidgets/";
		Assert.Contains(row + "Label \"wants to join the clan\"", Launcher.Screen());

		GameRun.Tap("BtnAccept");
		EngineHost.RunFrames(30);
		ISFSObject sent = Sent((int)Command.ACCEPT_JOIN_CLAN_REQUEST);
		// cL is sent as the request message carried it.
		Assert.Equal(("c-77", "u-9", 2), (sent.GetUtfString("clanId"), sent.GetUtfString("memberId"), sent.GetInt("cL")));
		string screen = Launcher.Screen();
		Assert.Contains(row + "Label \"Accepted by Chief\"", screen);
		Assert.DoesNotContain(row + "Buttons/BtnAccept", screen);
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 84: the leader invites a top player who has no clan from the leaderboard's tip box: INVITE_JOIN_CLAN names the
	// player and the clan, and the game says the invitation is sent.
	[Fact]
	public void LeaderInvitesATopPlayer()
	{
		Village();
		GameRun.Tap("BtnCancel");
		EngineHost.RunFrames(30);
		GameRun.Tap("BtnLeaderboard");
		EngineHost.RunFrames(30);
		const string Board = UI + "PanelPopup/Popup/UIPopup/PopupLeaderboard/";
		UICamera.Click(GameObject.Find(Board + "Tabs/2"));
		EngineHost.RunFrames(30);
		UICamera.Click(GameObject.Find(Board + "TopPlayersContent/DragContent/001/child"));
		EngineHost.RunFrames(5);
		UICamera.Click(GameObject.Find(Board + "TopPlayersContent/TipBox/Table/03_BtnInvite"));
		EngineHost.RunFrames(30);
		ISFSObject sent = Sent((int)Command.INVITE_JOIN_CLAN);
		Assert.Equal(("c-77", "top-2"), (sent.GetUtfString("clanId"), sent.GetUtfString("friendId")));
		Assert.Contains("FlyText(Clone)/UILabel \"Invitation sent!\"", Launcher.Screen());
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 86: another player's global line arrives; a tap on it offers Mute, which hides the player's lines and says so.
	[Fact]
	public void MutedPlayerIsHidden()
	{
		Village();
		GameRun.Tap("BtnCancel");
		GameRun.Tap("BtnOpenChat");
		EngineHost.RunFrames(30);
		GameRun.Tap("BtnGlobalChat");
		EngineHost.RunFrames(10);
		Say("hello");
		// Push returns true once the canned chat line is delivered.
		Assert.True(SmartFox.Push("push.chat.json"));
		EngineHost.RunFrames(10);
		Assert.Equal(new[] { "You: hello", "Trader: cheap gems, ask me" }, Lines(Launcher.Screen(), "GlobalPanel/ChatTable/"));

		UICamera.Click(GameObject.Find(Chat + "GlobalPanel/ChatTable/000/child"));
		EngineHost.RunFrames(5);
		Assert.Contains(Chat + "Tipbox/Content/Label \"Trader\"", Launcher.Screen());
		GameRun.Tap("03_BtnMute");
		EngineHost.RunFrames(10);
		string screen = Launcher.Screen();
		Assert.Contains("FlyText(Clone)/UILabel \"Player muted\"", screen);
		Assert.Equal(new[] { "You: hello" }, Lines(screen, "GlobalPanel/ChatTable/"));
		// The same line pushed again after the mute stays hidden.
		Assert.True(SmartFox.Push("push.chat.json"));
		EngineHost.RunFrames(10);
		Assert.Equal(new[] { "You: hello" }, Lines(Launcher.Screen(), "GlobalPanel/ChatTable/"));
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 84: a player with no clan sees another player's global line, views that player's clan from it and joins it (an
	// open clan): JOIN_CLAN goes out, the game says the player is in the clan and the chat shows it; put into the clan's
	// room, the game logs in to the clan (LOGIN_CLAN), whose name goes over the castle.
	[Fact]
	public void PlayerJoinsAnOpenClanFromTheChat()
	{
		// The empty clan id gives a player with no clan.
		Village("");
		GameRun.Tap("BtnCancel");
		GameRun.Tap("BtnOpenChat");
		EngineHost.RunFrames(30);
		GameRun.Tap("BtnGlobalChat");
		EngineHost.RunFrames(10);
		Assert.True(SmartFox.Push("push.chat.json"));
		EngineHost.RunFrames(10);
		UICamera.Click(GameObject.Find(Chat + "GlobalPanel/ChatTable/000/child"));
		GameRun.Tap("02_BtnViewClan");
		EngineHost.RunFrames(30);
		Assert.Equal("c-11", Sent((int)Command.LOAD_CLAN).GetUtfString("clanId"));
		string screen = Launcher.Screen();
		Assert.Contains(Popup + "Tabs/1_Tab_CLAN_CASTLE_VIEW_CLAN/Label \"View Clan\"", screen);
		// The canned clan reply still names Desert Hawks, so the join below goes to c-77, not the
		// c-11 that was asked for.
		Assert.Contains(Popup + "ViewClanContent/DragContent/00_0TitleBox/Child/TextAlignLeft/ClanName \"Desert Hawks\"", screen);

		GameRun.Tap("BtnJoin");
		EngineHost.RunFrames(90);
		Assert.Equal("c-77", Sent((int)Command.JOIN_CLAN).GetUtfString("clanId"));
		screen = Launcher.Screen();
		Assert.Contains("FlyText(Clone)/UILabel \"You are now a member of Desert Hawks!\"", screen);
		Assert.DoesNotContain("PopupClan", screen);
		GameRun.Tap("BtnTribeChat");
		EngineHost.RunFrames(10);
		Assert.Contains(Chat + "ClanChat/ClanInfoTable/02_Name \"Desert Hawks\"", Launcher.Screen());
		Assert.Equal("c-77", AccountManager.clanId);
		Assert.Equal("c-77", Sent((int)Command.LOGIN_CLAN).GetUtfString("clanId"));
		Assert.Contains(Castle + "ClanCastle/ClanName/UILabel \"Desert Hawks\"", Launcher.Screen());
		Assert.Empty(EngineHost.Exceptions);
	}

	// The player taps the clan castle in the village (unless its action bar shows already), and then a button of the bar.
	void CastleButton(string button)
	{
		// The castle is tapped only when its bar is not already showing.
		if (!UIObjectInfo.Instance.IsShowing(ObjectManager.Instance.clanCastle))
		{
			GameRun.Touch(GameRun.ScreenPoint(ObjectManager.Instance.clanCastle));
			EngineHost.RunFrames(10);
		}
		GameRun.Tap(button);
		EngineHost.RunFrames(30);
	}

	// Jobs 79, 80 and 84: a player with no clan opens the castle's Clan popup on Create Clan, with Join and Search tabs; the
	// Join tab lists the open clans; one is viewed and joined.
	[Fact]
	public void CastleClanButtonListsOpenClansToJoin()
	{
		Village("");
		GameRun.Tap("BtnCancel");
		EngineHost.RunFrames(30);
		CastleButton("CLAN");
		string screen = Launcher.Screen();
		Assert.Contains(Popup + "Tabs/1_Tab_CLAN_CASTLE_CREATE_CLAN/Background [Global_Window_TabActive]", screen);
		Assert.Contains(Popup + "Tabs/0_Tab_CLAN_CASTLE_JOIN_CLAN/Label \"Join Clan\"", screen);
		Assert.Contains(Popup + "Tabs/2_Tab_CLAN_CASTLE_SEARCH_CLAN/Label \"Search Clans\"", screen);
		Assert.Contains(Popup + "ClanContent/BtnConfirm/Cost \"40,000\"", screen);

		GameRun.Tap("0_Tab_CLAN_CASTLE_JOIN_CLAN");
		EngineHost.RunFrames(30);
		Assert.NotNull(Sent((int)Command.LIST_PUBLIC_CLANS));
		Transform rows = UIClan.Instance.transform.Find("JoinClanContent/Table");
		// The rows are sorted by name so the order is fixed.
		Assert.Equal(new[] { "Desert Hawks 4/50 4420", "Sand Storm 8/50 950" }, rows.Cast<Transform>().OrderBy(r => r.name)
			.Select(r => r.Find("ClanName").GetComponent<UILabel>().text + " " + r.Find("Members").GetComponent<UILabel>().text + " " + r.Find("Trophies").GetComponent<UILabel>().text).ToArray());

		UICamera.Click(rows.Cast<Transform>().OrderBy(r => r.name).First().gameObject);
		EngineHost.RunFrames(30);
		Assert.Equal("c-77", Sent((int)Command.LOAD_CLAN).GetUtfString("clanId"));
		GameRun.Tap("BtnJoin");
		EngineHost.RunFrames(90);
		Assert.Equal("c-77", Sent((int)Command.JOIN_CLAN).GetUtfString("clanId"));
		Assert.Contains("FlyText(Clone)/UILabel \"You are now a member of Desert Hawks!\"", Launcher.Screen());
		Assert.Equal("c-77", AccountManager.clanId);
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 80: the castle's Create Clan form refuses an empty name; with a name and the gold it creates the clan: CREATE_CLAN
	// goes out once, though tapped twice, 40,000 gold is spent, the game says so, the popup shows the new clan and its
	// name goes over the castle.
	[Fact]
	public void ClanIsCreatedWithAName()
	{
		JsonNode load = game.Reply("user_service.80.json");
		// 41,000 gold less the 40,000 the clan costs leaves the 1,000 checked below.
		load["gameState"]["HUD"]["hInfo"][2] = 41000;
		JsonNode objects = load["gameState"]["Objects"];
		int n = (int)objects["nTiles"];
		// Seven more buildings go in before the start, at x 16, 20, ..., 40 on y 24.
		for (int i = 0; i < 7; i++)
		{
			objects["tile" + n++] = JsonNode.Parse("{\"ty\":16,\"uId\":\"gs-" + i + "\",\"ti\":[" + (16 + 4 * i) + ",24,1,3,false,\"null\"]}");
		}
		objects["nTiles"] = n;
		game.Reply("user_service.80.json", load);
		// The login reply names the new clan; the castle and clanId checks below show it.
		JsonNode login = game.Reply("clan_service.31.json");
		login["clanId"] = "c-90";
		login["clanName"] = "oasis riders";
		game.Reply("clan_service.31.json", login);
		Village("");
		GameRun.Tap("BtnCancel");
		EngineHost.RunFrames(30);
		CastleButton("CLAN");
		GameRun.Tap("BtnConfirm");
		EngineHost.RunFrames(5);
		Assert.Contains("FlyText(Clone)/UILabel \"Enter a name for your clan!\"", Launcher.Screen());
		Assert.Null(Sent((int)Command.CREATE_CLAN));

		UICamera.Type(GameObject.Find("InputName"), "oasis riders");
		GameRun.Tap("BtnConfirm");
		GameRun.Tap("BtnConfirm");   // a second tap before the answer asks for no second clan
		EngineHost.RunFrames(60);
		Assert.Equal("oasis riders", GameRun.Sent(Command.CREATE_CLAN).Single().GetUtfString("name"));
		Assert.Equal(1000, HUDUser.Instance.GetGold());
		string screen = Launcher.Screen();
		Assert.Contains("FlyText(Clone)/UILabel \"Your clan has been created!\"", screen);
		Assert.Contains(Popup + "Tabs/0_Tab_CLAN_CASTLE_MY_CLAN/Background [Global_Window_TabActive]", screen);
		Assert.Equal("c-90", AccountManager.clanId);
		Assert.Contains(Castle + "ClanCastle/ClanName/UILabel \"oasis riders\"", screen);
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 87: a member asks the clan for troops from the castle with a message (REQUEST_CLAN_TROOPS); the castle then
	// offers Request Now, which pays gems to ask again at once (PAY_REQUEST_CLAN_TROOPS_NOW).
	[Fact]
	public void MemberRequestsTroopsFromTheCastle()
	{
		Village("c-77", ClanRole.MEMBER);
		GameRun.Tap("BtnCancel");
		EngineHost.RunFrames(30);
		CastleButton("REQUEST_TROOPS");
		Assert.Equal("Could you help me with troops?", GameObject.Find(Confirm + "Input").GetComponent<UIInput>().value);
		UICamera.Type(GameObject.Find(Confirm + "Input"), "archers please");
		UICamera.Click(GameObject.Find(Confirm + "BtnConfirm"));
		EngineHost.RunFrames(30);
		// The message goes out with "eom" appended.
		Assert.Equal("archers pleaseeom", Sent((int)Command.REQUEST_CLAN_TROOPS).GetUtfString("message"));

		CastleButton("REQUEST_NOW");
		// The gem price is read from the screen, and the server reply is set to the same amount.
		int gems = int.Parse(GameObject.Find(UI + "PanelPopup/Popup/UIPopup/PopupNotEnough/Camera/FinishNow/FinishBtn/Label").GetComponent<UILabel>().text);
		Assert.True(gems > 0);
		JsonNode paid = game.Reply("clan_service.43.json");
		paid["gem"] = gems;
		game.Reply("clan_service.43.json", paid);
		GameRun.Tap("FinishBtn");
		EngineHost.RunFrames(30);
		Assert.Equal(gems, Sent((int)Command.PAY_REQUEST_CLAN_TROOPS_NOW).GetInt("gem"));
		// 250 is the starting gem count.
		Assert.Equal(250 - gems, HUDUser.Instance.GetGem());
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 87: the leader writes to the whole clan from the castle's Send Mail (CLAN_MESSAGE).
	[Fact]
	public void LeaderSendsClanMail()
	{
		Village();
		GameRun.Tap("BtnCancel");
		EngineHost.RunFrames(30);
		CastleButton("SEND_MAIL");
		UICamera.Type(GameObject.Find(Confirm + "Input"), "war on friday");
		UICamera.Click(GameObject.Find(Confirm + "BtnConfirm"));
		EngineHost.RunFrames(30);
		ISFSObject mail = Sent((int)Command.CLAN_MESSAGE);
		Assert.Equal(("war on fridayeom", "c-77"), (mail.GetUtfString("message"), mail.GetUtfString("clanId")));
		Assert.Empty(EngineHost.Exceptions);
	}
}
