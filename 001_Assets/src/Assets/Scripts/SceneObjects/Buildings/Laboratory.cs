/*
 * Runs the laboratory building, which researches one spell or soldier level at a time against
 * server time. UpgradeItem, or SubInit when a save is loaded, sets the target reference and the
 * start and end times. A repeating one-second CountDown then recomputes the seconds left,
 * refreshes the floating time label and any bound popup, and calls FinishUpgrade at zero;
 * FinishUpgrade applies the new level, clears the state and hides the HUD. The HUD widgets are
 * spawned from a pool the first time their properties are read and despawned by the Remove
 * methods. While the building itself is built or upgraded, research is paused and later shifted
 * forward by the time that was left.
 */
using UnityEngine;
using System;
using Boomlagoon.JSON;

public class Laboratory : BuildingAnimation
{    
    /// <summary>
    /// Both are null when no research runs. During a pause, startTime holds the moment of pausing,
    /// so endTime minus startTime is the time that was left.
    /// </summary>
    public DateTime?		startTime;
    public DateTime?		endTime;
    /// <summary>
    /// UpgradeItem and SubInit set only one of these two at a time, and isSpell picks which one the
    /// timing, sprite and naming code read.
    /// </summary>
    public SpellLevelReference	upgradingSpell;
    public SoldierLevelReference	upgradingSoldier;
	
	/// <summary>
	/// A non-null totalTimeLabel marks the research popup as bound. finishNowGemLabel is written
	/// beside it with no check of its own, so the two must be set together.
	/// </summary>
	public UILabel			totalTimeLabel;
	public UILabel			finishNowGemLabel;
	
	
	/// <summary>
	/// Each of these is added to a widget's local position after the widget is placed at the world
	/// position of the top tile.
	/// </summary>
	protected Vector3		trainingBarPos = new Vector3(-25.18787f, -1.989998f, 20f);
    protected Vector3		trainingUnitIconPos = new Vector3(-35.87541f, 0f, 21f);
    protected Vector3		trainingTimePos = new Vector3(0f, 0f, 29f);
    /// <summary>
    /// Extra lift for the name and level labels while training, so they sit clear of the progress
    /// bar.
    /// </summary>
    protected Vector3		offsetWhenHaveProgressBarLab = new Vector3(0f, 0f, 25f);
    protected Vector3		statusPos = new Vector3(0f, 0f, 18f);
	
	DateTime 	        	serverTime;
    public HUDImage			trainingUnitIcon;
    public HUDSlider		trainingProgress;
    public HUDText			timeLabel;
    public bool		        isSpell = false;
	/// <summary>
	/// Last computed seconds until endTime; it can be zero or negative. Progress, the gem price and
	/// the time strings all read it.
	/// </summary>
	int						timeleftSeconds;
	/// <summary>
	/// Set while the building is under construction or being upgraded; ResumeCountDown acts only
	/// while this is true.
	/// </summary>
	bool					isPause = false;
	/// <summary>
	/// Keeps the AnimateActive colour loop running; once false, the loop stops at its next turn.
	/// </summary>
	bool					isActiveLight = false;
	
	bool					isTraining = false;
	
	HUDButton				statusImage;
	Transform				statusLabel;
	Transform				statusBackground;
	
	bool					allUnitsMaxLevel = false;
	
	public override void PrepareAfterInit()
	{
		// Clearing the flag ends any running glow loop; FinishBuildingCallback also calls this.
		isActiveLight = false;
		colorAnimateSeconds = 1.5f;
	}
	
	public bool IsTraining
	{
		get
		{
			return isTraining;	
		}
		// The setter resets each label to the name anchor's world position before adding an
		// offset, so setting it repeatedly never stacks the lift. Labels are left alone during
		// construction.
		set
		{
			isTraining = value;
			if(!IsInConstruction)
			{
				LevelLabel.transform.position = buildingPrefab.transform.position 
					+ buildingPrefab.namePosition;
				LevelLabel.transform.localPosition += (value == true)?levelPos + offsetWhenHaveProgressBarLab:levelPos;
				
				NameLabel.transform.position = buildingPrefab.transform.position 
					+ buildingPrefab.namePosition;
				NameLabel.transform.localPosition += (value == true)?namePos + offsetWhenHaveProgressBarLab:namePos;
			}
		}
	}
	
