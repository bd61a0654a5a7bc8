using System.Collections.Generic;
using System.IO;
using System.Linq;
using Sfs2X;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using UnityEngine;
using Xunit;

// Area 2, saving and server exchange: SFSConnector as the game calls it, with the SmartFox stand-in answering from a
// replies folder that each test fills.
public class ServerTests
{
	string replies;

	// The objects of the Game scene that the server exchange uses, connected and logged in with tests/data/server/login.json.
	// Without AccountManager the village LOAD that follows the login (the start, another area's) is not sent, so each test
	// decides what is in flight. A test passes the data folder of an earlier run to start the game again on the same device.
	SFSConnector Connect(string data = null)
	{
		// A fresh folder, or an earlier run's: the engine is reset, but that run's PlayerPrefs
		// file, with any pending purchase, is read again.
		if (data == null)
		{
			data = TestEngine.Fresh();
		}
		else
		{
			EngineHost.Reset();
			EngineHost.PlayerPrefsPath = Path.Combine(data, "PlayerPrefs.txt");
		}
		replies = Path.Combine(data, "replies");
		Directory.CreateDirectory(replies);
		// Overwritten, since a reused folder already has one.
		File.Copy(Path.Combine(TestEngine.Repo, "tests", "data", "server", "login.json"), Path.Combine(replies, "login.json"), true);
		SmartFox.RepliesFolder = replies;
		// Cleared so that Sent() holds only this connection's requests and its indexes start here.
		SmartFox.SentRequests.Clear();
		// So that an alert asserted later comes from this run.
		MyAndroidPlugins.LastAlert = null;
		Global.Reset();
		ServerConfig.Init();

		GameObject misc = new GameObject("MiscObjects");
		GameObject director = new GameObject("Director");
		director.transform.parent = misc.transform;
		GameObject dim = new GameObject("ScreenDim");
		dim.transform.parent = director.transform;
		dim.AddComponent<ScreenDim>();
		director.AddComponent<Director>().enabled = false; // no screen: the screens are other areas' work
		GameObject server = new GameObject("SFSConnector");
		server.transform.parent = misc.transform;
		SFSConnector connector = server.AddComponent<SFSConnector>();
		server.AddComponent<CountryInforHelper>();
		connector.ck = new AdMod.ChiaKhoa();   // SFSConnector.Init's steps, then Connect once the server is found
		PurchaseManager.Init();
		connector.Connect();
		EngineHost.RunFrames(2);
		Assert.True(connector.IsLoggedIn());
		return connector;
	}

	void Reply(Command command, string json)
	{
		File.WriteAllText(Path.Combine(replies, "user_service." + (int)command + ".json"), json);
	}

	static List<ISFSObject> Sent()
	{
		return SmartFox.SentRequests.OfType<ExtensionRequest>().Select(r => r.Params).ToList();
	}

	// A screen that asked the server something: what reached it, by callback name.
	public class Caller : MonoBehaviour
	{
		public List<string> got = new List<string>();
		/// <summary>
		/// Private; reached only by the names the tests pass to SFSConnector.
		/// </summary>
		void Loaded(object value) { got.Add("Loaded " + Describe(value)); }
		void Failed(object value) { got.Add("Failed " + Describe(value)); }
		static string Describe(object value)
		{
			ISFSObject obj = value as ISFSObject;
			// An ISFSObject gives its "name" and anything else its text, so error 5 reads "Failed
			// 5" and a bool reads "Loaded True".
			return obj != null ? obj.GetUtfString("name") : value == null ? "null" : value.ToString();
		}
	}

	// The player taps a button of the device's alert (the plugin hands its title to CustomAlertManager).
	static void PressAlertButton(int index)
	{
		Assert.NotNull(MyAndroidPlugins.LastAlert);
		// The alert holds its title, its text, then the button texts; in the alerts here, index 2
		// is the button.
		string button = MyAndroidPlugins.LastAlert[index];
		MyAndroidPlugins.HideAlert();
		// The handler gets the button's text.
		new GameObject("CustomAlertManager").AddComponent<CustomAlertManager>().alertViewClickedButton(button);
	}

