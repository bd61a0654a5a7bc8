/*
 * Drives the campaign popup. Init finds the NGUI widgets by child path and wires the button
 * callbacks to this object, then LoadMap fills each CampaignNode from
 * CampaignManager.listCampaigns and selects the highest unlocked campaign. Open slides the left
 * and right panels in with LeanTween and fades in a dim background; ClosePopup reverses the slide
 * and HideDimCallback finishes the teardown. A campaign fight saves game data, then hands a stored
 * map to FightScreen; a multiplayer match deducts gold, saves, asks SFSConnector for opponent data
 * and passes the reply to FightScreen. Both routes wait for the loading fade-out before calling
 * Destroy and Director.SetScreen(2), and HandleErrorParse clears the busy flags on failure.
 */
using UnityEngine;
using System.Collections;
using Boomlagoon.JSON;
using System.Collections.Generic;

public class UICampaign : MonoBehaviour{
	#region Singleton
	/// <summary>
	/// Assigned in Init before the null check on obj, so it is set even when Init returns early.
	/// </summary>
	public static UICampaign Instance { get; private set; }
	#endregion
	
	/// <summary>
	/// Denominator of the star total: LoadMap sums gainedStar over every campaign and shows it
	/// against this value.
	/// </summary>
	private int maxStar = 150;

	public GameObject campaignPopup;
	
	private Transform thisTransform;
	
	private UIDraggableCamera draggableCamera;
	private Transform topLeftDragCamera;
	
	private UISprite LeftBg;
	private Transform RightBg;
	private Transform SingleMap;
	private float screenFlyTime = 0.5f;

	/// <summary>
	/// Tween options for the left panel's slide in Open; Init rebuilds it with an easeOutCubic
	/// ease.
	/// </summary>
	Hashtable optional = new Hashtable();

	private UILabel trophyLabel;
	
	private Transform tempCampaignNode;
	private CampaignNode tempNode;
		
	private bool isSelfAttack;
	
	private Transform tempCampaignNodeHolder;
	private Transform tempOldNode;
	
	private UISprite tempSprite;
	
	private Transform campaignLoot;
	private UILabel lootableGoldLabel, lootableWaterLabel;
	private UILabel totalStarLabel;
	private UILabel matchCostLabel;
	private UIButtonMessage btn;
	
	/// <summary>
	/// Name colours: the selecting colour is applied by StopGlowMapNode, the grey marks locked
	/// nodes, and black marks a locked node while it is selected.
	/// </summary>
	private Color textSelectingColor = new Color(245f/255f, 220f/255f, 128f/255f);
	private Color textLockColor = new Color(128f/255f, 128f/255f, 128f/255f);
	private Color textLockSelectColor = Color.black;
	
	/// <summary>
	/// Name label heights: highest when selected, lower when unlocked but unselected, lowest when
	/// locked.
	/// </summary>
	private Vector3 namePosSelect = new Vector3(0f, 93f, 0f);
	private Vector3 namePosUnSelect = new Vector3(0f, 65f, 0f);
	private Vector3 namePosLock = new Vector3(0f, 36f, 0f);
	
	/// <summary>
	/// Star holder heights for a selected and an unselected node.
	/// </summary>
	private Vector3 starIconSelect = new Vector3(0f, 60f, 0f);
	private Vector3 starIconUnselect = new Vector3(0f, 30f, 0f);
	
	/// <summary>
	/// Unlocked campaign with the largest type and its node, found by LoadMap and reselected by
	/// StartOpen on every open.
	/// </summary>
	private CampaignData highestUnlockedcampRef;
	private Transform highestUnlockedcamp;
	
	/// <summary>
	/// Gold charged for a multiplayer search. Takes the MATCH_COST entry for the town hall level
	/// XORed with BuildingReference.random, or 0 when no HUDUser exists. It is read again on
	/// deduction and on refund.
	/// </summary>
	public static int matchCost {
		get {
			HUDUser obj = HUDUser.Instance;
			if (obj != null) {
				return GameConstants.MATCH_COST[obj.GetTownHallLevel()] ^ BuildingReference.random;
			}
			return 0;
		}
	}
	
