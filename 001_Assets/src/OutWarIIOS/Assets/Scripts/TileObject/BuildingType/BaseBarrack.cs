/*
 * Runs a barrack's troop-training queue: a list of unit types with counts, a remaining-time total
 * in milliseconds, and the housing space the queued troops will need. UpdateTrainingTime drains
 * that total, faster while a gem-paid boost lasts. When the head unit's time runs out, it moves
 * that unit into an army camp, or pauses if the camps lack room. It also keeps the train-troops
 * popup and the pooled HUD widgets above the building in step. SubSave stores the queue with a
 * timestamp, and SubInit turns the gap since then, scaled for any boost, into tempPassedTime for
 * AddUnitToCampReload, SubtractPassedTime and AddFinishedUnit. The pause and training flags drive
 * the status bubble, the light and the label offsets.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Boomlagoon.JSON;

public class BaseBarrack : BuildingAnimation {
	
	private Transform statusLabel;
	private Transform statusBackground;
	
	/// <summary>
	/// Factor applied to elapsed time while isBoost is set, both in UpdateTrainingTime and when
	/// SubInit rebuilds offline progress.
	/// </summary>
	public int boostMultiplier = 4;
	public List<TrainingUnitData> trainingUnitList = new List<TrainingUnitData>();
	/// <summary>
	/// Milliseconds of training left for the whole queue, including the elapsed part of the head
	/// unit's time already subtracted.
	/// </summary>
	public int totalTrainingTime;
	/// <summary>
	/// Server time stamped when the first unit enters an empty queue, or read back from saved data;
	/// SubInit measures offline progress from it.
	/// </summary>
	private DateTime? savedTrainingTime = null;
	
	private TrainingUnitData tempTrainingUnitData;
	private int crtTotalTrainingTime = 0;
	
	private int tempTime;
	/// <summary>
	/// Milliseconds of progress rebuilt by SubInit; AddUnitToCampReload reduces it by each finished
	/// unit's time, leaving only the partial progress on the next unit.
	/// </summary>
	private int tempPassedTime;
	
	/// <summary>
	/// Holds the capacity XORed with BuildingReference.random; read and write it only through
	/// crtCapacity.
	/// </summary>
	private int mCrtCapacity;
	
	public bool isBoost;
	public bool isTraining;
	public bool isPause;
	
	public UILabel totalTimeLabel;
	public UISlider popupTrainingProgressImage;
	public UILabel trainingTimeLabel;
	
	private DateTime? boostEndTime = null;
	
	private UIButtonMessage btn;
	
	public SoldierLevelReference soldierLevelRef;
	
	public DateTime serverTime;
	
	private DateTime? endBoostTime = null;
	private int tempBoostCountDown;
	private UILabel objectBoostTimeLabel;
	
	public bool isFirstUnit = true;
	public bool shouldCheckNextUnit = true;
	
	/// <summary>
	/// Extra label offset used instead of offsetWhenHaveProgressBar for the dark barrack variant.
	/// </summary>
	protected Vector3 offsetWhenHaveProgressBarDark = new Vector3(0, 0, 25f);
	
	//UI progress bars
	public HUDButton statusImage;
	public HUDImage trainingUnitIcon;
	public HUDSlider trainingProgress;
	public HUDText timeLabel;
	
	/// <summary>
	/// Local offsets added after each HUD widget is placed on the building's top tile.
	/// </summary>
	protected Vector3 trainingBarPos = new Vector3(-24.7f, -1.989998f, 21f);
	protected Vector3 trainingUnitIconPos = new Vector3(-34.75f, 00f, 22f);
	protected Vector3 trainingTimePos = new Vector3(0, 0, 30f);
	protected Vector3 statusPos = new Vector3(00, 00, 18f);
	
	//progress bar
	public HUDSlider TrainingProgress
	{
		// Spawns the bar from the pool on first access after a removal, so reading this property
		// creates the widget; check the field instead when only testing for existence.
		get
		{
			if (trainingProgress == null)
			{
				Transform go = MyPoolManager.Spawn("TrainingProgress");
				go.position = floor.TileToWorld(GetTopTile());
				go.parent = child;
				go.localPosition += trainingBarPos;
				trainingProgress = go.GetComponent<HUDSlider>();
				trainingProgress.Init(true);
			}
			return trainingProgress;
		}
	}
	
	public void RemoveTrainingProgress()
	{
		if (trainingProgress != null)
		{
			// Tweens on the slider are cancelled before despawn so a pooled instance is not
			// animated by a stale tween.
			LeanTween.cancel(trainingProgress.slider.gameObject);
			trainingProgress.RemoveSlider();
			MyPoolManager.Despawn(trainingProgress.transform);
			// Nulling the field makes the next TrainingProgress read spawn a fresh widget.
			trainingProgress = null;
		}
	}
	
	//unit icon
	public HUDImage TrainingUnitIcon
	{
		get
		{
			if (trainingUnitIcon == null)
			{
				Transform go = MyPoolManager.Spawn("TrainingUnitIcon");
				go.position = floor.TileToWorld(GetTopTile());
				go.parent = child;
				go.localPosition += trainingUnitIconPos;
				trainingUnitIcon = go.GetComponent<HUDImage>();
				trainingUnitIcon.Init(true);
				// Forces the icon sprite width each time a pooled instance is set up.
				trainingUnitIcon.sprite.width = 20;
			}
			return trainingUnitIcon;
		}
	}
	
	public void RemoveTrainingUnitIcon()
	{
		if (trainingUnitIcon != null)
		{
			trainingUnitIcon.RemoveImage();
			MyPoolManager.Despawn(trainingUnitIcon.transform);
			trainingUnitIcon = null;
		}
	}
	
	//time label
	public HUDText TimeLabel
	{
		get
		{
			if (timeLabel == null)
			{
				Transform go = MyPoolManager.Spawn("BuildTimeLabel");
				go.position = floor.TileToWorld(GetTopTile());
				go.parent = child;
				go.localPosition += trainingTimePos;
				timeLabel = go.GetComponent<HUDText>();
				timeLabel.Init(0);
			}
			return timeLabel;
		}
	}
	
	public void RemoveTimeLabel()
	{
		if (timeLabel != null)
		{
			MyPoolManager.Despawn(timeLabel.transform);
			timeLabel = null;
		}
	}
	
	//status label
	public HUDButton StatusImage
	{
		get
		{
			if (statusImage == null)
			{
				Transform go = MyPoolManager.Spawn("StatusImage");
				go.position = floor.TileToWorld(GetTopTile());
				go.parent = child;
				go.localPosition += statusPos;
				statusImage = go.GetComponent<HUDButton>();
				statusImage.Init(false, true);
				// Label and Background children are cached here so ShowStatus can resize the
				// background to the text.
				statusLabel = statusImage.buttonMessage.transform.Find("Label");
				statusBackground = statusImage.buttonMessage.transform.Find("Background");
				statusLabel.localScale = Global.isTablet ? new Vector3(0.22f, 0.22f, 0.22f) : new Vector3(0.25f, 0.25f, 0.25f);
				statusBackground.localScale = Global.isTablet ? new Vector3(0.2f, 0.2f, 0.2f) : new Vector3(0.24f, 0.24f, 0.24f);
			}
			return statusImage;
		}
	}
	
	public void RemoveStatusImage()
	{
		if (statusImage != null)
		{
			statusImage.RemoveButton();
			MyPoolManager.Despawn(statusImage.transform);
			statusImage = null;
		}
	}
	
	public int crtCapacity
	{
		get
		{
			// XOR with the same value twice restores it, so the getter undoes what the setter
			// applied; compound operators such as += go through both.
			return mCrtCapacity ^ BuildingReference.random;
		}
		set
		{
			mCrtCapacity = value ^ BuildingReference.random;
		}
	}

	public override void Destroy()
	{
		// Each HUD widget goes back to the pool before the base teardown, and the boost countdown
		// is cancelled so it does not fire on a destroyed building.
		if (timeLabel != null) 
		{
			RemoveTimeLabel();
		}
		if (trainingUnitIcon != null) 
		{
			RemoveTrainingUnitIcon();
		}
		if (trainingProgress != null)
		{
			RemoveTrainingProgress();
		}
		if (statusImage != null)
		{
			RemoveStatusImage();
		}
		if (IsInvoking("BoostTimeCountDown")) 
		{
			CancelInvoke("BoostTimeCountDown");
		}
		shouldCheckNextUnit = true;
		base.Destroy();
	}
	
	public bool IsDarkBarrack()
	{
		return type == Type.DARK_BARRACK;
	}
	
	public override void FireEventFinishBuilding ()
	{
		BarrackManager.Instance.AddBarrack(this);
	}

	/// <summary>
	/// timePassed is in the same millisecond unit as totalTrainingTime; with boost, 100 ms passed
	/// removes 400 ms.
	/// </summary>
	public void UpdateTrainingTime(int timePassed)
	{
		if (trainingUnitList.Count > 0 && !isPause)
		{
			if (isBoost)
			{
				totalTrainingTime -= timePassed * boostMultiplier;
			}
			else
			{
				totalTrainingTime -= timePassed;
			}
			// Once the head unit's remaining seconds reach zero, it needs free camp space at least
			// equal to its housing space; otherwise the queue pauses with the unit still at the
			// head.
			if (GetCrtUnitTrainingTime() <= 0)
			{
				if (Director.Instance.CurrentScreen.FreeArmyCampSpace() >= trainingUnitList[0].unitLevelRef.soldierRef.housingSpace)
				{
					AddUnitToCamp();
				}
				else
				{
					PauseTraining();
				}
			}
			// Runs on every tick, including the one that paused, but UpdatePopupTrainingTime
			// returns at once when paused or empty.
			UpdatePopupTrainingTime();
		}
	}
	
	public bool IsPause
	{
		get
		{
			return isPause;
		}
		// Each label is first reset to the prefab's name position and then offset, so repeated
		// sets do not accumulate; paused drops the progress-bar offset because PauseTraining
		// removes the bar.
		set
		{
			isPause = value;
			// While upgrading or under construction, the labels are left where the construction
			// display put them.
			if (!isUpgrading && !isInConstruction)
			{
				if(IsDarkBarrack())
				{
					LevelLabel.transform.position = buildingPrefab.transform.position + buildingPrefab.namePosition;
					LevelLabel.transform.localPosition += (value) ? levelPos : (levelPos + offsetWhenHaveProgressBarDark);
					
					NameLabel.transform.position = buildingPrefab.transform.position + buildingPrefab.namePosition;
					NameLabel.transform.localPosition += (value) ? namePos : (namePos + offsetWhenHaveProgressBarDark);
				}
				else
				{	
					LevelLabel.transform.position = buildingPrefab.transform.position + buildingPrefab.namePosition;
					LevelLabel.transform.localPosition += (value) ? levelPos : (levelPos + offsetWhenHaveProgressBar);
					
					NameLabel.transform.position = buildingPrefab.transform.position + buildingPrefab.namePosition;
					NameLabel.transform.localPosition += (value) ? namePos : (namePos + offsetWhenHaveProgressBar);
				}
			}
		}
	}
	
	public bool IsTraining
	{
		get
		{
			return isTraining;
		}
		// Opposite of IsPause: training adds the progress-bar offset to the level and name labels,
		// idle uses the plain offsets.
		set
		{
			isTraining = value;
			if(IsDarkBarrack())
			{
				LevelLabel.transform.position = buildingPrefab.transform.position + buildingPrefab.namePosition;
				LevelLabel.transform.localPosition += (value) ? (levelPos + offsetWhenHaveProgressBarDark) : levelPos;
				
				NameLabel.transform.position = buildingPrefab.transform.position + buildingPrefab.namePosition;
				NameLabel.transform.localPosition += (value) ? (namePos + offsetWhenHaveProgressBarDark) : namePos;
			}
			else
			{
				LevelLabel.transform.position = buildingPrefab.transform.position + buildingPrefab.namePosition;
				LevelLabel.transform.localPosition += (value) ? (levelPos + offsetWhenHaveProgressBar) : levelPos;

				NameLabel.transform.position = buildingPrefab.transform.position + buildingPrefab.namePosition;
				NameLabel.transform.localPosition += (value) ? (namePos + offsetWhenHaveProgressBar) : namePos;
			}
		}
	}
	
	/// <summary>
	/// An existing entry of the same type, wherever it sits in the queue, absorbs the quantity
	/// instead of getting a new entry, so each type appears at most once.
	/// </summary>
	public void AddUnitToQueue(SoldierLevelReference soldierLevelRef, int quantity = 1)
	{
		tempTrainingUnitData = GetUnitOnQueue(soldierLevelRef);
		if (trainingUnitList.Count == 0)
		{
			// Only an empty queue sets the reference time, so it marks when the current run of
			// training began.
			savedTrainingTime = SFSConnector.GetCurrentServerTime();
		}
		if (tempTrainingUnitData == null) 
		{
			trainingUnitList.Add(new TrainingUnitData(soldierLevelRef, quantity));
		}
		else
		{
			tempTrainingUnitData.quantity += quantity;
		}
		// Seconds are converted to milliseconds; for example, 3 units of a 20 s soldier add 60000.
		totalTrainingTime += soldierLevelRef.soldierRef.trainingTimeSeconds * 1000 * quantity;
		crtCapacity += soldierLevelRef.soldierRef.housingSpace * quantity;
		IsTraining = true;
		UpdatePopupTrainingTime();
		ShowStatus();
		// The light and animation only start when training is actually running, not while paused
		// for lack of space.
		if (!isAnimateActive && !isPause) 
		{
			ShowLight();
		}
		if (ChapterManager.IsRunning)
		{
			ChapterManager.Instance.SendMessage("OnBarrackAddUnitToQueue", transform, SendMessageOptions.DontRequireReceiver);
		}
		GameData.EnableSaveGame();
	}
	
	public override void EnterEditMode()
	{
		if (trainingProgress != null)
		{
			trainingProgress.MoveOutOfView();
		}
		if (trainingUnitIcon != null)
		{
			trainingUnitIcon.MoveOutOfView();
		}
		if (timeLabel != null)
		{
			timeLabel.MoveOutOfView();
		}
		base.EnterEditMode();
	}
	
	public override void ExitEditMode()
	{
		if (trainingProgress != null)
		{
			trainingProgress.MoveBackToView();
		}
		if (trainingUnitIcon != null)
		{
			trainingUnitIcon.MoveBackToView();
		}
		if (timeLabel != null)
		{
			timeLabel.MoveBackToView();
		}
		base.ExitEditMode();
	}
	
	public override void HideEditMode(bool hideAll = false)
	{
		if (IsBoosting())
		{
			HideBoostAnimation();
		}
		base.HideEditMode(hideAll);
	}
    
	public override void ShowEditMode(bool showAll = false)
	{
		if (IsBoosting())
		{
			ShowBoostAnimation();
		}

		base.ShowEditMode(showAll);
	}
	
	/// <summary>
	/// Releases one unit from the head entry: the capacity it reserved is freed (clamped at zero),
	/// a troop is spawned between the inside and builder positions, and the open popups are
	/// refreshed.
	/// </summary>
	private void AddUnitToCamp()
	{
		if (trainingUnitList.Count > 0)
		{
            AudioManager.Instance.PlayOtherSound(3001);
			tempTrainingUnitData = trainingUnitList[0];
			// totalTrainingTime is not changed here because the head's elapsed time was already
			// subtracted tick by tick; the drop in quantity lowers GetCrtTotalTrainingTime by the
			// same amount, so the next unit starts at its full time.
			tempTrainingUnitData.quantity--;
			crtCapacity -= tempTrainingUnitData.unitLevelRef.soldierRef.housingSpace;
			if (crtCapacity < 0)
			{
				crtCapacity = 0;
			}
			Director.Instance.currentScreen.AddTroop(tempTrainingUnitData.unitLevelRef.type, 0, GetInsideHousePos(), GetBuilderPos());
			if (IsPopupOpen())
			{
				// Popup refresh failures are only logged, so the troop still counts as moved even
				// if a UI call throws.
				try
				{
					UIPopup.Instance.popupTrainTroops.RemoveCurrentTrainingUnit(tempTrainingUnitData.unitLevelRef);
				}
				catch (ArgumentNullException ae)
				{
					Debug.LogError("ArgumentNullException " + ae);
				}
				catch (System.Exception ex)
				{
					Debug.LogError("Second ArgumentNullException " + ex);
				}
			}
			try
			{
				if (UIPopupInfo.Instance != null)
				{
					UIPopupInfo.Instance.UpdateCampTroop();
				}
			}
			catch (ArgumentNullException ae)
			{
				Debug.LogError("ArgumentNullException " + ae);
			}
			catch (System.Exception ex)
			{
				Debug.LogError("Second ArgumentNullException " + ex);
			}
			if (tempTrainingUnitData.quantity <= 0)
			{
				trainingUnitList.RemoveAt(0);
			}
			// An emptied queue clears the timers and HUD through StopTraining, leaving the barrack
			// idle.
			if (trainingUnitList.Count == 0)
			{
				totalTrainingTime = 0;
				savedTrainingTime = null;
				StopTraining();
			}
			ShowStatus();
			if (IsPopupOpen())
			{
				if (trainingUnitList.Count == 0)
				{
					UIPopup.Instance.popupTrainTroops.HideTrainingBar();
				}
				else
				{
					LeanTween.cancel(popupTrainingProgressImage.gameObject);
				}
			}
			if (IsPopupTrainTroopOpen())
			{
				try
				{
					UIPopup.Instance.popupTrainTroops.UpdateUnitInfo();
				}
				catch (ArgumentNullException ae)
				{
					Debug.LogError("ArgumentNullException " + ae);
				}
				catch (System.Exception ex)
				{
					Debug.LogError("Second ArgumentNullException " + ex);
				}
			}
			// An open donate popup gets a partial save and a refresh for the newly trained type so
			// the new troop can be offered.
			UIPopupDonateTroops donatedTroopPopup = UIPopup.Instance.GetOpeningPopup(UIPopup.PopupType.DONATE_TROOPS) as UIPopupDonateTroops;
			if (donatedTroopPopup != null)
			{
                Manager.gameData.SaveChangesOnly();
				donatedTroopPopup.SetContent(true, tempTrainingUnitData.unitLevelRef.type);
			}
			if (ChapterManager.IsRunning)
			{
				ChapterManager.Instance.SendMessage("OnBarrackFinishTraining", transform, SendMessageOptions.DontRequireReceiver);	
			}
		}
	}
	
	/// <summary>
	/// Removes one unit of the given type; a no-op when that type is not queued.
	/// </summary>
	public void RemoveUnitFromQueue(SoldierLevelReference unit)
	{
		tempTrainingUnitData = GetUnitOnQueue(unit);
		if (tempTrainingUnitData != null)
		{
			// With more than one left, one full unit time is removed; elapsed progress is kept
			// because the queue total and the remaining time drop by the same amount.
			if (tempTrainingUnitData.quantity > 1)
			{
				tempTrainingUnitData.quantity--;
				totalTrainingTime -= unit.soldierRef.trainingTimeSeconds * 1000;
			}
			else
			{
				// For the head unit's last copy only its remaining time is taken off, since the
				// elapsed part was already subtracted; other entries lose their full time.
				if (IsBeingTrainedUnit(unit.type))
				{
					totalTrainingTime -= GetCrtUnitTrainingTime() * 1000;
				}
				else
				{
					totalTrainingTime -= unit.soldierRef.trainingTimeSeconds * 1000;
				}
				tempTrainingUnitData.quantity = 0;
				trainingUnitList.Remove(tempTrainingUnitData);
			}
			// Housing space is released for exactly one unit, matching the single unit removed
			// above.
			crtCapacity -= unit.soldierRef.housingSpace;
			
			if (trainingUnitList.Count <= 0)
			{
				totalTrainingTime = 0;
				savedTrainingTime = null;
				IsPause = false;
				StopTraining();
				UIPopup.Instance.popupTrainTroops.HideTrainingBar();
			}
			else
			{
				// Removing a unit may make room in the camps, so a paused barrack is resumed while
				// units remain.
				if (isPause)
					ResumeTraining();
			}			
			ShowStatus();
		}
	}
	
	/// <summary>
	/// The popup counts as open when both its time labels have been assigned to this barrack; they
	/// are assigned outside this code.
	/// </summary>
	private bool IsPopupOpen()
	{
		return totalTimeLabel != null && trainingTimeLabel != null;
	}
	
	private bool IsPopupTrainTroopOpen()
	{
		return UIPopup.Instance.IsPopupOpen(UIPopup.PopupType.TRAIN_TROOPS);
	}
	
	private string GetCrtUnitTrainingTimeLeft()
	{
		if (IsTraining)
		{
			return Utils.GetTime(GetCrtUnitTrainingTime());
		}
		return null;
	}
	
	/// <summary>
	/// Returns whole seconds left for the head unit: its unit time minus elapsed seconds, where
	/// elapsed is the full time of everything queued minus what remains. For 2 × 20 s queued (40000
	/// ms) with 25000 ms left, 20 − 15 = 5; the cast truncates toward zero.
	/// </summary>
	private int GetCrtUnitTrainingTime()
	{
		if (GetCrtUnitTraining() != null)
		{
			return (int)(GetCrtUnitTraining().unitLevelRef.soldierRef.trainingTimeSeconds - 
				(GetCrtTotalTrainingTime() - totalTrainingTime) / 1000f);
		}
		return 0;
	}
	
	/// <summary>
	/// Sum in milliseconds of quantity × unit time over all entries, the total the queue would need
	/// if nothing had elapsed.
	/// </summary>
	private int GetCrtTotalTrainingTime()
	{
		crtTotalTrainingTime = 0;
		for (int i = 0; i < trainingUnitList.Count; i++)
		{
			crtTotalTrainingTime += trainingUnitList[i].quantity * trainingUnitList[i].unitLevelRef.soldierRef.trainingTimeSeconds * 1000;
		}
		return crtTotalTrainingTime;
	}
	
	private string GetTotalTrainingTimeLeft()
	{
		if (totalTrainingTime > 0)
		{
			return Utils.GetTime(totalTrainingTime / 1000);
		}
		return null;
	}
	
	/// <summary>
	/// Fraction of the head unit done, from 0 to 1; it indexes entry 0, so callers must ensure the
	/// queue is not empty.
	/// </summary>
	private float GetCurrentProgress()
	{
		return (GetCrtTotalTrainingTime() - totalTrainingTime)/1000f /
				(trainingUnitList[0].unitLevelRef.soldierRef.trainingTimeSeconds );
	}
	
	private void ShowLight()
	{
		ActiveLight();
		buildingPrefab.PlayAnimations();
	}
	
	private void HideLight()
	{
		InActiveLight();
		buildingPrefab.StopAnimations();
	}

	/// <summary>
	/// Refreshes the popup when it is open and the HUD above the building; the HUD widgets are
	/// spawned on demand through their properties.
	/// </summary>
	public void UpdatePopupTrainingTime()
	{
		if (trainingUnitList.Count > 0 && !isPause)
		{
			if (IsPopupOpen())
			{
				totalTimeLabel.text = GetTotalTrainingTimeLeft();
				trainingTimeLabel.text = GetCrtUnitTrainingTimeLeft();
				popupTrainingProgressImage.sliderValue = GetCurrentProgress();
				if (UIPopup.Instance != null)
				{
					UIPopup.Instance.popupTrainTroops.ShowTopRight();
					UIPopup.Instance.popupTrainTroops.UpdateFinishNowPrice();
				}
			}
			/* Update UIProgress */
			if (!TrainingProgress.IsActive())
			{
				TrainingUnitIcon.Show();
				TrainingProgress.Show();
				TimeLabel.Show();
			}
			TimeLabel.label.text = GetCrtUnitTrainingTimeLeft();
			TrainingUnitIcon.ChangeSprite(SoldierReference.unitTrainingSpriteName[trainingUnitList[0].unitLevelRef.type]);
			TrainingProgress.slider.sliderValue = GetCurrentProgress();
		}
	}
	
	private TrainingUnitData GetCrtUnitTraining()
	{
		if (trainingUnitList.Count > 0)
		{
			return trainingUnitList[0];
		}
		return null;
	}

	/// <summary>
	/// The boost starts only when enough gems can be paid, ending a fixed number of seconds after
	/// current server time; without them the shop popup opens instead. base.EnableBoost runs in
	/// both cases.
	/// </summary>
	public override void EnableBoost()
	{
		if (HUDUser.Instance.CanPurchase(HUDUser.UseResource.GEM, reference.boostCost))
		{
			HUDUser.Instance.DeductResource(HUDUser.UseResource.GEM, reference.boostCost);
			isBoost = true;
			
			endBoostTime = SFSConnector.GetCurrentServerTime().AddSeconds(GameConstants.ARMY_BUILDING_BOOST_SECONDS);
						
			// Gem tracking errors are logged and ignored so the purchase still completes.
			try
			{
				GemTracking.AddGemUsed(GemTracking.BOOST, reference.boostCost, HUDUser.Instance.GetGem());
			}
			catch (ArgumentNullException e)
			{
				Debug.LogError("ArgumentNullException " + e);
			}
			catch (System.Exception ex)
			{
				Debug.LogError("Second ArgumentNullException " + ex);
			}
		}
		else
		{
			UIPopup.Instance.SetContent(UIPopup.PopupType.OPEN_SHOP_TREASURE);
		}
		base.EnableBoost();
	}
	
	/// <summary>
	/// Clears the boost flags, stops the countdown and the boost animation, then refreshes the
	/// selected-object panel if it is showing.
	/// </summary>
	private void DisableBoost()
	{
		isBoost = false;
		endBoostTime = null;
		
		EndBoost();
		SetButtonsInfo();
		RemoveBoostAnimation();
		if (IsSelected() && isValidPosition && !Global.openingPopup)
		{
			UIObjectInfo.Instance.Show(this, false);
		}
	}
	
	public override bool IsBoosting()
	{
		return isBoost;
	}
	
	/// <summary>
	/// Starts the 0.3 s countdown with no label attached; used when a boost is restored on load.
	/// </summary>
	private void UpdateBoostTime()
	{
		if ((isBoost) && 
			(!IsInvoking("BoostTimeCountDown"))) 
		{
			InvokeRepeating("BoostTimeCountDown", 0, 0.3f);
		}
	}
	
	/// <summary>
	/// Attaches the label the countdown writes to and starts the countdown if it is not already
	/// running; nothing happens without a boost.
	/// </summary>
	public override void UpdateBoostTime(UILabel boostTimeLabel)
	{
		if (isBoost)
		{
			objectBoostTimeLabel = boostTimeLabel;
			if (!IsInvoking("BoostTimeCountDown")) 
			{
				InvokeRepeating("BoostTimeCountDown", 0, 0.3f);
			}	
		}
	}
	
	/// <summary>
	/// Detaches the label but keeps the countdown running so the boost still ends on time.
	/// </summary>
	public override void StopUpdateBoostTime()
	{
		objectBoostTimeLabel = null;
	}
	
	public void EndBoost()
	{
		objectBoostTimeLabel = null;
		CancelInvoke("BoostTimeCountDown");
	}
	
	/// <summary>
	/// Computes whole seconds until endBoostTime on each repeat and ends the boost at zero or
	/// below; it reads endBoostTime.Value, so the end time must be set while this repeats.
	/// </summary>
	private void BoostTimeCountDown()
	{
		tempBoostCountDown = (int) endBoostTime.Value.Subtract(SFSConnector.GetCurrentServerTime()).TotalSeconds;
		if (objectBoostTimeLabel != null)
		{
			objectBoostTimeLabel.text = Utils.GetTime(tempBoostCountDown);	
		}

		if (tempBoostCountDown <= 0) 
		{			
			DisableBoost();
		}
	}
	
	/// <summary>
	/// Spawns every queued unit at once and empties the queue, capacity and timers; the inner index
	/// is passed to AddTroop as each copy's position in its entry.
	/// </summary>
	public void FinishTraining()
	{
        try
        {
		    StopTraining();
        }
        catch (ArgumentNullException ae)
        {
            Debug.LogError("ArgumentNullException " + ae);
        }
        catch (System.Exception ex)
        {
            Debug.LogError("Second ArgumentNullException " + ex);
        }
		for (int i = 0; i < trainingUnitList.Count; i++) 
		{
			for (int j = 0; j < trainingUnitList[i].quantity; j++)
			{
                Director.Instance.currentScreen.AddTroop(trainingUnitList[i].unitLevelRef.type, j, GetInsideHousePos(), GetBuilderPos());
			}
		}
        AudioManager.Instance.PlayOtherSound(3001);
		crtCapacity = 0;
		totalTrainingTime = 0;
		savedTrainingTime = null;
		trainingUnitList.Clear();
		if (UIPopupInfo.Instance != null)
		{
			UIPopupInfo.Instance.UpdateCampTroop();
		}
		if (ChapterManager.IsRunning)
		{
			ChapterManager.Instance.SendMessage("OnBarrackFinishTraining", transform, SendMessageOptions.DontRequireReceiver);	
		}
	}
	
	/// <summary>
	/// With time left, only a paused barrack is restarted. With no time left, the pause is cleared
	/// and IsTraining just reflects whether any units remain. Nothing changes under construction.
	/// </summary>
	public void ResumeTraining()
	{
		if (!IsInConstruction)
		{
			if (totalTrainingTime > 0)
			{
				if (isPause)
				{
					IsPause = false;
					IsTraining = true;
					ShowLight();
				}
			}
			else
			{
				IsPause = false;
				IsTraining = (trainingUnitList.Count > 0);
			}
		}
	}

	public override void BuildingDestroyEvent()
	{
		if (isBoost)
		{
			RemoveBoostAnimation();
		}
	}

	/// <summary>
	/// Used when the finished head unit has no camp space and when construction starts on reload;
	/// the queue and totalTrainingTime are kept so ResumeTraining can continue.
	/// </summary>
	private void PauseTraining()
	{
		IsPause = true;
		RemoveTrainingProgress();
		RemoveTrainingUnitIcon();
		RemoveTimeLabel();
		if (IsPopupOpen())
		{
			UIPopup.Instance.popupTrainTroops.HideTopRight();
		}
		ShowStatus();
		HideLight();
	}
	
	/// <summary>
	/// Resets the timers and training flag; isHide controls whether the HUD widgets go back to the
	/// pool, and every call here uses the default.
	/// </summary>
	private void StopTraining(bool isHide = true)
	{
		IsTraining = false;
		totalTrainingTime = 0;
		savedTrainingTime = null;
		if (IsPopupOpen())
		{
			LeanTween.cancel(popupTrainingProgressImage.gameObject);
		}
		if (isHide)
		{
			RemoveTrainingProgress();
			RemoveTrainingUnitIcon();
			RemoveTimeLabel();
		}
		HideLight();
	}
	
	/// <summary>
	/// Same calculation as GetCrtUnitTrainingTime, but over a given queue copy and remaining total,
	/// so a reload can be simulated without touching the real queue.
	/// </summary>
	private int GetTempCrtUnitTrainingTime(int tempTotalTrainingTime, List<TrainingUnitData> cloneTrainingUnitList)
	{
		if (cloneTrainingUnitList.Count > 0)
		{
			int tempCrtTotalTrainingTime = 0;
			for (int i = 0; i < cloneTrainingUnitList.Count; i++)
			{
				tempCrtTotalTrainingTime += cloneTrainingUnitList[i].quantity * 
					cloneTrainingUnitList[i].unitLevelRef.soldierRef.trainingTimeSeconds * 1000;
			}
			return (int)(cloneTrainingUnitList[0].unitLevelRef.soldierRef.trainingTimeSeconds - 
				(tempCrtTotalTrainingTime - tempTotalTrainingTime) / 1000f);
		}
		return 0;
	}
	
	/// <summary>
	/// Replays tempPassedTime against a copy of the queue. Each unit whose remaining time fits is
	/// reported to BarrackManager with the time it finished, and tempPassedTime is reduced to
	/// match. The real queue and totalTrainingTime are left unchanged.
	/// </summary>
	public void AddUnitToCampReload()
	{
		int passedTime = tempPassedTime;
		int tempTotalTrainingTimeForReload = totalTrainingTime;
		List<TrainingUnitData> cloneTrainingUnitList = new List<TrainingUnitData>();
		for (int i = 0; i < trainingUnitList.Count; i++)
		{
			cloneTrainingUnitList.Add(new TrainingUnitData(trainingUnitList[i].unitLevelRef,
				trainingUnitList[i].quantity));
		}
		while (passedTime > 0)
		{
			// Example: 3 × 10 s queued, 30000 ms left, 25000 ms passed. The first unit needs 10000
			// and finishes at now − 15000, the second at now − 5000, and the third needs 10000 >
			// 5000, so 5000 remains as partial progress.
			tempTime = GetTempCrtUnitTrainingTime(tempTotalTrainingTimeForReload, cloneTrainingUnitList) * 1000; 
			if ( tempTime <= passedTime)
			{
				passedTime -= tempTime;
				if (cloneTrainingUnitList.Count > 0)
				{
					tempPassedTime -= tempTime;
					tempTrainingUnitData = cloneTrainingUnitList[0];
					// The finish time is server time minus the passed time still unconsumed after
					// this unit.
					BarrackManager.Instance.AddFinishedUnit( tempTrainingUnitData.unitLevelRef.type,
							1, tempTrainingUnitData.unitLevelRef.soldierRef.housingSpace,
							SFSConnector.GetCurrentServerTime().AddMilliseconds(-passedTime), this);
					tempTrainingUnitData.quantity--;
					tempTotalTrainingTimeForReload -= tempTime;
					if (tempTrainingUnitData.quantity <= 0)
					{
						cloneTrainingUnitList.RemoveAt(0);
					}	
				}
				else
				{
					// With the copy empty, leftover time has nothing to apply to, so the remaining
					// passed time is dropped.
					tempPassedTime = 0;
					passedTime = 0;
					break;
				}
			}
			else
			{
				tempTotalTrainingTimeForReload -= tempPassedTime;
				passedTime = 0;
				break;
			}
		}
	}

	/// <summary>
	/// Removes the head unit's remaining time from the total, converted from seconds to
	/// milliseconds; a non-positive remainder changes nothing.
	/// </summary>
	public void SubtractFirstUnitTime()
	{
		tempTime = GetCrtUnitTrainingTime() * 1000;
		if (tempTime > 0)
		{
			totalTrainingTime -= tempTime;
		}
	}
	
	/// <summary>
	/// Applies the partial progress left in tempPassedTime after AddUnitToCampReload consumed the
	/// finished units.
	/// </summary>
	public void SubtractPassedTime()
	{
		if (tempPassedTime > 0)
		{
			totalTrainingTime -= tempPassedTime;
		}
	}
	
	/// <summary>
	/// Moves one head unit out of the real queue, subtracting its remaining time and housing space,
	/// and spawns the troop with AddTroop's extra flag set.
	/// </summary>
	public void AddFinishedUnit()
	{
		if (trainingUnitList.Count > 0)
		{
			tempTime = GetCrtUnitTrainingTime() * 1000; 
			tempTrainingUnitData = trainingUnitList[0];
			tempTrainingUnitData.quantity--;
			totalTrainingTime -= tempTime;
			crtCapacity -= tempTrainingUnitData.unitLevelRef.soldierRef.housingSpace;
			if (crtCapacity < 0)
			{
				crtCapacity = 0;
			}
			Director.Instance.currentScreen.AddTroop(tempTrainingUnitData.unitLevelRef.type, 0,
					GetInsideHousePos(), GetBuilderPos(), true);
			if (tempTrainingUnitData.quantity <= 0)
			{
				trainingUnitList.RemoveAt(0);
			}	
		}
		else
		{
			Utils.Log("Dont have unit in queue");
		}
	}
	
	/// <summary>
	/// Sets the barrack's running state from the restored data. An empty queue stops it; time left
	/// without a pause runs it. Otherwise it is marked paused, and if it was not already paused the
	/// timers are reset first.
	/// </summary>
	public void StartBarrackWork()
	{
		if (trainingUnitList.Count == 0)
		{
			StopTraining();
		}
		else if (totalTrainingTime > 0 && !isPause)
		{
			IsTraining = true;
			ShowLight();
		}
		else
		{
			if (!isPause)
			{
				StopTraining();
				totalTrainingTime = 0;
				savedTrainingTime = null;
			}
			// The field is set directly, so the label offsets handled by the IsPause setter are
			// not applied here.
			isPause = true;
		}
		ShowStatus();
	}
	
	public void CheckUnitOnReload()
	{
		AddUnitToCampReload();
	}

	/// <summary>
	/// Saved layout: [0] comma-separated type ids or "null", [1] matching quantities, [2] remaining
	/// milliseconds, [3] reference time, [4] boost end time.
	/// </summary>
	public override void SubInit (JSONArray dataArr)
	{
		crtCapacity = 0;
		if (dataArr != null)
		{
			isFirstUnit = true;
			UnitTrainingManager.AddBarrack(this);
			string[] unitsType = dataArr[0].Str.Split(',');
			int[] unitsType2 = null;
			int[] quantity = null;
			if (!unitsType[0].Equals("null"))
			{
				unitsType2 = new int[unitsType.Length];
				for (int i = 0; i < unitsType.Length; i++)
				{
					unitsType2[i] = int.Parse(unitsType[i]);
				}
				unitsType = dataArr[1].Str.Split(',');
				quantity = new int[unitsType.Length];
				for (int i = 0; i < unitsType.Length; i++)
				{
					quantity[i] = int.Parse(unitsType[i]);
				}
				for (int i = 0; i < unitsType2.Length; i++)
				{
					// Each entry is looked up at level 1 of its type.
					soldierLevelRef = SoldierLevelReference.Get(unitsType2[i], 1);
					trainingUnitList.Add(new TrainingUnitData(soldierLevelRef, quantity[i]));
					// Capacity is not counted while upgrading, since UpgradeBuildingCallback
					// zeroes it and CancelUpgradeCallback adds it back.
					if (!isUpgrading)
					{
						crtCapacity += soldierLevelRef.soldierRef.housingSpace * quantity[i];	
					}
				}
			}

			serverTime = SFSConnector.GetCurrentServerTime();
			totalTrainingTime = (int) dataArr[2].Number;
			savedTrainingTime = Utils.ConvertStringToTime(dataArr[3].Str);
			endBoostTime = Utils.ConvertStringToTime(dataArr[4].Str);
			
			if (endBoostTime != null)
			{
				if (FightScreen.isReplay 
					&& FightScreen.playerReplayData.ContainsKey("serverTime"))
				{
					// A replay measures from the recorded server time, moved back by the battle's
					// elapsed seconds.
					serverTime = Utils.ConvertStringToTime(FightScreen.playerReplayData.GetString("serverTime")).Value.AddSeconds(-BattleEvent.battleTime);
				}
				
				// Positive means the boost ended before the measuring time.
				int boostFinishTime = (int) serverTime.Subtract(endBoostTime.Value).TotalMilliseconds;
				if (boostFinishTime > 0)
				{
					isBoost = false;	
					if (savedTrainingTime != null)
					{
						// Boosted part counts four times, the rest once: saved 10:00:00, boost end
						// 10:00:30, now 10:01:00 gives 30000 × 4 + 30000 = 150000 ms.
						tempPassedTime = (int) (endBoostTime.Value.Subtract(savedTrainingTime.Value).TotalMilliseconds * boostMultiplier);
						tempPassedTime += boostFinishTime;
					}
					endBoostTime = null;
				}
				else
				{
					isBoost = true;
					if (savedTrainingTime != null)
						tempPassedTime = (int) (serverTime.Subtract(savedTrainingTime.Value).TotalMilliseconds * boostMultiplier);
					if (Global.isOnGameScreen)
					{
						UpdateBoostTime();
					}
				}
			}
			else
			{
				isBoost = false;
				if (savedTrainingTime != null)
					tempPassedTime = (int) serverTime.Subtract(savedTrainingTime.Value).TotalMilliseconds;
			}
		}
	}
	
	/// <summary>
	/// The bubble is hidden on fight and view screens, while actively training, upgrading, new,
	/// selected, building or destroyed, and when the queue is empty with no camp space. When
	/// paused, units in the queue show the stop text and an empty queue shows the train prompt; an
	/// idle barrack shows the train prompt.
	/// </summary>
	public override void ShowStatus()
	{
		if ((Director.Instance.currentScreen as FightScreen) || (Director.Instance.currentScreen as ViewOtherScreen) || (IsTraining && !isPause)
			|| isUpgrading || isNewBuilding || IsSelected() || startBuildTime != null || isDestroyed)
		{
			HideStatus();
			return;
		}
		
		if (trainingUnitList.Count == 0 && Director.Instance.CurrentScreen.FreeArmyCampSpace() == 0)
		{
			HideStatus();
			return;
		}
		
		if (isPause)
		{
			if (trainingUnitList.Count > 0)
			{
				StatusImage.Show();
				StatusImage.SetText(Localization.instance.Get("TextStopTrain"));
				Utils.ResizeTopStatusBackground(statusLabel.GetComponent<UILabel>(), statusBackground.GetComponent<UISprite>());
			}
			else if (Director.Instance.CurrentScreen.FreeArmyCampSpace() > 0)
			{
				StatusImage.Show();
				StatusImage.SetText(Localization.instance.Get("TextTrain"));
				Utils.ResizeTopStatusBackground(statusLabel.GetComponent<UILabel>(), statusBackground.GetComponent<UISprite>());
			}
			return;
		}
		if (!IsTraining)
		{
			StatusImage.Show();
			StatusImage.SetText(Localization.instance.Get("TextTrain"));
			Utils.ResizeTopStatusBackground(statusLabel.GetComponent<UILabel>(), statusBackground.GetComponent<UISprite>());
			return;
		}
	}

	/// <summary>
	/// Checks the field first so hiding never spawns a bubble from the pool.
	/// </summary>
	public void HideStatus()
	{
		if (statusImage != null)
		{
			StatusImage.Hide();
		}
	}
	
	/// <summary>
	/// Writes the layout SubInit reads, then appends isPause. An empty queue writes "null", "null",
	/// 0, "null".
	/// </summary>
	public override JSONArray SubSave()
	{
		JSONArray arr = new JSONArray();
		string trainUnitType = string.Empty;
		string trainUnitQuantity = string.Empty;
		if (trainingUnitList.Count > 0)
		{
			for (int i = 0; i < trainingUnitList.Count; i++)
			{
				trainUnitType += trainingUnitList[i].unitLevelRef.type;
				trainUnitQuantity += trainingUnitList[i].quantity;
				if (i < trainingUnitList.Count - 1)
				{
					trainUnitType += ",";
					trainUnitQuantity += ",";
				}
			}
			arr.Add(trainUnitType);
			arr.Add(trainUnitQuantity);
			arr.Add(totalTrainingTime);
			// On the fight screen the original reference time is kept. Elsewhere current server
			// time is written beside the current remaining total, so reload measures progress from
			// this save onwards; the format keeps whole seconds.
			if (Director.Instance.IsFightScreen())
			{
				arr.Add(savedTrainingTime.Value.ToString("yyyy/MM/dd HH:mm:ss"));
			}
			else
			{
				arr.Add(SFSConnector.GetCurrentServerTime().ToString("yyyy/MM/dd HH:mm:ss"));
			}
		}
		else
		{
			arr.Add("null");
			arr.Add("null");
			arr.Add(0);
			arr.Add("null");
		}
		
		if (endBoostTime != null)
		{
			arr.Add(endBoostTime.Value.ToString("yyyy/MM/dd HH:mm:ss"));
		}
		else
		{
			arr.Add("null");
		}
		
		arr.Add(isPause);
		
		return arr;
	}

	private bool IsBeingTrainedUnit(int type)
	{
		if (trainingUnitList.Count > 0)
		{
			return trainingUnitList[0].unitLevelRef.type == type;
		}
		return false;
	}
	
	/// <summary>
	/// Returns the first entry of the same type; AddUnitToQueue keeps one entry per type, so that
	/// is the only one.
	/// </summary>
	public TrainingUnitData GetUnitOnQueue(SoldierLevelReference soldierLevelRef)
	{
		for (int i = 0; i < trainingUnitList.Count; i++) 
		{
			if (trainingUnitList[i].unitLevelRef.type == soldierLevelRef.type) 
			{
				return trainingUnitList[i];
			}
		}
		return null;
	}
	
	public TrainingUnitData GetUnitOnQueue(int type)
	{
		for (int i = 0; i < trainingUnitList.Count; i++) 
		{
			if (trainingUnitList[i].unitLevelRef.type == type) 
			{
				return trainingUnitList[i];
			}
		}
		return null;
	}
	
	public bool IsUnitOnQueue(SoldierLevelReference soldierLevelRef)
	{
		for (int i = 0; i < trainingUnitList.Count; i++) 
		{
			if (trainingUnitList[i].unitLevelRef.type == soldierLevelRef.type) 
			{
				return true;
			}
		}
		return false;
	}

	public override void PrepareAfterInit()
	{
	}
	
	private bool isActiveLight = false;
	
	/// <summary>
	/// The flag stops repeated calls from restarting the light animation; activeLight is set up in
	/// AddBuildingData.
	/// </summary>
	public void ActiveLight()
	{
		if (!isActiveLight && activeLight != null)
		{
			isActiveLight = true;
			activeLight.SetActive(true);
			activeLight.GetComponent<Animation>().Play();
		}
	}
	
	public void InActiveLight()
	{
		isActiveLight = false;
		if (activeLight != null)
		{
			activeLight.SetActive(false);
			activeLight.GetComponent<Animation>().Stop();
		}
	}

	private GameObject activeLight;
	
	public bool shouldAddFirstUnitOnly = false;
	
	public override void EventFinishBuildingFirstBuild ()
	{
		UnitTrainingManager.AddBarrack(this);
	}

	public override void EventStartBuildTime (bool isReload)
	{
		if (isReload)
		{
			PauseTraining();
		}
	}

	/// <summary>
	/// Starting an upgrade pauses training, cancels any boost with its countdown and animation, and
	/// zeroes capacity.
	/// </summary>
	public override void UpgradeBuildingCallback ()
	{
		PauseTraining();
		if (isBoost)
		{
			isBoost = false;
			endBoostTime = null;
			EndBoost();
			RemoveBoostAnimation();
		}
		crtCapacity = 0;
	}

	public override void InitDataForFightScreen ()
	{
		if (isBoost) 
		{
			AddBoostAnimation();
		}
	}

	public override void AddBuildingData (bool isReload)
	{
		isActiveLight = false;
		// Assumes the prefab is a TrainingGroundPrefab; the light starts off until ShowLight turns
		// it on.
		activeLight = (buildingPrefab as TrainingGroundPrefab).light.gameObject;
		activeLight.SetActive(false);


		// On reload, StartBarrackWork sets the running state instead of ResumeTraining.
		if (!isReload) 
		{
			ResumeTraining();
		}
		if(isBoost) 
		{
			AddBoostAnimation();
		}
	}
	
	public override void FinishBuildingCallback ()
	{
		// UpdateCurrentCapacity adds to the current value, so capacity must already be zero or it
		// is counted twice.
		UpdateCurrentCapacity();
		base.FinishBuildingCallback();
	}

	public override void CancelUpgradeCallback (bool isRemoved = false)
	{
		// isRemoved skips re-registration and capacity, since the barrack is going away.
		if (!isRemoved)
		{
			BarrackManager.Instance.AddBarrack(this);
			ResumeTraining();
			if(isBoost) 
			{
				AddBoostAnimation();
			}
			UpdateCurrentCapacity();
		}
	}
	
	private void UpdateCurrentCapacity()
	{
		for (int i = 0; i < trainingUnitList.Count; i++)
		{
			crtCapacity += trainingUnitList[i].unitLevelRef.soldierRef.housingSpace * trainingUnitList[i].quantity;
		}
	}

	public override void SetStatusLabel (State newState)
	{
		switch (newState)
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
				break;
		}
	}

	/// <summary>
	/// Returns 0 both for the head entry and when the type is not queued; only the latter is
	/// logged.
	/// </summary>
	public int IndexInTrainingQueue(SoldierLevelReference soldierLevelRef)
	{
		for (int i = 0; i < trainingUnitList.Count; i++)
		{
			if (trainingUnitList[i].unitLevelRef.type == soldierLevelRef.type)
			{
				return i;
			}
		}
		Utils.Log("Cant find " + soldierLevelRef.type + " in queue");
		return 0;
	}

	/// <summary>
	/// While moved onto an invalid spot, positions come from the tile the building was picked up
	/// from; otherwise from its current start tile. The builder point is one row further along than
	/// the inside point: with 3 tiles per side, y + 2 against y + 1.
	/// </summary>
	public override Vector3 GetBuilderPos ()
	{
		if (state == State.MOVING && !isInValidTile)
		{
			tmpTile = new Tile(originalTile.xPos + 1, originalTile.yPos + numTilesOneSideOccupied - 1);
		}
		else
		{
			tmpTile = new Tile(startTile.xPos + 1, startTile.yPos + numTilesOneSideOccupied - 1);
		}
		return floor.TileToWorld(tmpTile);
	}
	
	
	public override Vector3 GetInsideHousePos() 
	{
		if (state == State.MOVING && !isInValidTile)
		{
			tmpTile = new Tile(originalTile.xPos + 1, originalTile.yPos + numTilesOneSideOccupied - 2);
		}
		else
		{
			tmpTile = new Tile(startTile.xPos + 1, startTile.yPos + numTilesOneSideOccupied - 2);
		}
		return floor.TileToWorld(tmpTile);
	}
}
