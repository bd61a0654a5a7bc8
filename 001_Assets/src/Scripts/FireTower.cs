/*
 * Runs a fire tower that can attack one target or several at once, spending one round of ammo per
 * shot. The ammo is refilled by paying for the missing rounds. In single mode the base building
 * drives targeting, and a timed check raises the hit damage in two steps the longer the tower
 * keeps firing. In multi mode the tower keeps parallel per-slot arrays of targets and next-shot
 * times; it refills them, checks them and fires from them on its own update path, and uses
 * separate versions of each for replays. The attack state and ammo are saved and restored as a
 * two-element array, and a low-ammo label is shown over the building outside fights.
 */
using UnityEngine;
using Boomlagoon.JSON;

public class FireTower : DefensiveBuilding 
{
	/// <summary>
	/// Defaults only. PrepareSubStart overwrites these, and numMultiTargets and both AggregateTime
	/// fields, from the level table.
	/// </summary>
	private int initialDPS = 24;
	private int after2SecondDPS = 100;
	private int after5SecondDPS = 1000;
	private int multiTargetDPS = 50;
	public enum AttackState
	{
		SINGLE = 0,
		MULTI = 1,
		/// <summary>
		/// SINGLE_MODE has the same value, 0, as SINGLE, so the two compare equal.
		/// </summary>
		SINGLE_MODE = SINGLE
	};
	public AttackState attackState;

	/// <summary>
	/// Written only as a by-product of CalculateCostToReload.
	/// </summary>
	private int roundsLeft;

	protected Vector3 statusPos = new Vector3(0f, 0f, 37f);
	private Transform statusLabel;
	private Transform statusBackground;
	
	private float lastShootTime;
	
	private float startCheckTime;
	private bool isAggressiveCheck;
	private float AggregateTime1 = 2f;
	private float AggregateTime2 = 5f;
	
	private int numMultiTargets = 5;
	/// <summary>
	/// Per-slot arrays of length numMultiTargets used in multi mode: slot i holds a target and the
	/// time its next shot may fire. PrepareSubStart allocates them only when the state is MULTI.
	/// Whenever a multi attack ends they are replaced with fresh arrays, which sets every timer
	/// back to 0.
	/// </summary>
	private float[] lastShotTimes;
	private SoldierBaseObject[] targetSoldiers;
	
	/// <summary>
	/// Number of empty slots found by the last target check; a value equal to numMultiTargets means
	/// nothing is left to shoot.
	/// </summary>
	private int numEmpty;
	private BattleUnit[] targetUnits;

	public int costToReload
	{
		get
		{
			return CalculateCostToReload();
		}
	}
	
	/// <summary>
	/// Rounds currently loaded. Each shot lowers it by one, clamped at 0, and Reload or finishing
	/// the first build refills it to the level's numberOfRounds.
	/// </summary>
	public int ammo = 0;
	
