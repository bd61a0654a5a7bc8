using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DarkTonic.MasterAudio;
using Sfs2X;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using UnityEngine;
using Xunit;

// Area 8, the rest of the support pieces: pools and effects, grey-out and tints, atlases, audio, local notifications,
// the error log.
public class SupportMoreTests
{
	static T New<T>(string name) where T : Component
	{
		return new GameObject(name).AddComponent<T>();
	}

	static List<string> Playing()
	{
		return MasterAudio.GetAllPlayingVariations().Select(v => v.SoundName).ToList();
	}

	// Job 100: the pools named by the prefab table preload, spawn, take back and reuse their objects; a despawn with a
	// delay (as EffectManager gives its effects) waits that long. Effect names carry a sort prefix that Despawn strips.
	[Fact]
	public void PoolsReuseWhatWasTakenBack()
	{
		TestEngine.Fresh();
		PrefabReference.Init();
		// alreadyInit is static and outlives Fresh, so it is cleared to make Init build the pools
		// again.
		MyPoolManager.alreadyInit = false;
		New<MyPoolManager>("MyPoolManager");
		MyPoolManager.Init();

		Transform first = MyPoolManager.Spawn("LevelLabel");
		Transform second = MyPoolManager.Spawn("LevelLabel");
		Assert.NotSame(first, second);
		Assert.NotNull(first.GetComponent<HUDText>());
		Assert.Equal("LevelLabel", first.name);

		// A sort prefix like "01_" is stripped by Despawn, so the object still goes back to the
		// LevelLabel pool and is reused.
		first.name = "01_" + first.name;
		MyPoolManager.Despawn(first);
		Assert.False(first.gameObject.activeSelf);
		Assert.Same(first, MyPoolManager.Spawn("LevelLabel"));
		Assert.True(first.gameObject.activeSelf);

		// A one-second delay at 30 frames a second: still active after 15 frames (half a second),
		// gone after 45.
		MyPoolManager.Despawn(second, 1f);
		EngineHost.RunFrames(15);
		Assert.True(second.gameObject.activeSelf);
		EngineHost.RunFrames(30);
		Assert.False(second.gameObject.activeSelf);
	}

	// Job 100's rule for recurring effects (AddAndLimit): at most three copies of one effect at one place while they
	// play; another place is counted apart, and a place frees up once its copies have ended.
	[Fact]
	public void RecurringEffectsAreLimitedPerPlace()
	{
		TestEngine.Fresh();
		EffectManager effects = New<EffectManager>("EffectManager");
		Vector3 here = new Vector3(10f, 0f, 20f);
		// Four adds at one place: the fourth is refused while the three copies play.
		bool[] added = Enumerable.Range(0, 4).Select(i => effects.AddingEffect(EffectReference.Type.AllBuildingsDestroyedOrContinuous, here, 2f)).ToArray();
		Assert.Equal(new[] { true, true, true, false }, added);
		Assert.True(effects.AddingEffect(EffectReference.Type.AllBuildingsDestroyedOrContinuous, new Vector3(11f, 0f, 20f), 2f));
		Assert.True(effects.AddingEffect(EffectReference.Type.AllBuildingsUpgrade, here, 2f));

		// 61 frames pass the two seconds the copies play, so the place is free again.
		EngineHost.RunFrames(61);
		Assert.True(effects.AddingEffect(EffectReference.Type.AllBuildingsDestroyedOrContinuous, here, 2f));
	}

	// Job 100: a building's sprites fade to a tint and report when done; grey-out swaps in one grey copy of each
	// material, shared by the sprites that use it, and the normal look comes back.
	[Fact]
	public void SpritesTintAndGreyOut()
	{
		TestEngine.Fresh();
		GameObject building = new GameObject("Building");
		tk2dSprite body = New<tk2dSprite>("Body");
		body.transform.parent = building.transform;
		tk2dSprite roof = New<tk2dSprite>("Roof");
		roof.transform.parent = building.transform;
		Material normal = body.GetComponent<Renderer>().sharedMaterial;

		GameObject handler = new GameObject("Handler");
		List<string> done = new List<string>();
		handler.AddComponent<Receiver>().got = done;
		SpriteManager.ColorTo(building, Color.red, 1f, handler, "TintDone");
		EngineHost.RunFrames(15);
		// Halfway through the second, green has fallen about halfway from white's 1 towards red's
		// 0.
		Assert.InRange(body.color.g, 0.4f, 0.6f);
		Assert.Empty(done);
		EngineHost.RunFrames(20);
		Assert.Equal((Color.red, Color.red), (body.color, roof.color));
		Assert.Equal(new[] { "TintDone" }, done);
		// The tween removes itself once it has reported.
		Assert.Null(building.GetComponent<TweenSpriteColor>());

		// Starts with no grey copies, so the one made here is the one both sprites must share.
		GrayScale2dSprite.Destroy();
		GrayScale2dSprite.SetGrayScale(building);
		Material grey = body.GetComponent<Renderer>().sharedMaterial;
		Assert.NotSame(normal, grey);
		Assert.Same(grey, roof.GetComponent<Renderer>().sharedMaterial);
		Assert.Equal("RGB -> Grey Texture/Alpha Blended", grey.shader.name);
		GrayScale2dSprite.SetNormal(building);
		Assert.Same(normal, body.GetComponent<Renderer>().sharedMaterial);
		Assert.Same(normal, roof.GetComponent<Renderer>().sharedMaterial);
	}

