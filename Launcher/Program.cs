// The host's part of starting the game, as Unity would: settings, the scenes' root objects, the frame loop, and a
// player's commands read from standard input: frames N, click <path> [x y], click x y, type <path> <text>, touch x y [frames],
// drag x1 y1 x2 y2 [frames], drag <path> dx dy [frames], pinch x y d1 d2 [frames], alert <button>, pause, resume,
// push <file>, screen, quit.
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

	// The Game scene: the Director under MiscObjects, with the managers the screens reach, and the error log's handler.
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
		server.AddComponent<CountryInforHelper>();
		View("Prefabs/Screens/Common/Misc/UIClouds");
		new GameObject("GlobalExceptionHandler").AddComponent<GlobalExceptionHandler>();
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
		case "click" when parts.Length > 2 && float.TryParse(parts[1], out _):
			Vector2 at = new Vector2(Number(parts[1]), Number(parts[2]));
			output.WriteLine(UICamera.Click(UICamera.Hit(at), at) ? "clicked" : "nothing to tap there");
			EngineHost.Frame();
			break;
		case "click":
			string[] point = parts.Length > 2 ? parts[2].Split(' ', StringSplitOptions.RemoveEmptyEntries) : new string[0];
			GameObject clicked = parts.Length > 1 ? GameObject.Find(parts[1]) : null;
			bool delivered = point.Length == 2 ? UICamera.Click(clicked, new Vector2(Number(point[0]), Number(point[1]))) : UICamera.Click(clicked);
			output.WriteLine(delivered ? "clicked" : "no such active object");
			EngineHost.Frame();
			break;
		case "type":
			output.WriteLine(UICamera.Type(parts.Length > 1 ? GameObject.Find(parts[1]) : null, parts.Length > 2 ? parts[2] : "") ? "typed" : "no such input");
			EngineHost.Frame();
			break;
		case "drag" when parts.Length > 2 && !float.TryParse(parts[1], out _):
			string[] move = parts[2].Split(' ', StringSplitOptions.RemoveEmptyEntries);
			bool dragged = move.Length >= 2 && UICamera.Drag(GameObject.Find(parts[1]), new Vector2(Number(move[0]), Number(move[1])), move.Length > 2 ? (int)Number(move[2]) : 10);
			output.WriteLine(dragged ? "dragged" : "no such active object");
			EngineHost.Frame();
			break;
		case "touch":
		case "drag":
		case "pinch":
			float[] numbers = Array.ConvertAll(line.Substring(parts[0].Length).Split(' ', StringSplitOptions.RemoveEmptyEntries), Number);
			if (parts[0] == "touch" && numbers.Length >= 2) Touch(numbers[0], numbers[1], numbers.Length > 2 ? (int)numbers[2] : 1);
			else if (parts[0] == "drag" && numbers.Length >= 4) Drag(numbers[0], numbers[1], numbers[2], numbers[3], numbers.Length > 4 ? (int)numbers[4] : 10);
			else if (parts[0] == "pinch" && numbers.Length >= 4) Pinch(numbers[0], numbers[1], numbers[2], numbers[3], numbers.Length > 4 ? (int)numbers[4] : 10);
			else output.WriteLine("touch x y [frames], drag x1 y1 x2 y2 [frames], drag <path> dx dy [frames], pinch x y d1 d2 [frames]");
			EngineHost.Frame();
			break;
		case "alert":
			output.WriteLine(Alert(line.Substring(5).Trim()) ? "pressed" : "no such alert button");
			EngineHost.Frame();
			break;
		case "pause":
		case "resume":
			Pause(parts[0] == "pause");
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
			output.WriteLine("commands: frames N, click <path> [x y], click x y, type <path> <text>, touch x y [frames], drag x1 y1 x2 y2 [frames], drag <path> dx dy [frames], pinch x y d1 d2 [frames], alert <button>, pause, resume, push <file>, screen, quit");
			break;
		}
		return !EngineHost.QuitRequested;
	}

	// A finger on the screen at x, y (pixels from the bottom left), held for that many frames and lifted: the device's
	// touches, one frame each, as Input reports them.
	public static void Touch(float x, float y, int frames)
	{
		Finger(TouchPhase.Began, x, y, Vector2.zero);
		for (int i = 1; i < frames; i++) Finger(TouchPhase.Stationary, x, y, Vector2.zero);
		Finger(TouchPhase.Ended, x, y, Vector2.zero);
	}

	// A finger put down at x1, y1, moved in even steps over that many frames to x2, y2, and lifted there.
	public static void Drag(float x1, float y1, float x2, float y2, int frames)
	{
		frames = Math.Max(frames, 1);
		Vector2 step = new Vector2((x2 - x1) / frames, (y2 - y1) / frames);
		Finger(TouchPhase.Began, x1, y1, Vector2.zero);
		for (int i = 1; i <= frames; i++) Finger(TouchPhase.Moved, x1 + step.x * i, y1 + step.y * i, step);
		Finger(TouchPhase.Ended, x2, y2, Vector2.zero);
	}

	// Two fingers put down level with each other on either side of x, y, d1 apart, moved in even steps over that many
	// frames until they are d2 apart, and lifted: apart to zoom in, together to zoom out.
	public static void Pinch(float x, float y, float d1, float d2, int frames)
	{
		frames = Math.Max(frames, 1);
		float step = (d2 - d1) / 2 / frames;
		Fingers(TouchPhase.Began, x, y, d1 / 2, 0);
		for (int i = 1; i <= frames; i++) Fingers(TouchPhase.Moved, x, y, d1 / 2 + step * i, step);
		Fingers(TouchPhase.Ended, x, y, d2 / 2, 0);
	}

	static void Finger(TouchPhase phase, float x, float y, Vector2 delta)
	{
		EngineHost.SetTouches(FingerAt(0, phase, x, y, delta));
		EngineHost.Frame();
	}

	static void Fingers(TouchPhase phase, float x, float y, float half, float step)
	{
		EngineHost.SetTouches(FingerAt(0, phase, x - half, y, new Vector2(-step, 0)), FingerAt(1, phase, x + half, y, new Vector2(step, 0)));
		EngineHost.Frame();
	}

	static Touch FingerAt(int finger, TouchPhase phase, float x, float y, Vector2 delta)
	{
		return new Touch { fingerId = finger, phase = phase, position = new Vector2(x, y), rawPosition = new Vector2(x, y), deltaPosition = delta, deltaTime = Time.deltaTime, tapCount = 1 };
	}

	// The player presses the button of that title on the native alert shown: the alert closes, and the device hands the
	// title to the game's CustomAlertManager. False when no alert shows that button.
	public static bool Alert(string button)
	{
		string[] alert = MyAndroidPlugins.LastAlert;
		if (alert == null || Array.IndexOf(alert, button, 2) < 0) return false;
		MyAndroidPlugins.HideAlert();
		CustomAlertManager manager = UnityEngine.Object.FindObjectOfType<CustomAlertManager>();
		if (manager != null) manager.gameObject.SendMessage("alertViewClickedButton", button);
		return true;
	}

	// The app goes to the background (true) or comes back (false): the scene's scripts get OnApplicationPause.
	public static void Pause(bool paused)
	{
		foreach (GameObject root in EngineHost.Roots())
		{
			root.BroadcastMessage("OnApplicationPause", paused, SendMessageOptions.DontRequireReceiver);
		}
	}

	static float Number(string text)
	{
		float number;
		return float.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out number) ? number : 0;
	}

	// The active objects that show something: labels with their text, sprites (of the interface and of the village) with
	// their name, the village's with their screen point too, and an open alert. A label or sprite outside the views of the
	// cameras (under none of them, and in none's screen rectangle) is left out; one of the interface whose path names an
	// object before it too has the screen point where it shows, for `click x y`.
	public static string Screen()
	{
		StringBuilder text = new StringBuilder();
		foreach (GameObject root in EngineHost.Roots())
		{
			foreach (UIWidget widget in root.GetComponentsInChildren<UIWidget>())
			{
				if (!widget.isVisible || widget.GetComponentInParent<Camera>() == null && !EngineHost.InView(Camera.allCameras, widget.gameObject.layer, widget.worldCorners)) continue;
				UILabel label = widget as UILabel;
				UISprite sprite = widget as UISprite;
				string path = PathOf(widget.transform);
				string at = GameObject.Find(path) == widget.gameObject ? "" : At(UICamera.CameraOf(widget.gameObject), widget.transform.position);
				if (label != null && label.text != "") text.AppendLine(path + " \"" + label.text + "\"" + at);
				else if (sprite != null && sprite.spriteName != "") text.AppendLine(path + " [" + sprite.spriteName + "]" + at);
			}
			foreach (tk2dBaseSprite sprite in root.GetComponentsInChildren<tk2dBaseSprite>())
			{
				Renderer renderer = sprite.GetComponent<Renderer>();
				if (renderer != null && !renderer.enabled || string.IsNullOrEmpty(sprite.spriteName)) continue;
				text.AppendLine(PathOf(sprite.transform) + " [" + sprite.spriteName + "]" + At(Camera.main, sprite.transform.position));
			}
		}
		if (MyAndroidPlugins.LastAlert != null) text.AppendLine("alert: " + string.Join(" | ", MyAndroidPlugins.LastAlert));
		return text.ToString();
	}

	// Where a point of the world shows on the screen, through that camera (the main camera: the village's or the fight's).
	static string At(Camera camera, Vector3 world)
	{
		if (camera == null) return "";
		Vector3 point = camera.WorldToScreenPoint(world);
		return " at " + Mathf.RoundToInt(point.x) + "," + Mathf.RoundToInt(point.y);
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
