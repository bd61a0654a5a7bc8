using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Boomlagoon.JSON;
using Sfs2X;
using Sfs2X.Requests;
using UnityEngine;
using Xunit;

// Area 6, clans and chat (jobs 79-88), played from the started village: the clan castle, the clan popup and the chat.
public class ClanTests : IDisposable
{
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
	string Village(string clanId = "c-77", int role = ClanRole.OWNER)
	{
		File.WriteAllText(Path.Combine(game.data, "PlayerPrefs.txt"), "s\tuserId\t" + Me + "\n");
		JsonNode load = game.Reply("user_service.80.json");
		load["clanId"] = clanId;
		load["clanRole"] = role;
		JsonObject objects = load["gameState"]["Objects"].AsObject();
		objects["tile" + objects["nTiles"]] = JsonNode.Parse("{\"ty\":28,\"uId\":\"cc-1\",\"ti\":[34,34,3,1,false,\"null\"]}");
		objects["nTiles"] = (int)objects["nTiles"] + 1;
		game.Reply("user_service.80.json", load);
		JsonNode getClan = game.Reply("user_service.39.json");
		getClan["clanId"] = clanId;
		game.Reply("user_service.39.json", getClan);
		string screen = game.Play();
		EngineHost.RunFrames(120);
		Assert.Empty(EngineHost.Exceptions);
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
	static void SignIn(int role = ClanRole.MEMBER, string clanId = "c-77")
	{
		TestEngine.Fresh();
		AccountManager.userId = Me;
		AccountManager.username = "Chief";
		AccountManager.clanId = clanId;
		AccountManager.clanName = clanId == "" ? "" : "Desert Hawks";
		AccountManager.clanSymbol = 5;
		AccountManager.clanRole = role;
		SFSConnector.serverTime = new DateTime(2026, 1, 1, 12, 0, 0);
		Clan.current = null;
		UIClanChat.globalMessages = new JSONArray();
		UIClanChat.globalMessageQueue = new JSONArray();
	}

	static string Data(string name)
	{
		return File.ReadAllText(Path.Combine(TestEngine.Repo, "tests", "data", "clan", name));
	}

	// Job 79: the LOAD_CLAN reply becomes the clan the popup and the chat header show.
	[Fact]
	public void LoadClanReplyBecomesTheClanShown()
	{
		SignIn();
		Clan clan = new Clan(JSONObject.Parse(Data("load_clan.json")));

		Assert.Equal("c-77", clan.id);
		Assert.Equal("Desert \"Hawks\"", clan.name);
		Assert.Equal("Donate daily\nWar on Fridays", clan.description);
		Assert.Equal("PopupClan_ClanContent_ClanType_Closed", clan.GetType());
		Assert.Equal("3/50", clan.GetMembersStat());
		Assert.False(clan.IsFull());
		Assert.Equal((5, 600, 5120), (clan.symbol, clan.requiredTrophies, clan.trophies));
		Assert.Equal(new[] { "Faris", "Lina", "Omar" }, clan.users.ConvertAll(u => u.name).ToArray());
		Assert.Equal(new[] { "PopupClan_ClanContent_MemberType_Leader", "PopupClan_ClanContent_MemberType_CoLeader", "PopupClan_ClanContent_MemberType_Member" },
			clan.users.ConvertAll(u => u.GetRole()).ToArray());
		Assert.Equal((310, 200, 6), (clan.users[0].troopsDonated, clan.users[1].troopsReceived, clan.users[0].league));
		// Clan points: half the trophies of each of the first ten members.
		Assert.Equal(2000, clan.GetPoints());
	}

	// Job 80: the LIST_PUBLIC_CLANS reply, handed over as SFSConnector hands it, fills the join tab with one row per clan.
	[Fact]
	public void PublicClansReplyFillsTheJoinTab()
	{
		SignIn(ClanRole.MEMBER, "");
		GameObject tab = new GameObject("JoinClanContent");
		UIJoinClanContent content = tab.AddComponent<UIJoinClanContent>();
		content.table = new GameObject("Table").AddComponent<UITable>();
		content.table.transform.parent = tab.transform;
		content.loading = new GameObject("Loading");
		content.loading.transform.parent = tab.transform;
		GameObject row = new GameObject("Row");
		row.AddComponent<UIButtonMessage>();
		foreach (string name in new[] { "ClanName", "Members", "Trophies" })
		{
			new GameObject(name).AddComponent<UILabel>().transform.parent = row.transform;
		}
		new GameObject("ClanIcon").AddComponent<UISprite>().transform.parent = row.transform;
		row.SetActive(false);
		content.rowPrefab = row;

		tab.SendMessage("ListPublicClansCallback", JSONArray.Parse(Data("public_clans.json")), SendMessageOptions.RequireReceiver);

		Assert.Empty(EngineHost.Exceptions);
		Assert.Equal(2, content.table.transform.childCount);
		Transform second = content.table.transform.GetChild(1);
		Assert.Equal("Sand\\Storm", second.Find("ClanName").GetComponent<UILabel>().text);
		Assert.Equal("8/50", second.Find("Members").GetComponent<UILabel>().text);
		Assert.Equal("950", second.Find("Trophies").GetComponent<UILabel>().text);
		Assert.Equal("c-11", second.GetComponent<UIButtonMessage>().inputParams[0]);
		Assert.False(content.loading.activeSelf);
	}

	// Job 81: a click on a search result views that clan; a search with no match leaves nothing to view.
	[Fact]
	public void SearchResultRowViewsItsClan()
	{
		SignIn();
		Clan.InitSearchResults(JSONArray.Parse(Data("public_clans.json")));
		Clan.FindViewClanId(1);
		Assert.Equal("c-11", Clan.viewClanId);
		Assert.Equal("PopupClan_ClanContent_ClanType_Public", Clan.searchedClans[0].GetType());
		Assert.True(Clan.searchedClans[0].IsFull());

		Clan.InitSearchResults(new JSONArray());
		Clan.FindViewClanId(0);
		Assert.Equal("", Clan.viewClanId);
	}

	// Job 83: what each rank may do to another, and the member list after the server confirms a change.
	[Fact]
	public void ClanRolesDecideTheTipBoxAndTheMemberList()
	{
		SignIn(ClanRole.OWNER);
		var A = new Func<int, int, ClanRole.Action[]>((you, other) => ClanRole.GetActions(you, other).ToArray());
		Assert.Equal(new[] { ClanRole.Action.VISIT, ClanRole.Action.PROMOTE_LEADER, ClanRole.Action.DEMOTE_ELDER, ClanRole.Action.KICKOUT }, A(ClanRole.OWNER, ClanRole.COLEADER));
		Assert.Equal(new[] { ClanRole.Action.VISIT, ClanRole.Action.PROMOTE_COLEADER, ClanRole.Action.DEMOTE, ClanRole.Action.KICKOUT }, A(ClanRole.OWNER, ClanRole.ELDER));
		Assert.Equal(new[] { ClanRole.Action.VISIT, ClanRole.Action.PROMOTE_ELDER, ClanRole.Action.KICKOUT }, A(ClanRole.COLEADER, ClanRole.MEMBER));
		Assert.Equal(new[] { ClanRole.Action.VISIT }, A(ClanRole.COLEADER, ClanRole.COLEADER));
		Assert.Equal(new[] { ClanRole.Action.VISIT }, A(ClanRole.COLEADER, ClanRole.OWNER));
		Assert.Equal(new[] { ClanRole.Action.VISIT, ClanRole.Action.KICKOUT }, A(ClanRole.ELDER, ClanRole.MEMBER));
		Assert.Equal(new[] { ClanRole.Action.VISIT }, A(ClanRole.ELDER, ClanRole.ELDER));
		Assert.Equal(new[] { ClanRole.Action.VISIT }, A(ClanRole.MEMBER, ClanRole.MEMBER));

		// Invite: only elders and above, and only players with no clan.
		Assert.True(Clan.CanInvite(""));
		Assert.False(Clan.CanInvite("c-10"));
		AccountManager.clanRole = ClanRole.MEMBER;
		Assert.False(Clan.CanInvite(""));

		Clan.current = new Clan(JSONObject.Parse(Data("load_clan.json")));
		Clan.UpdateClanUsers("u-3", ClanRole.ELDER);
		Assert.Equal("PopupClan_ClanContent_MemberType_Elder", Clan.current.users[2].GetRole());
		Clan.KickOutClanMember("u-2");
		Assert.Equal(new[] { "u-1", "u-3" }, Clan.current.users.ConvertAll(u => u.userId).ToArray());
		Assert.Equal("2/50", Clan.current.GetMembersStat());
	}

	// Job 85: a chat line goes out as UIClanChat and SFSConnector build it and comes back, as OnPublicMessage reads it, unchanged.
	[Fact]
	public void ChatLineSurvivesTheTripThroughTheServer()
	{
		SignIn(ClanRole.ELDER);
		new GameObject("SFSConnector").AddComponent<SFSConnector>();
		string typed = "Need \"archers\" at C:\\base\nthanks ü";

		JSONObject tribe = ClanMessage.Handle(JSONObject.Parse(ClanMessage.CreateString(Utils.ChatEscape(typed), true)));
		Assert.Equal(typed, tribe.GetString("text"));
		Assert.Equal("clan", tribe.GetString("clanGroupId"));
		Assert.Equal((Me, "Chief", "Desert Hawks"), (tribe.GetString("senderId"), tribe.GetString("senderName"), tribe.GetString("roomName")));
		Assert.Equal(ClanRole.ELDER, tribe.GetInt("clanRole"));
		// The unread count reads the time back.
		Assert.NotNull(Utils.ConvertStringToTime(tribe.GetString("serverTime")));
		Assert.False(tribe.ContainsKey("clanName"));

		JSONObject global = ClanMessage.Handle(JSONObject.Parse(ClanMessage.CreateString(Utils.ChatEscape("hi all"), false)));
		Assert.Equal("hi all", global.GetString("text"));
		Assert.Equal("freeclan", global.GetString("clanGroupId"));
		Assert.Equal(("Desert Hawks", 5), (global.GetString("clanName"), global.GetInt("clanSymbol")));
	}

	// Job 86: the bad-word lists that the server sends mask a word, even spelt with spaces or signs, in English and Arabic.
	[Fact]
	public void ChatFilterMasksBadWords()
	{
		SignIn();
		JSONObject asset = new JSONObject();
		asset.Add("EnglishFilterWords", "darn\\r\\nheck\\r\\n");
		asset.Add("ArabFilterWords", "غبي\\n");
		// The asset update of the LOAD reply saves them, as the game does (TextFileManager is internal to the game).
		typeof(ChatFilter).Assembly.GetType("TextFileManager").GetMethod("UpdateAsset").Invoke(null, new object[] { asset });
		ChatFilter.Init();

		Assert.Equal("what the ****, you ****!", ChatFilter.Exec("what the heck, you darn!"));
		Assert.Equal("oh *-*-*-*", ChatFilter.Exec("oh h-e-c-k"));
		Assert.Equal("انت ***", ChatFilter.Exec("انت غبي"));
		Assert.Equal("good game", ChatFilter.Exec("good game"));
	}

	// Job 86: a muted player's global messages are hidden, also in the next session; others queue while the chat is shut.
	[Fact]
	public void MutedPlayersGlobalMessagesAreHidden()
	{
		SignIn();
		UIClanChat chat = new GameObject("ClanChat").AddComponent<UIClanChat>();
		EngineHost.Frame();
		UIClanChat.MutePlayer("u-spam");

		chat.AddNewRow(GlobalLine("u-spam", "buy gems"), true, false);
		chat.AddNewRow(GlobalLine("u-5", "hello"), true, false);
		chat.AddNewRow(GlobalLine(Me, "my own echo"), true, false);

		Assert.Equal(1, UIClanChat.globalMessageQueue.Length);
		Assert.Equal("hello", UIClanChat.globalMessageQueue[0].Obj.GetString("text"));

		// The next session's chat reads the muted list back.
		UnityEngine.Object.Destroy(chat.gameObject);
		UIClanChat.globalMessageQueue = new JSONArray();
		UIClanChat next = new GameObject("ClanChat").AddComponent<UIClanChat>();
		EngineHost.Frame();
		next.AddNewRow(GlobalLine("u-spam", "buy gems again"), true, false);
		Assert.Equal(0, UIClanChat.globalMessageQueue.Length);
	}

	static JSONObject GlobalLine(string senderId, string text)
	{
		JSONObject line = new JSONObject();
		line.Add("type", (double)ClanMessage.Type.CHAT);
		line.Add("clanGroupId", "freeclan");
		line.Add("senderId", senderId);
		line.Add("text", text + "eom");
		line.Add("serverTime", "2026/01/01 12:00:00");
		return line;
	}
}