	public HUDButton statusImage;	
	public HUDButton StatusImage
	{
		get
		{
			// Created from the pool on first access, placed over the top tile, parented to child
			// and raised by statusPos. It also caches the label and background that ShowStatus
			// resizes, so those stay null until this has run. Tablets get slightly smaller scales.
			if (statusImage == null)
			{
				Transform t = MyPoolManager.Spawn("StatusImage", false);
				t.position = floor.TileToWorld(GetTopTile(), 0);
				t.parent = child;
				t.localPosition += statusPos;
				statusImage = t.GetComponent<HUDButton>();
				statusImage.Init(false);
				statusLabel = statusImage.buttonMessage.transform.Find("Label");
				statusBackground = statusImage.buttonMessage.transform.Find("Background");
				statusLabel.localScale = Global.isTablet ? new Vector3(.22f,.22f,.22f) : new Vector3(.25f,.25f,.25f);
				statusBackground.localScale = Global.isTablet ? new Vector3(.2f,.2f,.2f) : new Vector3(.24f,.24f,.24f);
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
			// Cleared so that the next StatusImage access spawns a fresh image.
			statusImage = null;
		}
	}
	public override void Destroy()
	{
		if (statusImage != null)
		{
			RemoveStatusImage();
		}
		base.Destroy();
	}
	
	public override void AddDestroyAchievement()
	{			
		UIAchievements.UpdateAchievement(19, 1);		
	}
	
	public override void Awake()
	{
		spriteOffset = new Vector3(0, 0, 28f);
		base.Awake();
	}
	
	public bool IsFullArrow()
	{
		return ammo >= (int)(reference as DefensiveBuildingLevelReference).defensiveRef.numberOfRounds;
	}

	public override void SubInit(JSONArray dataArr)
	{
		// The order must match SubSave: index 0 is the attack state, index 1 the ammo. With no
		// data the defaults stay, which means single mode and no ammo.
		if (dataArr != null)
		{
			attackState = (AttackState)dataArr[0].Number;
			ammo = (int)dataArr[1].Number;
		}
		(buildingPrefab as RotatingPrefab).StopRotate();
		// Single mode first plays the "Single" clip; one second later SetToNormalClip switches to
		// "Barrel" and resumes random rotation.
		if (attackState == AttackState.SINGLE)
		{
			SetToSingleMode();
			Invoke("SetToNormalClip", 1f);
		}
		else
		{
			SetToMultipleMode();
		}
	}
	
	public void SetToNormalClip()
	{
		buildingPrefab.buildingPrefabData.spriteAnimators[0].Play("Barrel");
		(buildingPrefab as RotatingPrefab).RandomRotate();
	}
	
	public void SetToSingleMode()
	{
		buildingPrefab.buildingPrefabData.spriteAnimators[0].Play("Single");
	}
	
	public void SetToMultipleMode()
	{
		(buildingPrefab as RotatingPrefab).SetMultipleShooting();
		buildingPrefab.buildingPrefabData.spriteAnimators[0].Play("Multiple");
	}
	
	public bool IsSingleMode()
	{
		if (attackState == AttackState.SINGLE)
			return true;
		return false;
	}
	
	public override JSONArray SubSave()
	{
		JSONArray data = new JSONArray();
		data.Add((int)attackState);
		data.Add(ammo);
		return data;
	}
		
	public void SetAttackState(AttackState state)
	{
		attackState = state;
		SetButtonsInfo();
		UIObjectInfo.Instance.Show(this);
		ShowAttackRange();
		SetInfoBar(attackState == AttackState.SINGLE);	
		if (attackState == AttackState.SINGLE)
		{
			(buildingPrefab as RotatingPrefab).StopRotate();
			SetToSingleMode();
			Invoke("SetToNormalClip", 1f);
		}
		else
		{	
			(buildingPrefab as RotatingPrefab).StopRotate();
			SetToMultipleMode();
		}
	}
	
	public override void SetInfoBarType()
	{
		// Rebuilt from empty on each call; the target-count bar appears only in multi mode.
		infoBarTypes.Clear();
		infoBarTypes.Add(UIPopupInfo.BarType.DAMAGE_PER_SEC);
		if (attackState == AttackState.MULTI)
			infoBarTypes.Add(UIPopupInfo.BarType.NUMBER_TARGET);
		infoBarTypes.Add(UIPopupInfo.BarType.LOADING_COST);
		infoBarTypes.Add(UIPopupInfo.BarType.HIT_POINT);
	}
	
	public void SetInfoBar(bool isSingleMode)
	{
		infoBarTypes.Clear();
		infoBarTypes.Add(UIPopupInfo.BarType.DAMAGE_PER_SEC);
		if (!isSingleMode)
			infoBarTypes.Add(UIPopupInfo.BarType.NUMBER_TARGET);
		infoBarTypes.Add(UIPopupInfo.BarType.LOADING_COST);
		infoBarTypes.Add(UIPopupInfo.BarType.HIT_POINT);
	}

	public void Reload()
	{
		// The cost is read before ammo is refilled; the other way round, the missing-round count
		// would already be zero.
		HUDUser.Instance.DeductResource(HUDUser.UseResource.DARK_WATER, costToReload);
		ammo = (int)(reference as DefensiveBuildingLevelReference).defensiveRef.numberOfRounds;
		SetButtonsInfo();
		UIObjectInfo.Instance.Show(this);
	}
	
	private int CalculateCostToReload()
	{
		// Charges costToLoad in proportion to the missing rounds, multiplying before dividing so
		// the integer result truncates only once. Example: with 100 rounds and 40 loaded,
		// costToLoad 500 gives 60 * 500 / 100 = 300, and costToLoad 7 gives 420 / 100 = 4.
		roundsLeft = (int)(reference as DefensiveBuildingLevelReference).defensiveRef.numberOfRounds - ammo;
		return roundsLeft * (reference as DefensiveBuildingLevelReference).costToLoad / (int)(reference as DefensiveBuildingLevelReference).defensiveRef.numberOfRounds;
	}
	
	public override void EventFinishBuildingFirstBuild()
	{
		ammo = (int)(reference as DefensiveBuildingLevelReference).defensiveRef.numberOfRounds;
	}
	
	public override void SetButtonsInfo()
	{
		base.SetButtonsInfo();
		if (!Global.isViewingOther)
		{
			if (level < reference.maxLevel)
				uiObjectInfo.Add(UIObjectInfo.ButtonType.UPGRADE_GOLD);
			// Offers a switch to whichever mode is not active.
			if (attackState == AttackState.SINGLE)
				uiObjectInfo.Add(UIObjectInfo.ButtonType.ATTACK_MULTI);
			else 
				uiObjectInfo.Add(UIObjectInfo.ButtonType.ATTACK_SINGLE);
				
			// A full magazine shows the full-ammo button in place of reload.
			if (IsFullArrow())
				uiObjectInfo.Add(UIObjectInfo.ButtonType.INFERNO_FULL_AMMO);
			else 
				uiObjectInfo.Add(UIObjectInfo.ButtonType.INFERNO_RELOAD);
		}		
	}
	
	public override void PlaySound(string action)
	{
		if (isKill || isDisable)
			return;
		// In multi mode the attack sound uses the name + "_MultipleAttack" clip; every other
		// action plays name + "_" + action.
		if (action == "Attack")
		{
			if (attackState == AttackState.SINGLE)
				AudioManager.Instance.PlaySound(name + "_" + action);
			else
				AudioManager.Instance.PlaySound(name + "_MultipleAttack");
		}
		else
			AudioManager.Instance.PlaySound(name + "_" + action);
	}

	public override void PrepareSubStart()
	{
		// All level stats are loaded first, so the branch below uses table values rather than the
		// field defaults. Example: initialDPS 24 gives a hitPerShot of 12 in single mode.
		DefensiveBuildingLevelReference.SetProperties(reference.type, reference.level, out initialDPS, out after2SecondDPS, out after5SecondDPS, out multiTargetDPS, out numMultiTargets, out AggregateTime1, out AggregateTime2);
		lastShootTime = Time.time;
		if (attackState == AttackState.SINGLE)
		{
			hitPerShot = initialDPS / 2;
		}
		else
		{
			hitPerShot = multiTargetDPS / 2;
			// The slot arrays are sized here from the loaded numMultiTargets, and every multi-mode
			// method indexes them.
			lastShotTimes = new float[numMultiTargets];
			targetSoldiers	= new SoldierBaseObject[numMultiTargets];
			targetUnits = new BattleUnit[numMultiTargets];
		}
	}
	
	public override bool IsStopFire()
	{
		// In a replay, firing never stops for lack of ammo; in a live fight an empty magazine
		// stops it before the base checks run.
		if (FightScreen.isReplay)
			return false;
		if (ammo <= 0)
			return true;
		return base.IsStopFire();
	}
	
	public override bool IsCancelFire()
	{
		return ((isKill) || (!(ammo > 0)));
	}
	
	public override void PrepareFight()
	{
		if (attackState == AttackState.SINGLE)
			FirstShot();	
		base.PrepareFight();
	}
	
	/// <summary>
	/// Starts the single-mode damage ramp. Damage begins at half of hitPerShot, then
	/// CheckForAgressiveDmg repeats every second starting AggregateTime1 seconds from now. Any
	/// earlier repeat is cancelled first so that two ramps never run together.
	/// </summary>
	private void FirstShot()
	{
		buildingPrefab.ChangeHitDamage(hitPerShot / 2f);
		isAggressiveCheck = true;
		startCheckTime = Time.time;
		
		CancelInvoke("CheckForAgressiveDmg");
		InvokeRepeating("CheckForAgressiveDmg", AggregateTime1, 1f);
	}
	
	private void CheckForAgressiveDmg()
	{
		// With AggregateTime1 at 2 and AggregateTime2 at 5, checks run 2, 3, 4 and 5 seconds after
		// the start. The first three set after2SecondDPS / 2; the one at 5 s sets after5SecondDPS
		// / 2 and ends the repeat. Integer division drops any odd half.
		if (isAggressiveCheck)
		{
			if (Time.time >= startCheckTime+AggregateTime2 && attackState == AttackState.SINGLE)
			{
				isAggressiveCheck = false;
				CancelInvoke("CheckForAgressiveDmg");
				buildingPrefab.ChangeHitDamage(after5SecondDPS / 2);
			}
			else if (Time.time >= startCheckTime+AggregateTime1 && attackState == AttackState.SINGLE)
			{
				buildingPrefab.ChangeHitDamage(after2SecondDPS / 2);
			}
		}
	}
	
	public override void OtherEffect(bool isStartEffect)
	{
		// In single mode this drops the target, holds the next shot for 0.3 s, logs the end of the
		// attack outside replays and stops the damage ramp.
		if (isAttack && attackState == AttackState.SINGLE)
		{
			isAttack = false;
			targetSoldier = null;
			targetUnit = null;
			
			lastShotFired = Time.time+0.3f;
			buildingPrefab.StopFightEvent();
			if (!FightScreen.isReplay)
				BattleEvent.BuildingAttack(objectIndex, false, Vector3.zero);
			
			isAggressiveCheck = false;
			CancelInvoke("CheckForAgressiveDmg");
		}
		else if (!isStartEffect && attackState == AttackState.MULTI)
		{
			isAttack = false;
			lastShotTimes = new float[numMultiTargets];
			targetSoldiers = new SoldierBaseObject[numMultiTargets];
			targetUnits = new BattleUnit[numMultiTargets];
			
			buildingPrefab.StopFightEvent();
			if (!FightScreen.isReplay)
				BattleEvent.BuildingAttack(objectIndex, false, Vector3.zero);
		}
	}
	
	public override bool SearchForAttackMulti() 
	{
		// Single mode reports false; multi mode reports true whether or not any slot was filled.
		if (attackState == AttackState.SINGLE)
			return false;
		for (int i = 0; i < numMultiTargets; i++)
		{
			// Only empty or dead slots are refilled, and each search is passed the current slot
			// array.
			if (targetSoldiers[i] == null || targetSoldiers[i].IsDie())
			{
				targetSoldiers[i] = null;
				targetSoldier = soldierManager.SearchSoldierByTile(buildingPos, rangeStart, rangeEnd, targetType, targetSoldiers);
				if (targetSoldier != null)
				{
					isAttack = true;
					
					targetSoldiers[i] = targetSoldier;
					BattleEvent.BuildingAttack(objectIndex, true, GetUnitSoldierPos(), targetSoldier.GetUnitEventId());
					// A timer of 0 marks a slot unused since the arrays were created, so its first
					// shot waits attackSpeed. A slot emptied by CheckTargets holds -1 instead, so
					// it fires on the next update.
					if (lastShotTimes[i] == 0) lastShotTimes[i] = Time.time + attackSpeed;
				}
			}
		}
		return true;
	}

	protected override void DoUpdate(float elapsedSeconds)
	{
		if (isFreeze)
			return;
		
		// Single mode and every non-fight screen use the base update; multi mode in a fight runs
		// its own loop, but only while attacking.
		if ((attackState == AttackState.SINGLE) || !isFightScreen)
			base.DoUpdate(elapsedSeconds);
		else if (isAttack)
		{
			// Ending the attack resets every slot the same way OtherEffect does.
			if (IsStopAttack()) 
			{
				isAttack = false;
				lastShotTimes = new float[numMultiTargets];
				targetSoldiers = new SoldierBaseObject[numMultiTargets];
				targetUnits = new BattleUnit[numMultiTargets];
				
				buildingPrefab.StopFightEvent();
				if (!FightScreen.isReplay)
					BattleEvent.BuildingAttack(objectIndex, false, Vector3.zero);
			}
			else 
			{
				MultiShooting();
			}
		}
	}
	
	public override void Shooting()
	{
		buildingPrefab.SetNewTargetPos(GetUnitSoldierPos());	
		ammo = Mathf.Max(ammo - 1, 0);
	}
	
	private void MultiShooting()
	{
		if (FightScreen.isReplay)
		{
			MultiShootingReplay();
			return;
		}
		for (int i = 0; i < numMultiTargets; i++)
		{
			if (Time.time > lastShotTimes[i] && targetSoldiers[i] != null && !targetSoldiers[i].IsDie())
			{
				// Each slot keeps its own timing: it fires once its time has passed and then
				// reschedules attackSpeed / BattleReplay.playSpeed ahead. Up to numMultiTargets
				// shots can leave in one update.
				lastShotTimes[i] = Time.time + attackSpeed / BattleReplay.playSpeed;
				buildingPrefab.FireWithoutRotate(targetSoldiers[i]);
				ammo = Mathf.Max(ammo - 1, 0);
			}
		}
	}
	
	private bool IsStopAttack()
	{
		bool isStop = false;
		// Live fights stop on empty ammo. Replays ignore ammo and stop only on death or when every
		// slot is empty.
		if (isKill || (!FightScreen.isReplay && ammo <= 0))
			isStop = true;
		else 
		{
			CheckTargets();
			if (numEmpty == numMultiTargets)
				isStop = true;
		}
		return isStop;
	}
	
	/// <summary>
	/// Recounts numEmpty from zero and clears targets that are dead, that report IsSkillVisible, or
	/// that are out of range. Distance is Euclidean in tiles: building tile (10,10) and unit tile
	/// (13,14) give sqrt(9 + 16) = 5, and that unit is dropped only when rangeEnd is below 5.
	/// </summary>
	private void CheckTargets()
	{
		numEmpty = 0;
		if (FightScreen.isReplay)
		{
			CheckTargetsReplay();
			return;
		}
		
		for (int i = 0; i < numMultiTargets; i++)
		{
			if (targetSoldiers[i] == null)
			{
				lastShotTimes[i] = -1;
				numEmpty++;
			}
			else if (targetSoldiers[i].IsDie() || targetSoldiers[i].IsSkillVisible())
			{
				numEmpty++;
				targetSoldiers[i] = null;
				lastShotTimes[i] = -1;
			}
			else 
			{
				targetSoldierPos = targetSoldiers[i].GetCurrentPos();
				unitTile = floor.WorldToTile(targetSoldierPos.x, targetSoldierPos.z);
				realDistance = Mathf.Sqrt(Mathf.Pow(buildingTile.xPos - unitTile.xPos, 2) + Mathf.Pow(buildingTile.yPos - unitTile.yPos, 2));
				if (realDistance > rangeEnd)
				{
					numEmpty++;
					targetSoldiers[i] = null;
					lastShotTimes[i] = -1;
				}
			}
		}
	}
	
	public override void ReplayAttack(BattleUnit tUnit)
	{
		if (attackState == AttackState.SINGLE)
		{
			isAttack = true;
			targetUnit = tUnit;
			buildingPrefab.SetReplayTarget(targetUnit);
		}
		else 
		{
			for (int i = 0; i < numMultiTargets; i++)
			{
				// The unit goes into the first empty or dead slot only, and the loop stops there
				// even when tUnit is null. When every slot is busy, the unit is ignored.
				if (targetUnits[i] == null || targetUnits[i].IsDie())
				{
					targetUnits[i] = tUnit;
					if (targetUnits[i] != null)
					{
						// A timer of 0 makes the slot fire on the next replay update.
						lastShotTimes[i] = 0;
						isAttack = true;
					}
					break;
				}
			}
		}
	}	
	
	private void CheckTargetsReplay()
	{
		numEmpty = 0;
		for (int i = 0; i < numMultiTargets; i++)
		{
			if (targetUnits[i] == null)
			{
				lastShotTimes[i] = -1;
				numEmpty++;
			}
			else if (targetUnits[i].IsDie())
			{
				numEmpty++;
				targetUnits[i] = null;
				lastShotTimes[i] = -1;
			}
			else 
			{
				targetSoldierPos = targetUnits[i].GetCurrentPos();
				unitTile = floor.WorldToTile(targetSoldierPos.x, targetSoldierPos.z);
				realDistance = Mathf.Sqrt(Mathf.Pow(buildingTile.xPos - unitTile.xPos, 2) + Mathf.Pow(buildingTile.yPos - unitTile.yPos, 2));
				// Replays keep a target until it is more than 3 tiles beyond rangeEnd.
				if (realDistance > rangeEnd + 3)
				{
					numEmpty++;
					targetUnits[i] = null;
					lastShotTimes[i] = -1;
				}
			}
		}
	}
	
	private void MultiShootingReplay()
	{
		for (int i = 0; i < numMultiTargets; i++)
		{
			if (Time.time > lastShotTimes[i] && targetUnits[i] != null && !targetUnits[i].IsDie())
			{
				lastShotTimes[i] = Time.time + attackSpeed / BattleReplay.playSpeed;
				buildingPrefab.FireWithoutRotateReplay(targetUnits[i]);
				ammo = Mathf.Max(ammo - 1, 0);
			}
		}
	}

	public override void StopAttackReplay()
	{
		if (attackState == AttackState.SINGLE)
			base.StopAttackReplay();
		else
		{
			// With every unit cleared, the next replay check counts all slots as empty and ends
			// the multi attack.
			numEmpty = numMultiTargets;
			targetUnits = new BattleUnit[numMultiTargets];
		}
	}	
	
	public override void ShowStatus()
	{
		// Ammo as a percentage of capacity; for example, 20 of 100 rounds is 20%. Anything at 30%
		// or above returns through the hide branch below, so past that check the empty text shows
		// at 0% and the low-ammo text otherwise.
		float percent = ((ammo * 1.0f) / (reference as DefensiveBuildingLevelReference).defensiveRef.numberOfRounds) * 100f;
		if ((Director.Instance.currentScreen as FightScreen) != null ||
			(Director.Instance.currentScreen as ViewOtherScreen) != null ||
			isUpgrading || 
			isNewBuilding || 
			startBuildTime != null ||
			IsSelected() ||
			percent >= 30.00f ||
			(ObjectManager.Instance.currentObject != null && ObjectManager.Instance.currentObject.state == TileObject.State.MOVING) ||
			isDestroyed)
		{
			HideStatus();
			return;
		}
		if (percent <= 0.0f)
		{
			StatusImage.SetText(Localization.instance.Get("TextEmpty"));
		}
		else if (percent <= 30.0f)
		{
			StatusImage.SetText(Localization.instance.Get("TextLowAmmo"));
		}
		StatusImage.Show();
		Utils.ResizeTopStatusBackground(statusLabel.GetComponent<UILabel>(), statusBackground.GetComponent<UISprite>());
	}

	public void HideStatus()
	{
		// Checks the field rather than the property, so hiding never spawns an image.
		if (statusImage != null)
		{
			StatusImage.Hide();
		}
	}

	public override void SetStatusLabel(State newState)		
	{
		switch (newState)
		{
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
	
	public override void ChangeSpecialData()
	{
		// Replays the animation for the current mode; single mode again returns to the barrel clip
		// after one second.
		switch (attackState)
		{
			case AttackState.MULTI:
				(buildingPrefab as RotatingPrefab).StopRotate();
				SetToMultipleMode();
				break;
			case AttackState.SINGLE:
				SetToSingleMode();
				Invoke("SetToNormalClip", 1f);
				break;
		}
	}
}
