/*
 * Drives a hero unit that guards tiles around its target building, wanders between randomly chosen
 * stand tiles, and walks back to its home object to sleep. Substart must run first, because it
 * fills standPos, targetObj and selectorControl, which later methods use without null checks.
 * Movement runs from SetTarget or ResearchTarget into RUN along movePath, then into
 * ReachDestination, which either sleeps or calls StartWork; WorkAroundObject re-targets once the
 * work timer ends. GoToSleep and StartGuard switch isMovingHome and the 1.5x speed, and
 * GetTargetTile reads that flag to choose the destination. Health bar, crown and regen label are
 * pooled HUD pieces created only when first read.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnitHero : UnitBasic
{
	public HUDSlider healthProgress;

	private HUDButton crownImage;
	public HUDText regenTimeLabel;
	private float topSprite;
	private UnitSelector selectorControl = null;

	private Transform healthPoint;
	/// <summary>
	/// Candidate tiles the hero may stand on around its target, indexed by randomIndex; empty until
	/// Substart assigns it.
	/// </summary>
	private List<Tile> standPos = new List<Tile>();

	/// <summary>
	/// Local offsets for each HUD piece, added on top of the HealthPoint child's local z.
	/// </summary>
	private Vector3 healthBarPos = new Vector3(-24f, 0f, 0f);
	private Vector3 crownPos = new Vector3(-38.3f, 0f, 0f);
	private Vector3 regenTimePos = new Vector3(3f, 0f, 9f);

	public UnitHero()
	{
	}

	/// <summary>
	/// Creates the crown on first read: spawns it from the pool, parents it to the unit, and
	/// offsets it from the HealthPoint child, which must exist under the transform.
	/// </summary>
	public HUDButton CrownImage
	{
		get
		{
			if (crownImage == null)
			{
				if (healthPoint == null)
				{
					healthPoint = base.transform.Find("HealthPoint");
				}
				Transform transform = MyPoolManager.Spawn("BtnHeroCrown", false, true, default(Vector3));
				Utils.SetParent(thisTransform, transform);
				topSprite = healthPoint.localPosition.z;
				Utils.SetParent(thisTransform, transform);
				// For example, with a HealthPoint local z of 20 the crown moves by (-38.3, 0, 20)
				// from its position after parenting.
				transform.localPosition += crownPos + new Vector3(0f, 0f, topSprite);
				crownImage = transform.GetComponent<HUDButton>();
				crownImage.Init(true, false);
			}
			return crownImage;
		}
	}

	public void RemoveCrownImage()
	{
		// Also looks for a child named BtnHeroCrown, so a crown under the transform is despawned
		// even when the field is null.
		if (thisTransform.Find("BtnHeroCrown") != null)
		{
			crownImage = thisTransform.Find("BtnHeroCrown").GetComponent<HUDButton>();
		}
		if (crownImage != null)
		{
			crownImage.RemoveButton();
			MyPoolManager.DespawnPrefab(crownImage.transform, 0f);
			crownImage = null;
		}
	}

	/// <summary>
	/// Spawns the regen time label on first read, offset by regenTimePos plus the HealthPoint z,
	/// and initialises it with 0.
	/// </summary>
	public HUDText RegenTimeLabel
	{
		get
		{
			if (healthPoint == null)
			{
				healthPoint = base.transform.Find("HealthPoint");
			}
			if (regenTimeLabel == null)
			{
				Transform transform = MyPoolManager.Spawn("BuildTimeLabel", false, true, default(Vector3));
				Utils.SetParent(thisTransform, transform);
				topSprite = healthPoint.localPosition.z;
				Utils.SetParent(thisTransform, transform);
				transform.localPosition += regenTimePos + new Vector3(0f, 0f, topSprite);
				regenTimeLabel = transform.GetComponent<HUDText>();
				regenTimeLabel.Init(0f);
			}
			return regenTimeLabel;
		}
	}

	public void RemoveBuildTimeHUD()
	{
		if (regenTimeLabel != null)
		{
			MyPoolManager.DespawnPrefab(regenTimeLabel.transform, 0f);
			regenTimeLabel = null;
		}
	}

	/// <summary>
	/// Spawns the health bar on first read, offset by healthBarPos plus the HealthPoint z.
	/// </summary>
	public HUDSlider HealthProgress
	{
		get
		{
			if (healthPoint == null)
			{
				healthPoint = base.transform.Find("HealthPoint");
			}
			if (healthProgress == null)
			{
				Transform transform = MyPoolManager.Spawn("HeroHealthBar", false, true, default(Vector3));
				Utils.SetParent(thisTransform, transform);
				topSprite = healthPoint.localPosition.z;
				Utils.SetParent(thisTransform, transform);
				transform.localPosition += healthBarPos + new Vector3(0f, 0f, topSprite);
				healthProgress = transform.GetComponent<HUDSlider>();
				healthProgress.Init(true);
			}
			return healthProgress;
		}
	}

	public void RemoveHealthProgress()
	{
		if (healthProgress != null)
		{
			healthProgress.RemoveSlider();
			MyPoolManager.DespawnPrefab(healthProgress.transform, 0f);
			healthProgress = null;
		}
	}

	public bool IsSleeping()
	{
		return state == State.SLEEP;
	}

	/// <summary>
	/// Relies on selectorControl having been set by Substart.
	/// </summary>
	public override void DestroyItems()
	{
		RemoveHealthProgress();
		RemoveCrownImage();
		selectorControl.UnSelect();
		RemoveBuildTimeHUD();
	}

	public override void HideAnimator(bool isHide)
	{
		// Each HUD piece is null-checked before use so that hiding never creates a piece that was
		// not already there.
		if (isHide)
		{
			if (healthProgress != null)
			{
				HealthProgress.MoveOutOfView();
			}
			if (crownImage != null)
			{
				CrownImage.MoveOutOfView();
			}
			if (regenTimeLabel != null)
			{
				regenTimeLabel.MoveOutOfView();
			}
		}
		else
		{
			if (healthProgress != null)
			{
				healthProgress.MoveBackToView();
			}
			if (crownImage != null)
			{
				crownImage.MoveBackToView();
			}
			if (regenTimeLabel != null)
			{
				regenTimeLabel.MoveBackToView();
			}
		}
		base.HideAnimator(isHide);
	}

	/// <summary>
	/// Sets hit points to 10 and saves moveSpeed so GoToSleep and StartGuard can work from the base
	/// speed. When isSleep is set, the hero is marked as heading home at 1.5x speed. Unit type 15
	/// is moved to its home offset and put to sleep facing down at once, and type 14 is
	/// deactivated.
	/// </summary>
	public override void Substart(List<Tile> targetPos, TileObject targetTile, bool isSleep)
	{
		hitPoints = 10f;
		isMovingHome = isSleep;
		oldSpeed = moveSpeed;
		if (isMovingHome)
		{
			moveSpeed *= 1.5f;
			if (unitType == 15)
			{
				thisTransform.position += new Vector3(4f, 0f, 18.5f);
				spriteDirection = DortefenCharacter.Substate.DOWN;
				SetState(UnitBaseObject.State.SLEEP, spriteDirection);
			}
		}
		standPos = targetPos;
		targetObj = targetTile;
		HealthProgress.Show();
        if (thisTransform.Find("BtnHeroCrown") != null)
        {
            DestroyImmediate(thisTransform.Find("BtnHeroCrown").gameObject);
        }
		CrownImage.SetText(targetObj.reference.level.ToString());
		CrownImage.Show();
		selectorControl = gameObject.GetComponent<UnitSelector>();
	    // The selector circle radius comes from the attack range of this unit type.
	    selectorControl.Init(SoldierReference.GetUnitAttackRange(unitType));
		if (unitType == 14 && isSleep)
		{
			gameObject.SetActive(false);
		}
	}

	public override void SetTarget(TileObject tileObject)
	{
		SetRandomIndex();
		if (targetObj != null)
		{
			// If both paths end on the same waypoint, the hero picks a new stand tile and searches
			// again. Otherwise it keeps its current path, appending the home point when heading
			// home (type 15 uses the same offset as in Substart).
			if (wallPath.Count > 0 & movePath.Count > 0 && wallPath[wallPath.Count - 1] == movePath[movePath.Count - 1])
			{
				standPos = targetObj.GetRunTile();
				SetRandomIndex();
				ResearchTarget();
			}
			else
			{
				isGetPos = false;
				isJumping = false;
				if (isMovingHome)
				{
					if (unitType == 15)
					{
						movePath.Add(homeObject.GetCenterTilePos() + new Vector3(4f, 0f, 18.5f));
					}
					else
					{
						movePath.Add(homeObject.GetCenterTilePos());
					}
				}
				// pathCount is taken after the optional home waypoint is appended, and the facing
				// is set toward the first waypoint before running.
				pathCount = movePath.Count;
				if (pathCount > 0)
				{
					UpdateMoveDirection(movePath[0]);
				}
				SetState(UnitBaseObject.State.RUN, spriteDirection);
			}
		}
	}

	/// <summary>
	/// Picks a stand index that differs from the current one whenever there is more than one tile.
	/// For example, with 3 tiles and a current index of 1 it rerolls until it gets 0 or 2. With 0
	/// or 1 tiles, Random.Range(0, n) returns 0 and no reroll happens.
	/// </summary>
	public override void SetRandomIndex()
	{
		int num = Random.Range(0, standPos.Count);
		while (num == randomIndex && standPos.Count > 1)
		{
			num = Random.Range(0, standPos.Count);
		}
		randomIndex = num;
	}

	/// <summary>
	/// When the hero arrives home, type 14 puts its altar to sleep and deactivates itself, and in
	/// edit mode it also hides the building if that building is not placed. Other types face down.
	/// Both then sleep; any other arrival starts work.
	/// </summary>
	public override void ReachDestination()
	{
		isReachDestination = true;
		if (isMovingHome)
		{
			if (unitType == 14)
			{
				(homeObject as BarbarianKingAltar).SetSleepState(true);
				gameObject.SetActive(false);
				if (Global.isEditMode && !homeObject.IsPlacedInEdit())
				{
					homeObject.buildingPrefab.HideAll();
				}
			}
			else
			{
				isFaceLeft = false;
				spriteDirection = DortefenCharacter.Substate.DOWN;
			}
			SetState(UnitBaseObject.State.SLEEP, spriteDirection);
		}
		else
		{
			StartWork();
		}
	}

	public override void StartWork()
	{
		// The integer Random.Range excludes 10, so a startRandomTime of 3 gives 3 to 9 seconds of
		// work.
		workingTime = (float)Random.Range(startRandomTime, 10);
		startWorkTime = Time.time + workingTime;
		lastAttackTime = Time.time + animationDelay;
		SetState(UnitBaseObject.State.WORK, spriteDirection);
	}

	public override void WorkAroundObject()
	{
		// Once the work time has passed, the hero re-targets to another stand tile.
		if (Time.time > startWorkTime)
		{
			ResearchTarget();
		}
	}

	/// <summary>
	/// Reacts when a building finishes moving. If the hero stands on it, IsStepOnBuilding handles
	/// that case. If it is the target, or the current path is no longer valid, the hero rebuilds
	/// its stand tiles and searches again, but only while active, since a sleeping type 14 is
	/// inactive.
	/// </summary>
	public override void ItemFinishMoving(GameObject gameObj)
	{
		if (IsStepOnBuilding(gameObj))
		{
			return;
		}
		if ((targetObj != null && gameObj == targetObj.gameObject) || !pathFinder.IsPathCorrect(movePath))
		{
			standPos = targetObj.GetRunTile();
			SetRandomIndex();
			if (gameObject.activeSelf)
			{
				ResearchTarget();
			}
		}

		// A hero that is not running still refreshes its stand tiles and index when its target
		// moves.
		if (state != State.RUN && targetObj != null && gameObj == targetObj.gameObject)
		{
			standPos = targetObj.GetRunTile();
			SetRandomIndex();
		}
	}

	/// <summary>
	/// When the hero's position is on the moved object and that object is the target, its path is
	/// replaced with one direct waypoint. That waypoint is home when sleeping or returning, which
	/// also sets RUN; otherwise it is the newly chosen stand tile. Returns true whenever the hero
	/// is on the object.
	/// </summary>
	public override bool IsStepOnBuilding(GameObject gameObj) {
		if( pathFinder.IsStepOnBuilding(thisTransform.position, gameObj) ) {
			if( targetObj != null && gameObj == targetObj.gameObject ) {
				standPos = targetObj.GetRunTile();
				SetRandomIndex();
				movePath.Clear();
				pathCount = 1;
				isGetPos = false;
				isJumping = false;
				if( state == State.SLEEP || isMovingHome ) {
					if (unitType == 15) {
						movePath.Add(homeObject.GetCenterTilePos() + new Vector3(4f, 0f, 18.5f));
					} else {
						movePath.Add(homeObject.GetCenterTilePos());
					}
					SetState(State.RUN, spriteDirection);
				} else {
					movePath.Add(pathFinder.GetPosFromTile(standPos[randomIndex]));
				}
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns the home hero position's tile while going home, otherwise the chosen stand tile,
	/// shifted by the offsets. For example, tile (10, 7) with offsets (2, 3) gives a node at (8,
	/// 4).
	/// </summary>
	public override TileNode GetTargetTile(Floor floor, int offsetX, int offsetY)
	{
		if (isMovingHome)
		{
			pointPos = homeObject.GetHeroPos();
			tmpTile = floor.WorldToTile(pointPos.x, pointPos.z);
		}
		else
		{
			tmpTile = standPos[randomIndex];
		}
		return new TileNode(tmpTile.xPos - offsetX, tmpTile.yPos - offsetY, -1, -1, 1);
	}

	public void GoToSleep()
	{
		if (state != State.SLEEP)
		{
			isMovingHome = true;
			// Speed is derived from oldSpeed rather than multiplied in place, so repeated calls do
			// not compound.
			moveSpeed = oldSpeed * 1.5f;
			ResearchTarget();
		}
	}

	/// <summary>
	/// Wakes the hero: type 14 reactivates its altar and itself, and if it was sleeping it is
	/// placed 18 units in z from the hero position. The hero then runs to the home hero position at
	/// base speed and shows its HUD.
	/// </summary>
	public void StartGuard()
	{
		if (unitType == 14)
		{
			(homeObject as BarbarianKingAltar).SetSleepState(false);
			gameObject.SetActive(true);
			if (state == State.SLEEP)
			{
				thisTransform.position = homeObject.GetHeroPos() + new Vector3(0f, 0f, 18f);
			}
		}
		isMovingHome = false;
		moveSpeed = oldSpeed;
		movePath.Add(homeObject.GetHeroPos());
		SetState(UnitBaseObject.State.RUN, spriteDirection);
		HealthProgress.Show();
		CrownImage.SetText(targetObj.reference.level.ToString());
		CrownImage.Show();
	}
}
