/*
 * Shows a player's profile popup. Open asks the server for the profile through SFSConnector,
 * naming the callbacks as strings, and SetContent takes the returned ISFSObject to fill the
 * labels, clan info, button visibility, achievement rows and unit levels. Init must run first: it
 * spawns one pooled icon per barrack, dark barrack and spell unit into two tables, wires the
 * button targets and picks the viewport camera for the host (clan screen, leaderboard or
 * standalone). Achievement data lives in static lists: LoadAchievement parses raw entries,
 * SetAchievement derives one display entry per type, and rows named after their type are refreshed
 * from those entries.
 */
using UnityEngine;
using System.Collections.Generic;
using ClansImplementation;
using Sfs2X.Entities.Data;
using Boomlagoon.JSON;

public class UIViewProfile : Popup
{
	/// <summary>
	/// Members take their declaration order as values: DO_ACHIEVEMENT 0, CLAIM_ACHIEVEMENT 1,
	/// FINISH_ACHIEVEMENT 2. The row code in this class compares states against
	/// UIAchievements.AchievementState instead.
	/// </summary>
	public enum AchievementState
	{
		DO_ACHIEVEMENT,
		CLAIM_ACHIEVEMENT,
		FINISH_ACHIEVEMENT,
	}

	/// <summary>
	/// Number of stars UpdateAchievementRow fills, so each row's stars array needs at least this
	/// many entries; it also matches the level cap of 3 that SetAchievement uses.
	/// </summary>
	private int maxLevel = 3;

	/// <summary>
	/// Set in Init. SetAchievement reads Instance.data for trophies, so Init and SetContent must
	/// both have run before achievements are loaded.
	/// </summary>
	public static UIViewProfile Instance;
	public GameObject viewProfileContent;
	public Camera camera;
	
	UIButtonMessage btn;

	#region Summary
	public UILabel lblUsername;
	public UILabel lblLevel;
	public Transform clanInfo;
	public UISprite clanIcon;
	public UILabel lblClanName;
	public UILocalize lblClanPosition;
	public UISprite leagueIcon;
	public UILabel lblLeagueLevel;
	public UILabel lblTrophyNum;
	public UILabel lblAttacksWon;
	public UILabel lblDefensesWon;
	public GameObject txtAttacksWon;
	public GameObject txtDefensesWon;
	public GameObject txtTroopsDonated;
	public GameObject txtTroopsReceived;
	public UILabel txtAttacksWonLabel;
	public UILabel txtDefensesWonLabel;
	public UILabel txtTroopsDonatedLabel;
	public UILabel txtTroopsReceivedLabel;
	public UIButtonMessage btnVisit;
	public UIButtonMessage btnViewClan;
	public UIButtonMessage btnInvite;
	public UIButtonMessage btnBack;
	public GameObject titleGO;
	public GameObject backgroundGO;
	public GameObject btnCloseGO;
	public GameObject backgroundTopGO;
	#endregion

	#region UnitList
	public UITable topUnits;
	public UITable bottomUnits;
	public UsedUnitScript heroScript;
	public UsedUnitScript queenScript;
	#endregion

	#region Achievements
	public UITable uiTable;
	public UIDraggableCamera draggablePanel;
	public UIViewport viewport;
	#endregion

	#region Clan
	public UIViewClanContent viewClanContent;
	#endregion

    /// <summary>
    /// Index 0 holds the profile id, 1 the name and 2 the clan id, all filled by SetContent from
    /// the server data.
    /// </summary>
    private string[] userInfo = new string [3];
	/// <summary>
	/// Static, so every profile view shares it. LoadAchievement rebuilds it with one entry per type
	/// 0 to 19, and the rows read from it by type.
	/// </summary>
	private static List<AchievementData> listAchievement = new List<AchievementData>();
	/// <summary>
	/// Holds raw entries only while LoadAchievement runs, which sets it to null at the end, so
	/// SetAchievement works only when called from there.
	/// </summary>
	private static List<AchievementData> userAchievement = new List<AchievementData>();
	private AchievementRow achievementRowScript;
	private Transform achievementRow;
	private int type;
	public bool isLeaderboard;
	public bool isUIClan;

	private UILabel completedNumLabel;
	/// <summary>
	/// For achievement type 4, level n (1 to 3) counts as reached once unlockUnits[n-1] passes
	/// IsUnlocked.
	/// </summary>
	public static SoldierReference.UnitType[] unlockUnits = new SoldierReference.UnitType[]{SoldierReference.UnitType.ARCHER, SoldierReference.UnitType.WALL_BREAKER, SoldierReference.UnitType.DRAGON};
	private static AchievementData tempAchievement;
	/// <summary>
	/// Static barrack level that IsUnlocked compares against. SetContent sets it from blevel[0] for
	/// another player, or from the highest local barrack for the local player.
	/// </summary>
	private static int maxBarrackLevel = 0;
	private Vector3 dragPanelCachedPosition;
	private Vector4 dragPanelCachedClipping;
	private Transform targetToMove;
	private int targetTypeToMove;
	private Transform lastAchievement;
	private Camera cameraForDrag;

	#region Pool
	/// <summary>
	/// Index 0 is the user id string and index 1 the GameObject passed to GetUserProfile. It must
	/// be set before Open is called.
	/// </summary>
	public object[] viewingUserInfo;
	private ISFSObject data;
	/// <summary>
	/// Five building levels parsed from "blevel". UpdateUnitList uses index 0 for unit types below
	/// 10, index 1 for types 10 and up, 2 for the hero, 3 for the queen and 4 for spells.
	/// </summary>
	private int[] maxBuildingLevelArr = new int[5];
	/// <summary>
	/// Levels from "ulevel", indexed by unit or spell type (hero 14, queen 15, spells 16 to 20). A
	/// "ulevel" array longer than 24 would run past the end.
	/// </summary>
	private int[] unitLevelArr = new int[24];
	/// <summary>
	/// Profile id that EventBack returns to after viewing a clan. An empty string means none is
	/// stored.
	/// </summary>
	private string previousUserId = string.Empty;
	private Transform usedUnit;
	private UsedUnitScript usedUnitScript;
	private SoldierLevelReference soldierLevelRef;
	private SpellLevelReference spellLevelRef;
	private TileObject tempBuilding;
	#endregion

