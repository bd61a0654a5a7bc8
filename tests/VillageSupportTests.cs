// Area 8 on the running village (jobs 103 and 105): the village camera and the fly text over the world.
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class VillageSupportTests : IDisposable
{
	readonly GameRun game = new GameRun();

	public void Dispose()
	{
		game.Dispose();
	}

	// The returning player's village, started as the player starts it, with the sign-in reminder that greets a
	// signed-out player put off by its "Later".
	GameScreen Village()
	{
		// The sign-in reminder appears for a signed-out player.
		game.Play();
		Assert.True(Global.isScreenLoaded);
		// Click returns true only if the button was found, so the reminder must have been showing.
		Assert.True(UICamera.Click(GameObject.Find("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/PanelPopup/Popup/UIPopup/PopupSignInReminder(Clone)/Content/BtnCancel")));
		EngineHost.RunFrames(10);
		return (GameScreen)Director.Instance.currentScreen;
	}

	static Camera MainCamera(GameScreen screen)
	{
		return screen.transform.Find("MainCamera").GetComponent<Camera>();
	}

	// Job 103: the village opens half zoomed; the camera glides to a building at the size asked, and never past the
	// village's edge however far the target lies.
	[Fact]
	public void CameraGlidesToATargetInsideTheVillage()
	{
		GameScreen screen = Village();
		Camera camera = MainCamera(screen);
		// Halfway between MinZ and MaxZ, to two decimal places.
		Assert.Equal((screen.gameCamera.MinZ + screen.gameCamera.MaxZ) / 2, camera.orthographicSize, 2);

		screen.gameCamera.ImpulseTo(100, -50, 150);
		EngineHost.RunFrames(90);
		// Only x and z follow the target; the camera keeps its height.
		Assert.Equal(new Vector3(100, camera.transform.position.y, -50), camera.transform.position);
		Assert.Equal(150, camera.orthographicSize, 2);

		// the edge: 512.5 + 30 minus half the screen's width at that size
		screen.gameCamera.ImpulseTo(5000, 5000, 100);
		EngineHost.RunFrames(90);
		// At orthographic size 100 the half width is 100 · 1280/720 ≈ 177.78, so x stops at 512.5
		// − 177.78 ≈ 334.72.
		Assert.Equal(512.5f - 1280 * 0.5f * 100 / 360f, camera.transform.position.x, 2);
		// 384.5 + 30 − 100 = 314.5, with 100 being half the height at size 100.
		Assert.Equal(384.5f + 30 - 100, camera.transform.position.z, 2);
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 103: a shake moves the camera about for its duration and leaves it where it was.
	[Fact]
	public void ShakeMovesTheCameraAndSettlesBack()
	{
		GameScreen screen = Village();
		Transform camera = MainCamera(screen).transform;
		Vector3 before = camera.position;

		screen.gameCamera.Shake(1f, new Vector3(20, 0, 20));
		float moved = 0;
		// The largest offset over 20 frames is kept, because any single frame may land close to
		// the start.
		for (int i = 0; i < 20; i++)
		{
			EngineHost.Frame();
			moved = Mathf.Max(moved, Vector3.Distance(before, camera.position));
		}
		Assert.True(moved > 1, "the camera did not shake: " + moved);
		EngineHost.RunFrames(30);
		// MoveCamera leaves out a move that hardly changes the camera's distance from the origin (500 up)
		Assert.True(Vector3.Distance(before, camera.position) < 0.6f, "the camera did not settle back: " + before + " -> " + camera.position);
	}

	// Job 105: fly text over the village shows its text, rises, fades and goes.
	[Fact]
	public void FlyTextRisesFadesAndGoes()
	{
		Village();
		HUDRoot.Instance.AddFlyText(new Vector3(10, 0, 10), "+250", Color.yellow, 0f, 1f, true);
		EngineHost.Frame();
		// Single also checks that only one label shows the text.
		UILabel label = EngineHost.Roots().SelectMany(r => r.GetComponentsInChildren<UILabel>()).Single(l => l.text == "+250");
		Vector3 start = label.transform.position;
		float alpha = label.alpha;

		EngineHost.RunFrames(15);
		Assert.True(label.transform.position.y > start.y, "the text did not rise: " + start + " -> " + label.transform.position);
		Assert.True(label.alpha < alpha, "the text did not fade: " + alpha + " -> " + label.alpha);

		EngineHost.RunFrames(60);
		// After 76 frames the text is gone from the screen dump.
		Assert.DoesNotContain("\"+250\"", Launcher.Screen());
		Assert.Empty(EngineHost.Exceptions);
	}
}
