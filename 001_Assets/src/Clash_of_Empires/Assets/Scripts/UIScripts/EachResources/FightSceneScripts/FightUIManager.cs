/*
 * Drives the battle screen's NGUI layer for live attacks, campaign fights and replays. Init must
 * run first: it assigns the shared Instance, finds the widgets and builds either the replay header
 * or the attack HUD. The attack HUD has resource bars, lootable amounts, trophy stakes and one
 * pooled button per available troop, padded with empty slots, and Init also snapshots the HUD and
 * unit counts for the later save. During the fight FightScreen calls back into the timer, damage,
 * star, lootable and troop-count updates, and unit buttons go through SetSelectedUnit and the hero
 * skill helpers. DisplayBattleResult builds the replay summary or the result popup and schedules
 * the save, and BackToMain leaves once CanBackToMain allows it.
 */
using System;
using Boomlagoon.JSON;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FightUIManager : MonoBehaviour {
	
	/// <summary>
	/// Set in Init rather than Awake, so it stays null until Init runs and then refers to the most
	/// recently initialised manager.
	/// </summary>
	public static FightUIManager Instance {get; private set;}

	/// <summary>
	/// Static flag, not set in this class, that decides whether lootable dark water is shown,
	/// refreshed in SetLootableResource and listed in both result popups; it keeps its value from
	/// one fight to the next.
	/// </summary>
	public static bool hasDarkWater = false;
	/// <summary>
	/// Chooses in DisplayUserInfo whether the player's own dark-water bar, amount and capacity
	/// label are shown.
	/// </summary>
	public static bool userHasDarkWater = false;
	
	/// <summary>
	/// Sent under "storageReplay" by both battle-data builders; within this class it is only
	/// replaced, by NextMatch, with a fresh empty array so the next opponent starts without
	/// entries.
	/// </summary>
	public static JSONArray storageReplay = new JSONArray();
	
	// public variables
	
	public Boolean isLoading = true;
	public GameObject dimBg;
	/// <summary>
	/// Computed in DisplayBattleResult for non-campaign fights and read later by
	/// SaveFightDataToServer, so the result must be displayed before the delayed save writes it as
	/// gainedTrophy and its negation lootTrophy.
	/// </summary>
	public int gainedTrophy = 0;
	/// <summary>
	/// Gate that CanBackToMain uses for campaign and live fights; within this class it is set only
	/// by CheckWhenStopBattle when no unit was deployed.
	/// </summary>
	public bool finishSaveData;
	/// <summary>
	/// Latch that lets BackToMain act at most once for this manager; nothing in this class resets
	/// it.
	/// </summary>
	public bool returnHomeClicked;
	/// <summary>
	/// Widget holder of whichever prefab Init attached: the pooled SetReplay for replays, or
	/// SetFight loaded from Resources otherwise.
	/// </summary>
	public SetFightScript fightScript;
	
	// private variables
	
	private Transform thisTransform;
	
  // UI Clan Chat
  private UIClanChat uiClanChat;
  
	private UILabel resultText;
	
	private GameObject uiGameResult, uiGameReplay, mainUI, parentPanel;
	private UnityEngine.Camera mainCamera;
	
	private Transform setReplay, setFight, child;
	private UIButtonMessage nextButton;
	
	private UISprite battleResultLabel;
	private List<UIDragCamera> unitDragCameras = new List<UIDragCamera>();
	/// <summary>
	/// The three overall-damage star sprites in order, so the nth earned star is at index n - 1 for
	/// DisplayStars and the crescent animation.
	/// </summary>
	private List<UISprite> battleStarSprites = new List<UISprite>();
	
	private UIButtonMessage btn;
	private Transform unitPrefab;
	private GameObject unitPrefabGO;
	private UISprite unitSprite;
	private UISprite clanSprite;
	private UILabel numUnit;
	private GameObject selectedUnit;
	/// <summary>
	/// Cached component of selectedUnit, so the previous selection's state can be restored when
	/// another button is chosen.
	/// </summary>
	private SpawnUnitScript selectedSpawnUnitScript;
	
	public LoadingSand loadingSand;
	
	public FightScreen fightScreen;
	
	private UICampaign uiCampaign;
	/// <summary>
	/// Zero-based index of the star the crescent is flying to; FinishCresentMovingAnimation fills
	/// that sprite.
	/// </summary>
	private int numStars;
	/// <summary>
	/// Blocks a second crescent while one is in flight; stars earned meanwhile are caught up in
	/// FinishCresentMovingAnimation.
	/// </summary>
	private bool isAnimateCresent;

	/// <summary>
	/// Last whole-second value shown, shared by UpdateFightTime and UpdatePrepareTime, so each
	/// second's label and countdown animation fire once even when the caller reports the same
	/// second on several frames.
	/// </summary>
	private int crtDisplayTime = 0;
	
	/// <summary>
	/// Guard so that at most one SetLootableResource refresh is pending at a time.
	/// </summary>
	private bool isAlreadyCalculatedSetLootableTextThisFrame;
	
	/// <summary>
	/// Replay record read in Init and again in DisplayBattleResult; its keys are the same ones
	/// GetBattleData and SaveFightDataToServer write.
	/// </summary>
	private JSONObject datas;
	
	private PopupResultScript popupResultScript;
	
	private int count;
	
	/// <summary>
	/// HUD snapshot taken in Init before any troop is spent; it is saved next to the
	/// "hudAfterBattle" snapshot taken at save time.
	/// </summary>
	private JSONObject hudBeforeBattle;
	
	/// <summary>
	/// Starting unit counts indexed by unit type (24 slots), built in Init and saved as
	/// "unitBeforebattle".
	/// </summary>
	private JSONArray unitBeforebattle;
	
	/// <summary>
	/// Small start and end scale of the countdown sprite; AnimatePrepareTime grows it from here to
	/// full size and AnimatePrepareTimeHide shrinks it back.
	/// </summary>
	private Vector3 timeAnimationScale = new Vector3(0.5f, 0.5f, 0.5f);
	
	/// <summary>
	/// Index into GameConstants.AUTOTAP_CHECK_MINUTES_ONLINE, taken from the account's success
	/// count and clamped to the last entry.
	/// </summary>
	private int minuteOnlineIndex;
	
	// Use this for initialization
	public void Init (FightScreen fScreen) {
		
		Instance = this;

		// Every later relative Find starts from this child, and fightScript, mainUI and the other
		// widgets are assigned below, so no other method here may run before Init.
		thisTransform = transform.Find("FightScreenUI") as Transform;
		fightScreen = fScreen;
    
    //Disable BackButtonFromShop
    UIManager.Instance.isShopOpening = false;
    
		// Looked up by absolute scene path, so the UIClouds hierarchy must already be loaded when
		// Init runs.
		loadingSand = GameObject.Find("UIClouds/Camera/Anchor/Panel/LoadingSand").gameObject.GetComponent<LoadingSand>();
		
		parentPanel = thisTransform.Find("Camera/Anchor/Panel").gameObject;
		mainUI = thisTransform.Find("Camera/Anchor/Panel/MainUI").gameObject;
		mainCamera = thisTransform.Find("Camera").GetComponent<UnityEngine.Camera>();
		dimBg = thisTransform.Find("Camera/Anchor/Panel/MainUI/Dim").gameObject;
		NGUITools.SetActive(dimBg, false);
		
		// Replay branch: attaches the replay header, wires its buttons and fills both players from
		// the replay record; no unit grid, lootable labels or timer setup is built here.
		if(FightScreen.isReplay){ // Replay
			
			fightScreen.topRightRoot.gameObject.SetActive(false);//replaying
			
			// Spawned inactive from the pool, then reparented under mainUI without instantiating a
			// copy.
			setReplay = MyPoolManager.Spawn("SetReplay", false);
			NGUITools.AddChildNoInstantiate(mainUI, setReplay.gameObject, false);
			fightScript = setReplay.GetComponent<SetFightScript>();
			
			// Stars are collected in the same order in both branches, so DisplayStars can index
			// them the same way.
			battleStarSprites.Add(fightScript.overallDamageStar1);
			battleStarSprites.Add(fightScript.overallDamageStar2);
			battleStarSprites.Add(fightScript.overallDamageStar3);
			
			// UIButtonMessage calls the method by name on the target object, so the private
			// ChangeSpeed and EventReturnHome are reachable this way and renaming either breaks
			// the button without a compile error.
			fightScript.btnPlaySpeed.target = gameObject;
			fightScript.btnPlaySpeed.functionName = "ChangeSpeed";
			fightScript.btnReturnHome.target = gameObject;
			fightScript.btnReturnHome.functionName = "EventReturnHome";
			
			datas = FightScreen.playerReplayData;
			
			fightScript.player1.text = Utils.ChatUnescape(datas.GetString("username"));
			fightScript.player2.text = Utils.ChatUnescape(datas.GetString("opponentName"));
			
			// An empty clan name means no clan: the label and flag are hidden instead of showing a
			// blank name with a default flag.
			if(datas.GetString("userClanName") != string.Empty){
				fightScript.clan1.text = Utils.ChatUnescape(datas.GetString("userClanName"));
				fightScript.clanIcon1.spriteName = UIClanContent.GetFlagSpriteName(datas.GetInt("userClanSymbol"));
			} else {
				NGUITools.SetActive(fightScript.clan1.gameObject, false);
				NGUITools.SetActive(fightScript.clanIcon1.gameObject, false);
			}
			
			if(datas.GetString("opponentClanName") != string.Empty){
				fightScript.clan2.text = Utils.ChatUnescape(datas.GetString("opponentClanName"));
				fightScript.clanIcon2.spriteName = UIClanContent.GetFlagSpriteName(datas.GetInt("opponentClanSymbol"));
			} else {
				NGUITools.SetActive(fightScript.clan2.gameObject, false);
				NGUITools.SetActive(fightScript.clanIcon2.gameObject, false);
			}
      
      //Show Chat Panel
      thisTransform.Find("Camera/Anchor/PanelChat").gameObject.SetActive(true);
      // The replay view also shows the clan chat panel, which must be initialised before use.
      uiClanChat = thisTransform.Find("Camera/Anchor/PanelChat/LeftCenter").GetComponent<UIClanChat>();
      uiClanChat.Init();
			
			
		} else { // Not a replay
		
		// Live and campaign fights load a fresh SetFight from Resources instead of taking it from
		// the pool.
		setFight = NGUITools.AddChild(mainUI, Resources.Load("Prefabs/Screens/FightScreen/SetFight") as GameObject).transform;
		setFight.name = "SetFight";
		fightScript = setFight.GetComponent<SetFightScript>();
		
		fightScript.Init(fightScreen.topRightRoot);
		
		// Each anchor is bound to this screen's UI camera so it positions itself against that
		// camera's viewport.
		fightScript.topLeftAnchor.uiCamera = mainCamera;
		fightScript.topRightAnchor.uiCamera = mainCamera;
		fightScript.btnNextAnchor.uiCamera = mainCamera;
		fightScript.overalDamgeAnchor.uiCamera = mainCamera;
		
		battleStarSprites.Add(fightScript.overallDamageStar1);
		battleStarSprites.Add(fightScript.overallDamageStar2);
		battleStarSprites.Add(fightScript.overallDamageStar3);
		
		fightScript.opponentName.text = Utils.ChatUnescape(FightScreen.opponentName);
		fightScript.opponentClan.text = Utils.ChatUnescape(FightScreen.opponentClanName);
		
		// The crescent stays hidden until the first star triggers ShowCresentAnimation.
		fightScript.cresentAnimation.gameObject.SetActive(false);
		
		#region Resources
		
		// Needs fightScript assigned above, because it writes straight into its labels and
		// sliders.
		DisplayUserInfo();
		
		// Find a match
		fightScript.nextButtonLabel.text = UICampaign.matchCost.ToString("N0");
		
		// The overall-damage block starts hidden and appears only when HideNextButton is called
		// with its default true.
		NGUITools.SetActive(fightScript.overalDamgeAnchor.gameObject, false);
		
		// Campaign fights have no level, timer or trophy stakes; their dark water comes from
		// campLootableDarkWater and is shown only when it is positive.
		if (FightScreen.isCampaign) {
			// Set trigger to check for server db reloading
			Director.Instance.shouldCheckForReload = true;
			
			fightScript.levelLabel.text = string.Empty;
			NGUITools.SetActive(fightScript.winTrophy.gameObject, false);
			NGUITools.SetActive(fightScript.loseTrophy.gameObject, false);
			
			// Lootable
			
			if (FightScreen.campLootableDarkWater > 0){
				fightScript.lootableDarkWater.text = FightScreen.campLootableDarkWater.ToString();
				NGUITools.SetActive(fightScript.lootableDarkWaterPanel, true);
			} else {
				NGUITools.SetActive(fightScript.lootableDarkWaterPanel, false);
			}
			
			HidePrepareText();
			NGUITools.SetActive(fightScript.timeText.gameObject, false);
			fightScript.winTrophy.transform.parent.gameObject.SetActive(false);
			fightScript.loseTrophy.transform.parent.gameObject.SetActive(false);
			
		} else { // Non campaign
		
			// Multiplayer fights show the opponent level, the timer, the win/lose trophy stakes
			// and dark water only when hasDarkWater is set.
			fightScript.levelLabel.text = FightScreen.opponentLevel.ToString();
			
			NGUITools.SetActive(fightScript.timeText.gameObject, true);
			
			// Lootable
			if (hasDarkWater){
				fightScript.lootableDarkWater.text = fScreen.lootableDarkWater.ToString("N0");
				NGUITools.SetActive(fightScript.lootableDarkWaterPanel, true);
			} else {
				NGUITools.SetActive(fightScript.lootableDarkWaterPanel, false);
			}
			
			fightScript.winTrophy.transform.parent.gameObject.SetActive(true);
			fightScript.loseTrophy.transform.parent.gameObject.SetActive(true);
			fightScript.winTrophy.text = fightScreen.winTrophy.ToString();
			fightScript.loseTrophy.text = fightScreen.lostTrophy.ToString();
		}
		// Rows were shown or hidden above, so both tables are asked to lay out their children
		// again.
		fightScript.topRightTable.repositionNow = true;
		fightScript.topLeftTable.repositionNow = true;
		
		// Lootable
		StartCoroutine(SetLootableResource());
		
		// The stop button starts on CheckWhenStopBattle; UpdateOverralDamage switches it to
		// ConfirmEndBattle once a star is earned.
		fightScript.stopButtonMsg.target = gameObject;
		fightScript.stopButtonMsg.functionName = "CheckWhenStopBattle";
		
		fightScript.stopMessageText.text = Localization.instance.Get("UIPopupConfirm_Title_EndBattle", false /** forceReturnKeyIfMissing */);
		
		// Can find match
		if (!FightScreen.isCampaign && FightScreen.opponentId != AccountManager.userId && FightScreen.revengeMatchIndex <= -1) {
			fightScript.nextButton.target = gameObject;
			fightScript.nextButton.functionName = "NextMatch";
			
			uiCampaign = fightScript.stopButtonMsg.gameObject.AddComponent<UICampaign>();
			uiCampaign.Init(null);
		}
		#endregion
		
		if(!FightScreen.isReplay) {
		
			// Units
			UnitTrainingManager.PrepareUnit();
			int count = 0;
			int u, i;
			// Indexed by unit type, not by slot, so any type returned by GetUnitTypeByIndex must
			// be below 24.
			int[] arr = new int[24];
			
			for (i = 0; i < UnitTrainingManager.fightUnits.Length; i++) {
				u = UnitTrainingManager.GetUnitTypeByIndex(i);
				
				// A negative type marks an empty training slot; it gets no button and does not
				// advance count.
				if (u >= 0) {
					
						unitPrefab = MyPoolManager.Spawn("SpawnUnit", false);
						
						NGUITools.AddChildNoInstantiate(fightScript.unitGrid.gameObject, unitPrefab.gameObject, false);
						// The suffix is the 1-based position among created buttons.
						// UpdateTroopText rebuilds this name to find the button, and
						// SetSelectedUnit strips the prefix and subtracts one to get the
						// UnitTrainingManager index; the third button, for example, is "_3" and
						// maps back to index 2.
						unitPrefab.name = Utils.GetSortCharacters(SoldierReference.unitListOrder[u]) + "_" + (count + 1);
						
						SpawnUnitScript unitspawnscript = unitPrefab.GetComponent<SpawnUnitScript>();
						unitspawnscript.Init(u);
						
						NGUITools.SetActive(unitspawnscript.emptyView, false);
						
						unitDragCameras.Add(unitPrefab.GetComponent<UIDragCamera>());
						
						unitSprite = unitspawnscript.unitIcon;
						clanSprite = unitspawnscript.clanIcon;
						numUnit = unitspawnscript.quantityLabel;
						
						// Three display cases: normal units show "xN" and record N; king and queen
						// show no count and record 1; the rally point records 1, shows "x1", and
						// shows the clan flag when the player has a clan.
						if (u != SoldierReference.RALLY_POINT_INDEX) {
							if(u != SoldierReference.KING_INDEX && u != SoldierReference.QUEEN_INDEX){
								numUnit.text = "x" + UnitTrainingManager.GetNumUnitByIndex(i);
	                        	arr[u] = UnitTrainingManager.GetNumUnitByIndex(i);
							}else{
								numUnit.text = string.Empty;
								arr[u] = 1;
							}
							
							clanSprite.gameObject.active = false;
							unitSprite.gameObject.active = true;
							unitSprite.spriteName = SoldierReference.unitSpriteNames[u];
							
						} else {
							
							arr[u] = 1;
							
							// rally point
							numUnit.text = "x1";
							
							if (AccountManager.clanId != string.Empty) {
								clanSprite.gameObject.active = true;
								unitSprite.gameObject.active = false;
	                        	clanSprite.spriteName = UIClanContent.GetFlagSpriteName(AccountManager.clanSymbol);
							} else {
								clanSprite.gameObject.active = false;
								unitSprite.gameObject.active = true;
								unitSprite.spriteName = "RallyPoint";
							}
						}
						
						btn = unitPrefab.gameObject.GetComponent<UIButtonMessage>();
						// Clicking a unit button sends SetTroop to the current FightScreen, not to
						// this manager.
						btn.target = (Director.Instance.CurrentScreen as FightScreen).gameObject;
						btn.functionName = "SetTroop";
						
						// stars
	                    GameObject starHolder = unitspawnscript.starView;
						
						// These two type indices get the hero level badge instead of stars; for
						// king and queen a skill level of zero turns that hero's skill flag off
						// from the start.
						if (u == 14 || u == 15) {
		                    // hide the star
		                    starHolder.SetActive(false);
		                 	unitspawnscript.heroLevelView.SetActive(true);
		                    unitspawnscript.heroLevelLabel.text = UnitTrainingManager.GetUnitLevel(u).ToString();
							
							// Skill
							
							if (u == SoldierReference.KING_INDEX) {
								kingSkillActive = GetSkillLevel(u) > 0;
							}
							
							if (u == SoldierReference.QUEEN_INDEX) {
								queenSkillActive = GetSkillLevel(u) > 0;
							}
							
	                    } else if (u == SoldierReference.RALLY_POINT_INDEX) {
	                        // hide the star
							starHolder.SetActive(false);
		                 	unitspawnscript.heroLevelView.SetActive(false);
							
	                    } else {
							
							// hide the hero level
							unitspawnscript.heroLevelView.SetActive(false);
	                        // Stars appear only above level 1, and star j (1-based) is lit while j
	                        // is at most the level; level 3 lights stars[0] to stars[2] and turns
	                        // the rest off.
	                        if (UnitTrainingManager.GetUnitLevel(u) > 1) {
	                            starHolder.SetActive(true);
	                            for (int j = 1; j <= unitspawnscript.stars.Length; j++) {
	                                if (j <= UnitTrainingManager.GetUnitLevel(u)) {
	                                    unitspawnscript.stars[j - 1].SetActive(true);
	                                } else {
	                                    unitspawnscript.stars[j - 1].SetActive(false);
	                                }
	                            }
	                        } else {
								// hide stars
	                            starHolder.SetActive(false);
	                        }
						}
						
						count++;
	                	fightScript.unitGrid.Reposition();
					
				}
			}
			
			// Preselects the first grid child, which assumes at least one unit button was created
			// above.
			SetSelectedUnit(fightScript.unitGrid.GetChildList()[0].gameObject, false);
			fightScreen.SetTroop(fightScript.unitGrid.GetChildList()[0].gameObject);
			
			// Add max out spacers
			if (count <= 11) {
				for (i = 0; i < 11 - count; i++) {
					unitPrefab = MyPoolManager.Spawn("SpawnUnit", false);
					NGUITools.AddChildNoInstantiate(fightScript.unitGrid.gameObject, unitPrefab.gameObject, false);
					unitPrefab.name = "Empty";
					// Placeholders are initialised with type -1, which GetUnitTypeByIndex-based
					// lookups and GetUnitUIByType never match.
					unitPrefab.GetComponent<SpawnUnitScript>().Init(-1);
					NGUITools.SetActive(unitPrefab.Find("Unit").gameObject, false);
					NGUITools.SetActive(unitPrefab.Find("Empty").gameObject, true);
				}
				
				fightScript.unitGrid.pivot = UIWidget.Pivot.Center;
				fightScript.unitGrid.cellWidth = 90;
				
				fightScript.unitGrid.Reset();
				
			} else {
				fightScript.unitGrid.pivot = UIWidget.Pivot.Left;
				fightScript.unitGrid.cellWidth = 88;
				fightScript.unitGrid.Reset();
				StartCoroutine(UpdateUnitListPosition());
			}
		
			// Taken after the unit buttons are built but before any troop is deployed, as the
			// "before" half of the saved HUD pair.
			hudBeforeBattle = HUDUser.Instance.Save();
			
			unitBeforebattle = new JSONArray(arr);
		
		} else {
			NGUITools.SetActive(fightScript.unitGrid.transform.parent.gameObject, false);
		}
		
		// Passing false hides the next button without revealing the overall-damage block;
		// SetNextButtonReady may show the button again after two seconds.
		HideNextButton(false);
		} // End not a replay
		// Runs for replays and fights alike, after the branch-specific widgets exist.
		HUDUser.Instance.Init();
		Invoke ("SetNextButtonReady", 2f);
		
		// The online-time check runs only in replays, only when enabled and not in cheat mode, and
		// only if not already repeating; it first fires after 5 s and then every 5 s.
		if(GameConstants.ENABLE_AUTOTAP_CHECK && FightScreen.isReplay
			&& !IsInvoking("AutoTapCheckOnlineTime") && !Global.isCheat){
			UIManager.CONTINUE_AUTO_TAP_CHECK = true;
			InvokeRepeating("AutoTapCheckOnlineTime", 5, 5);
		}
	}
	/// <summary>
	/// Shows the long-play popup once the time since AccountManager.checkOnlinePointTime reaches
	/// the threshold picked by the success count. It is skipped while an opponent is loading or the
	/// inbox is sending a request.
	/// </summary>
	void AutoTapCheckOnlineTime(){
		if(UIManager.CONTINUE_AUTO_TAP_CHECK && !Global.loadingOpponent){
			if(UIInbox.Instance == null || !UIInbox.Instance.isSendingRequest){
				minuteOnlineIndex = AccountManager.AUTOTAP_CLICK_PEARL_SUCCESS_NUMB;
				// Clamps the index to the last table entry; with a 4-entry table and a count of 7,
				// the index becomes 3.
				if(minuteOnlineIndex > GameConstants.AUTOTAP_CHECK_MINUTES_ONLINE.Length - 1){
					minuteOnlineIndex = GameConstants.AUTOTAP_CHECK_MINUTES_ONLINE.Length - 1;
				}
				// The threshold is in minutes, so it is multiplied by 60 to compare with elapsed
				// seconds; 10 minutes needs 600 s.
				if(SFSConnector.GetCurrentServerTime().Subtract(AccountManager.checkOnlinePointTime.Value).TotalSeconds
					>= GameConstants.GetAutoTapCheckMinuteOnline(minuteOnlineIndex) * 60 ){
					
					if(Global.isOnGameScreen || Global.isViewingOther || FightScreen.isReplay){
						if(Global.isScreenLoaded){
							UIPopup.Instance.SetContent(UIPopup.PopupType.PLAY_LONG_TIME);
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Waits one frame so the grid's new pivot and cell width are applied before the anchor
	/// recomputes its position.
	/// </summary>
	IEnumerator UpdateUnitListPosition(){
		yield return null;
		fightScript.unitGrid.GetComponent<UIAnchor>().Init();
	}
	
	public void SetUnitListCamera(bool onTop){
	}
	
	/// <summary>
	/// Invoked two seconds after Init. It clears isLoading so NextMatch accepts clicks, and shows
	/// the next button only if the fight has not started and the Init conditions still hold.
	/// </summary>
	void SetNextButtonReady(){
		
		isLoading = false;
		
		if(!FightScreen.isCampaign && FightScreen.opponentId != AccountManager.userId && FightScreen.revengeMatchIndex <= -1 && fightScript.nextButton != null && !FightScreen.isStartFight){
			fightScript.nextButton.gameObject.SetActive(true);
		}
	}
	
	public IEnumerator SetLootableResource(){
		// since there is a delay in using up / gaining battle resource,
		// we'll use a time delay before display to ensure both main UI and finish screen have the same values
		if (isAlreadyCalculatedSetLootableTextThisFrame){
			yield break;
		}
		
		// Set before the wait so further calls in the same frame exit through the yield break
		// above.
		isAlreadyCalculatedSetLootableTextThisFrame = true;
		
		yield return new WaitForEndOfFrame();
		
		fightScript.lootableGold.text = fightScreen.lootableGold.ToString("N0");
		fightScript.lootableWater.text = fightScreen.lootableWater.ToString("N0");
		
		if (hasDarkWater){
			fightScript.lootableDarkWater.text = fightScreen.lootableDarkWater.ToString("N0");
		}
		
		// Cleared after writing so a later call can schedule a fresh refresh.
		isAlreadyCalculatedSetLootableTextThisFrame = false;
	}

	/// <summary>
	/// Defaults to also revealing the overall-damage block; Init passes false because damage is not
	/// shown before the fight.
	/// </summary>
	public void HideNextButton(bool showOveralDamage = true){
		NGUITools.SetActive(fightScript.nextButton.gameObject, false);
		if (showOveralDamage){
			NGUITools.SetActive(fightScript.overalDamgeAnchor.gameObject, true);
		}
	}

	public void HideClouds(){
		LoadingTransition.Instance.FadeIn();
	}
	
	/// <summary>
	/// Returns a fraction from 0 up, not a percentage; a zero capacity yields 0 instead of dividing
	/// by zero, and 2500 of 10000 yields 0.25. Callers clamp the result to 1 because a stock can
	/// exceed its capacity.
	/// </summary>
	float CalculatePercentage(Int32 curValue, Int32 maxValue) {
        if (maxValue == 0) {
            return 0;
        } else {
			return (float)curValue / maxValue;
        }
    }
	
	public void DisplayUserInfo() {
		
		if(userHasDarkWater){
			NGUITools.SetActive(fightScript.darkWaterPrefab, true);
			fightScript.darkLiquidLabel.text = HUDUser.Instance.GetDarkWater().ToString("N0");
			fightScript.darkWaterSlider.sliderValue = Mathf.Min(1.0f, CalculatePercentage(HUDUser.Instance.GetDarkWater(), HUDUser.Instance.GetMaxDarkWaterCapacity()));
			
			// The variable must be registered before ProcessString, which fills it into the
			// localized capacity text.
			UIVariables.AddVar("maxDarkEli", HUDUser.Instance.GetMaxDarkWaterCapacity().ToString("N0"));
	        fightScript.maxDarkWaterLabel.ProcessString("MainScreen_MaxDarkEli");
			
			// Repositioned in both branches so the table closes or opens the gap left by the
			// dark-water row.
			fightScript.topRightTable.Reposition();
		}else{
			NGUITools.SetActive(fightScript.darkWaterPrefab, false);
			fightScript.topRightTable.Reposition();
		}
		
		fightScript.goldLabel.text = HUDUser.Instance.GetGold().ToString("N0");
        fightScript.liquidLabel.text = HUDUser.Instance.GetWater().ToString("N0");
        fightScript.gemLabel.text = HUDUser.Instance.GetGem().ToString("N0");
        
        UIVariables.AddVar("maxGold", HUDUser.Instance.GetMaxGoldCapacity().ToString("N0"));
        fightScript.maxGoldLabel.ProcessString("MainScreen_MaxGold");
        
        UIVariables.AddVar("maxEli", HUDUser.Instance.GetMaxWaterCapacity().ToString("N0"));
        fightScript.maxWaterLabel.ProcessString("MainScreen_MaxEli");
		
		fightScript.goldSlider.sliderValue = Mathf.Min(1.0f, CalculatePercentage(HUDUser.Instance.GetGold(), HUDUser.Instance.GetMaxGoldCapacity()));
		fightScript.waterSlider.sliderValue = Mathf.Min(1.0f, CalculatePercentage(HUDUser.Instance.GetWater(), HUDUser.Instance.GetMaxWaterCapacity()));
    }	
	
	private void StopBattleMusic() {
		AudioManager.Instance.StopAllMusic();
	}
	
	/// <summary>
	/// Ends the fight's UI. Replays get the summary popup built from the replay record; other
	/// fights get the result popup, trophies, unit list, league bonus and the save, in that order.
	/// isQuitGame skips the save.
	/// </summary>
	public void DisplayBattleResult(bool isWin, bool isQuitGame = false){
		Director.Instance.shouldCheckForReload = true;
		
		if (FightScreen.isReplay){
			// The condition guards only CloseAll: the human-confirm and long-play popups are kept
			// open, while the HUD and main UI are hidden either way.
			if (!UIPopup.Instance.IsPopupOpen(UIPopup.PopupType.HUMAN_CONFIRM) 
				&& !UIPopup.Instance.IsPopupOpen(UIPopup.PopupType.PLAY_LONG_TIME))
			UIPopup.Instance.CloseAll();
			HUDRoot.Instance.HideAll();
			mainUI.SetActive(false);
			fightScreen.topRightRoot.gameObject.SetActive(false);//result is shown
			setReplay.gameObject.SetActive(false);
			// The replay summary comes from the pool and is parented under the panel, not under
			// mainUI, which is hidden just above.
			uiGameReplay = MyPoolManager.Spawn("PopupReplay", false).gameObject;
			NGUITools.AddChildNoInstantiate(parentPanel, uiGameReplay, false);
			
			PopupReplayScript replayScript = uiGameReplay.GetComponent<PopupReplayScript>();
			
			replayScript.btnPlayAgain.target = gameObject;
			replayScript.btnPlayAgain.functionName = "EventPlayAgain";
			
			replayScript.btnReturn.target = gameObject;
			replayScript.btnReturn.functionName = "BackToMain";
			
			// Attacker
			replayScript.attackerPlayerName.text = Utils.ChatUnescape(datas.GetString("username"));
			
			if(datas.GetString("userClanName") != string.Empty){
				
				replayScript.attackerClanName.text = Utils.ChatUnescape(datas.GetString("userClanName"));
				NGUITools.SetActive(replayScript.attackerClanIcon.gameObject, true);
				replayScript.attackerClanIcon.spriteName = UIClanContent.GetFlagSpriteName(datas.GetInt("userClanSymbol"));
				
			} else {
				replayScript.attackerClanName.text = string.Empty;
				NGUITools.SetActive(replayScript.attackerClanIcon.gameObject, false);
			}
			
			// Attacker rows read the looted keys ("gold", "water", "darkWater"); defender rows
			// read the lootable keys. These match the keys the save methods write.
			replayScript.attackerLootGold.text = datas.GetInt("gold").ToString("N0");
			replayScript.attackerLootWater.text = datas.GetInt("water").ToString("N0");
			
			if (!hasDarkWater) {
				replayScript.attackerOilTransform.gameObject.SetActive(false);
			} else {
				replayScript.attackerOilTransform.gameObject.SetActive(true);
				replayScript.attackerLootOil.text = datas.GetInt("darkWater").ToString("N0");
			}
			
			replayScript.attackerTable.repositionNow = true;
			
			// Positive values get a "+", others are printed as they are: 30 gives "+30", -12 gives
			// "-12" and 0 gives "0".
			if (datas.GetInt("gainedTrophy") > 0) {
				replayScript.attackerLootAchiev.text = "+" + datas.GetInt("gainedTrophy");
			} else {
				replayScript.attackerLootAchiev.text = string.Empty + datas.GetInt("gainedTrophy");
			}
			
			// Defender
			replayScript.defenderPlayerName.text = Utils.ChatUnescape(datas.GetString("opponentName"));
			
			if(datas.GetString("opponentClanName") != string.Empty){
				
				replayScript.defenderClanName.text = Utils.ChatUnescape(datas.GetString("opponentClanName"));
				NGUITools.SetActive(replayScript.defenderClanIcon.gameObject, true);
				replayScript.defenderClanIcon.spriteName = UIClanContent.GetFlagSpriteName(datas.GetInt("opponentClanSymbol"));
				
			} else {
				replayScript.defenderClanName.text = string.Empty;
				NGUITools.SetActive(replayScript.defenderClanIcon.gameObject, false);
			}
			
			replayScript.defenderLootGold.text = datas.GetInt("lootableGold").ToString("N0");
			replayScript.defenderLootWater.text = datas.GetInt("lootableWater").ToString("N0");
			
			if (!hasDarkWater) {
				replayScript.defenderOilTransform.gameObject.SetActive(false);
			} else {
				replayScript.defenderOilTransform.gameObject.SetActive(true);
				replayScript.defenderLootOil.text = datas.GetInt("lootableDarkWater").ToString("N0");
			}
			
			replayScript.defenderTable.repositionNow = true;
			
			// The record stores lootTrophy as the negation of the attacker's gain, so the defender
			// side usually shows the opposite sign.
			if (datas.GetInt("lootTrophy") > 0) {
				replayScript.defenderLootAchiev.text = "+" + datas.GetInt("lootTrophy");
			} else {
				replayScript.defenderLootAchiev.text = string.Empty + datas.GetInt("lootTrophy");
			}
			
			replayScript.percentLabel.text = datas.GetInt("percentDamage") + "%";
			
			// Star i is lit while i is below numStars; numStars 2 lights stars 0 and 1 and hides
			// star 2.
			for(int i = 0; i < 3; i++){
				if(i < datas.GetInt("numStars")){
					NGUITools.SetActive(replayScript.stars[i], true);
				}else{
					NGUITools.SetActive(replayScript.stars[i], false);
				}
			}
			
			UnityEngine.Transform tempSpawnUnitScript;
			int count = 0;
			replayScript.unitsTable.gameObject.SetActive(true);
			// Without a "units" array no unit rows are built, count stays 0 and the padding below
			// adds 12 empty rows.
			if (datas.GetIntArray("units") != null) {
			int[] arr = datas.GetIntArray("units");
			int[] levelArr = datas.GetIntArray("unitLevel");
			// Saved unit arrays are indexed by unit type, so i is a type here and only types with
			// a positive count get a row.
			for(int i = 0; i < arr.Length; i++){
				if(arr[i] > 0){
					count++;
					tempSpawnUnitScript = NGUITools.AddChild(replayScript.unitsTable.gameObject, Resources.Load("Prefabs/Screens/FightScreen/SpawnUnitResultReplay", typeof(GameObject)) as GameObject).transform;
					NGUITools.SetActive(tempSpawnUnitScript.Find("Unit").gameObject, true);
					NGUITools.SetActive(tempSpawnUnitScript.Find("Empty").gameObject, false);
					tempSpawnUnitScript.name = Utils.GetSortCharacters(SoldierReference.unitListOrder[i]);
					tempSpawnUnitScript = tempSpawnUnitScript.Find("Unit");
					
					if(i == SoldierReference.RALLY_POINT_INDEX){ // Rally point
						// The rally point shows the attacker's clan flag when the record has a
						// clan id, and the plain rally sprite when it has none.
						if (string.IsNullOrEmpty(datas.GetString("userClanId"))) {
							tempSpawnUnitScript.Find("UnitIcon").gameObject.active = true;
							tempSpawnUnitScript.Find("ClanIcon").gameObject.active = false;
							tempSpawnUnitScript.Find("UnitIcon").gameObject.GetComponent<UISprite>().spriteName = "RallyPoint";
						} else {
							tempSpawnUnitScript.Find("UnitIcon").gameObject.active = false;
							tempSpawnUnitScript.Find("ClanIcon").gameObject.active = true;
							tempSpawnUnitScript.Find("ClanIcon").gameObject.GetComponent<UISprite>().spriteName = UIClanContent.GetFlagSpriteName(datas.GetInt("userClanSymbol"));
						}
					} else { // Normal unit
						tempSpawnUnitScript.Find("UnitIcon").gameObject.active = true;
						tempSpawnUnitScript.Find("ClanIcon").gameObject.active = false;
						tempSpawnUnitScript.Find("UnitIcon").gameObject.GetComponent<UISprite>().spriteName = SoldierReference.unitSpriteNames[i];
					}
					
					NGUITools.SetActive(tempSpawnUnitScript.Find("Label").gameObject, true);
					// Heroes show their level from unitLevel and no count; the rally point shows
					// "x1" only; other units show their count plus stars.
					if(i == SoldierReference.KING_INDEX || i == SoldierReference.QUEEN_INDEX){
						
						tempSpawnUnitScript.Find("HeroLevel/Label").GetComponent<UILabel>().text = "" + levelArr[i];
						NGUITools.SetActive(tempSpawnUnitScript.Find("StarIcons").gameObject, false);
						tempSpawnUnitScript.Find("Label").gameObject.GetComponent<UILabel>().text = string.Empty;
						
					} else if (i == SoldierReference.RALLY_POINT_INDEX) {
						
						tempSpawnUnitScript.Find("Label").gameObject.GetComponent<UILabel>().text = "x1";
						NGUITools.SetActive(tempSpawnUnitScript.Find("StarIcons").gameObject, false);
						NGUITools.SetActive(tempSpawnUnitScript.Find("HeroLevel").gameObject, false);
						
					} else {
						tempSpawnUnitScript.Find("Label").gameObject.GetComponent<UILabel>().text = "x" + arr[i];
						
						UITable currTable =  tempSpawnUnitScript.Find("StarIcons").GetComponent<UITable>();
						NGUITools.SetActive(tempSpawnUnitScript.Find("HeroLevel").gameObject, false);
	                     
						// Stars show only when the level is above 1, lighting children below the
						// level; level 3 lights children 0, 1 and 2, and level 1 lights none.
						for(int j = 0; j < currTable.children.Count; j ++){
							if(levelArr[i] > 1 && j < levelArr[i]){
								NGUITools.SetActive(currTable.children[j].gameObject, true);
							}else{
								NGUITools.SetActive(currTable.children[j].gameObject, false);
							}
						}
					}
				}
			}
			}
			
			// Pads the table to 12 rows: i runs from count to 11, so 5 unit rows get 7 empty ones.
			for(int i = count; i <= 11; i++){
				tempSpawnUnitScript = NGUITools.AddChild(replayScript.unitsTable.gameObject, Resources.Load("Prefabs/Screens/FightScreen/SpawnUnitResultReplay", typeof(GameObject)) as GameObject).transform;
				NGUITools.SetActive(tempSpawnUnitScript.Find("Unit").gameObject, false);
				NGUITools.SetActive(tempSpawnUnitScript.Find("Empty").gameObject, true);
			}
			replayScript.unitsTable.Reset();
			
		} else {
		
		
		uiGameResult = MyPoolManager.Spawn("PopupResult", false).gameObject;
		NGUITools.AddChildNoInstantiate(parentPanel, uiGameResult, false);
		
		// Result Screen
		popupResultScript = uiGameResult.GetComponent<PopupResultScript>();
		
		popupResultScript.btnReturn.target = gameObject;
		popupResultScript.btnReturn.functionName = "BackToMain";
		
		// Message
		if (isWin) {
			
		  // Achievement 12 advances by one only on wins outside campaign.
		  if (!FightScreen.isCampaign) {
		    UIAchievements.UpdateAchievement(12, 1);
		  }
		  popupResultScript.resultLabel.text = Localization.instance.Get("BattleResult_YouWin", false);
		  popupResultScript.resultLabel.color = Color.green;
			AudioManager.Instance.PlayMusic("win_battle");
			
		} else {
			
			popupResultScript.resultLabel.text = Localization.instance.Get("BattleResult_YouLost", false);
			popupResultScript.resultLabel.color = Color.red;
			AudioManager.Instance.PlayMusic("loose_battle");
			
		}
		
		// Check win/lose for lv 3 to exit tutorial
		if (!FightScreen.isCampaign){
		} else {
			// The flags are written only while IsLevel3Win is false, so once a win is recorded a
			// later attempt on this level leaves them alone.
			if (!ChapterManager.IsLevel3Win && FightScreen.campType == 3){
				ChapterManager.IsAttackLevel3 = true;
				ChapterManager.IsLevel3Win = isWin;
				ChapterManager.IsLevel3Lose = !isWin;
			}
		}
		
		AudioManager.Instance.FadeOutBattleMusic(0.1f);
		
		// Dark-water loot is shown, and counted for achievement 16, only when hasDarkWater is set.
		if (hasDarkWater){
			NGUITools.SetActive(popupResultScript.resultDarkWaterPanel, true);
			popupResultScript.resultDarkWaterLabel.text = fightScreen.lootedDarkWater.ToString("N0");
			
			UIAchievements.UpdateAchievement(16, fightScreen.lootedDarkWater);
		} else {
			NGUITools.SetActive(popupResultScript.resultDarkWaterPanel, false);
		}
		
		popupResultScript.resultGoldLabel.text = fightScreen.lootedGold.ToString("N0");
		popupResultScript.resultWaterLabel.text = fightScreen.lootedWater.ToString("N0");
			
		// The trophy change is computed once here, forced to zero when no soldier was deployed,
		// applied to the HUD and kept in the gainedTrophy field for the save. Campaign fights hide
		// the trophy row instead.
		if (!FightScreen.isCampaign) {
      gainedTrophy = fightScreen.CalculateTrophy(isWin);
      // Training
			if (GetUsedUnitNum() <= 0) {
				gainedTrophy = 0;
			}
			
      HUDUser.Instance.UpdateTrophy(gainedTrophy);
      popupResultScript.resultTrophyLabel.text = gainedTrophy.ToString();
    } else {
			NGUITools.SetActive(popupResultScript.resultTrophyPanel, false);
		}
    
	  popupResultScript.resultRewardTable.Reposition();
	  
	  UIAchievements.UpdateAchievement(5, fightScreen.lootedGold);
	  UIAchievements.UpdateAchievement(6, fightScreen.lootedWater);
	  
	  // Unit lost
	  int[] arrNumSpawned = (Director.Instance.CurrentScreen as FightScreen).SoldierManager.GetSoldiersCount();
	  
	  // Using for saving count units using later
	  int[] arr = new int[24];
	  
	  int ut;
	  for (int i = 0; i < arrNumSpawned.Length; i++) {
	  	if(arrNumSpawned[i] > 0){
		  ut = UnitTrainingManager.GetUnitTypeByIndex(i);
	    arr[ut] = arrNumSpawned[i];
		  
		  unitPrefab = MyPoolManager.Spawn("SpawnUnitResult", false);
		  unitPrefab = NGUITools.AddChildNoInstantiate(popupResultScript.resultScreenTable.gameObject, unitPrefab.gameObject, false).transform;
		  // Named with the same sort prefix as the grid buttons, followed by "_Unit".
		  unitPrefab.name = Utils.GetSortCharacters(SoldierReference.unitListOrder[ut]) + "_Unit";
		  
	    NGUITools.SetActive(unitPrefab.Find("Empty").gameObject, false);
		  unitSprite = unitPrefab.Find("Unit/UnitIcon").GetComponent<UISprite>();
		  clanSprite = unitPrefab.Find("Unit/ClanIcon").GetComponent<UISprite>();
		  numUnit = unitPrefab.Find("Unit/Label").GetComponent<UILabel>();
		  
		  if(ut == SoldierReference.RALLY_POINT_INDEX){
		  	
			numUnit.text = "x1";
			
			if (AccountManager.clanId != string.Empty) {
				unitSprite.gameObject.SetActive(false);
				clanSprite.gameObject.SetActive(true);
	        	clanSprite.spriteName = UIClanContent.GetFlagSpriteName(AccountManager.clanSymbol);
			} else {
				unitSprite.gameObject.SetActive(true);
				clanSprite.gameObject.SetActive(false);
				unitSprite.spriteName = "RallyPoint";
			}
			
		  } else {
		  	
			if(ut != SoldierReference.KING_INDEX && ut != SoldierReference.QUEEN_INDEX){
				numUnit.text = "x" + arrNumSpawned[i];
			}else{
				numUnit.text = string.Empty;
			}
	        
			unitSprite.gameObject.SetActive(true);
			clanSprite.gameObject.SetActive(false);
			unitSprite.spriteName = SoldierReference.unitSpriteNames[ut];
		  }
		  
		  
		  UnityEngine.Transform currTable;
	      
	      if(ut == SoldierReference.KING_INDEX || ut == SoldierReference.QUEEN_INDEX){
	      	
	        unitPrefab.Find("Unit/StarIcons").gameObject.SetActive(false);
	        unitPrefab.Find("Unit/HeroLevel").gameObject.SetActive(true);
	        unitPrefab.Find("Unit/HeroLevel/Label").GetComponent<UILabel>().text = UnitTrainingManager.GetUnitLevel(ut).ToString();
			
	      } else {
	      	
			unitPrefab.Find("Unit/HeroLevel").gameObject.SetActive(false);
			currTable =  unitPrefab.Find("Unit/StarIcons");
	        // Stars are shown for levels above 1, except for the rally point. The loop finds
	        // children by the names "1" up to childCount - 1 and lights those not above the level,
	        // so level 2 lights "1" and "2".
	        if(UnitTrainingManager.GetUnitLevel(ut) > 1 && ut != SoldierReference.RALLY_POINT_INDEX){
	          currTable.gameObject.SetActive(true);
	          for(int j = 1; j < currTable.childCount; j ++){
	            if(j <= UnitTrainingManager.GetUnitLevel(ut)){
	              currTable.Find(j.ToString()).gameObject.SetActive(true);
	            }else{
	              currTable.Find(j.ToString()).gameObject.SetActive(false);
	            }
	          }
	        }else{
	          currTable.gameObject.SetActive(false);
	        }
			
	      }
		
		  count++;
	    }
	  }
	  
		
		// Pads the result table to 12 entries with empty placeholders; 4 used types add 8.
		if(count < 12){
			for(int i = 0; i < (12 - count); i++){
				//Set Max Troop
				unitPrefab = MyPoolManager.Spawn("SpawnUnitResult", false);
				unitPrefab = NGUITools.AddChildNoInstantiate(popupResultScript.resultScreenTable.gameObject, unitPrefab.gameObject, false).transform;
				
				unitPrefab.Find("Unit").gameObject.SetActive(false);
				unitPrefab.Find("Empty").gameObject.SetActive(true);
				unitPrefab.name = "99_Empty";
			}

		}
	  
	  popupResultScript.resultScreenTable.Reposition();
	  
	  popupResultScript.totalDamageValue.text = fightScreen.percentDamage + "%";
	  
	  // League bonus
	  if (!FightScreen.isCampaign && HUDUser.Instance.currentLeague > 0 && isWin && FightScreen.revengeMatchIndex < 0) {
	  	
	  	popupResultScript.leagueBonusPanel.SetActive(true);
	  	
	  	int leagueType = HUDUser.Instance.GetLeagueType(HUDUser.Instance.currentLeague);
		int leagueLevel = HUDUser.Instance.GetLeagueLevel(HUDUser.Instance.currentLeague);
		LeagueReference entryData = LeagueReference.Get(leagueType, leagueLevel);
	  	
	  	popupResultScript.leagueIcon.spriteName = UIMyLeagueContent.leagueSpriteNames[leagueType];
	    popupResultScript.leagueLevel.text = HUDUser.Instance.GetLeagueLevelString(HUDUser.Instance.currentLeague);
    	
    	popupResultScript.lblGoldBonus.text = "+" + entryData.goldBonus.ToString("N0");
    	popupResultScript.lblWaterBonus.text = "+" + entryData.waterBonus.ToString("N0");
    	
    	if (entryData.oilBonus > 0) {
    		popupResultScript.oilBonus.SetActive(true);
    		popupResultScript.lblOilBonus.text = "+" + entryData.oilBonus.ToString("N0");
    	} else {
    		popupResultScript.oilBonus.SetActive(false);
    	}
    	
	  } else {
	  	popupResultScript.leagueBonusPanel.SetActive(false);
	  }
	  
	  BattleEvent.StopBattle();
	  
	  // save battle data on server.
	if(isQuitGame){
	  FightScreen.revengeMatchIndex = -1;
	}else{
	  StartCoroutine(EventSaveReplay(arr));
	}
	  
	  // Popups and the HUD are closed at once by ShowResultScreen, while mainUI is hidden 0.1 s
	  // later through Invoke.
	  Invoke("HideMainScreen", 0.1f);
	  
	  ShowResultScreen();
		
		}
	}
	
	void HideMainScreen(){
		mainUI.SetActive(false);
	}
	
	void ShowResultScreen(){
        UnityEngine.Transform bottomBgTransform = uiGameResult.transform.Find("BottomBackground").transform;
        UIPopup.Instance.CloseAll();
		HUDRoot.Instance.HideAll();
		fightScreen.topRightRoot.gameObject.SetActive(false);//result is shown
	}
	
	/// <summary>
	/// Waits one second before building and sending the save record.
	/// </summary>
	private IEnumerator EventSaveReplay (int[] fightUnits) {
		yield return new WaitForSeconds(1.0f);
        SaveFightDataToServer(fightUnits);
	}
	
	/// <summary>
	/// Builds the same type-indexed unit array as DisplayBattleResult and saves immediately,
	/// without touching any result UI.
	/// </summary>
	public void SaveFightOnGamePause() {
		int[] arrNumSpawned = (Director.Instance.CurrentScreen as FightScreen).SoldierManager.GetSoldiersCount();
		int[] arr = new int[24];
		for (int i = 0; i < arrNumSpawned.Length; i++) {
        	if (arrNumSpawned[i] > 0) {
	        	arr[UnitTrainingManager.GetUnitTypeByIndex(i)] = arrNumSpawned[i];
			}
		}
        SaveFightDataToServer(arr);
	}
	
  /// <summary>
  /// Builds the full battle record regardless of mode. The local gainedTrophy is recomputed from
  /// whether any star was earned and is not zeroed for no deployed units, and no league bonus keys
  /// are added.
  /// </summary>
  public JSONObject GetBattleData() {
    int gainedTrophy = fightScreen.CalculateTrophy(fightScreen.numStars > 0);
    JSONObject battleData = new JSONObject();
    battleData.Add("gold", fightScreen.lootedGold);
    battleData.Add("water", fightScreen.lootedWater);
    battleData.Add("darkWater", fightScreen.lootedDarkWater);
    battleData.Add("gainedTrophy", gainedTrophy);
    battleData.Add("percentDamage", fightScreen.percentDamage);
    battleData.Add("numStars", fightScreen.numStars);
    
    battleData.Add("username", AccountManager.username);
    battleData.Add("userId", AccountManager.userId);
    battleData.Add("userClanId", AccountManager.clanId);
    battleData.Add("userClanName", AccountManager.clanName);
    battleData.Add("userClanSymbol", AccountManager.clanSymbol);
    battleData.Add("userTrophy", FightScreen.attackerTrophy);
    
    int[] arrNumSpawned = (Director.Instance.CurrentScreen as FightScreen).SoldierManager.GetSoldiersCount();
		int[] arr = new int[24];
    for (int i = 0; i < arrNumSpawned.Length; i++) {
    	if(arrNumSpawned[i] > 0){
    	arr[UnitTrainingManager.GetUnitTypeByIndex(i)] = arrNumSpawned[i];
		}
    }
    battleData.Add("units", new JSONArray(arr));
	// Unit levels come from the original level array, so replays show the levels the fight started
	// with.
	battleData.Add("unitLevel", new JSONArray(UnitTrainingManager.GetOriginalUnitLevelArr()));
    
    battleData.Add("lootableGold", fightScreen.lootableGold);
    battleData.Add("lootableWater", fightScreen.lootableWater);
    battleData.Add("lootableDarkWater", fightScreen.lootableDarkWater);
    // Stored negated, so the defender side of a replay reads as the loss matching the attacker's
    // gain.
    battleData.Add("lootTrophy", -gainedTrophy);
		
    battleData.Add("opponentId", FightScreen.opponentId);
    battleData.Add("opponentName", FightScreen.opponentName);
    battleData.Add("opponentClanId", FightScreen.opponentClanId);
    battleData.Add("opponentClanName", FightScreen.opponentClanName);
    battleData.Add("opponentClanSymbol", FightScreen.opponentClanSymbol);
    battleData.Add("opponentTrophy", FightScreen.defenderTrophy);
    battleData.Add("storageReplay", storageReplay);
    battleData.Add("serverTime", SFSConnector.GetCurrentServerTime().ToString());
    
    battleData.Add("hudBeforeBattle", hudBeforeBattle);
    battleData.Add("hudAfterBattle", HUDUser.Instance.Save());
    battleData.Add("unitBeforebattle", unitBeforebattle);
    
    return battleData;
  }
	
	/// <summary>
	/// Live multiplayer fights send the full record, with league bonus keys only when a positive
	/// trophy gain was made in a league. Campaign fights send only the units, and replays send an
	/// empty record. The second object always goes out empty, and the revenge index is cleared on
	/// every path.
	/// </summary>
	public void SaveFightDataToServer(int[] fightUnits){
		JSONObject battleData = new JSONObject();
		JSONObject buildingsAI = new JSONObject();
		if(!FightScreen.isCampaign && !FightScreen.isReplay) {//not replay
			
			battleData.Add("gold", fightScreen.lootedGold);
			battleData.Add("water", fightScreen.lootedWater);
			battleData.Add("darkWater", fightScreen.lootedDarkWater);
			battleData.Add("gainedTrophy", gainedTrophy);
			battleData.Add("percentDamage", fightScreen.percentDamage);
			battleData.Add("numStars", fightScreen.numStars);
      
      if (HUDUser.Instance.currentLeague > 0 && gainedTrophy > 0) {
        int leagueType = HUDUser.Instance.GetLeagueType(HUDUser.Instance.currentLeague);
        int leagueLevel = HUDUser.Instance.GetLeagueLevel(HUDUser.Instance.currentLeague);
        LeagueReference entryData = LeagueReference.Get(leagueType, leagueLevel);
				
				battleData.Add("leagueGoldBonus", entryData.goldBonus);
				battleData.Add("leagueWaterBonus", entryData.waterBonus);
				battleData.Add("leagueOilBonus", entryData.oilBonus);
      }
			
      battleData.Add("storageReplay", storageReplay);
      
      battleData.Add("username", AccountManager.username);
      battleData.Add("userId", AccountManager.userId);
      battleData.Add("userClanId", AccountManager.clanId);
      battleData.Add("userClanName", AccountManager.clanName);
      battleData.Add("userClanSymbol", AccountManager.clanSymbol);
      battleData.Add("userTrophy", FightScreen.attackerTrophy);
		
			battleData.Add("units", new JSONArray(fightUnits));
			battleData.Add("unitLevel", new JSONArray(UnitTrainingManager.GetOriginalUnitLevelArr()));
			
			battleData.Add("lootableGold", fightScreen.lootableGold);
			battleData.Add("lootableWater", fightScreen.lootableWater);
			battleData.Add("lootableDarkWater", fightScreen.lootableDarkWater);
			battleData.Add("lootTrophy", -gainedTrophy);
		
			battleData.Add("opponentId", FightScreen.opponentId);
			battleData.Add("opponentName", FightScreen.opponentName);
      battleData.Add("opponentClanId", FightScreen.opponentClanId);
      battleData.Add("opponentClanName", FightScreen.opponentClanName);
      battleData.Add("opponentClanSymbol", FightScreen.opponentClanSymbol);
      battleData.Add("opponentTrophy", FightScreen.defenderTrophy);
      battleData.Add("serverTime", SFSConnector.GetCurrentServerTime().ToString());
	  battleData.Add("hudBeforeBattle", hudBeforeBattle);
      battleData.Add("hudAfterBattle", HUDUser.Instance.Save());
      battleData.Add("unitBeforebattle", unitBeforebattle);
			
		}  else if(FightScreen.isCampaign) {
			battleData.Add("units", new JSONArray(fightUnits));
		}
		
		fightScreen.SaveData(battleData, buildingsAI);
		FightScreen.revengeMatchIndex = -1;
	}
	
	/// <summary>
	/// Replays may always leave; campaign and live fights wait until finishSaveData is true.
	/// </summary>
	public bool CanBackToMain(){
		if (FightScreen.isCampaign) {
			return finishSaveData;
		} else if(FightScreen.isReplay){
			return true;
		} else {
			return finishSaveData;
		}
	}
	
	/// <summary>
	/// Returns early if the label is gone. Once a star is earned outside replays, the stop button
	/// goes to ConfirmEndBattle, so stopping never offers surrender after the first star.
	/// </summary>
	public void UpdateOverralDamage(int aNumStars, int damage){
		if(fightScript.overalDamageLabel == null){return;}
		fightScript.overalDamageLabel.text = damage.ToString() + "%";
		
		// Enable stop battle
    if (aNumStars > 0 && !FightScreen.isReplay) {
		fightScript.stopMessageText.text = Localization.instance.Get("UIPopupConfirm_Title_EndBattle", false /** forceReturnKeyIfMissing */);
		fightScript.stopButtonMsg.functionName = "ConfirmEndBattle";
    }
	}
	
	public void DisplayStars(int aNumStars){
		// In replays the star is filled directly, so aNumStars must be from 1 to 3; live fights
		// animate the crescent instead.
		if (FightScreen.isReplay) {
			battleStarSprites[aNumStars - 1].spriteName = "Achievements_StarSmall_Full";
		} else if (fightScript.cresentAnimation != null) {
			ShowCresentAnimation(aNumStars);
		}
	}
	
	private void ShowCresentAnimation(int aNumStars) {
		// Ignored while a crescent is already flying. Sound 3000 plays, the target index becomes
		// aNumStars - 1 and the label key is suffixed with the star count.
		if (!isAnimateCresent) {
			LeanTween.cancel(fightScript.cresentAnimation.gameObject);
			AudioManager.Instance.PlayOtherSound(3000);
			numStars = aNumStars - 1;
			isAnimateCresent = true;
			fightScript.cresentAnimation.localScale = Vector3.one;
			fightScript.cresentAnimationLabel.SetText("FightScreen_cresentText_" + aNumStars);
			NGUITools.SetActive(fightScript.cresentAnimation.gameObject, true);
			CresentMovingAnimation();
		}
	}
	
	private void CresentMovingAnimation() {
		// Holds the crescent in place for one second before it flies to its star.
		Invoke("CresentMovingAnimationCallback", 1.0f);
	}
	
	private void CresentMovingAnimationCallback() {
		Hashtable args = new Hashtable();
   		args.Add("onComplete", "FinishCresentMovingAnimation");
		args.Add("onCompleteTarget", gameObject);
  		args.Add("ease", LeanTweenType.easeOutCubic);
      	// Moves to the world-space centre of the target star's widget bounds and shrinks to 0.08
      	// scale over one second; the completion handler is found by name on this object.
      	LeanTween.move(fightScript.cresentAnimation.gameObject, NGUIMath.CalculateAbsoluteWidgetBounds(battleStarSprites[numStars].transform).center, 1.0f, args);
		LeanTween.scale(fightScript.cresentAnimation.gameObject, new Vector3(0.08f, 0.08f, 0.08f), 1.0f);
	}
	
	/// <summary>
	/// Resets the crescent to its resting position and full scale, hides it and fills the target
	/// star. If a star was earned during the flight, it animates again: after star index 0 fills
	/// with two stars earned, 1 &lt; 2, so DisplayStars(2) flies to index 1.
	/// </summary>
	private void FinishCresentMovingAnimation() {
		fightScript.cresentAnimation.localPosition = new Vector3(0 ,-41 , 0);
		fightScript.cresentAnimation.localScale = Vector3.one;
		NGUITools.SetActive(fightScript.cresentAnimation.gameObject, false);
		battleStarSprites[numStars].spriteName = "Achievements_StarSmall_Full";
		isAnimateCresent = false;
		if (numStars + 1 < fightScreen.numStars) {
			DisplayStars(fightScreen.numStars);
		}
	}
	
	//update the amount of resource which could be loot
	public void UpdateLootableCap(HUDUser.UseResource resourceType, int capacity){
		// Other resource types leave the labels unchanged.
		switch (resourceType) {
		case HUDUser.UseResource.GOLD:
				fightScript.lootableGold.text = capacity.ToString("N0");
				break;
		case HUDUser.UseResource.WATER:
				fightScript.lootableWater.text = capacity.ToString("N0");
				break;
		case HUDUser.UseResource.DARK_WATER:
				fightScript.lootableDarkWater.text = capacity.ToString("N0");
				break;
		}
	}
	
	/// <summary>
	/// Returns the first grid button whose type matches; placeholders with type -1 never match, and
	/// the result is null when no grid or no match exists.
	/// </summary>
	SpawnUnitScript GetUnitUIByType(int unitType) {
		if (fightScript.unitGrid != null) {
			List<UnityEngine.Transform> unitTrans = fightScript.unitGrid.GetChildList();
			for (int i = 0; i < unitTrans.Count; i++) {
				SpawnUnitScript spawnUnit = unitTrans[i].GetComponent<SpawnUnitScript>();
		      	if (spawnUnit.unitType != -1 && spawnUnit.unitType == unitType) {
		      		return spawnUnit;
		      	}
			}
		}
		return null;
	}

	/// <summary>
	/// A dead hero's skill flag is turned off and its button greyed, so HeroSkillAvailable returns
	/// false from then on; replays change nothing.
	/// </summary>
	public void UpdateSkillUIWhenHeroDie(int unitType)
	{
		if(!FightScreen.isReplay)
		{
			// Find unit to update UI
			SpawnUnitScript targetUnitScript = GetUnitUIByType(unitType);
			if(unitType == SoldierReference.KING_INDEX)
			{
				kingSkillActive = false;
				if (targetUnitScript != null) targetUnitScript.SetGrayScale();
			}
			else if(unitType == SoldierReference.QUEEN_INDEX)
			{
				queenSkillActive = false;
				if (targetUnitScript != null) targetUnitScript.SetGrayScale();
			}
		}
	}
	
	//Spawn skill windows
	bool kingSkillActive = true;
	bool queenSkillActive = true;
	
	void SpawnHeroSkill(SpawnUnitScript targetUnitScript, int unitType)
	{
		// 0 is sent unless the queen branch below finds her skill available;
		// fightScreen.SpawnHeroSkill is called on every path.
		int skillType = 0;//king = 0, queen = 1
		if(unitType == SoldierReference.KING_INDEX)
		{
			if (HeroSkillAvailable(unitType)) {
				kingSkillActive = false;
				targetUnitScript.SetGrayScale();
	        }
		}
		else if(unitType == SoldierReference.QUEEN_INDEX)
		{
			if (HeroSkillAvailable(unitType)) {
				queenSkillActive = false;
				
				targetUnitScript.SetGrayScale();
				skillType = 1;
	        }
		}
		
		fightScreen.SpawnHeroSkill(skillType, GetSkillLevel(unitType));
	}
	
	/// <summary>
	/// Scratch value written by SetSelectedUnit and UpdateTroopText and read by SetHeroSkill's
	/// first check, so it holds the type of the most recently handled button.
	/// </summary>
	int soldierType;
	
	int GetSkillLevel(int unitType) {
		// Reads the skill level from the level row matching the hero's current level.
		return SoldierLevelReference.Get(unitType, UnitTrainingManager.GetUnitLevel(unitType)).skillLevel;
	}
	
	bool HeroSkillAvailable(int type) {
		if (type == SoldierReference.KING_INDEX) {
			// A skill is available only while its flag is still set and the hero's skill level is
			// positive; other types are never available.
			return kingSkillActive && GetSkillLevel(type) > 0;
		} else if (type == SoldierReference.QUEEN_INDEX) {
			return queenSkillActive && GetSkillLevel(type) > 0;
		}
		return false;
	}
	
	SpawnUnitScript tempSpawnUnitScript;
	
	/// <summary>
	/// For a deployed hero, the skill UI appears when available; isActive with an available skill
	/// casts it, otherwise the button shows "has unit" or empty. For a hero still in hand it is
	/// just active or ready to deploy.
	/// </summary>
	void SetHeroSkill(SpawnUnitScript targetUnitScript, int type, bool isOutOfUnit, bool isActive) {
		if(isOutOfUnit) {
			if (HeroSkillAvailable(soldierType)) {
				targetUnitScript.DisplayHeroSkillUI(type);
			}
			if (isActive && HeroSkillAvailable(type)) {
				targetUnitScript.SetActive();
				SpawnHeroSkill(targetUnitScript, type);
			} else if (HeroSkillAvailable(type)) {
				targetUnitScript.SetHasUnitToDeploy();
			} else {
				targetUnitScript.SetEmpty();
			}
        } else if(isActive) {
        	targetUnitScript.SetActive();
        } else {
        	targetUnitScript.SetHasUnitToDeploy();
        }
	}
	
	/// <summary>
	/// Restores the old selection to its idle state and clears its highlight, then marks the new
	/// one. Both indexes come from the button name, so "_3" means UnitTrainingManager index 2.
	/// </summary>
	public void SetSelectedUnit(GameObject unit, bool isOutOfUnit) {
		int unitIndex;
		if (selectedUnit != null && selectedSpawnUnitScript != null) {
			unitIndex = int.Parse(Utils.RemoveSortCharacters(selectedUnit.name)) - 1;
			soldierType = UnitTrainingManager.GetUnitTypeByIndex(unitIndex);
			
        	if(soldierType == SoldierReference.KING_INDEX || soldierType == SoldierReference.QUEEN_INDEX) {
        		SpawnUnitScript targetUnitScript = selectedSpawnUnitScript;
        		// A hero counts as out when its slot count is zero or less; isActive false means
        		// deselecting never casts the skill.
        		SetHeroSkill(targetUnitScript, soldierType, UnitTrainingManager.GetNumUnitByIndex(unitIndex) <= 0, false);
        	} else {
	        	if(UnitTrainingManager.GetNumUnitByIndex(unitIndex) <= 0) {
	        		selectedSpawnUnitScript.SetEmpty();
	        	} else {
	        		selectedSpawnUnitScript.SetHasUnitToDeploy();
	        	}
        	}
            ((UnityEngine.Transform)selectedUnit.transform.Find("Unit/Background")).GetComponent<UISprite>().color = Color.white;
		}
        selectedUnit = unit;
		selectedSpawnUnitScript = unit.GetComponent<SpawnUnitScript>();
		unitIndex = int.Parse(Utils.RemoveSortCharacters(unit.name)) - 1;
		soldierType = UnitTrainingManager.GetUnitTypeByIndex(unitIndex);
		
		// A unit still in hand becomes active. Picking an already deployed hero whose skill is
		// available goes through SetHeroSkill with isActive true, which casts the skill.
		if (!isOutOfUnit) {
			selectedSpawnUnitScript.SetActive();
		} else if(soldierType == SoldierReference.KING_INDEX || soldierType == SoldierReference.QUEEN_INDEX) {
				// update when current hero is not use
			if (HeroSkillAvailable(soldierType))
				SetHeroSkill(selectedSpawnUnitScript, soldierType, isOutOfUnit, true);
		}
	}
	
	/// <summary>
	/// Total soldiers deployed across every slot; 0 means nothing was put on the field.
	/// </summary>
	public int GetUsedUnitNum() {
		int[] arr = (Director.Instance.CurrentScreen as FightScreen).SoldierManager.GetSoldiersCount();
		int res = 0;
        for (int i = 0; i < arr.Length; i++) {
        	res += arr[i];
		}
		return res;
	}
	
	/// <summary>
	/// With nothing deployed the fight counts as saved and the player leaves at once. Campaign
	/// fights, or fights with at least one star, get the end-battle prompt, and the rest get the
	/// surrender prompt.
	/// </summary>
	public void CheckWhenStopBattle() {
		if (GetUsedUnitNum() <= 0) {
			finishSaveData = true;
			BackToMain();
		} else {
			if (FightScreen.isCampaign) {
				ConfirmEndBattle();
			} else if (fightScreen.numStars > 0) {
				ConfirmEndBattle();
			} else {
				ConfirmSurrender();
			}
		}
	}
	
	private void ConfirmSurrender() {
		// Before the battle starts, both confirm paths stop without a popup.
		if (fightScreen.isBattleStarted) {
			UIPopup.Instance.SetContent(UIPopup.PopupType.SURRENDER_CONFIRM, null, new object[1]);
		} else {
			StopBattle(false);
		}
	}
	
	private void ConfirmEndBattle() {
		if (fightScreen.isBattleStarted) {
			UIPopup.Instance.SetContent(UIPopup.PopupType.END_BATTLE_CONFIRM, null, new object[1]);
		} else {
			StopBattle(false);
		}
	}
	
	public void StopBattle(bool shouldDelay) {
		// The first argument to EventStopBattle is always false here; only the delay is the
		// caller's choice.
		StartCoroutine(fightScreen.EventStopBattle(false, shouldDelay));
	}
	
	private void ChangeSpeed() {
		fightScreen.EventChangeSpeed();
	}
	
	private void NextMatch(){
		// Ignored while loading or once the fight has started, so repeated taps cannot open
		// several searches.
		if (isLoading || FightScreen.isStartFight) {
			return;
		}
		
		// Do next match
		isLoading = true;
		storageReplay = new JSONArray();
		// Unaffordable searches open the purchase popup for the gold shortfall converted to gems;
		// a 1000 cost with 400 gold asks for 600 gold. The TouchController is destroyed only when
		// the search starts.
		if (HUDUser.Instance.CanPurchase(HUDUser.UseResource.GOLD, UICampaign.matchCost)) {
			Global.shouldUpdateTouch = false;
			UICampaign.Instance.DoOpenAttackScreen(false, true, false, 0);
			
			if (TouchController.Instance != null) {
				TouchController.Instance.Destroy();
			}
		} else {
			// NOT enough Gold
			isLoading = false;
			int diff = UICampaign.matchCost - HUDUser.Instance.GetGold();
			int gemCost = UIShop.CalcResourceToGem(HUDUser.UseResource.GOLD, diff);
			
			UIPopup.Instance.SetContent(UIPopup.PopupType.PURCHASE_RESOURCE, null, new object[]{UIPopupPurchaseResource.Type.FIND_A_MATCH, null, HUDUser.UseResource.GOLD, gemCost, diff});
		}
	}
	
	public void UpdateFightTime(string text, int crtTime){
		// A ready replay rewrites the label on every call. Otherwise work happens only when the
		// second changes: the label is written outside replays, 3 to 1 play the countdown sprite,
		// and 0 hides it.
		if(FightScreen.isReplay && FightScreen.isReplayReady){
			fightScript.timeText.text = text;
		} else {
		if (crtDisplayTime != crtTime) {
		crtDisplayTime = crtTime;
		
		if(!FightScreen.isReplay){
		fightScript.timeText.text = text;
		}
		
		if(crtTime <= 3 && crtTime != 0){
		AnimatePrepareTime(crtTime.ToString());
		}
		
		if(crtTime == 0){
			NGUITools.SetActive(fightScript.timeAnimation.gameObject, false);
		}
		}
		}
	}
	
	public void UpdatePlaySpeed(string text){
		fightScript.playSpeedText.text = text;
	}
	
	public void UpdatePrepareTime(string text, int crtTime){
		
		// At zero outside replays, the prepare text is cleared and the stop prompt text is reset.
		if (crtTime == 0 && !FightScreen.isReplay) {
			fightScript.prepareTimeText.text = string.Empty;
			
			fightScript.stopMessageText.text = Localization.instance.Get("UIPopupConfirm_Title_EndBattle", false /** forceReturnKeyIfMissing */);
		}

		// Writes the main timer label on change, not the prepare label, and at zero also closes
		// any open popup. A value equal to the last one shown by either method is ignored.
		if (crtDisplayTime != crtTime) {
		crtDisplayTime = crtTime;
		fightScript.timeText.text = text;

		if(crtTime <= 3 && crtTime != 0){
		AnimatePrepareTime(crtTime.ToString());
		}
		
		if(crtTime == 0) {
			NGUITools.SetActive(fightScript.timeAnimation.gameObject, false);
			UIPopup.Instance.CloseAll();
		}
		}
		
		
	}
	
	private void AnimatePrepareTime(string text) {
		// The sprite name is "Battle_Countdown_" plus the digit. Running tweens are cancelled and
		// the sprite resets to half scale and zero alpha, then grows to full size and fades in
		// over 0.2 s.
		if (!fightScript.timeAnimation.gameObject.activeSelf) {
			NGUITools.SetActive(fightScript.timeAnimation.gameObject, true);
		}
		
		fightScript.timeAnimation.spriteName = "Battle_Countdown_" + text;
		
		LeanTween.cancel(fightScript.timeAnimation.gameObject);
		fightScript.timeAnimation.transform.localScale = timeAnimationScale;
		fightScript.timeAnimation.alpha = 0.0f;
		LeanTween.scale(fightScript.timeAnimation.gameObject, Vector3.one, 0.2f, new System.Collections.Hashtable(){{"onComplete", "AnimatePrepareTimeCallback"}, {"onCompleteTarget", this.gameObject}});
		LeanTween.value(
			fightScript.timeAnimation.gameObject, 
			DoUpdateTextAlpha, 
			fightScript.timeAnimation.alpha,
			1.0f,
			0.2f
		);
	}
	
	private void AnimatePrepareTimeCallback () {
		// Keeps the digit at full size for 0.3 s before shrinking it.
		Invoke("AnimatePrepareTimeHide", 0.3f);
	}
	
	private void AnimatePrepareTimeHide () {
		// Shrinks back over 0.5 s while the alpha fades out over 0.2 s.
		LeanTween.scale(fightScript.timeAnimation.gameObject, timeAnimationScale, 0.5f);
		LeanTween.value(
			fightScript.timeAnimation.gameObject, 
			DoUpdateTextAlpha, 
			fightScript.timeAnimation.alpha,
			0.0f,
			0.2f
		);
	}
	
	private void DoUpdateTextAlpha (float updateVal) {
		// Per-frame callback for the alpha tweens.
		fightScript.timeAnimation.alpha = updateVal;
	}
	
	public void HidePrepareText() {
		NGUITools.SetActive(fightScript.prepareTimeText.gameObject, false);
	}
	
    public void UpdateTroopText(int soldierIndex) {
    	// soldierIndex is 1-based: 2 means UnitTrainingManager index 1 and the button whose name
    	// ends in "_2".
    	soldierType = UnitTrainingManager.GetUnitTypeByIndex(soldierIndex - 1);
    	tempSpawnUnitScript = fightScript.unitGrid.transform.Find(Utils.GetSortCharacters(SoldierReference.unitListOrder[soldierType]) + "_" + soldierIndex).GetComponent<SpawnUnitScript>();
        // TakeUnitByIndex runs for every type; only normal units show its result as the remaining
        // count.
        if(soldierType != SoldierReference.KING_INDEX && soldierType != SoldierReference.QUEEN_INDEX)
		{
			tempSpawnUnitScript.quantityLabel.text = "x" + UnitTrainingManager.TakeUnitByIndex(soldierIndex - 1);
		}
		else
		{
			UnitTrainingManager.TakeUnitByIndex(soldierIndex - 1);
		}
		
		// Heroes show their skill UI while it is available and turn grey otherwise; normal units
		// turn grey when their slot reaches zero.
		if(soldierType == SoldierReference.KING_INDEX || soldierType == SoldierReference.QUEEN_INDEX) {
			if (HeroSkillAvailable(soldierType)) {
				tempSpawnUnitScript.DisplayHeroSkillUI(soldierType);
			} else {
				tempSpawnUnitScript.SetGrayScale();
			}
		} else if (UnitTrainingManager.GetNumUnitByIndex(soldierIndex - 1) <= 0) {
			tempSpawnUnitScript.SetGrayScale();
		}
	}
	
	public void BackToMain() {
		// The latch is set before CanBackToMain is checked, so if the first call is refused, later
		// calls do nothing.
		Director.Instance.shouldCheckForReload = false;
		if(!returnHomeClicked){
			returnHomeClicked = true;

			if(CanBackToMain()) {
				if(FightScreen.isReplay){
					fightScreen.GetBattleReplay().BattleEnd();
				}
				
				//Reset bootcamp level 6 unit
				if(ChapterManager.IsRunning){
					UnitTrainingManager.SetUnit(6, 0);
				}
				// Leaving is deferred to the next frame through DoBackToMain.
				StartCoroutine(DoBackToMain());
			}
		}
	}
	
	#region UI CLAN CHAT
  public void EventReturnHome() {
  	BackToMain();
  }
  #endregion
	
	/// <summary>
	/// Reached from the replay popup's play-again button, found by name.
	/// </summary>
	void EventPlayAgain() {
		StartCoroutine(DoPlayBack());
	}

	/// <summary>
	/// Fades out for 0.35 s, reloads the replay data from the newer replay fields or from the
	/// stored battle data's "bBuilding" and "bEvent" objects, and then reopens the fight screen,
	/// which runs a new Init.
	/// </summary>
	IEnumerator DoPlayBack(){
    	LoadingTransition.Instance.FadeOut(false);
		yield return new WaitForSeconds(0.35f);
		
		Director.Instance.shouldCheckForReload = false;
		if(FightScreen.isNewReplay){
			FightScreen.SetReplayData(FightScreen.replayBuildingData, FightScreen.replayEventData);
		} else {
        	FightScreen.SetReplayData(FightScreen.battleData.GetObject("bBuilding"), FightScreen.battleData.GetObject("bEvent"));
		}
		Director.Instance.SetScreen((int)Director.ScreenType.FIGHT);
	}
	
	/// <summary>
	/// Waits one frame, then calls the current FightScreen's BackToMain; the current screen must
	/// still be the fight screen then.
	/// </summary>
	IEnumerator DoBackToMain(){
		yield return null;

		(Director.Instance.CurrentScreen as FightScreen).BackToMain();
	}
}