	/// <summary>
	/// Builds the unit icon grid, wires the buttons and sets up the view for its host. It must run
	/// before Open, because SetContent and UpdateUnitList rely on the children it creates.
	/// </summary>
	public void Init()
	{
		Instance = this;
		// Each item is named "<sort characters>_unit". UpdateUnitList later splits the name at '_'
		// and int.Parses the first part, so that prefix has to stay numeric.
		for(int i = 0; i < SoldierReference.barrackUnits.Length; i++)
		{
			soldierLevelRef = SoldierLevelReference.Get((int)SoldierReference.barrackUnits[i], UnitTrainingManager.GetUnitLevel((int)SoldierReference.barrackUnits[i]));
			usedUnit = MyPoolManager.Spawn("UsedUnitItem", false, true, Vector3.zero);
			usedUnit.name = Utils.GetSortCharacters(soldierLevelRef.type) + "_unit";
			// Reparents the pooled item under the bottom table without making a copy.
			NGUITools.AddChildNoInstantiate(bottomUnits.gameObject, usedUnit.gameObject);
			usedUnitScript = usedUnit.gameObject.GetComponent<UsedUnitScript>();
			usedUnitScript.stars.gameObject.SetActive(false);
			usedUnitScript.unitNum.gameObject.SetActive(false);
			usedUnitScript.clanIcon.gameObject.SetActive(false);
			usedUnitScript.unitIcon.gameObject.SetActive(true);
			// A type past the last index of the sprite table falls back to the generic troop
			// capacity icon.
			if(soldierLevelRef.type > SoldierReference.unitSpriteNames.Count - 1)
			{
				usedUnitScript.unitIcon.spriteName = "Icon_TroopCapacity"; 
			}
			else
			{
				usedUnitScript.unitIcon.spriteName = SoldierReference.unitSpriteNames[soldierLevelRef.type]; 
			}
		}
		for(int i = 0; i < SoldierReference.darkBarrackUnits.Length; i++)
		{
			soldierLevelRef = SoldierLevelReference.Get((int)SoldierReference.darkBarrackUnits[i], UnitTrainingManager.GetUnitLevel((int)SoldierReference.darkBarrackUnits[i]));
			usedUnit = MyPoolManager.Spawn("UsedUnitItem", false, true, Vector3.zero);
			usedUnit.name = Utils.GetSortCharacters(soldierLevelRef.type) + "_unit";
			NGUITools.AddChildNoInstantiate(bottomUnits.gameObject, usedUnit.gameObject);
			usedUnitScript = usedUnit.gameObject.GetComponent<UsedUnitScript>();
			usedUnitScript.stars.gameObject.SetActive(false);
			usedUnitScript.unitNum.gameObject.SetActive(false);
			usedUnitScript.clanIcon.gameObject.SetActive(false);
			usedUnitScript.unitIcon.gameObject.SetActive(true);
			// Here the fallback is chosen by whether the sprite table has a key for the type.
			if(SoldierReference.unitSpriteNames.ContainsKey(soldierLevelRef.type))
				usedUnitScript.unitIcon.spriteName = SoldierReference.unitSpriteNames[soldierLevelRef.type];
			else
				usedUnitScript.unitIcon.spriteName = "Icon_TroopCapacity"; 
		}
		bottomUnits.Reposition();

		// Spell types 16 through 20, five in all, go into the top table. Their sprite is looked up
		// with no fallback, so each of these types needs an entry in unitSpriteNames.
		for(int i = 16; i < 21; i++)
		{
			spellLevelRef = SpellLevelReference.Get(i, UnitTrainingManager.GetUnitLevel(i));
			usedUnit = MyPoolManager.Spawn("UsedUnitItem", false, true, Vector3.zero);
			usedUnit.name = Utils.GetSortCharacters(spellLevelRef.type) + "_spell";
			NGUITools.AddChildNoInstantiate(topUnits.gameObject, usedUnit.gameObject);
			usedUnitScript = usedUnit.gameObject.GetComponent<UsedUnitScript>();
			usedUnitScript.stars.gameObject.SetActive(false);
			usedUnitScript.unitNum.gameObject.SetActive(false);
			usedUnitScript.clanIcon.gameObject.SetActive(false);
			usedUnitScript.unitIcon.gameObject.SetActive(true);
			usedUnitScript.unitIcon.spriteName = SoldierReference.unitSpriteNames[i]; 
		}
		topUnits.Reposition();
		this.gameObject.SetActive(true);
		// thisTransform is the cached transform from Popup that HandleClosePopupCallback later
		// checks for its parent.
		this.thisTransform = this.transform;
        // A child named BtnClose is optional. When present, it is routed to CloseAll, which closes
        // every popup.
        if (this.thisTransform.Find("BtnClose") != null)
        {
			btn =((Transform)(this.thisTransform.Find("BtnClose"))).GetComponent<UIButtonMessage>();
			btn.target = this.gameObject;				
			btn.functionName = "CloseAll";
        }
		// Rows are built only when the table is empty, so existing rows are reused. If
		// listAchievement has not been loaded yet, nothing is added here and SetContent builds the
		// rows instead.
		if(uiTable.children.Count == 0)
		{
			for(int i = 0; i < listAchievement.Count; i++)
			{
				AddAchievementRow(listAchievement[i]);
			}
			uiTable.repositionNow = true;
		}
		
		btnVisit.target = this.gameObject;
		btnVisit.functionName = "EventVisit";
		btnViewClan.target = this.gameObject;
		btnViewClan.functionName = "EventViewClan";	
		btnInvite.target = this.gameObject;
		btnInvite.functionName = "EventInvite";

		// When embedded in the leaderboard or clan screen, the popup's own title, backgrounds and
		// close button are hidden because the host supplies them.
		titleGO.SetActive(!isLeaderboard && !isUIClan);
		backgroundGO.SetActive(!isLeaderboard && !isUIClan);
		if(backgroundTopGO!=null)
			backgroundTopGO.SetActive(!isLeaderboard && !isUIClan);
		btnCloseGO.SetActive(!isLeaderboard && !isUIClan);
		// The viewport must clip against the camera that renders the host. Only the standalone
		// popup moves down 30 units and wires the back button.
		if(isUIClan)
		{
			viewport.sourceCamera = UIClan.Instance.camera;
		}
		else if(isLeaderboard)
		{
			viewport.sourceCamera = UILeaderboard.Instance.camera;
		}
		else
		{
			viewport.sourceCamera = UIManager.Instance.gameScreenCamera;
			base.transform.localPosition = new Vector3(0, -30, 0);
			btnBack.target = this.gameObject;				
			btnBack.functionName = "EventBack";
		}
	}

