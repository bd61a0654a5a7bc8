/*
 * Keeps the player's twenty achievements as a static list of AchievementData, rebuilt from saved
 * JSON plus per-level reference data, and drives the popup that shows them. Gameplay code calls
 * the static Update* methods to change quantity, level and state; ClaimReward pays out and moves
 * an achievement to its next level or to finished. Save methods serialise the list back to JSON,
 * and finished achievements are queued until RemoveSentFinishedAchievements clears the ones
 * already written. Progress is mirrored to Google Play achievements on Android and to the Social
 * (Game Center) API, the latter through a queue reported one entry at a time. The popup's rows
 * come from a wrap-content scroll view that reuses row objects and fills them from the same static
 * list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;
using System;
using System.Linq;
using UnityEngine.SocialPlatforms;

/// <summary>
/// Static members hold achievement data for the whole session, while instance members exist only
/// while the popup is open; instance code reads the static list rather than owning its own copy.
/// </summary>
public class UIAchievements : Popup {
	
	/// <summary>
	/// An achievement moves from DO to CLAIM once its requirement is met, then back to DO at the
	/// next level or to FINISH after the last level; AchievementData stores the value as a plain
	/// int.
	/// </summary>
	public enum AchievementState {
		DO_ACHIEVEMENT,
		CLAIM_ACHIEVEMENT,
		FINISH_ACHIEVEMENT
	};
	
	public GameObject achievementsPopup;
	
	private UIButtonMessage btn;
	private AchievementRow achievementRowScript;
	private Transform achievementRow;
	
	private int type;
	
	/// <summary>
	/// Levels run from 1 to this value; ClaimReward and GetCompletedNum both rely on it.
	/// </summary>
	private int maxLevel = 3;
	
	
	/// <summary>
	/// Indexed 0 to 19 in type order after LoadAchievement, and UpdateAchievementRow relies on the
	/// index equalling the type.
	/// </summary>
	private static List<AchievementData> listAchievement = new List<AchievementData>();
	/// <summary>
	/// Only holds parsed save entries while LoadAchievement runs, and is set to null once it has
	/// finished.
	/// </summary>
	private static List<AchievementData> userAchievement = new List<AchievementData>();
	/// <summary>
	/// Each claimed achievement is appended here; SaveFinishedAchievements snapshots it and
	/// RemoveSentFinishedAchievements drops that snapshot afterwards.
	/// </summary>
	public static List<AchievementData> finishedAchievements = new List<AchievementData>();
	public static List<AchievementData> cloneFinishedAchievements = new List<AchievementData>();
	
	private static AchievementData tempAchievement;
	
	/// <summary>
	/// Indexed by level minus one for type 4, so level 1 checks the first unit and level 3 the
	/// third.
	/// </summary>
	public static SoldierReference.UnitType[] unlockUnits = {
	    SoldierReference.UnitType.ARCHER, SoldierReference.UnitType.WALL_BREAKER, SoldierReference.UnitType.DRAGON};
	
	/// <summary>
	/// XOR key applied to every AchievementData int field; changing it while data is held makes
	/// stored values read back differently.
	/// </summary>
	public static int random = 0;
	
	private Vector3 dragPanelCachedPosition;
    private Vector4 dragPanelCachedClipping;
    private Transform targetToMove = null;
    private int targetTypeToMove;
    private Transform lastAchievement;
	
	private Camera cameraForDrag;
	public UILabel title;
	public UIScrollView scrollView;
	public UIWrapContent wrapContent;
	public UIGrid uiTable;
	public UILabel completedNumLabel;
	public UIViewport viewportCameraTop;
	
	private int indexToMove = -1;
	public UIButtonMessage btnShowAchievements;
	
	private float lastOffset;
	private float finalOffset;
	
	/// <summary>
	/// Pending Social progress reports, consumed from the front by
	/// StartReportGameCenterAchievements; null means nothing is in progress.
	/// </summary>
	private static List<GameCenterAchievementData> reportGCAchievementQueue;
	
	#region achievement
	
	/// <summary>
	/// Unlocks Google Play achievements only when the connected account matches the saved account,
	/// passing the list index as the achievement id.
	/// </summary>
	public static void UpdateGoogleAchievements() {
		if (Application.platform == RuntimePlatform.Android) {
			if (MyGooglePlay.IsConnectedToGooglePlay()) {
				Debug.Log("Google State: " + GooglePlayConnection.state + " - Account Manager ID : " + AccountManager.googleId + " - Current Google Play ID :" + SA_Singleton<GooglePlayManager>.instance.player.playerId);
			}
		}
		if (MyGooglePlay.IsConnectedToGooglePlay() && MyGooglePlay.GetGooglePlayID() == AccountManager.googleId) {
			for (int i = 0; i < listAchievement.Count; i ++) {
				// Reaching level 3 means levels 1 and 2 were already claimed, so both are
				// unlocked, and level 3 only once finished; level 2 follows the same pattern with
				// one fewer step.
				if (listAchievement[i].level == 3) {
					GoogleAchievement.UnlockAchievement (i, 1);
					GoogleAchievement.UnlockAchievement (i, 2);
					if (listAchievement[i].state == (int)AchievementState.FINISH_ACHIEVEMENT) {
						GoogleAchievement.UnlockAchievement (i, 3);
					}
				}
				else if (listAchievement[i].level == 2) {
					GoogleAchievement.UnlockAchievement (i, 1);
					if (listAchievement[i].state == (int)AchievementState.FINISH_ACHIEVEMENT) {
						GoogleAchievement.UnlockAchievement(i, 2);
					}
				}
				else if (listAchievement[i].state == (int)AchievementState.FINISH_ACHIEVEMENT) {
					GoogleAchievement.UnlockAchievement(i, 1);
				}
			}
		}
	}
	
	/// <summary>
	/// Load the Achievement List from Json Array then add the Achievement Data
	/// </summary> 
	public static void LoadAchievement(JSONArray tmpArray) {
        // Clearing keeps the same list object, so references obtained from GetAchievementList stay
        // valid.
        listAchievement.Clear();
        userAchievement = new List<AchievementData>();
        if (tmpArray != null) {
            for (int i = 0; i < tmpArray.Length; i++) 
            {
                JSONObject obj = tmpArray[i].Obj;
                // Only the four saved ints are read here; names, rewards and requirements are
                // filled from reference data in SetAchievement.
                userAchievement.Add(new AchievementData(obj.GetInt("type"), obj.GetInt("quantity"), obj.GetInt("level"), obj.GetInt("state")));
                obj = null;
            }
        }
        
        // Every one of the twenty types gets an entry whether or not it was saved, so the list
        // always has twenty items in type order.
        for (int i = 0; i < 20; i ++) {
            listAchievement.Add(SetAchievement(i));
        }
        userAchievement = null;
    }
	
	/// <summary>
	/// Set the achievement
	/// </summary> 
	private static AchievementData SetAchievement(int uType) {

		// The first saved entry for a type wins, and its reference data comes from that entry's
		// saved level.
		for (int i = 0; i < userAchievement.Count; i ++) {
			if (userAchievement[i].type == uType) {
				AchievementReference reference = AchievementReference.Get(uType, userAchievement[i].level);
                return new AchievementData(userAchievement[i].type, userAchievement[i].quantity, userAchievement[i].level, userAchievement[i].state, reference.name, reference.description, reference.expReward, reference.gemReward, reference.reqQuantity);
			}
		}
		
		// Types with no saved entry start at level 1 in DO state; type 2 starts with quantity 1,
		// all others with 0.
		AchievementReference defaultReference = AchievementReference.Get(uType, 1);
     return new AchievementData(defaultReference.type, (defaultReference.type == 2) ? 1 : 0, 1, (int)AchievementState.DO_ACHIEVEMENT, defaultReference.name, defaultReference.description, defaultReference.expReward, defaultReference.gemReward, defaultReference.reqQuantity);
	}
	
	/// <summary>
	/// Write the AchievementData to json object
	/// </summary> 	
	public static JSONArray Save() {
		JSONArray tmpArray = new JSONArray();
		for (int i = 0; i < listAchievement.Count; i ++) {
			tmpArray.Add(listAchievement[i].ToJsonObject());
		}

        return tmpArray;
	}
	
	/// <summary>
	/// Dropping the queue makes any pending report callback return without sending further entries.
	/// </summary>
	public static void Reset(){
		reportGCAchievementQueue = null;
	}
	
	/// <summary>
	/// For example, name "x" at level 2 gives "grp.x.2.ts".
	/// </summary>
	public static string GetAchievementNameInGC( string name, int level ){
		return "grp." + name + "." + level + ".ts";
	}	
	
	/// <summary>
	/// Loads what the Social API already holds, builds a queue of the progress still to send, then
	/// starts sending it; the queue is replaced on each call.
	/// </summary>
	public static void ReportAchievementGC(){
		Debug.Log( "ReportAchievementGC===" );
		reportGCAchievementQueue = new List<GameCenterAchievementData>();
		Social.LoadAchievements( ( achievements ) => {
			// With existing data, an entry is skipped when the same id is already complete or
			// already at the same percentage.
			if( achievements.Length > 0 ){
				for( int i = 0; i < listAchievement.Count; i++ ){
					// Levels below the current one are reported as 100 percent, and the current
					// level as quantity over reqQuantity times 100, so 3 of 10 gives 30.
					if( listAchievement[i].level == 3 ){
						if( !AlreadyReported( achievements, GetAchievementNameInGC(listAchievement[i].name,1), 100 ) ){
							reportGCAchievementQueue.Add( new GameCenterAchievementData(GetAchievementNameInGC(listAchievement[i].name,1), 100 ) );
						}
						if( !AlreadyReported( achievements, GetAchievementNameInGC(listAchievement[i].name,2), 100 ) ){
							reportGCAchievementQueue.Add( new GameCenterAchievementData(GetAchievementNameInGC(listAchievement[i].name,2), 100 ) );
						}
						if( !AlreadyReported( achievements, GetAchievementNameInGC(listAchievement[i].name,3), ((float)listAchievement[i].quantity / listAchievement[i].reqQuantity)*100 ) ){
							reportGCAchievementQueue.Add( new GameCenterAchievementData(GetAchievementNameInGC(listAchievement[i].name,3), ((float)listAchievement[i].quantity / listAchievement[i].reqQuantity)*100 ) );
						}
					}
					else if( listAchievement[i].level == 2 ){
						if( !AlreadyReported( achievements, GetAchievementNameInGC(listAchievement[i].name,1), 100 ) ){
							reportGCAchievementQueue.Add( new GameCenterAchievementData(GetAchievementNameInGC(listAchievement[i].name,1), 100 ) );
						}
						if( !AlreadyReported( achievements, GetAchievementNameInGC(listAchievement[i].name,2), ((float)listAchievement[i].quantity / listAchievement[i].reqQuantity)*100 ) ){
							reportGCAchievementQueue.Add( new GameCenterAchievementData(GetAchievementNameInGC(listAchievement[i].name,2), ((float)listAchievement[i].quantity / listAchievement[i].reqQuantity)*100 ) );
						}
					}
					else{
						if( !AlreadyReported( achievements, GetAchievementNameInGC(listAchievement[i].name,1), ((float)listAchievement[i].quantity / listAchievement[i].reqQuantity)*100 ) ){
							reportGCAchievementQueue.Add( new GameCenterAchievementData(GetAchievementNameInGC(listAchievement[i].name,1), ((float)listAchievement[i].quantity / listAchievement[i].reqQuantity)*100 ) );
						}
					}
				}
			}
			else{
				// With nothing returned, every level up to the current one is queued without
				// checking.
				for( int i = 0; i < listAchievement.Count; i++ ){
					if( listAchievement[i].level == 3 ){
						reportGCAchievementQueue.Add( new GameCenterAchievementData(GetAchievementNameInGC(listAchievement[i].name,1), 100 ) );
						reportGCAchievementQueue.Add( new GameCenterAchievementData(GetAchievementNameInGC(listAchievement[i].name,2), 100 ) );
						reportGCAchievementQueue.Add( new GameCenterAchievementData(GetAchievementNameInGC(listAchievement[i].name,3), ((float)listAchievement[i].quantity / listAchievement[i].reqQuantity)*100 ) );
					}
					else if( listAchievement[i].level == 2 ){
						reportGCAchievementQueue.Add( new GameCenterAchievementData(GetAchievementNameInGC(listAchievement[i].name,1), 100 ) );
						reportGCAchievementQueue.Add( new GameCenterAchievementData(GetAchievementNameInGC(listAchievement[i].name,2), ((float)listAchievement[i].quantity / listAchievement[i].reqQuantity)*100 ) );
					}
					else{
						reportGCAchievementQueue.Add( new GameCenterAchievementData(GetAchievementNameInGC(listAchievement[i].name,1), ((float)listAchievement[i].quantity / listAchievement[i].reqQuantity)*100 ) );
					}
				}
			}
			achievements = null;
			// Sending starts only after the load callback has filled the queue.
			StartReportGameCenterAchievements();
		});
	}
	
	/// <summary>
	/// Sends one report at a time; each callback removes the head and sends the next, whether or
	/// not the report succeeded, until the queue is empty.
	/// </summary>
	private static void StartReportGameCenterAchievements(){
		if( reportGCAchievementQueue != null && reportGCAchievementQueue.Count > 0 ){
			Social.ReportProgress(reportGCAchievementQueue[0].name, reportGCAchievementQueue[0].progress, ( result ) => {
			 	// Reset may null the queue while a report is in flight, which ends the chain here.
			 	if( reportGCAchievementQueue == null ){
					return;
				}
				if( reportGCAchievementQueue.Count <= 0 ){
					return;
				}
				reportGCAchievementQueue.Remove( reportGCAchievementQueue[0] );
				StartReportGameCenterAchievements();
			});
		}
	}

	/// <summary>
	/// Compares percentages with exact float equality, so a value that differs by any fraction
	/// counts as not reported.
	/// </summary>
	private static bool AlreadyReported( IAchievement[] gamecenterAchievements, string achievementId, float progress ){
		foreach( IAchievement achi in gamecenterAchievements ){
			if( achi.id == achievementId && ( achi.percentCompleted == progress || achi.completed )){
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Sends a single report directly, outside the queue and without a callback.
	/// </summary>
	public static void UpdateAchievementInGameCenter(string name, int level, float progress){
		Social.ReportProgress(GetAchievementNameInGC( name, level ), (double)progress, null);
	}
	
	/// <summary>
	/// Clears the scroll target and destroys this popup object, so UIPopup must drop its reference
	/// too.
	/// </summary>
	public override void HandleClosePopupCallback(){
		base.HandleClosePopupCallback();
		
		indexToMove = -1;
		targetToMove = null;
		Destroy(gameObject);
		UIPopup.Instance.uiAchievements = null;
	}
	/// <summary>
	///		Set the finish level for each achievement
	/// </summary> 
	public static void UpdateAchievement(int type, int increaseQuantity = 1) {
        // AchievementData is a struct, so this is a copy; changes only reach the list through
        // SetUserAchivement.
        tempAchievement = GetAchievement(type);
        tempAchievement.quantity += increaseQuantity;

        // Most types compare quantity with reqQuantity; types 4 and 17 ignore the count and check
        // a game condition instead.
        if (type != 4 && type != 17) {
            if (tempAchievement.quantity >= tempAchievement.reqQuantity && tempAchievement.state != (int)AchievementState.FINISH_ACHIEVEMENT)
                tempAchievement.state = (int)AchievementState.CLAIM_ACHIEVEMENT;
        } else if (type == 4) {
			// Type 4 is met when the unit for the current level is unlocked; otherwise the
			// quantity is reset to 0.
			if (IsUnlocked((int)unlockUnits[tempAchievement.level - 1])) {
				if (tempAchievement.state != (int)AchievementState.FINISH_ACHIEVEMENT ) {
					tempAchievement.state = (int)AchievementState.CLAIM_ACHIEVEMENT;
				}
			}
			else {
                tempAchievement.quantity = 0;
			}
		} else if (type == 17) {
			// Type 17 uses the current league rather than the quantity; see IsPassedLeague.
			if (IsPassedLeague((int)HUDUser.Instance.GetLeagueType(HUDUser.Instance.currentLeague), tempAchievement.level)) {
				if (tempAchievement.state != (int)AchievementState.FINISH_ACHIEVEMENT) {
					tempAchievement.state = (int)AchievementState.CLAIM_ACHIEVEMENT;
				}
			}
			else {
                tempAchievement.quantity = 0;
			}
		}
		
		SetUserAchivement(tempAchievement);
		UpdateOpeningAchievementRow(type);
        UIManager.Instance.DisplayAchievementNumber();
	}
	
	/// <summary>
	/// Sets quantity to a reported total instead of adding, and only when the new total is higher;
	/// type 4 keeps its unit check.
	/// </summary>
	public static void UpdateTrophyBuildingAchievement(int type, int updateQuantity) {
		tempAchievement = GetAchievement(type);	
		
		if (updateQuantity > tempAchievement.quantity) {
			tempAchievement.quantity = updateQuantity;
			
			if (type != 4) {
		        if (tempAchievement.quantity >= tempAchievement.reqQuantity && tempAchievement.state != (int)AchievementState.FINISH_ACHIEVEMENT)
		            tempAchievement.state = (int)AchievementState.CLAIM_ACHIEVEMENT;
	        }
			else {
				if (IsUnlocked((int)unlockUnits[tempAchievement.level - 1])) {
					if (tempAchievement.state != (int)AchievementState.FINISH_ACHIEVEMENT) {
						tempAchievement.state = (int)AchievementState.CLAIM_ACHIEVEMENT;
					}
				}
				else {
	                tempAchievement.quantity = 0;
				}                     
			}
		}
		
		SetUserAchivement(tempAchievement);
		UIManager.Instance.DisplayAchievementNumber();
	}
	
	/// <summary>
	/// Takes the league level as the quantity and keeps it only when it passes the current
	/// achievement level, otherwise stores 0.
	/// </summary>
	public static void UpdateLeagueAchievement(int type, int updateQuantity) {
		tempAchievement = GetAchievement(type);
		
		if (updateQuantity > tempAchievement.quantity) {
			tempAchievement.quantity = updateQuantity;
			
			if(IsPassedLeague(updateQuantity, tempAchievement.level)) {
				if (tempAchievement.state != (int)AchievementState.FINISH_ACHIEVEMENT)
					tempAchievement.state = (int)AchievementState.CLAIM_ACHIEVEMENT;
			}
			else
			{
				tempAchievement.quantity = 0;
			}
		}
        
		SetUserAchivement(tempAchievement);
		UIManager.Instance.DisplayAchievementNumber();
	}
	
	/// <summary>
	/// A league must be two above the achievement level: level 1 needs league 3 or higher, level 3
	/// needs 5.
	/// </summary>
	private static bool IsPassedLeague(int leagueLevel, int achievementLevel) {
		return (leagueLevel >= (achievementLevel + 2));
	}
	
	/// <summary>
	/// Replaces every list entry of the same type with the given copy, which is how changes to a
	/// copy are saved.
	/// </summary>
	private static void SetUserAchivement(AchievementData achievData) {
		for (int i = 0; i < listAchievement.Count; i++) {
			if (listAchievement[i].type == achievData.type) {
				listAchievement[i] = achievData;
			}
		}
	}
	
	private void GainPearlAnimation() {
		Debug.Log("************* <color=blue> Play the gain Pearl animation </color>");
		UIManager.Instance.GainPearlAnimation();
	}

	#endregion

	/// <summary>
	/// Wires the close and show buttons by path under this object and sizes the title; the popup
	/// must hold the listed children or Find returns null.
	/// </summary>
	public void Init() {
		base.gameObject.SetActive(true);
		achievementsPopup = this.gameObject;
		thisTransform = transform;
		thisTransform.localPosition = new Vector3(0, -28, 0);
		
		btn = thisTransform.Find("Anchor/Container/BtnClose").GetComponent<UIButtonMessage> ();
		btn.target = gameObject;
		btn.functionName = "CloseAll";
		
		uiTable = thisTransform.Find ("Anchor/Container/Panel/Grid").gameObject.GetComponent<UIGrid> ();
		
		completedNumLabel = thisTransform.Find("Anchor/Container/BottomPanel/CompletePanel/RankLabel").GetComponent<UILabel>();
		btnShowAchievements = thisTransform.Find("Anchor/Container/BottomPanel/BtnShowAchievements").GetComponent<UIButtonMessage>();
		
		btnShowAchievements.target = gameObject;
		btnShowAchievements.functionName = "ShowAchievement";
		
		viewportCameraTop.sourceCamera = UIManager.Instance.gameScreenCamera;
		
		UILabel titleLabel = thisTransform.Find("Anchor/Container/TitleBackground/Title").GetComponent<UILabel>();
		
		
		
		btnShowAchievements.target = gameObject;
		btnShowAchievements.functionName = "ShowAchievement";

        if (ChapterManager.IsTutorialRunning) {
            NGUITools.SetActiveSelf(btnShowAchievements.gameObject, false);
        } else {
            NGUITools.SetActiveSelf(btnShowAchievements.gameObject, true);
        }
		
		titleLabel.autoFontSize = false;
		
		// Language code 1 gets a smaller title scale than all other languages.
		if (Localization.GetLanguageCode() != 1) {
			titleLabel.transform.localScale = new Vector3(0.5f , 0.5f, 0.5f);
		}
		else {
			titleLabel.transform.localScale = new Vector3(0.38f , 0.38f, 0.38f);
		}
	}
	
	/// <summary>
	/// Write the AchievementData to json object
	/// </summary>
	public static JSONArray SaveAchievements() {
		JSONArray tmpArray = new JSONArray();
		for (int i = 0; i < listAchievement.Count; i ++) {
			tmpArray.Add(listAchievement[i].ToJsonObject());
		}
		
		return tmpArray;
    }
	
	/// <summary>
	/// Write the finished achievementsData to json object
	/// </summary>
	public static JSONArray SaveFinishedAchievements() {
		JSONArray tmpArray = new JSONArray();
		cloneFinishedAchievements.Clear();
		for (int i = 0; i < finishedAchievements.Count; i++) {
			cloneFinishedAchievements.Add(finishedAchievements[i]);
			tmpArray.Add(finishedAchievements[i].ToJsonObject());
		}
		return tmpArray;
	}
	
	/// <summary>
	/// Equal counts mean nothing was added since the save, so the list is cleared at once;
	/// otherwise only the snapshot entries are removed, by value, one match each.
	/// </summary>
	public static void RemoveSentFinishedAchievements() {
		if (cloneFinishedAchievements.Count == finishedAchievements.Count) {
			finishedAchievements.Clear();
		}
		else {
			for (int i = 0; i < cloneFinishedAchievements.Count; i++) {
				finishedAchievements.Remove(cloneFinishedAchievements[i]);
			}
		}
	}	
	
	/// <summary>
	/// Fills the pooled rows from the list, finds the first claimable entry to scroll to, and sets
	/// the completed counter.
	/// </summary>
	public override void Open() {
		base.Open();
		// The wrap content counts indices downward, so minIndex is negative; with twenty items it
		// is -19.
		wrapContent.minIndex = -(listAchievement.Count - 1);
		wrapContent.onInitializeItem = UpdateRowDataOnScroll;
	
		// Row i gets list entry i, so there must be no more rows than list entries.
		List<Transform> rows = uiTable.GetChildList();
		for (int i = 0; i < rows.Count; i++) {
			AchievementRow row = rows[i].GetComponent<AchievementRow>();
			row.Init(scrollView, gameObject);
			row.UpdateRowData(listAchievement[i]);
		}
		
		for (int i = 0; i < listAchievement.Count; i ++) {
			if (listAchievement[i].state == (int)AchievementState.CLAIM_ACHIEVEMENT) {
				// Only the first CLAIM entry is kept, since indexToMove is -1 after each close.
				if (indexToMove == -1) {
					indexToMove = i;
					break;
				}
			}
		}
		
		// The total is three levels per achievement, so twenty achievements give 60.
		completedNumLabel.text = Utils.GetCorrectString(GetCompletedNum(), listAchievement.Count * 3);
		
		if (ChapterManager.IsRunning) {
			ChapterManager.Instance.SendMessage("OnOpenUIAchievements", gameObject, SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>
	/// Wrap content passes zero or negative indices when scrolling down, so the absolute value maps
	/// them back into the list; indices past the end leave the row unchanged.
	/// </summary>
	public void UpdateRowDataOnScroll(GameObject go, int wrapIndex, int realIndex) {
		realIndex = (int)Mathf.Abs((float)realIndex);
		
        if (realIndex < listAchievement.Count) {
		    AchievementRow row = go.GetComponent<AchievementRow>();
            row.UpdateRowData(listAchievement[realIndex]);
        }
	}


	public override void HandleOpenPopupCallback(){
		base.HandleOpenPopupCallback();
		// Index 0 or 1 is already in view; otherwise the scroll stops one row above the target.
		if( indexToMove > 1 ){
			indexToMove -= 1;
			StartCoroutine( CalculateMoveRowOffset( indexToMove*wrapContent.itemSize ) );
		}
		
	}
		
	/// <summary>
	/// The furthest offset is the content height less the panel height and a 14 unit margin.
	/// </summary>
	private IEnumerator CalculateMoveRowOffset( float targetOffset ){	
		finalOffset = listAchievement.Count * wrapContent.itemSize - scrollView.panel.height - 14f;
		yield return new WaitForSeconds(0.1f);		
		// From index 5 on the tween lasts index times 0.1 seconds, so 8 takes 0.8; below that it
		// takes 0.2.
		LeanTween.value(gameObject, UpdateScrollViewOffset, 0, targetOffset, ((indexToMove > 4)?((float)indexToMove * 0.4f / 4.0f):0.2f) );
	}
	
	/// <summary>
	/// Moves the scroll view by the change since the last step; once past finalOffset it moves the
	/// rest of the way plus the margin and stops the tween.
	/// </summary>
	private void UpdateScrollViewOffset(float momentum){
		if( momentum > finalOffset ){
			scrollView.MoveRelative(new Vector3(0,finalOffset-lastOffset + 14f,0));
			LeanTween.cancel(gameObject);
			return;
		}
		scrollView.MoveRelative(new Vector3(0,momentum-lastOffset,0));
		lastOffset = momentum;
    }
	
    /// <summary>
    /// Updates a row only when the achievements popup is open.
    /// </summary>
    public static void UpdateOpeningAchievementRow(int achievementType) {
    	Popup uiAchievements = UIPopup.Instance.GetOpeningPopup(UIPopup.PopupType.ACHIEVEMENTS);
       
    	if (uiAchievements != null) {
		    ((UIAchievements)uiAchievements).UpdateAchievementRow(achievementType);
	    }
    }
    
   /// <summary>
   /// Opens the Google Play achievements screen when the connected account matches the saved one,
   /// reconnecting first; if not connected, it waits for the connection result.
   /// </summary>
   public void ShowAchievement()
   {   
		MyGooglePlay.ConnectToGooglePlay();
	   
		string currentLoggedInId = "000";
		if (MyGooglePlay.IsConnectedToGooglePlay()) {
			currentLoggedInId = MyGooglePlay.GetGooglePlayID();
		}
		
		Debug.Log("Google ID : " + AccountManager.googleId + " ---- Current Logged in ID : " + currentLoggedInId);
		if (MyGooglePlay.IsConnectedToGooglePlay()) 
		{
			if (MyGooglePlay.GetGooglePlayID() == AccountManager.googleId) {		
				SA_Singleton<GooglePlayConnection>.instance.disconnect();
				
				MyGooglePlay.ConnectToGooglePlay();
				
				// Removing before adding keeps a single subscription however many times the button
				// is pressed.
				GooglePlayConnection.ActionConnectionResultReceived -= ActionConnectionResultReceived;
			    GooglePlayConnection.ActionConnectionResultReceived += ActionConnectionResultReceived;
				SA_Singleton<GooglePlayManager>.instance.showAchievementsUI();
			}
			else 
			{
				Debug.Log("The current logged in Google ID is different with the village ID");
			}
		}
		else
		{
			Debug.LogError("Not currently logged in, log into google");
			GooglePlayConnection.ActionConnectionResultReceived -= ActionConnectionResultReceived;
		    GooglePlayConnection.ActionConnectionResultReceived += ActionConnectionResultReceived;
		    MyGooglePlay.ConnectToGooglePlay();
		    
		}
   }
   
   /// <summary>
   /// Unsubscribes on success and on failure, so each connection attempt is handled once.
   /// </summary>
   private void ActionConnectionResultReceived(GooglePlayConnectionResult result) {
		if (result.IsSuccess) {
			GooglePlayConnection.ActionConnectionResultReceived -= ActionConnectionResultReceived;
			if (AccountManager.googleId == MyGooglePlay.GetGooglePlayID()) {		
				SA_Singleton<GooglePlayManager>.instance.showAchievementsUI();
			}
			
		}
		else {
			Debug.Log("<color=red>Connection failed with code</color>: " + result.code.ToString());
			GooglePlayConnection.ActionConnectionResultReceived -= ActionConnectionResultReceived;
		}
	}
   
   
   /// <summary>
   /// Refreshes the first row whose type matches.
   /// </summary>
   public void UpdateAchievementRow(int achievementType) {
   		List<Transform> rows = uiTable.GetChildList();
	
		for (int i = 0; i < rows.Count; i ++) {
			AchievementRow row = rows[i].GetComponent<AchievementRow>();
			
			if (row.type == achievementType) {
				// Reads by index, which relies on the list being in type order.
				row.UpdateRowData(listAchievement[achievementType]);
				break;
			}
		}
	}
	
	/// <summary>
	/// A finished achievement counts all three levels, others count the levels already passed:
	/// level 2 counts 1.
	/// </summary>
	private  int GetCompletedNum() {
		int num = 0;
		for (int i = 0; i < listAchievement.Count; i++) {
			if(listAchievement[i].state == (int)AchievementState.FINISH_ACHIEVEMENT) {
				num += maxLevel;
			} 
			else {
				num += (listAchievement[i].level - 1);
			}
		}
		
		return num;
	}
	
	/// <summary>
	/// Pays the gem and experience rewards for the claimed level, then advances or finishes the
	/// achievement and closes the popup.
	/// </summary>
	public void ClaimReward(UIButtonMessage button) {
		// The row button's first input parameter carries the achievement type.
		type = (int)button.inputParams[0];
		tempAchievement = GetAchievement(type);
		
		if (MyGooglePlay.IsConnectedToGooglePlay() && MyGooglePlay.GetGooglePlayID() == AccountManager.googleId) {
			GoogleAchievement.UnlockAchievement(tempAchievement.type, tempAchievement.level);
		}
		
		UIVariables.AddVar("rewardGem", tempAchievement.gemReward.ToString());
		HUDUser.Instance.AddResource(HUDUser.UseResource.GEM, tempAchievement.gemReward, false);
		HUDUser.Instance.AddExperience(tempAchievement.expReward);
		
		// When a level-up animation is running, the gain animation waits 1.5 seconds.
		if (HUDUser.Instance.isAnimateLevelUp) {
			Debug.Log(" ******** <color=green> isAnimated Level Up and Gain Pearl animation </color>");
			Invoke("GainPearlAnimation", 1.5f);
		}
		else {
			GainPearlAnimation();
		}
		
		// The next level's rewards and requirement are loaded; name and quantity carry over.
		if (tempAchievement.level < maxLevel) {
			tempAchievement.state = (int)AchievementState.DO_ACHIEVEMENT;
			tempAchievement.level++;
			
			AchievementReference reference = AchievementReference.Get(type, tempAchievement.level);
			tempAchievement.expReward = reference.expReward;
			tempAchievement.gemReward = reference.gemReward;
			tempAchievement.reqQuantity = reference.reqQuantity;
			tempAchievement.description = reference.description;
			
			SetUserAchivement(tempAchievement);
			// Passing 0 re-checks the carried quantity against the new requirement, so an
			// achievement already far enough goes straight back to CLAIM.
			UpdateAchievement(type, 0);
		}
		else {
			tempAchievement.state = (int)AchievementState.FINISH_ACHIEVEMENT;
			SetUserAchivement(tempAchievement);
		}
		
		// Every claim is added, not only the last level, so each level is sent once.
		finishedAchievements.Add(tempAchievement);
		ClosePopup();
		UIManager.Instance.DisplayAchievementNumber();
	}
	
    /// <summary>
    /// Cancels any scroll tween and hides the scroll view before the base close.
    /// </summary>
    public override void ClosePopup() {
    	LeanTween.cancel(gameObject);
    	NGUITools.SetActive(scrollView.gameObject, false);
        base.ClosePopup();
	    
	    if (ChapterManager.IsRunning) {
			ChapterManager.Instance.SendMessage("OnCloseUIAchievements", gameObject, SendMessageOptions.DontRequireReceiver);
		}
    }
    
    public void CloseAll() {
        UIPopup.Instance.CloseAll();
    }
    
	/// <summary>
	/// Get the specific type of achievement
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
	
	
	public static List<AchievementData> GetAchievementList()
	{
		return listAchievement;
	}
	
	/// <summary>
	/// True when any barracks has reached the level the unit needs; with no barracks it is false.
	/// </summary>
	public static bool IsUnlocked(int unitType)
	{
		SoldierReference reference = SoldierReference.Get(unitType);
		
		for (int i = 0; i < UnitTrainingManager.listBarracks.Count; i++)
		{
		
			if (reference.barracksRequireLevel <= UnitTrainingManager.listBarracks[i].level)
				return true;
		}
		return false;
	}
	
	/// <summary>
	/// Counts entries waiting to be claimed.
	/// </summary>
	public static int CountClaimAchievement() {
		int numAchi = 0;
		for (int i = 0; i < listAchievement.Count; i++) {
			if (listAchievement[i].state == (int)AchievementState.CLAIM_ACHIEVEMENT) {
				numAchi++;
			}
		}
		return numAchi;
	}
}

/// <summary>
/// Each int field is stored XORed with UIAchievements.random and decoded by its property, so code
/// must use the properties rather than the m fields.
/// </summary>
public struct AchievementData {
	#region REFERENCE
    private int mType;
    private int mQuantity;
    private int mLevel;
    private int mState;
    public string name;
    public string description;
    private int mExpReward;
    private int mGemReward;
    private int mReqQuantity;
	#endregion
	
    #region REFERENCE
    public int type {
        // XOR with the same key both ways returns the original value: with key 5, storing 3 keeps
        // 6, and reading 6 gives 3.
        get { return mType ^ UIAchievements.random; }
        set { mType = value ^ UIAchievements.random; }
    }

    public int quantity {
        get { return mQuantity ^ UIAchievements.random; }
        set { mQuantity = value ^ UIAchievements.random; }
    }

    public int level {
        get { return mLevel ^ UIAchievements.random; }
        set { mLevel = value ^ UIAchievements.random; }
    }

    public int state {
        get { return mState ^ UIAchievements.random; }
        set { mState = value ^ UIAchievements.random; }
    }

    public int expReward {
        get { return mExpReward ^ UIAchievements.random; }
        set { mExpReward = value ^ UIAchievements.random; }
    }

    public int gemReward {
        get { return mGemReward ^ UIAchievements.random; }
        set { mGemReward = value ^ UIAchievements.random; }
    }

    public int reqQuantity {
        get { return mReqQuantity ^ UIAchievements.random; }
        set { mReqQuantity = value ^ UIAchievements.random; }
    }
    #endregion
    
    /// <summary>
    /// AchievementData with full info use for default achievement data
    /// </summary> 
    public AchievementData(int uType, int uQuantity, int uLevel, int uState, string uName, string uDes, int uExp, int uGem, int uReqQuantity) : this() {
        type = uType;
        quantity = uQuantity;
        level = uLevel;
        state = uState;
        name = uName;
        description = uDes;
        expReward = uExp;
        gemReward = uGem;
        reqQuantity = uReqQuantity;
    }

    /// <summary>
    /// AchievementData with limited info use for user achievement data
    /// </summary> 
    public AchievementData(int uType, int uQuantity, int uLevel, int uState) : this() {
        type = uType;
        quantity = uQuantity;
        level = uLevel;
        state = uState;
        name = string.Empty;
        description = string.Empty;
        expReward = 0;
        gemReward = 0;
        reqQuantity = 0;
    }

    /// <summary>
    /// Only the four progress fields are written; the rest come back from reference data on load.
    /// </summary>
    public JSONObject ToJsonObject() {
        JSONObject jsonObject = new JSONObject();
        jsonObject.Add("type", type);
        jsonObject.Add("quantity", quantity);
        jsonObject.Add("level", level);
        jsonObject.Add("state", state);
        return jsonObject;
    }

    public override string ToString() {
        return type + "," + quantity + "," + level + "," + state;
    }
}

/// <summary>
/// One queued progress report: an id built by GetAchievementNameInGC and a percentage.
/// </summary>
public class GameCenterAchievementData{
	public string name;
	public float progress;
	
	public GameCenterAchievementData( string name, float progress ){
		this.name = name;
		this.progress = progress;
	}
}
