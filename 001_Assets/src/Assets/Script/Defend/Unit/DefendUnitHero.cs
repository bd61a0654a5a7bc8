/*
 * A defending hero that alternates between a timed work state, walking between its assigned stand
 * tiles, and attacking soldiers that come within a reduced search radius. A repeating SearchTarget
 * poll drives the switch: once a living soldier is found, isAttackUnit and isAttackMode hand
 * control to the base class's attack logic. KillEnemyEvent then sends the hero back to work when
 * no units remain in battle, or keeps it searching. SetHeroProperties must give a non-empty stand
 * tile list before GetTargetTile runs in work mode, because that list is indexed at random.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DefendUnitHero : DefendUnit {

    public bool isAttackMode;

    /// <summary>
    /// The first call looks up the HealthPoint child and spawns a pooled bar under this unit. The
    /// bar is offset by heroHealthBarPos plus HealthPoint's local z, and later calls reuse the
    /// cached slider.
    /// </summary>
    public override HUDSlider HealthProgress {
        get {
            if(healthPoint == null) {
                healthPoint = transform.Find("HealthPoint");
            }
            if(healthProgress == null) {	
                Transform tf = MyPoolManager.Spawn("HeroEnemyHealthBar",false,true);
                topSprite = healthPoint.localPosition.z;
                Utils.SetParent(thisTransform,tf);
                tf.localPosition += heroHealthBarPos + new Vector3(0,0,topSprite);
                healthProgress = tf.GetComponent<HUDSlider>();
                healthProgress.Init(true);
            }
            return healthProgress;
        }
    }
    private float workingTime;
    private float startWorkTime;
    private List<Tile> standPos = new List<Tile>();

    private int startRandomTime = 5;

    public override void Substart() {		//khoi tao cac thuoc tinh
        hitDamage = damagePerSecond;
        isAttackUnit = false;
        // Polls for targets every 0.1 seconds, starting 3 seconds after Substart.
        InvokeRepeating("SearchTarget",3,0.1f);
        // Halves the configured radius and then subtracts 1.5, so a radius of 10 becomes 3.5.
        searchRadius = (searchRadius/2) - 1.5f;
        isShowAttackCircle = false;
        StartWork();
    }

    public override void SetHeroProperties(int unitHitPoints, List<Tile> targetPos, TileObject targetTile) {
        hitPoints = unitHitPoints;
        standPos = targetPos;
        targetObj = targetTile;
    }


    /// <summary>
    /// Find route to move
    /// </summary>
    public override void SearchPath() {
        // The finder is fetched from the current screen on first use and cached after that.
        if(pathFinder != null) {
            pathFinder.GetPath(thisTransform.position - snapOffset, this, preferredTarget, false);
        } else {
            pathFinder = Director.Instance.CurrentScreen.GetFinder();
            pathFinder.GetPath(thisTransform.position - snapOffset, this, preferredTarget, false);
        }
	}

    /// <summary>
    /// If hero die, remove hp and image hero
    /// </summary>
    public override void DestroyItems () {
        RemoveHealthProgress();
        RemoveCrownImage();
    }

    /// <summary>
    /// Search unit, assign opponentUnit. Hero works if don't see unit
    /// </summary>
    public override void SearchTarget() {
        if(!isAttackUnit & !isSearching &&!isActionStopped) {				//khong searching enenmy

            //Can attack unit
            if(isAttackMode) {
                base.SearchTarget();
                return;
            }

           
            opponentUnit = unitManager.SearchSoldier(thisTransform.position,0,searchRadius,attackTarget,IsShootingUnitTryToAttack());
            //Found near unit
            if(opponentUnit != null && opponentUnit != null && !opponentUnit.IsDie()) {
                isAttackUnit = true;
                isAttackMode = true;
                opponentPreviousPos = opponentUnit.GetCurrentPos();
                UpdateMoveDirection(opponentPreviousPos);
                if (Utils.VectorDistance(thisTransform.position, opponentPreviousPos) <= attackDistance) {
                    pathCount = 0;
                    movePath.Clear();
                    wallPath.Clear();
                    ReachDestination();
                } else {
                    ResearchTarget();
                }

            } 
        }
    }

    public override void SetTarget(TileObject tileObject) {
        if(IsDie()) {
            return;
        }
        // When the new path is empty, the attack flag is dropped so the next SearchTarget poll can
        // look for a soldier again.
        pathCount = movePath.Count;
        if(pathCount > 0) {
            // pathCount is above zero on this branch, so preSearchPos is always the last node of
            // the path.
            preSearchPos = pathCount == 0 ? thisTransform.position - snapOffset : movePath[pathCount - 1];
            isGetPos = false;
            isJumping = false;
            SetState(State.RUN,spriteDirection);
            if(FightScreen.isStartFight) {
                UnitMoveEvent(hasAttackCircle,opponentUnit == null ? -1 : opponentUnit.GetUnitEventId());
            }
        } else {
            if(isAttackUnit) {
                isAttackUnit = false;
            }
        }
    }

    /// <summary>
    /// New-position events are reported only while chasing a soldier. While working, the hero
    /// reports none.
    /// </summary>
    public override bool GetNewPosEvent() {
        if(isAttackUnit) {
            return base.GetNewPosEvent();
        }
        return false;
    }


    //Arrived target
    public override void ReachDestination() {
        if(IsDie()) {
            return;
        }
        isReachDestination = true;

        //Coming to enemy
        if(isAttackUnit) {
            base.ReachDestination();
        } else {
            // Arriving at a stand tile outside combat restarts the work timer.
            StartWork();
            if(FightScreen.isStartFight) {
                UnitUpdateIdle();
            }
        }
    }

    /// <summary>
    /// If enemy die, wait to kill another enemy
    /// </summary>
    public override void KillEnemyEvent() {
        isAttackUnit = false;
        SetState(State.IDLE,spriteDirection);
        if(unitManager.IsNoUnitInBattle()) {
            StartWork();
        } else {
            base.SearchTarget();
        }
    }


    public override void StartWork() {
        // This uses the integer overload of Random.Range, so the hero works for a whole number of
        // seconds from 5 to 9.
        workingTime = UnityEngine.Random.Range(startRandomTime,10);
        startWorkTime = Time.time + workingTime;
        SetState(State.WORK,spriteDirection);
    }

    //Working, update place
    public override void WorkAroundObject() {
        // When the work period ends, ResearchTarget is called so the hero can move to another
        // stand tile.
        if(Time.time > startWorkTime) {
            ResearchTarget();
        }
    }
    //Get target if opponent far away
    public override TileNode GetTargetTile(Floor floor, int offsetX, int offsetY) {
        if(isAttackUnit) {
            if(opponentUnit == null || opponentUnit.IsDie()) {
                KillEnemyEvent();
                return null;
            }
            pointPos = opponentUnit.GetCurrentPos();
            opponentPreviousPos = pointPos;
            tmpTile = floor.WorldToTile(pointPos.x, pointPos.z);
            // If the soldier's tile cannot be walked on, the hero aims for a tile count steps
            // short of it, on the side toward the hero. For example, with standDistance 2.5 the
            // count is 2, and a hero at (3,5) facing a soldier at (8,5) aims for (6,5).
            if(standDistance > 0 && !pathFinder.IsTileWalkable(tmpTile)) {
                // This makes the next GetStandDistance call return 0, because the stand offset has
                // already been applied to the chosen tile.
                isSearchNearByTile = true;

                Tile currentTile = floor.WorldToTile(thisTransform.position.x, thisTransform.position.z);
                Tile standTile;

                int count = (int) Mathf.Ceil(standDistance) - 1;
                if (currentTile.xPos == tmpTile.xPos) {
                    standTile = new Tile(currentTile.xPos,
                                       tmpTile.yPos > currentTile.yPos
                                           ? tmpTile.yPos - count
                                           : tmpTile.yPos + count);
                } else if (currentTile.yPos == tmpTile.yPos) {
                    standTile = new Tile(tmpTile.xPos > currentTile.xPos
                                           ? tmpTile.xPos - count
                                           : tmpTile.xPos + count, currentTile.yPos);
                } else {
                    standTile = new Tile(tmpTile.xPos > currentTile.xPos
                                           ? tmpTile.xPos - count
                                           : tmpTile.xPos + count,
                                       tmpTile.yPos > currentTile.yPos
                                           ? tmpTile.yPos - count
                                           : tmpTile.yPos + count);
                }
                return new TileNode(standTile.xPos - offsetX, standTile.yPos - offsetY, 0, -1, 1);
            }
        } else {
            // In work mode, the hero picks any one of its stand tiles at random.
            tmpTile = standPos[UnityEngine.Random.Range(0,standPos.Count)];
        }
        return new TileNode(tmpTile.xPos - offsetX, tmpTile.yPos - offsetY, -1, -1, 1);
    }

    public override bool IsShootingUnit() {
        return false;
    }

    public override int GetStandDistance () {
        // The flag is cleared here, so the zero distance applies to a single call only.
        if (isSearchNearByTile) {
            isSearchNearByTile = false;
            return 0;
        }
        // For example, a standDistance of 2.5 gives 2, which matches the count used in
        // GetTargetTile.
        return (int) Mathf.Ceil(standDistance) - 1;
    }

}