	/// <summary>
	/// DestroyImmediate removes the child at once, so childCount drops on every pass. With a
	/// deferred Destroy, the loop would never end.
	/// </summary>
	public void ClearGrid()
	{
		while(uiTable.transform.childCount > 0)
		{
			DestroyImmediate(uiTable.transform.GetChild(0).gameObject);
		}
	}

	/// <summary>
	/// Hides the profile content until SetContent arrives. base.Open runs only when no other popup
	/// is listed as opening. A loading indicator is shown until the profile callback calls
	/// SetContent.
	/// </summary>
	public override void Open()
	{
        viewProfileContent.SetActive(false);
        if (UIPopup.listOpeningPopup.Count <= 0)
			base.Open();
		ShowLoading();
		SFSConnector.Self.GetUserProfile(viewingUserInfo[0].ToString(), viewingUserInfo[1] as GameObject, "LoadDataViewProfileCallback", "LoadDataViewProfileErrorCallback");
	}

	/// <summary>
	/// Greys out or shows each unit icon with its level. For the local player, live buildings and
	/// UnitTrainingManager supply the data. For anyone else, the "blevel" and "ulevel" arrays do.
	/// Every icon's BoxCollider is turned off so the icons ignore taps.
	/// </summary>
	public void UpdateUnitList()
	{
		JSONArray tempJsonArray = JSONArray.Parse(data.GetUtfString("blevel"));
		// Requires "blevel" to have at least five numbers.
		maxBuildingLevelArr = new int[]{(int)tempJsonArray[0].Number, (int)tempJsonArray[1].Number, (int)tempJsonArray[2].Number, (int)tempJsonArray[3].Number, (int)tempJsonArray[4].Number};

		if(data.GetUtfString("profileId") == AccountManager.userId)
		{
			tempBuilding = ObjectManager.Instance.GetHighestLevelBuilding(TileObject.Type.BARBARIAN_KING_ALTAR);
			// An altar still in its first construction counts as missing. The hero's level is unit
			// type 14 and the queen's is 15.
			if(tempBuilding != null && !tempBuilding.UnderConstructionFirstBuild())
			{
				GrayScale.SetNormal(heroScript.gameObject, true);
				heroScript.unitLevel.transform.parent.gameObject.SetActive(true);
				heroScript.unitLevel.text = UnitTrainingManager.GetUnitLevel(14).ToString();
			}
			else
			{
				GrayScale.SetGrayScale(heroScript.gameObject, true);
				heroScript.unitLevel.transform.parent.gameObject.SetActive(false);
			}
			tempBuilding = ObjectManager.Instance.GetHighestLevelBuilding(TileObject.Type.ARCHER_QUEEN_ALTAR);
			if(tempBuilding != null && !tempBuilding.UnderConstructionFirstBuild())
			{
				GrayScale.SetNormal(queenScript.gameObject, true);
				queenScript.unitLevel.transform.parent.gameObject.SetActive(true);
				queenScript.unitLevel.text = UnitTrainingManager.GetUnitLevel(15).ToString();
			}
			else
			{
				GrayScale.SetGrayScale(queenScript.gameObject, true);
				queenScript.unitLevel.transform.parent.gameObject.SetActive(false);
			}
			foreach(Transform child in bottomUnits.children)
			{
				int unitType = int.Parse(child.name.Split('_')[0]);
				// Example: a child named "12_unit" gives type 12, which is gated by the dark
				// barrack. Type 3 would be gated by the normal barrack.
				if(unitType >= 10)
				{
					tempBuilding = ObjectManager.Instance.GetHighestLevelBuilding(TileObject.Type.DARK_BARRACK);
				}
				else
				{
					tempBuilding = ObjectManager.Instance.GetHighestLevelBuilding(TileObject.Type.BARRACK);
				}
				bool unlocked = false;
				if(tempBuilding != null)
				{
					// A barrack still in its first construction passes level 0, so only units that
					// need no barrack level pass.
					if(SoldierReference.Unlocked(unitType, tempBuilding.UnderConstructionFirstBuild()?0:tempBuilding.reference.level))
					{
						GrayScale.SetNormal(child.gameObject, true);
						child.GetComponent<UsedUnitScript>().unitLevel.transform.parent.gameObject.SetActive(true);
						child.GetComponent<UsedUnitScript>().unitLevel.text = UnitTrainingManager.GetUnitLevel(unitType).ToString();
						unlocked = true;
					}
				}
				if(!unlocked)
				{
					GrayScale.SetGrayScale(child.gameObject, true);
					child.GetComponent<UsedUnitScript>().unitLevel.transform.parent.gameObject.SetActive(false);
				}
				child.GetComponent<BoxCollider>().enabled = false;
			}
			
			foreach(Transform child in topUnits.children)
			{
				int unitType = int.Parse(child.name.Split('_')[0]);
				tempBuilding = ObjectManager.Instance.GetHighestLevelBuilding(TileObject.Type.SPELL_FACTORY);
				bool unlocked = false;
				if(tempBuilding != null)
				{
					if(SpellReference.Unlocked(unitType, tempBuilding.UnderConstructionFirstBuild()?0:tempBuilding.reference.level))
					{
						GrayScale.SetNormal(child.gameObject, true);
						child.GetComponent<UsedUnitScript>().unitLevel.transform.parent.gameObject.SetActive(true);
						child.GetComponent<UsedUnitScript>().unitLevel.text = UnitTrainingManager.GetUnitLevel(unitType).ToString();
						unlocked = true;
					}
				}
				if(!unlocked)
				{
					GrayScale.SetGrayScale(child.gameObject, true);
					child.GetComponent<UsedUnitScript>().unitLevel.transform.parent.gameObject.SetActive(false);
				}
				child.GetComponent<BoxCollider>().enabled = false;
			}
		}
		else
		{
			// Fills unitLevelArr from the server list, which is indexed by unit type.
			JSONArray tempJsonArray2 = JSONArray.Parse(data.GetUtfString("ulevel"));
			for(int j = 0; j < tempJsonArray2.Length; j++)
			{
				unitLevelArr[j] = (int)tempJsonArray2[j].Number;
			}
			// An altar level above 0 means the other player has built it, so the hero icon shows
			// unitLevelArr[14].
			int tempMaxBuildingLevel = maxBuildingLevelArr[2];
			if(tempMaxBuildingLevel > 0)
			{
				GrayScale.SetNormal(heroScript.gameObject, true);
				heroScript.unitLevel.transform.parent.gameObject.SetActive(true);
				heroScript.unitLevel.text = unitLevelArr[14].ToString();
			}
			else
			{
				GrayScale.SetGrayScale(heroScript.gameObject, true);
				heroScript.unitLevel.transform.parent.gameObject.SetActive(false);
			}
			tempMaxBuildingLevel = maxBuildingLevelArr[3];
			if(tempMaxBuildingLevel > 0)
			{
				GrayScale.SetNormal(queenScript.gameObject, true);
				queenScript.unitLevel.transform.parent.gameObject.SetActive(true);
				queenScript.unitLevel.text = unitLevelArr[15].ToString();
			}
			else
			{
				GrayScale.SetGrayScale(queenScript.gameObject, true);
				queenScript.unitLevel.transform.parent.gameObject.SetActive(false);
			}
			foreach(Transform child in bottomUnits.children)
			{
				int unitType = int.Parse(child.name.Split('_')[0]);
				// Uses the barrack level by default and switches to the dark barrack level for
				// types 10 and up, mirroring the local branch.
				tempMaxBuildingLevel = maxBuildingLevelArr[0];
				if(unitType >= 10)
				{
					tempMaxBuildingLevel = maxBuildingLevelArr[1];
				}
				if(SoldierReference.Unlocked(unitType, tempMaxBuildingLevel))
				{
					GrayScale.SetNormal(child.gameObject, true);
					child.GetComponent<UsedUnitScript>().unitLevel.transform.parent.gameObject.SetActive(true);
					child.GetComponent<UsedUnitScript>().unitLevel.text = unitLevelArr[unitType].ToString();
				}
				else
				{
					GrayScale.SetGrayScale(child.gameObject, true);
					child.GetComponent<UsedUnitScript>().unitLevel.transform.parent.gameObject.SetActive(false);
				}
				child.GetComponent<BoxCollider>().enabled = false;
			}
			
			foreach(Transform child in topUnits.children)
			{
				int unitType = int.Parse(child.name.Split('_')[0]);
				tempMaxBuildingLevel = maxBuildingLevelArr[4];
				if(SpellReference.Unlocked(unitType, tempMaxBuildingLevel))
				{
					GrayScale.SetNormal(child.gameObject, true);
					child.GetComponent<UsedUnitScript>().unitLevel.transform.parent.gameObject.SetActive(true);
					child.GetComponent<UsedUnitScript>().unitLevel.text = unitLevelArr[unitType].ToString();
				}
				else
				{
					GrayScale.SetGrayScale(child.gameObject, true);
					child.GetComponent<UsedUnitScript>().unitLevel.transform.parent.gameObject.SetActive(false);
				}
				child.GetComponent<BoxCollider>().enabled = false;
			}
		}
	}
    
