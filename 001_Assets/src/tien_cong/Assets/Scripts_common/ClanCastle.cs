/*
 * Runs the clan castle, a defensive building that holds troops donated by clan members in static
 * state and tracks the troop-request, join-request and clan-mail cooldowns. Donated units live in
 * the units list, and existUnits maps each type/level slot to a 1-based list position, so
 * DonateSoldier and AddSoldierToClanCastle can merge stacks while keeping occupiedCapacity in step
 * with clanCapacity. In a fight, SubInit starts GetSoldier polling, which hands each stack to the
 * DefendUnitManager once an enemy is in range. On the player's own village, ShowNextRequestTime
 * drives a pooled icon, progress bar and timer label every half second until the request cooldown
 * ends, and Save and LoadData move this state to and from JSON.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Boomlagoon.JSON;

public class ClanCastle : DefensiveBuilding {
	/// <summary>
	/// The value is stored XORed with UnitTrainingManager.random and XORed back on read, so a read
	/// returns what was written only while that random value stays the same. Compound updates such
	/// as += go through both the getter and the setter.
	/// </summary>
	public static int occupiedCapacity {
		get { return mOccupiedCapacity ^ UnitTrainingManager.random; }
		set { mOccupiedCapacity = value ^ UnitTrainingManager.random; }
	}
	/// <summary>
	/// Uses the same XOR storage as occupiedCapacity. SubInit and FireEventFinishBuilding set it
	/// from reference.capacity, and LoadData sets it from the "cap" field.
	/// </summary>
	public static int clanCapacity {
		get { return mClanCapacity ^ UnitTrainingManager.random; }
		set { mClanCapacity = value ^ UnitTrainingManager.random; }
	}
	/// <summary>
	/// Static, so every castle instance and screen share one troop list. An entry can stay here
	/// with quantity 0 after RemoveUnit until RefineDataAfterFight compacts the list.
	/// </summary>
	public static List<ClanUnitData> units = new List<ClanUnitData>();
	/// <summary>
	/// Slot index is unitType * maxUnitLevel + unitLevel. For example, type 2 at level 3 maps to
	/// 2*6+3 = 15. Slots stay distinct only while unitLevel is below maxUnitLevel, because type 2
	/// at level 6 would share slot 18 with type 3 at level 0.
	/// </summary>
	private static int maxUnit = 24, maxUnitLevel=6;
	/// <summary>
	/// Holds, for each slot, the 1-based position of that stack in units, with 0 meaning no stack.
	/// Its size is 24*6+1 = 145, which covers the highest slot, 23*6+5 = 143.
	/// </summary>
	private static int[] existUnits = new int[maxUnit * maxUnitLevel + 1];
	/// <summary>
	/// Parallel to existUnits. A 1 marks a slot whose stack GetSoldier has already released in this
	/// battle, so that stack is not released again. ResetStaticVars and ClearData zero it.
	/// </summary>
	private static int[] inBattleUnits = new int[maxUnit * maxUnitLevel + 1];
	private static int mOccupiedCapacity;
	private static int mClanCapacity;
	public static bool shouldUpdateClanCastleBuilt = false;
	/// <summary>
	/// Parallel to sentRequestClanIdList: the start time at index i belongs to the clan id at the
	/// same index, so both lists must always be added to and removed from together.
	/// </summary>
	public static List<DateTime?> requestJoinStartTimeList = new List<DateTime?>();
	public static List<string> sentRequestClanIdList = new List<string>();
	public static DateTime? requestTroopStartTime = null;
	public static DateTime? sendMailStartTime = null;
	public static DateTime? kickOutMemberTime = null;
	/// <summary>
	/// Troop-request and join-request cooldown, in seconds, because it is compared against
	/// TimeSpan.TotalSeconds.
	/// </summary>
	private static int totalCooldownTime = 1200;
	private static int sendMailTotalCooldownTime = 43200;
	/// <summary>
	/// Loop counter for GetSoldier, kept as a field.
	/// </summary>
	private int iVar;
	private DefendUnitManager defendUnitManager;


	//currently attacking unit type
	private int currentUnitType = -1;

	private HUDText clanName;
	private Transform clanFlag;
	private BuildingPrefab flagPrefab;
	protected Vector3 statusPos = new Vector3(0f, 0f, 18f);
	protected Vector3 trainingBarPos = new Vector3(-24.7f, -1.989998f, 29f);
	protected Vector3 trainingUnitIconPos = new Vector3(-40f, 0f, 30f);
	protected Vector3 trainingTimePos = new Vector3(5f, 0f, 38f);
	private UILabel nextMailTimeLabel;
	private int tempNextMailTimeCountDown;
	public HUDButton statusImage;
	public HUDImage trainingUnitIcon;
	public HUDSlider trainingProgress;
	public HUDText timeLabel;
	private int tempTimeLeft;
	private float maxUnitDistance;

	/// <summary>
	/// Spawns the "full" badge from the pool on first access. It is placed at the top tile and
	/// offset by statusPos under this.child. Later reads return the cached instance until
	/// RemoveStatusImage clears it.
	/// </summary>
	public HUDButton StatusImage {
		get {
			if (statusImage == null) {
				Transform statusImageObj = MyPoolManager.Spawn("StatusImage");
				statusImageObj.position = floor.TileToWorld(GetTopTile());
				statusImageObj.parent = this.child;
				statusImageObj.localPosition += this.statusPos;

				statusImage = statusImageObj.GetComponent<HUDButton>();
				statusImage.Init();
				statusImage.SetText(Localization.instance.Get("TextFull"));

				Transform tfLabel = statusImage.buttonMessage.transform.Find("Label");
				Transform tfBackground = statusImage.buttonMessage.transform.Find("Background");
				tfLabel.localScale = Global.isTablet ? new Vector3(0.22f, 0.22f, 0.22f) : new Vector3(0.25f, 0.25f, 0.25f);
				tfBackground.localScale = Global.isTablet ? new Vector3(0.2f, 0.2f, 0.2f) : new Vector3(0.24f, 0.24f, 0.24f);
				// Sizes the background to the label width plus 40, so the sprite grows with the
				// localized text.
				tfBackground.GetComponent<UISprite>().width = statusImage.buttonMessage.transform.Find("Label").GetComponent<UILabel>().width + 40;
			}
			
			return statusImage;
		}
	}

	/// <summary>
	/// Despawns the badge and nulls the field, so the next StatusImage access spawns a fresh one.
	/// </summary>
	public void RemoveStatusImage() {
		if (statusImage != null) {
			statusImage.RemoveButton();
			MyPoolManager.Despawn(statusImage.transform);
			statusImage = null;
		}
	}

	/// <summary>
	/// Lazily spawns the pooled cooldown bar at trainingBarPos. Callers that only want to test for
	/// the bar check the field first, because reading this property creates the bar.
	/// </summary>
	public HUDSlider TrainingProgress{
		get{
			if(trainingProgress == null) {
				Transform trainingProgressObj = MyPoolManager.Spawn("TrainingProgress");
				trainingProgressObj.position = floor.TileToWorld(GetTopTile());
				trainingProgressObj.parent = this.child;
				trainingProgressObj.localPosition += this.trainingBarPos;

				trainingProgress = trainingProgressObj.GetComponent<HUDSlider>();
				trainingProgress.Init(true);
			}
			
			return trainingProgress;
		}
	}

	public void RemoveTrainingProgress() {
		if(trainingProgress != null) {
			// Cancels any running LeanTween on the slider before the bar goes back to the pool.
			LeanTween.cancel(trainingProgress.slider.gameObject);
			trainingProgress.RemoveSlider();
			MyPoolManager.Despawn(trainingProgress.transform);

			trainingProgress = null;
		}
	}

	/// <summary>
	/// Lazily spawns the request icon at trainingUnitIconPos with a fixed 22x18 sprite. The icon
	/// starts as flag sprite 0, and ShowNextRequestTime and ShowClanInfo later switch it to the
	/// clan's symbol.
	/// </summary>
	public HUDImage TrainingUnitIcon{
		get{
			if(trainingUnitIcon == null) {
				Transform trainingUnitIconObj = MyPoolManager.Spawn("TrainingUnitIcon");
				trainingUnitIconObj.position = floor.TileToWorld(GetTopTile());
				trainingUnitIconObj.parent = this.child;
				trainingUnitIconObj.localPosition += this.trainingUnitIconPos;

				trainingUnitIcon = trainingUnitIconObj.GetComponent<HUDImage>();
				trainingUnitIcon.Init(true);
				trainingUnitIcon.sprite.width = 22;
				trainingUnitIcon.sprite.height = 18;
				trainingUnitIcon.ChangeSprite(UIClanContent.GetFlagSpriteName(0));
			}
			
			return trainingUnitIcon;
		}
	}

	public void RemoveTrainingUnitIcon() {
		if(trainingUnitIcon != null) {
			trainingUnitIcon.RemoveImage();
			MyPoolManager.Despawn(trainingUnitIcon.transform);

			trainingUnitIcon = null;
		}
	}

	/// <summary>
	/// Lazily spawns the countdown text at trainingTimePos. ShowNextRequestTime writes its text
	/// every tick.
	/// </summary>
	public HUDText TimeLabel {
		get {
			if(timeLabel == null) {
				Transform timeLabelObj = MyPoolManager.Spawn("BuildTimeLabel");
				timeLabelObj.position = floor.TileToWorld(GetTopTile());
				timeLabelObj.parent = this.child;
				timeLabelObj.localPosition += this.trainingTimePos;

				timeLabel = timeLabelObj.GetComponent<HUDText>();
				timeLabel.Init(0);
			}
			
			return timeLabel;
		}
	}

	public void RemoveTimeLabel() {
		if(timeLabel != null) {
			MyPoolManager.Despawn(timeLabel.transform);
			timeLabel = null;
		}
	}

	/// <summary>
	/// Unlike the other HUD elements, the clan name is placed at the building's center tile plus a
	/// fixed upward offset of 20.
	/// </summary>
	public HUDText ClanName {
		get {
			if(clanName == null) {
				Transform clanNameObj = MyPoolManager.Spawn("ClanName");
				clanNameObj.position = GetCenterTilePos();
				clanNameObj.parent = this.child;
				clanNameObj.localPosition += new Vector3(0f, 0f, 20f);

				clanName = clanNameObj.GetComponent<HUDText>();
				clanName.Init(0);
			}
			
			return clanName;
		}
	}
	
	public void RemoveClanName() {
		if(clanName != null) {
			MyPoolManager.Despawn(clanName.transform);
			clanName = null;
		}
	}

	/// <summary>
	/// rangeEnd is set before base.Awake, so anything the base class derives during Awake sees the
	/// castle's range of 12.
	/// </summary>
	public override void Awake() {
		spriteScale = new Vector3(1f, 1f, 1f);
		spriteOffset = new Vector3(0f, 0f, 50f);
		rangeEnd = 12;
		
		base.Awake();
	}
	
	public override void PrepareAfterInit() {
		rangeEnd = 12;
		// Derives the troop release distance from the range. For example, if GetTileHeight
		// returned 10, this would be 12 * (10 - 3.5) = 78.
		maxUnitDistance = rangeEnd * (floor.GetTileHeight() - 3.5f);
	}

	public override void AfterInitForDefensiveBuilding() {
		base.AfterInitForDefensiveBuilding();
		
		PrepareAfterInit();
		reference.groupType = 3;
	}
	
	/// <summary>
	/// A level 0 castle shows no range. Selecting shows the attack range, finishing a move hides
	/// it, and PLACED leaves it unchanged.
	/// </summary>
	public override void ShowRange(TileObject.State newState) {
		if(level == 0)
			return;
		switch(newState) {
		case TileObject.State.PLACED:
			break;
		case TileObject.State.SELECTING:
			ShowAttackRange();
			break;
		case TileObject.State.FINISH_MOVING:
			HideAttackRange();
			break;
		}
	}
	
	/// <summary>
	/// Resets all shared troop state between sessions by allocating fresh slot arrays and zeroing
	/// occupiedCapacity. Errors while clearing the request lists or stopping the mail timer are
	/// logged and not rethrown.
	/// </summary>
	public static void ResetStaticVars() {
		units.Clear();
		existUnits = new int[maxUnit * maxUnitLevel + 1];
		inBattleUnits = new int[maxUnit * maxUnitLevel + 1];
		occupiedCapacity = 0;

		try {
			if(sentRequestClanIdList != null) {
				requestJoinStartTimeList.Clear();
				sentRequestClanIdList.Clear();
			}

			requestTroopStartTime = null;
			// The mail countdown is stopped only when a start time exists and a castle instance is
			// registered, because StopUpdateNextMailTime is an instance method.
			if(sendMailStartTime != null && ObjectManager.Instance != null && ObjectManager.Instance.clanCastle != null) {
				ObjectManager.Instance.clanCastle.StopUpdateNextMailTime();
				sendMailStartTime = null;
			}
		}
		catch (ArgumentNullException ex) {
			Debug.LogError("ArgumentNullException " + ex.ToString());
		}
		catch (Exception ex) {
			Debug.LogError("Second ArgumentNullException " + ex.ToString());
		}
	}

	public override void SubInit(JSONArray dataArr) {			
		// A castle that is not yet built (level 0) cannot be moved.
		canMove = level == 0 ? false : true;
		// Defensive troop release runs only in a live fight, not in a replay, and only when the
		// castle holds donated units. GetSoldier then polls every 0.3 seconds.
		if(Director.Instance.IsFightScreen() && units.Count > 0 && !FightScreen.isReplay) {
			soldierManager = Director.Instance.CurrentScreen.GetSoldierManager();
			defendUnitManager = Director.Instance.CurrentScreen.GetDefendUnitManager();
			InvokeRepeating("GetSoldier", 0, 0.3f);
		}
		clanCapacity = reference.capacity;
		Director.Instance.CurrentScreen.RegisterClanCastle(this);

		maxUnitDistance = rangeEnd * (floor.GetTileHeight() - 3.5f);

		// When viewing an opponent or another village whose clan id is set, the clan name and flag
		// come from that screen's clan data, not from the player's account.
		if(((Director.Instance.currentScreen as FightScreen) != null) && FightScreen.opponentClanId != string.Empty) {
			ClanName.Show();
			ClanName.SetText(Utils.ChatUnescape(FightScreen.opponentClanName));
			ChangeTribeFlag(FightScreen.opponentClanSymbol);
		} else if (((Director.Instance.currentScreen as ViewOtherScreen) != null) && ViewOtherScreen.clanId != string.Empty) {
			ClanName.Show();
			ClanName.SetText(Utils.ChatUnescape(ViewOtherScreen.clanName));
			ChangeTribeFlag(ViewOtherScreen.clanSymbol);
		}

		// shouldUpdateClanCastleBuilt asks for a server notification on the game screen once the
		// castle has a level above 0.
		if(Director.Instance.IsGameScreen() && shouldUpdateClanCastleBuilt && reference.level > 0) {
			SFSConnector.Self.BuildClanCastle();
		}

		if(!Global.isViewingOther) {
			// On the player's own village, an empty stored request message is replaced by the
			// localized default text. Any other stored message is run through
			// ClanMessage.ParseMessage.
			if(string.IsNullOrEmpty(UIPopupRequestTroop.lastRequestMessage)) {
				UIPopupRequestTroop.lastRequestMessage = Localization.instance.Get("DefaultText_Help");
			} else {
				UIPopupRequestTroop.lastRequestMessage = ClanMessage.ParseMessage(UIPopupRequestTroop.lastRequestMessage);
			}
		}

		if (!Global.isViewingOther) {
			AccountManager.currentClanCastleLevel = level;
		}
	}

	/// <summary>
	/// Stops troop polling when the component is disabled, so GetSoldier does not run on an
	/// inactive castle.
	/// </summary>
	void OnDisable() {
		CancelInvoke("GetSoldier");
	}

	/// <summary>
	/// Stops polling, frees pooled HUD elements and the flag, and restores the static slot sizes
	/// and cooldown to their initial values. StopShowNextRequestTime(true) removes the countdown
	/// HUD without rebuilding buttons on a castle that is going away.
	/// </summary>
	public override void Destroy() {
		CancelInvoke("GetSoldier");
		RemoveClanName();

		maxUnit = 24;
		maxUnitLevel = 6;
		iVar = 0;
		currentUnitType = -1;
		defendUnitManager = null;
		clanName = null;
		clanFlag = null;
		if(flagPrefab != null) {
			flagPrefab.UnLoad();
			flagPrefab = null;
		}
		totalCooldownTime = 1200;

		if(statusImage != null) {
			RemoveStatusImage();
		}

		StopShowNextRequestTime(true);

		base.Destroy();
	}

	/// <summary>
	/// Full means an exact match, so an occupied value above clanCapacity does not count as full.
	/// </summary>
	public static bool IsFull() {
		return (occupiedCapacity == clanCapacity) ? true : false;
	}

	public override void FireEventFinishBuilding() {
		// Refreshes capacity from the new level's reference data.
		clanCapacity = reference.capacity;

		if(!Global.isViewingOther) {
			// On the player's own village, the castle level is passed to
			// UnitTrainingManager.SetUnitLevel with type 13.
			UnitTrainingManager.SetUnitLevel(13, reference.level);
		}

		if(reference.level >= 1) {
			ShowNextRequestTime();
		}
	}

	/// <summary>
	/// Reaching level 1 is the first build: both cooldowns are cleared and the server is notified.
	/// For any built level, the labels are repositioned, and the action buttons are rebuilt if the
	/// castle is selected and valid.
	/// </summary>
	public override void FinishBuildingCallback() {
		if(reference.level >= 1) {
			if(reference.level == 1) {
				requestTroopStartTime = null;
				sendMailStartTime = null;
				
				SFSConnector.Self.BuildClanCastle();
			}
			
			if(!IsInConstruction) {
				ChangeNamePos();
			}
			
			if(IsSelected() && !Global.openingPopup && isValidPosition) {
				SetButtonsInfo();
				
				UIManager.Instance.ShowButtonsInfo(this);
			}
		}
		
		UIAchievements.UpdateTrophyBuildingAchievement(8, reference.level);
		
		UIClanChat.Instance.ShowClanInfoOnChat();

		if (!Global.isViewingOther) {
			AccountManager.currentClanCastleLevel = level;
		}
	}

	/// <summary>
	/// With flagIndex &gt;= 0, that flag is used. Otherwise the symbol comes from AccountManager on
	/// the player's own village, or from Clan.current elsewhere, and nothing changes if there is no
	/// current clan. The countdown and name position are then refreshed.
	/// </summary>
	public void ShowClanInfo(int flagIndex = -1, bool mustChangeFlag = false) {
		ClanName.Show();
		ClanName.SetText(AccountManager.clanName);
		if(flagIndex >= 0) {
			if(Global.isOnGameScreen && !Global.isViewingOther && IsShowingRequestProgress()) {
				TrainingUnitIcon.ChangeSprite(UIClanContent.GetFlagSpriteName(flagIndex));
			}

			ChangeTribeFlag(flagIndex, mustChangeFlag);
		} else if (Clan.current != null) {
			if(Global.isOnGameScreen && !Global.isViewingOther) {
				if(IsShowingRequestProgress()) {
					TrainingUnitIcon.ChangeSprite(UIClanContent.GetFlagSpriteName(AccountManager.clanSymbol));
				}

				ChangeTribeFlag(AccountManager.clanSymbol, mustChangeFlag);
			} else {
				ChangeTribeFlag(Clan.current.symbol, mustChangeFlag);
			}
		}
		
		ShowNextRequestTime();
		if(!IsInConstruction) {
			ChangeNamePos();
		}

		if(Global.isOnGameScreen && UIClanChat.Instance != null) {
			UIClanChat.Instance.ShowClanInfoOnChat();
		}

		// In edit mode, the clan info is hidden again unless the castle has been placed in edit
		// mode.
		if(Global.isEditMode && !IsPlacedInEdit()) {
			HideClanInfo(true);
		}
	}

	/// <summary>
	/// Clamps the index to the last flag and sets the flag level to flagIndex+1, with a floor of 1.
	/// For example, -1 and 0 both give level 1, and 4 gives level 5. An existing flag is changed
	/// only when mustChangeFlag is true.
	/// </summary>
	public void ChangeTribeFlag(int flagIndex, bool mustChangeFlag = false) {
		if(flagIndex > UIClanContent.flagIndex.Length - 1) {
			flagIndex = UIClanContent.flagIndex.Length - 1;
		}
		
		// Unity's overloaded equality makes a flag destroyed in HideClanInfo compare equal to
		// null, so this branch spawns a new one.
		if (clanFlag == null) {
			clanFlag = MyPoolManager.Spawn("TribeFlagLanrerix");
			clanFlag.parent = this.transform;
			flagPrefab = clanFlag.GetComponent<BuildingPrefab>();
			flagPrefab.Init(clanFlag.name);
			flagPrefab.ResetZdepth();
			flagPrefab.SetLevel(flagIndex+1 > 0 ? flagIndex+1 : 1, false, TileObject.Type.NULL, true, false);
			clanFlag.localPosition = new Vector3(-4f, 54.35f, 76f);
		} else if(mustChangeFlag) {
			flagPrefab.SetLevel(flagIndex+1 > 0 ? flagIndex+1 : 1, false, TileObject.Type.NULL, false, false);
		}
	}
	
	/// <summary>
	/// Moves the countdown and status HUD out of view without despawning it, so ExitEditMode can
	/// bring the same instances back.
	/// </summary>
	public override void EnterEditMode() {
		if(statusImage != null) {
			statusImage.MoveOutOfView();
		}

		if(trainingProgress != null) {
			trainingProgress.MoveOutOfView();
		}

		if(timeLabel != null) {
			timeLabel.MoveOutOfView();
		}

		if(trainingUnitIcon != null) {
			trainingUnitIcon.MoveOutOfView();
		}

		base.EnterEditMode();
	}

	public override void ExitEditMode() {
		if(statusImage != null) {
			statusImage.MoveBackToView();
		}

		if(trainingProgress != null) {
			trainingProgress.MoveBackToView();
		}

		if(timeLabel != null) {
			timeLabel.MoveBackToView();
		}

		if(trainingUnitIcon != null) {
			trainingUnitIcon.MoveBackToView();
		}

		base.ExitEditMode();
	}

	public override void HideEditMode(bool hideAll = false) {
		// The clan info is left visible while a screenshot is being taken.
		if(!Global.isTakingScreenhot) {
			HideClanInfo(true);
		}
		base.HideEditMode(hideAll);
	}
	
	public override void ShowEditMode(bool showAll = false) {
		base.ShowEditMode(showAll);
		
		try {
			// Clan info is shown again only for players in a clan. Any exception is logged so edit
			// mode still opens.
			if(AccountManager.IsInClan()) {
				ShowClanInfo();
			}
		}
		catch (ArgumentNullException ex) {
			Debug.LogError("ArgumentNullException " + ex.ToString());
		}
		catch (Exception ex) {
			Debug.LogError("Second ArgumentNullException " + ex.ToString());
		}
	}
	
	/// <summary>
	/// When the troop request is available on the player's own village, the countdown HUD is
	/// stopped. Otherwise, if the selected object is a clan castle and the call does not come from
	/// edit mode, its buttons are rebuilt and shown again.
	/// </summary>
	public void HideClanInfo(bool fromEditMode = false) {
		ClanName.Hide();

		if(Global.isOnGameScreen && !Global.isViewingOther && CanSendRequestTroop()) {
			StopShowNextRequestTime(false);
		} else if(UIObjectInfo.Instance.currentObj != null && UIObjectInfo.Instance.currentObj.type == TileObject.Type.CLAN_CASTLE && isValidPosition && !fromEditMode) {
			ObjectManager.Instance.clanCastle.SetButtonsInfo();
			UIManager.Instance.ShowButtonsInfo(UIObjectInfo.Instance.currentObj);
		}

		if(clanFlag != null) {
			DestroyImmediate(clanFlag.gameObject);
		}
	}
	
	public override void SetButtonsInfoEditMode() {
		uiObjectInfo.Clear();
		
		if(level != 0) {
			uiObjectInfo.Add(UIObjectInfo.ButtonType.REMOVE_IN_EDIT_MODE);
		}
	}
	
	/// <summary>
	/// The troop button depends on state in this order: CASTLE_FULL when full, REQUEST_TROOPS when
	/// the cooldown has ended, and REQUEST_NOW while it is running. Only leaders and co-leaders get
	/// SEND_MAIL. A level 0 castle offers only INFO and UPGRADE_GOLD.
	/// </summary>
	public override void SetButtonsInfo() {
		if(!Global.isViewingOther) {
			if (level == 0) {
				uiObjectInfo.Clear();
				uiObjectInfo.Add(UIObjectInfo.ButtonType.INFO);
				uiObjectInfo.Add(UIObjectInfo.ButtonType.UPGRADE_GOLD);
			} else {
				base.SetButtonsInfo();
				
				if(level < reference.maxLevel) {
					if(isUpgrading && startBuildTime != null) {
						uiObjectInfo.Add(UIObjectInfo.ButtonType.CANCEL);
						uiObjectInfo.Add(UIObjectInfo.ButtonType.FINISH_NOW);
					} else {
						uiObjectInfo.Add(UIObjectInfo.ButtonType.UPGRADE_GOLD);
					}
				}
				
				if(AccountManager.clanId != string.Empty) {
					if(IsFull()) {
						uiObjectInfo.Add(UIObjectInfo.ButtonType.CASTLE_FULL);
					} else if (CanSendRequestTroop()) {
						uiObjectInfo.Add(UIObjectInfo.ButtonType.REQUEST_TROOPS);
					} else {
						uiObjectInfo.Add(UIObjectInfo.ButtonType.REQUEST_NOW);
					}
				}
				
				if(AccountManager.IsClanLeader() || AccountManager.IsClanCoLeader()) {
					uiObjectInfo.Add(UIObjectInfo.ButtonType.SEND_MAIL);
				}
				
				uiObjectInfo.Add(UIObjectInfo.ButtonType.CLAN);
			}
		} else {
			// When viewing another village, a built castle shows the base buttons, plus CLAN when
			// that village has a clan.
			if(level != 0) {
				base.SetButtonsInfo();

				if(ViewOtherScreen.clanId != string.Empty) {
					uiObjectInfo.Add(UIObjectInfo.ButtonType.CLAN);
				}
			}
		}
	}

	public override void ChangeSpecialData() {
		// At level 1 the castle becomes movable and is selected right away.
		if(level == 1) {
			canMove = true;
			SetState(TileObject.State.SELECTING);
		}
	}

	/// <summary>
	/// Same troop, mail and clan buttons as SetButtonsInfo, but INFO, CANCEL and FINISH_NOW replace
	/// the base and upgrade buttons while construction runs.
	/// </summary>
	public override void SetButtonsInfoWhenUpgrade() {
		if(!Global.isViewingOther) {
			uiObjectInfo.Clear();
			uiObjectInfo.Add(UIObjectInfo.ButtonType.INFO);
			uiObjectInfo.Add(UIObjectInfo.ButtonType.CANCEL);
			uiObjectInfo.Add(UIObjectInfo.ButtonType.FINISH_NOW);

			if(AccountManager.clanId != string.Empty) {
				if(IsFull()) {
					uiObjectInfo.Add(UIObjectInfo.ButtonType.CASTLE_FULL);
				} else if (CanSendRequestTroop()) {
					uiObjectInfo.Add(UIObjectInfo.ButtonType.REQUEST_TROOPS);
				} else {
					uiObjectInfo.Add(UIObjectInfo.ButtonType.REQUEST_NOW);
				}
			}
			
			if(AccountManager.IsClanLeader() || AccountManager.IsClanCoLeader()) {
				uiObjectInfo.Add(UIObjectInfo.ButtonType.SEND_MAIL);
			}
			
			uiObjectInfo.Add(UIObjectInfo.ButtonType.CLAN);
		} else {			
			if(level != 0) {
				base.SetButtonsInfo();

				if(ViewOtherScreen.clanId != string.Empty) {
					uiObjectInfo.Add(UIObjectInfo.ButtonType.CLAN);
				}
			}
		}
	}
	
	public override void SetInfoBarType() {
		infoBarTypes.Add(UIPopupInfo.BarType.CLAN_TROOP_CAP);
		infoBarTypes.Add(UIPopupInfo.BarType.HIT_POINT);
	}
	
	/// <summary>
	/// Free space is the capacity from the reference data minus occupied space. For example,
	/// capacity 20 with 15 occupied gives 5. An unbuilt castle reports 0.
	/// </summary>
	public override int FreeCapacity() {
		if(level == 0) {
			return 0;
		}
		
		return reference.capacity - occupiedCapacity;
	}

	/// <summary>
	/// Adds a stack or merges into an existing one, and tells UnitTrainingManager either the new
	/// stack or the merged total with its list index. Occupied space grows by housing space times
	/// quantity; for example, space 5 and quantity 2 adds 10.
	/// </summary>
	public static void DonateSoldier(int unitType, int unitLevel, int quantity) {
		if(existUnits[(unitType * maxUnitLevel) + unitLevel] == 0) {
			units.Add(new ClanUnitData(unitType, unitLevel, quantity));
			UnitTrainingManager.AddCastleUnit(unitType, unitLevel, quantity);
			// The stored position is 1-based, so that 0 can mean an empty slot.
			existUnits[(unitType * maxUnitLevel) + unitLevel] = units.Count;
		}
		else {
			units[existUnits[(unitType * maxUnitLevel) + unitLevel] - 1].quantity += quantity;

			UnitTrainingManager.AddCastleUnit(unitType, unitLevel, units[existUnits[(unitType * maxUnitLevel) + unitLevel] - 1].quantity, existUnits[(unitType * maxUnitLevel) + unitLevel] - 1);
		}
		occupiedCapacity += SoldierReference.GetUnitHouseSpace(unitType) * quantity;
		// When this donation fills the castle, the info panel buttons switch to CASTLE_FULL if the
		// castle is the shown object, and the request countdown HUD is removed.
		if(IsFull()) {
			if(UIObjectInfo.Instance && UIObjectInfo.Instance.currentObj == ObjectManager.Instance.clanCastle) {
				ObjectManager.Instance.clanCastle.ChangeButtonsInfo();
				if(!Global.openingPopup && ObjectManager.Instance.currentObject != null && ObjectManager.Instance.currentObject.uId == ObjectManager.Instance.clanCastle.uId && ObjectManager.Instance.clanCastle.isValidPosition) {
					UIManager.Instance.ShowButtonsInfo(UIObjectInfo.Instance.currentObj);
				}
			}

			if (UIObjectInfo.Instance && ObjectManager.Instance.clanCastle != null) {
				ObjectManager.Instance.clanCastle.StopShowNextRequestTime();
			}
		}
	}

	/// <summary>
	/// Merges the same way as DonateSoldier but does not notify UnitTrainingManager or update the
	/// UI. LoadData uses it for defending units.
	/// </summary>
	private static void AddSoldierToClanCastle(int unitType, int unitLevel, int quantity) {
		if(existUnits[(unitType * maxUnitLevel) + unitLevel] == 0) {
			units.Add(new ClanUnitData(unitType, unitLevel, quantity));
			existUnits[(unitType * maxUnitLevel) + unitLevel] = units.Count;
		}
		else {
			units[existUnits[(unitType * maxUnitLevel) + unitLevel] - 1].quantity += quantity;
		}
		occupiedCapacity += SoldierReference.GetUnitHouseSpace(unitType) * quantity;
	}
	
	/// <summary>
	/// Removes one unit from the first matching stack with quantity above zero. A stack that
	/// reaches zero stays in units but loses its slot, so DonateSoldier would start a new stack for
	/// that type and level.
	/// </summary>
	public static void RemoveUnit(int unitType, int unitLevel)
	{
		if(!SoldierReference.IsSoldier(unitType)) {
			return;
		}
		
		for(int i = 0; i < units.Count; i++)
		{
			if(units[i].unitType == unitType && units[i].unitLevel == unitLevel && units[i].quantity > 0)
			{
				units[i].quantity--;
				if(units[i].quantity == 0)
					existUnits[(unitType * maxUnitLevel) + unitLevel] = 0;
				break;
			}
		}
		
		// Occupied space drops by one unit's housing space.
		occupiedCapacity -= SoldierReference.GetUnitHouseSpace(unitType);
	}
	
	public static int NumCurrentUnit()
	{
		int numCurrentUnit = 0;
		
		for(int i = 0; i < units.Count; i++)
		{
			numCurrentUnit += units[i].quantity;
		}
		
		return numCurrentUnit;
	}
	
	/// <summary>
	/// Drops empty stacks and rebuilds the slot map, because removals shift list positions. For
	/// example, [A(3), B(0), C(2)] becomes [A, C], and C's slot changes from 3 to 2.
	/// </summary>
	public static void RefineDataAfterFight() {
		for(int i = 0; i < units.Count; i++)
		{
			if(units[i].quantity == 0)
			{
				units.RemoveAt(i);
				// Steps back so the element that shifted into position i is checked too.
				i--;
			}
		}
		
		Array.Clear(existUnits, 0, existUnits.Length);
		for(int i = 0; i < units.Count; i++)
		{
			existUnits[(units[i].unitType * maxUnitLevel) + units[i].unitLevel] = i + 1;
		}
		
		UnitTrainingManager.RefineDataAfterFight();
	}
	
	/// <summary>
	/// Each tick scans slots in index order. Unreleased stacks of currentUnitType are released
	/// against the current target without a new search, and the scan continues. For any other type,
	/// it searches within rangeEnd for a target the unit can attack and releases that stack only
	/// when a target is found. The tick then stops.
	/// </summary>
	public void GetSoldier() {
		// Polling ends for good when the castle is dead or empty.
		if(isKill || units.Count == 0) {
			CancelInvoke("GetSoldier");
			return;
		}
		
		// While the attacking side reports no units left, the tick does nothing but keeps polling.
		if(soldierManager.IsOutOfUnit()) {
			return;
		}
		
		for(iVar = 0; iVar < existUnits.Length; iVar++) {
			// A slot is eligible only if it maps to a position still inside units and has not been
			// released yet.
			if(existUnits[iVar] > 0 && existUnits[iVar] - 1<units.Count && inBattleUnits[iVar] == 0 ) {
				if(units[existUnits[iVar] - 1].unitType == currentUnitType) {
					inBattleUnits[iVar] = 1;
					defendUnitManager.AddBatchUnit(GetBuilderPos(),units[existUnits[iVar] - 1].unitType, units[existUnits[iVar] - 1].unitLevel, units[existUnits[iVar] - 1].quantity, targetSoldier);
				} else {
					
					targetSoldier = soldierManager.SearchSoldier(buildingPos, 0, rangeEnd, SoldierReference.GetUnitTargetType(units[existUnits[iVar] - 1].unitType), IsShootingUnit(units[existUnits[iVar] - 1].unitType));
					if(defendUnitManager != null && targetSoldier != null) {
						inBattleUnits[iVar] = 1;
						currentUnitType = units[existUnits[iVar] - 1].unitType;
						defendUnitManager.AddBatchUnit(GetBuilderPos(),units[existUnits[iVar] - 1].unitType, units[existUnits[iVar] - 1].unitLevel, units[existUnits[iVar] - 1].quantity, targetSoldier);
						break;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// The result decides the shooting flag passed to SearchSoldier in GetSoldier.
	/// </summary>
	bool IsShootingUnit(int unitType) {
		return unitType == 6 || unitType == 1 || unitType == 15;
	}
	
	public static void MapTemporaryUnit() {
		RefineDataAfterFight();
	}
	
	/// <summary>
	/// Unlike ResetStaticVars, this clears the existing arrays in place and leaves the request
	/// lists and timers unchanged.
	/// </summary>
	public static void ClearData() {
		units.Clear();
		
		Array.Clear(existUnits, 0, existUnits.Length);
		Array.Clear(inBattleUnits, 0, inBattleUnits.Length);

		occupiedCapacity = 0;
	}

	/// <summary>
	/// Rebuilds occupiedCapacity from the stacks' housing space while writing them. Absent timers
	/// are written as 0, and times use the "yyyy/MM/dd HH:mm:ss" format. The request message is
	/// written only when it differs from the localized default.
	/// </summary>
	public static JSONObject Save() {
		JSONObject po = new JSONObject();
		po.Add("cap", clanCapacity);
		occupiedCapacity = 0;
		JSONArray arr = new JSONArray();
		for(int i = 0; i < units.Count; i++) {
			arr.Add(units[i].Save());
			occupiedCapacity += units[i].GetTotalHousingSpace();
		}
		po.Add("occupied", occupiedCapacity);
		po.Add("units", arr);
		
		JSONArray arrTime = new JSONArray();
		for(int i = 0; i < requestJoinStartTimeList.Count; i++) {
			arrTime.Add(requestJoinStartTimeList[i].Value.ToString("yyyy/MM/dd HH:mm:ss"));
		}

		if(arrTime.Length > 0) {
			po.Add("requestJoinTime", arrTime);			
		}

		if(requestTroopStartTime != null) {
			po.Add("requestTroopTime", requestTroopStartTime.Value.ToString("yyyy/MM/dd HH:mm:ss"));
		} else {
			po.Add("requestTroopTime", 0);
		}
		
		if(sendMailStartTime != null) {
			po.Add("sendMailTime", sendMailStartTime.Value.ToString("yyyy/MM/dd HH:mm:ss"));
		} else {
			po.Add("sendMailTime", 0);
		}

		JSONArray arrRequestClanId = new JSONArray();
		for(int i = 0; i < sentRequestClanIdList.Count; i++) {
			arrRequestClanId.Add(sentRequestClanIdList[i]);
		}

		if(arrRequestClanId.Length > 0) {
			po.Add("requestClanList", arrRequestClanId);			
		}

		if(UIPopupRequestTroop.lastRequestMessage != Localization.instance.Get("DefaultText_Help")) {
			po.Add("lastRequestMessage", Utils.ChatUnescape(ClanMessage.PreCreate(UIPopupRequestTroop.lastRequestMessage, true)));
		}

		if(AccountManager.lastKickMemberTime != null) {
			po.Add("lastKickMemberTime", AccountManager.lastKickMemberTime.Value.ToString("yyyy/MM/dd HH:mm:ss"));
		} else {
			po.Add("lastKickMemberTime", 0);
		}
		return po;
	}
	
	/// <summary>
	/// Replaces both request lists before reading. isDefendUnits picks AddSoldierToClanCastle,
	/// which updates no UI, over DonateSoldier. Times are parsed with Utils.ConvertStringToTime,
	/// and a timer key that is null or empty leaves its current value unchanged.
	/// </summary>
	public static void LoadData(JSONObject po, bool isDefendUnits = false) {
		sentRequestClanIdList = new List<string>();
		requestJoinStartTimeList = new List<DateTime?>();

		JSONArray arr = po.GetArray("units");
		occupiedCapacity = 0;
		for(int i = 0; i < arr.Length; ++i) {
			JSONObject obj = arr[i].Obj;

			if(isDefendUnits) {
				AddSoldierToClanCastle(obj.GetInt("type"), obj.GetInt("level"), obj.GetInt("num"));
			} else {
				DonateSoldier(obj.GetInt("type"), obj.GetInt("level"), obj.GetInt("num"));
			}
		}
		clanCapacity = po.GetInt("cap");

		if(po.GetArray("requestJoinTime") != null && po.GetArray("requestJoinTime").Length > 0) {
			JSONArray arrTime = po.GetArray("requestJoinTime");
			for(int i = 0; i < arrTime.Length; i++) {
				requestJoinStartTimeList.Add(Utils.ConvertStringToTime(arrTime[i].Str).Value);
			}
		}

		if(po.GetString("requestTroopTime") != null && po.GetString("requestTroopTime") != string.Empty) {
			requestTroopStartTime = Utils.ConvertStringToTime(po.GetString("requestTroopTime"));
		}

		if(po.GetString("sendMailTime") != null && po.GetString("sendMailTime") != string.Empty) {
			sendMailStartTime = Utils.ConvertStringToTime(po.GetString("sendMailTime"));
		}

		if(po.GetString("lastKickMemberTime") != null && po.GetString("lastKickMemberTime") != string.Empty) {
			AccountManager.lastKickMemberTime = Utils.ConvertStringToTime(po.GetString("lastKickMemberTime"));
		}

		if(po.GetArray("requestClanList") != null && po.GetArray("requestClanList").Length > 0) {
			JSONArray arrRequestClanId = po.GetArray("requestClanList");
			for(int i = 0; i < arrRequestClanId.Length; i++) {
				sentRequestClanIdList.Add(arrRequestClanId[i].Str);
			}
		}
		
		UIPopupRequestTroop.lastRequestMessage = po.GetString("lastRequestMessage");
	}

	/// <summary>
	/// Does not store units itself. For each saved stack, it asks the current screen to donate only
	/// the units still missing, one call per unit.
	/// </summary>
	public static void LoadDonateUnitData(JSONObject po) {
		JSONArray arr = po.GetArray("units");
		occupiedCapacity = 0;
		for(int i = 0; i < arr.Length; ++i) {
			JSONObject obj = JSONObject.Parse(arr[i].ToString());
			
			int unitType = obj.GetInt("type");			
			int unitLevel = obj.GetInt("level");			
			int numDonate = GetNumUnitToDonate(unitType, unitLevel, obj.GetInt("num"));
			for(int quantity = 0; quantity < numDonate; quantity++)
			{
				Debug.Log("LoadDonateUnitData type " + unitType + " level " + unitLevel);
				Director.Instance.CurrentScreen.GetDonateUnit(unitType, unitLevel);
			}
		}
		clanCapacity = po.GetInt("cap");
	}

	/// <summary>
	/// Returns how many units of this type and level are still missing. For example, 5 saved with 3
	/// present gives 2, and 5 saved with 7 present gives 0. With no matching stack, all numb units
	/// are missing.
	/// </summary>
	private static int GetNumUnitToDonate(int type, int level, int numb)
	{
		if(units.Count > 0)
		{
			int num = 0;
			for(int i = 0; i < units.Count; i++){
				if(units[i].unitType == type && units[i].unitLevel == level){
					num = numb - units[i].quantity;
					return num > 0 ? num : 0;
				}
			}

			return numb;
		}
		return numb;
	}

	/// <summary>
	/// A clan with no recorded request can be asked. Otherwise, once the cooldown has elapsed, its
	/// id and time are removed from both lists so it can be asked again.
	/// </summary>
	public static bool CanSendRequestJoiningClan(string clanId) {
		int index = sentRequestClanIdList.IndexOf(clanId);
		if(requestJoinStartTimeList.Count == 0 || index < 0) {
			return true;
		}
	  	
		DateTime timeTemp = SFSConnector.GetCurrentServerTime();
		// The +1 ends the wait one second early. A request sent 1199 seconds ago gives 1200, which
		// already meets the 1200-second cooldown.
		int totalTime = (int)timeTemp.Subtract(requestJoinStartTimeList[index].Value).TotalSeconds + 1;

		if(totalTime >= totalCooldownTime) {
			sentRequestClanIdList.RemoveAt(index);
			requestJoinStartTimeList.RemoveAt(index);

			return true;
		} else {
			return false;
		}
	}

	/// <summary>
	/// Drops the clan's pending request from both lists and saves right away. Unknown ids change
	/// nothing.
	/// </summary>
	public static void JoinClanSuccessed(string clanId) {
		int index = sentRequestClanIdList.IndexOf(clanId);
		if(index >= 0) {
			sentRequestClanIdList.RemoveAt(index);
			requestJoinStartTimeList.RemoveAt(index);

			Manager.gameData.Save(true);
		}
	}

	/// <summary>
	/// Clears the start time once the cooldown has elapsed, so later calls return true without
	/// reading the clock.
	/// </summary>
	public static bool CanSendRequestTroop() {
		if(requestTroopStartTime == null) {
			return true;
		}
		
		DateTime timeTemp = SFSConnector.GetCurrentServerTime();
		int totalTime = (int)timeTemp.Subtract(requestTroopStartTime.Value).TotalSeconds + 1;

		if(totalTime >= totalCooldownTime) {
			requestTroopStartTime = null;
			
			return true;
		} else {
			return false;
		}
	}

	/// <summary>
	/// Starts the troop-request cooldown from the given time and starts the countdown HUD.
	/// </summary>
	public void SetNextRequestTime(DateTime time) {
		requestTroopStartTime = time;
		ShowNextRequestTime();
		
		if(!IsInConstruction) {
			ChangeNamePos();
		}
	}
	
	/// <summary>
	/// True while the troop-request cooldown still has time left and the castle is not under
	/// construction. ChangeNamePos uses this to decide whether to lift the labels.
	/// </summary>
	private bool IsShowingRequestProgress() {
		return (GetRemainTimeToNextRequest() > 0) && !IsInConstruction;
	}

	public override void OnSelectBuilding() {
		if(!IsInConstruction && !Global.isEditMode && !Global.isViewingOther) {
			ChangeNamePos();
		}
	}

	/// <summary>
	/// Puts the level and name labels at the building's name anchor, lifted by
	/// offsetWhenHaveProgressBar while the countdown shows outside edit mode. Their Y is set to the
	/// HUD depth.
	/// </summary>
	private void ChangeNamePos() {
		if (levelLabel != null) {
			levelLabel.thisTransform.position = buildingPrefab.transform.position + buildingPrefab.namePosition;
			levelLabel.thisTransform.localPosition += IsShowingRequestProgress() && !Global.isEditMode ? levelPos + offsetWhenHaveProgressBar : levelPos;
			Utils.SetPositionY(levelLabel.thisTransform, ZDepthMap.Get(ZDepthMap.Type.HUD_UI));
		}

		if (nameLabel != null) {
			nameLabel.thisTransform.position = buildingPrefab.transform.position + buildingPrefab.namePosition;
			nameLabel.thisTransform.localPosition += IsShowingRequestProgress() && !Global.isEditMode ? namePos + offsetWhenHaveProgressBar : namePos;
			Utils.SetPositionY(nameLabel.thisTransform, ZDepthMap.Get(ZDepthMap.Type.HUD_UI));
		}
	}

	/// <summary>
	/// The first upgrade on the player's own village saves changes right away. The countdown HUD is
	/// removed while the upgrade runs.
	/// </summary>
	public override void UpgradeBuildingCallback() {
		if(level == 1 && Global.isOnGameScreen && !Global.isViewingOther) {
			Manager.gameData.SaveChangesOnly(true);
		}
		StopShowNextRequestTime();
	}
	
	/// <summary>
	/// On the player's own village, finishing an upgrade saves changes and requests a full save.
	/// </summary>
	public override void FinalFinishUpgradeBuilding() {
		if(Global.isOnGameScreen && !Global.isViewingOther) {
			Manager.gameData.SaveChangesOnly(true);
			ObjectManager.forceSaveFull = true;
		}
	}
	
	public override void CancelUpgradeCallback(bool isRemoved = false) {
		ShowNextRequestTime();
	}

	/// <summary>
	/// Schedules itself with InvokeRepeating every 0.5 seconds and checks its conditions again on
	/// each tick. Once the cooldown ends, the castle is full, construction starts, or the screen
	/// changes, it calls StopShowNextRequestTime, which cancels the repeat.
	/// </summary>
	private void ShowNextRequestTime() {
		if(Global.isOnGameScreen && !Global.isViewingOther && !CanSendRequestTroop() && !IsInConstruction && !IsFull()) {
			if(!IsInvoking("ShowNextRequestTime")) {
				InvokeRepeating("ShowNextRequestTime", 0, 0.5f);
			}
			
			if(AccountManager.IsInClan()) {
				
				// The field is checked before the property, so testing for the icon does not spawn
				// it. The HUD is set up only when it is missing or inactive.
				if(trainingUnitIcon == null || !TrainingUnitIcon.IsActive()) {
					TrainingUnitIcon.Show();
					
					if (Clan.current != null) {
						TrainingUnitIcon.ChangeSprite(UIClanContent.GetFlagSpriteName(AccountManager.clanSymbol));
					}
	
					TrainingProgress.Show();
					TimeLabel.Show();
					ChangeNamePos();
				}
			} else {
				// Players not in a clan get only the bar and timer, so any leftover icon is
				// despawned.
				if(trainingUnitIcon != null) {
					RemoveTrainingUnitIcon();
				}

				if(trainingProgress == null || !TrainingProgress.IsActive()) {
					TrainingProgress.Show();
					TimeLabel.Show();
					ChangeNamePos();
				}
			}
			
			// For example, 1099 seconds left shows as the time text and sets the slider to
			// (1200-1099)/1200, about 0.084.
			tempTimeLeft = GetRemainTimeToNextRequest();
			TimeLabel.label.text = Utils.GetTime(tempTimeLeft, 2);
			TrainingProgress.slider.sliderValue = GetNextRequestProgress(tempTimeLeft);
		} else {
			StopShowNextRequestTime();
		}
	}

	/// <summary>
	/// Cancels the repeat and despawns the icon, bar and timer. When not destroying, it rebuilds
	/// the buttons for the current construction state, repositions the labels and reshows the
	/// buttons if the castle is selected and in a clan.
	/// </summary>
	private void StopShowNextRequestTime(bool isDestroying = false) {
		CancelInvoke("ShowNextRequestTime");
		
		if(trainingUnitIcon != null) {
			RemoveTrainingUnitIcon();
		}
		
		if(trainingProgress != null) {
			RemoveTrainingProgress();
		}
		
		if(timeLabel != null) {
			RemoveTimeLabel();
		}
		
		if(!isDestroying) {
			if(IsInConstruction) {
				SetButtonsInfoWhenUpgrade();
			} else {
				SetButtonsInfo();
			}
			
			if(!IsInConstruction) {
				ChangeNamePos();
			}
			
			if(IsSelected() && isValidPosition && !Global.openingPopup && Clan.current != null) {
				UIManager.Instance.ShowButtonsInfo(this);
			}
		}
	}
	
	/// <summary>
	/// Returns the elapsed fraction of the cooldown. 0 seconds left gives 1, and 1200 left gives 0.
	/// </summary>
	private float GetNextRequestProgress(int timeLeft) {
		return (float)(totalCooldownTime - timeLeft) / (float)totalCooldownTime;
	}

	/// <summary>
	/// Remaining seconds, using the same +1 as CanSendRequestTroop. For example, a request 100
	/// seconds ago leaves 1200 - 101 = 1099. The value turns negative after expiry and is 0 when no
	/// request is pending.
	/// </summary>
	public static int GetRemainTimeToNextRequest() {
		if(requestTroopStartTime != null) {
			DateTime timeTemp = SFSConnector.GetCurrentServerTime();
			int totalTime = (int)timeTemp.Subtract(requestTroopStartTime.Value).TotalSeconds + 1;
			
			return totalCooldownTime - totalTime;
		}
		
		return 0;
	}

	/// <summary>
	/// The mail cooldown depends on role, with separate GameConstants values for leader and
	/// co-leader. Other roles get false while a send time is recorded.
	/// </summary>
	public static bool CanSendMail() {
		if(sendMailStartTime == null) {
			return true;
		}
		
		DateTime timeTemp = SFSConnector.GetCurrentServerTime();
		int totalTime = (int)timeTemp.Subtract(sendMailStartTime.Value).TotalSeconds + 1;
		
		if(AccountManager.IsClanLeader() && totalTime >= GameConstants.SEND_MAIL_COOLDOWN_SECONDS) {
			sendMailStartTime = null;
			
			return true;
		}
		
		if(AccountManager.IsClanCoLeader() && totalTime >= GameConstants.SEND_MAIL_COOLDOWN_SECONDS_FOR_COLEADER) {
			sendMailStartTime = null;
			
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Remaining mail cooldown in seconds for the current role, including the +1. Other roles, and
	/// the case with no send time, give 0.
	/// </summary>
	public static int GetRemainTimeToNextMail() {
		if(sendMailStartTime != null) {
			DateTime timeTemp = SFSConnector.GetCurrentServerTime();
			int totalTime = (int)timeTemp.Subtract(sendMailStartTime.Value).TotalSeconds + 1;
			
			if(AccountManager.IsClanLeader()) {
				return GameConstants.SEND_MAIL_COOLDOWN_SECONDS - totalTime;
			} else if(AccountManager.IsClanCoLeader()) {
				return GameConstants.SEND_MAIL_COOLDOWN_SECONDS_FOR_COLEADER - totalTime;
			} else {
				return 0;
			}
		}
		
		return 0;
	}

	public override void DieEffect() {
		base.DieEffect();
		
		HideClanInfo();
	}
	
	/// <summary>
	/// Keeps the given label and starts a half-second refresh. A second call only swaps the label.
	/// </summary>
	public override void UpdateNextMailTime(UILabel aNextMailTimeLabel) {
		nextMailTimeLabel = aNextMailTimeLabel;
		if(!IsInvoking("UpdateNextMailTimeCooldown")) {
			InvokeRepeating("UpdateNextMailTimeCooldown", 0, 0.5f);
		}
	}
	
	/// <summary>
	/// Computes the remaining time without the +1 used in GetRemainTimeToNextMail, so the two can
	/// differ by one second. When it reaches 0, the mail cooldown is reset.
	/// </summary>
	private void UpdateNextMailTimeCooldown() {
		if(AccountManager.IsClanLeader()) {
			tempNextMailTimeCountDown = GameConstants.SEND_MAIL_COOLDOWN_SECONDS - (int)SFSConnector.GetCurrentServerTime().Subtract(sendMailStartTime.Value).TotalSeconds;
		}
		
		if(AccountManager.IsClanCoLeader()) {
			tempNextMailTimeCountDown = GameConstants.SEND_MAIL_COOLDOWN_SECONDS_FOR_COLEADER - (int)SFSConnector.GetCurrentServerTime().Subtract(sendMailStartTime.Value).TotalSeconds;
		}
		
		if(nextMailTimeLabel != null) {
			nextMailTimeLabel.text = Utils.GetTime(tempNextMailTimeCountDown, 2);
		}
		
		if(tempNextMailTimeCountDown <= 0) {
			ResetTimeSendMail();
		}
	}
	
	private void StopUpdateNextMailTime() {
		nextMailTimeLabel = null;
		CancelInvoke("UpdateNextMailTimeCooldown");
	}
	
	/// <summary>
	/// Stops the refresh, clears the send time and rebuilds the buttons. If the castle is selected,
	/// the info panel is shown again so SEND_MAIL updates.
	/// </summary>
	private void ResetTimeSendMail() {
		StopUpdateNextMailTime();
		sendMailStartTime = null;
		SetButtonsInfo();
		
		if(IsSelected()) {
			UIObjectInfo.Instance.Show(this, false);
		}
	}
	
	/// <summary>
	/// The status badge is hidden while the castle is selected or moving, and evaluated again once
	/// it is placed or has finished moving.
	/// </summary>
	public override void SetStatusLabel(TileObject.State newState) {
		switch(newState) {
		case TileObject.State.SELECTING:
			HideStatus();
			break;
		case TileObject.State.MOVING:
			HideStatus();
			break;
		case TileObject.State.FINISH_MOVING:
			ShowStatus();
			break;
		case TileObject.State.PLACED:
			ShowStatus();
			break;
		}
	}

	public override void ShowStatus() {
		// The full badge shows only on the player's own village, for a built, idle, unselected and
		// undestroyed castle outside edit mode. Otherwise it is hidden.
		if((Director.Instance.currentScreen as FightScreen) != null || (Director.Instance.currentScreen as ViewOtherScreen) != null || level < 1 || isUpgrading || isNewBuilding || (startBuildTime != null) || IsSelected() || isDestroyed || Global.isEditMode) {
			HideStatus();
			return;
		}
		
		if(IsFull()) {
			StatusImage.Show();
		} else {
			HideStatus();
		}
	}
	
	/// <summary>
	/// Checks the field first, so hiding never spawns a badge that does not exist.
	/// </summary>
	public void HideStatus() {
		if(statusImage != null) {
			StatusImage.Hide();
		}
	}
}
