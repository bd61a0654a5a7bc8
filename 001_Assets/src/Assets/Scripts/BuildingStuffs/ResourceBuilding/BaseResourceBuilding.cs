/*
 * Runs a resource-producing building that earns one unit every secondToIncreaseOne seconds,
 * counted from a stored start time (startProcedureTime) against server time. A gem-paid boost
 * halves the seconds per unit for a fixed window. SubInit loads the start time and the boost
 * window, and SubSave writes them back in the same order. InitResourceBuilding and StartProcedure
 * schedule ProcedureResource, which recomputes the stored amount through CalculateResource on each
 * tick and updates the collect mark and the popup. CollectResource moves the amount into player
 * storage and rewinds the start time so that unfinished progress carries over. All instances share
 * a static registry and a static flag that controls collect-button visibility.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Boomlagoon.JSON;
using BattleData;

public class BaseResourceBuilding: BuildingAnimation
{
	public HUDUser.UseResource resourceType;
	public int boostMultiplier = 2;
	public GameObject resourceImage;
	
	
	public ParticleSystem collectResourceEffect;
	
	#region Collect mark
	protected Vector3 btnMarkPos = new Vector3(0, 0, 28);
	/// <summary>
	/// Spawns the collect marker from the pool the first time it is read, choosing the prefab by
	/// resourceType. It places the marker at the top tile, parents it to child and offsets it by
	/// btnMarkPos. Its button message is wired to call CollectResource on this object, and it
	/// starts hidden. Code that only wants to hide the marker checks btnMark first, so reading this
	/// property does not spawn one needlessly.
	/// </summary>
	public HUDButton BtnMark
	{
		get
		{	if (btnMark == null)
			{
				Transform collectMarkTransform = null;
				switch (resourceType) {
				case HUDUser.UseResource.GOLD:
					collectMarkTransform = MyPoolManager.Spawn("CollectMarkGoldMine", false, true);
					break;
				case HUDUser.UseResource.WATER:
					collectMarkTransform = MyPoolManager.Spawn("CollectMarkElixir", false, true);
					break;
				case HUDUser.UseResource.DARK_WATER:
					collectMarkTransform = MyPoolManager.Spawn("CollectMarkDarkElixir", false, true);
					break;
				}
				
				collectMarkTransform.position = floor.TileToWorld(GetTopTile());
				collectMarkTransform.parent = child;
				
				collectMarkTransform.localPosition += btnMarkPos;
				btnMark = collectMarkTransform.GetComponent<HUDButton>();
				btnMark.Init(false, true);
				btnMark.buttonMessage.target = gameObject;
				btnMark.buttonMessage.functionName = "CollectResource";

				btnMark.Hide();
			}
			return btnMark;
		}	
	}
	
	/// <summary>
	/// Shared by every resource building: while false, ShowHideCollectMarkPoint will not fade a
	/// mark in. ShowCollectButtons does not set it back to true while in edit mode.
	/// </summary>
	public static bool isShowingCollectButtons = true;	
	
	public static void HideCollectButtons()
	{
		isShowingCollectButtons = false;
		HUDRoot.Instance.HideAll();
	}
	
	public static void ShowCollectButtons()
	{
		if (!Global.isEditMode)
		{
			isShowingCollectButtons = true;
			HUDRoot.Instance.ShowAll();
		}
	}
	
	/// <summary>
	/// Returns the marker to the pool and clears the field, so the next read of BtnMark spawns and
	/// wires a fresh one.
	/// </summary>
	public void RemoveBtnMark()
	{
		if (btnMark != null)
		{
			btnMark.RemoveButton();
			MyPoolManager.Despawn(btnMark.transform);
			btnMark = null;
		}
	}
	
	#endregion
	
	
	#region Resource management
	
	
	
	protected Vector3 collectResourceQtnPos = new Vector3(0, 0, 18);
	
	
	/// <summary>
	/// Registry that CheckCollectResourceButton walks. AddResourceBuilding adds each building only
	/// once, using a reference comparison.
	/// </summary>
	private static List<BaseResourceBuilding> listResourceBuilding = new List<BaseResourceBuilding>();
	
	
	
	private float percent;
	private int imageLevel;
	private HUDImage collectMark;
	private HUDButton btnMark;
	private int collectableNumb;
	
	private DateTime serverTime;
	private float secondsPass;
	private TimeSpan timeLeft;
	
	private int resourceQtn;
	private DateTime? startBoostTime;
	private DateTime? endBoostTime;
	private float tempBoostSeconds;
	private int tempBoostCountDown;
	private float tempCrtResource;
	private UILabel objectBoostTimeLabel;
	private string[] values;
	/// <summary>
	/// Seconds produced beyond the last whole unit. CalculateResource sets it when checkLeftOver is
	/// true, and CollectResource uses it to back-date the new start time and then resets it to
	/// zero.
	/// </summary>
	private float leftOverResourceSeconds;
	private float animationDelay = 4f;
	private float boostAnimationSpeed = 3f;
	/// <summary>
	/// How many seconds to increate one.
	/// </summary>
	public float secondToIncreaseOne;
	public bool isBoost;
	public bool isCountDownBoost;
	public int campaignLootableValue;
	
	public override void Destroy()
	{
		listResourceBuilding.Clear();
		if (btnMark != null)
		{
			RemoveBtnMark();
		}
		base.Destroy();
	}
	
	public override void Awake()
	{
		base.Awake();
	}
	
	public override void PrepareAfterInit()
	{
		reference.groupType = 0;
	}
	
	private void AddResourceBuilding(BaseResourceBuilding resourceBuilding)
	{
		for (int i = 0; i < listResourceBuilding.Count; i++)
		{
			if (listResourceBuilding[i] == resourceBuilding)
			{
				return;
			}
		}
		listResourceBuilding.Add(resourceBuilding);
	}
	
	/// <summary>
	/// Raise when finishUpgrading.
	/// </summary>
	public override void UpgradeBuildingCallback ()
	{
		// Cashes out what was produced before the upgrade. PauseProcedure then clears the start
		// time and the stored amount, so nothing accrues until production resumes, and any running
		// boost is cancelled outright.
		currentCapacity = CalculateResource(startProcedureTime, secondToIncreaseOne);
		
		if (currentCapacity > 0)
		{
			CollectResource();
		}
		PauseProcedure();
		UpdateResourceImage();
		
		if (IsBoosting())
		{
			isBoost = false;
			isCountDownBoost = false;
			startBoostTime = null;
			endBoostTime = null;
			secondToIncreaseOne = GetNormalRate();
			EndBoost();
			RemoveBoostAnimation();
		}
	}

	public override void HideEditMode (bool hideAll = false)
	{
		if (IsBoosting())
		{
			HideBoostAnimation();
		}
		base.HideEditMode (hideAll);
	}

	public override void ShowEditMode (bool showAll = false)
	{
		if (IsBoosting())
		{
			ShowBoostAnimation();
		}
		
		base.ShowEditMode (showAll);
	}

	public override bool IsBoosting ()
	{
		return isBoost;
	}
	
	/// <summary>
	/// Event add building data.
	/// </summary>
	/// <param name="isReload">If set to <c>true</c> is reload.</param>
	public override void AddBuildingData (bool isReload)
	{
		// A boosted building under construction keeps its current animation speed; only a boosted,
		// finished building gets the faster speed and the boost effect.
		if (isBoost && !IsInConstruction)
		{
			buildingPrefab.ChangeAnimationSpeed(boostAnimationSpeed);
			AddBoostAnimation();
		}
		else if (!isBoost)
		{
			buildingPrefab.ChangeAnimationSpeed(1);
		}
		
		AddResourceBuilding (this);
	}

	public override void CancelUpgradeCallback (bool isRemoved = false)
	{
		if (!isRemoved && isBoost)
		{
			buildingPrefab.ChangeAnimationSpeed(boostAnimationSpeed);
			AddBoostAnimation();
		}
	}
	
	/// <summary>
	/// Event when finishing building first build.
	/// </summary>
	public override void FinishBuildingCallback ()
	{
		UpdateCollectedResource();
		collectableNumb = ((ResourceBuildingReference)reference).collectableNumb;
		ResumeProcedure();
		UpdateResourceImage();
	}

	/// <summary>
	/// Reads indices 0 to 2 in the order SubSave writes them: production start, boost start, boost
	/// end.
	/// </summary>
	public override void SubInit (JSONArray dataArr)
	{
		if (dataArr != null)
		{
			startProcedureTime = Utils.ConvertStringToTime(dataArr[0].Str);
			
			startBoostTime = Utils.ConvertStringToTime(dataArr[1].Str);
			endBoostTime = Utils.ConvertStringToTime(dataArr[2].Str);
			serverTime = SFSConnector.GetCurrentServerTime();
			
			// A start time later than server time is clamped to now, so elapsed time is never
			// negative.
			if (startProcedureTime != null && startProcedureTime > serverTime)
			{
				startProcedureTime = serverTime;
			}
			
			// When replaying a battle, the clock is set back to the recorded server time minus the
			// battle duration, so the boost check matches the moment the battle began.
			if (FightScreen.isReplay && FightScreen.playerReplayData.ContainsKey("serverTime"))
			{
				serverTime = Utils.ConvertStringToTime(FightScreen.playerReplayData.GetString("serverTime")).Value.AddSeconds(-BattleEvent.battleTime);
			}
			
			if (startBoostTime!= null && endBoostTime != null)
			{
				// The boost counts as active only if less than the boost duration has passed since
				// it started; otherwise it is switched off.
				if (serverTime.Subtract((DateTime)startBoostTime).TotalSeconds > GameConstants.RESOUCE_BUILDING_BOOST_SECONDS)
				{
					DisableBoost();
				}
				else
				{
					isBoost = true;
					isCountDownBoost = true;
				}
			}
		}
		
		collectResourceEffect = child.GetComponentInChildren<ParticleSystem>();
		collectableNumb = ((ResourceBuildingReference)reference).collectableNumb;
	}
	
	public override void EventStartBuildTime (bool isReload)
	{
		SetResourceImage(0);
	}

	/// <summary>
	/// With no saved start time, production starts now, so the stored amount begins at zero. The
	/// repeating timer runs at twice the rate while boosting.
	/// </summary>
	public override void InitResourceBuilding(bool isReload = false)
	{
		if (canProcedure == true)
		{	
			if (startProcedureTime == null)
			{
				startProcedureTime = SFSConnector.GetCurrentServerTime();
			}
			
			secondToIncreaseOne = 3600f / reference.productionRate;

			currentCapacity = CalculateResource(startProcedureTime, secondToIncreaseOne);
			
			ShowHideCollectMarkPoint (true);
			
			StopProcedure();
			PlayAnimation();
			if (!IsBoosting())
			{
				InvokeRepeating("ProcedureResource", 0f, secondToIncreaseOne);
			}
			else
			{
				InvokeRepeating("ProcedureResource", 0f, secondToIncreaseOne / 2f);
			}
		}
		UpdateCollectedResource();
	}
	
	public override void ExitEditMode()
	{
		ShowCollectButtons();
		ShowHideCollectMarkPoint(true);
		base.ExitEditMode();
	}
	
	/// <summary>
	/// Animates only when the building is not full. The random delay of up to animationDelay
	/// seconds staggers the start between buildings.
	/// </summary>
	public override void PlayAnimation()
	{
		if (currentCapacity < reference.capacity)
		{
			Invoke("PlayAnimationReady", UnityEngine.Random.Range(0f, animationDelay));
		}
	}
	
	public void PlayAnimationReady()
	{
		base.PlayAnimation();
	}
	
	/// <summary>
	/// Hides the mark in any state where collecting is not allowed. Checking btnMark before BtnMark
	/// avoids spawning a marker just to hide it.
	/// </summary>
	public override void ShowHideCollectMarkPoint(bool shouldFade = true)
	{
		if (Global.isViewingOther || Director.Instance.IsFightScreen() || isUpgrading || isDestroyed || IsSelected() || Global.isEditMode)
		{
			if (btnMark != null && BtnMark.IsActive())
			{
				if (shouldFade)
				{
					BtnMark.FadeOut();
				}
				else
				{
					BtnMark.Hide();
				}
			}
			return;
		}
		
		if (PassCollectMarkPoint())
		{
			if (isShowingCollectButtons && !BtnMark.IsActive())
			{
				BtnMark.FadeIn();
			}
			
			// A plain white mark means the player's storage and this building both have room.
			// Otherwise the background color tween is left running.
			if (!HUDUser.Instance.IsMaxResource(resourceType) && currentCapacity < reference.capacity)
			{
				if (BtnMark.backgroundTweenColor != null)
				{
					BtnMark.backgroundTweenColor.enabled = false;
				}
				BtnMark.ChangeColor(Color.white);
			}
			else if (BtnMark.backgroundTweenColor != null)
			{
				BtnMark.backgroundTweenColor.enabled = true;
			}
		}
		else if (btnMark != null && BtnMark.IsActive())
		{
			BtnMark.FadeOut();
		}
	}
	
	/// <summary>
	/// The mark appears once the stored amount reaches the reference's collectableNumb threshold.
	/// </summary>
	public override bool PassCollectMarkPoint()
	{
		return currentCapacity >= collectableNumb;
	}
	
	public override void SetPopupInfo(UISlider aPopupInfoCapProgress, StringProcessor aPopupInfoCapLabel, string processStringInput)
	{
		popupInfoCapProgress = aPopupInfoCapProgress;
		popupInfoCapLabel = aPopupInfoCapLabel;
		processString = processStringInput;
		isOpenPopupInfo = aPopupInfoCapProgress != null;
	}
	
	public override void UpdateResourceBuildingCapacityImageForFight()
	{
		UpdateResourceImage();
	}
	
	/// <summary>
	/// Maps the fill percentage to images 0 to 5 in 20 % bands; exactly 0 % gives image 0. In
	/// campaign fights the percentage is scaled by remaining health. In other fights the
	/// already-looted amount is added back and the result is scaled by the share still lootable.
	/// Example: capacity 1000, current 300, max lootable 400, lootable 200 gives (300+200)/1000 =
	/// 50 %, times 200/400 = 25 %, which is image 2.
	/// </summary>
	private void UpdateResourceImage()
	{
		float capacityPercent = 100f * currentCapacity / reference.capacity;
		if (Director.Instance.IsFightScreen())
		{
			if (FightScreen.isCampaign)
			{
				capacityPercent = 100f * currentCapacity / reference.capacity * (1f - currentDamage * 1f / strength);
			}
			else
			{
				capacityPercent = 100f * (currentCapacity + (maxLootableCapacity - lootableCapacity)) / reference.capacity;
				capacityPercent *= 1f * lootableCapacity / maxLootableCapacity;
			}
		}
		
		int level = 0;
		if (0f < capacityPercent && capacityPercent < 20f)
		{
			level = 1;
		}
		else if (20f <= capacityPercent && capacityPercent < 40f)
		{
			level = 2;
		}
		else if (40f <= capacityPercent && capacityPercent < 60f)
		{
			level = 3;
		}
		else if (60f <= capacityPercent && capacityPercent < 80f)
		{
			level = 4;
		}
		else if (80f <= capacityPercent)
		{
			level = 5;
		}
		
		if (child == null)
		{
			return;
		}
		SetResourceImage(level);
	}
	
	public override void EventStartBuild()
	{
	}
	
	/// <summary>
	/// Recomputes the amount from timestamps on each tick instead of adding one, so missed or late
	/// ticks do not lose resource. The label values swap order for non-English text. Once full, the
	/// amount is clamped and the timer stops until a collection restarts it.
	/// </summary>
	private void ProcedureResource()
	{
		if (canProcedure)
		{
			currentCapacity = CalculateResource(startProcedureTime, secondToIncreaseOne);
			
			if (isOpenPopupInfo)
			{
				popupInfoCapProgress.sliderValue = Utils.GetBarWidth(currentCapacity, reference.capacity);
				if (Localization.instance.currentLanguage.ToUpper() == "ENGLISH")
				{
					values = new string[] { currentCapacity.ToString(), reference.capacity.ToString(), GetConnectCharacter() };
				}
				else
				{
					values = new string[] { reference.capacity.ToString(), currentCapacity.ToString(), GetConnectCharacter() };
				}
				popupInfoCapLabel.ProcessString(processString, values);
			}
			
			if (IsSelected())
			{
				if (currentCapacity > 0)
				{
					UpdateResourceImage();
					EnableButtonCollect();
				}
				else
				{
					DisableButtonCollect();
				}
			}
			
			ShowHideCollectMarkPoint(true);
			
			if (currentCapacity >= reference.capacity)
			{
				currentCapacity = reference.capacity;
				StopProcedure();
			}
		}
	}
	
	/// <summary>
	/// Does nothing during a fight or when the timer is already running, so repeated calls never
	/// stack timers.
	/// </summary>
	private void StartProcedure()
	{
		if (!Director.Instance.IsFightScreen() && !IsInvoking("ProcedureResource"))
		{
			PlayAnimationReady();
			if (!IsBoosting())
			{
				InvokeRepeating("ProcedureResource", 0f, secondToIncreaseOne);
			}
			else
			{
				InvokeRepeating("ProcedureResource", 0f, secondToIncreaseOne / 2f);
			}
		}
	}
	
	public void StopProcedure()
	{
		StopAnimation();
		if (IsInvoking("PlayAnimationReady"))
		{
			CancelInvoke("PlayAnimationReady");
		}
		if (IsInvoking("ProcedureResource"))
		{
			CancelInvoke("ProcedureResource");
		}
	}
	
	/// <summary>
	/// Unlike StopProcedure, this also clears the start time and the amount, so CalculateResource
	/// returns 0 until a new start time is set.
	/// </summary>
	public void PauseProcedure()
	{
		if (IsInvoking("ProcedureResource"))
		{
			StopAnimation();
			CancelInvoke("ProcedureResource");
		}
		startProcedureTime = null;
		currentCapacity = 0;
	}
	
	/// <summary>
	/// After an upgrade, production is counted from the start of the build plus the previous
	/// level's build time, capped at now. It falls back to now when that reference is missing, at
	/// level 1, or when no build start is known.
	/// </summary>
	public void ResumeProcedure()
	{
		if (level > 1 && startBuildTime.HasValue)
		{
			BuildingReference previousReference = BuildingReference.Get(type, listType, level - 1);
			DateTime now = SFSConnector.GetCurrentServerTime();
			if (previousReference != null)
			{
				DateTime finishBuildTime = startBuildTime.Value.AddSeconds(previousReference.buildTime);
				if (finishBuildTime > now)
				{
					finishBuildTime = now;
				}
				startProcedureTime = finishBuildTime;
			}
			else
			{
				startProcedureTime = now;
			}
		}
		else
		{
			startProcedureTime = SFSConnector.GetCurrentServerTime();
		}
		StartProcedure();
	}
	
	/// <summary>
	/// Back-dates production to the moment construction finished, capped at now, so a callback that
	/// arrives late still credits the time since then.
	/// </summary>
	public override void EventFinishBuildingFirstBuild()
	{
		if (startBuildTime.HasValue && reference != null)
		{
			DateTime now = SFSConnector.GetCurrentServerTime();
			DateTime finishBuildTime = startBuildTime.Value.AddSeconds(reference.buildTime);
			if (finishBuildTime > now)
			{
				finishBuildTime = now;
			}
			startProcedureTime = finishBuildTime;
		}
	}
	
	/// <summary>
	/// Computes with checkLeftOver on, so leftOverResourceSeconds is set by the time the start time
	/// is rebuilt below.
	/// </summary>
	public override void CollectResource()
	{
		int producedResource = CalculateResource(startProcedureTime, secondToIncreaseOne, true);
		currentCapacity = CheckMaxCapacity(producedResource);
		
		if (currentCapacity > 0)
		{
			// With storage already full, nothing is moved: the player sees a warning and the
			// building switches to the selecting state.
			if (HUDUser.Instance.StoragesAreFull(resourceType))
			{
				UIVariables.AddVar("resourceType", HUDUser.Instance.GetResourceName(resourceType, false));
				HUDRoot.Instance.AddFlyText(Vector3.zero, StringProcessor.GetProcessString("FlyText_UpgradeResourceStorage", true), Color.red, 0.2f, 2f, false, 1f, 0f, 0.5f, 0f, true);
				ChangeButtonsInfo();
				BtnMark.FadeOut();
				SetState(TileObject.State.SELECTING);
				return;
			}
			
			bool isStorageFilled = false;
			int collectAmount = currentCapacity;
			// If storage has only partial room, only that much is taken. Example: max 5000, held
			// 4800, stored 500 means 200 is collected and 300 stays in the building.
			if (HUDUser.Instance.StoragesAreFull(resourceType, currentCapacity))
			{
				collectAmount = HUDUser.Instance.GetMaxResourceCapacity(resourceType) - HUDUser.Instance.GetResource(resourceType);
				isStorageFilled = true;
			}
			
			HUDUser.Instance.AddResource(resourceType, collectAmount, false);
			DisplayResourceCollect(collectAmount);
			currentCapacity -= collectAmount;
			DisableButtonCollect();
			
			DateTime now = SFSConnector.GetCurrentServerTime();
			// An empty building restarts from now minus the leftover seconds. With 18 s per unit
			// and 7 s leftover, the next unit comes 11 s later.
			if (!isStorageFilled)
			{
				startProcedureTime = now.AddSeconds(-leftOverResourceSeconds);
			}
			else
			{
				// When some resource stays in the building, the start time is moved back by the
				// seconds that the remainder is worth, so the next CalculateResource returns it
				// again. Outside a boost, 300 remaining at 18 s per unit means 5400 s back.
				// Boosted units (boostResource) counted since the later of the boost start and the
				// production start change that figure.
				float boostResource = 0f;
				if (isBoost && startBoostTime.HasValue)
				{
					float boostSeconds;
					if (startProcedureTime.Value < startBoostTime.Value)
					{
						boostSeconds = (float)now.Subtract(startBoostTime.Value).TotalSeconds;
					}
					else
					{
						boostSeconds = (float)now.Subtract(startProcedureTime.Value).TotalSeconds;
					}
					boostResource = boostSeconds / GetBoostRate();
				}
				
				int remainingSeconds;
				if (isBoost && startProcedureTime.Value > startBoostTime.Value)
				{
					remainingSeconds = (int)(currentCapacity * GetBoostRate());
				}
				else
				{
					remainingSeconds = (int)((currentCapacity - (int)(boostResource / 2f)) * GetNormalRate());
				}
				startProcedureTime = now.AddSeconds(-remainingSeconds - leftOverResourceSeconds);
			}
			
			// A start time at or after the boost end means the boost window has been used up, so
			// the boost data is cleared.
			if (endBoostTime.HasValue && startProcedureTime.Value >= endBoostTime.Value)
			{
				startBoostTime = null;
				endBoostTime = null;
				isBoost = false;
				SetButtonsInfo();
			}
			
			leftOverResourceSeconds = 0f;
			ShowHideCollectMarkPoint(true);
			UpdateResourceImage();
			AudioManager.Instance.PlayCollectSound(type);
			
			if (currentCapacity < reference.capacity && !buildingPrefab.IsPlayAnimations())
			{
				PlayAnimationReady();
			}
		}
	}
	
	/// <summary>
	/// Shows the collected amount as floating text above the building, with a color chosen by
	/// resource type. It restarts the production timer at secondToIncreaseOne if it is not running.
	/// </summary>
	public void DisplayResourceCollect(int value)
	{
		Vector3 flyTextPosition = floor.TileToWorld(GetTopTile()) + new Vector3(0f, 0f, 45f);
		if (resourceType == HUDUser.UseResource.GOLD)
		{
			HUDRoot.Instance.AddFlyTextFollowObject(flyTextPosition, value.ToString(), Color.green, 0f, 1f, 1f, 0f, 0.5f, 0.8f, 40f);
		}
		else if (resourceType == HUDUser.UseResource.WATER)
		{
			HUDRoot.Instance.AddFlyTextFollowObject(flyTextPosition, value.ToString(), new Color(1f, 0.68235296f, 0f), 0f, 1f, 1f, 0f, 0.5f, 0.8f, 40f);
		}
		else
		{
			HUDRoot.Instance.AddFlyTextFollowObject(flyTextPosition, value.ToString(), Color.yellow, 0f, 1f, 1f, 0f, 0.5f, 0.8f, 40f);
		}
		
		DoCollectResource(collectResourceEffect, currentCapacity, reference.capacity);
		
		if (!IsInvoking("ProcedureResource"))
		{
			PlayAnimation();
			InvokeRepeating("ProcedureResource", 0f, secondToIncreaseOne);
		}
	}
	
	private void DoCollectResource(ParticleSystem collectResourceEffect, int currentCapacity, int capacity)
	{
		// The particle count scales with the remaining fill, with a floor of 10. Capacity 1000 and
		// 100 remaining gives 500*100/1000 = 50; an emptied building gives 10.
		int emitCount = Mathf.Max(10, 500 * currentCapacity / capacity);
		buildingPrefab.EmitResource(emitCount);
	}
	
	public override void BuildingDestroyEvent()
	{
		if (isBoost && !IsInConstruction)
		{
			RemoveBoostAnimation();
		}
	}
	
	/// <summary>
	/// In a campaign fight of type 2, the building holds nothing. In other fights the amount is
	/// clamped to capacity, and the start time is rewritten to exactly that many units ago, so loot
	/// math through UpdateProcedureTimeAfterSteal starts from a consistent time.
	/// </summary>
	public override void InitDataForFightScreen()
	{
		if (FightScreen.isCampaign)
		{
			if (FightScreen.campType == 2)
			{
				currentCapacity = 0;
			}
		}
		else
		{
			secondToIncreaseOne = 3600f / reference.productionRate;
			if (IsInConstruction)
			{
				currentCapacity = 0;
			}
			else
			{
				currentCapacity = CalculateResource(startProcedureTime, secondToIncreaseOne);
			}
			
			if (currentCapacity > reference.capacity)
			{
				currentCapacity = reference.capacity;
				startProcedureTime = CalculateResourceToTime();
			}
			
			if (isBoost && !IsInConstruction)
			{
				buildingPrefab.ChangeAnimationSpeed(boostAnimationSpeed);
				AddBoostAnimation();
			}
		}
	}
	
	private DateTime CalculateResourceToTime()
	{
		return SFSConnector.GetCurrentServerTime().AddSeconds(-(secondToIncreaseOne * currentCapacity));
	}
	
	/// <summary>
	/// Outside campaigns, the loot is half the stored amount times the multiplier, truncated.
	/// Multiplier 1 with 301 stored gives 150.
	/// </summary>
	public override int GetLootableAmount(float multiplier, int defenderTownHallLevel)
	{
		if (FightScreen.isCampaign)
		{
			return campaignLootableValue;
		}
		
		if (currentCapacity >= reference.capacity)
		{
			if (IsInvoking("PlayAnimationReady"))
			{
				CancelInvoke("PlayAnimationReady");
			}
			StopAnimation();
		}
		return (int)(multiplier * currentCapacity * 0.5f);
	}
	
	/// <summary>
	/// Outside a fight, the fill image refreshes every 20 seconds; inside a fight it refreshes
	/// once.
	/// </summary>
	public void UpdateCollectedResource()
	{
		if ((Director.Instance.currentScreen as FightScreen) == null)
		{
			InvokeRepeating("UpdateResourceImage", 0f, 20f);
		}
		else
		{
			UpdateResourceImage();
		}
	}
	
	public float GetNormalRate()
	{
		return 3600f / reference.productionRate;
	}
	
	private float GetBoostRate()
	{
		return 3600f / reference.productionRate / 2f;
	}
	
	/// <summary>
	/// Besides returning the count, this overwrites the shared serverTime, secondsPass and
	/// leftOverResourceSeconds fields. Without a boost, the count is floor(elapsed / seconds per
	/// unit) and negative elapsed time counts as 0. Example: 100 s at 18 s per unit gives 5 units
	/// with 10 s left over.
	/// </summary>
	public int CalculateResource(DateTime? aStartProcedureTime, float aSecondToIncreaseOne, bool checkLeftOver = false)
	{
		tempCrtResource = 0f;
		if (aStartProcedureTime.HasValue)
		{
			serverTime = SFSConnector.GetCurrentServerTime();
			
			// With a boost recorded, time before the boost start earns at the normal rate and time
			// inside the window at the boosted rate. Example: start 90 s before a boost that began
			// 45 s ago and is still running, at 18 and 9 s per unit, gives 90/18 + floor(45/9) =
			// 10 units.
			if (startBoostTime.HasValue && endBoostTime.HasValue)
			{
				if (startProcedureTime.Value < startBoostTime.Value)
				{
					tempCrtResource = (float)startBoostTime.Value.Subtract(aStartProcedureTime.Value).TotalSeconds / GetNormalRate();
					tempBoostSeconds = (float)serverTime.Subtract(startBoostTime.Value).TotalSeconds;
				}
				else
				{
					tempBoostSeconds = (float)serverTime.Subtract(aStartProcedureTime.Value).TotalSeconds;
				}
				
				if (serverTime <= endBoostTime.Value)
				{
					tempCrtResource += Mathf.Floor(tempBoostSeconds / GetBoostRate());
					leftOverResourceSeconds = checkLeftOver ? tempBoostSeconds % GetBoostRate() : 0f;
				}
				else
				{
					// Once the boost has ended, seconds after the end, capped at the boosted span,
					// earn at the normal rate. The rest of the span earns at the boosted rate.
					secondsPass = Mathf.Min((float)serverTime.Subtract(endBoostTime.Value).TotalSeconds, tempBoostSeconds);
					tempBoostSeconds -= secondsPass;
					tempCrtResource += tempBoostSeconds / GetBoostRate();
					leftOverResourceSeconds = checkLeftOver ? tempBoostSeconds % GetBoostRate() : 0f;
					tempCrtResource += Mathf.Floor(secondsPass / GetNormalRate());
					leftOverResourceSeconds += checkLeftOver ? secondsPass % GetNormalRate() : 0f;
				}
				return (int)tempCrtResource;
			}
			
			timeLeft = serverTime.Subtract(aStartProcedureTime.Value);
			secondsPass = timeLeft.TotalSeconds > 0d ? (float)timeLeft.TotalSeconds : 0f;
			leftOverResourceSeconds = checkLeftOver ? secondsPass % aSecondToIncreaseOne : 0f;
			return (int)Mathf.Floor(secondsPass / aSecondToIncreaseOne);
		}
		return 0;
	}
	
	public float CalculateResourceToTime(int rQuantity)
	{
		return rQuantity * secondToIncreaseOne;
	}
	
	/// <summary>
	/// Moving the start time forward by the stolen units' worth lowers every later calculation by
	/// that many units. For example, 20 stolen at 18 s per unit moves it 360 s.
	/// </summary>
	public virtual void UpdateProcedureTimeAfterSteal(int aLootResource)
	{
		if (startProcedureTime.HasValue)
		{
			startProcedureTime = startProcedureTime.Value.AddSeconds(CalculateResourceToTime(aLootResource));
		}
	}
	
	/// <summary>
	/// Collects first, so anything already produced is credited before the rate changes, then
	/// charges gems and opens a window of RESOUCE_BUILDING_BOOST_SECONDS. Without enough gems, the
	/// shop popup opens instead; base.EnableBoost runs in both cases.
	/// </summary>
	public override void EnableBoost()
	{
		if (HUDUser.Instance.CanPurchase(HUDUser.UseResource.GEM, reference.boostCost))
		{
			CollectResource();
			HUDUser.Instance.DeductResource(HUDUser.UseResource.GEM, reference.boostCost);
			isBoost = true;
			isCountDownBoost = true;
			startBoostTime = SFSConnector.GetCurrentServerTime();
			endBoostTime = startBoostTime.Value.AddSeconds(GameConstants.RESOUCE_BUILDING_BOOST_SECONDS);
			secondToIncreaseOne = 3600f / reference.productionRate / 2f;
			StopProcedure();
			StartProcedure();
			buildingPrefab.ChangeAnimationSpeed(boostAnimationSpeed);
			
			try
			{
				GemTracking.AddGemUsed(GemTracking.BOOST, reference.boostCost, HUDUser.Instance.GetGem(), string.Empty);
			}
			catch (ArgumentNullException e)
			{
				Debug.LogError("ArgumentNullException " + e.ToString());
			}
			catch (Exception e)
			{
				Debug.LogError("Second ArgumentNullException " + e.ToString());
			}
		}
		else
		{
			UIPopup.Instance.SetContent(UIPopup.PopupType.OPEN_SHOP_TREASURE, null, null);
		}
		base.EnableBoost();
	}
	
	/// <summary>
	/// Restores the normal rate and restarts the timer at that rate. isBoost and the boost
	/// timestamps stay set, so CalculateResource still splits time around the window.
	/// </summary>
	private void DisableBoost()
	{
		isCountDownBoost = false;
		secondToIncreaseOne = GetNormalRate();
		EndBoost();
		RemoveBoostAnimation();
		SetButtonsInfo();
		
		if (IsSelected() && isValidPosition && !Global.openingPopup)
		{
			UIManager.Instance.ShowButtonsInfo(this);
		}
		
		StopProcedure();
		StartProcedure();
		buildingPrefab.ChangeAnimationSpeed(1);
	}
	
	/// <summary>
	/// The countdown keeps running after StopUpdateBoostTime detaches the label, so expiry is still
	/// detected while no label is shown.
	/// </summary>
	public override void UpdateBoostTime(UILabel boostTimeLabel)
	{
		if (isCountDownBoost)
		{
			objectBoostTimeLabel = boostTimeLabel;
			if (!IsInvoking("BoostTimeCountDown"))
			{
				InvokeRepeating("BoostTimeCountDown", 0f, 0.3f);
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
		buildingPrefab.ChangeAnimationSpeed(1);
	}
	
	/// <summary>
	/// Ticks every 0.3 s. When no time remains, or no end time exists, it calls DisableBoost, which
	/// cancels this timer through EndBoost.
	/// </summary>
	private void BoostTimeCountDown()
	{
		if (endBoostTime.HasValue)
		{
			tempBoostCountDown = (int)endBoostTime.Value.Subtract(SFSConnector.GetCurrentServerTime()).TotalSeconds;
			if (objectBoostTimeLabel != null)
			{
				objectBoostTimeLabel.text = Utils.GetTime(tempBoostCountDown, 2);
			}
			
			if (tempBoostCountDown <= 0)
			{
				DisableBoost();
			}
		}
		else
		{
			DisableBoost();
		}
	}
	
	public override void SetStatusLabel(TileObject.State newState)
	{
		switch (newState)
		{
		case TileObject.State.PLACED:
			ShowHideCollectMarkPoint(true);
			break;
		}
	}
	
	/// <summary>
	/// Writes [production start, boost start, boost end, campaignLootableValue], using the string
	/// "null" for missing times. Ghost accounts always save the production start as "null".
	/// </summary>
	public override JSONArray SubSave()
	{
		JSONArray dataArr = new JSONArray();
		
		if (startProcedureTime.HasValue)
		{
			if (AccountManager.isGhost)
			{
				dataArr.Add("null");
			}
			else
			{
				dataArr.Add(startProcedureTime.Value.ToString("yyyy/MM/dd HH:mm:ss"));
			}
		}
		else
		{
			dataArr.Add("null");
		}
		
		if (startBoostTime.HasValue)
		{
			dataArr.Add(startBoostTime.Value.ToString("yyyy/MM/dd HH:mm:ss"));
		}
		else
		{
			dataArr.Add("null");
		}
		
		if (endBoostTime.HasValue)
		{
			dataArr.Add(endBoostTime.Value.ToString("yyyy/MM/dd HH:mm:ss"));
		}
		else
		{
			dataArr.Add("null");
		}
		
		dataArr.Add((double)campaignLootableValue);
		return dataArr;
	}
	
	/// <summary>
	/// Re-evaluates the marks of buildings of one resource type. Their color depends on whether the
	/// player's storage is at maximum.
	/// </summary>
	public static void CheckCollectResourceButton(HUDUser.UseResource resourceType)
	{
		for (int i = 0; i < listResourceBuilding.Count; i++)
		{
			if (listResourceBuilding[i].resourceType == resourceType)
			{
				listResourceBuilding[i].ShowHideCollectMarkPoint(true);
			}
		}
	}
	
	public static void CheckCollectResourceButton()
	{
		for (int i = 0; i < listResourceBuilding.Count; i++)
		{
			listResourceBuilding[i].ShowHideCollectMarkPoint(true);
		}
	}
	
	#endregion
}
