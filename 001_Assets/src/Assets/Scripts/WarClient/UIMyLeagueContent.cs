/*
 * Drives the "My League" leaderboard tab, which shows one of three mutually exclusive panels: the
 * league player list, a promotion or demotion screen, or a league info screen. Init must run
 * first; it caches child objects, fills the static league ladder, builds the passed-league history
 * and wires every button back to this object by method name. Open then picks a panel from
 * HUDUser's league state; the player list comes from a server request whose callback sorts and
 * caches the players. A once-per-second repeating invoke counts down the season time in a static
 * field and drops the user out of the league when it reaches zero.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Boomlagoon.JSON;

public class UIMyLeagueContent : MonoBehaviour
{
	private Transform thisTransform;
	public 		DraggableCameraExtend draggableCameraExtend;
	
	public		GameObject	leagueBox;
	public		Transform	listPlayersPanel;
	public		Transform	infoPanel;
	public		Transform	promotedPanel;
	
	private 	Transform	tipBox;
	private 	UITable		actionUiTable;
	private 	UIButtonMessage btnViewProfile;
	private 	UIButtonMessage btnVisit;
	private		UIButtonMessage	btnViewClan;
	private		UIButtonMessage	btnInvite;
	
	private		Camera		cameraTipBox;
	private		UIStretch	backgroundStretch;
	private		UISprite	tipBoxBackground;
	
	/// <summary>
	/// Badge sprites indexed by league type, 0 to 5; the same index is used for the ladder rows,
	/// the title box, the passed-league rows and the promotion icon.
	/// </summary>
	public static string[] leagueSpriteNames = new string[6]
	{
		"League_Badge_Rank01",
		"League_Badge_Rank02",
		"League_Badge_Rank03",
		"League_Badge_Rank04",
		"League_Badge_Rank05",
		"League_Badge_Rank06"
	};
	
	/// <summary>
	/// Id of the player whose tip box is open, or empty when none is; EventClickRow compares
	/// against it so a second click on the same row closes the box.
	/// </summary>
	private string currentUserId = string.Empty;
	private Transform tipboxContent;
	
	public UIDraggableCamera draggableCamera;
	public UIGrid playersTable;
	
	public Transform nextLeague_goldBonus;
	public Transform nextLeague_waterBonus;
	public Transform nextLeague_oilBonus;
	public UILabel nextLeague_goldLabel;
	public UILabel nextLeague_waterLabel;
	public UILabel nextLeague_oilLabel;
	public UISprite nextLeagueIcon;
	public UILabel lblNextLeague;
	public GameObject nextLeaguePanel;

	public UITable passedLeagueTable;
	public UITable passedLeagueTableChampion;
	public UITable currentPassedLeagueTable;
	
	public GameObject noLeaguePanel;
	public GameObject endLeaguePanel;
	public GameObject inLeaguePanel;
	
	public UISprite gameIcon;
	
	/// <summary>
	/// Static, so every instance shares one countdown. The server reply in
	/// ListLeaguePlayersCallback overwrites it, and UpdateTournamentTime decrements it once per
	/// second.
	/// </summary>
	public static	int tournamentTimeSeconds = 8500;
	
	/// <summary>
	/// Scratch reference that several methods overwrite in turn; read it right after it is set and
	/// never rely on an earlier value.
	/// </summary>
	private LeagueReference leagueReference;
	
	public int currentLeagueType;
	public int currentLeagueLevel;
	/// <summary>
	/// Set only in Init and only when the user is in a league; SetChangeLeaguePanel and AddTitle
	/// read it, so both depend on Init having seen currentLeague &gt; 0.
	/// </summary>
	LeagueReference currentLeagueReference;
	
	public Transform level1Info;
	public Transform level2Info;
	public Transform level3Info;
	public Transform level4Info;
	public Transform level5Info;
	public Transform level6Info;
	private Transform levelTransform;
	
	public UILabel maxGoldBonus;
	public UILabel maxWaterBonus;
	public UILabel maxOilBonus;
	
	public UILabel noLeagueTitle;
	
	public UILabel lblChangeLeagueTitle;
	public UILabel lblNewLeague;
	public UISprite rightCharacter;
	public Transform newOilBonus;
	public Transform newWaterBonus;
	public Transform newGoldBonus;
	public UILabel lblNewOilBonus;
	public UILabel lblNewWaterBonus;
	public UILabel lblNewGoldBonus;
	public UISprite newLeagueIcon;
	public UISprite promoteLight;
	public UISprite topLight;
	public ParticleSystem leagueUpAnim;
	
	private UIButtonMessage btn;
	
	private bool	isAddedTitle = false;
	private Transform roundLight;
	private Transform circleLight;
	private UILabel tournamentTimeLabel;
	
	/// <summary>
	/// Cached, sorted server result; while it is non-empty, LoadMyLeague shows it again without a
	/// new request.
	/// </summary>
	private List<JSONObject> listPlayers = new List<JSONObject>();
	private string rightText = string.Empty;
	
	/// <summary>
	/// Must be called before Open, because every other method uses the transforms, buttons and
	/// camera wiring set here.
	/// </summary>
	public void Init()
	{
		this.thisTransform	= transform;
		
		this.draggableCamera.GetComponent<UIViewport>().sourceCamera = UILeaderboard.Instance.camera;
		this.draggableCamera.eventHandler = this.gameObject;
		this.draggableCamera.eventName = "OnDragReleased";

		// The league index is split into a type (badge and tier) and a level within that type;
		// both stay at their default of 0 when the user is in no league.
		if(HUDUser.Instance.currentLeague > 0)
		{
			currentLeagueType = HUDUser.Instance.GetLeagueType(HUDUser.Instance.currentLeague);
			currentLeagueLevel = HUDUser.Instance.GetLeagueLevel(HUDUser.Instance.currentLeague);
			currentLeagueReference = LeagueReference.Get(currentLeagueType, currentLeagueLevel);
		}
		
		List<Transform> levelInfos = new List<Transform>();
		levelInfos.Add(level1Info);
		levelInfos.Add(level2Info);
		levelInfos.Add(level3Info);
		levelInfos.Add(level4Info);
		levelInfos.Add(level5Info);
		levelInfos.Add(level6Info);
		
		// Fills the six ladder rows from level 1 of each league type. On exit leagueReference
		// holds type 5, so the "max" bonus labels below show the top league's bonuses.
		for(int i = 0; i < levelInfos.Count; i ++)
		{
			this.levelTransform = levelInfos[i];
			this.levelTransform.FindChild("Icon").GetComponent<UISprite>().spriteName = leagueSpriteNames[i];
			this.leagueReference = LeagueReference.Get(i, 1);
			this.levelTransform.FindChild("Name").GetComponent<UILabel>().text = LeagueReference.GetLeagueName(leagueReference.type, 0);
			this.levelTransform.FindChild("Trophy").GetComponent<UILabel>().text = leagueReference.trophyStart.ToString("N0") + "+";
		}
		
		this.maxGoldBonus.text = leagueReference.goldBonus.ToString("N0");
		this.maxWaterBonus.text = leagueReference.waterBonus.ToString("N0");
		this.maxOilBonus.text = leagueReference.oilBonus.ToString("N0");
		// Reset to the lowest league so the no-league text quotes its starting trophy count.
		this.leagueReference = LeagueReference.Get(0, 1);
		
		this.noLeagueTitle.text = StringProcessor.GetProcessString("PopupMyLeague_NotEnoughTrophyToJoinLeague_Label1", new string[]{"number"}, new string[]{this.leagueReference.trophyStart.ToString()});
		
		// The passed-league rows are built only here, so they reflect the league at Init time.
		if(HUDUser.Instance.currentLeague > 0)
		{
			SetupPassedLeagueTable();
		}
		
		// The OK button on the promotion screen leads straight on to the player list.
		this.btn = this.promotedPanel.Find("BtnOK").GetComponent<UIButtonMessage>();
		this.btn.target = this.gameObject;
		this.btn.functionName = "LoadMyLeague";
		
		this.cameraTipBox = this.listPlayersPanel.Find("CameraTipBox").GetComponent<Camera>();
		// Aligns the tip box camera with the list camera vertically so the tip box lines up with
		// the rows it points at.
		Utils.SetPositionY(this.cameraTipBox.transform, this.draggableCamera.transform.position.y);
		
		this.tipBox = this.listPlayersPanel.Find("TipBox");
		this.actionUiTable = this.tipBox.Find("Content/Table").GetComponent<UITable>();
		this.tipboxContent = this.tipBox.Find("Content");
		this.tipBoxBackground = this.tipBox.Find("Content/Background").GetComponent<UISprite>();
		
		NGUITools.SetActive(this.tipBox.gameObject, false);

		//Setup Tipbox
		this.btnVisit = this.tipBox.Find("Content/Table/01_BtnVisit").GetComponent<UIButtonMessage>();
		this.btnVisit.target = this.gameObject;
		this.btnVisit.functionName = "EventVisit";
		
		this.btnViewClan = this.tipBox.Find("Content/Table/02_BtnViewClan").GetComponent<UIButtonMessage>();
		this.btnViewClan.target = this.gameObject;
		this.btnViewClan.functionName = "EventViewClan";
		
		this.btnViewProfile = this.tipBox.Find("Content/Table/00_BtnViewProfile").GetComponent<UIButtonMessage>();
		this.btnViewProfile.target = this.gameObject;
		this.btnViewProfile.functionName = "EventViewProfile";
		
		this.btnInvite = this.tipBox.Find("Content/Table/03_BtnInvite").GetComponent<UIButtonMessage>();
		this.btnInvite.target = this.gameObject;
		this.btnInvite.functionName = "EventInvite";
		
		this.backgroundStretch = this.tipBox.Find("Content/Background").GetComponent<UIStretch>();
		// UHD padding is exactly double the normal padding, matching the doubled asset scale.
		if(Global.isUHD)
			this.backgroundStretch.borderPadding = new Vector2(-46, -110);
		else
			this.backgroundStretch.borderPadding = new Vector2(-23, -55);
		
		// The two dice labels get swapped text outside Arabic and matching text in Arabic; both
		// branches use the same logo sprite.
		if(Localization.GetLanguageCode() != SystemLanguage.Arabic)
		{
			this.gameIcon.spriteName = "League_GameLogoSM_TextOnly";
			this.infoPanel.Find("Bottom/Dice/TextI").GetComponent<UILabel>().text = "III";
			this.infoPanel.Find("Bottom/Dice/TextIII").GetComponent<UILabel>().text = "I";
		}
		else
		{
			this.gameIcon.spriteName = "League_GameLogoSM_TextOnly";
			
			this.infoPanel.Find("Bottom/Dice/TextI").GetComponent<UILabel>().text = "I";
			this.infoPanel.Find("Bottom/Dice/TextIII").GetComponent<UILabel>().text = "III";
		}
		// Kept for the Arabic path of UpdateTournamentTime, which replaces "~time~" directly
		// instead of going through StringProcessor.
		this.rightText = Localization.instance.Get("PopupMyLeague_LeagueInfo_SeasonTime");
	}
	
	/// <summary>
	/// Registered as the draggable camera's event, so any drag closes the tip box. currentUserId
	/// and the tip camera are left as they are, so the next click on the same row only clears the
	/// id.
	/// </summary>
	private void OnDragReleased(bool dragStarted)
	{
		if(dragStarted)
		{
			NGUITools.SetActive(this.tipBox.gameObject, false);
		}
	}
	
	/// <summary>
	/// Resets to a blank state, then routes: in a league with a pending promotion or demotion, show
	/// that screen; in a league otherwise, the player list; else the info panel without a back
	/// button.
	/// </summary>
	public void Open()
	{
		this.HideTipbox();
		
		UIManager.Instance.HideLeagueNoticesNumber();
		
		NGUITools.SetActive(this.listPlayersPanel.gameObject, false);
		NGUITools.SetActive(this.infoPanel.gameObject, false);
		NGUITools.SetActive(this.promotedPanel.gameObject, false);
		
		if(HUDUser.Instance.currentLeague>0)
		{
			if(HUDUser.Instance.isPromote != 0)
			{
				this.SetChangeLeaguePanel();
			}
			else
			{
				this.LoadMyLeague();
			}
		}
		else
		{
			this.SetLeagueInfoPanel(false);
		}
	}
	
	/// <summary>
	/// With no cached players this shows nothing by itself; ListLeaguePlayersCallback or
	/// ListLeaguePlayersErrorCallback finishes the job when the reply arrives.
	/// </summary>
	public void LoadMyLeague()
	{
		if(this.listPlayers != null && this.listPlayers.Count > 0)
		{
			NGUITools.SetActive(this.listPlayersPanel.gameObject, true);
			NGUITools.SetActive(this.promotedPanel.gameObject, false);
			NGUITools.SetActive(this.infoPanel.gameObject, false);
		}
		else
		{
			if(UILeaderboard.Instance != null)
				UILeaderboard.Instance.ShowLoading();
			// The callbacks are named by string and sent to this object, so renaming either method
			// breaks the reply.
			SFSConnector.Self.ListLeague(HUDUser.Instance.currentLeague, this.gameObject, "ListLeaguePlayersCallback", "ListLeaguePlayersErrorCallback");
		}
	}
	
	/// <summary>
	/// Driven by InvokeRepeating in AddTitle. Example: with 1 second left, the decrement gives 0,
	/// so the user is dropped from the league and the info panel replaces the list.
	/// </summary>
	private void UpdateTournamentTime()
	{
		tournamentTimeSeconds--;
		if(tournamentTimeSeconds>0)
		{
			if(Localization.GetLanguageCode() == SystemLanguage.Arabic)
			{
				this.tournamentTimeLabel.text = this.rightText.Replace("~time~", Utils.GetTime(tournamentTimeSeconds, 3));
			}
			else
			{
				this.tournamentTimeLabel.text = StringProcessor.GetProcessString("PopupMyLeague_LeagueInfo_SeasonTime", new string[]{"time"}, new string[]{Utils.GetTime(tournamentTimeSeconds, 3)});
			}
		}
		else
		{
			HUDUser.Instance.currentLeague = 0;
			this.SetLeagueInfoPanel(false);
		}
	}
	
	/// <summary>
	/// Both the league index and the remaining seconds come from the server. If either is not
	/// positive, the season is treated as over and the info panel is shown instead.
	/// </summary>
	public void ListLeaguePlayersCallback(Sfs2X.Entities.Data.ISFSObject objIn)
	{
		if(UILeaderboard.Instance != null)
			UILeaderboard.Instance.HideLoading();
		HUDUser.Instance.currentLeague = objIn.GetInt("currentLeague");
		tournamentTimeSeconds = objIn.GetInt("remainingSeconds");
		if(HUDUser.Instance.currentLeague > 0 && tournamentTimeSeconds>0)
		{
			// The players arrive as a byte array holding a JSON array text.
			JSONArray arr = JSONArray.Parse(Utils.FromByteArray(objIn.GetByteArray("players")));
			
			List<JSONObject> players = new List<JSONObject>();
			
			for(int i = 0; i < arr.Length; i++)
			{
				players.Add(arr[i].Obj);
			}
			
			// Exchange sort into descending trophies: after pass i, slot i holds the highest
			// remaining count. Example: trophies 10, 30, 20 become 30, 10, 20 on pass 0 and 30,
			// 20, 10 on pass 1. The order of equal counts is not preserved.
			for(int i = 0; i < players.Count-1; i++)
			{
				for(int j = i+1; j < players.Count; j++)
				{
					if(players[j].GetInt("trophies") > players[i].GetInt("trophies"))
					{
						JSONObject moveP = players[j];
						players[j] = players[i];
						players[i] = moveP;
					}
				}
			}
			this.listPlayers = players;
			this.SetListPlayersPanel(players);
		}
		else
		{
			HUDUser.Instance.currentLeague = 0;
			this.SetLeagueInfoPanel(false);
		}
	}
	
	/// <summary>
	/// Clears the loading state and shows the server error as red fly text; the panels are left as
	/// Open set them.
	/// </summary>
	public void ListLeaguePlayersErrorCallback(int error)
	{
		if(UILeaderboard.Instance != null)
			UILeaderboard.Instance.HideLoading();
		HUDRoot.Instance.AddFlyText(Vector3.zero, ServerError.ToString(error), Color.red, 0f, 2f);
	}
	
	/// <summary>
	/// Reached from Open only when isPromote is non-zero. A positive value plays the promotion look
	/// and sound; any other value plays the demotion look and sound.
	/// </summary>
	private void SetChangeLeaguePanel()
	{
		NGUITools.SetActive(this.promotedPanel.gameObject, true);
		NGUITools.SetActive(this.listPlayersPanel.gameObject, false);
		NGUITools.SetActive(this.infoPanel.gameObject, false);
		
		this.lblNewGoldBonus.text = this.currentLeagueReference.goldBonus.ToString("N0");
		this.lblNewWaterBonus.text = this.currentLeagueReference.waterBonus.ToString("N0");
		
		// With no oil bonus, the oil slot is hidden and water takes the mirror position of gold,
		// keeping the two centred; with oil, water sits in the middle at x = 0.
		if(this.currentLeagueReference.oilBonus <= 0)
		{
			NGUITools.SetActive(this.newOilBonus.gameObject, false);
			this.newWaterBonus.localPosition = new Vector3(-this.newGoldBonus.localPosition.x, this.newWaterBonus.localPosition.y, this.newWaterBonus.localPosition.z);
		}
		else
		{
			NGUITools.SetActive(this.newOilBonus.gameObject, true);
			this.lblNewOilBonus.text = this.currentLeagueReference.oilBonus.ToString("N0");
			this.newWaterBonus.localPosition = new Vector3(0f, this.newWaterBonus.localPosition.y, this.newWaterBonus.localPosition.z);
		}
		
		this.lblNewLeague.text = LeagueReference.GetLeagueName(this.currentLeagueType, this.currentLeagueLevel);
		
		if(HUDUser.Instance.isPromote>0)
		{
			AudioManager.Instance.PlaySound("Promote", 1);
			lblChangeLeagueTitle.text = Localization.instance.Get("PopupMyLeague_ChangeLeague_PromotedTitle");
			lblChangeLeagueTitle.color = new Color(141/255f,204/255f,58/255f);
			this.lblNewLeague.color = new Color(245/255f, 220/255f, 128/255f);
		}
		else
		{
			AudioManager.Instance.PlaySound("Demote", 1);
			this.lblChangeLeagueTitle.text = Localization.instance.Get("PopupMyLeague_ChangeLeague_DemotedTitle");
			this.lblChangeLeagueTitle.color = new Color(250/255f, 120/255f, 120/255f);
			this.lblNewLeague.color = new Color(181/255f, 212/255f, 229/255f);
		}
		
		// The badge starts as the previous league's badge, or blank for the first league. The
		// tween below swaps it to the current badge at full scale, so the change shows as a pop.
		if(HUDUser.Instance.currentLeague > 1)
			newLeagueIcon.spriteName = leagueSpriteNames[HUDUser.Instance.GetLeagueType(HUDUser.Instance.currentLeague-1)];
		else
			newLeagueIcon.spriteName = "LeagueBadge_Blank";
		
		// topLight starts at zero scale, flashes up to 1.7 and shrinks back to zero, while
		// promoteLight keeps rotating in a loop.
		this.topLight.transform.localScale = Vector3.zero;
		LeanTween.scale(this.newLeagueIcon.gameObject, new Vector3(1.3f, 1.3f, 1.3f), 0.25f).setOnComplete(delegate(object variable)
		{
			this.newLeagueIcon.spriteName = leagueSpriteNames[this.currentLeagueType];
			LeanTween.scale(this.newLeagueIcon.gameObject, new Vector3(1f, 1f, 1f), 0.25f);
		}).setDelay(0.1f);
		LeanTween.scale(this.promoteLight.gameObject, new Vector3(1.3f, 1.3f, 1.3f), 0.25f).setOnComplete(delegate(object variable)
		{
			LeanTween.scale(this.promoteLight.gameObject, new Vector3(1f, 1f, 1f), 0.25f);
		});
		LeanTween.scale(this.topLight.gameObject, new Vector3(1.7f, 1.7f, 1.7f), 0.25f).setOnComplete(delegate(object variable)
		{
			LeanTween.scale(this.topLight.gameObject, Vector3.zero, 0.25f);
		});
		LeanTween.rotateAround(this.topLight.gameObject, new Vector3(0f, 0f, 1f), 180f, 3f).setDelay(0.1f);
		LeanTween.rotateAround(this.promoteLight.gameObject, new Vector3(0f, 0f, 1f), 180f, 3f).setLoopClamp().setDelay(0.1f);

		// Clearing the flag and saving makes the promotion screen appear only once; later Opens go
		// to the player list.
		HUDUser.Instance.isPromote = 0;
		Manager.gameData.Save(true);
	}
	
	/// <summary>
	/// The title box is built only on the first call, so later calls only refresh the rows through
	/// draggableCameraExtend.
	/// </summary>
	private void SetListPlayersPanel(List<JSONObject> arr)
	{
		NGUITools.SetActive(this.listPlayersPanel.gameObject, true);
		NGUITools.SetActive(this.promotedPanel.gameObject, false);
		NGUITools.SetActive(this.infoPanel.gameObject, false);
		
		this.draggableCameraExtend.Init(arr.Count, arr, this.gameObject);
		if(!isAddedTitle)
			AddTitle();
		this.currentPassedLeagueTable.Reposition();
	}
	
	/// <summary>
	/// Builds the league header above the player rows from a pooled "LeagueBox". It also starts the
	/// season countdown, so a second call would add a second header.
	/// </summary>
	void AddTitle()
	{
		isAddedTitle = true;
		Transform title = MyPoolManager.Spawn("LeagueBox", false);
		NGUITools.AddChildNoInstantiate(this.playersTable.transform.parent.Find("LeagueBoxRow").gameObject, title.gameObject, false);
				
		// Slot 0 of the drag bounds widgets is pointed at the header background so scrolling
		// covers the header as well as the rows.
		this.draggableCameraExtend.draggableCamera.widgetsToCalculate[0] = title.Find("Background").GetComponent<UIWidget>();
		this.btn = title.Find("Right/BtnInfo").GetComponent<UIButtonMessage>();
		this.btn.target = this.gameObject;
		this.btn.functionName = "SetLeagueInfoPanel";
		title.GetComponent<UIDragCamera>().draggableCamera = this.draggableCamera;

		title.localScale = new Vector3(1f,1f,1f);
		
		this.tournamentTimeLabel = title.Find("Left/LblSeason").GetComponent<UILabel>();
		this.tournamentTimeLabel.text = StringProcessor.GetProcessString("PopupMyLeague_LeagueInfo_SeasonTime", new string[]{"time"}, new string[]{Utils.GetTime(tournamentTimeSeconds, 3)});
		// The IsInvoking guard keeps the countdown from running twice and ticking faster than once
		// per second.
		if(!IsInvoking("UpdateTournamentTime"))
			InvokeRepeating("UpdateTournamentTime", 0, 1);
		
		title.Find("Left/IconLeague").GetComponent<UISprite>().spriteName = leagueSpriteNames[currentLeagueType];

		UILabel lblLeagueName = title.Find("Left/LblLeagueName").GetComponent<UILabel>();
		lblLeagueName.text = LeagueReference.GetLeagueName(this.currentLeagueType, this.currentLeagueLevel);
		lblLeagueName.transform.localScale = Localization.GetLanguageCode() == SystemLanguage.Arabic ? new Vector3(.5f, .5f, .5f) : new Vector3(.65f, .65f, .65f);

		// Type 5 is the top league and has no upper bound, so it shows "start+". The others show a
		// range; for example 1200 and 1499 become "1,200-1,499" under a culture that groups with
		// commas.
		if(this.currentLeagueReference.type != 5)
			title.Find("Left/Table/01_LblTrophyRange").GetComponent<UILabel>().text = this.currentLeagueReference.trophyStart.ToString("N0") + "-" + this.currentLeagueReference.trophyEnd.ToString("N0");
		else
			title.Find("Left/Table/01_LblTrophyRange").GetComponent<UILabel>().text = this.currentLeagueReference.trophyStart.ToString("N0") + "+";
		
		title.Find("Right/Table").GetComponent<UITable>().Reposition();
		
		UITable goldTable = title.Find("Right/Table").GetComponent<UITable>();
		goldTable.transform.Find("01_Gold/LblValue").GetComponent<UILabel>().text = this.currentLeagueReference.goldBonus.ToString("N0");
		goldTable.transform.Find("02_Water/LblValue").GetComponent<UILabel>().text = this.currentLeagueReference.waterBonus.ToString("N0");

		UILabel lbl = title.Find("Right/Lbl").GetComponent<UILabel>();
		// Two layouts: gold and water only (table at x -122, padding 15) or all three (x -195,
		// padding 8). The caption is centred over the table from a child's x; if 01_Gold sits at x
		// 0, the caption lands at -122 + 12.5 = -109.5.
		if(this.currentLeagueReference.oilBonus <= 0)
		{
			NGUITools.SetActive(goldTable.transform.Find("03_Oil").gameObject, false);
			goldTable.transform.localPosition = new Vector3(-122f, -12f, 0f);
			goldTable.padding = new Vector2(15f, 0f);
			
			lbl.transform.localPosition = new Vector3(-122f + (goldTable.transform.Find("01_Gold").localPosition.x + 25f)/2f, 0f, 0f);
		}
		else
		{
			NGUITools.SetActive(goldTable.transform.Find("03_Oil").gameObject, true);
			goldTable.transform.Find("03_Oil/LblValue").GetComponent<UILabel>().text = this.currentLeagueReference.oilBonus.ToString("N0");
			goldTable.transform.localPosition = new Vector3(-195f, -12f, 0f);
			goldTable.padding = new Vector2(8f, 0f);
			
			lbl.transform.localPosition = new Vector3(-195f + (goldTable.transform.Find("03_Oil").localPosition.x + 45f)/2f, 0f, 0f);
		}
		goldTable.Reposition();
		
		roundLight = title.Find("Left/LightRound");
		circleLight = title.Find("Left/LightCircle");
		circleLight.localScale = Vector3.zero;
		// roundLight turns 180 degrees every 10 seconds in a loop; circleLight grows from 0 to 1.2
		// over 3 seconds, looping after a 3 second delay.
		LeanTween.rotateAround(roundLight.gameObject, new Vector3(0f, 0f, 1f), 180f, 10f).setLoopClamp();
		LeanTween.scale(this.circleLight.gameObject, new Vector3(1.2f, 1.2f, 1.2f), 3f).setLoopClamp().setDelay(3f);
	}
	
	/// <summary>
	/// Depends on currentLeagueType having been set in Init before this call.
	/// </summary>
	public void SetupPassedLeagueTable()
	{
		// The next-league preview is filled only below league index 16, since it reads league
		// currentLeague + 1.
		if(HUDUser.Instance.currentLeague < 16)
		{
			var nextLeagueType = HUDUser.Instance.GetLeagueType(HUDUser.Instance.currentLeague+1);
			var nextLeagueLevel = HUDUser.Instance.GetLeagueLevel(HUDUser.Instance.currentLeague+1);
			this.leagueReference = LeagueReference.Get(nextLeagueType, nextLeagueLevel);
		
			this.nextLeague_goldLabel.text = this.leagueReference.goldBonus.ToString("N0");
			this.nextLeague_waterLabel.text = this.leagueReference.waterBonus.ToString("N0");
			if(this.leagueReference.oilBonus <= 0)
			{
				NGUITools.SetActive(this.nextLeague_oilBonus.gameObject, false);
			}
			else
			{
				NGUITools.SetActive(this.nextLeague_oilBonus.gameObject, true);
				this.nextLeague_oilLabel.text = this.leagueReference.oilBonus.ToString("N0");
			}
		
			this.lblNextLeague.text = LeagueReference.GetLeagueName(nextLeagueType, nextLeagueLevel);
			this.nextLeagueIcon.spriteName = leagueSpriteNames[nextLeagueType];
		}
		
		// The top type swaps the normal history table for the champion table and hides the
		// next-league preview; currentPassedLeagueTable records which table is in use for the rows
		// and for later Reposition calls.
		if(currentLeagueType==5)
		{
			this.nextLeaguePanel.gameObject.SetActive(false);
			NGUITools.SetActive(this.passedLeagueTable.transform.parent.gameObject, false);
			NGUITools.SetActive(this.passedLeagueTableChampion.transform.parent.gameObject, true);
			currentPassedLeagueTable = this.passedLeagueTableChampion;
		}
		else
		{
			this.nextLeaguePanel.gameObject.SetActive(true);
			NGUITools.SetActive(this.passedLeagueTableChampion.transform.parent.gameObject, false);
			NGUITools.SetActive(this.passedLeagueTable.transform.parent.gameObject, true);
			currentPassedLeagueTable = this.passedLeagueTable;
		}
		
		// Adds one row per league already passed. Example: with currentLeague 3, rows are added
		// for leagues 1 and 2.
		for(int i = 1; i < HUDUser.Instance.currentLeague; i++)
		{
			var leagueType = HUDUser.Instance.GetLeagueType(i);
			var leagueLevel = HUDUser.Instance.GetLeagueLevel(i);
			this.leagueReference = LeagueReference.Get(leagueType, leagueLevel);
			
			Transform leagueRow = MyPoolManager.Spawn("PassedLeagueRow", false);
			// The prefix from Utils.GetSortCharacters(i) gives each row a name built from its
			// index, ahead of the shared suffix.
			leagueRow.name = Utils.GetSortCharacters(i) + "_PassedLeagueRow";
			NGUITools.AddChildNoInstantiate(this.currentPassedLeagueTable.gameObject, leagueRow.gameObject, false);
			leagueRow.Find("LeagueIcon").GetComponent<UISprite>().spriteName = leagueSpriteNames[leagueType];
			leagueRow.Find("LblPassedLeague").GetComponent<UILabel>().text = LeagueReference.GetLeagueName(leagueType, leagueLevel);
			// Pooled rows may already carry the drag component, so it is added only when missing.
			if(leagueRow.GetComponent<UIDragScrollView>() == null)
				leagueRow.gameObject.AddComponent<UIDragScrollView>();
		}
		this.currentPassedLeagueTable.Reposition();
	}
	
	/// <summary>
	/// Parameterless form for callers that send no argument; it always shows the back button.
	/// </summary>
	private void SetLeagueInfoPanel()
	{
		SetLeagueInfoPanel(true);
	}
	
	private void SetLeagueInfoPanel(bool showBtnBack = true)
	{
		NGUITools.SetActive(this.infoPanel.gameObject, true);
		NGUITools.SetActive(this.promotedPanel.gameObject, false);
		NGUITools.SetActive(this.listPlayersPanel.gameObject, false);
		
		if(showBtnBack)
			UILeaderboard.Instance.ShowBtnBack(UILeaderboard.TabType.MY_LEAGUE);
		
		// Outside a league, the first league's trophyStart decides the panel: at or above it, the
		// end-league panel; below it, the no-league panel. In a league, the in-league panel.
		if(HUDUser.Instance.currentLeague <= 0)
		{
			this.leagueReference = LeagueReference.Get(0, 1);
			if(HUDUser.Instance.GetTrophies() >= this.leagueReference.trophyStart)
			{
				NGUITools.SetActive(this.noLeaguePanel, false);
				NGUITools.SetActive(this.inLeaguePanel, false);
				NGUITools.SetActive(this.endLeaguePanel, true);
			}
			else
			{
				NGUITools.SetActive(this.noLeaguePanel, true);
				NGUITools.SetActive(this.endLeaguePanel, false);
				NGUITools.SetActive(this.inLeaguePanel, false);
			}
		}
		else
		{
			NGUITools.SetActive(this.noLeaguePanel, false);
			NGUITools.SetActive(this.endLeaguePanel, false);
			NGUITools.SetActive(this.inLeaguePanel, true);
		}
	}
	
	/// <summary>
	/// The row's inputParams carry user id, name and clan id, in that order. Clicking your own row,
	/// or the row whose box is already open, just closes the box.
	/// </summary>
	private void EventClickRow(UIButtonMessage button)
	{
		var userId = button.inputParams[0].ToString();
		if(userId == AccountManager.userId || userId == this.currentUserId)
		{
			this.HideTipbox();
			return;
		}
		
		NGUITools.SetActive(this.cameraTipBox.gameObject, true);
		var userName = button.inputParams[1].ToString();
		var clanId = button.inputParams[2].ToString();
		
		NGUITools.SetActive(this.tipBox.gameObject, true);
		this.tipboxContent.localPosition = Vector3.zero;
		// Re-syncs the tip camera's y with the list camera, which may have scrolled since Init.
		this.cameraTipBox.transform.position = new Vector3(this.cameraTipBox.transform.position.x, this.draggableCamera.transform.position.y, this.cameraTipBox.transform.position.z);
		Utils.SetPositionY(this.tipBox, button.gameObject.transform.position.y + 0.2f);
		
		this.btnViewProfile.inputParams = new object[]{userId};
		this.btnVisit.inputParams = new object[]{userId};
		
		this.tipBox.Find("Content/Label").GetComponent<UILabel>().text = userName;
		
		// With an empty clan id, the view-clan button is hidden; the invite button depends on
		// Clan.CanInvite for that clan id.
		if(clanId == string.Empty)
		{
			NGUITools.SetActive(this.btnViewClan.gameObject, false);
		}
		else
		{
			this.btnViewClan.inputParams = new object[]{clanId};
			NGUITools.SetActive(this.btnViewClan.gameObject, true);
		}
		
		NGUITools.SetActive(this.btnInvite.gameObject, Clan.CanInvite(clanId));
		this.btnInvite.inputParams = new object[]{userId};
		
		// Both resets re-run the layout so the background fits the buttons now visible before its
		// corners are read below.
		this.actionUiTable.Reset();
		this.backgroundStretch.Reset();
		this.currentUserId = userId;
		
		// Under NGUI's corner order the last world corner is bottom-right, and GetSides index 3 is
		// the camera's bottom edge. Example: a corner at y -1.3 against a bottom of -1.0 moves the
		// content up by 0.3 to keep it on screen.
		Vector3 bottomCorners = this.tipBoxBackground.worldCorners[this.tipBoxBackground.worldCorners.Length-1];
		
		Vector3 bottomScreen = NGUITools.GetSides(this.cameraTipBox)[3];
		
		if(Mathf.Abs(bottomCorners.y) > Mathf.Abs (bottomScreen.y))
			this.tipboxContent.position = new Vector3(this.tipboxContent.position.x, this.tipboxContent.position.y + (Mathf.Abs(bottomCorners.y) - Mathf.Abs(bottomScreen.y)), this.tipboxContent.position.z);
	}
	
	/// <summary>
	/// Clearing currentUserId lets the next row click open the box again, even for the same row.
	/// </summary>
	public void HideTipbox()
	{
		this.currentUserId = string.Empty;
		NGUITools.SetActive(this.cameraTipBox.gameObject, false);
		NGUITools.SetActive(this.tipBox.gameObject, false);
	}
	
	private void EventVisit(UIButtonMessage button)
	{
		UIManager.Instance.EvenVisit(button.inputParams[0].ToString());
	}
	
	/// <summary>
	/// Hides this tab and registers it with the back button so returning from the profile re-shows
	/// it; the profile request gets the UIManager object as its callback target.
	/// </summary>
	private void EventViewProfile(UIButtonMessage button)
	{
		this.HideTipbox();
		NGUITools.SetActive(this.thisTransform.gameObject, false);
		UILeaderboard.Instance.ShowBtnBackWhenViewProfile(this.gameObject);
		NGUITools.SetActive(UILeaderboard.Instance.viewProfile.gameObject, true);
		UIManager.Instance.EvenViewProfile(button.inputParams[0].ToString(), UIManager.Instance.gameObject);
	}
	
	/// <summary>
	/// Hands the server's profile data to the leaderboard's profile view for display.
	/// </summary>
	private void LoadDataViewProfileCallback(Sfs2X.Entities.Data.ISFSObject data)
	{
		UILeaderboard.Instance.viewProfile.SetContent(data);
	}
	
	/// <summary>
	/// Only logs the error code; nothing in the interface changes.
	/// </summary>
	private void LoadDataViewProfileErrorCallback(int errorCode)
	{
		Utils.Log("LoadDataViewProfileErrorCallback: " + errorCode);
	}
	
	/// <summary>
	/// Clan.viewClanId must be set before the tab change, since the clan view reads this static
	/// value; MY_LEAGUE is passed as the second tab argument.
	/// </summary>
	private void EventViewClan(UIButtonMessage button)
	{
		this.HideTipbox();
		Clan.viewClanId = button.inputParams[0].ToString();
		UIPopup.Instance.popupLeaderboard.ChangeContent(UILeaderboard.TabType.VIEW_CLAN, UILeaderboard.TabType.MY_LEAGUE);
	}
	
	/// <summary>
	/// Sends the clan invite for the user stored in the button's inputParams, then closes the tip
	/// box.
	/// </summary>
	private void EventInvite(UIButtonMessage button)
	{
		SFSConnector.Self.InviteJoinClan(button.inputParams[0].ToString());
		this.HideTipbox();
	}
}