	/// <summary>
	/// Matches the type against whichever reference is set; with both null it returns false.
	/// </summary>
	public bool IsUpgradingThis(int type)
	{
		if(upgradingSpell != null && upgradingSpell.type == type)
			return true;
		if(upgradingSoldier != null && upgradingSoldier.type == type)
			return true;
		return false;
	}
	
	/// <summary>
	/// Forms a loop with AnimateActiveFadeIn. Each tween calls the other method by name on this
	/// gameObject when it ends, until isActiveLight is false. Background types other than these
	/// three start no tween, so the loop ends.
	/// </summary>
	public void AnimateActive()
    {
		if(!isActiveLight)
			return;
		switch(floor.GetCurrentBackgroundType())
		{
		case Floor.BG_Type.LEVEL1 : SpriteManager.ColorTo(buildingPrefab.buildingAssets, 
                                    new Color(0.7f, 0.7f, 0.7f, 1f),
                                    colorAnimateSeconds,
                                    gameObject, "AnimateActiveFadeIn", false);
									break;
		case Floor.BG_Type.LEVEL2 : SpriteManager.ColorTo(buildingPrefab.buildingAssets, 
                                    new Color(0.7f, 0.7f, 0.7f, 1f),
                                    colorAnimateSeconds,
                                    gameObject, "AnimateActiveFadeIn", false);
									break;
		case Floor.BG_Type.LEVEL3 : SpriteManager.ColorTo(buildingPrefab.buildingAssets, 
                                    new Color(0.5215f, 0.619f, 1f, 1f),
                                    colorAnimateSeconds,
                                    gameObject, "AnimateActiveFadeIn", false);
									break;
		}
    }
    
    public void AnimateActiveFadeIn()
    {
        SpriteManager.ColorTo(buildingPrefab.buildingAssets,
                              currentColor,
                              colorAnimateSeconds,
                              gameObject, "AnimateActive", false);
    }
	
	/// <summary>
	/// Uses the fields rather than the properties, so only widgets that already exist are moved and
	/// none are spawned.
	/// </summary>
	public override void EnterEditMode()
	{
		if(trainingProgress != null)
			trainingProgress.MoveOutOfView();
		if(trainingUnitIcon != null)
			trainingUnitIcon.MoveOutOfView();
		if(timeLabel != null)
			timeLabel.MoveOutOfView();
		base.EnterEditMode();
	}
	
	public override void ExitEditMode()
	{
		if(trainingProgress != null)
			trainingProgress.MoveBackToView();
		if(trainingUnitIcon != null)
			trainingUnitIcon.MoveBackToView();
		if(timeLabel != null)
			timeLabel.MoveBackToView();
		base.ExitEditMode();
	}
	
	/// <summary>
	/// The glow is started only when the building is not selected; SetStatusLabel restarts it on
	/// PLACED.
	/// </summary>
	public void StartLaboratoryWork()
	{
		isActiveLight = true;
		IsTraining = true;
		if (!IsSelected())
		AnimateActive();
	}
	
	public void FinishLaboratoryWork()
	{
		IsTraining = false;
		isActiveLight = false;
	}
	
	public override void SubUpdateWhenSelect ()
	{
	}
	
	/// <summary>
	/// Spawned on first use. A click sends OpenPopupResearch to this gameObject. The label and
	/// background transforms are cached for ShowStatus to resize, and they are scaled slightly
	/// smaller on tablets.
	/// </summary>
	public HUDButton StatusImage
	{
		get
		{
			if(statusImage == null)
			{
				Transform temp = MyPoolManager.Spawn("StatusImage", false);
				temp.position = floor.TileToWorld(GetTopTile());
				temp.parent = child;
				temp.localPosition += statusPos;
				
				statusImage = temp.GetComponent<HUDButton>();
				statusImage.Init(false, true);
				statusImage.buttonMessage.target = gameObject;
				statusImage.buttonMessage.functionName = "OpenPopupResearch";
				
				statusLabel = statusImage.buttonMessage.transform.Find("Label");
				statusBackground = statusImage.buttonMessage.transform.Find("Background");
				statusLabel.localScale = Global.isTablet ? new Vector3(0.22f, 0.22f, 0.22f) : new Vector3(0.25f, 0.25f, 0.25f);
				statusBackground.localScale = Global.isTablet ? new Vector3(0.2f, 0.2f, 0.2f) : new Vector3(0.24f, 0.24f, 0.24f);
			}
			return statusImage;
		}
	}