	private UIAnchor tempAnchor;
	#region public
	/// <summary>
	/// Must run before Open or any handler, because it resolves every cached widget. With a null
	/// obj it only resets the tween options, isLoading and Instance.
	/// </summary>
	public void Init(GameObject obj) {
		optional = new Hashtable();
		optional.Add("ease", LeanTweenType.easeOutCubic);
		
		isLoading = false;
		Instance = this;
		if (obj == null) {
			return;
		}
		NGUITools.SetActive(obj, true);
		campaignPopup = obj;
		thisTransform = campaignPopup.transform;
		leftScreen = thisTransform.Find("Left");
		rightScreen = thisTransform.Find("Right");
		
		draggableCamera = thisTransform.Find("Singleplayer").GetComponent<UIDraggableCamera>();
		dimBackground = thisTransform.Find("Background").GetComponent<UIWidget>();
		dimBackgroundStretch = thisTransform.Find("Background").GetComponent<UIStretch>();
		// The collider is sized from the background's width and height after the stretch is reset,
		// so it covers the stretched area.
		dimBackgroundStretch.Reset();
		
		dimBackground.transform.GetComponent<BoxCollider>().size = new Vector3(dimBackground.width, dimBackground.height, 0f);
		mapBackground = thisTransform.Find("Right/MapBackground").GetComponent<BoxCollider>();
		
		btn = thisTransform.Find("Right/BtnClose/Btn").GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "ClosePopup";
		// The scrolling map view renders through the game screen camera.
		thisTransform.Find("Singleplayer").GetComponent<UIViewport>().sourceCamera = UIManager.Instance.gameScreenCamera;
		
		LeftBg = thisTransform.Find("Left/Multiplayer/Background").GetComponent<UISprite>();
		SingleMap = thisTransform.Find("Right/MapPosition/SingleMap");
		
		bottomRight = thisTransform.Find("Right/MapPosition/SingleMap/TopBound/BottomBg");
		
		btnSingle = thisTransform.Find("Right/BtnSingle");
		cameraForDrag = draggableCamera.GetComponent<Camera>();
		
		// Both anchors are initialised only when BottomRight carries a UIAnchor, and both use the
		// game screen camera.
		if (thisTransform.Find("ViewPort/BottomRight").GetComponent<UIAnchor>() != null) {
			tempAnchor = thisTransform.Find("ViewPort/BottomRight").GetComponent<UIAnchor>();
			tempAnchor.uiCamera = UIManager.Instance.gameScreenCamera;
			tempAnchor.Init();
			
			tempAnchor = thisTransform.Find("ViewPort/Top").GetComponent<UIAnchor>();
			tempAnchor.uiCamera = UIManager.Instance.gameScreenCamera;
			tempAnchor.Init();
		}
		
		// btn is reused for each button. Setting target and functionName makes UIButtonMessage
		// call that method on this object.
		btn = (UIButtonMessage)campaignPopup.transform.Find("Left/Multiplayer/BtnWrapper/BtnFindMatch").GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "OpenAttackScreen";
		
		// The self-attack button is wired only when Global.isCheat is set; otherwise it is hidden.
		if (Global.isCheat) {
			btn = (UIButtonMessage)campaignPopup.transform.Find("Left/Multiplayer/BtnWrapper/BtnSelfAttack").GetComponent<UIButtonMessage>();
			btn.target = gameObject;
			btn.functionName = "OpenSelfAttack";
		} else {
			campaignPopup.transform.Find("Left/Multiplayer/BtnWrapper/BtnSelfAttack").gameObject.SetActive(false);
		}
		
		matchCostLabel = (UILabel)campaignPopup.transform.Find("Left/Multiplayer/MatchCost/Price").GetComponent<UILabel>();
		
		btn = (UIButtonMessage)campaignPopup.transform.Find("Left/Multiplayer/Leaderboard/BtnLeaderboard").GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		btn.functionName = "OpenLeaderboardInCampaign";
		
		campaignLoot = thisTransform.Find("Right/CampaignLoot/Wrapper");
		lootableGoldLabel = (UILabel)campaignLoot.Find("Gold/Label").GetComponent<UILabel>();
		lootableWaterLabel = (UILabel)campaignLoot.Find("Water/Label").GetComponent<UILabel>();
		
		trophyLabel = (UILabel)thisTransform.Find("Left/Multiplayer/Trophy/NumTrophy").GetComponent<UILabel>();
		totalStarLabel = (UILabel)thisTransform.Find("Right/CampaignStar/Label").GetComponent<UILabel>();
		
		dashList = thisTransform.Find("Right/MapPosition/SingleMap/Dashes");
		// LoadMap runs last because it reads the star label, the loot labels, dashList and the
		// draggable camera resolved above.
		LoadMap();
	}
	
	/// <summary>
	/// Expects nodeList to have at least as many entries as listCampaigns, in the same order, since
	/// node i shows campaign i.
	/// </summary>
	private void LoadMap() {
		int count = CampaignManager.listCampaigns.Count;
		int sumStar = 0;
		CampaignData campaign;
		UILabel nodeLabel;
		
		// Reads the unlock state of campaign type 3; used below to decide which node colliders
		// stay on.
		bool isSecondCampainPlayed = CampaignManager.Get(3).isUnlock;
		
		for (int i = 0; i < count; i++) {
			campaign = CampaignManager.listCampaigns[i];
			sumStar += campaign.gainedStar;
			tempNode = nodeList[i];

			tempNode.dragCamera.draggableCamera = draggableCamera;
			tempNode.nameLabel.text = Localization.instance.Get("Campaign_Title"+campaign.type);
			
			NGUITools.SetActive(tempNode.selectedView, false);
			
			btn = tempNode.btnMessage;
			btn.target = gameObject;
			btn.functionName = "ShowCampaignBtn";
			// Passes the campaign type and the button's own GameObject, so ShowCampaignBtn knows
			// which node to highlight.
			btn.inputParams = new object[]{campaign.type, btn.gameObject};
			
			btn = tempNode.btnFight;
			btn.target = gameObject;
			btn.functionName = "LoadCampaign";
			btn.inputParams = new object[]{campaign.type};
			
			nodeLabel = tempNode.nameLabel;
			
			if (campaign.isUnlock) {
				NGUITools.SetActive(tempNode.lockedView, false);
				NGUITools.SetActive(tempNode.selectedView, false);
				NGUITools.SetActive(tempNode.unlockedView, true);
				
				nodeLabel.transform.localPosition = namePosUnSelect;
				tempNode.starHolder.localPosition = starIconUnselect;
				
				nodeLabel.color = Color.white;
				nodeLabel.effectStyle = UILabel.Effect.OutlineAndShadow;
				
				// Fills icons up to gainedStar. For example, with three icons and gainedStar 2,
				// icons 0 and 1 are full and icon 2 is empty.
				for (int j = 0; j < tempNode.starIcons.Length; j++) {
					if (j < campaign.gainedStar) {
						tempNode.starIcons[j].spriteName = "Achievements_StarSmall_Full";
					} else {
						tempNode.starIcons[j].spriteName = "Achievements_StarSmall_Empty";
					}
				}
				
				// Keeps the largest type; on equal types the earlier node wins.
				if (highestUnlockedcampRef == null) {
					highestUnlockedcampRef = campaign;
					highestUnlockedcamp = tempNode.transform;
				} else {
					if (campaign.type > highestUnlockedcampRef.type) {
						highestUnlockedcampRef = campaign;
						highestUnlockedcamp = tempNode.transform;
					}
				}
			} else {
				NGUITools.SetActive(tempNode.lockedView, true);
				NGUITools.SetActive(tempNode.unlockedView, false);
				
				nodeLabel.transform.localPosition = namePosLock;
				nodeLabel.color = textLockColor;
				nodeLabel.effectStyle = UILabel.Effect.None;
			}
			totalStarLabel.text = Utils.GetCorrectString(sumStar, maxStar);

			// While neither ChapterManager.IsLevel02Played nor the type-3 unlock holds, every node
			// except index 1 loses its collider. EnableNodeCampaign turns them all back on.
			if (!ChapterManager.IsLevel02Played && !isSecondCampainPlayed && i != 1) {
				tempNode.boxCollider.enabled = false;
			}
		}
		
		SetDefaultSelectCampaign(highestUnlockedcampRef, highestUnlockedcamp);
	}