    /// <summary>
    /// Callback target with the profile data. It hides the loading indicator, stores the data and
    /// fills the summary, clan block, buttons and stats. It then reloads achievements, builds rows
    /// if needed, refreshes every row and finally updates the unit list.
    /// </summary>
    public void SetContent(ISFSObject inputData)
    {
		HideLoading();
		data = inputData;
		this.viewProfileContent.SetActive(true);
		userInfo[0] = data.GetUtfString("profileId");
		userInfo[1] = data.GetUtfString("name");
		userInfo[2] = data.GetUtfString("clanId");
			
		lblUsername.text = data.GetUtfString("name");
		lblLevel.text = ""+ data.GetInt("level");
		// "N0" adds group separators with no decimals, for example 12345 gives "12,345" in an
		// English culture.
		lblTrophyNum.text = ""+ data.GetInt("trophies").ToString("N0");
		// A league level of 0 means unranked: the attack and defense stats are hidden and a blank
		// badge is shown.
		if(data.GetInt("leagueLevel")>0)
		{
			lblAttacksWon.gameObject.SetActive(true);
			lblDefensesWon.gameObject.SetActive(true);
			txtAttacksWon.SetActive(true);
			txtDefensesWon.SetActive(true);
			leagueIcon.spriteName = UIMyLeagueContent.leagueSpriteNames[HUDUser.Instance.GetLeagueType(data.GetInt("leagueLevel"))];
			lblLeagueLevel.text = HUDUser.Instance.GetLeagueLevelString(data.GetInt("leagueLevel"));
		}
		else
		{
			lblAttacksWon.gameObject.SetActive(false);
			lblDefensesWon.gameObject.SetActive(false);
			txtAttacksWon.SetActive(false);
			txtDefensesWon.SetActive(false);
			leagueIcon.spriteName = "LeagueBadge_Blank";
			lblLeagueLevel.text = string.Empty;
		}
        // For another player, the clan details come from the payload. For the local player, name,
        // level and clan come from the local account instead.
        if (userInfo[0] != AccountManager.userId)
        {
			// IsUnlocked reads this value, so it must be set before LoadAchievement runs below.
			maxBarrackLevel = (int)JSONArray.Parse(data.GetUtfString("blevel"))[0].Number;
			if(!string.IsNullOrEmpty(userInfo[2]))
			{
				btnViewClan.inputParams = new object[]{userInfo[2]};
				btnViewClan.gameObject.SetActive(true);
				clanInfo.gameObject.SetActive(true);
				lblClanName.text = data.GetUtfString("clanName");
				clanIcon.spriteName = UIClanContent.GetFlagSpriteName(data.GetInt("clanSymbol"));
				lblClanPosition.SetText(ClanRole.ToLocalizeString(data.GetInt("clanRole")));
			}
			else
			{
				btnViewClan.gameObject.SetActive(false);
				clanInfo.gameObject.SetActive(false);
			}
        }
        else
        {
			if(ObjectManager.Instance.GetHighestLevelBuilding(TileObject.Type.BARRACK) != null)
				maxBarrackLevel = ObjectManager.Instance.GetHighestLevelBuilding(TileObject.Type.BARRACK).level;
			else
				maxBarrackLevel = 0;
			lblUsername.text = AccountManager.username;
			lblLevel.text = "" + HUDUser.Instance.GetLevel();
			
			if(!string.IsNullOrEmpty(AccountManager.clanId))
			{
				btnViewClan.inputParams = new object[]{AccountManager.clanId};
				btnViewClan.gameObject.SetActive(true);
				clanInfo.gameObject.SetActive(true);
				lblClanName.text = AccountManager.clanName;
				clanIcon.spriteName = UIClanContent.GetFlagSpriteName(AccountManager.clanSymbol);
				lblClanPosition.key = ClanRole.ToLocalizeString(AccountManager.clanRole);
			}
			else
			{
				btnViewClan.gameObject.SetActive(false);
				clanInfo.gameObject.SetActive(false);
			}
        }
        // Invite is offered only when Clan.CanInvite accepts this player's clan id and the profile
        // is not the local player.
        if(Clan.CanInvite(userInfo[2])&&data.GetUtfString("profileId") != AccountManager.userId)
		{
			btnInvite.gameObject.SetActive(true);
		}
        else
        {
			btnInvite.gameObject.SetActive(false);
        }
        // Visit is hidden when the profile belongs to the base already on screen: the local
        // player's own base in normal mode, or the viewed player's base while viewing another.
        if((!Director.Instance.IsViewOther()&&data.GetUtfString("profileId")==AccountManager.userId)||(Director.Instance.IsViewOther()&&data.GetUtfString("profileId")==ViewOtherScreen.playerId))
		{
			btnVisit.gameObject.SetActive(false);
        }
        else
        {
			btnVisit.gameObject.SetActive(true);
        }
        txtAttacksWonLabel.text = ""+data.GetInt("attacksWon");
		txtDefensesWonLabel.text = ""+data.GetInt("defensesWon");
		txtTroopsDonatedLabel.text = ""+data.GetInt("troopsDonated");
		txtTroopsReceivedLabel.text = ""+data.GetInt("troopsReceived");
				
		// The "achievements" array is parsed and passed to LoadAchievement. When the profile is
		// the local player's, the payload list is ignored in favour of the local list.
		JSONArray tmpArray = JSONArray.Parse(data.GetUtfString("achievements"));
		LoadAchievement(tmpArray, userInfo[0]==AccountManager.userId);
		if(uiTable.children.Count == 0 && uiTable.children.Count == 0)
		{
			for(int i = 0; i < listAchievement.Count; i++)
			{
				AddAchievementRow(listAchievement[i]);
			}
			uiTable.repositionNow = true;
		}
		for(int i = 0; i < uiTable.children.Count; i++)
		{
			UpdateAchievementRow(uiTable.children[i]);
		}
		UpdateUnitList();
	}
	/// <summary>
	/// After the open animation, scrolls the achievement panel toward targetToMove when it is set
	/// and its type is above 2. The move is capped at the top of the last row (type 19) so the list
	/// does not scroll past its end.
	/// </summary>
	public override void HandleOpenPopupCallback ()
	{
		base.HandleOpenPopupCallback ();
		if(targetToMove!=null&&targetTypeToMove>2)
		{
			Vector3 targetPosition = new Vector3(draggablePanel.transform.position.x, targetToMove.position.y, draggablePanel.transform.position.z);
			Vector3 temp = new Vector3(targetPosition.x + cameraForDrag.rect.xMin, targetPosition.y - cameraForDrag.rect.yMin, 0);
			Bounds bounds = NGUIMath.CalculateAbsoluteWidgetBounds(lastAchievement);
			
			// If the last row's top edge is above the target height, that edge, offset by the drag
			// camera's rect yMin, becomes the target instead.
			if(bounds.max.y > targetPosition.y)
			{
				targetPosition = new 
					Vector3(draggablePanel.transform.position.x, bounds.max.y + cameraForDrag.rect.yMin
					        , draggablePanel.transform.position.z);
			}
			// Tweens the panel to the target position over 0.3 seconds.
			draggablePanel.transform.positionTo(0.3f, targetPosition);
		}
	}
	
