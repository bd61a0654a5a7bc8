using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using Sfs2X;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using UnityEngine;
using Xunit;

// A game started as the player starts it: the launcher's scene builders on a fresh device, the SmartFox stand-in and the
// server-finding and resources requests answering from a replies folder made from a copy of Launcher/replies.
public class GameRun : IDisposable
{
	/// <summary>
	/// Folder of the fresh device from TestEngine.Fresh; the replies copy and any development
	/// Resources copy are made inside it.
	/// </summary>
	public readonly string data;
	public readonly string replies;

	// A fresh device, and a replies folder holding a copy of Launcher/replies.
	public GameRun()
	{
		data = TestEngine.Fresh();
		replies = Path.Combine(data, "replies");
		// Each run copies the replies, so Reply and Compressed can rewrite a file without changing
		// Launcher/replies or another test's replies. Subfolders are kept by their path relative
		// to the source.
		foreach (string file in Directory.GetFiles(Path.Combine(TestEngine.Repo, "Launcher", "replies"), "*", SearchOption.AllDirectories))
		{
			string copy = Path.Combine(replies, Path.GetRelativePath(Path.Combine(TestEngine.Repo, "Launcher", "replies"), file));
			Directory.CreateDirectory(Path.GetDirectoryName(copy));
			File.Copy(file, copy);
		}
	}

	// Requests still waiting for the server, and the account of the started game, are not carried into the next test.
	public void Dispose()
	{
		ServerRequestQueue.Clear();
		AccountManager.Self = null;
	}

	// The game built for development: a copy of the Resources folder whose settings file turns production off and the
	// cheats on.
	public void DevelopmentBuild()
	{
		string root = Path.Combine(data, "Resources");
		foreach (string file in Directory.GetFiles(EngineHost.ResourcesRoot, "*", SearchOption.AllDirectories))
		{
			string copy = Path.Combine(root, Path.GetRelativePath(EngineHost.ResourcesRoot, file));
			Directory.CreateDirectory(Path.GetDirectoryName(copy));
			File.Copy(file, copy);
		}
		// Written after the copy, so this settings file replaces the copied one and every other
		// file stays as shipped.
		File.WriteAllText(Path.Combine(root, "Config", "ProjectSettings.json"), "{\"isProduction\": false, \"enableCheating\": true}");
		// ResourcesRoot must point at the copy before ReadBuildSettings, or the shipped settings
		// are read again.
		EngineHost.ResourcesRoot = root;
		TestEngine.ReadBuildSettings();
	}

	// The player starts the game, waits, picks that language ("English" or "Arab") when asked, and waits for the village;
	// gives what the screen shows.
	public string Play(string language = "English")
	{
		Launcher.Start(EngineHost.ResourcesRoot, data, replies);
		// At most 40 rounds of 30 frames (1,200 frames). Each round turns a comic page and taps
		// the language button if either is on screen, so both are handled whenever they appear;
		// both calls do nothing when their object is absent.
		for (int i = 0; i < 40; i++)
		{
			EngineHost.RunFrames(30);
			ReadComic(language);
			Tap(language);
		}
		return Launcher.Screen();
	}

	// The first start's comic, while it plays: the player taps the right of the page shown to turn it (the left in Arabic,
	// whose pages turn the other way).
	public static void ReadComic(string language = "English")
	{
		// Outside a running chapter there is no comic to read, and the call returns without
		// tapping.
		Transform reader = ChapterManager.IsRunning && ChapterManager.Instance != null ? ChapterManager.Instance.transform.Find("Comic01/Reader/Text") : null;
		if (reader == null) return;
		Transform camera = reader.Find("Camera");
		// The page shown is the one whose x lies within 1 unit of the reader camera's x; between
		// pages none may match, and nothing is tapped.
		Transform page = reader.Find("Anchor/Container/Panel").Cast<Transform>().FirstOrDefault(p => Mathf.Abs(p.position.x - camera.position.x) < 1);
		if (page == null) return;
		// Arabic pages turn the other way, so the tap is on the left side of the page (x 180)
		// instead of the right (x 1100).
		UICamera.Click(page.Find("Background").gameObject, new Vector2(language == "Arab" ? 180 : 1100, 360));
	}