	/// <summary>
	/// Button entry point, ignored while a campaign is loading or the popup is closing. The flag is
	/// set before the save starts, so a second tap cannot start another save.
	/// </summary>
	private void LoadCampaign(UIButtonMessage button){
		if(!isLoadingCampaign && !isClosing){
			isLoadingCampaign = true;
			int campaignType = (int)button.inputParams[0];
			LoadCampaign(campaignType);
		}
	}

	/// <summary>
	/// Does not check the busy flags itself. It stops the repeating save and saves once; success
	/// calls LoadCampaignCallback and failure calls HandleErrorParse.
	/// </summary>
	public void LoadCampaign(int campaignType){
		crtLoadingCampaign = campaignType;

		LoadingTransition.Instance.FadeOut(false, false);
		Manager.gameData.StopRepeatSave();
		
		// Cleared so that HandleErrorParse does not refund match gold for a campaign load.
		isFirstLoadOpponent = false;
		
		Manager.gameData.SaveWithCallback(gameObject,"LoadCampaignCallback","HandleErrorParse", true);
	}

	/// <summary>
	/// Runs after the save succeeds. When CampaignReference has no map for the type, it fades back
	/// in and clears the flags so the player can choose again.
	/// </summary>
	private void LoadCampaignCallback() {
		FightScreen.inTutorial = ChapterManager.IsRunning;
		Global.loadingOpponent = true;
		
		CampaignData campaign = CampaignManager.Get(crtLoadingCampaign);
		JSONObject opponentMapInfo = CampaignReference.GetMap(crtLoadingCampaign);
		
		if (opponentMapInfo == null) {
			Global.loadingOpponent = false;
			isLoadingCampaign = false;
			LoadingTransition.Instance.FadeIn();
			return;
		}
		AudioManager.Instance.StopAllMusic();
		
		Global.isMovingToFightScreen = true;
		AudioManager.Instance.StopAllMusic();
		// Uses the localised campaign title as the opponent name, level 1, and the campaign's
		// lootable gold, water and dark water.
		FightScreen.SetOpponent(opponentMapInfo, null, Localization.instance.Get("Campaign_Title"+campaign.type), 1, "", null, 0, 0, campaign.lootableGold, campaign.lootableWater, campaign.lootableDarkWater, true, campaign.lootableGold, campaign.lootableWater, campaign.lootableDarkWater, campaign.type);
		StartCoroutine(ChangeToFightScreen());

		// Marks chapter progress for types 1 and 2; LoadMap reads IsLevel02Played to gate node
		// colliders.
		if (crtLoadingCampaign == 1) {
			ChapterManager.IsLevel01Played = true;
		} else if (crtLoadingCampaign == 2) {
			ChapterManager.IsLevel02Played = true;
		}
	}

	/// <summary>
	/// Polls each frame until the fade-out ends, so the screen swap happens behind the loading
	/// cover.
	/// </summary>
	private IEnumerator ChangeToFightScreen() {
		while (LoadingTransition.Instance.IsAnimatingFadeout) {
			yield return null;
		}
		isLoadingCampaign = false;
		Destroy();
		Director.Instance.SetScreen(2, new object[0]);
	}
	
