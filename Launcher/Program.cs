// The host's part of starting the game, as Unity would: settings, the scenes' root objects, the frame loop, and a
// player's commands read from standard input: frames N, click <path>, type <path> <text>, screen, quit.
using System;
using System.IO;
using System.Text;
using UnityEngine;

public static class Launcher
{
	// Options: --replies <folder> (the server's answers; default the example Launcher/replies), --data <folder> (saved player data), --quiet.
	public static void Main(string[] args)
	{
		string replies = null;
		string data = Path.Combine(Path.GetTempPath(), "game-data");
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--replies" && i + 1 < args.Length) replies = args[++i];
			else if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
			else if (args[i] == "--quiet") EngineHost.QuietLog = true;
		}
		Start(Find(Path.Combine("001_Assets", "Resources")), data, replies ?? Find(Path.Combine("Launcher", "replies")));
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			if (!Command(line.Trim(), Console.Out)) break;
		}
	}

	// Sets the stand-ins' settings, registers the scenes and loads the first one, as the player starts.
	public static void Start(string resourcesRoot, string dataFolder, string repliesFolder)
	{
		EngineHost.Reset();
		EngineHost.ResourcesRoot = resourcesRoot;
		EngineHost.PersistentDataPath = dataFolder;
		EngineHost.PlayerPrefsPath = Path.Combine(dataFolder, "PlayerPrefs.txt");
		EngineHost.ScreenWidth = 1280;
		EngineHost.ScreenHeight = 720;
		Sfs2X.SmartFox.RepliesFolder = repliesFolder;
		EngineHost.FileRoot = repliesFolder ?? "";
		EngineHost.RegisterScene("Splash", BuildSplash);
		EngineHost.RegisterScene("Game", BuildGame);
		Application.LoadLevel("Splash");
		EngineHost.Frame();
	}

	// The Splash scene: the object with SceneDirector and its logo.
	static void BuildSplash()
	{
		GameObject director = new GameObject("SceneDirector");
		GameObject logo = new GameObject("Logo");
		logo.transform.parent = director.transform;
		logo.AddComponent<UISprite>().spriteName = "Splash_UHD";
		director.AddComponent<SceneDirector>().logoGameObject = logo;
		SpriteAnimations();
	}

	// The scene's SpriteAnimationManager with every character's animation libraries (Prefabs/Units/<name>/<name>_SA_lvl<n>)
	// and materials, as the editor fills it, and each character's views with their animators and shadows found, as the
	// editor bakes them.
	static void SpriteAnimations()
	{
		SpriteAnimationManager manager = new GameObject("SpriteAnimationManager").AddComponent<SpriteAnimationManager>();
		string units = Path.Combine(EngineHost.ResourcesRoot, "Prefabs", "Units");
		string[] folders = Directory.Exists(units) ? Directory.GetDirectories(units) : new string[0];
		Array.Sort(folders, StringComparer.Ordinal);
		foreach (string unit in folders)
		{
			string name = Path.GetFileName(unit);
			string folder = "Prefabs/Units/" + name;
			string[] libraries = Directory.GetFiles(unit, name + "_SA_lvl*.prefab");
			Array.Sort(libraries, StringComparer.Ordinal);
			foreach (string library in libraries)
			{
				string libraryName = Path.GetFileNameWithoutExtension(library);
				manager.AddToUnit(libraryName, Resources.Load<tk2dSpriteAnimation>(folder + "/" + libraryName), folder);
			}
			GameObject animator = Resources.Load<GameObject>(folder + "/Animator_lvl1");
			if (animator != null && animator.GetComponent<SpriteAnimationCache>() != null)
			{
				animator.GetComponent<SpriteAnimationCache>().FindAnimators(animator);
			}
			GameObject character = Resources.Load<GameObject>("Prefabs/Screens/Common/Characters/" + name);
			if (character != null && character.GetComponent<DortefenCharacter>() != null)
			{
				character.GetComponent<DortefenCharacter>().shadows = character.GetComponentsInChildren<ShadowClient>();
			}
		}
	}

	// The Game scene: the Director under MiscObjects, with the managers the screens reach.
	static void BuildGame()
	{
		GameObject misc = new GameObject("MiscObjects");
		GameObject director = new GameObject("Director");
		director.transform.parent = misc.transform;
		new GameObject("Container").transform.parent = director.transform;
		View("Prefabs/Screens/Common/ScreenDim").transform.parent = director.transform;
		GameObject managers = new GameObject("Manager");
		managers.transform.parent = misc.transform;
		managers.AddComponent<GameData>();
		managers.AddComponent<MaterialManager>();
		managers.AddComponent<NotificationManager>();
		managers.AddComponent<Manager>();
		GameObject server = new GameObject("SFSConnector");
		server.transform.parent = misc.transform;
		server.AddComponent<SFSConnector>();
		server.AddComponent<AccountManager>();
		View("Prefabs/Screens/Common/Misc/UIClouds");
		director.AddComponent<Director>();
	}

	// An object of the scene, made from its view and named as in the scene.
	static GameObject View(string path)
	{
		GameObject go = (GameObject)UnityEngine.Object.Instantiate(Resources.Load(path));
		go.name = path.Substring(path.LastIndexOf('/') + 1);
		return go;
	}

	// Runs one command; false on quit.
	public static bool Command(string line, TextWriter output)
	{
		string[] parts = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
		if (parts.Length == 0) return true;
		switch (parts[0])
		{
		case "frames":
			EngineHost.RunFrames(parts.Length > 1 ? int.Parse(parts[1]) : 1);
			break;
		case "click":
			output.WriteLine(UICamera.Click(parts.Length > 1 ? GameObject.Find(parts[1]) : null) ? "clicked" : "no such active object");
			EngineHost.Frame();
			break;
		case "type":
			output.WriteLine(UICamera.Type(parts.Length > 1 ? GameObject.Find(parts[1]) : null, parts.Length > 2 ? parts[2] : "") ? "typed" : "no such input");
			EngineHost.Frame();
			break;
		case "push":
			output.WriteLine(Sfs2X.SmartFox.Push(parts.Length > 1 ? parts[1] : "") ? "pushed" : "no such reply");
			EngineHost.Frame();
			break;
		case "screen":
			output.Write(Screen());
			break;
		case "quit":
			return false;
		default:
			output.WriteLine("commands: frames N, click <path>, type <path> <text>, screen, quit");
			break;
		}
		return !EngineHost.QuitRequested;
	}

	// The active objects that show something: labels with their text, sprites (of the interface and of the village) with their name, and an open alert.
	public static string Screen()
	{
		StringBuilder text = new StringBuilder();
		foreach (GameObject root in EngineHost.Roots())
		{
			foreach (UIWidget widget in root.GetComponentsInChildren<UIWidget>())
			{
				if (!widget.isVisible) continue;
				UILabel label = widget as UILabel;
				UISprite sprite = widget as UISprite;
				if (label != null && label.text != "") text.AppendLine(PathOf(widget.transform) + " \"" + label.text + "\"");
				else if (sprite != null && sprite.spriteName != "") text.AppendLine(PathOf(widget.transform) + " [" + sprite.spriteName + "]");
			}
			foreach (tk2dBaseSprite sprite in root.GetComponentsInChildren<tk2dBaseSprite>())
			{
				Renderer renderer = sprite.GetComponent<Renderer>();
				if (renderer != null && !renderer.enabled || string.IsNullOrEmpty(sprite.spriteName)) continue;
				text.AppendLine(PathOf(sprite.transform) + " [" + sprite.spriteName + "]");
			}
		}
		if (MyAndroidPlugins.LastAlert != null) text.AppendLine("alert: " + string.Join(" | ", MyAndroidPlugins.LastAlert));
		return text.ToString();
	}

	static string PathOf(Transform t)
	{
		return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
	}

	// A folder of the repository (the game's Resources, the example replies), found from the working folder or the program's folder upwards.
	static string Find(string folder)
	{
		foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
		{
			for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
			{
				string path = Path.Combine(dir.FullName, folder);
				if (Directory.Exists(path)) return path;
			}
		}
		return folder;
	}
}