	/// <summary>
	/// Clearing the field makes the next read of StatusImage spawn a fresh button.
	/// </summary>
	public void RemoveStatusImage()
	{
		if(statusImage != null)
		{
			statusImage.RemoveButton();
			MyPoolManager.Despawn(statusImage.transform);
			statusImage = null;
		}
	}

	public HUDSlider TrainingProgress
	{
		get
		{
			if(trainingProgress == null)
			{
				Transform temp = MyPoolManager.Spawn("TrainingProgress", false);
				temp.position = floor.TileToWorld(GetTopTile());
				temp.parent = child;
				temp.localPosition += trainingBarPos;
				
				trainingProgress = temp.GetComponent<HUDSlider>();
				trainingProgress.Init(true);
			}
			return trainingProgress;
		}
	}

	public void RemoveTrainingProgress()
	{
		if(trainingProgress != null)
		{
			// Tweens on the widget are cancelled before it returns to the pool.
			LeanTween.cancel(trainingProgress.gameObject);
			trainingProgress.RemoveSlider();
			MyPoolManager.Despawn(trainingProgress.transform);
			trainingProgress = null;
		}
	}
    
	public HUDImage TrainingUnitIcon
	{
		get
		{
			if(trainingUnitIcon == null)
			{
				Transform temp = MyPoolManager.Spawn("TrainingUnitIcon", false);
				temp.position = floor.TileToWorld(GetTopTile());
				temp.parent = child;
				temp.localPosition += trainingUnitIconPos;
				
				trainingUnitIcon = temp.GetComponent<HUDImage>();
				trainingUnitIcon.Init(true);
				// Fixed icon width for whatever sprite UpdateProgress assigns.
				trainingUnitIcon.sprite.width = 20;
			}
			return trainingUnitIcon;
		}
	}

	public void RemoveTrainingUnitIcon()
	{
		if(trainingUnitIcon != null)
		{
			trainingUnitIcon.RemoveImage();
			MyPoolManager.Despawn(trainingUnitIcon.transform);
			trainingUnitIcon = null;
		}
	}

	public HUDText TimeLabel
	{
		get
		{
			if(timeLabel == null)
			{
				Transform temp = MyPoolManager.Spawn("BuildTimeLabel", false);
				temp.position = floor.TileToWorld(GetTopTile());
				temp.parent = child;
				temp.localPosition += trainingTimePos;
				
				timeLabel = temp.GetComponent<HUDText>();
				timeLabel.Init(0f);
			}
			return timeLabel;
		}
	}

	public void RemoveTimeLabel()
	{
		if(timeLabel != null)
		{
			MyPoolManager.Despawn(timeLabel.transform);
			timeLabel = null;
		}
	}
	