	/// <summary>
	/// Refused while an opponent is loading, so the fight transition cannot be interrupted.
	/// </summary>
	public void ClosePopup() {
		if (Global.loadingOpponent) {
			return;
		}
		UIManager.Instance.EnableUI(false);
		if (ChapterManager.Instance != null) {
			ChapterManager.Instance.SendMessage("OnClosePopup", gameObject, SendMessageOptions.DontRequireReceiver);
		}
		if (Director.Instance.IsGameScreen()) {
			GameObject flyCamera = ((Transform)Director.Instance.currentScreen.transform.Find("GameScreenUI/HUDFlyingTextCamera")).gameObject;
			if (flyCamera != null) {
				flyCamera.SetActive(true);
			}
		}
		// Set before the tweens so the handlers ignore taps during the slide-out; HideDimCallback
		// clears it.
		isClosing = true;
		isLoadingCampaign = false;
		HUDUser.Instance.DisplayFinalGold();
		draggableCamera.HidePopup();
		UIPopup.Instance.CloseAll();
		
		// Sends the panels back to the same off-screen positions Open starts them from.
		LeanTween.moveLocal(leftScreen.gameObject, new Vector3(-LeftBg.localSize.x, 0f, 0f), screenFlyTime).setEase(LeanTweenType.easeInOutQuad);
		LeanTween.moveLocal(rightScreen.gameObject, new Vector3(768 * Screen.width / Screen.height - LeftBg.localSize.x, 0f, 0f), screenFlyTime).setEase(LeanTweenType.easeInOutQuad);
		
		Hashtable ht = new Hashtable();
		ht.Add("onComplete", "HideDimCallback");
		ht.Add("onCompleteTarget", gameObject);
		// Fades the dim layer from its current alpha to 0 over screenFlyTime, then calls
		// HideDimCallback.
		LeanTween.value(dimBackground.gameObject, DoUpdateDimAlphaOnClose, dimBackground.alpha, 0f, screenFlyTime, ht);
	}
	
	/// <summary>
	/// Final close step: hides the popup, clears the open flag and unloads the campaign atlas.
	/// </summary>
	public void HideDimCallback() {
		dimBackground.alpha = 0f;
		isClosing = false;
		UIManager.Instance.HidePopup();
		UIManager.Instance.isUICampOpen = false;
		AtlasManager.Instance.UnloadUICampaign();
	}
	
	/// <summary>
	/// Acts only when a different campaign is chosen. It first restores the old node's label and
	/// stars, then highlights the new node.
	/// </summary>
	private void ShowCampaignBtn(UIButtonMessage button) {
		CampaignData campaign = CampaignManager.Get((int)button.inputParams[0]);
		
		if (crtSelectCampRef == null || (crtSelectCampRef != null && crtSelectCampRef.type != campaign.type)) {
			if (crtSelectCampaign != null) {
				NGUITools.SetActive(crtSelectCampaign.Find("Unlocked/Selected").gameObject, false);
				UILabel oldNameLabel = crtSelectCampaign.Find("Name").GetComponent<UILabel>();
				
				((Transform)crtSelectCampaign.Find("Unlocked/StarIcons")).localPosition = starIconUnselect;

				if(crtSelectCampRef.isUnlock) {
					oldNameLabel.transform.localPosition = namePosUnSelect;
				} else {
					oldNameLabel.transform.localPosition = namePosLock;
					
					oldNameLabel.color = textLockColor;
				}
			}
			// The node comes from the GameObject LoadMap stored in the button's inputParams.
			crtSelectCampaign = ((GameObject)(button.inputParams[1])).transform;
			((Transform)crtSelectCampaign.Find("Unlocked/StarIcons")).localPosition = starIconSelect;

			crtSelectCampRef = campaign;
			UILabel nameLabel = crtSelectCampaign.Find("Name").GetComponent<UILabel>();
			if (crtSelectCampRef.isUnlock) {
				nameLabel.color = Color.white;
				((Transform)nameLabel.transform).localPosition = namePosSelect;
			} else {
				nameLabel.color = textLockSelectColor;
				((Transform)nameLabel.transform).localPosition = namePosLock;
			}
			NGUITools.SetActive(crtSelectCampaign.Find("Unlocked/Selected").gameObject, true);

			// The loot panel drops 140 units over 0.3 s. On completion, UpdateLootableValue writes
			// the new values and slides the panel back.
			GameObject lootableHolder = campaignLoot.gameObject;
			Vector3 outPosition = new Vector3(0f, -140f, 0f);
			float moveOutTime = 0.3f;
			
			Hashtable ht = new Hashtable();
			ht.Add("onComplete", "UpdateLootableValue");
			ht.Add("onCompleteTarget", gameObject);
			// Gold is stored raw and water as a string; UpdateLootableValue calls ToString then
			// int.Parse on both, so either form works.
			ht.Add("onCompleteParam", new Hashtable() {
				{"lootableGold", campaign.lootableGold},
				{"lootableWater", campaign.lootableWater.ToString()}
			});
			LeanTween.moveLocal(lootableHolder, outPosition, moveOutTime, ht);
		}
	}
	
	/// <summary>
	/// "N0" adds group separators with no decimals; for example, 12500 becomes "12,500" in a
	/// culture that uses commas.
	/// </summary>
	private void UpdateLootableValue(Hashtable data) {
		lootableGoldLabel.text = int.Parse(data["lootableGold"].ToString()).ToString("N0");
		lootableWaterLabel.text = int.Parse(data["lootableWater"].ToString()).ToString("N0");
		
		LeanTween.moveLocal(campaignLoot.gameObject, new Vector3(0f, 0f, 0f), 0.3f);
	}