	public class Receiver : MonoBehaviour
	{
		public List<string> got;
		void TintDone() { got.Add("TintDone"); }
	}

	// Job 101: on a screen under 2048 pixels the game's UI reference atlases point at the HD atlases, and buildings load
	// from the HD prefab folder.
	[Fact]
	public void AScreenUnder2048PixelsUsesTheHDAtlases()
	{
		TestEngine.Fresh();
		// The singleton is cleared, and isUHD set, to show the test screen turns UHD off.
		AtlasManager._Instance = null;
		Global.isUHD = true;
		AtlasManager atlases = AtlasManager.Instance;
		Assert.False(Global.isUHD);
		Assert.Equal("HD_UI", atlases.GetAtlasRef().replacement.name);
		Assert.Equal("Fight_HD_UI", atlases.GetFightAtlasRef().replacement.name);
		Assert.Equal("Prefabs/TileObjects/Buildings/", Global.prefabBuilding);
	}

	// Job 102: two seconds into the village a theme starts; when it ends the other one follows and the first fades out.
	// With music off no theme plays, and with sound off no sound.
	[Fact]
	public void VillageThemesAlternateAndSettingsSilenceThem()
	{
		TestEngine.Fresh();
		// Static music flags outlive Fresh and are set as a first start finds them.
		GameMusicManager.isPlaying = false;
		GameMusicManager.skipStartupMusic = false;
		AudioManager.Instance.music = 1f;
		New<GameMusicManager>("GameMusicManager");
		// 59 frames are just under the two seconds; two more reach them.
		EngineHost.RunFrames(59);
		Assert.Empty(Playing());
		EngineHost.RunFrames(2);
		string theme = Assert.Single(Playing());
		Assert.Contains(theme, new[] { "gameMusic1", "gameMusic2" });
		string other = theme == "gameMusic1" ? "gameMusic2" : "gameMusic1";

		// The theme's seconds plus two, at 30 frames a second, plus two frames: the other theme
		// has started and the first is still fading.
		EngineHost.RunFrames(30 * ((theme == "gameMusic1" ? 148 : 111) + 2) + 2);
		Assert.Equal(new[] { theme, other }, Playing());
		// About a second more ends the fade.
		EngineHost.RunFrames(31);
		Assert.Equal(new[] { other }, Playing());

		TestEngine.Fresh();
		GameMusicManager.isPlaying = false;
		AudioManager.Instance.music = 0f;
		AudioManager.Instance.sound = 0f;
		New<GameMusicManager>("GameMusicManager");
		// With sound at 0 this click must not play.
		AudioManager.Instance.PlaySound("click");
		Assert.Null(AudioManager.Instance.PlayMusic("battleMusic"));
		EngineHost.RunFrames(90);
		Assert.Empty(Playing());

		AudioManager.Instance.sound = 1f;
		AudioManager.Instance.PlaySound("click");
		// Two clicks in one frame play as one.
		AudioManager.Instance.PlaySound("click");
		EngineHost.RunFrames(1);
		Assert.Equal(new[] { "click" }, Playing());
	}

	// Job 108: what the buildings, the heroes and the shield asked for is scheduled when the game closes, each with its
	// text from the language table, the building's name filled in, and a come-back reminder two days on; a save clears it.
	[Fact]
	public void RemindersAreScheduledWithTheirTexts()
	{
		string data = TestEngine.Fresh();
		string saved = Path.Combine(data, "English");
		// An English file written into the data folder gives the test its own reminder texts.
		File.WriteAllText(saved, "Notification_BUILDING_UPGRADED = ~name~ is finished\nNotification_KING_READY = The king is ready\n" +
			"Notification_SHIELD_RUN_OUT = Your shield is down\nNotification_COME_BACK = Your village misses you\n");
		Localization.instance.currentLanguage = "English";
		Localization.instance.Init();
		MyAndroidPlugins.scheduledNotifications.Clear();
		try
		{
			NotificationManager notifications = New<NotificationManager>("Managers");
			notifications.AddNotification(1, 3600, "Gold Mine");   // TileObject.Save, while it builds
			notifications.AddNotification(3, 600);                  // BaseHeroAltar, the king recovering
			notifications.AddNotification(5, 7200, string.Empty);   // HUDUser, the shield's end
			notifications.SetupNotifications();
			Assert.Equal(new[] { "3600 | Lanrerix | Gold Mine is finished", "600 | Lanrerix | The king is ready",
				"7200 | Lanrerix | Your shield is down", "172800 | Lanrerix | Your village misses you" }, MyAndroidPlugins.scheduledNotifications);
			// The stored count matches the four reminders, so clearing them can drop the same
			// number.
			Assert.Equal(4, PlayerPrefs.GetInt(MyAndroidPlugins.PP_KEY_NOTIFICATION_COUNT));

			notifications.ClearNotification();
			Assert.Empty(MyAndroidPlugins.scheduledNotifications);
			Assert.Empty(notifications.listNotifications);
			Assert.Equal(0, PlayerPrefs.GetInt(MyAndroidPlugins.PP_KEY_NOTIFICATION_COUNT));
		}
		finally
		{
			File.Delete(saved);
			// Init runs again after the file is gone, so later tests read the normal table.
			Localization.instance.Init();
		}
	}