	/// <summary>
	/// Static helper that refreshes one row in the ACHIEVEMENTS popup if that popup is currently
	/// open. Otherwise it does nothing.
	/// </summary>
	public static void UpdateOpeningAchievementRow(int achievementType)
	{
		Popup a = UIPopup.Instance.GetOpeningPopup(UIPopup.PopupType.ACHIEVEMENTS);
        if (a != null)
            ((UIAchievements)a).UpdateAchievementRow(achievementType);
	}

	/// <summary>
	/// Finds the row by the name AddAchievementRow gave it and refreshes it. A type with no row is
	/// skipped.
	/// </summary>
	public void UpdateAchievementRow(int achievementType)
	{
		for(int i = 0; i < uiTable.children.Count; i++)
		{
			if (uiTable.children[i].name == Utils.GetSortCharacters(achievementType) + "_AchievementRowSmall")
			{
                UpdateAchievementRow(uiTable.children[i]);
			}
		}
	}
	
	/// <summary>
	/// Reads the type back from the row name, looks up its entry in listAchievement, and sets the
	/// title, description, progress or finish text, and stars. It works through the shared
	/// achievementRowScript, type and tempAchievement fields.
	/// </summary>
	void UpdateAchievementRow(Transform achievementRow)
    {
       
        achievementRowScript = achievementRow.GetComponent<AchievementRow>();
		
        type = int.Parse(Utils.GetSortNumber(achievementRow.name));
        
        tempAchievement = GetAchievement(type);
        
		achievementRowScript.achieveTitleLabel.SetText("Achivements_" + tempAchievement.name + "_Name");
		// The "quantity" variable is registered just before GetProcessString builds the
		// description text.
		UIVariables.AddVar("quantity", tempAchievement.reqQuantity.ToString("N0"));
		achievementRowScript.profile_lblAchieveDes.text = StringProcessor.GetProcessString("Achivements_" + tempAchievement.name + "_Description_"+tempAchievement.level, true);
		achievementRowScript.transform.Find("LeftPanel/FinishLabel").gameObject.SetActive(false);
		// In-progress state: the progress bar is shown. Type 4 has no counted quantity, so it
		// always shows 0 of 1.
		if (tempAchievement.state == (int) UIAchievements.AchievementState.DO_ACHIEVEMENT)
		{		
			achievementRowScript.lblFinishInfo.text = string.Empty;
			achievementRowScript.barPanel.SetActive(true);
			if(tempAchievement.type != 4)
			{
				achievementRowScript.currentPass.text = Utils.GetCorrectString(tempAchievement.quantity.ToString("N0"), tempAchievement.reqQuantity.ToString("N0"));
               	achievementRowScript.progressBar.sliderValue = Utils.GetBarWidth(tempAchievement.quantity, tempAchievement.reqQuantity);
			}
			else
			{
				achievementRowScript.currentPass.text = Utils.GetCorrectString(0, 1);
               	achievementRowScript.progressBar.sliderValue = Utils.GetBarWidth(0, 1);
			}
		}
		else if(tempAchievement.state == (int) UIAchievements.AchievementState.FINISH_ACHIEVEMENT)
		{
			// Finished state: the bar is hidden. Types 4 and 17 show an empty finish label, and
			// every other type shows its finish text followed by the final quantity.
			achievementRowScript.barPanel.SetActive(false);
			achievementRowScript.lblFinishInfo.gameObject.SetActive(true);
			if(tempAchievement.type != 4 && tempAchievement.type != 17)
				achievementRowScript.lblFinishInfo.text = Localization.instance.Get("Achievements_" + tempAchievement.name + "_FinishLabel") + " " + tempAchievement.quantity.ToString("N0");
            else if (tempAchievement.type == 4)
				achievementRowScript.lblFinishInfo.text = string.Empty;
			    else
				achievementRowScript.lblFinishInfo.text = string.Empty;
			// A finished type 4 switches to the description key formed from the state value plus
			// one.
			if (tempAchievement.type == 4)
			{
				achievementRowScript.profile_lblAchieveDes.text = StringProcessor.GetProcessString("Achivements_releasethearchers_Description_"+(tempAchievement.state+1), true);
			}
              
		}
		// Star i is full when i is below level minus 1, or when the achievement is finished.
		// Example: level 2 in progress gives one full star and two empty; a finished row gives
		// three full.
		for (int i = 0; i < this.maxLevel; i++)
		{
			if (i < tempAchievement.level - 1 || tempAchievement.state == (int) UIAchievements.AchievementState.FINISH_ACHIEVEMENT)
			{
				achievementRowScript.stars[i].spriteName = "Achievements_StarMed_Full";
			}
			else
			{
				achievementRowScript.stars[i].spriteName = "Achievements_StarMed_Empty";
			}
		}
	} 
	