	/// <summary>
	/// The repeating CountDown is cancelled first. Otherwise a later tick could read TimeLabel and
	/// spawn a new widget after the others were despawned.
	/// </summary>
	public override void Destroy()
	{
		CancelInvoke("CountDown");
		if(trainingProgress != null)
		{
			LeanTween.cancel(trainingProgress.slider.gameObject);
		}
		
		if(timeLabel != null)
		{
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
		
		if(statusImage != null)
		{
			RemoveStatusImage();
		}
		
		base.Destroy();
	}
	
	public override void Awake()
    {
		spriteScale = new Vector3(1f, 1f, 1f);
        spriteOffset = new Vector3(0f, 0f, 18.5f);
		base.Awake();
    }
	
	/// <summary>
	/// Nothing is added when viewing another player's base. The upgrade button appears only below
	/// max level; the research button appears at every level.
	/// </summary>
	public override void SetButtonsInfo()
	{
		base.SetButtonsInfo();
		if(!Global.isViewingOther)
		{
			if(level < reference.maxLevel)
			uiObjectInfo.Add(UIObjectInfo.ButtonType.UPGRADE_ELIXIR);
			uiObjectInfo.Add(UIObjectInfo.ButtonType.RESEARCH);
		}
	}
	
	public override void SetInfoBarType ()
	{
		infoBarTypes.Add(UIPopupInfo.BarType.HIT_POINT);
	}
	
	void OpenPopupResearch()
	{
		UIManager.Instance.OpenPopupResearch(this);
	}
	
	/// <summary>
	/// Clears all research state. After this, SubSave returns null and IsUpgradingThis returns
	/// false.
	/// </summary>
	private void StopCountDown()
    {
        startTime = null;
		endTime = null;
		upgradingSpell = null;
		upgradingSoldier = null;
		
        CancelInvoke("CountDown");
    }
	
    private void StartCountDown()
    {
		StartLaboratoryWork();
		// UpgradeItem and ResumeCountDown both end here, so this guard keeps a second repeating
		// invoke from stacking.
		if (!IsInvoking("CountDown"))
		{
			InvokeRepeating("CountDown", 0.0f, 1.0f);
		}
    }
    
    private void CountDown()
    {
        CountDownUpgradingTime();
    }
	
	/// <summary>
	/// Example: endTime 10:00:00 and server time 09:58:30 give 90 seconds, shown with two time
	/// units. At zero or below, FinishUpgrade runs. isReload restarts the progress tween and is
	/// used on load and on resume. Nothing happens when viewing others or in a fight.
	/// </summary>
	private void CountDownUpgradingTime(bool isReload = false)
	{
		if (Global.isViewingOther || Global.isOnFightScreen) {
			return;
		}
		serverTime = SFSConnector.GetCurrentServerTime();
		if(startTime.HasValue && endTime.HasValue)
		{
			timeleftSeconds = (int)endTime.Value.Subtract(serverTime).TotalSeconds;
			TimeLabel.label.text = GetUpgradingTimeLeft(2);
			if(timeleftSeconds <= 0)
			{
				FinishUpgrade();
			}
		}
		// After FinishUpgrade, timeleftSeconds is at most zero, so a finished research never
		// restarts the bar.
		if(isReload && timeleftSeconds > 0)
		{
			UpdateProgress();
		}
		// Runs even with no research, so a bound popup always shows the latest value.
		UpdatePopupUpgradingTime();
	}
	
	public void UpdatePopupUpgradingTime()
	{
		if(totalTimeLabel != null)
		{
			totalTimeLabel.text = GetUpgradingTimeLeft(4);
			finishNowGemLabel.text = UIShop.CalcTimeToGem(timeleftSeconds).ToString();
		}
	}
	
	/// <summary>
	/// Elapsed time divided by total time. Example: a 2-hour research is 7200 s; with 1800 s left,
	/// 5400/7200 gives 0.75.
	/// </summary>
	public virtual float GetCurrentProgress()
	{
		return (float)this.GetCrtUpgrateTime() / (float)this.GetUpgradeTimeReq();
	}
	
	/// <summary>
	/// Reads the properties, so missing widgets are spawned just to be hidden.
	/// </summary>
	private void StopProgress()
	{
		LeanTween.cancel(TrainingProgress.slider.gameObject);
		
		TrainingUnitIcon.Hide();
		TrainingProgress.Hide();
		TimeLabel.Hide();
	}
	
	/// <summary>
	/// Sets the slider to the current fraction, then tweens it to 1 over the remaining seconds. The
	/// bar fills in real time with no per-frame code. Spell and soldier icons both come from
	/// SoldierReference's sprite table.
	/// </summary>
	private void UpdateProgress()
	{
		if (Director.Instance.IsFightScreen() || Global.isViewingOther) {
			return;
		}
		if(timeleftSeconds > 0)
		{
			TrainingUnitIcon.Show();
			TrainingProgress.Show();
			TimeLabel.Show();
			if(isSpell)
				TrainingUnitIcon.ChangeSprite(SoldierReference.unitTrainingSpriteName[upgradingSpell.type]);
			else
				TrainingUnitIcon.ChangeSprite(SoldierReference.unitTrainingSpriteName[upgradingSoldier.type]);
			TrainingProgress.slider.sliderValue = GetCurrentProgress();
			LeanTween.value(TrainingProgress.slider.gameObject, DoUpdateProgress,
						TrainingProgress.slider.sliderValue,
						1,
						timeleftSeconds);
		}
		else
		{
			TrainingUnitIcon.Hide();
			TrainingProgress.Hide();
			TimeLabel.Hide();
		}
	}
	
	void DoUpdateProgress(float updateVal)
	{
		TrainingProgress.slider.sliderValue = updateVal;
	}
	
	/// <summary>
	/// The gem cost is computed from the last countdown value, not from a fresh server time.
	/// </summary>
	public int GetFinishNowPrice()
	{
		return UIShop.CalcTimeToGem(timeleftSeconds);
	}
	
	/// <summary>
	/// Returns null once time has run out, which blanks any label it is assigned to.
	/// </summary>
	public string GetUpgradingTimeLeft(int showCount = 4)
    {
        if(timeleftSeconds > 0)
        {
            return Utils.GetTime(timeleftSeconds, showCount);
		}
	    return null;
    }
    
	private int GetCrtUpgrateTime()
	{
		return (this.GetUpgradeTimeReq() - this.timeleftSeconds);
	}

	/// <summary>
	/// Converts whole hours to seconds from the reference chosen by isSpell.
	/// </summary>
	private int GetUpgradeTimeReq()
	{
		if (isSpell)
			return upgradingSpell.upgradeTimeHours * 3600;
		return upgradingSoldier.upgradeTimeHours * 3600;
	}
	
	public string GetCurrentUpgrateInfo()
    {
		if(isSpell)
		{
			if(upgradingSpell != null)
				return "type:" + upgradingSpell.type + " | level:" + upgradingSpell.level;
		}
        else
		{
			if(upgradingSoldier != null)
				return "type:" + upgradingSoldier.type + " | level:" + upgradingSoldier.level;
		}
		return string.Empty;
    }
    
    /// <summary>
    /// If both references are given, the spell wins. The end time is the server time now plus the
    /// reference's hours. If neither is given, startTime is cleared and false is returned.
    /// </summary>
    public override bool UpgradeItem(SoldierLevelReference soldierLevelRef, SpellLevelReference
                                    spellLevelRef)
    {
        bool retVal = false;
        
		startTime = SFSConnector.GetCurrentServerTime();
		if(spellLevelRef != null)
		{
			isSpell = true;
            upgradingSoldier = null;
			upgradingSpell = spellLevelRef;
			this.endTime = startTime.Value.AddHours(spellLevelRef.upgradeTimeHours);
			retVal = true;
		}
        else if (soldierLevelRef != null)
		{
            isSpell = false;
			upgradingSpell = null;
			upgradingSoldier = soldierLevelRef;
			this.endTime = startTime.Value.AddHours(soldierLevelRef.upgradeTimeHours);
			retVal = true;
		}
		
		if(retVal == true)
		{
			StartLaboratoryWork();
			// CountDownUpgradingTime must run before UpdateProgress so that timeleftSeconds is
			// current. ShowStatus then hides the research button because a reference is now set.
			CountDownUpgradingTime();
			UpdateProgress();
			ShowStatus();
			StartCountDown();
		}
		else
			startTime = null;
        
        return retVal;
    }
	
	/// <summary>
	/// Each step has its own try. A failure in logging, applying the level or the refresh after it
	/// never stops the steps that follow. The inner finally blocks clear state only after the level
	/// has been applied from the references they null.
	/// </summary>
	public void FinishUpgrade()
	{
		try
		{
			if (isSpell)
			{
				Singleton<LogManager>.Instance.WriteLog((int)LogManager.LOG_TYPE.LOG_SYSTEM,SFSConnector.GetCurrentServerTime(),"FinishUpgrade type:"+upgradingSpell.type+" level:"+upgradingSpell.level ,null);
			}
			else
			{
				Singleton<LogManager>.Instance.WriteLog((int)LogManager.LOG_TYPE.LOG_SYSTEM,SFSConnector.GetCurrentServerTime(),"FinishUpgrade type:"+upgradingSoldier.type+" level:"+upgradingSoldier.level ,null);
			}
		}
		catch(System.ArgumentNullException e) 
		{
			Debug.LogError("ArgumentNullException " + e.ToString());
			Singleton<LogManager>.Instance.WriteLog((int)LogManager.LOG_TYPE.LOG_SYSTEM,SFSConnector.GetCurrentServerTime(),e.ToString().Replace("\n",";").Replace("\r"," "),null);
		}
		catch(Exception e) 
		{
			Debug.LogError("Second ArgumentNullException " + e.ToString());
			Singleton<LogManager>.Instance.WriteLog((int)LogManager.LOG_TYPE.LOG_SYSTEM,SFSConnector.GetCurrentServerTime(),e.ToString().Replace("\n",";").Replace("\r"," "),null);
		}
		finally
		{
			if(isSpell)
			{
				try
				{
					UnitTrainingManager.SetUnitLevel(upgradingSpell.type, upgradingSpell.level);
					if(ObjectManager.Instance.spellFactory != null)
					{
						ObjectManager.Instance.spellFactory.ChangeListCreatingSpell(upgradingSpell);
					}
	
				}
				catch(System.ArgumentNullException e) 
				{
					Singleton<LogManager>.Instance.WriteLog((int)LogManager.LOG_TYPE.LOG_SYSTEM,SFSConnector.GetCurrentServerTime(),e.ToString().Replace("\n",";").Replace("\r"," "),null);
				}
				catch(Exception e) 
				{
					Singleton<LogManager>.Instance.WriteLog((int)LogManager.LOG_TYPE.LOG_SYSTEM,SFSConnector.GetCurrentServerTime(),e.ToString().Replace("\n",";").Replace("\r"," "),null);
				}
				finally
				{
					StopCountDown();
					StopProgress();
				}
			}
			else
			{
				try
				{
					UnitTrainingManager.SetUnitLevel(upgradingSoldier.type, upgradingSoldier.level);
	
					// The current screen is told about the level change only on the player's own
					// game screen.
					if(Global.isOnGameScreen && !Global.isViewingOther)
					{
						Director.Instance.CurrentScreen.UnitLevelUp(upgradingSoldier.type, upgradingSoldier.level);
					}
				}
				catch(System.ArgumentNullException e) 
				{
					Singleton<LogManager>.Instance.WriteLog((int)LogManager.LOG_TYPE.LOG_SYSTEM,SFSConnector.GetCurrentServerTime(),e.ToString().Replace("\n",";").Replace("\r"," "),null);
				}
				catch(Exception e) 
				{
					Singleton<LogManager>.Instance.WriteLog((int)LogManager.LOG_TYPE.LOG_SYSTEM,SFSConnector.GetCurrentServerTime(),e.ToString().Replace("\n",";").Replace("\r"," "),null);
				}
				finally
				{
					StopCountDown();
					StopProgress();
				}
			}
			
			try
			{
				FinishLaboratoryWork();
			}
			catch(System.ArgumentNullException e) 
			{
				Singleton<LogManager>.Instance.WriteLog((int)LogManager.LOG_TYPE.LOG_SYSTEM,SFSConnector.GetCurrentServerTime(),e.ToString().Replace("\n",";").Replace("\r"," "),null);
			}
			catch(Exception e) 
			{
				Singleton<LogManager>.Instance.WriteLog((int)LogManager.LOG_TYPE.LOG_SYSTEM,SFSConnector.GetCurrentServerTime(),e.ToString().Replace("\n",";").Replace("\r"," "),null);
			}
			
			AudioManager.Instance.PlayOtherSound(3001);
			
			try
			{
				allUnitsMaxLevel = CheckAllUnitsAreMaxLevel();
			}
			catch(System.ArgumentNullException e) 
			{
				Singleton<LogManager>.Instance.WriteLog((int)LogManager.LOG_TYPE.LOG_SYSTEM,SFSConnector.GetCurrentServerTime(),e.ToString().Replace("\n",";").Replace("\r"," "),null);
			}
			catch(Exception e) 
			{
				Singleton<LogManager>.Instance.WriteLog((int)LogManager.LOG_TYPE.LOG_SYSTEM,SFSConnector.GetCurrentServerTime(),e.ToString().Replace("\n",";").Replace("\r"," "),null);
			}
			
			// Refreshes the research popup when it is bound.
			if(totalTimeLabel != null)
			{
			    UIPopup.Instance.popupResearch.UpdateOnOpen();
			}
			// Runs after the references were cleared, so the research button can return unless
			// every unit is at max level.
			ShowStatus();
		}
	}
	
	/// <summary>
	/// The localization key is the enum name in upper case plus "_NAME"; soldier keys also get a
	/// "Soldier_" prefix.
	/// </summary>
	public string GetCurrentUpgradingUnitName()
	{
		if(isSpell)
			return Localization.instance.Get(((SpellReference.Type)upgradingSpell.type).ToString().ToUpper() + "_NAME");
		return Localization.instance.Get( "Soldier_" + ((SoldierReference.UnitType)upgradingSoldier.type).ToString().ToUpper() + "_NAME");
	}
		
	/// <summary>
	/// Reads [type, level, start, end], the layout SubSave writes. A null array means no research.
	/// Any type that is not a soldier is treated as a spell.
	/// </summary>
	public override void SubInit(JSONArray dataArr)
	{
        if (dataArr != null)
        {
            int type = (int)dataArr[0].Number;
            int level = (int)dataArr[1].Number;
            
            if(SoldierReference.IsSoldier(type) == false)
            {
                isSpell = true;
                upgradingSpell = SpellLevelReference.Get(type, level);
                upgradingSoldier = null;
            }
            else
            {
                isSpell = false;
                upgradingSpell = null;
                upgradingSoldier = SoldierLevelReference.Get(type, level);
            }
            
            startTime = Utils.ConvertStringToTime(dataArr[2].Str);
    		endTime = Utils.ConvertStringToTime(dataArr[3].Str);
        }
	}
	
	/// <summary>
	/// Under construction, the countdown is only marked paused for FinishBuildingCallback to
	/// resume. Otherwise a reload tick draws progress and may finish a research that ended while
	/// offline; then the repeat starts if times remain.
	/// </summary>
	public override void AfterInitForBuilding()
	{
		if(!Director.Instance.IsFightScreen())
		{
			if(IsInConstruction)
			{
				isPause = true;
			}
			else
			{
				isPause = false;
				CountDownUpgradingTime(true);
				if(startTime.HasValue && endTime.HasValue)
					StartCountDown();
			}
		}
		
		allUnitsMaxLevel = CheckAllUnitsAreMaxLevel();
		ShowStatus();
	}
	
	public override void AddBuildingData(bool isReload)
	{
		if(isReload == true)
		{
		}

		allUnitsMaxLevel = CheckAllUnitsAreMaxLevel();

		return;
	}
	
	/// <summary>
	/// Scans unit ids 0 to 23 and returns false at the first spell, barrack or dark barrack unit
	/// below its max level. Ids in none of these groups are ignored, and a missing spell reference
	/// is skipped. Any exception is logged and the method returns true.
	/// </summary>
	public bool CheckAllUnitsAreMaxLevel()
	{
		
		try
		{
			for(int unit = 0; unit < 24; unit++)
			{
			    if(SpellReference.IsSpell(unit))
				{
				    SpellLevelReference spell = SpellLevelReference.Get(unit, UnitTrainingManager.GetUnitLevel(unit));
				    if(spell != null && spell.level < spell.spellRef.maxLevel)
					    return false;
				}
				else if(System.Array.IndexOf(SoldierReference.barrackUnits, (SoldierReference.UnitType)unit) >= 0)
				{
					SoldierLevelReference soldier = SoldierLevelReference.Get(unit, UnitTrainingManager.GetUnitLevel(unit));
					if(soldier.level < soldier.soldierRef.maxLevel)
					    return false;
				}
			    else if(System.Array.IndexOf(SoldierReference.darkBarrackUnits, (SoldierReference.UnitType)unit) >= 0)
				{
					SoldierLevelReference soldier = SoldierLevelReference.Get(unit, UnitTrainingManager.GetUnitLevel(unit));
					if(soldier.level < soldier.soldierRef.maxLevel)
					    return false;
				}            
			}
		}
		catch(System.ArgumentNullException e) 
		{
			Debug.LogError("ArgumentNullException " + e.ToString());
		}
		catch(Exception e) 
		{
			Debug.LogError("Second ArgumentNullException " + e.ToString());
		}
		
        return true;
	}
	
	public override void EventFinishBuildingFirstBuild()
	{
	}
	
	/// <summary>
	/// Overwrites startTime with now, so end minus start later gives the time left. Example: end
	/// 12:00 paused at 11:30 leaves 30 minutes.
	/// </summary>
	private void PauseCountDown()
	{
		isPause = true;
		if(startTime != null)
			startTime = SFSConnector.GetCurrentServerTime();
		StopProgress();
		CancelInvoke("CountDown");
	}

	/// <summary>
	/// Research is paused while the building itself upgrades.
	/// </summary>
	public override void UpgradeBuildingCallback()
	{
		FinishLaboratoryWork();
		PauseCountDown();
		StopProgress();
	}
	
	/// <summary>
	/// Resumes research unless the building upgrade was cancelled because the building was removed.
	/// </summary>
	public override void CancelUpgradeCallback(bool isRemoved = false)
	{
		if(!isRemoved)
		ResumeCountDown();
	}
	
	public override void FinishBuildingCallback()
	{
		PrepareAfterInit();
		if(!Global.isViewingOther)
			ResumeCountDown();
	}
	
	/// <summary>
	/// Shifts both times to now while keeping the remaining span. Example: end 12:00 and start
	/// 11:30 give 1800 s; resuming at 15:00 sets start 15:00 and end 15:30.
	/// </summary>
	public void ResumeCountDown()
	{
		if (isPause && startTime.HasValue && endTime.HasValue)
		{
			serverTime =  SFSConnector.GetCurrentServerTime();
			int secondLeft = (int)endTime.Value.Subtract(startTime.Value).TotalSeconds;
			
			startTime = serverTime;
			endTime = startTime.Value.AddSeconds(secondLeft);
			isPause = false;
			
			CountDownUpgradingTime(true);
			StartCountDown();
		}
	}
	
	/// <summary>
	/// The research button shows only in the player's own base, with the building idle, unselected
	/// and not new or destroyed, no research running, and at least one unit below max.
	/// </summary>
	public override void ShowStatus()
	{	
		allUnitsMaxLevel = CheckAllUnitsAreMaxLevel();

		if((Director.Instance.currentScreen as FightScreen) != null || (Director.Instance.currentScreen as ViewOtherScreen) != null 
		   || isUpgrading || (startBuildTime != null) || IsSelected() || upgradingSpell != null 
		   || upgradingSoldier !=null || isNewBuilding || isDestroyed || allUnitsMaxLevel)
		{
			HideStatus();
		}
        else
        {
			StatusImage.Show();
			StatusImage.SetText(Localization.instance.Get("TextResearch"));
			// The statusLabel and statusBackground used here were cached by the StatusImage read
			// above.
			Utils.ResizeTopStatusBackground(statusLabel.GetComponent<UILabel>(), statusBackground.GetComponent<UISprite>());
		}
	}
	
	public void HideStatus()
	{
		// Checks the field so that hiding never spawns a button.
		if(statusImage != null)
			StatusImage.Hide();
	}
	
	/// <summary>
	/// The button is hidden while the building is selected or moved and shown again afterwards;
	/// placing it also restarts the glow loop if research is active.
	/// </summary>
	public override void SetStatusLabel(TileObject.State newState)
	{
		switch(newState)
		{
		    case State.SELECTING:
				HideStatus();
				break;
			case State.MOVING:
				HideStatus();
				break;
		    case State.FINISH_MOVING:
				ShowStatus();
				break;
			case State.PLACED:
				ShowStatus();
				if(isActiveLight == true)
					AnimateActive();
				break;
		}
	}
	
	/// <summary>
	/// Returns null when no research runs. Otherwise it writes [type, level, start, end] with times
	/// as "yyyy/MM/dd HH:mm:ss" for SubInit to read back.
	/// </summary>
	public override JSONArray SubSave()
	{
        if(startTime.HasValue && endTime.HasValue)
        {
            JSONArray jSONArray = new JSONArray();
            if (upgradingSpell != null)
            {
                jSONArray.Add(upgradingSpell.type);
                jSONArray.Add(upgradingSpell.level);
            }
            else if (upgradingSoldier != null)
            {
                jSONArray.Add(upgradingSoldier.type);
                jSONArray.Add(upgradingSoldier.level);
            }
            if (startTime.HasValue)
                jSONArray.Add(startTime.Value.ToString("yyyy/MM/dd HH:mm:ss"));
            else jSONArray.Add("null");
            if (endTime.HasValue)
                jSONArray.Add(endTime.Value.ToString("yyyy/MM/dd HH:mm:ss"));
            else jSONArray.Add("null");
            return jSONArray;
        }
        return null;
	}
}