	public class Thrower : MonoBehaviour
	{
		void Update() { throw new System.InvalidOperationException("broken"); }
	}

	// Job 109: an exception in a script is kept in the log with its stack, across a restart; once logged in, the log goes
	// to the server (user_service LOG, as bytes) and what the server took is dropped; nothing is kept with logging off.
	[Fact]
	public void ErrorsAreKeptAndSentToTheServer()
	{
		string data = TestEngine.Fresh();
		// Kept and restored in finally because the setting is static and shared with other tests.
		bool webService = GameConstants.SEND_LOG_TO_WEBSERVICE;
		try
		{
			GameConstants.SEND_LOG_TO_WEBSERVICE = false;
			SFSConnector.serverTime = new System.DateTime(2026, 3, 4, 5, 6, 7);   // known from an earlier login
			New<GlobalExceptionHandler>("Common");
			GameObject thrower = new GameObject("Thrower");
			thrower.AddComponent<Thrower>();
			// One frame throws once. The thrower is destroyed before it can throw again.
			EngineHost.RunFrames(1);
			Object.Destroy(thrower);
			EngineHost.RunFrames(1);
			// Saved so that the kept log survives the engine reset below.
			PlayerPrefs.Save();

			// Reset, then the same PlayerPrefs file again: that is the restart the log must
			// outlive.
			EngineHost.Reset();
			EngineHost.PlayerPrefsPath = Path.Combine(data, "PlayerPrefs.txt");
			string replies = Path.Combine(data, "replies");
			Directory.CreateDirectory(replies);
			File.Copy(Path.Combine(TestEngine.Repo, "tests", "data", "server", "login.json"), Path.Combine(replies, "login.json"));
			SmartFox.RepliesFolder = replies;
			SmartFox.SentRequests.Clear();
			SFSConnector connector = LoggedIn();
			// An empty reply to LOG stands for the server taking the log, so it is dropped.
			File.WriteAllText(Path.Combine(replies, "user_service." + (int)Command.LOG + ".json"), "{}");
			LogManager.Instance.Init();
			LogManager.Instance.SendLog();
			EngineHost.RunFrames(2);
			ISFSObject sent = SmartFox.SentRequests.OfType<ExtensionRequest>().Select(r => r.Params).Last();
			Assert.Equal((int)Command.LOG, sent.GetInt("commandId"));
			string log = Utils.FromByteArray(sent.GetByteArray("logByte"));
			Assert.Contains("Thrower.Update", log);
			Assert.Contains("\"type\":" + (int)LogType.Error, log.Replace(" ", ""));
			// The time stops short of the last digit of the seconds, so a second passing while it
			// writes does not matter.
			Assert.Contains("2026/03/04 05:06:0", log);

			Assert.Equal("[]", PlayerPrefs.GetString("LogManager").Replace(" ", ""));

			// With logging off nothing is written, so the stored log stays empty.
			GameConstants.ENABLE_LOG = false;
			LogManager.Instance.WriteLog(LogManager.LOG_TYPE.IAP, System.DateTime.Now, "bought");
			Assert.Equal("[]", PlayerPrefs.GetString("LogManager").Replace(" ", ""));
		}
		finally
		{
			GameConstants.SEND_LOG_TO_WEBSERVICE = webService;
			GameConstants.ENABLE_LOG = true;
		}
	}

	// The connector as the Game scene holds it, connected and logged in with tests/data/server/login.json.
	static SFSConnector LoggedIn()
	{
		Global.Reset();
		ServerConfig.Init();
		GameObject director = new GameObject("Director");
		// Director disabled: the object is there, but it does not run its updates.
		director.AddComponent<Director>().enabled = false;
		SFSConnector connector = New<SFSConnector>("SFSConnector");
		connector.gameObject.AddComponent<CountryInforHelper>();
		connector.ck = new AdMod.ChiaKhoa();
		PurchaseManager.Init();
		connector.Connect();
		// Two frames let the connect and the login reply from login.json complete.
		EngineHost.RunFrames(2);
		Assert.True(connector.IsLoggedIn());
		return connector;
	}
}