	/// <summary>
	/// Loads the small row prefab, names it "&lt;sort characters&gt;_AchievementRowSmall" so it can
	/// be found by type, parents it into uiTable and links its drag handler to draggablePanel. The
	/// type 19 row is remembered as the list end for scrolling.
	/// </summary>
	public void AddAchievementRow(AchievementData achiveItem)
	{
		type = achiveItem.type;
		achievementRow = ((GameObject) Instantiate(Resources.Load("Prefabs/Screens/UI/AchievementRowSmall"))).transform;
		achievementRow.gameObject.name = Utils.GetSortCharacters(type) + "_AchievementRowSmall";
		GameObject tempInstantiated = NGUITools.AddChildNoInstantiate(uiTable.gameObject, achievementRow.gameObject);
		achievementRowScript = achievementRow.GetComponent<AchievementRow>();
		achievementRowScript.dragCamera.draggableCamera = draggablePanel;
		if(type == 19)
		{
			lastAchievement = tempInstantiated.transform;
		}
	}
	
	public override void Destroy()
	{
        Destroy(this.gameObject);
	}
	
	
	/// <summary>
	/// Counts stars earned: 3 for each finished achievement, otherwise level minus 1. Example:
	/// entries at levels 1 and 2 plus one finished give 0 + 1 + 3 = 4.
	/// </summary>
	int GetCompletedNum()
	{
		int tmpNum = 0;
		
		for (int i = 0; i < listAchievement.Count; i++)
		{
			if (listAchievement[i].state == (int) UIAchievements.AchievementState.FINISH_ACHIEVEMENT)
				tmpNum = tmpNum + 3;
			else
				tmpNum = tmpNum + (listAchievement[i].level - 1);
		}
		
		return tmpNum;
	}
	
	
	/// <summary>
	/// Builds the display entry for one type from the raw entries. Starting at the stored level, it
	/// steps up at most twice, up to level 3, while the quantity meets the requirement of the
	/// current level. Any stored state other than finished is replaced by 0, unless level 3 is met.
	/// Example: stored level 1, quantity 500, with requirements 100, 300 and 1000: level becomes 2,
	/// then 3, and since 500 is below 1000 the state stays 0.
	/// </summary>
	static AchievementData SetAchievement(int uType)
    {
        int uLevel = 1;
        int uState = 0;
        AchievementReference achievementReference;
        for(int i = 0; i < userAchievement.Count; i++)
        {
            if (userAchievement[i].type == uType)
            {
                uLevel = userAchievement[i].level;
                achievementReference = AchievementReference.Get(uType, uLevel);
                int uQuantity = userAchievement[i].quantity;
                if(userAchievement[i].type != 4)
                {
                    if (userAchievement[i].state == (int)UIAchievements.AchievementState.FINISH_ACHIEVEMENT)
                    {
                        uLevel = 3;
                        uState = userAchievement[i].state;
                    }
                    else
                    {
                        // For type 7, the current trophy count from the loaded profile replaces a
                        // lower stored quantity.
                        if (userAchievement[i].type == 7 && uQuantity < Instance.data.GetInt("trophies"))
                        {
                            uQuantity = Instance.data.GetInt("trophies");
                        }
                        if (uQuantity >= achievementReference.reqQuantity)
                        {
                            if (uLevel + 1 <= 3)
                            {
                                uLevel++;
                               
                                achievementReference = AchievementReference.Get(uType, uLevel);
                                if (userAchievement[i].quantity >= achievementReference.reqQuantity)
                                {
                                    if (userAchievement[i].level + 2 <= 3)
                                    {
                                        uLevel++;
                                        achievementReference = AchievementReference.Get(uType, uLevel);
                                    }
                                }
                            }
                        }
                        if (uLevel == 3 && uQuantity >= achievementReference.reqQuantity)
                        {
                            uState = (int)UIAchievements.AchievementState.FINISH_ACHIEVEMENT;
                        }

                    }
                }
                else
                {
                	// Type 4 steps levels by unit unlocks instead of quantity: level n is met when
                	// unlockUnits[n-1] is unlocked at maxBarrackLevel. uLevel must stay between 1
                	// and 3 to index that array.
                	if(IsUnlocked((int)unlockUnits[uLevel-1]))
                	{
                		if(uLevel + 1 <= 3)
                		{
                			uLevel++;
                			achievementReference = AchievementReference.Get(uType, uLevel);
							if(IsUnlocked((int)unlockUnits[uLevel-1]))
							{
								if(userAchievement[i].level + 2 <= 3)
                                {
                                    uLevel++;
                                    achievementReference = AchievementReference.Get(uType, uLevel);
                                }
							}
                		}
                	}
                	
                	if(uLevel == 3 && IsUnlocked((int)unlockUnits[uLevel-1]))
                            uState = (int)UIAchievements.AchievementState.FINISH_ACHIEVEMENT;
                }

                return new AchievementData(userAchievement[i].type
                    , uQuantity
                    , uLevel
                    , uState
                    , achievementReference.name
                    , achievementReference.description
                    , achievementReference.expReward
                    , achievementReference.gemReward
                    , achievementReference.reqQuantity);
            }
        }
        // No raw entry for this type: returns level 1 in state 0, with quantity 1 for type 2 and 0
        // for every other type.
        achievementReference = AchievementReference.Get(uType, uLevel);
        return new AchievementData(achievementReference.type
            , achievementReference.type == 2 ? 1 : 0
            , 1
            , 0
            , achievementReference.name
            , achievementReference.description
            , achievementReference.expReward
            , achievementReference.gemReward
            , achievementReference.reqQuantity);
    }
	