	/// <summary>
	/// Called from LoadMap and StartOpen with the highest unlocked campaign, so the name is always
	/// drawn in the unlocked white style.
	/// </summary>
	private void SetDefaultSelectCampaign(CampaignData campRef, Transform crtSelectCamp) {
		if (crtSelectCampaign != null) {
			NGUITools.SetActive(crtSelectCampaign.Find("Unlocked/Selected").gameObject, false);
			UILabel oldNameLabel = crtSelectCampaign.Find("Name").GetComponent<UILabel>();
			
			oldNameLabel.transform.localPosition = namePosUnSelect;
			crtSelectCampaign.Find("Unlocked/StarIcons").localPosition = starIconUnselect;
		}
		
		crtSelectCampaign = crtSelectCamp;
		crtSelectCampRef = campRef;
		
		UILabel nameLabel = crtSelectCampaign.Find("Name").GetComponent<UILabel>();
		nameLabel.color = Color.white;
		nameLabel.transform.localPosition = namePosSelect;
		crtSelectCampaign.Find("Unlocked/StarIcons").localPosition = starIconSelect;
		
		NGUITools.SetActive(crtSelectCampaign.Find("Unlocked/Selected").gameObject, true);
		
		lootableGoldLabel.text = campRef.lootableGold.ToString("N0");
		lootableWaterLabel.text = campRef.lootableWater.ToString("N0");

		// Scrolls only for types above 7, or above 3 on non-tablets. The camera first jumps to the
		// node's height. If the view's bottom-left corner then lies below bottomRight, it is
		// raised by the gap; for example, a corner at y -5 and a bound at y -3 lifts it by 2.
		if (campRef.type > 7 || (!Utils.IsTablet() && campRef.type > 3)) {
			draggableCamera.transform.position = new Vector3(draggableCamera.transform.position.x, crtSelectCamp.position.y, draggableCamera.transform.position.z);
			
			Vector3 bottomLeftCorner = new Vector3(cameraForDrag.rect.xMin*Screen.width, cameraForDrag.rect.yMin*Screen.height, 0);
			bottomLeftCorner = cameraForDrag.ScreenToWorldPoint(bottomLeftCorner);
			
			if (bottomLeftCorner.y < bottomRight.position.y) {
				draggableCamera.transform.position = new Vector3(draggableCamera.transform.position.x,
				                                                 draggableCamera.transform.position.y + (bottomRight.position.y - bottomLeftCorner.y),
				                                                 draggableCamera.transform.position.z);
			}
		}
		
		// Dashes are named "1", "2", and so on. For type 4, dashes 1 to 3 switch to the active
		// marker.
		for (int i = 1; i < campRef.type; i++) {
			Transform dash = dashList.Find(i.ToString());
			UISprite[] dots = dash.GetComponentsInChildren<UISprite>();
			for (int j = 0; j < dots.Length; j++) {
				dots[j].spriteName = "Campaign_LevelMarker_Active";
			}
		}
	}

	/// <summary>
	/// Runs 0.1 s after Open. It closes other popups, refreshes the match cost and trophy labels,
	/// and reselects the highest unlocked campaign.
	/// </summary>
	private IEnumerator StartOpen() {
		yield return new WaitForSeconds(0.1f);
		UIPopup.Instance.CloseAllNoAnimation();
		UIPopup.Instance.HideDim();
		NGUITools.SetActive(campaignPopup, true);
		Global.openingPopup = true;
		
		matchCostLabel.text = matchCost.ToString();
		trophyLabel.text = HUDUser.Instance.GetTrophies().ToString();
		
		SetDefaultSelectCampaign(highestUnlockedcampRef, highestUnlockedcamp);
	}

	public void Open() {
		if (UIClanChat.Instance != null) {
			UIClanChat.Instance.HideTipbox();
		}
		if (ObjectManager.Instance.currentObject != null) {
			UIObjectInfo.Instance.HideImmediately(ObjectManager.Instance.currentObject);
		}
		
		// The map collider stays off until the right panel arrives (FinishOpenAnimation), so drags
		// cannot start mid-slide.
		mapBackground.enabled = false;
		NGUITools.SetActive(gameObject, true);
		UIManager.Instance.isShopOpening = true;
		
		UIManager.Instance.isUICampOpen = true;
		Global.openingPopup = true;
		
		leftScreen.localPosition = new Vector3(-LeftBg.localSize.x, 0f, 0f);
		// Right panel offset equals the map area's width. 768 * Screen.width / Screen.height is
		// integer math: 1920x1080 gives 1365, not 1365.33.
		rightScreen.localPosition = new Vector3(768 * Screen.width / Screen.height - LeftBg.localSize.x, 0f, 0f);
		
		LeanTween.moveLocal(leftScreen.gameObject, Vector3.zero, screenFlyTime, optional);
		
		Hashtable ht = new Hashtable();
		ht.Add("onComplete", "FinishOpenAnimation");
		ht.Add("onCompleteTarget", gameObject);
		ht.Add("ease", LeanTweenType.easeOutCubic);
		LeanTween.moveLocal(rightScreen.gameObject, Vector3.zero, screenFlyTime, ht);
		
		ht = new Hashtable();
		ht.Add("onComplete", "ShowDimCallback");
		ht.Add("onCompleteTarget", gameObject);
		
		dimBackground.alpha = 0f;
		// Dim fades from 0 to 1. ShowDimCallback then disables the rest of the UI.
		LeanTween.value(dimBackground.gameObject, DoUpdateDimAlpha, dimBackground.alpha, 1f, screenFlyTime, ht);
		
		StartCoroutine(StartOpen());
	}
	
	private void FinishOpenAnimation() {
		mapBackground.enabled = true;
	}
	
