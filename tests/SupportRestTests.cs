using System.Collections.Generic;
using System.Linq;
using System.Text;
using Boomlagoon.JSON;
using UnityEngine;
using Xunit;

// Area 8, what is left of the support pieces: scrolling lists that reuse their rows, the shared helpers, and the
// rendering helpers (grey-out, shared materials, shadows).
public class SupportRestTests
{
	/// <summary>
	/// Each helper component gets its own named child, so the tests can reach it again with Find.
	/// </summary>
	static T Under<T>(Transform parent, string name) where T : Component
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent;
		return go.AddComponent<T>();
	}

	// The top clans tab as the leaderboard holds it: the content object with its list, its grid and camera, and the
	// two row views (the row that takes part in the layout, and the clan view that rows share).
	static DraggableCameraTopClanExtend TopClansTab()
	{
		GameObject content = new GameObject("TopClansContent");
		DraggableCameraTopClanExtend list = content.AddComponent<DraggableCameraTopClanExtend>();
		list.grid = Under<UIGrid>(content.transform, "DragContent");
		list.draggableCamera = Under<UIDraggableCamera>(content.transform, "Camera");

		Transform views = new GameObject("Views").transform;
		// The templates sit under an inactive parent, so their own Awake and Start never run.
		views.gameObject.SetActive(false);
		GameObject row = new GameObject("Row");
		row.transform.parent = views;
		// ScrollTo finds this child by the name "VisibleCheck" on each row the list lays out.
		Under<TopClanDragRow>(row.transform, "VisibleCheck").gameObject.AddComponent<UIWidget>();
		list.parentRowPrefab = row;

		TopClanScript view = Under<TopClanScript>(views, "ClanView");
		view.gameObject.AddComponent<UIDragCamera>();
		view.rowBtnMessage = view.gameObject.AddComponent<UIButtonMessage>();
		view.background = Under<UISprite>(view.transform, "Background");
		view.lblClan = Under<UILabel>(view.transform, "ClanName");
		view.trophyNumb = Under<UILabel>(view.transform, "Trophies");
		view.iconClan = Under<UISprite>(view.transform, "Flag");
		view.lblMemberValue = Under<UILabel>(view.transform, "Members");
		view.memberTable = Under<UITable>(view.transform, "MemberTable");
		view.lblRank = Under<UILabel>(view.transform, "Rank");
		view.iconRank = Under<UISprite>(view.transform, "RankIcon");
		view.rankChange = new GameObject("RankChange").transform;
		view.rankChange.parent = view.transform;
		view.rankKeep = new GameObject("RankKeep").transform;
		view.rankKeep.parent = view.transform;
		view.rankIcon = Under<UISprite>(view.rankChange, "Arrow");
		view.rankNumber = Under<UILabel>(view.rankChange, "Number");
		list.rowPrefab = view.gameObject;
		return list;
	}

	// The LIST_CLAN reply's clans, ranked from 1, as Clan.InitTopClans reads them.
	static void TopClans(int count, string prefix)
	{
		StringBuilder json = new StringBuilder("[");
		for (int i = 0; i < count; i++)
		{
			if (i > 0) json.Append(',');
			// Clan i has 30000 - 100·i trophies, 50 - i%7 members, rank i+1, and a rank change
			// cycling -1, 0, 1. Clan 10, for example, has 29000 trophies and rank 11.
			json.Append("{\"clanId\":\"c-").Append(i).Append("\",\"name\":\"").Append(prefix).Append(' ').Append(i)
				.Append("\",\"symbol\":3,\"trophies\":").Append(30000 - i * 100).Append(",\"membersCount\":").Append(50 - i % 7)
				.Append(",\"rank\":").Append(i + 1).Append(",\"rankChanged\":").Append(i % 3 - 1).Append('}');
		}
		Clan.InitTopClans(JSONArray.Parse(json.Append(']').ToString()));
	}

	// What UITopClansContent.AddToTable does once the reply is in.
	static void Show(DraggableCameraTopClanExtend list)
	{
		list.draggableCamera.Reset();
		list.Init(Clan.topClans.Count, Clan.topClans, list.gameObject);
	}

	static Transform Row(DraggableCameraTopClanExtend list, int index)
	{
		// Rows are named by their sort prefix, so the grid keeps them in index order.
		return list.grid.transform.Find(Utils.GetSortCharacters3(index));
	}

	// The clan name each row shows, or null for a row that holds no view now (rows taken away leave an empty place).
	static string[] Shown(DraggableCameraTopClanExtend list)
	{
		// A null script is skipped. A row whose view was taken away gives a null name.
		return list.listRowScripts.Where(r => r != null).Select(r => r.HasChild() ? r.child.GetComponent<TopClanScript>().lblClan.text : null).ToArray();
	}

	// A row comes into the camera's sight, as the engine tells its VisibleCheck.
	static void ScrollTo(DraggableCameraTopClanExtend list, int index)
	{
		Row(list, index).Find("VisibleCheck").SendMessage("OnBecameVisible");
	}

	// Job 107: a long list of top clans shows the first rows through ten shared views; as rows come into sight while
	// scrolling, each takes the view of the row farthest from it and shows its own clan. Shown again with fewer clans,
	// the list keeps only those rows, one view each.
	[Fact]
	public void TopClansListReusesItsRowViewsAsItScrolls()
	{
		TestEngine.Fresh();
		// The player's clan id matches clan 1 of the list.
		AccountManager.clanId = "c-1";
		TopClans(30, "Clan");
		DraggableCameraTopClanExtend list = TopClansTab();
		Show(list);

		Assert.Equal(30, list.grid.transform.childCount);
		string[] shown = Shown(list);
		Assert.Equal(Enumerable.Range(0, 10).Select(i => "Clan " + i), shown.Take(10));
		// Only ten views exist, so rows 10 to 29 start empty.
		Assert.All(shown.Skip(10), Assert.Null);
		TopClanScript first = Row(list, 0).Find("child").GetComponent<TopClanScript>();
		// Row 0 shows 30000 as "30,000", 50 of 50 members, and rank 1.
		Assert.Equal(("30,000", "50/50", "1", UILeaderboard.rankIcons[0], "Global_Window_DivBlue"),
			(first.trophyNumb.text, first.lblMemberValue.text, first.lblRank.text, first.iconRank.spriteName, first.background.spriteName));
		Assert.Equal("Global_Window_DivBrown", Row(list, 1).Find("child").GetComponent<TopClanScript>().background.spriteName);
		Assert.Same(list.gameObject, first.rowBtnMessage.target);

		ScrollTo(list, 10);
		ScrollTo(list, 11);
		shown = Shown(list);
		// Row 10 took the view of row 0, the farthest from it, and row 11 took row 1's. Row 2
		// keeps its own.
		Assert.Equal((null, null, "Clan 2", "Clan 10", "Clan 11"), (shown[0], shown[1], shown[2], shown[10], shown[11]));
		TopClanScript tenth = Row(list, 10).Find("child").GetComponent<TopClanScript>();
		// Row 10 shows clan 10: 30000 - 10·100 = 29000 trophies and rank 11. Its button passes the
		// row index 10.
		Assert.Equal(("29,000", "11", UILeaderboard.rankIcons[3], "EventClickRow", 10),
			(tenth.trophyNumb.text, tenth.lblRank.text, tenth.iconRank.spriteName, tenth.rowBtnMessage.functionName, (int)tenth.rowBtnMessage.inputParams[0]));
		Assert.Equal(10, Shown(list).Count(s => s != null));

		for (int i = 12; i < 30; i++) ScrollTo(list, i);
		// After scrolling to the bottom and back, the views sit on rows 0 to 9 again, and there
		// are still ten of them.
		for (int i = 19; i >= 0; i--) ScrollTo(list, i);
		shown = Shown(list);
		Assert.Equal(Enumerable.Range(0, 10).Select(i => "Clan " + i), shown.Take(10));
		Assert.Equal(10, shown.Count(s => s != null));

		TopClans(4, "Guild");
		Show(list);
		// Unity destroys objects at the end of a frame, so the rows taken away are gone only after
		// one frame runs.
		EngineHost.RunFrames(1);
		Assert.Empty(EngineHost.Exceptions);
		Assert.Equal(4, list.grid.transform.childCount);
		Assert.Equal(new[] { "Guild 0", "Guild 1", "Guild 2", "Guild 3" }, Shown(list));
		// Inactive children are counted too, so no spare view is left behind under the grid.
		Assert.Equal(4, list.grid.GetComponentsInChildren<TopClanScript>(true).Length);
		// The top clans are static and would carry over into later tests.
		Clan.Reset();
	}

	static Renderer Frozen(string name, Texture texture)
	{
		Renderer renderer = new GameObject(name).AddComponent<MeshRenderer>();
		// Each renderer gets its own material. Hut and fence share one texture, the tower has
		// another.
		renderer.sharedMaterial = new Material(Shader.Find("Custom/BlendVertexColorAlpha")) { mainTexture = texture };
		return renderer;
	}

	// Job 100: a frozen group of sprites turns grey, one grey material per texture, fading its colour out; each sprite
	// turns back when its time is over (a new freeze of it lasts longer), and the battle's end turns all back at once.
	[Fact]
	public void FrozenSpritesTurnGreyForTheirTime()
	{
		TestEngine.Fresh();
		Texture2D wood = new Texture2D(8, 8), stone = new Texture2D(8, 8);
		Renderer hut = Frozen("Hut", wood), fence = Frozen("Fence", wood), tower = Frozen("Tower", stone);
		Material[] own = { hut.sharedMaterial, fence.sharedMaterial, tower.sharedMaterial };
		SpecialEffectManager effects = SpecialEffectManager.Instance;

		effects.GrayScaleGroupOn(new[] { hut, fence, tower }, 0.5f, 2f);
		Material grey = hut.sharedMaterial;
		Assert.Equal("EasySprite2D/HSV_EasyS2D", grey.shader.name);
		// One grey material per texture: hut and fence share the wood one, and the tower gets its
		// own.
		Assert.Same(grey, fence.sharedMaterial);
		Assert.NotSame(grey, tower.sharedMaterial);
		Assert.Same(stone, tower.sharedMaterial.mainTexture);
		EngineHost.RunFrames(20);
		// Within 20 frames the fade has brought the saturation down to 0.
		Assert.Equal(0f, grey.GetFloat("_Sat"));

		effects.GrayScaleGroupOn(new[] { hut }, 0.5f, 2f);
		// 65 frames after the first freeze, fence and tower are back, while the hut's renewed
		// freeze is still running.
		EngineHost.RunFrames(45);
		Assert.Same(grey, hut.sharedMaterial);
		Assert.Equal(new[] { own[1], own[2] }, new[] { fence.sharedMaterial, tower.sharedMaterial });
		EngineHost.RunFrames(20);
		Assert.Same(own[0], hut.sharedMaterial);
		// Both lists are emptied once the last sprite is back.
		Assert.Empty(effects.objectRenderersList);
		Assert.Empty(effects.grayScaleMatList);

		effects.GrayScaleGroupOn(new[] { hut, tower }, 0.5f, 10f);
		EngineHost.RunFrames(1);
		// This restores everything at once, well before the 10 given here run out.
		effects.UnloadExpiredTween(true);   // FightScreen, leaving the battle
		Assert.Equal(new[] { own[0], own[2] }, new[] { hut.sharedMaterial, tower.sharedMaterial });
		Assert.Empty(effects.objectRenderersList);
	}

	static Material Registered(string name)
	{
		return new Material(Shader.Find("Sprites/Default")) { name = name, mainTexture = new Texture2D(8, 8) };
	}

	// Job 100: the village's shared materials, readied before the first connection. Zooming swaps the shader of those
	// that follow the camera, the night colour tints all but the ground, edit mode keeps the shader, and a material
	// stays until the last sprite using it is gone, its texture then unloaded.
	[Fact]
	public void SharedMaterialsFollowZoomAndColourUntilTheLastUserGoes()
	{
		TestEngine.Fresh();
		Global.isEditMode = false;
		Manager holder = new GameObject("Managers").AddComponent<Manager>();
		// The coroutine runs on the holder, and one frame lets it make the material manager.
		holder.StartCoroutine(Manager.Instance.Init());   // SFSConnector, before it connects
		EngineHost.RunFrames(1);
		MaterialManager materials = Manager.materialManager;
		Material mine = Registered("GoldMine"), troop = Registered("Archer"), hero = Registered("King"), ground = Registered("Ground");
		materials.Add(mine);
		// The same material added twice counts two users, so it needs two removals.
		materials.Add(mine);                                 // a second gold mine
		materials.AddToUnitsList(troop, true, true);         // SpriteAnimationManager.GetUnitAnimLib
		materials.AddToUnitsList(hero, false, false);
		materials.AddToUnchangeColorList(ground, false);    // BackgroundPrefab
		Assert.Equal("Custom/BlendVertexColorAlpha", mine.shader.name);

		materials.ChangeShader(MaterialManager.ShaderType.TRANSPARENT_CUTOUT, false);   // GameCamera, zoomed out
		// The troop's flags make it follow the zoom. The hero's keep its shader.
		Assert.Equal(new[] { "Custom/CutoutVertexColorAlphaV2", "Custom/CutoutVertexColorAlphaV2", "Custom/BlendVertexColorAlpha" },
			new[] { mine.shader.name, troop.shader.name, hero.shader.name });
		Global.isEditMode = true;
		materials.ChangeShader(MaterialManager.ShaderType.TRANSPARENT, true);
		// In edit mode the requested shader change leaves the cutout shader in place.
		Assert.Equal("Custom/CutoutVertexColorAlphaV2", mine.shader.name);
		Global.isEditMode = false;

		Color night = new Color(0.5f, 0.5f, 0.8f, 1f);
		materials.SetColor(night);
		// The ground, from the unchanged-colour list, stays white.
		Assert.Equal(new[] { night, night, night, Color.white }, new[] { mine.color, troop.color, hero.color, ground.color });
		Assert.Equal(night, materials.GetCurrentColor());

		materials.Remove(mine, true);
		Assert.NotNull(mine.mainTexture);
		materials.Remove(mine, true);
		// The second removal drops the last user and unloads the texture.
		Assert.Null(mine.mainTexture);
		materials.SetColor(Color.white);
		// The removed material is no longer tinted, so it keeps the night colour.
		Assert.Equal((night, Color.white), (mine.color, troop.color));
	}

	// Job 101: one shadow mesh per receiver, a quad per unit at the receiver's height, sized from the sprite's shape;
	// a unit that moves carries its quad along, and one taken away leaves the mesh. A shadow drawn with another
	// material is refused.
	[Fact]
	public void UnitShadowsAreDrawnAsOneMesh()
	{
		TestEngine.Fresh();
		Material shadowMaterial = new Material(Shader.Find("Custom/Shadow"));
		GameObject managerObject = new GameObject("ShadowManager");
		// The manager wakes only once its shadows list is in place.
		managerObject.SetActive(false);
		ShadowManager manager = managerObject.AddComponent<ShadowManager>();
		ShadowReceiver receiver = Under<ShadowReceiver>(managerObject.transform, "UnitShadow");
		receiver.type = ShadowManager.Type.UnitShadow;
		receiver.depth = ZDepthMap.Get(ZDepthMap.Type.UNIT_SHADOW);
		receiver.material = shadowMaterial;
		receiver.gameObject.AddComponent<MeshFilter>().mesh = new Mesh();
		manager.shadows = new List<ShadowReceiver> { receiver };
		managerObject.SetActive(true);

		// The shape is 32 by 16, so a Size of 4 gives a quad 4 wide and 2 deep. Its UV corner is
		// 32/64, 16/64 = (0.5, 0.25).
		Sprite round = Sprite.Create(new Texture2D(64, 64), new Rect(0, 0, 32, 16), new Vector2(0.5f, 0.5f));
		ShadowClient Unit(string name, Vector3 at, Material material)
		{
			GameObject unit = new GameObject(name);
			// The client's fields are set before its object wakes.
			unit.SetActive(false);
			ShadowClient shadow = Under<ShadowClient>(unit.transform, "Shadow");
			unit.transform.position = at;
			shadow.type = ShadowManager.Type.UnitShadow;
			shadow.material = material;
			shadow.sprite = round;
			shadow.Size = 4f;
			unit.SetActive(true);
			return shadow;
		}
		ShadowClient archer = Unit("Archer", new Vector3(10f, 0f, 20f), shadowMaterial);
		ShadowClient giant = Unit("Giant", new Vector3(-5f, 0f, 0f), shadowMaterial);
		Unit("Ghost", Vector3.zero, new Material(Shader.Find("Sprites/Default")));
		EngineHost.RunFrames(1);

		Mesh mesh = receiver.GetComponent<MeshFilter>().mesh;
		// Two quads for archer and giant; the ghost, with another material, has none.
		Assert.Equal(8, mesh.vertices.Length);
		// Two triangles per quad, with the second quad's indices offset by 4.
		Assert.Equal(new[] { 0, 1, 3, 1, 2, 3, 4, 5, 7, 5, 6, 7 }, mesh.triangles);
		// Archer at x 10, z 20: x from 8 to 12, z from 19 to 21.
		Assert.Equal(new[] { new Vector3(8f, 0.2f, 19f), new Vector3(12f, 0.2f, 19f), new Vector3(12f, 0.2f, 21f), new Vector3(8f, 0.2f, 21f) },
			mesh.vertices.Take(4));
		Assert.Equal(new Vector2(0.5f, 0.25f), mesh.uv[2]);

		archer.transform.parent.position = new Vector3(11f, 0f, 20f);
		archer.isChanged = true;   // UnitBaseObject.MoveShadow
		EngineHost.RunFrames(1);
		// The archer moved one unit in x, so its first corner goes from 8 to 9.
		Assert.Equal(new Vector3(9f, 0.2f, 19f), mesh.vertices[0]);

		giant.transform.parent.gameObject.SetActive(false);
		EngineHost.RunFrames(1);
		Assert.Equal(4, mesh.vertices.Length);
	}

	// Job 110: the shared helpers as their callers use them: durations for timers ("1d 4h"), chat and battle log ages
	// (one unit), the server's time stamps, resource bars, names kept in order by a sort prefix, player names without
	// emoji, the price symbol for a country's currency, and the MD5 the requests carry.
	[Fact]
	public void SharedHelpersFormatAsTheScreensShowThem()
	{
		Assert.Equal(new[] { "0s", "59s", "1m 30s", "1h", "1h 1m", "1d 4h", "1d", "0s" },
			new[] { 0, 59, 90, 3600, 3661, 86400 + 4 * 3600 + 59, 86400 + 59, -5 }.Select(s => Utils.GetTime(s, 2)).ToArray());
		Assert.Equal("2h 5m 7s", Utils.GetTime(2 * 3600 + 5 * 60 + 7, 3));
		// Chat ages show one unit, floored: 200 s is "3m".
		Assert.Equal(new[] { "45s", "3m", "2d" }, new[] { 45, 200, 2 * 86400 + 7000 }.Select(Utils.GetChatTime).ToArray());

		System.DateTime sent = Utils.ConvertStringToTime("2026/01/01 11:58:30").Value;
		// 90 seconds apart gives "1m".
		Assert.Equal("1m", Utils.GetChatTime((int)new System.DateTime(2026, 1, 1, 12, 0, 0).Subtract(sent).TotalSeconds));
		Assert.Null(Utils.ConvertStringToTime(""));

		// A zero maximum gives 0 rather than dividing by zero.
		Assert.Equal((0.25f, 0f), (Utils.CalculatePercentage(500, 2000), Utils.CalculatePercentage(500, 0)));

		string[] names = Enumerable.Range(0, 120).Select(i => Utils.GetSortCharacters3(i)).ToArray();
		Assert.Equal(names, names.OrderBy(n => n, System.StringComparer.Ordinal));
		Assert.Equal("03_2", Utils.GetSortCharacters(3) + "_" + 2);
		// "03_2" loses its prefix to "2", the picked unit being 2 - 1 = 1.
		Assert.Equal(1, int.Parse(Utils.RemoveSortCharacters("03_2")) - 1);   // FightUIManager, the unit picked
		Assert.Equal("CANNON", "07_CANNON".RemoveSortCharacters());

		// The variation selector after the heart goes too.
		Assert.Equal("King Bob", Utils.RemoveEmoji("King \U0001F451Bob\u2764\uFE0F"));

		// With no symbol, the code is used with a trailing space.
		Assert.Equal(("\u20AC", "$", "SAR "), (Utils.GetCurrencySymbol("EUR"), Utils.GetCurrencySymbol("USD"), Utils.GetCurrencySymbol("SAR")));

		// The well-known MD5 of "abc", in lowercase hex.
		Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Utils.Md5Sum("abc"));
	}
}