	/// <summary>
	/// Rebuilds listAchievement. The raw list comes from the local UIAchievements list when isMe is
	/// true, or otherwise from JSON objects with "type", "quantity", "level" and "state". A null
	/// array leaves no raw entries, so every type gets the default. It then derives types 0 to 19
	/// through SetAchievement and drops the raw list.
	/// </summary>
	public static void LoadAchievement(JSONArray tmpArray, bool isMe = false)
    {
        int i;
        JSONObject tmpObject;
        listAchievement.Clear();
        userAchievement = new List<AchievementData>();
        if (!isMe)
        {
            if (tmpArray != null)
            {
                for (i = 0; i < tmpArray.Length; i++)
                {
                    tmpObject = tmpArray[i].Obj;
                    userAchievement.Add(new AchievementData(tmpObject.GetInt("type"), tmpObject.GetInt("quantity"), tmpObject.GetInt("level"), tmpObject.GetInt("state")));
                }
            }
        }
        else
        {
            List<AchievementData> achievementList = new List<AchievementData>(UIAchievements.GetAchievementList());
            for (i = 0; i < achievementList.Count; i++)
            {
				userAchievement.Add(new AchievementData(achievementList[i].type, achievementList[i].quantity, achievementList[i].level, achievementList[i].state));
            }
        }
        for (i = 0; i < 20; i++)
        {
            listAchievement.Add(SetAchievement(i));
        }

        userAchievement = null;
    }