	// The player taps the object at that path of the village's popups' panel, and the game runs that many frames.
	public static void TapPopup(string path, int frames = 0)
	{
		GameObject button = GameObject.Find("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/PanelPopup/Popup/UIPopup/" + path);
		// Fails the test with the path instead of a null reference when the popup is not open.
		Assert.True(button != null, "nothing to tap at " + path);
		UICamera.Click(button);
		EngineHost.RunFrames(frames);
	}

	// The player taps the button of that name if the screen shows one.
	public static void Tap(string name)
	{
		foreach (GameObject root in EngineHost.Roots())
		{
			// Only the first object of that name is tapped, in the order of EngineHost.Roots; a
			// name that shows twice reaches only the first.
			Transform button = root.GetComponentsInChildren<Transform>().FirstOrDefault(t => t.name == name);
			if (button != null)
			{
				UICamera.Click(button.gameObject);
				return;
			}
		}
	}

	// A finger on the world at that screen point, held for that many frames and lifted (the launcher's touch).
	public static void Touch(Vector2 point, int frames = 1)
	{
		Launcher.Touch(point.x, point.y, frames);
		// One more frame, so the game has handled the lifted finger before the test reads the
		// screen.
		EngineHost.Frame();
	}

	// A finger dragged from one screen point to another over that many frames (the launcher's drag).
	public static void Drag(Vector2 from, Vector2 to, int frames = 10)
	{
		Launcher.Drag(from.x, from.y, to.x, to.y, frames);
		EngineHost.Frame();
	}

	// Where the player sees a point of the world (a building's position) on the screen, through the game's camera.
	public static Vector2 ScreenPoint(Vector3 world)
	{
		Vector3 point = Camera.main.WorldToScreenPoint(world);
		return new Vector2(point.x, point.y);
	}

	// Where the player sees a building of the village: the middle of its tiles.
	public static Vector2 ScreenPoint(TileObject building)
	{
		return ScreenPoint((Floor.Instance.TileToWorld(building.startTile) + Floor.Instance.TileToWorld(building.GetEndTile())) * 0.5f);
	}

	// The player presses the button of that title on the native alert shown (the launcher's alert).
	public static void Alert(string button)
	{
		Assert.True(Launcher.Alert(button), "no alert shows " + button);
		EngineHost.Frame();
	}

	// The app goes to the background and comes back (the launcher's pause and resume).
	public static void Pause(bool paused)
	{
		Launcher.Pause(paused);
		EngineHost.Frame();
	}

	// The user_service or clan_service requests of that command that the game sent.
	public static ISFSObject[] Sent(Command command)
	{
		// Only extension requests carry a commandId; logins and other requests are skipped. The
		// order is the sending order, so Last is the newest.
		return SmartFox.SentRequests.OfType<ExtensionRequest>().Select(r => r.Params).Where(p => p.GetInt("commandId") == (int)command).ToArray();
	}

	/// <summary>
	/// Reads a reply of the test's own copy, to be edited and written back with the other Reply
	/// before the game asks for it.
	/// </summary>
	public JsonNode Reply(string name)
	{
		return JsonNode.Parse(File.ReadAllText(Path.Combine(replies, name)));
	}

	/// <summary>
	/// Replaces the whole file; the game reads the new text at its next request of that reply.
	/// </summary>
	public void Reply(string name, JsonNode json)
	{
		File.WriteAllText(Path.Combine(replies, name), json.ToJsonString());
	}

	// An HTTP reply of the server as the game's StringCompressor reads it: the text's length, then the gzipped text, in base64.
	public void Compressed(string name, string json)
	{
		byte[] text = Encoding.UTF8.GetBytes(json);
		MemoryStream zipped = new MemoryStream();
		// leaveOpen keeps zipped readable after the gzip stream is closed; closing it writes the
		// end of the gzip data, so ToArray must come after this block.
		using (GZipStream gzip = new GZipStream(zipped, CompressionLevel.Optimal, true)) gzip.Write(text, 0, text.Length);
		// The prefix is the UTF-8 byte count, not the character count, as four bytes in the
		// machine's byte order: "{}" gives 2, written 02 00 00 00 on a little-endian machine.
		File.WriteAllText(Path.Combine(replies, name), Convert.ToBase64String(BitConverter.GetBytes(text.Length).Concat(zipped.ToArray()).ToArray()));
	}

}