	#endregion
	#region protected
	/// <summary>
	/// Works on tempCampaignNode, which must be set first; shows the unlocked view without the
	/// selected highlight.
	/// </summary>
	void UnlockCampaignNodeUI(int type) {
		NGUITools.SetActive(tempCampaignNode.Find("Locked").gameObject, false);
		NGUITools.SetActive(tempCampaignNode.Find("Unlocked/Selected").gameObject, false);
		NGUITools.SetActive(tempCampaignNode.Find("Unlocked").gameObject, true);
	}
	#endregion
	#region local
	private void ShowDimCallback() {
		UIManager.Instance.DisableUI();
	}
	
	/// <summary>
	/// Starts the colour and scale tweens on the node's point and the colour tween on its name.
	/// </summary>
	public void GlowMapNode(Transform mapNode) {
		UISprite start = mapNode.Find("Unlocked/Point").GetComponent<UISprite>();
		start.gameObject.GetComponent<TweenColor>().enabled = true;
		start.gameObject.GetComponent<TweenScale>().enabled = true;
		mapNode.Find("Name").GetComponent<TweenColor>().enabled = true;
	}
	
	/// <summary>
	/// Stops those tweens and resets the point sprite, its colour and the name colour, so the node
	/// does not keep a mid-tween look.
	/// </summary>
	public void StopGlowMapNode(Transform mapNode) {
		UISprite start = mapNode.Find("Unlocked/Point").GetComponent<UISprite>();
		start.spriteName = "Campaign_LevelMarker_Active";
		start.color = Color.white;
		
		start.gameObject.GetComponent<TweenColor>().enabled = false;
		start.gameObject.GetComponent<TweenScale>().enabled = false;
		mapNode.Find("Name").GetComponent<TweenColor>().enabled = false;
		mapNode.Find("Name").GetComponent<UILabel>().color = textSelectingColor;
	}
	
	private void DoUpdateDimAlpha(float updateVal) {
		dimBackground.alpha = updateVal;
	}
	
	private void DoUpdateDimAlphaOnClose(float updateVal) {
		dimBackground.alpha = updateVal;
	}
	
	/// <summary>
	/// Scales the map to the width right of the left panel. For a width of 1000, scale = 1000 *
	/// 10.8 / 526 ≈ 20.53.
	/// </summary>
	private void UpdateSingleMapBg() {
		float width = 768 * Screen.width / Screen.height - LeftBg.localSize.x;
		float scale = width * 10.8f / 526f;
		
		SingleMap.localScale = new Vector3(scale, scale, SingleMap.localScale.z);
		
		// The map starts at the left panel's top-right corner, shifted by the x distance between
		// the two cameras, then moves so its top-left edge renderer lines up with that point.
		SingleMap.position = NGUIMath.CalculateAbsoluteWidgetBounds(LeftBg.transform).max;
		SingleMap.position = new Vector3(SingleMap.position.x - Mathf.Abs(UIManager.Instance.gameScreenCamera.transform.position.x - draggableCamera.transform.position.x),
		                                 SingleMap.position.y, SingleMap.position.z);
		
		Renderer mapBound = SingleMap.Find("Map_Edge_Corner_TopLeft").GetComponent<Renderer>();
		SingleMap.position = new Vector3(SingleMap.position.x + Mathf.Abs(SingleMap.position.x - mapBound.bounds.min.x),
		                                 SingleMap.position.y - Mathf.Abs(SingleMap.position.y - mapBound.bounds.max.y), 0f);
		
		// Centres btnSingle in the area right of the left panel. For a 1024-wide screen and a
		// 300-wide panel: 300 + 362 - 512 = 150.
		btnSingle.localPosition = new Vector3(LeftBg.localSize.x + (Screen.width - LeftBg.localSize.x)/2f - Screen.width/2,
		                                      btnSingle.localPosition.y, 0f);
	}
	
	//--- SELF ATTACK ---
	private bool CanSendRevengeRequest() {
		// True if no request has been sent yet (time 0) or the interval has passed in real time.
		return lastSendAttackTime == 0 || (Time.realtimeSinceStartup - lastSendAttackTime) >= GameConstants.SEND_ATTACK_REQUEST_INTERVAL;
	}
	
	/// <summary>
	/// Checks run in order: busy or throttled does nothing, an active shield opens the fight-entry
	/// popup, and missing gold opens a purchase popup.
	/// </summary>
	public void OpenAttackScreen() {
		if(isLoading || isClosing || !CanSendRevengeRequest()) {
			return;
		}
		if(HUDUser.Instance.GetShieldActiveTime() != null) {
			UIPopup.Instance.CloseAllNoAnimation();
			UIPopup.Instance.SetContent(UIPopup.PopupType.ENTER_FIGHT_SCREEN, null, new object[] { false });
			return;
		}
		if(!HUDUser.Instance.CanPurchase(HUDUser.UseResource.GOLD, matchCost)) {
			// The gem price covers only the shortfall. For example, a cost of 200 with 150 gold
			// prices 50 gold in gems.
			int res = matchCost - HUDUser.Instance.GetGold();
			gemPrice = UIShop.CalcResourceToGem(HUDUser.UseResource.GOLD, res);
			UIPopup.Instance.CloseAllNoAnimation();
			UIPopup.Instance.SetContent(UIPopup.PopupType.PURCHASE_RESOURCE, null, new object[] {UIPopupPurchaseResource.Type.FIND_A_MATCH, null, HUDUser.UseResource.GOLD, gemPrice, res});
			return;
		}
		// The busy flag and timestamp are set only once the request actually proceeds.
		isLoading = true;
		lastSendAttackTime = Time.realtimeSinceStartup;
		DoOpenAttackScreen(false);
	}
	
