/*
 * Holds the shared runtime state of a battle unit and drives it frame by frame. DoUpdate
 * dispatches on the current State to movement, work, attack or jump handlers, most of which
 * subclasses override. Movement consumes movePath point by point and jumps over points that also
 * head wallPath. Path searches are started through ResearchTarget and DelaySearch and completed by
 * FinishSearch, which resets the search flags. Battle event records are kept in step through
 * BattleEvent using unitEventId and currentEventId, and Disapear tears the unit down once,
 * including any parent soldier.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using BattleDataSerializer;
using BattleData;

public class UnitBaseObject : MonoBehaviour 
{
	public enum State
	{
		NONE = -1,
		IDLE = 0,
		RUN = 1,
		WORK = 2,
		ATTACK = 3,
		SLEEP = 4,
		STUN = 5,
		QUICK_SAND = 6,
		VICTORY = 7,
		INIT_JUMP = 8,
		FREEZE = 9,
		TOTAL = 10
	}

	public enum unitHitType : int
	{
		// For Event data 
		NORMAL_HIT = 0,
		HIT_BY_KING = 1,
		HIT_BY_QUEEN = 2,
		HIT_BY_SHOOT = 3,
		HIT_BY_QUICKSAND = 4,
		HIT_SELF_BY_GERBIL = 5,
		HEAL_BY_HERBS = 6,
		HIT_BY_FIRE_TOWER = 7
	}

	private const float BUILDING_DISTANCE = 5f;
	private const float JUMP_SPEED = 50f;

	protected int unitGroup;
	protected int unitLevel = 1;
	protected DortefenCharacter.Substate spriteDirection;
	protected DijkstraFinder pathFinder;
	public int unitType;
	public float hitPoints = 10f;
	public State state = State.IDLE;

	protected float moveSpeed = 30f;
	protected Vector3 dir;
	protected bool isDespawn;
	protected Transform thisTransform;

	public TileObject targetObj;
	protected Vector3 snapOffset;
	public DortefenCharacter characterControl;
	public List<Vector3> movePath;
	public List<Vector3> wallPath;
	protected float lastAttackTime;
	protected Vector3 randomOffset;
	private float dirX;
	private float dirY;
	protected Vector3 tmpVector3;
	protected float oldSpeed;
	protected bool isFaceLeft;
	/// <summary>
	/// Id of the pending troop move event; -1 means none is open, so the next move update creates
	/// one before updating it.
	/// </summary>
	protected int currentEventId = -1;
	/// <summary>
	/// Id of this unit's event track; -1 until UnitStartEvent or StartHeroUnitEvent fills it.
	/// </summary>
	protected int unitEventId = -1;
	protected int currentSoundAttackIndex = -1;
	protected bool isSearching = false;
	protected UnitBaseObject parentSoldier;
	protected Vector3 lastMovePos;
	protected bool isLocked = false;

	protected Vector3 preSearchPos;
	protected bool isSetPreSearchPos = false;
	protected bool isReachDestination = false;
	protected bool isWallOnWay = false;

	protected Tile tmpTile;
	protected float standDistance = 1f, zDepthShadow = ZDepthMap.Get(ZDepthMap.Type.UNIT_SHADOW);
	/// <summary>
	/// Number of points still to visit in movePath; each point removed from movePath also
	/// decrements it.
	/// </summary>
	public int pathCount;
	/// <summary>
	/// True while pointPos holds the current path point; cleared when the point is reached so the
	/// next frame fetches the next one.
	/// </summary>
	protected bool isGetPos;
	protected Vector3 pointPos;
	protected bool isJumping;
	protected float shadowPosY;
	/// <summary>
	/// Distance to pointPos plus a slack, rebuilt each frame; if the distance ever grows past it,
	/// the unit has overshot and the point counts as reached.
	/// </summary>
	private float pointDistance;
	private float minPointDistance;
	protected Vector3 quickSandOffset = new Vector3(0f, 0f, -0.286f);
	private float jumpZPos;
	private float standAngle;
	protected Transform effectTrans;
	protected Vector3 tileOffset = Vector3.zero;
	protected Vector3 arrivalOffset = Vector3.zero;
	private Vector3 skeletonJumpPos = Vector3.zero;
	private Vector3 skeletonSpawnPos = Vector3.zero;
	private int skeletonParentId = -1;
	private Vector3 searchPos;

	protected bool isFirstMove = true;
	protected bool isJumpOff;
	protected bool shouldRememberPath = true;
	protected bool isSpawnUnit = false;
	protected bool isSearchStopped = false;

	protected bool isFightScreen;
	/// <summary>
	/// Cycled for attack sounds but not read in the shown code.
	/// </summary>
	private string[] attackSoundSequence = new string[] { "Swing1", "Swing2", "Swing1", "Attack", "Swing2", "Swing1", "Swing2", "Attack2" };
	private bool isVisible = true;
	private bool tmpBool;
	private bool isSkillVisible;
	private int lanrerixSoundCircle;
    public string testName = string.Empty;							//for unit name

    /// <summary>
    /// Arrival radius for the current path point: 0.3 normally, BUILDING_DISTANCE when an attack
    /// unit is on its last point.
    /// </summary>
    private float distanceToBuilding = .3f;

	public void InitCamera()
	{
	}

	public IEnumerator DelaySearch()
	{
		// If a search is already running, this waits one frame and then proceeds anyway, marking
		// the search active and calling SearchPath.
		if (isSearching) {
			yield return null;
		}
		isSearching = true;
		SearchPath();
		yield return null;
	}

	public bool DoUpdate()
	{
		// A dead unit stops updating, except while stunned; false tells the caller the unit is no
		// longer active.
		if (hitPoints <= 0f && state != State.STUN) {
			return false;
		}

		switch (state) {
			case State.RUN:	MoveToObject();		break;
			case State.WORK:	WorkAroundObject();	break;
			case State.ATTACK:	AttackObject();		break;
			case State.INIT_JUMP:		JumpToTarget();		break;
		}

		// The character animation controller is only ticked here while attacking.
		if (state == State.ATTACK) {
			characterControl.DoUpdate();
		}

		return true;
	}

	virtual public void JumpToTarget()
	{
	}

	virtual public void StopAction()
	{
        SetState(State.IDLE, spriteDirection);
		if (effectTrans != null) {
			if (effectTrans.gameObject.activeInHierarchy) {
				MyPoolManager.Despawn(effectTrans);
			}
			effectTrans = null;
		}
    }

	public void EndScene()
	{
		Disapear(true);
	}

	virtual public void DestroyItems()
	{
	}

	public void VictoryAction()
	{
		// Only unit types 14 and 15 play a victory animation; once set, SetState refuses any
		// further state change.
		if (unitType == 14 || unitType == 15) {
			SetState(State.VICTORY, spriteDirection);
		}
	}

	public void Disapear(bool isEndScene = false)
	{
        // Guards against double teardown; setting hitPoints to 0 also makes DoUpdate return false
        // from now on.
        if (isDespawn) return;

        HideShadow();
        hitPoints = 0f;
        isDespawn = true;
        // Coroutines and pending Invokes are cancelled before despawning so none run on a pooled
        // object.
        StopAllCoroutines();
        CancelInvoke();

		if (effectTrans != null) {
			if (effectTrans.gameObject.activeInHierarchy) {
				MyPoolManager.Despawn(effectTrans);
			}
			effectTrans.parent = null;
			effectTrans = null;
		}

		LateDespwan();

		// A linked parent soldier is torn down with this unit, with a death effect and a die sound
		// unless the scene is ending.
		if (parentSoldier != null) {
			EffectManager.Instance.Add(EffectReference.Type.TroopDeath, parentSoldier.GetCurrentPos(), 2.5f);
			if (!isEndScene) {
				parentSoldier.PlaySound("Die");
			}
			parentSoldier.Disapear();
		}
    }

	public void LateDespwan()
	{
		// A unit that must jump off first plays that animation, goes idle and retries the despawn
		// 2.5 seconds later; the flag is cleared so the retry despawns for real.
		if (isJumpOff){
			isJumpOff = false;
			characterControl.JumpOff();
			state = UnitBaseObject.State.IDLE;
			Invoke("LateDespwan", 2.5f);
			return;
		}
		characterControl.DestroyWeapon();
		characterControl.Destroy();
		DestroyItems();
		// Removes this component before returning the transform to the pool, so a reused object
		// gets a fresh unit component.
		Destroy(gameObject.GetComponent<UnitBaseObject>());
		MyPoolManager.Despawn(thisTransform);
	}

	virtual public void SetState(State newState, DortefenCharacter.Substate substate = DortefenCharacter.Substate.CENTER)
	{
		// VICTORY is terminal: once entered, state and animation no longer change.
		if (state != State.VICTORY) {
			state = newState;
			characterControl.PlayAnimation(state, substate, isFaceLeft);
		}
	}

	public void SetEffectTrans(Transform circleEffect)
	{
		effectTrans = circleEffect;
		// Parenting the effect to the unit makes it follow the unit; StopAction and Disapear
		// despawn it.
		effectTrans.parent = thisTransform;
    }

	virtual public bool GetNewPosEvent()
	{
		return false;
	}

	virtual public void MoveToObject()
	{
		// Moves toward movePath[0] each frame; when the list runs out, ReachDestination is called.
		if (pathCount > 0) {
			if (!isGetPos) {
				// A subclass can claim the frame here before any point is taken.
				if (GetNewPosEvent()) return;

                if (IsAttackUnit() && pathCount == 1)
                {
                    distanceToBuilding = BUILDING_DISTANCE;
                }
                else
                {
                    distanceToBuilding = .3f;
                }
                
				isGetPos = true;
				pointPos = movePath[0] + snapOffset;
                lastMovePos = movePath[0];

				// A first path point that is also the first wall point marks a wall to cross: the
				// unit jumps straight to the following point and both heads are dropped at once.
				if ((wallPath.Count > 0 && pathCount > 1 && movePath[0] == wallPath[0])) {
					isJumping = true;
					pointPos = (movePath[1] + snapOffset);
					characterControl.PrepareJump(pointPos, JUMP_SPEED);
					movePath.RemoveAt(0);
					wallPath.RemoveAt(0);
					pathCount --;
				}

				// The first move skips the facing update because FinishSearch has already turned
				// the unit toward the search end position.
				if (isFirstMove) {
					isFirstMove = false;	
				} else {
					UpdateMoveDirection(pointPos - snapOffset);
				}
				// Example: 10 units from the point gives pointDistance 10.6, leaving a 0.6 slack
				// before overshoot is detected.
				pointDistance = Utils.VectorDistance(thisTransform.position, pointPos) + 0.6f;
			}

			if (isJumping) {
				characterControl.UnitJump(out jumpZPos);
				minPointDistance = Utils.VectorDistance(thisTransform.position, pointPos);

				// The jump ends when within 0.6 of the landing point or when the distance grows
				// past the tracked bound.
				if (minPointDistance < 0.6f || minPointDistance > pointDistance) {
					ProcessAfterJump();
				} else {
					pointDistance = minPointDistance + 0.6f;
				}
			} else {
				dir = pointPos - thisTransform.position;
				// The step is capped by the remaining distance, so a fast unit stops on the point
				// instead of passing it.
				thisTransform.Translate(dir.normalized * Mathf.Min(dir.magnitude, moveSpeed * Time.deltaTime));
				minPointDistance = Utils.VectorDistance(thisTransform.position, pointPos);
				
				// Example with 0.3 radius: distance 9.5 sets the bound to 9.8; a next reading of
				// 9.9 exceeds it, so the point is treated as reached.
				if(minPointDistance < distanceToBuilding || minPointDistance > pointDistance) {
					isGetPos = false;
					pathCount --;
					movePath.RemoveAt(0);
				}
				else {
					pointDistance = minPointDistance + distanceToBuilding;
				}
			}

			SpecialCheckTarget();
			MoveShadow();
		}
		if (pathCount == 0) {
			ReachDestination();
		}
	}

	public void ProcessAfterJump()
	{
		// Snaps height to the landing point so the unit ends the jump exactly on that row.
		thisTransform.position = new Vector3(thisTransform.position.x, pointPos.y, thisTransform.position.z);
		isGetPos = false;

		// Bring back next move in the list if it's jumping also
		if (pathCount > 1 && wallPath.Count > 0 && movePath[0] == wallPath[0]) {
		} else {
			isJumping = false;
			lastMovePos = movePath[0];
			movePath.RemoveAt(0);
			pathCount --;
		}
	}

	public void MoveShadow()
	{
		for (int i = 0; i < characterControl.shadows.Length; i ++) {
			characterControl.shadows[i].isChanged = true;
		}
		if (isJumping) {
			for (int i = 0; i < characterControl.shadows.Length; i ++) {
				// During a jump each shadow is offset by the jump height relative to the unit,
				// keeping it on the ground.
				characterControl.shadows[i].tempOffsetZ = jumpZPos - thisTransform.position.z;
			}
		}
	}

	virtual public void SpecialCheckTarget()
	{
	}

	public void HideShadow()
	{
		foreach (ShadowClient scr in characterControl.shadows) {
			scr.Destroy();
		}
	}

	virtual public void ReachDestination()
	{
	}

	public void UpdateMoveDirection(Vector3 targetPos)
	{
		// Flying units take their facing from the first shadow's position instead of the offset
		// transform position.
		if (IsFlyUnit()) {
			tmpVector3 = characterControl.shadows[0].CurrentPosition;
		} else {
			tmpVector3 = thisTransform.position - snapOffset;
		}
		// Facing comes from the angle of the floored current-minus-target difference in x and z.
		// Example: current x 10, target x 0, same z gives dirX 10, dirY 0, angle 0, so CENTER and
		// facing left.
		dirX = Mathf.Floor(tmpVector3.x - targetPos.x);
		dirY = Mathf.Floor(tmpVector3.z - targetPos.z);
		standAngle = Mathf.Atan2(dirY, dirX) * 180 / Mathf.PI;
		// The ranges cover the full -180 to 180 circle, so one substate is always chosen;
		// Atan2(0,0) is 0 and gives CENTER.
		if (standAngle > -18.5f && standAngle <= 22.5f || 
		    standAngle > 162.5f && standAngle <= 180f || 
		    standAngle >= -180f && standAngle <= -160.5f) {
			spriteDirection = DortefenCharacter.Substate.CENTER;
		} else if (standAngle > 22.5f && standAngle <= 67.5f ||
		           standAngle > 114.5f && standAngle <= 162.5f) {
			spriteDirection = DortefenCharacter.Substate.DOWN;
		} else if (standAngle > 67.5f && standAngle <= 114.5f) {
			spriteDirection = DortefenCharacter.Substate.BOTTOM;
		} else if (standAngle > -112.5f && standAngle <= -53.5f) {
			spriteDirection = DortefenCharacter.Substate.TOP;
		} else if (standAngle > -53.5f && standAngle <= -18.5f ||
		           standAngle > -160.5f && standAngle <= -112.5f) {
			spriteDirection = DortefenCharacter.Substate.UP;
		}
		
		if (dirX > 0f && !isFaceLeft) {
			isFaceLeft = true;
		}
		else if (dirX < 0f && isFaceLeft) {
			isFaceLeft = false;
		}
		characterControl.UpdateSubstate(spriteDirection, isFaceLeft);
		SubUpdateMoveDirection();
    }

	virtual public void SubUpdateMoveDirection()
	{
	}

	public void StartDefendHeroAtFirst()
	{
		if (unitType == 14 || unitType == 15) {
			// The final path point is used as the destination, or the current position when the
			// path is empty.
			BattleEvent.StartHeroUnitEvent(unitType, unitLevel, (int)spriteDirection, 
			                               (movePath.Count > 0 ? movePath[movePath.Count - 1] : thisTransform.position), 
			                               snapOffset, out unitEventId, 
			                               thisTransform.position, movePath, wallPath);
		}
	}

	public void UnitMoveEvent(bool isShowAttackCircle, int targetIndex)
	{
		// Flying units send an empty path with their move event.
		if (IsFlyUnit()) {
			movePath.Clear();
			wallPath.Clear();
		}
		currentEventId = BattleEvent.AddTroopEvent(unitEventId, (int)spriteDirection, GetAttackEffectPos(), 
		                                           targetIndex, isShowAttackCircle, movePath, wallPath);
	}

	public void UnitUpdateMoveEvent(bool isShowAttackCircle, int targetIndex = -1)
	{
		if (IsFlyUnit()) {
			return;
		}
		if (currentEventId < 0) {
			currentEventId = BattleEvent.AddTroopEvent(unitEventId, (int)spriteDirection, GetAttackEffectPos(), 
			                                           targetIndex, isShowAttackCircle, movePath, wallPath);
		}
		// Closes the open move event with the remaining point count, creating it first if none
		// exists, then resets the id so the next move starts a fresh event.
		BattleEvent.UpdateTroopEvent(currentEventId, pathCount);
		currentEventId = -1;
	}

	public void UnitAttackEvent(bool isAttack, Vector3 targetObjPos)
	{
		BattleEvent.UnitAttack(unitEventId, isAttack, (int)spriteDirection, targetObjPos);
	}

	public void UnitHeroAbilityEvent(float skillTime, int speedBoost)
	{
		BattleEvent.HeroAbility(unitEventId, skillTime, speedBoost);
	}

	public void UnitUpdateIdle()
	{
		// Idle and id requests lazily create the unit's event track if it has not been started.
		if (unitEventId < 0) {
			UnitStartEvent();
		}
		BattleEvent.UnitIdle(unitEventId);
	}

	public void UnitUpdateFaceLook(bool isAttackCircle, Vector3 lookAtPos, int targetUnitIndex = -1)
	{
		if (IsFlyUnit()) {
			return;
		}
		BattleEvent.UnitTurnFace(unitEventId, isAttackCircle, lookAtPos, targetUnitIndex);
	}

	public int GetUnitEventId()
	{
		if (unitEventId < 0) {
			UnitStartEvent();
		}
		return unitEventId;
	}

	public void UpdateUnitDisapear()
	{
		BattleEvent.UnitDisapear(unitEventId);
	}

	public void UnitStartEvent()
	{
		BattleEvent.StartTroopEvent(unitType, unitLevel, (int)spriteDirection, IsDefendUnit(), thisTransform.position, snapOffset, out unitEventId);
    }

	public void SetSearchProperties(out bool isFlyUnit, out bool isWallEffect, out bool isJumpEffect,
	                                out bool isWallJustDestroy, out float damagePerSecond, out int standDistance,
	                                out Vector3 startPos, out float moveInSecond)
	{
		isFlyUnit = IsFlyUnit();
		isWallEffect = IsWallEffect();
		isJumpEffect = IsJumpEffect();
		isWallJustDestroy = IsWallJustDestroy();
		// Example: default wall damage 1 gives 3; the default speed of 30 gives 2.5 for
		// moveInSecond.
		damagePerSecond = HitDamageForWall() + 2f;
		standDistance = GetStandDistance();
		startPos = StartSearchPos();
		moveInSecond = moveSpeed / 12f;
	}

    public virtual Vector3 StartSearchPos()
	{
		// The end of the last search is used only after it was found and reached; otherwise search
		// starts from the last path point taken.
		searchPos = (isSetPreSearchPos && isReachDestination) ? preSearchPos : lastMovePos;
		return searchPos;
	}

	public void ResearchTarget()
	{
		// In the fight screen a new search is not started while one is still running.
		if (isFightScreen && isSearching) {
			return;
		}

		CancelInvoke("ReachDestination");
		if (isJumping) {
			// A jump is cut short by snapping the height to its landing point before the path is
			// wiped.
			thisTransform.position = new Vector3(thisTransform.position.x, pointPos.y, thisTransform.position.z);
		}

		// An open move event is closed before the path and count are reset.
		if (currentEventId >= 0) {
			UnitUpdateMoveEvent(false, -1);
		}

		pathCount = 0;
		if (IsFlyUnit()) {
			lastMovePos = thisTransform.position - snapOffset;
		}
		SetState(State.IDLE, spriteDirection);
		movePath.Clear();
		wallPath.Clear();
		StartCoroutine(DelaySearch());
	}

	public void LevelUp(int newLevel)
	{
		unitLevel = newLevel;
		int levelPrefabIndex = SoldierReference.GetPrefabLevel(unitType, unitLevel);
		// Only prefab level indices above 1 swap the character model.
		if (levelPrefabIndex > 1) {
			characterControl.SetLevel(levelPrefabIndex, true);
		}
		// Units in group 0 get the upgrade effect shifted 55 along z.
		if (unitGroup == 0) {
			EffectManager.Instance.Add(EffectReference.Type.TroopUpgrade, thisTransform.position + new Vector3(0f, 0f, 55f), 2.5f);
		} else {
			EffectManager.Instance.Add(EffectReference.Type.TroopUpgrade, thisTransform.position, 2.5f);
		}		
	}

	virtual public float GetMoveSpeed()
	{
		return moveSpeed;
	}

	public Vector3 GetCurrentOffsetPos()
	{
		return (thisTransform.position - snapOffset);
	}

	virtual public Vector3 GetCurrentPos()
	{
		return thisTransform.position;
	}

	virtual public Vector3 GetTargetUnitPos()
	{
		return thisTransform.position;
	}

	virtual public void FinishSearch(bool isWall, int preferredBuilding, Vector3 endPos, Vector3 aPos, bool isTargetFound)
	{
		isWallOnWay = isWall;
		isSearching = false;

		// A found target turns the unit toward it and records the end point for the next search
		// start; isFirstMove is set back so the first move step keeps this facing.
		if (isTargetFound) { 
			isFirstMove = false;
			UpdateMoveDirection(endPos);
			isFirstMove = true;

			isSetPreSearchPos = true;
			isReachDestination = false;
            preSearchPos = endPos;
        }
		
		// Types 14 and 15 are skipped because StartDefendHeroAtFirst starts their event.
		if (unitEventId < 0 && unitType != 14 && unitType != 15) {
			UnitStartEvent();

        }

    }
	
	virtual public void SearchPath()
	{
	}

	virtual public void StartWork()
	{
	}

	virtual public void WorkAroundObject()
	{
	}

	virtual public void AttackObject()
	{
	}

	public void PlaySound(string action)
	{
		// Reduce lanrerix's attack sound
		if (this.unitType == 15 && action == "Attack") {
			lanrerixSoundCircle ++;
			if (lanrerixSoundCircle == 3) {
				lanrerixSoundCircle = 0;
			}
			if (lanrerixSoundCircle != 1) {
				return;
			}
		}

		// Sound key is the unit type's sound name joined to the action with an underscore.
		AudioManager.Instance.PlaySound(SoldierReference.soundNames[unitType] + "_" + action, 1f);
	}

	public string GetAttackString()
	{
		return "Attack";
	}

    public System.Collections.IEnumerator AttackEffect(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);

		// The shoot effect is dropped if the unit is in quicksand when the delay ends.
		if (state != State.QUICK_SAND) {
			characterControl.AddShootEffect();
        }
	}

	public Vector3 CalculateOffsetZ(Vector3 calPos)
	{
		// The path finder is fetched lazily from the current screen and cached.
		if (pathFinder == null) {
			pathFinder = Director.Instance.CurrentScreen.GetFinder();
		}
		tmpTile = pathFinder.GetTileFromPos(calPos);
		tmpVector3 = pathFinder.GetPosFromTile(tmpTile);
		// Side effect: tileOffset.y gets one sixteenth of the z gap between the tile centre and
		// the input position.
		tileOffset.y = (tmpVector3.z - calPos.z) * 0.0625f;
		// Returns the position without the snap offset in x and z, with height just below the
		// tile's y.
		return new Vector3(calPos.x - snapOffset.x, tmpVector3.y - 0.1f, calPos.z - snapOffset.z);
	}

	virtual public bool IsDie()
	{
		return (hitPoints <= 0f);
	}

	public void SetSkillVisible(bool isSkill = false)
	{
		isSkillVisible = isSkill;
	}

	public bool IsSkillVisible()
	{
		return isSkillVisible;
    }


    virtual public bool IsIdenticalSearch()
	{
		return false;
	}

	virtual public bool IsWallBlock()
	{
		return false;
	}

	virtual public bool IsFlyUnit()
	{
		return false;
	}

	virtual public float HitDamage()
	{
		return 1f;
	}

	virtual public float HitDamageForWall()
	{
		return 1f;
	}

	virtual public TileNode GetTargetTile(Floor floor, int offsetX, int offsetY)
	{
		return null;
	}

	virtual public bool IsWallEffect()
	{
		return true;
	}

	virtual public bool IsJumpEffect()
	{
		return false;
	}

	virtual public bool IsWallJustDestroy()
	{
		return false;
	}

	virtual public int GetStandDistance()
	{
		return 0;
	}

	virtual public Vector3 GetAttackEffectPos()
	{
		return Vector3.zero;
	}

	virtual public void ItemFinishMoving(GameObject gameObj)
	{
    }

    virtual public bool IsAttackUnit()
    {
        return false;
    }

	virtual public bool IsDefendUnit()
	{
		return false;
	}

	virtual public bool IsFalconer()
	{
		return false;
	}

	virtual public bool IsWallBreaker()
	{
		return false;
    }

	virtual public bool IsLoadPath()
	{
		return true;
	}

	public bool ShouldRememberPath()
	{
		// A false flag is reported once and then reset, so it only affects the next query.
		if (!shouldRememberPath) {
			shouldRememberPath = true;
			return false;
		}
		return true;
	}

	virtual public void GetAttack(SoldierBaseObject attackUnit)
	{
	}

	public bool isContinueSearch()
	{
		// Dead, spawned or stopped units end the search here, but still get an event track
		// started.
		if (IsDie() || isSpawnUnit || isSearchStopped) {
			isSearching = false;
			SubInteruptSearch();
			if (unitEventId < 0) {
				UnitStartEvent();
			}
			return false;
		}
		return true;
	}

	virtual public void SubInteruptSearch()
	{
	}

	virtual public void SetTarget(TileObject tileObject)
	{
	}

	virtual public void Substart()
	{
	}

	virtual public void HideAnimator(bool isHide)
	{
		if (characterControl != null) {
			characterControl.Hide(isHide);
		}
	}

	public IEnumerator ScreenShake()
	{
		// Waits one frame before shaking; this assumes the current screen is a FightScreen.
		yield return null;
		(Director.Instance.currentScreen as FightScreen).gameCamera.Shake(0.5f, new Vector3(3f, 3f, 3f), ShakeType.SCREEN_ONLY);
	}

	virtual public bool IsFirstSearch()
	{
		return true;
	}

	virtual public void SetNoWallInMap()
	{
	}
}
