// Jobs 17, 101, 103 and 104 on the running village: a player's finger on the world (the launcher's touch and drag) reaches
// the buildings, the floor and the camera.
using System;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

public class TouchTests : IDisposable
{
	const string UI = "MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/";
	const string Village = "MiscObjects/Director/Container/GameScreen/ObjectManager/";
	/// <summary>
	/// The "Later" button of the Google Play sign-in reminder.
	/// </summary>
	const string Later = UI + "PanelPopup/Popup/UIPopup/PopupSignInReminder(Clone)/Content/BtnCancel";
	const string ActionBar = UI + "PanelPopup/UIObjectInfoPanel/Buttons/INFO/Label \"Info\"";

	readonly GameRun game = new GameRun();

	public void Dispose()
	{
		game.Dispose();
	}

	// The returning player's village, with the Google Play reminder that greets a signed-out player put off by "Later".
	TileObject Start(TileObject.Type type)
	{
		game.Play();
		// The click's result is asserted, so a reminder that never opened fails here and not in a
		// later assertion.
		Assert.True(UICamera.Click(GameObject.Find(Later)));
		EngineHost.RunFrames(10);
		// First throws if the village has no object of that type.
		return ObjectManager.Instance.tileObjects.First(t => t.type == type);
	}

	static Transform Camera()
	{
		return Director.Instance.currentScreen.transform.Find("MainCamera");
	}

