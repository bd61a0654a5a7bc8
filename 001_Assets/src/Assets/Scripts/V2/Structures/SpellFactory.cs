/*
 * Runs the queue of a building that creates spells: spell types are queued with a count per type,
 * timed against server time, and handed to the current screen as each one's create time passes.
 * AddSpellToQueue and RemoveSpellFromQueue move startTrainingTime and endTrainingTime.
 * StartCountDown starts a repeating CountDown, which calls CalculateTime, and AddSpellToReadyList
 * releases finished spells and adds their time to trainedTime. A paid boost makes time run
 * boostMultiplier times faster: UpdateCreateTimeForBoost rescales the times into
 * tempEndTrainingTime, and DisableBoost rescales them back. SubSave writes the state in the index
 * order SubInit reads it, and the HUD pieces above the building are spawned from a pool on first
 * use and despawned when removed.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class SpellFactory : BuildingAnimation
{
	/// <summary>
	/// Server-time span of the whole unboosted queue; both are null whenever the queue is empty.
	/// </summary>
	public DateTime? startTrainingTime;
	public DateTime? endTrainingTime;
	/// <summary>
	/// Boosted end of the queue, set by UpdateCreateTimeForBoost; in boost mode AddSpellToQueue and
	/// RemoveSpellFromQueue shift this value instead of endTrainingTime.
	/// </summary>
	public DateTime? tempEndTrainingTime;
	public DateTime? tempStartTrainingTime;
	public DateTime? pausedTime; //used when upgrading the building

	/// <summary>
	/// Holds one entry per spell type in creation order; how many copies of a type are queued lives
	/// in numCreatingSpells, not in repeated entries.
	/// </summary>
	public List<SpellLevelReference> creatingSpellQueue = new List<SpellLevelReference>();
	/// <summary>
	/// Collects entries whose count reached zero during AddSpellToReadyList, so they are removed
	/// only after that method has finished iterating the queue.
	/// </summary>
	public List<SpellLevelReference> tempQueue = new List<SpellLevelReference>();

	public UILabel totalTimeLabel;
	public UILabel creatingTimeLabel;
	public UISlider creatingProgressImage;
	public TweenScale popupTween;
	
	/// <summary>
	/// Per-type counts stored XORed with UnitTrainingManager.random; read and write them only
	/// through GetNumCreatingSpell and SetNumCreatingSpell, because raw elements are encoded.
	/// </summary>
	public int[] numCreatingSpells = new int[5];
	public int boostMultiplier = 4;
	/// <summary>
	/// Holds milliseconds, as CalculateTime and StartCountDown compute it, even though the name
	/// says seconds.
	/// </summary>
	public double totalTimeLeftSecond;
	/// <summary>
	/// Whole seconds left on the spell at the front of the queue; a value of zero or less triggers
	/// AddSpellToReadyList.
	/// </summary>
	public int crtTrainingTimeSecond;
	public int crtTrainingTimeDisplay;
	/// <summary>
	/// Milliseconds elapsed since startTrainingTime, multiplied by boostMultiplier while boosted.
	/// </summary>
	public int timePassedSeconds;
	public double tempTimePassedSeconds;
	public DateTime serverTime;
	/// <summary>
	/// Milliseconds of queue time already turned into ready spells, subtracted from elapsed time so
	/// the front spell's timer restarts after each release.
	/// </summary>
	public int trainedTime;

	public bool isPause;
	private bool shouldDisableBoost;

	bool isTraining;
	private HUDImage trainingUnitIcon;
	public HUDSlider trainingProgress;
	private HUDText timeLabel;

	private Vector3 trainingBarPos = new Vector3 (-25.18787f, -1.989998f, 20.0f);
	private Vector3 trainingUnitIconPos = new Vector3 (-35.87541f, 0.0f, 21.0f);
	private Vector3 trainingTimePos = new Vector3 (0.0f, 0.0f, 29.0f);
	private Vector3 aMaxScale;
	private TweenScale tween;

	private DateTime savedServerTime;
	private SpellLevelReference spellLvlRef;

	private bool isBoost;
	private DateTime? startBoostTime;
	private DateTime? endBoostTime;
	private int boostTimeLeft;

	private int tempCreateTime;
	private UILabel objectBoostTimeLabel;

	private Transform statusLabel;
	private Transform statusBackground;
	protected Vector3 statusPos = new Vector3(0.0f, 0.0f, 18.0f);
	/// <summary>
	/// Server time of the previous boosted tick; CalculateTime subtracts it from the current time
	/// to get the real time that passed.
	/// </summary>
	private DateTime tempNetworkTime;

	public HUDButton statusImage;

	public override void PrepareAfterInit()
	{}

	/// <summary>
	/// Spawns the clickable status bubble on first access, placing it at the top tile plus
	/// statusPos. A click sends OpenPopupCreateSpell to this GameObject.
	/// </summary>
	public HUDButton StatusImage{
		get{
			if(statusImage == null){
				Transform temp = MyPoolManager.Spawn("StatusImage", false, true, new Vector3());
				temp.position = floor.TileToWorld(GetTopTile(), 0.0f);
				temp.parent = child;
								
				temp.localPosition += statusPos;
				
				statusImage = temp.GetComponent<HUDButton>();
				statusImage.Init(false, true);
				statusImage.buttonMessage.target = gameObject;
				statusImage.buttonMessage.functionName = "OpenPopupCreateSpell";
				statusLabel = statusImage.buttonMessage.transform.Find("Label");
				statusBackground = statusImage.buttonMessage.transform.Find("Background");
				
				statusLabel.localScale = Global.isTablet? new Vector3(0.22f, 0.22f, 0.22f) : new Vector3(0.25f, 0.25f, 0.25f);
				statusBackground.localScale = Global.isTablet? new Vector3(0.2f, 0.2f, 0.2f) : new Vector3(0.24f, 0.24f, 0.24f);
			}
			
			return statusImage;
		}
	}
		
	/// <summary>
	/// Returns the bubble to the pool and clears the field so the next StatusImage access spawns a
	/// fresh one.
	/// </summary>
	public void RemoveStatusImage(){
		if(statusImage != null){
			statusImage.RemoveButton();
			MyPoolManager.Despawn(statusImage.transform);
			statusImage = null;
		}
	}
	
	/// <summary>
	/// Spawns the progress bar on first access; the Remove method nulls the field, so any later
	/// access spawns a new one.
	/// </summary>
	public HUDSlider TrainingProgress{
		get{
			if(trainingProgress == null){
				Transform temp = MyPoolManager.Spawn("TrainingProgress", false, true, new Vector3());
				temp.position = floor.TileToWorld(GetTopTile(), 0.0f);
				temp.parent = child;
				
				temp.localPosition += trainingBarPos;
				
				trainingProgress = temp.GetComponent<HUDSlider>();
				trainingProgress.Init(true);
			}
			
			return trainingProgress;
		}
	}
	
	public void RemoveTrainingProgress(){
		if(trainingProgress != null){
			// Cancels the running tween first, so it no longer writes to a slider that has gone
			// back to the pool.
			LeanTween.cancel(trainingProgress.slider.gameObject);
			trainingProgress.RemoveSlider();
			MyPoolManager.Despawn(trainingProgress.transform);
			trainingProgress = null;
		}
	}
	
	public HUDImage TrainingUnitIcon{
		get{
			if(trainingUnitIcon == null){
				Transform temp = MyPoolManager.Spawn("TrainingUnitIcon", false, true, new Vector3());				
				temp.position = floor.TileToWorld(GetTopTile(), 0.0f);
				temp.parent = child;
				
				temp.localPosition += trainingUnitIconPos;
				
				trainingUnitIcon = temp.GetComponent<HUDImage>();
				trainingUnitIcon.Init(true);
				trainingUnitIcon.sprite.width = 20;
			}
			
			return trainingUnitIcon;
		}
	}
	
	public void RemoveTrainingUnitIcon(){
		if(trainingUnitIcon != null){
			trainingUnitIcon.RemoveImage();
			MyPoolManager.Despawn(trainingUnitIcon.transform);
			trainingUnitIcon = null;
		}
	}
	
	public HUDText TimeLabel{
		get{
			if(timeLabel == null){
				Transform temp = MyPoolManager.Spawn("BuildTimeLabel", false, true, new Vector3());
				temp.position = floor.TileToWorld(GetTopTile(), 0.0f);
				temp.parent = child;
				
				temp.localPosition += trainingTimePos;
				
				timeLabel = temp.GetComponent<HUDText>();
				timeLabel.Init(0);
			}
			
			return timeLabel;
		}
	}
	
	public void RemoveTimeLabel()
	{
		if(timeLabel != null){
			MyPoolManager.Despawn(timeLabel.transform);
			timeLabel = null;
		}
	}
	
	/// <summary>
	/// Stops both repeating invokes and returns every spawned HUD piece to the pool before base
	/// teardown.
	/// </summary>
	public override void Destroy()
	{
		CancelInvoke("CountDown");
		
		if(timeLabel != null){
			RemoveTimeLabel();
		}
		
		if(trainingUnitIcon != null)
		{
			RemoveTrainingUnitIcon(); 
		}
		
		if(trainingProgress != null)
		{
			RemoveTrainingProgress();
		}
		
		if (statusImage != null) 
		{
			RemoveStatusImage();
		}
		
		if(IsInvoking("BoostTimeCountDown"))
		{
			CancelInvoke("BoostTimeCountDown");
		}

		base.Destroy();
	}
	
	public int GetNumCreatingSpell(int index)
	{
		// XORing again with the same value restores the stored count, because x ^ r ^ r equals x.
		return numCreatingSpells[index] ^ UnitTrainingManager.random;
	}
	
	public void SetNumCreatingSpell(int index, int val)
	{
		numCreatingSpells[index] = val ^ UnitTrainingManager.random;
	}
	
	/// <summary>
	/// Writes the same plain value into all five slots, encoding each one.
	/// </summary>
	public void ResetNumCreatingSpell(int val)
	{
		for(int i = 0; i < numCreatingSpells.Length; i ++)
		{
			SetNumCreatingSpell(i, val);
		}
	}
	
	public override void Awake()
	{
		spriteScale = new Vector3(1f, 1f, 1f);
		spriteOffset = new Vector3(1.5f, 0, 18);
		
		savedServerTime = SFSConnector.GetCurrentServerTime();
		
		base.Awake();
	}
	
	public override void Start(){}
	
	/// <summary>
	/// Reads the layout SubSave writes: [0] types CSV, [1] counts CSV, [2] trainedTime, [3]/[4]
	/// boost start/end, [5]/[6] boosted start/end, [7]/[8] queue start/end, [9] pause time.
	/// </summary>
	public override void SubInit(JSONArray dataArr)
	{	
		if(dataArr != null)
		{
		    string[] ss = dataArr[0].Str.Split(',');
		    int[] numCreatedSpells = null; 
			int[] creatingSpells = null;
            
			ResetNumCreatingSpell(0);
		    
		    // The string "null" marks an empty queue; in that case both CSV fields are skipped and
		    // every count stays 0.
		    if(ss[0] != "null"){
				numCreatedSpells = new int[ss.Length];
				
				for(int i = 0; i < ss.Length; i++)
				{
					numCreatedSpells[i] = int.Parse(ss[i]);
				}

				ss = dataArr[1].Str.Split(',');
				creatingSpells = new int[ss.Length];
				
				for(int i = 0; i < ss.Length; i++)
				{
					creatingSpells[i] = int.Parse(ss[i]);
				}
				
				for(int i = 0; i < numCreatedSpells.Length; i++)
				{
					// Rebuilds each queue entry at the level UnitTrainingManager currently reports
					// for that type, and pairs it with the count at the same CSV position.
					spellLvlRef = SpellLevelReference.Get(numCreatedSpells[i], UnitTrainingManager.GetUnitLevel(numCreatedSpells[i]));
					
					creatingSpellQueue.Add(spellLvlRef);
					SetNumCreatingSpell(GetSpellIndex(spellLvlRef.type), creatingSpells[i]);
				}
			}
            
			startTrainingTime = Utils.ConvertStringToTime(dataArr[7].Str);
			endTrainingTime = Utils.ConvertStringToTime(dataArr[8].Str);
			pausedTime = Utils.ConvertStringToTime(dataArr[9].Str);
			
			startBoostTime = Utils.ConvertStringToTime(dataArr[3].Str);
			endBoostTime = Utils.ConvertStringToTime(dataArr[4].Str);
			
			tempStartTrainingTime = Utils.ConvertStringToTime(dataArr[5].Str);
			tempEndTrainingTime = Utils.ConvertStringToTime(dataArr[6].Str);
						
			tempNetworkTime = serverTime = SFSConnector.GetCurrentServerTime();
			
			if(!Director.Instance.IsFightScreen())
			{
				if(startBoostTime.HasValue && endBoostTime.HasValue)
				{
					// A boost older than ARMY_BUILDING_BOOST_SECONDS has expired; it is only
					// flagged here, and AfterInitForBuilding turns it off once the building is set
					// up.
					if(serverTime.Subtract(startBoostTime.Value).TotalSeconds > GameConstants.ARMY_BUILDING_BOOST_SECONDS)
					{
						shouldDisableBoost = true;
					}
					else
					{
						isBoost = true;
						
						if(Global.isOnGameScreen)
						{
							UpdateBoostTime();
						}
					}
				}
			}
			else{
				if(startBoostTime.HasValue && endBoostTime.HasValue)
				{					
					if (FightScreen.isReplay && FightScreen.playerReplayData.ContainsKey ("serverTime")) {
						// In a replay, the boost check uses the recorded server time minus
						// BattleEvent.battleTime instead of the live clock.
						serverTime =  Utils.ConvertStringToTime (FightScreen.playerReplayData.GetString ("serverTime")).Value.AddSeconds (-BattleEvent.battleTime);
					}
					
					if(serverTime.Subtract(startBoostTime.Value).TotalSeconds <= GameConstants.ARMY_BUILDING_BOOST_SECONDS)
					{
						isBoost = true;
					}
				}
			}
			
			// Read last, but the saved value sits at index 2.
			trainedTime = (int)dataArr[2].Number;
		}
	}
	
	/// <summary>
	/// Runs after SubInit. It first tears down an expired boost, then either holds the queue paused
	/// while the building is under construction or restarts the countdown from the loaded times.
	/// </summary>
	public override void AfterInitForBuilding()
	{
		if(!Director.Instance.IsFightScreen())
		{
			if(shouldDisableBoost)
			{
				DisableBoost();
				PauseCountDown();
				StopProgress();
				HideStatus();
			}
			
			if(IsInConstruction)
			{
				isPause = true;
			}
			else
			{
				isPause = false;
				CountDownTrainingTime(true);
			}
		}
		
		ShowStatus();
	}
	
	public override void BuildingDestroyEvent()
	{
		if(isBoost)
		{
			RemoveBoostAnimation();
		}
	}
	
	public override void InitDataForFightScreen()
	{
		if(isBoost)
		{
			AddBoostAnimation();
		}
	}
	
	public override void AddBuildingData(bool isReload)
	{
		if(isBoost)
		{
			AddBoostAnimation();
		}
	}
	
	public override void EventFinishBuildingFirstBuild()
	{
		ResetNumCreatingSpell(0);
	}
	
	void OpenPopupCreateSpell()
	{	
		UIManager.Instance.OpenPopupCreateSpells(this);
	}

	private void UpdateBoostTime ()
	{
		if (IsInvoking ("BoostTimeCountDown") == false && isBoost) {
			// Ticks every 0.3 s; the IsInvoking check stops a second call from starting a
			// duplicate repeat.
			InvokeRepeating ("BoostTimeCountDown", 0.0f, 0.3f);
		}
	}

	/// <summary>
	/// Binds the info panel's label, so BoostTimeCountDown also writes the remaining boost time
	/// into it; nothing happens when no boost is active.
	/// </summary>
	public override void UpdateBoostTime (UILabel boostTimeLabel)
	{
		if(isBoost){
			this.objectBoostTimeLabel = boostTimeLabel;
			
			if (IsInvoking ("BoostTimeCountDown") == false) {
				InvokeRepeating ("BoostTimeCountDown", 0.0f, 0.3f);
			}
		}
	}
	
	public override void StopUpdateBoostTime()
	{
		objectBoostTimeLabel = null;
	}
	
	public void EndBoost()
	{	
		objectBoostTimeLabel = null;
		CancelInvoke("BoostTimeCountDown");
	}
	
	private void BoostTimeCountDown ()
	{	
		// Seconds left until endBoostTime; at zero or below the boost ends on this tick.
		boostTimeLeft = (int)endBoostTime.Value.Subtract(SFSConnector.GetCurrentServerTime()).TotalSeconds;
		if (objectBoostTimeLabel != null) {
			objectBoostTimeLabel.text = Utils.GetTime (boostTimeLeft, 2);
		}
		
		if (boostTimeLeft <= 0) {
			DisableBoost();
		}
	}
	
	private void StopInvoke()
	{
		CancelInvoke ("CountDown");
	}

	/// <summary>
	/// Three outcomes: a warning if a boost is already running, a gem purchase that starts a boost
	/// from now, or the shop popup when gems are short. base.EnableBoost runs in every case.
	/// </summary>
	public override void EnableBoost()
	{
		if(isBoost)
		{
			HUDRoot.Instance.AddFlyText(new Vector3(0, 0, 0), Localization.instance.Get("FlyText_SpellFactoryIsBoosting"), Color.red);
		}
		else if (HUDUser.Instance.CanPurchase(HUDUser.UseResource.GEM, reference.boostCost))
		{
			
			// The plain countdown is cancelled before the queue times are rescaled; StartCountDown
			// then starts it again against the boosted times.
			StopInvoke ();
			HUDUser.Instance.DeductResource(HUDUser.UseResource.GEM, reference.boostCost);
				
			isBoost = true;
			startBoostTime = SFSConnector.GetCurrentServerTime ();
			endBoostTime = startBoostTime.Value.AddSeconds (GameConstants.ARMY_BUILDING_BOOST_SECONDS);
			
			if(creatingSpellQueue.Count > 0)
			{
				UpdateCreateTimeForBoost();
				
				StartCountDown ();
				
				UpdateProgress();
			}
			
			
			try
			{
				GemTracking.AddGemUsed(GemTracking.BOOST, reference.boostCost, HUDUser.Instance.GetGem (), String.Empty);
			}
			catch(ArgumentNullException ane)
			{
				Debug.LogError("ArgumentNullException "  + ane.ToString());
			}
			catch(Exception e)
			{
				Debug.LogError("Second ArgumentNullException "  + e.ToString());
			}
		}
		else
		{
			UIPopup.Instance.SetContent(UIPopup.PopupType.OPEN_SHOP_TREASURE, null);
		}
		
		base.EnableBoost();
	}
	
	public override void HideEditMode(bool hideAll = false)
	{
		if(isBoost)
		{
			HideBoostAnimation();
		}
		
		base.HideEditMode(hideAll);
	}
	
	public override void ShowEditMode(bool showAll = false)
	{
		if(isBoost)
		{
			ShowBoostAnimation();
		}
		
		base.ShowEditMode(showAll);
	}

	/// <summary>
	/// Ends the boost and converts boosted timing back to normal timing so queue progress is kept.
	/// It relies on tempEndTrainingTime being set whenever both training times are set.
	/// </summary>
	private void DisableBoost ()
	{
		isBoost = false;
		startBoostTime = null;
		endBoostTime = null;
		EndBoost();
		
		RemoveBoostAnimation();
		
		if(!IsInConstruction)
		{
			SetButtonsInfo();
		}
		
		if(IsSelected() && isValidPosition  && !Global.openingPopup)
		{
			UIObjectInfo.Instance.Show(this);
		}

		if (startTrainingTime.HasValue && endTrainingTime.HasValue) {
			
			serverTime = SFSConnector.GetCurrentServerTime();
			double differenceTime = endTrainingTime.Value.Subtract (serverTime).TotalMilliseconds;
			// Rebuilds the unboosted end from the boosted one. Example: tempEnd is 25 s away and
			// boostMultiplier is 4, so endTrainingTime becomes 100 s from now.
			double differenceTime2 = (tempEndTrainingTime.Value.Subtract (serverTime).TotalMilliseconds) * (float)boostMultiplier;
			endTrainingTime = endTrainingTime.Value.AddMilliseconds (-(float)(differenceTime - differenceTime2));
			
			// Stretches the elapsed time by boostMultiplier so the boosted progress is kept.
			// Example: a start 10 s ago moves to 40 s ago.
			double startTime = (serverTime.Subtract (startTrainingTime.Value).TotalMilliseconds);
			double startTime2 = (serverTime.Subtract (startTrainingTime.Value).TotalMilliseconds) * (float)boostMultiplier;
			startTrainingTime = startTrainingTime.Value.AddMilliseconds (-(float)(startTime2 - startTime));
			
			if(!IsInConstruction)
			{
				
				StartCountDown();
				UpdateProgress();
			}
			
			tempEndTrainingTime = null;					
		}
	}

	public override void SetButtonsInfo()
	{
		base.SetButtonsInfo();
		
		if(!Global.isViewingOther)
		{
			if(isBoost)
			{
				uiObjectInfo.Add(UIObjectInfo.ButtonType.IS_BOOSTING);
			}
			else
			{
				uiObjectInfo.Add(UIObjectInfo.ButtonType.BOOST);
			}
			
			if(level < reference.maxLevel)
			{
				uiObjectInfo.Add(UIObjectInfo.ButtonType.UPGRADE_ELIXIR);
			}
			
			uiObjectInfo.Add(UIObjectInfo.ButtonType.CREATE_SPELLS);	
		}
	}
	
	public override void SetInfoBarType()
	{
		infoBarTypes.Add(UIPopupInfo.BarType.SPELL_CAP);
		infoBarTypes.Add(UIPopupInfo.BarType.HIT_POINT);
	}

	public bool AlreadyInQueue(SpellLevelReference checkSpell)
	{
		bool inQueue = creatingSpellQueue.Contains(checkSpell);
		return inQueue;
	}
	
	/// <summary>
	/// Maps a spell type to a numCreatingSpells slot; type 18 gives slot 2. Only five slots exist,
	/// so only types 16 to 20 map inside the array.
	/// </summary>
	public int GetSpellIndex(int type)
	{
		int index = type - 16;
		return index;
	}
	
	/// <summary>
	/// Returns the position of the first entry with the same type; when no entry matches it also
	/// returns 0, the same as a match at the front.
	/// </summary>
	public int GetQueueIndex(SpellLevelReference spellLevelRef)
	{
		for(int i = 0; i < creatingSpellQueue.Count; i++)
		{
			if(creatingSpellQueue[i].type == spellLevelRef.type)
			{
				return i;
			}
		}
		
		return 0;
	}
	
	/// <summary>
	/// True when the given type is at the front of the queue, the spell currently being timed. The
	/// queue must not be empty.
	/// </summary>
	private bool IsTrainingUnit(int unitType)
	{
		if(creatingSpellQueue[0].type == unitType)
		{
			return true;
		}
		return false;
	}
	
	private void StopProgress()
	{
		LeanTween.cancel(TrainingProgress.slider.gameObject);
		if(creatingProgressImage != null) LeanTween.cancel(creatingProgressImage.gameObject);
		IsTraining = false;
		
		RemoveTrainingProgress();
		RemoveTrainingUnitIcon();
		
		RemoveTimeLabel();
	}

	/// <summary>
	/// Extends the queue time by the spell's create time. Example: createTimeMin 5 on an empty
	/// queue sets the end 300 s after now, while in boost mode with tempEndTrainingTime set it adds
	/// 300 / 4 = 75 s to the boosted end.
	/// </summary>
	public void AddSpellToQueue(SpellLevelReference spellLevelRef)
	{
		if(creatingSpellQueue.Count == 0)
		{
			startTrainingTime = SFSConnector.GetCurrentServerTime();
			endTrainingTime = startTrainingTime.Value.AddSeconds(spellLevelRef.spellRef.createTimeMin * 60);
		}
		else if(isBoost && tempEndTrainingTime.HasValue)
		{
			tempEndTrainingTime = tempEndTrainingTime.Value.AddSeconds((spellLevelRef.spellRef.createTimeMin * 60) / boostMultiplier);
		}
		else
		{
			endTrainingTime = endTrainingTime.Value.AddSeconds(spellLevelRef.spellRef.createTimeMin * 60);
		}
		
		// A type already queued only gets its count raised; a new type is appended with count 1.
		if(AlreadyInQueue(spellLevelRef))
		{
			SetNumCreatingSpell(GetSpellIndex(spellLevelRef.type), GetNumCreatingSpell(GetSpellIndex(spellLevelRef.type)) + 1);
		}
		else
		{
			creatingSpellQueue.Add(spellLevelRef);
			SetNumCreatingSpell(GetSpellIndex(spellLevelRef.type), 1);
		}
		
		// The first spell queued during a boost has no boosted end yet, so one is derived from the
		// times just set.
		if(isBoost && !tempEndTrainingTime.HasValue)
		{
			UpdateCreateTimeForBoost();
		}
		
		tempNetworkTime = SFSConnector.GetCurrentServerTime();
		CountDownTrainingTime(false);
		
		if(creatingSpellQueue.Count == 0 && GetNumCreatingSpell(GetSpellIndex(spellLevelRef.type)) == 1)
		{
			UpdateProgress();
		}

		StartCountDown();
		
		ShowStatus();
		
		GameData.EnableSaveGame();
	}
	
	/// <summary>
	/// With more than one copy queued, it drops one copy and shortens the end by a full create
	/// time. Removing the last copy of the front spell only subtracts the seconds it still had
	/// left, and resets that spell's elapsed timers.
	/// </summary>
	public void RemoveSpellFromQueue(SpellLevelReference spellLevelRef)
	{
		if(GetNumCreatingSpell(GetSpellIndex(spellLevelRef.type)) > 1)
		{
			SetNumCreatingSpell(GetSpellIndex(spellLevelRef.type), GetNumCreatingSpell(GetSpellIndex(spellLevelRef.type)) - 1);
			
			if(isBoost)
			{
				tempEndTrainingTime = tempEndTrainingTime.Value.AddSeconds(-(Mathf.Round((float)(spellLevelRef.spellRef.createTimeMin * 60 / boostMultiplier))));
			}
			else
			{
				endTrainingTime = endTrainingTime.Value.AddSeconds(-(spellLevelRef.spellRef.createTimeMin * 60));
			}
		}
		else
		{
			SetNumCreatingSpell(GetSpellIndex(spellLevelRef.type), 0);
			
			if(IsTrainingUnit(spellLevelRef.type))
			{
				if(isBoost)
				{
					// In boost mode the boosted end shrinks by the remaining time divided by
					// boostMultiplier.
					tempEndTrainingTime = tempEndTrainingTime.Value.AddMilliseconds(Mathf.Round((float)(-crtTrainingTimeSecond * 1000 / boostMultiplier)));
					startTrainingTime = startTrainingTime.Value.AddMilliseconds(Mathf.Round((float)(timePassedSeconds / boostMultiplier)));
				}
				else
				{
					endTrainingTime = endTrainingTime.Value.AddMilliseconds(-(crtTrainingTimeSecond * 1000));
					startTrainingTime = startTrainingTime.Value.AddMilliseconds(timePassedSeconds);
				}
				
				timePassedSeconds = 0;
				trainedTime = 0;
			} 
			else
			{
				if(isBoost)
				{
					tempEndTrainingTime = tempEndTrainingTime.Value.AddSeconds(-((spellLevelRef.spellRef.createTimeMin * 60) / boostMultiplier));
				}
				else
				{
					endTrainingTime = endTrainingTime.Value.AddSeconds(-(spellLevelRef.spellRef.createTimeMin * 60));
				}
			}
			
			creatingSpellQueue.Remove(spellLevelRef);
		}
		
		// An empty queue clears every training time and HUD piece, so the next AddSpellToQueue
		// starts timing from now.
		if(creatingSpellQueue.Count == 0)
		{
			startTrainingTime = null;
			endTrainingTime = null;
			tempStartTrainingTime = null;
			tempEndTrainingTime = null;
			
			StopProgress();
			StopCountDown();
		}
		else
		{
			StartCountDown ();
		}
		
		ShowStatus();
	}
	
	private void CountDown(){
		isPause = false;				
		CountDownTrainingTime(false);
	}
	
	/// <summary>
	/// Compresses the remaining queue time by boostMultiplier. Example: an end 400 s away gives
	/// tempEndTrainingTime 100 s away.
	/// </summary>
	private void UpdateCreateTimeForBoost()
	{
		if (startTrainingTime.HasValue && endTrainingTime.HasValue) {
			
			serverTime = SFSConnector.GetCurrentServerTime();
			
			double passedTime = endTrainingTime.Value.Subtract(serverTime).TotalMilliseconds / boostMultiplier / 1000;
			tempEndTrainingTime = serverTime.AddSeconds(passedTime);
						
			tempStartTrainingTime = startTrainingTime;
			
			// Moves start forward by (multiplier - 1) / multiplier of the elapsed time so that
			// elapsed × multiplier still equals the real progress. Example: started 40 s ago,
			// start moves 30 s later, and 10 s × 4 = 40 s.
			double time = (serverTime.Subtract(tempStartTrainingTime.Value).TotalMilliseconds);
			double time2 = (serverTime.Subtract(startTrainingTime.Value).TotalMilliseconds) * (float)boostMultiplier;
			startTrainingTime = startTrainingTime.Value.AddMilliseconds((float)(-(time - time2)) / boostMultiplier);
		}
	}
	
	/// <summary>
	/// Updates the timers for the front spell. Unboosted, it reads elapsed time straight from
	/// startTrainingTime. Boosted, it adds each tick's real delta × boostMultiplier to
	/// tempTimePassedSeconds and subtracts it from totalTimeLeftSecond.
	/// </summary>
	private void CalculateTime()
	{
		if (creatingSpellQueue.Count > 0) {
			float diffTime;
			
			{
				if (startTrainingTime.HasValue) {
					serverTime = SFSConnector.GetCurrentServerTime();
					
					if(isBoost)
					{
						DateTime currentServerTime = SFSConnector.GetCurrentServerTime();
						TimeSpan diffTimeSpan = currentServerTime.Subtract(tempNetworkTime);
						
						diffTime = (float)(diffTimeSpan.TotalMilliseconds * boostMultiplier);
						if(diffTime > 0)
						{
							totalTimeLeftSecond -= diffTime;
						}
					
						timePassedSeconds = (int)Mathf.Round((float)serverTime.Subtract(startTrainingTime.Value).TotalMilliseconds * boostMultiplier);
						tempTimePassedSeconds += (int)Mathf.Round(diffTime);
						
						tempNetworkTime = SFSConnector.GetCurrentServerTime();
						
						// Seconds left equals create time minus the front spell's scaled elapsed
						// time; Ceil keeps a partly elapsed second on the display.
						crtTrainingTimeDisplay = crtTrainingTimeSecond = (int)(Mathf.Ceil((float)(creatingSpellQueue[0].spellRef.createTimeMin * 60 - (tempTimePassedSeconds - trainedTime) / 1000)));
					}
					else
					{
						totalTimeLeftSecond = endTrainingTime.Value.Subtract(serverTime).TotalMilliseconds;
						timePassedSeconds = (int)serverTime.Subtract(startTrainingTime.Value).TotalMilliseconds;
						// Example: createTimeMin 2 (120 s), timePassedSeconds 50000 ms and
						// trainedTime 0 leave 120 - 50 = 70 s.
						crtTrainingTimeDisplay = crtTrainingTimeSecond = (int)(Mathf.Round((float)(creatingSpellQueue[0].spellRef.createTimeMin * 60 - (timePassedSeconds - trainedTime) / 1000)));
					}
					
					
				}
			}
		}
	}

	/// <summary>
	/// With isReload true it only restarts or stops the repeating countdown. Otherwise it is one
	/// tick: recompute the times, release any finished spells, and refresh the labels.
	/// </summary>
	private void CountDownTrainingTime(bool isReload)
	{
		
		// Other players' bases and battle screens never run this building's timer.
		if(Global.isViewingOther || Global.isOnFightScreen || Global.loadingOpponent) return;
		
		serverTime = SFSConnector.GetCurrentServerTime();
		
		if(isReload)
		{
			if(creatingSpellQueue.Count > 0)
			{
				UpdateProgress();
				
				StartCountDown();
			}
			else
			{
				StopCountDown();
			}
		}
		else
		{
			if (startTrainingTime.HasValue && endTrainingTime.HasValue) {
				
				if (creatingSpellQueue.Count > 0) {
					
					CalculateTime();
					
					if(crtTrainingTimeSecond <= 0){
						AddSpellToReadyList(isReload);
					}
																		
					UpdatePopupTrainingTime();
					if(Global.isViewingOther == false)
					{
						TimeLabel.label.text = GetCrtUnitTrainingTimeLeft();					
					}
				} 
				else 
				{
					StopCountDown ();
					
					
				}
				
			} 
			else 
			{
				StopCountDown ();
			}
			
		}
	}
	
	/// <summary>
	/// Spends the front spell's elapsed seconds on queued copies in order. Example: 130 s elapsed
	/// and two copies of a 60 s spell release both, leave 10 s and add 120000 ms to trainedTime.
	/// </summary>
	private void AddSpellToReadyList(bool isReload)
	{
		int remaining = GetUnitCrtTrainingTime();
		
		for(int i = 0; i < creatingSpellQueue.Count; i++)
		{
			// The count n is read once before the loop, so decrements made by AddToReadySpellQueue
			// do not shorten this pass.
			for(int j = 0, n = GetNumCreatingSpell(GetSpellIndex(creatingSpellQueue[i].type)); j < n; j++)
			{
				tempCreateTime = creatingSpellQueue[i].spellRef.createTimeMin * 60;
				if(remaining >= tempCreateTime)
				{
					remaining -= tempCreateTime;
					trainedTime += tempCreateTime * 1000;
					
					AddToReadySpellQueue(creatingSpellQueue[i]);
				}
				
				if(remaining <= 0){ break; }					
			}
			
		}
		
		// add let this class can remove or add new SpellLevelReference into creatingSpellQueue for anytime.
		// it will fix iteration crash bug
		if(tempQueue.Count > 0){
			foreach(SpellLevelReference spelltemp in tempQueue){
				creatingSpellQueue.Remove(spelltemp);
			}
			
			tempQueue.Clear();
		}
		
		if(creatingSpellQueue.Count == 0)
		{
			// totalTimeLabel and creatingTimeLabel are both set only while the create-spells popup
			// is bound, so together they stand for "popup open".
			if(totalTimeLabel != null && creatingTimeLabel != null)
			{
				UIPopup.Instance.popupCreateSpells.HideCreatingSpellList();
				StopProgress();
			}
		}
		
		if(totalTimeLabel != null && creatingTimeLabel != null)
		{
			UIPopup.Instance.popupCreateSpells.UpdateReadySpells();
			UIPopup.Instance.popupCreateSpells.UpdateAvaiableSpellList();
		}
		
		if (UIPopup.Instance != null) 
		{
			Popup popupCancel = UIPopup.Instance.GetOpeningPopup(UIPopup.PopupType.CANCEL_SPELL);
			
			if(popupCancel != null){
				popupCancel.ClosePopup();
			}
		}
		
		StartCountDown ();
		
		ShowStatus();
	}
		
	/// <summary>
	/// Whole seconds elapsed on the front spell since the last release; integer division drops the
	/// partial second.
	/// </summary>
	private int GetUnitCrtTrainingTime()
	{
		return (timePassedSeconds - trainedTime) / 1000;
	}
	
	/// <summary>
	/// Both boost values are reset here from tempEndTrainingTime and startTrainingTime, scaled by
	/// boostMultiplier, so later CalculateTime ticks add only the deltas on top.
	/// </summary>
	private void StartCountDown(){
		if(!Director.Instance.IsFightScreen() && !Global.isViewingOther)
		{
			if(isBoost){
				if (startTrainingTime.HasValue) {
					serverTime = tempNetworkTime = SFSConnector.GetCurrentServerTime();
					totalTimeLeftSecond = (int)Mathf.Round((float)tempEndTrainingTime.Value.Subtract(serverTime).TotalMilliseconds) * boostMultiplier;
					tempTimePassedSeconds = serverTime.Subtract(startTrainingTime.Value).TotalMilliseconds * boostMultiplier;
				}
			}
			
			CalculateTime();
			
			UpdateProgress();
			IsTraining = true;

			if(!IsInvoking("CountDown")){
				// A 0.1 s repeat; the IsInvoking check prevents stacking when StartCountDown is
				// called again.
				InvokeRepeating("CountDown", 0.0f, 0.1f);
			}
		}

	}
	
	/// <summary>
	/// Clears trainedTime and every time field along with the invoke, so it leaves no queue timing
	/// to resume from.
	/// </summary>
	private void StopCountDown(){
		totalTimeLeftSecond = 0;
		trainedTime = 0;
		startTrainingTime = null;
		endTrainingTime = null;
		tempStartTrainingTime = null;
		tempEndTrainingTime = null;
		
		CancelInvoke("CountDown");
	}
	
	/// <summary>
	/// Sets each slider to the current fraction, then tweens it to 1.0 over the seconds left.
	/// Example: 70 s left while boosted tweens over 70 / 4 = 17 s in integer division.
	/// </summary>
	public void UpdateProgress()
	{
		if(!Director.Instance.IsFightScreen() && !Global.isViewingOther)
		{
			if (totalTimeLeftSecond > 0 && creatingSpellQueue.Count > 0) {
				TrainingUnitIcon.Show();
				TrainingProgress.Show();
				TimeLabel.Show();
				
				// The front spell's type indexes SoldierReference.unitTrainingSpriteName directly.
				TrainingUnitIcon.ChangeSprite(SoldierReference.unitTrainingSpriteName[creatingSpellQueue[0].type]);				               

				LeanTween.cancel(trainingProgress.slider.gameObject);
				trainingProgress.slider.value = GetCurrentProgress();
				
				LeanTween.cancel(trainingProgress.slider.gameObject);
				
				if(isBoost)
				{
					LeanTween.value(trainingProgress.slider.gameObject, DoUpdateProgress, trainingProgress.slider.value, 1.0f, (float)(crtTrainingTimeSecond / boostMultiplier));
				}
				else
				{
					LeanTween.value(trainingProgress.slider.gameObject, DoUpdateProgress, trainingProgress.slider.value, 1.0f, (float)(crtTrainingTimeSecond));
				}				
				
				TimeLabel.label.text = GetCrtUnitTrainingTimeLeft();
				if(creatingProgressImage != null){
					LeanTween.cancel(creatingProgressImage.gameObject);
					creatingProgressImage.value = GetCurrentProgress();
					LeanTween.cancel(creatingProgressImage.gameObject);
					
					if(isBoost)
					{
						LeanTween.value(creatingProgressImage.gameObject, DoUpdatePopupProgress, creatingProgressImage.value, 1.0f, (float)(crtTrainingTimeSecond / boostMultiplier));
					}
					else
					{
						LeanTween.value(creatingProgressImage.gameObject, DoUpdatePopupProgress, creatingProgressImage.value, 1.0f, (float)(crtTrainingTimeSecond));
					}					
				}
				
			} else {
				RemoveTrainingProgress();
				RemoveTrainingUnitIcon();
				RemoveTimeLabel();
			}
		}
	}

	private void DoUpdateProgress(float updateVal){
		TrainingProgress.slider.value = updateVal;
	}
	
	private void DoUpdatePopupProgress(float updateVal){
		creatingProgressImage.value = updateVal;
	}
	
	/// <summary>
	/// Fraction of the front spell done. Example: a 120 s spell with 70 s left gives 50 / 120 ≈
	/// 0.42. The queue must not be empty.
	/// </summary>
	public virtual float GetCurrentProgress()
	{
		return (float)GetCrtCreatingTimePassed() / (float)GetCrtTimeReq();
	}

	public void UpdatePopupTrainingTime()
	{
		if(totalTimeLabel != null && creatingTimeLabel != null)
		{
			totalTimeLabel.text = GetTrainingTimeLeft();
			creatingTimeLabel.text = GetCrtUnitTrainingTimeLeft();
			
			if(UIPopup.Instance.popupCreateSpells != null)
			{
				UIPopup.Instance.popupCreateSpells.UpdateFinishNowPrice();
			}
		}
	}
	
	public string GetTrainingTimeLeft()
	{
		if (totalTimeLeftSecond > 0) {
			// totalTimeLeftSecond is in milliseconds, so it is converted to seconds and rounded up
			// before formatting.
			return Utils.GetTime ((int)Mathf.Ceil((float)totalTimeLeftSecond / 1000), 2);
		} else {
			return null;
		}
	}
	
	int GetCrtCreatingTimePassed(){
		return GetCrtTimeReq() - crtTrainingTimeSecond;
	}
	
	int GetCrtTimeReq(){
		return creatingSpellQueue[0].spellRef.createTimeMin * 60;
	}
	
	public string GetCrtUnitTrainingTimeLeft()
	{
		if (crtTrainingTimeDisplay > 0) {
			return Utils.GetTime (crtTrainingTimeDisplay, 2);
		} else {
			return null;
		}
	}
	
	/// <summary>
	/// Hands every queued copy to the current screen at once and empties the queue; StopCountDown
	/// runs first so no tick can release a spell twice.
	/// </summary>
	public void FinishNow()
	{
		StopCountDown();

		foreach(SpellLevelReference spell in creatingSpellQueue)
		{
			for(int i = 0; i < GetNumCreatingSpell(GetSpellIndex(spell.type)); i++)
			{
				Director.Instance.currentScreen.AddSpell(spell.type);
			}
        }

		tempQueue.Clear();
		creatingSpellQueue.Clear();
		
		ResetNumCreatingSpell(0);

		StopProgress();
		
		ShowStatus();
	}
	
	/// <summary>
	/// Moves one copy to the ready spells. An entry whose count drops to zero is only staged in
	/// tempQueue, because the caller is still iterating creatingSpellQueue.
	/// </summary>
	public void AddToReadySpellQueue(SpellLevelReference spellLevelRef)
	{
		SetNumCreatingSpell(GetSpellIndex(spellLevelRef.type), GetNumCreatingSpell(GetSpellIndex(spellLevelRef.type)) - 1);		
		
		// Delete the item though it is the last of this SpellLevelReference in the list
		if(GetNumCreatingSpell(GetSpellIndex(spellLevelRef.type)) == 0)
		{
			tempQueue.Add(spellLevelRef);
		}		
		
		if(totalTimeLabel != null && creatingTimeLabel != null)
		{
			UIPopup.Instance.popupCreateSpells.RemoveCurrentCreatingSpell();
			UIPopup.Instance.popupCreateSpells.UpdateUnitInfo(false);
		}
		
		Director.Instance.currentScreen.AddSpell(spellLevelRef.type);
	}
	
	public int CountCreatingSpell()
	{
		int result = 0;
		
		for(int i = 0; i < creatingSpellQueue.Count; i++)
		{
			result += GetNumCreatingSpell(GetSpellIndex(creatingSpellQueue[i].type));
		}
		
		return result;
	}
	
	public int CountReadySpell()
	{
		return Director.Instance.currentScreen.CurrentNumSpell();
	}
	
	/// <summary>
	/// Records pausedTime so ResumeCountDown can keep the elapsed part of the queue across the
	/// pause.
	/// </summary>
	private void PauseCountDown()
	{
		isPause = true;
		pausedTime = SFSConnector.GetCurrentServerTime();
		
		StopProgress();
		CancelInvoke("CountDown");
	}
	
	/// <summary>
	/// While upgrading, the queue is paused and the boost ends; DisableBoost converts the times
	/// back first, so the pause covers unboosted times.
	/// </summary>
	public override void UpgradeBuildingCallback ()
	{
		PauseCountDown ();

		StopProgress ();

		HideStatus ();

		if (isBoost) {
			DisableBoost ();
			SetButtonsInfoWhenUpgrade();
		}
	}
	
	public override bool IsBoosting()
	{
		return isBoost;
	}
	
	public override void FinishBuildingCallback ()
	{
		PrepareAfterInit();
		ResumeCountDown ();
		ShowStatus ();
	}
	
	public override void CancelUpgradeCallback (bool isRemoved = false)
	{
		if (isRemoved == false) {
			ResumeCountDown ();
			ShowStatus ();
			
			if (isBoost) {
				AddBoostAnimation ();
			}
		}
	}

	/// <summary>
	/// On a change only, it shifts the level and name labels by offsetWhenHaveProgressBar to make
	/// room for the bar; nothing moves during construction.
	/// </summary>
	public bool IsTraining {
		get {
			return isTraining;
		}
		set {
			
			if(isTraining != value){
				isTraining = value;
				
				if(IsInConstruction == false){
					LevelLabel.transform.position = buildingPrefab.transform.position + buildingPrefab.namePosition;
					LevelLabel.transform.localPosition += value? levelPos + offsetWhenHaveProgressBar : levelPos;
					
					NameLabel.transform.position = buildingPrefab.transform.position + buildingPrefab.namePosition;
					NameLabel.transform.localPosition += value? namePos + offsetWhenHaveProgressBar : namePos;
				}
			}
		}
	}
	
	/// <summary>
	/// Keeps the queue's total length and the elapsed part at the moment of pause. Example: 60 s
	/// elapsed of a 300 s queue gives start = now - 60 s and end = start + 300 s. pausedTime must
	/// be set whenever both training times are.
	/// </summary>
	private void ResumeCountDown()
	{
		serverTime = SFSConnector.GetCurrentServerTime();
				
		isPause = false;
		// fix pause training bug
		if(endTrainingTime.HasValue && startTrainingTime.HasValue)
		{
			int totalSeconds = (int)(endTrainingTime.Value.Subtract(startTrainingTime.Value).TotalSeconds);
			
			startTrainingTime = serverTime.AddSeconds(-(int)(pausedTime.Value.Subtract(startTrainingTime.Value).TotalSeconds));
			endTrainingTime = startTrainingTime.Value.AddSeconds(totalSeconds);
			
			if(isBoost)
			{
				UpdateCreateTimeForBoost();
				
				StartCountDown();

				UpdateProgress();

				IsTraining = true;
			}
			else
			{
				CountDownTrainingTime (true);
			}
		}
	}
		
	/// <summary>
	/// Replaces every entry whose type matches with the given reference; the counts stay as they
	/// are.
	/// </summary>
	public void ChangeListCreatingSpell(SpellLevelReference mSpellLevelRef)
	{		
		for(int i = 0; i < creatingSpellQueue.Count; i++)
		{
			if(creatingSpellQueue[i].type == mSpellLevelRef.type)
			{
				creatingSpellQueue[i] = mSpellLevelRef;
			}
		}	
	}
	
	/// <summary>
	/// The bubble appears only on the player's own base, for an idle building with nothing queued.
	/// It reads "TextFull" when CountReadySpell equals level and "TextCreate" otherwise.
	/// </summary>
	public override void ShowStatus()
	{	
		if(!(Director.Instance.currentScreen as FightScreen) && !(Director.Instance.currentScreen as ViewOtherScreen) && !isUpgrading && !isNewBuilding && startBuildTime == null && !IsSelected() && CountCreatingSpell() <= 0 && !isDestroyed)
		{				
			if(CountReadySpell() == level)
			{
				StatusImage.Show();
				
				StatusImage.SetText(Localization.instance.Get("TextFull"));
				Utils.ResizeTopStatusBackground(statusLabel.GetComponent<UILabel>(), statusBackground.GetComponent<UISprite>());
			} 
			else 
			{
				StatusImage.Show();
				
				StatusImage.SetText(Localization.instance.Get("TextCreate"));
				Utils.ResizeTopStatusBackground(statusLabel.GetComponent<UILabel>(), statusBackground.GetComponent<UISprite>());
			}
		}
		else
		{
			HideStatus();
		}
	}
	
	public void HideStatus()
	{
		// Checks the field rather than the property, so hiding never spawns a bubble.
		if(statusImage != null) StatusImage.Hide();
	}

	/// <summary>
	/// Other states leave the bubble as it is.
	/// </summary>
	public override void SetStatusLabel (TileObject.State newState)
	{
		switch (newState) {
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
	
    /// <summary>
    /// The HUD pieces are moved aside instead of despawned, so their progress and tweens remain for
    /// ExitEditMode.
    /// </summary>
    public override void EnterEditMode()
    {
        if(trainingProgress != null)
        {
            trainingProgress.MoveOutOfView();
        }

        if(trainingUnitIcon != null)
        {
            trainingUnitIcon.MoveOutOfView();
        }

        if(timeLabel != null)
        {
            timeLabel.MoveOutOfView();
        }
        
        base.EnterEditMode();
    }

    public override void ExitEditMode()
    {
        if(trainingProgress != null)
        {
            trainingProgress.MoveBackToView();
        }

        if(trainingUnitIcon != null)
        {
            trainingUnitIcon.MoveBackToView();
        }

        if(timeLabel != null)
        {
            timeLabel.MoveBackToView();
        }

        base.ExitEditMode();
    }

    /// <summary>
    /// Writes the ten entries at the indices SubInit reads: parallel types and counts CSVs,
    /// trainedTime, then seven times in a fixed date-time format or "null".
    /// </summary>
    public override JSONArray SubSave()
    {
        StringBuilder sb = new StringBuilder();
        StringBuilder sb2 = new StringBuilder();

        for(int i = 0; i < creatingSpellQueue.Count; i++)
        {
            sb.Append (creatingSpellQueue[i].type);
            
            sb2.Append (GetNumCreatingSpell(GetSpellIndex(creatingSpellQueue[i].type)));

            // Commas go between items only, so int.Parse in SubInit never meets an empty field.
            if(i < creatingSpellQueue.Count - 1 )
            {
                sb.Append (",");     
                sb2.Append (",");
            }
        }

        JSONArray newBuildingArray = new JSONArray();

        if(creatingSpellQueue.Count > 0)
        {
            newBuildingArray.Add(sb.ToString());
            newBuildingArray.Add(sb2.ToString());
            newBuildingArray.Add(trainedTime);
        }
        else
        {
            // Writing "null" for an empty queue matches the check in SubInit that skips parsing.
            newBuildingArray.Add("null");
            newBuildingArray.Add("null");
            newBuildingArray.Add(0);
        }

        if (startBoostTime.HasValue) {
            newBuildingArray.Add(startBoostTime.Value.ToString("yyyy/MM/dd HH:mm:ss"));
        }
        else{
            newBuildingArray.Add("null");
        }
        

        if (endBoostTime.HasValue) {
            newBuildingArray.Add(endBoostTime.Value.ToString("yyyy/MM/dd HH:mm:ss"));
        }
        else{
            newBuildingArray.Add("null");
        }
        

        if (tempStartTrainingTime.HasValue) {
            newBuildingArray.Add(tempStartTrainingTime.Value.ToString("yyyy/MM/dd HH:mm:ss"));
        }
        else{
            newBuildingArray.Add("null");
        }

        if (tempEndTrainingTime.HasValue) {
            newBuildingArray.Add(tempEndTrainingTime.Value.ToString("yyyy/MM/dd HH:mm:ss"));
        }
        else{
            newBuildingArray.Add("null");
        }

        if (startTrainingTime.HasValue) {
            newBuildingArray.Add(startTrainingTime.Value.ToString("yyyy/MM/dd HH:mm:ss"));
        }
        else{
            newBuildingArray.Add("null");
        }

        if (endTrainingTime.HasValue) {
            newBuildingArray.Add (endTrainingTime.Value.ToString ("yyyy/MM/dd HH:mm:ss"));
        } else {
            newBuildingArray.Add ("null");
        }

        if (pausedTime.HasValue) {
            newBuildingArray.Add (pausedTime.Value.ToString ("yyyy/MM/dd HH:mm:ss"));
        } else {
            newBuildingArray.Add ("null");
        }

        return newBuildingArray;
    }
}
