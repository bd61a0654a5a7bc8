using System;
using System.IO;
using System.Linq;
using Boomlagoon.JSON;
using UnityEngine;
using Xunit;

// Area 7, job 90: the story comic that a new player sees on the splash screen (chapter view Prefabs/Chapters/Comic01).
public class ComicTests : IDisposable
{
	const string Reader = "Comic01/Reader/";

	public void Dispose()
	{
		ChapterManager.Reset();
		// Clears the handler a test adds, so a later test's completion does not set an earlier
		// test's flag.
		ChapterManager.onChapterCompleted = null;
		ChapterManager.ChapterManagerData = ChapterManager.ChapterManagerTemp = null;
	}

	// A new player starts the game: the logo plays, the game signs in and asks for a language, English is picked, and
	// the splash screen starts the comic.
	static ChapterManager OpenComic()
	{
		string data = TestEngine.Fresh();
		// the game's static state from an earlier start in this process, cleared as the game's own restart clears it
		MyPoolManager.alreadyInit = false;
		BundleManager.IsLoaded = false;
		Global.Reset();
		AccountManager.Reset();
		SFSConnector.ResetStatic();
		ChapterManager.ChapterManagerData = ChapterManager.ChapterManagerTemp = null;
		ChapterManager.IsFirstStart = true;
		string source = Path.Combine(TestEngine.Repo, "Launcher", "replies");
		string replies = Path.Combine(data, "replies");
		// File.Copy does not overwrite, so it throws if a reply file already exists under the data
		// folder.
		foreach (string f in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
		{
			string copy = Path.Combine(replies, Path.GetRelativePath(source, f));
			Directory.CreateDirectory(Path.GetDirectoryName(copy));
			File.Copy(f, copy);
		}
		Launcher.Start(EngineHost.ResourcesRoot, data, replies);
		// Up to 40 rounds of 30 frames; "English" is clicked whenever it exists, since the
		// language prompt shows at no fixed frame, and the loop stops once the comic runs.
		for (int i = 0; i < 40 && !ChapterManager.IsRunning; i++)
		{
			EngineHost.RunFrames(30);
			Transform english = EngineHost.Roots().SelectMany(r => r.GetComponentsInChildren<Transform>()).FirstOrDefault(t => t.name == "English");
			if (english != null) UICamera.Click(english.gameObject);
		}
		EngineHost.RunFrames(10);
		return ChapterManager.Instance;
	}

	// A touch on the text page shown, as NGUI delivers it: pressed at x, dragged by each step, released.
	static void Touch(float x, params float[] drags)
	{
		GameObject page = Shown().Find("Background").gameObject;
		// Only x and the horizontal drags vary between touches; y stays at 360.
		UICamera.lastTouchPosition = new Vector2(x, 360);
		page.SendMessage("OnPress", true);
		foreach (float dx in drags)
		{
			UICamera.lastTouchPosition += new Vector2(dx, 0);
			page.SendMessage("OnDrag", new Vector2(dx, 0));
		}
		page.SendMessage("OnPress", false);
		// Frames for the page move to settle before Shown or Progress is read.
		EngineHost.RunFrames(15);
	}

	// The text page under the text camera.
	static Transform Shown()
	{
		Transform camera = Part("Text/Camera");
		// The shown page is the panel within 1 unit of the camera's x; First throws if the camera
		// is between pages.
		return Part("Text/Anchor/Container/Panel").Cast<Transform>().First(p => Mathf.Abs(p.position.x - camera.position.x) < 1);
	}

	// The words under the picture of the text page shown.
	static string Text()
	{
		return Shown().Find("BottomPanel/Text").GetComponentInChildren<UILabel>().text;
	}

	static Transform Part(string path)
	{
		// Null without a running chapter, so the helpers built on it throw then.
		return ChapterManager.Instance == null ? null : ChapterManager.Instance.transform.Find(Reader + path);
	}

	static float Progress()
	{
		return Part("Text/Camera/ProgressBar/Foreground").GetComponent<UISprite>().fillAmount;
	}

	[Fact]
	public void TheComicPagesOnByTapsAndSwipesAndItsEndMovesTheSplashOn()
	{
		ChapterManager chapter = OpenComic();
		bool moved = false;
		ChapterManager.onChapterCompleted += () => moved = true;

		Assert.True(ChapterManager.IsRunning);
		Assert.Empty(EngineHost.Exceptions);
		Assert.Equal("00.00_TextPage", Shown().name);
		Assert.Equal("Long ago, our people lived in peace by the oasis.", Text());
		// Progress grows by 0.25 a page, so the fourth page shows 1.0 and one tap past it ends the
		// comic.
		Assert.Equal(0.25f, Progress());

		Touch(1100);
		Assert.Equal("00.01_TextPage", Shown().name);
		Assert.Equal("The elders kept the wells full and the palms green.", Text());
		Assert.Equal(0.5f, Progress());

		Touch(900, -20, -20, -20);
		Assert.Equal("01.00_TextPage", Shown().name);
		Assert.Equal("Then the raiders came from the desert, and took everything.", Text());
		Assert.Equal(0.75f, Progress());

		Touch(1100);
		Touch(1100);
		EngineHost.RunFrames(60);

		Assert.False(ChapterManager.IsRunning);
		Assert.True(moved);
		Assert.Null(GameObject.Find("MiscObjects/Director/Container/SplashScreen/Loading/" + Reader));
		// the progress outlives the village's load, so the comic is not played again
		ChapterManager.Load(JSONObject.Parse("{\"Completed\":\"\",\"Chapter\":\"Tutorial\",\"Action\":0}"));
		Assert.True(ChapterManager.IsChapterCompleted("Comic01"));
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void ATapInTheMiddleOrABackSwipeStaysAndTheFirstComicCannotBeSkipped()
	{
		OpenComic();
		Assert.False(Part("Text/Camera/BtnSkip").gameObject.activeSelf);

		Touch(640);
		Assert.Equal("00.00_TextPage", Shown().name);

		Touch(1100);
		Touch(300, 20, 20, 20);
		Assert.Equal("00.01_TextPage", Shown().name);
		Assert.Equal(0.5f, Progress());
		Assert.True(ChapterManager.IsRunning);
		Assert.Empty(EngineHost.Exceptions);
	}
}
