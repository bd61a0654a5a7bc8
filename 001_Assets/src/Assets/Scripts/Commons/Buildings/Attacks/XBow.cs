/*
 * A defensive building whose ammunition is counted, saved and spent in fights. SubSave writes the
 * attack mode and arrow count as a two-item JSON array, and SubInit reads them back by the same
 * indices. Reload charges water for the missing arrows and refills to the level's round count. In
 * a live fight, each Shooting call spends one arrow, and IsStopFire and IsCancelFire end firing
 * when the arrows run out or the target leaves range. ShowStatus lazily spawns a pooled label that
 * warns of low ammo.
 */
using Boomlagoon.JSON;
using UnityEngine;

public class XBow : DefensiveBuilding
{
	public enum AttackState
	{
		GROUND,
		AIR,
		/// <summary>
		/// Shares value 0 with GROUND, so a stored 0 matches both names.
		/// </summary>
		SINGLE_MODE = GROUND
	}

	public AttackState attackState;

	public int xBowArrow;

	public HUDButton statusImage;

	private Transform statusLabel;

	private Transform statusBackground;

	/// <summary>
	/// Used only during replays, to limit target updates to one every 0.08 seconds.
	/// </summary>
	private float lastShootTime;

	/// <summary>
	/// Captured in PrepareSubStart, so IsStopFire uses the range chosen at fight start.
	/// </summary>
	private float checkRange;

	protected Vector3 statusPos = new Vector3(0f, 0f, 18f);

	public int costToReload => CalculateCostToReload();