	// Runs frames until done, giving the network checks (real HTTP on this machine) up to ten seconds to answer.
	static void RunUntil(System.Func<bool> done)
	{
		System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
		// Bounded by real time, not frames; the sleep lets the HTTP check answer between frames.
		while (!done() && watch.ElapsedMilliseconds < 10000)
		{
			EngineHost.Frame();
			System.Threading.Thread.Sleep(5);
		}
	}

	static string Text(string key)
	{
		return Localization.instance.Get(key);
	}

	static Caller NewCaller(string name)
	{
		return new GameObject(name).AddComponent<Caller>();
	}

	[Fact]
	public void RequestsGoOneAtATimeWithTokenAndEachAnswerReachesItsCaller()
	{
		SFSConnector connector = Connect();
		Reply(Command.GET_USER_PROFILE, """{"errorCode":0,"name":"Rival","ServerTime":"2026/03/04 05:06:07"}""");
		Reply(Command.CHECK_UNIQUE_USERNAME, """{"errorCode":0,"exist":true}""");
		Caller profile = NewCaller("Profile");
		Caller nameInput = NewCaller("NameInput");

		connector.GetUserProfile("u2", profile.gameObject, "Loaded", "Failed");
		connector.CheckUniqueUsername("Chief", nameInput.gameObject, "Loaded", "Failed");

		List<ISFSObject> sent = Sent();
		// The second request waits until the first is answered.
		Assert.Single(sent);
		Assert.Equal((int)Command.GET_USER_PROFILE, sent[0].GetInt("commandId"));
		Assert.Equal("token-7", sent[0].GetUtfString("token"));
		Assert.Equal("u2", sent[0].GetUtfString("profileId"));

		// One frame delivers the answer and lets the queued request go.
		EngineHost.Frame();
		Assert.Equal(new[] { "Loaded Rival" }, profile.got);
		sent = Sent();
		Assert.Equal(2, sent.Count);
		Assert.Equal((int)Command.CHECK_UNIQUE_USERNAME, sent[1].GetInt("commandId"));
		Assert.Equal("token-7", sent[1].GetUtfString("token"));
		Assert.Equal(new System.DateTime(2026, 1, 1, 12, 0, 0), SFSConnector.serverTime);   // the server's clock, two frames after the login

		EngineHost.Frame();
		Assert.Equal(new[] { "Loaded True" }, nameInput.got);
		Assert.Equal(new[] { "Loaded Rival" }, profile.got);
	}

	[Fact]
	public void EachServerErrorCodeGetsItsReaction()
	{
		SFSConnector connector = Connect();
		Reply(Command.GET_USER_PROFILE, """{"errorCode":5}""");
		Reply(Command.CHECK_UNIQUE_USERNAME, """{"errorCode":2}""");
		Reply(Command.LOAD_NOTICES, """{"errorCode":107}""");
		Caller profile = NewCaller("Profile");
		Caller nameInput = NewCaller("NameInput");
		Caller notices = NewCaller("Notices");

		connector.GetUserProfile("u2", profile.gameObject, "Loaded", "Failed");
		connector.CheckUniqueUsername("Chief", nameInput.gameObject, "Loaded", "Failed");
		connector.LoadNotices(notices.gameObject, "Loaded", "Failed");
		// Three frames, one answer each, since the requests go one at a time.
		EngineHost.RunFrames(3);

		Assert.Equal(new[] { "Failed 5" }, profile.got);   // an error the caller handles
		Assert.Empty(nameInput.got);                        // 2: only a red fly text on the village screen
		Assert.Empty(notices.got);                          // 107: played too long, a break
		Assert.Equal(new[] { Text("TextTakeBreak"), Text("TextOnlineTooLong"), Text("BtnReload") }, MyAndroidPlugins.LastAlert);
		Assert.False(connector.IsConnected());
		// The connection is closed and waits for the player's reload.
		Assert.True(connector.IsWaitingForRestart());

		// A new connection, since the first is closed; error 99 gets the out-of-sync alert.
		connector = Connect();
		Reply(Command.GET_USER_PROFILE, """{"errorCode":99}""");
		connector.GetUserProfile("u2", profile.gameObject, "Loaded", "Failed");
		EngineHost.RunFrames(2);
		Assert.Equal(new[] { Text("TextOutOfSync"), Text("TextReload"), Text("TextYes") }, MyAndroidPlugins.LastAlert);
		Assert.False(connector.IsConnected());
	}