	// Jobs 103 and 104: while the reminder is open the camera stays put; once "Later" has put it off, the world takes
	// the finger again: a tap on the town hall's tiles selects it (its name and level over it, its action bar below).
	[Fact]
	public void AfterTheRemindersLaterATapSelectsABuilding()
	{
		game.Play();
		TileObject townHall = ObjectManager.Instance.tileObjects.First(t => t.type == TileObject.Type.TOWN_HALL);
		Vector3 before = Camera().position;
		// The reminder is still open, so this drag must leave the camera where it was.
		GameRun.Drag(new Vector2(640, 360), new Vector2(540, 300), 10);
		EngineHost.RunFrames(10);
		Assert.Equal(before, Camera().position);

		Assert.True(UICamera.Click(GameObject.Find(Later)));
		EngineHost.RunFrames(10);
		// After "Later" no popup may be opening, or the tap below would not reach the world.
		Assert.False(Global.openingPopup);
		GameRun.Touch(GameRun.ScreenPoint(townHall));
		EngineHost.RunFrames(5);

		string screen = Launcher.Screen();
		Assert.Contains(ActionBar, screen);
		Assert.Contains(UI + "PanelPopup/UIObjectInfoPanel/Buttons/UPGRADE_GOLD/Label \"Upgrade\"", screen);
		Assert.Contains(Village + "TownHall/TownHall/NameLabel/UILabel \"Town Hall\"", screen);
		Assert.Contains(Village + "TownHall/TownHall/LevelLabel/UILabel \"Level 2\"", screen);
		Assert.Same(townHall, ObjectManager.Instance.currentObject);
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 17: a tap on the bare floor puts the selected building down; a tap on another building selects that one.
	[Fact]
	public void TapOnTheFloorPutsTheSelectionDown()
	{
		TileObject townHall = Start(TileObject.Type.TOWN_HALL);
		TileObject hut = ObjectManager.Instance.tileObjects.First(t => t.type == TileObject.Type.BUILDERS_HUT);
		GameRun.Touch(GameRun.ScreenPoint(townHall));
		EngineHost.RunFrames(5);
		Assert.Contains(ActionBar, Launcher.Screen());

		// The test relies on tile (25, 50) being bare floor in the saved village.
		GameRun.Touch(GameRun.ScreenPoint(Floor.Instance.TileToWorld(25, 50)));
		EngineHost.RunFrames(5);
		Assert.DoesNotContain(ActionBar, Launcher.Screen());
		Assert.Null(ObjectManager.Instance.currentObject);

		GameRun.Touch(GameRun.ScreenPoint(hut));
		EngineHost.RunFrames(5);
		Assert.Same(hut, ObjectManager.Instance.currentObject);
		Assert.Contains(Village + "BuildersHut/BuildersHut/NameLabel/UILabel \"Builder's Hut\"", Launcher.Screen());
		// Only one building shows its name label at a time.
		Assert.DoesNotContain(Village + "TownHall/TownHall/NameLabel/UILabel", Launcher.Screen());
	}

	// Job 104: a finger that moves across a building pans instead of tapping it.
	[Fact]
	public void AFingerThatMovesDoesNotSelect()
	{
		TileObject townHall = Start(TileObject.Type.TOWN_HALL);
		Vector2 at = GameRun.ScreenPoint(townHall);

		// 60 pixels to the right over 5 steps, well past what still counts as a tap.
		GameRun.Drag(at, at + new Vector2(60, 0), 5);
		EngineHost.RunFrames(5);

		Assert.Null(ObjectManager.Instance.currentObject);
		Assert.DoesNotContain(ActionBar, Launcher.Screen());
	}

	// Job 103: a drag moves the village with the finger; dragged on and on, the camera stops at the village's edge
	// (512.5 wide and 384.5 + 30 high from the middle, less half the screen at the camera's size).
	[Fact]
	public void DragPansTheCameraUpToItsLimit()
	{
		Start(TileObject.Type.TOWN_HALL);
		Transform camera = Camera();
		Vector3 before = camera.position;

		GameRun.Drag(new Vector2(640, 360), new Vector2(540, 300), 10);
		EngineHost.RunFrames(30);
		Assert.True(camera.position.x > before.x + 20, "the camera did not follow the finger: " + before + " -> " + camera.position);
		Assert.True(camera.position.z > before.z + 10, "the camera did not follow the finger: " + before + " -> " + camera.position);

		float size = camera.GetComponent<UnityEngine.Camera>().orthographicSize;
		// 640/360 is the screen's half width over its half height, so 640 * size / 360 is half the
		// view's width in world units. With size 200: right = 512.5 - 355.6 = 156.9 and top =
		// 414.5 - 200 = 214.5.
		float right = 512.5f - 640 * size / 360, top = 384.5f + 30 - size;
		for (int i = 0; i < 8; i++)
		{
			// This drag moves the camera the same way as the first one, towards larger x and z;
			// eight of them reach the edge, and each is checked so the camera never overshoots.
			GameRun.Drag(new Vector2(1000, 600), new Vector2(200, 100), 80);
			EngineHost.RunFrames(30);
			Assert.InRange(camera.position.x, before.x, right);
			Assert.InRange(camera.position.z, before.z, top);
		}
		Assert.InRange(camera.position.x, right - 10, right);
		Assert.InRange(camera.position.z, top - 10, top);

		// The opposite drag; the camera must leave the edge by more than 100.
		GameRun.Drag(new Vector2(200, 100), new Vector2(1000, 600), 10);
		EngineHost.RunFrames(30);
		Assert.True(camera.position.x < right - 100, "the camera did not come back: " + camera.position);
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 103 after a popup: a building's Info popup, closed by its close button, gives the village back the finger; a drag
	// moves the camera again.
	[Fact]
	public void AfterABuildingsPopupClosesADragPans()
	{
		TileObject townHall = Start(TileObject.Type.TOWN_HALL);
		GameRun.Touch(GameRun.ScreenPoint(townHall));
		EngineHost.RunFrames(10);
		GameRun.Tap("INFO");
		EngineHost.RunFrames(30);
		// The popup is closed by its own close button, not by a tap on the world.
		GameRun.TapPopup("PopupInfo/BtnClose", 30);

		Vector3 before = Camera().position;
		GameRun.Drag(new Vector2(300, 600), new Vector2(100, 500), 10);
		EngineHost.RunFrames(10);
		Assert.NotEqual(before, Camera().position);
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 103: two fingers moved apart zoom the village in, moved together zoom it out; pinched on and on, the zoom stops
	// at the camera's limits (the closest give a little, up to 25).
	[Fact]
	public void PinchZoomsWithinTheLimits()
	{
		Start(TileObject.Type.TOWN_HALL);
		UnityEngine.Camera camera = Camera().GetComponent<UnityEngine.Camera>();
		GameCamera limits = ((GameScreen)Director.Instance.CurrentScreen).gameCamera;
		float before = camera.orthographicSize;

		// The fingers go from 100 apart to 400 apart around the screen's middle.
		Launcher.Pinch(640, 360, 100, 400, 10);
		EngineHost.RunFrames(30);
		Assert.True(camera.orthographicSize < before - 10, "no zoom in: " + before + " -> " + camera.orthographicSize);
		for (int i = 0; i < 6; i++)
		{
			Launcher.Pinch(640, 360, 100, 600, 10);
			EngineHost.RunFrames(30);
		}
		// The zoom may go up to 25 below MinZ, never above it.
		Assert.InRange(camera.orthographicSize, limits.MinZ - 25, limits.MinZ);

		// Fingers brought together, from 400 apart to 100.
		Launcher.Pinch(640, 360, 400, 100, 10);
		EngineHost.RunFrames(30);
		Assert.True(camera.orthographicSize > limits.MinZ + 10, "no zoom out: " + camera.orthographicSize);
		for (int i = 0; i < 8; i++)
		{
			Launcher.Pinch(640, 360, 600, 100, 10);
			EngineHost.RunFrames(30);
		}
		// xUnit's precision 1 compares the two after rounding to one decimal place.
		Assert.Equal(limits.MaxZ, camera.orthographicSize, 1);
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 101: a cannon turns now and then while it is seen (its turned frames show mirrored or not); zoomed in and panned
	// off the screen it is not seen and stops turning, and panned back it is seen and turns again.
	[Fact]
	public void ACannonOffTheScreenStopsTurning()
	{
		JsonNode load = game.Reply("user_service.80.json");
		// The saved village gets a cannon as tile4, and nTiles goes up to 5 with it.
		load["gameState"]["Objects"]["tile4"] = JsonNode.Parse("{\"ty\": " + (int)TileObject.Type.CANNON + ", \"uId\": \"cn-1\", \"ti\": [40, 46, " + (int)BuildingReference.ListType.DEFENSES + ", 1, false, \"null\"]}");
		load["gameState"]["Objects"]["nTiles"] = 5;
		game.Reply("user_service.80.json", load);
		TileObject cannon = Start(TileObject.Type.CANNON);
		BuildingSpriteVisibleCheck sprite = cannon.GetComponentInChildren<BuildingSpriteVisibleCheck>();
		Transform mirror = sprite.transform.parent.Find("MirrorObject");
		// Counts the frames, out of 900, in which the mirror's x scale flips; each flip is one
		// turn.
		int Turns()
		{
			int turns = 0;
			for (int i = 0; i < 900; i++)
			{
				float was = mirror.localScale.x;
				EngineHost.Frame();
				if (mirror.localScale.x != was) turns++;
			}
			return turns;
		}
		Assert.True(sprite.isVisible);
		Assert.NotEqual(0, Turns());

		// Two pinches zoom in far enough that one drag can take the cannon off the screen.
		for (int i = 0; i < 2; i++)
		{
			Launcher.Pinch(640, 360, 100, 600, 10);
			EngineHost.RunFrames(30);
		}
		GameRun.Drag(new Vector2(1200, 100), new Vector2(100, 700));
		EngineHost.RunFrames(30);
		Assert.False(sprite.isVisible);
		Assert.Equal(0, Turns());

		GameRun.Drag(new Vector2(100, 700), new Vector2(1200, 100));
		EngineHost.RunFrames(30);
		Assert.True(sprite.isVisible);
		Assert.NotEqual(0, Turns());
		Assert.Empty(EngineHost.Exceptions);
	}

	// Job 17 in a fight: a tap on the bare floor drops one troop of the chosen kind there, and so does a finger held
	// less than 0.6 s; held longer it drops one every 0.1 s from then on (a second: 0.6, 0.7, 0.8, 0.9 and 1.0 s) and
	// one more as it lifts.
	[Fact]
	public void InAFightATapDropsATroopAndAHoldDropsMore()
	{
		BattleTests.Army(game, "10, 5");
		BattleTests.OpenAttack(game);
		Assert.NotNull(BattleTests.FindMatch());
		EngineHost.RunFrames(60);
		string count = BattleTests.Fight + "MainUI/SetFight/BottomBar/UnitGrid/01_1/Unit/Label";
		Assert.Equal("x10", BattleTests.Label(count));
		// A floor tile where the fight lets troops drop.
		Vector2 edge = GameRun.ScreenPoint(Floor.Instance.TileToWorld(24, 40));

		GameRun.Touch(edge);
		EngineHost.RunFrames(5);
		Assert.Equal("x9", BattleTests.Label(count));

		// A hold of 15 frames is 0.5 s at 30 frames a second, under 0.6 s, so it drops a single
		// troop: 9 → 8.
		GameRun.Touch(edge, 15);
		EngineHost.RunFrames(5);
		Assert.Equal("x8", BattleTests.Label(count));

		// A hold of 30 frames (1.0 s) drops five troops while held and one as it lifts: 8 → 2.
		GameRun.Touch(edge, 30);
		EngineHost.RunFrames(5);
		Assert.Equal("x2", BattleTests.Label(count));
		Assert.Empty(EngineHost.Exceptions);
	}
}