	public HUDButton StatusImage
	{
		get
		{
			if (statusImage == null)
			{
				// Spawned from the pool on first access, placed at the top tile, parented to
				// child, then offset by statusPos in local space.
				Transform obj = MyPoolManager.Spawn("StatusImage");
				obj.position = floor.TileToWorld(GetTopTile());
				obj.parent = child;
				obj.localPosition += statusPos;
				statusImage = obj.GetComponent<HUDButton>();
				statusImage.Init(false, true);
				statusLabel = statusImage.buttonMessage.transform.Find("Label");
				statusBackground = statusImage.buttonMessage.transform.Find("Background");
				statusLabel.localScale = ((!Global.isTablet) ? new Vector3(0.25f, 0.25f, 0.25f) : new Vector3(0.22f, 0.22f, 0.22f));
				statusBackground.localScale = ((!Global.isTablet) ? new Vector3(0.24f, 0.24f, 0.24f) : new Vector3(0.2f, 0.2f, 0.2f));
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
			// Cleared so the next StatusImage access spawns a fresh image instead of reusing a
			// despawned one.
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

	public override void Awake()
	{
		spriteScale = new Vector3(1f, 1f, 1f);
		spriteOffset = new Vector3(0f, 0f, 30f);
		base.Awake();
	}

	public override void AddDestroyAchievement()
	{
		UIAchievements.UpdateAchievement(18);
	}

	public override void SubInit(JSONArray dataArr)
	{
		if (dataArr != null)
		{
			// Index order must match SubSave: 0 is the attack mode, 1 is the arrow count. A null
			// array keeps the current values.
			attackState = (AttackState)(int)dataArr[0].Number;
			xBowArrow = (int)dataArr[1].Number;
		}
	}

	public override void CancelUpgradeCallback(bool isRemoved = false)
	{
	}

	public void Reload()
	{
		// At full ammo the cost is 0, so this still refills and refreshes the UI with nothing
		// deducted.
		if (costToReload >= 0)
		{
			HUDUser.Instance.DeductResource(HUDUser.UseResource.WATER, costToReload);
			xBowArrow = (int)(reference as DefensiveBuildingLevelReference).defensiveRef.numberOfRounds;
			SetButtonsInfo();
			UIObjectInfo.Instance.Show(this, check: false);
		}
	}

	public override void FireEventFinishBuilding()
	{
	}

	public override JSONArray SubSave()
	{
		JSONArray jSONArray = new JSONArray();
		jSONArray.Add((int)attackState);
		jSONArray.Add(xBowArrow);
		return jSONArray;
	}

	public override void EventFinishBuildingFirstBuild()
	{
		xBowArrow = (int)(reference as DefensiveBuildingLevelReference).defensiveRef.numberOfRounds;
	}

	public override void AddBuildingData(bool isReload)
	{
	}

	public bool IsFullArrow()
	{
		return xBowArrow >= (int)(reference as DefensiveBuildingLevelReference).defensiveRef.numberOfRounds;
	}

	public override void SetButtonsInfo()
	{
		base.SetButtonsInfo();
		if (!Global.isViewingOther)
		{
			if (level < reference.maxLevel)
			{
				uiObjectInfo.Add(UIObjectInfo.ButtonType.UPGRADE_GOLD);
			}
			// Shows the mode the player is in, which is GROUND or AIR.
			if (attackState == AttackState.GROUND)
			{
				uiObjectInfo.Add(UIObjectInfo.ButtonType.ATTACK_GROUND);
			}
			else
			{
				uiObjectInfo.Add(UIObjectInfo.ButtonType.ATTACK_AIR_GROUND);
			}
			if (IsFullArrow())
			{
				uiObjectInfo.Add(UIObjectInfo.ButtonType.XBOW_FULL_ARROW);
			}
			else
			{
				uiObjectInfo.Add(UIObjectInfo.ButtonType.XBOW_RELOAD);
			}
		}
	}

	private int CalculateCostToReload()
	{
		// Multiplying before dividing keeps integer precision. For example, 100 rounds, 40 arrows
		// and a load cost of 500 give 60 * 500 / 100 = 300.
		int num = (int)(reference as DefensiveBuildingLevelReference).defensiveRef.numberOfRounds - xBowArrow;
		return num * (reference as DefensiveBuildingLevelReference).costToLoad / (int)(reference as DefensiveBuildingLevelReference).defensiveRef.numberOfRounds;
	}

	public override void SetInfoBarType()
	{
		infoBarTypes.Add(UIPopupInfo.BarType.DAMAGE_PER_SEC);
		infoBarTypes.Add(UIPopupInfo.BarType.LOADING_COST);
		infoBarTypes.Add(UIPopupInfo.BarType.HIT_POINT);
	}

	public override void PrepareSubStart()
	{
		lastShootTime = Time.time;
		if (attackState == AttackState.GROUND)
		{
			targetType = 1;
		}
		else
		{
			targetType = 2;
		}
		// Stores the range chosen for the mode in both fields. In air mode this sets rangeEnd to
		// airRange.
		rangeEnd = (checkRange = GetRangeEnd());
	}

	public override void Shooting()
	{
		// Replays spend no arrows and only retarget on the throttle. Live fights retarget on every
		// call and subtract one arrow, never going below 0.
		if (FightScreen.isReplay)
		{
			if (Time.time > lastShootTime)
			{
				lastShootTime = Time.time + 0.08f;
				buildingPrefab.SetNewTargetPos(GetUnitSoldierPos());
			}
		}
		else
		{
			buildingPrefab.SetNewTargetPos(GetUnitSoldierPos());
			xBowArrow = Mathf.Max(xBowArrow - 1, 0);
		}
	}

	public override bool IsStopFire()
	{
		// Replays never stop on their own, so playback follows the recorded fight.
		if (FightScreen.isReplay)
		{
			return false;
		}
		if (xBowArrow <= 0)
		{
			return true;
		}
		targetSoldierPos = GetSoldierPosForCheckingDistance();
		unitTile = floor.WorldToTile(targetSoldierPos.x, targetSoldierPos.z);
		// Distance is measured in tiles. A building at (10,10) and a unit at (13,14) give
		// sqrt(9+16) = 5.
		realDistance = Mathf.Sqrt(Mathf.Pow(buildingTile.xPos - unitTile.xPos, 2f) + Mathf.Pow(buildingTile.yPos - unitTile.yPos, 2f));
		if (realDistance > checkRange)
		{
			return true;
		}
		return false;
	}

	public override bool IsCancelFire()
	{
		if (isKill || xBowArrow <= 0)
		{
			return true;
		}
		return false;
	}

	public void SetXbowState(AttackState aState)
	{
		attackState = aState;
		SetPropertiesByAttackState();
		SetButtonsInfo();
		UIObjectInfo.Instance.Show(this, check: false);
		ShowAttackRange();
	}

	public override float GetRangeEnd()
	{
		// Any non-zero state is AIR and uses airRange.
		return (attackState != 0) ? airRange : rangeEnd;
	}

	public void SetPropertiesByAttackState()
	{
		if (attackState == AttackState.GROUND)
		{
			targetType = 1;
		}
		else
		{
			targetType = 2;
		}
	}

	public override void ShowStatus()
	{
		// For example, 5 of 20 rounds gives 25 and shows the low-ammo text, while 6 of 20 gives 30
		// and hides the label.
		float arrowPercent = (float)xBowArrow * 1f / (reference as DefensiveBuildingLevelReference).defensiveRef.numberOfRounds * 100f;
		// Hidden in fight or view-other screens, while building, upgrading, selected, moving or
		// destroyed, and at 30 percent ammo or more.
		if (Director.Instance.currentScreen as FightScreen != null || Director.Instance.currentScreen as ViewOtherScreen != null || isUpgrading || isNewBuilding || startBuildTime.HasValue || IsSelected() || arrowPercent >= 30f || (ObjectManager.Instance.currentObject != null && ObjectManager.Instance.currentObject.state == TileObject.State.MOVING) || isDestroyed)
		{
			HideStatus();
			return;
		}
		if (arrowPercent == 0f)
		{
			StatusImage.SetText(Localization.instance.Get("TextEmpty"));
		}
		else if (arrowPercent <= 30f)
		{
			StatusImage.SetText(Localization.instance.Get("TextLowAmmo"));
		}
		StatusImage.Show();
		// Fits the background to the label text that was just set.
		Utils.ResizeTopStatusBackground(statusLabel.GetComponent<UILabel>(), statusBackground.GetComponent<UISprite>());
	}

	public void HideStatus()
	{
		if (statusImage != null)
		{
			// Checks the field rather than the property, so hiding never spawns an image.
			StatusImage.Hide();
		}
	}

	public override bool IsXBow()
	{
		return true;
	}

	public override void SetStatusLabel(State newState)
	{
		// Other states leave the label as it is.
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
}