	[Fact]
	public void AQuietConnectionIsPingedEveryInterval()
	{
		SFSConnector connector = Connect();
		Reply(Command.GET_USER_PROFILE, """{"errorCode":0}""");
		Reply(Command.PING, """{"errorCode":0}""");
		connector.GetUserProfile("u2", NewCaller("Profile").gameObject, "Loaded", "Failed");
		EngineHost.RunFrames(2);

		// The interval counts from the profile answer: five frames short of it there is no ping
		// yet, five past it there is.
		EngineHost.RunFrames((int)(GameConstants.PING_INTERVAL_SECONDS * 30) - 5);
		Assert.Single(Sent());
		EngineHost.RunFrames(10);
		Assert.Equal((int)Command.PING, Sent()[1].GetInt("commandId"));
		Assert.Equal("token-7", Sent()[1].GetUtfString("token"));
		// A second interval brings a second ping.
		EngineHost.RunFrames((int)(GameConstants.PING_INTERVAL_SECONDS * 30));
		Assert.Equal(new[] { (int)Command.GET_USER_PROFILE, (int)Command.PING, (int)Command.PING }, Sent().Select(p => p.GetInt("commandId")));
		Assert.True(connector.IsConnected());
	}

	[Fact]
	public void AnUnansweredRequestEndsInConnectionLostAndARestart()
	{
		SFSConnector connector = Connect();
		bool splashLoaded = false;
		EngineHost.RegisterScene("Splash", () => splashLoaded = true);
		Reply(Command.GET_USER_PROFILE, """{"errorCode":0,"ServerTime":"2026/01/01 12:00:00"}""");
		Caller notices = NewCaller("Notices");
		connector.GetUserProfile("u2", NewCaller("Profile").gameObject, "Loaded", "Failed");
		connector.LoadNotices(notices.gameObject, "Loaded", "Failed");   // the server never answers
		EngineHost.RunFrames(2);

		// REQUEST_TIME_OUT seconds in frames, then the real network check.
		EngineHost.RunFrames(GameConstants.REQUEST_TIME_OUT * 30);
		RunUntil(() => MyAndroidPlugins.LastAlert != null);   // the network check finds no network
		Assert.Equal(new[] { Text("ConnectionLost_Title"), Text("TextReload"), Text("TextYes") }, MyAndroidPlugins.LastAlert);
		Assert.False(connector.IsConnected());
		// The unanswered request never reaches its caller.
		Assert.Empty(notices.got);

		// Index 2 of this alert is Yes, which loads the Splash scene.
		PressAlertButton(2);
		EngineHost.RunFrames(3);
		Assert.True(splashLoaded);
	}

	[Fact]
	public void AnUnansweredRequestWithTheNetworkUpIsSentAgainOnANewConnection()
	{
		SFSConnector connector = Connect();
		Reply(Command.GET_USER_PROFILE, """{"errorCode":0}""");
		connector.GetUserProfile("u2", NewCaller("Profile").gameObject, "Loaded", "Failed");
		connector.LoadNotices(NewCaller("Notices").gameObject, "Loaded", "Failed");   // the server never answers
		EngineHost.RunFrames(2);
		Assert.Equal(2, Sent().Count);

		// The network check of the settings (Resources/Config/ServerConfig.json) answers.
		using (System.Net.HttpListener network = new System.Net.HttpListener())
		{
			// HttpListener prefixes must end in '/'.
			network.Prefixes.Add(ServerConfig.GetSetting("internetCheckUrl", null).TrimEnd('/') + "/");
			network.Start();
			// Only the first check is answered.
			network.BeginGetContext(r =>
			{
				try { network.EndGetContext(r).Response.Close(); } catch (System.Exception) { }   // 200; closed unasked at the end
			}, null);
			EngineHost.RunFrames(GameConstants.REQUEST_TIME_OUT * 30);
			// A second login is the reconnect.
			RunUntil(() => SmartFox.SentRequests.OfType<LoginRequest>().Count() == 2);
		}
		// The resent request waits RECONNECT_RESENT_REQUEST_DELAY after the reconnect.
		EngineHost.RunFrames((int)(GameConstants.RECONNECT_RESENT_REQUEST_DELAY * 30) + 2);

		Assert.Null(MyAndroidPlugins.LastAlert);
		Assert.True(connector.IsConnected());
		ISFSObject load = Sent().Last();
		// After the reconnect, a LOAD marked isReconnect goes out with the same token.
		Assert.Equal((int)Command.LOAD, load.GetInt("commandId"));
		Assert.True(load.GetBool("isReconnect"));
		Assert.Equal("token-7", load.GetUtfString("token"));
	}