	/// <summary>
	/// Deducts matchCost on every call, including self attacks. It stores the gem choice for
	/// GetOpponentData, then fades out and sends the request 0.4 s later.
	/// </summary>
	public void DoOpenAttackScreen(bool sendRequest, bool isNext = false, bool aUsingGem = false, int gemPriceToPurchase = 0) {
		isNextOpponent = isNext;
		HUDUser.Instance.DeductResource(HUDUser.UseResource.GOLD, matchCost);
		usingGem = aUsingGem;
		gemPrice = gemPriceToPurchase;
		LoadingTransition.Instance.FadeOut(false, true);
		StartCoroutine(SendRequest(sendRequest));
	}
	//-------------------

	private void OpenLeaderboardInCampaign() {
		if(isLoading || isClosing) {
			return;
		}
		UIPopup.Instance.SetContent(UIPopup.PopupType.LEADERBOARD, null, null);
	}
	
	/// <summary>
	/// Skips the gold check and the throttle that OpenAttackScreen applies.
	/// </summary>
	private void OpenSelfAttack() {
		if(isLoading || isClosing) {
			return;
		}
		if(HUDUser.Instance.GetShieldActiveTime() != null) {
			UIPopup.Instance.CloseAllNoAnimation();
			UIPopup.Instance.SetContent(UIPopup.PopupType.ENTER_FIGHT_SCREEN, null, new object[] { true });
			return;
		}
		isLoading = true;
		DoOpenAttackScreen(true);
	}
	
	private IEnumerator SendRequest(bool aIsSelfAttack) {
		yield return new WaitForSeconds(0.4f);
		GetOpponentData(aIsSelfAttack);
	}
	
	/// <summary>
	/// Three paths. A self attack saves, then loads the player's own data. A next opponent asks the
	/// server directly. A first search saves, then asks for an opponent.
	/// </summary>
	private void GetOpponentData(bool aIsSelfAttack) {
		isSelfAttack = aIsSelfAttack;
		if(aIsSelfAttack) {
			isFirstLoadOpponent = false;
			Global.loadingOpponent = true;
			Manager.gameData.SaveWithCallback(gameObject, "SendRequestSelfAttack", "HandleErrorParse", false);
		} else {
			// have to influence so this request can be continue
			Global.shouldCheckHack = false;
			if(isNextOpponent) {
				isFirstLoadOpponent = false;
				// No save here; the cost sent is gemPrice when paying with gems, otherwise
				// matchCost.
				SFSConnector.Self.LoadOpponentData(FightScreen.GetLoadedOpponents(), usingGem, usingGem ? gemPrice : matchCost, this.gameObject, "GetOpponentDataCallback", "HandleErrorParse");
			} else {
				// Marks the first search so HandleErrorParse refunds the deducted gold if it
				// fails.
				isFirstLoadOpponent = true;
				Global.loadingOpponent = true;
				Manager.gameData.SaveWithCallback(gameObject, "SendRequestAttack", "HandleErrorParse", false);
			}
		}
	}
	
	/// <summary>
	/// Runs after the save and requests a new opponent, excluding those FightScreen already loaded.
	/// </summary>
	private void SendRequestAttack() {
		SFSConnector.Self.LoadOpponentData(FightScreen.GetLoadedOpponents(), false, 0, gameObject, "GetOpponentDataCallback", "HandleErrorParse");
	}
	
	public void SendRequestSelfAttack() {
		SFSConnector.Self.LoadUserData(AccountManager.userId, false, string.Empty, this.gameObject, "GetOpponentDataCallback", "HandleErrorParse", false);
	}
	
	/// <summary>
	/// A null response restores the hack check, fades in and reports error 1 through
	/// HandleErrorParse.
	/// </summary>
	public void GetOpponentDataCallback(JSONObject response) {
		if(response != null) {
			Global.isMovingToFightScreen = true;
			Manager.gameData.StopRepeatSave();
			AudioManager.Instance.StopAllMusic();
			if(isSelfAttack) {
				FightScreen.SetOpponent(response.GetObject("Objects"),
				                        AccountManager.userId,
				                        AccountManager.username,
				                        HUDUser.Instance.GetLevel(),
				                        AccountManager.clanId,
				                        AccountManager.clanName,
				                        AccountManager.clanSymbol,
				                        HUDUser.Instance.GetTrophies(),
				                        HUDUser.Instance.GetGold(),
				                        HUDUser.Instance.GetWater(),
				                        HUDUser.Instance.GetDarkWater(),
				                        false, 0, 0, 0, 1, response.GetObject("clanUnits"), new int[]{0,0,0,0}, response.GetString("battleId"));
			} else {
				Debug.Log("Find Opponent " + response.GetString("opponentId"));
				// hInfo entries 2, 3 and 4 sit in the positions where the self-attack call passes
				// the player's gold, water and dark water.
				var hudInfo = response.GetObject("HUD").GetArray("hInfo");
				FightScreen.SetOpponent(response.GetObject("Objects"),
				                        response.GetString("opponentId"),
				                        response.GetString("opponentName"),
				                        response.GetInt("opponentLevel"),
				                        response.GetString("opponentClanId"),
				                        response.GetString("opponentClanName"),
				                        response.GetInt("opponentClanSymbol"),
				                        response.GetInt("opponentTrophies"),
				                        int.Parse(hudInfo[2].ToString()),
				                        int.Parse(hudInfo[3].ToString()),
				                        int.Parse(hudInfo[4].ToString()),
				                        false, 0, 0, 0, 1, response.GetObject("clanUnits"), response.GetIntArray("battleTrophies"), response.GetString("battleId"));
			}
			if(Director.Instance.IsGameScreen()) {
				UIShopShield.DisableShield();
			}
			Global.openingPopup = false;
			StartCoroutine(GotoFightScreen());
		} else {
			Global.shouldCheckHack = true;
			LoadingTransition.Instance.FadeIn();
			HandleErrorParse(1);
		}
	}
	