	/// <summary>
	/// Clears the stored back target. When the view sits under the leaderboard, it returns early,
	/// skipping the base callback and leaving the object alive. Otherwise it clears the popup
	/// manager's reference and destroys itself.
	/// </summary>
	public override void HandleClosePopupCallback()
    {
		previousUserId = string.Empty;
		if(UILeaderboard.Instance!=null&&thisTransform.parent == UILeaderboard.Instance.transform)
		{
			return;
		}
        base.HandleClosePopupCallback();
		targetToMove = null;
        UIPopup.Instance.uiViewProfile = null;
        Destroy(this.gameObject);
    }

    /// <summary>
    /// Replaces every entry in listAchievement whose type matches with the given data.
    /// </summary>
    static void SetUserAchivement(AchievementData achievData)
    {
        for(int i = 0; i < listAchievement.Count; i++)
        {
            if(listAchievement[i].type == achievData.type)
            {
                listAchievement[i] = achievData;
            }
        }
    }
	
	/// <summary>
	/// Notifies the running chapter with SendMessage using DontRequireReceiver, so a missing
	/// handler causes no error. It also hides any loading indicator left from a pending request.
	/// </summary>
	public override void ClosePopup()
	{
		base.ClosePopup();
        
		if(ChapterManager.IsRunning)
			ChapterManager.Instance.SendMessage("OnCloseUIAchievements", this.gameObject, SendMessageOptions.DontRequireReceiver);
		HideLoading();
	}

	/// <summary>
	/// While the back button is visible, a hardware back returns to the previous profile instead of
	/// closing the popup.
	/// </summary>
	public override void ClosePopupByBtnBack()
	{
		if(btnBack.gameObject.activeSelf)
		{
			EventBack();
		}
		else
		{
			ClosePopup();
		}
	}

	public void CloseAll()
	{
		UIPopup.Instance.CloseAll();
	}
	
	/// <summary>
	/// Linear search by type. A miss logs and returns a default AchievementData instead of null.
	/// </summary>
	public static AchievementData GetAchievement(int uType)
	{
		for (int i = 0; i < listAchievement.Count; i++)
		{
			if (listAchievement[i].type == uType)
			{
				return listAchievement[i];
			}
		}
		Utils.Log("CANT FIND ACHIEVEMENT!");
		return new AchievementData();
	}

	#region Handle Unit Protection
	/// <summary>
	/// Example: a unit requiring barrack level 3 with maxBarrackLevel 2 returns false. The result
	/// depends on SetContent having set maxBarrackLevel for the current profile.
	/// </summary>
	public static bool IsUnlocked(int unitType)
	{
		SoldierReference tempReference = SoldierReference.Get(unitType);
		if(tempReference.barracksRequireLevel <= maxBarrackLevel)
		{
			return true;
		}
		return false;
	}
	#endregion

	/// <summary>
	/// Visits the base of the profile currently loaded in data.
	/// </summary>
	void EventVisit()
	{
		UIManager.Instance.EvenVisit(data.GetUtfString("profileId"));
	}

	/// <summary>
	/// The clan id comes from the inputParams SetContent put on the button. Inside the leaderboard
	/// or clan screen, the host switches tabs. Standalone, this popup hides the profile and shows a
	/// clan panel, creating it once and reusing it afterwards.
	/// </summary>
	void EventViewClan(UIButtonMessage button)
	{
		Clan.viewClanId = button.inputParams[0].ToString();
		if(UILeaderboard.Instance != null && this.transform.parent == UILeaderboard.Instance.transform)
		{
			UIPopup.Instance.popupLeaderboard.ChangeContent(UILeaderboard.TabType.VIEW_CLAN, UILeaderboard.Instance.currentTab);
		}
		else if(UIClan.Instance != null && this.transform.parent == UIClan.Instance.transform)
		{
			if(Director.Instance.IsGameScreen())
				UIPopup.Instance.popupClan.ChangeContent(UIClan.TabType.CLAN_CASTLE_VIEW_CLAN, UIClan.Instance.CurrentTab);
			else
				UIPopup.Instance.popupClan.ChangeContent(UIClan.TabType.CLAN_CASTLE_VIEW_CLAN, UIClan.Instance.CurrentTab, false);
		}
		else
		{
			// Only the first profile is saved, so after several clan views Back still returns to
			// the profile that started the chain.
			if(string.IsNullOrEmpty(previousUserId))
				previousUserId = data.GetUtfString("profileId");
			btnBack.gameObject.SetActive(true);
			viewProfileContent.gameObject.SetActive(false);
			if(viewClanContent == null)
			{
				GameObject tmpGO = NGUITools.AddChild(this.gameObject, Resources.Load(Global.uiPrefabPath + "Leaderboard/ViewClanContent", typeof(GameObject)) as GameObject);
				tmpGO.name = "ViewClanContent";
				viewClanContent = tmpGO.GetComponent<UIViewClanContent>();
				viewClanContent.Init();
			}
			Utils.SetActive(viewClanContent.gameObject, true);
			viewClanContent.Open(false, true);
		}
	}
	
	/// <summary>
	/// Sends a clan invite to the player whose profile is loaded.
	/// </summary>
	void EventInvite()
	{
		SFSConnector.Self.InviteJoinClan(data.GetUtfString("profileId"));
	}

	/// <summary>
	/// Reloads the saved profile, using UIManager's GameObject as the callback target. It relies on
	/// viewClanContent, which EventViewClan creates before the back button is ever shown.
	/// </summary>
	void EventBack()
	{
		viewingUserInfo = new object[]{previousUserId, UIManager.Instance.gameObject};
		btnBack.gameObject.SetActive(false);
		viewClanContent.gameObject.SetActive(false);
		previousUserId = string.Empty;
		Open();
	}
	

	/// <summary>
	/// Open calls this before the profile request. SetContent hides the indicator again.
	/// </summary>
	public void ShowLoading()
	{
		UIManager.Instance.ShowLoadingIndicator();
	}
	
	/// <summary>
	/// Called when data arrives in SetContent and again on ClosePopup.
	/// </summary>
	public void HideLoading()
	{
		UIManager.Instance.HideLoadingIndicator();
	}
}