	[Fact]
	public void AGemPurchaseIsKeptUntilTheServerHasAnsweredIt()
	{
		SFSConnector connector = Connect();
		// Kept so that the restart below reads this run's PlayerPrefs.
		string data = EngineHost.PersistentDataPath;
		InAppBillingAndroid.purchaseProduct(InAppBillingAndroid.strGems[1]);   // the store answers unpaid
		// Unpaid: no purchase in progress and nothing kept.
		Assert.False(Global.isPurchasing);
		Assert.Equal("[]", PlayerPrefs.GetString("PendingPurchases", "[]"));

		GoogleSkuInfo bag = new GoogleSkuInfo { productId = InAppBillingAndroid.strGems[1], priceAmountMicros = 4990000, priceCurrencyCode = "EUR" };
		try
		{
			GoogleIAB.SetTestStore(new List<GoogleSkuInfo> { bag }, true);
			InAppBillingAndroid.RequestProductsInfo();
			InAppBillingAndroid.purchaseProduct(bag.productId);   // paid, away from the village: the receipt waits
		}
		finally
		{
			GoogleIAB.SetTestStore(null, false);
		}
		Assert.DoesNotContain(Sent(), p => p.GetInt("commandId") == (int)Command.PURCHASE);

		// The waiting receipt goes out on this connection.
		connector = Connect(data);   // the game starts again on this device
		// The server turns the receipt down (its reply repeats the receipt).
		Reply(Command.PURCHASE, """{"errorCode":2,"transaction":"{\"orderId\":\"TEST.1\"}","signature":"","price":4.99,"currencyCode":"EUR"}""");
		Reply(Command.GET_USER_PROFILE, """{"errorCode":0}""");
		connector.GetUserProfile("u2", NewCaller("Profile").gameObject, "Loaded", "Failed");
		// One frame answers the profile, and the queued PURCHASE is the last request sent.
		EngineHost.Frame();
		ISFSObject purchase = Sent().Last();
		Assert.Equal((int)Command.PURCHASE, purchase.GetInt("commandId"));
		Boomlagoon.JSON.JSONObject receipt = Boomlagoon.JSON.JSONObject.Parse(Utils.FromByteArray(purchase.GetByteArray("transaction")));
		Assert.Equal(bag.productId, receipt.GetString("productId"));
		// 4990000 micros are sent as 4.99, compared to three decimals.
		Assert.Equal(4.99f, purchase.GetFloat("price"), 3);
		Assert.Equal("EUR", purchase.GetUtfString("currencyCode"));

		EngineHost.RunFrames(2);
		// A turned-down receipt is let go too.
		Assert.Equal("[]", PlayerPrefs.GetString("PendingPurchases", "[]"));
	}

	[Fact]
	public void SideRequestsMarkTheDailyUserAndSendTheLog()
	{
		SFSConnector connector = Connect();
		Reply(Command.SEND_DAU, """{"errorCode":0}""");
		Reply(Command.LOG, """{"errorCode":0}""");
		connector.SendDAU();   // as the village UI does once it is up
		// A static setting, restored in finally so that later tests see the settings' value.
		bool toWebService = GameConstants.SEND_LOG_TO_WEBSERVICE;
		try
		{
			GameConstants.SEND_LOG_TO_WEBSERVICE = false;   // the settings send the log to the game server
			Singleton<LogManager>.Instance.WriteLog(2, new System.DateTime(2026, 1, 1), "connection lost");
			Singleton<LogManager>.Instance.SendLog();
			EngineHost.RunFrames(3);
		}
		finally
		{
			GameConstants.SEND_LOG_TO_WEBSERVICE = toWebService;
		}

		List<ISFSObject> sent = Sent();
		Assert.Equal(new[] { (int)Command.SEND_DAU, (int)Command.LOG }, sent.Select(p => p.GetInt("commandId")));
		Assert.Contains("connection lost", Utils.FromByteArray(sent[1].GetByteArray("logByte")));
		Assert.Equal("[]", PlayerPrefs.GetString("LogManager"));   // sent entries are not kept
	}
}