	/// <summary>
	/// Same wait-then-switch as ChangeToFightScreen but leaves the loading flags untouched.
	/// </summary>
	private IEnumerator GotoFightScreen() {
		while (LoadingTransition.Instance.IsAnimatingFadeout) {
			yield return null;
		}
		Destroy();
		Director.Instance.SetScreen(2, new object[0]);
	}
	
	/// <summary>
	/// Shared failure handler for saves and server calls. It clears every busy flag and fades in.
	/// </summary>
	private void HandleErrorParse(int error) {
		Debug.Log("HandleErrorParse " + error);
		isLoading = false;
		isLoadingCampaign = false;
		Global.loadingOpponent = false;
		Global.shouldCheckHack = true;
		LoadingTransition.Instance.FadeIn();
		// Refunds gold only off the fight screen and only for a first search; on the fight screen
		// it hides the next button instead.
		if(Director.Instance.IsFightScreen()) {
			FightUIManager.Instance.HideNextButton(true);
		} else if(isFirstLoadOpponent) {
			HUDUser.Instance.AddResource(HUDUser.UseResource.GOLD, matchCost, false);
		}
		
		UIPopup.Instance.CloseAllNoAnimation();
		switch (error) {
		case ServerError.ATTACK_NOT_AVAILABLE:
			UIManager.Instance.OpenPopupError(Localization.instance.Get("Error_ATTACK_NOT_AVAILABLE"));
			break;
		case ServerError.BLOCK_ATTACK_BEFORE_KICK:
				HUDRoot.Instance.AddFlyText(UIManager.Instance.gameScreenCamera.ViewportToWorldPoint(new Vector3(0, 0.8f, 140)), StringProcessor.GetProcessString("Error_ONLINE_CONSTANTLY", true), Color.red, 1f, 3f, false, 0.0f, 1.0f, 0.55f, 0f, true);
				HUDRoot.Instance.AddFlyText(UIManager.Instance.gameScreenCamera.ViewportToWorldPoint(new Vector3(0.5f, 0.8f, 0.0f)), StringProcessor.GetProcessString("Error_BLOCK_ATTACK_BEFORE_KICK", true), Color.red, 1f, 3f, false, 0.0f, 1.0f, 0.55f, 0f, true);
			break;
		default:
			UIManager.Instance.OpenPopupError(Localization.instance.Get("Error_LabelContent"));
			break;
		}
	}
	#endregion
	#region public
	private bool isClosing = false;
	[HideInInspector]
	public bool shouldDestroy = false;
	
	/// <summary>
	/// Destroys the popup outright while a chapter runs or when shouldDestroy is set; otherwise it
	/// returns the popup to the pool for reuse.
	/// </summary>
	public void Destroy() {
		if (campaignPopup != null) {
			if (ChapterManager.IsRunning || shouldDestroy) {
				DestroyImmediate(campaignPopup);
			} else {
				MyPoolManager.Despawn(campaignPopup.transform);
			}
		}
		shouldDestroy = false;
	}

	/// <summary>
	/// Parallel to CampaignManager.listCampaigns: node i displays campaign i.
	/// </summary>
	public List<CampaignNode> nodeList;
	public Transform colonialNode;
	public Transform blackArmyNode;
	public CampaignData colonialCampaign;
	public CampaignData blackArmyCampaign;
	
	public UIDragCamera backgroundDragCamera;
	
	private bool isNextOpponent;

	private bool usingGem;
	private int gemPrice;
	
	private Transform btnSingle;

	private Transform crtSelectCampaign;
	private CampaignData crtSelectCampRef;

	private Camera cameraForDrag;
	
	private Transform bottomRight;
	
	private BoxCollider mapBackground;
	
	private bool isLoading;
	private bool isLoadingCampaign = false;
	private int crtLoadingCampaign;
	
	private bool isFirstLoadOpponent;
	
	private UIWidget dimBackground;
	private UIStretch dimBackgroundStretch;
	
	private Transform dashList;
	
	private Transform leftScreen;
	private Transform rightScreen;
	
	/// <summary>
	/// Restores the colliders that LoadMap disabled before chapter progress.
	/// </summary>
	public void EnableNodeCampaign() {
		int count = nodeList.Count;
		for (int i = 0; i < count; i++) {
			nodeList[i].GetComponent<BoxCollider>().enabled = true;
		}
	}
	
	/// <summary>
	/// Real-time seconds of the last multiplayer request; 0 means none yet.
	/// </summary>
	private float lastSendAttackTime;
	
	/// <summary>
	/// True while either a multiplayer request or a campaign load is in progress.
	/// </summary>
	public bool IsLoading() {
		return isLoading || isLoadingCampaign;
	}
	#endregion
}
