/*
 * Routes a ground soldier's first target search to a wall on its path, then damages buildings and
 * units around the chosen point when it arrives. searchRound counts SetTarget calls and decides
 * the mode. On round 1 the soldier scans movePath for the first wall in wallPath that still has a
 * building, and restores the preferred target saved in Substart. Later rounds either defer to the
 * base class or cut movePath short at a wall before running. GetTargetTile turns pointPos or a
 * living opponent into the destination tile, and SubUpdateMoveDirection moves the cart shadow to
 * match the facing.
 */
using UnityEngine;
using System.Linq;
using System;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class SoldierWallBreaker : SoldierGround{
	
	/// <summary>
	/// Reported through IsFirstSearch; set to false whenever a later round falls back to
	/// DelaySearch.
	/// </summary>
	private bool isFirstSearch = true;
	/// <summary>
	/// Holds the preferredTarget captured in Substart, which clears preferredTarget to -1 until the
	/// first SetTarget round restores it.
	/// </summary>
	private int originalPreferTarget = -1;
	private int preferredTargetExplode = -1;
	private bool isIdenticalSearch;
	private int searchRound;
	private Vector3 explodePos;
	private Transform cartShadow;

	/// <summary>
	/// Indexed by dir from SubUpdateMoveDirection, with one pair per Substate and the odd index
	/// used when facing left; for example, DOWN facing left gives index 3, (-10.2, -1, -5.8).
	/// </summary>
	private Vector3[] cartShadowOffset=new Vector3[]{new Vector3 (13f, -1f, 0.5f),new Vector3 (-13f, -1f, 0.5f),
													new Vector3 (10.2f, -1f, -5.8f),new Vector3 (-10.2f, -1f, -5.8f), 
													new Vector3 (8.7f, -1f, 7.8f),new Vector3 (-8.7f, -1f, 7.8f),
		                                            new Vector3 (0, -1f, -9.5f),new Vector3 (0, -1f, -9.5f),
		                                            new Vector3 (0, -1f, 11f),new Vector3 (0, -1f, 11f)};
	
	public override void Substart(){
		isAttackUnit=false;
		originalPreferTarget= preferredTarget;
		preferredTarget = -1;
		searchRound = 0;
		cartShadow = thisTransform.Find ("cartShadow");
		SubUpdateMoveDirection ();
	}
		
	public override  void SetTarget(TileObject tileObject){
		if(IsDie()){
			return;
		}

		// Only round 1 takes the wallPath branch; SetNoWallInMap jumps straight to 3, which makes
		// IsAttackUnit and IsAbleToChangePreferTarget both true.
		searchRound++;
		pathCount = movePath.Count;
		if(searchRound == 1 ){
			//for wall breaker, search from wall sequence from wallPath
			if(wallPath.Count>0){
				// When the wall at wallPath[0] has no building it is dropped and the scan goes on
				// from the same index, so a later wall is matched only further along movePath.
				for(int i=0;i<pathCount;i++){
					if(movePath[i] == wallPath[0]){
						tileObject = TileMap.GetBuilding(wallPath[0]);
						if(tileObject== null){
							wallPath.RemoveAt(0);
							if(wallPath.Count>0){
								continue;
							}
							else{
								break;
							}
						}
						// Cleared again by the next GetTargetTile call unless the soldier is
						// attacking a unit.
						isIdenticalSearch = true;
						pointPos = attackPos= wallPath[0];
						wallPath.Clear();
						break;
					}
				}

			}
			preferredTarget = originalPreferTarget;
			isFirstSearch = true;
			StartCoroutine(DelaySearch());
		}
		else {
			if(preferredTarget==-1){
				if(tileObject!= null || movePath.Count>0 && isAttackUnit){
					if(tileObject!=null){
						attackPos = tileObject.GetCenterTilePos();
					}
					base.SetTarget(tileObject);
				}
				else{
					isFirstSearch = false;
					StartCoroutine(DelaySearch());
				}
			}
			else{
				targetObj = tileObject;

				// && binds tighter than ||, so this reads: an existing target, or a non-empty path
				// while attacking a unit.
				if(targetObj != null && targetObj.IsExist() || pathCount>0 && isAttackUnit){
					//for wall breaker, search from wall sequence from wallPath

					if(wallPath.Count>0){
						for(int i=0;i<pathCount;i++){
							if(movePath[i] == wallPath[0]){
								attackPos = wallPath[0];
								tileObject = TileMap.GetBuilding(wallPath[0]);
								if(tileObject== null){
									wallPath.RemoveAt(0);
									if(wallPath.Count>0){
										continue;
									}
									else{
										break;
									}
								}
								targetObj = tileObject;
								// Removes the wall tile and everything after it; with 6 entries
								// and the wall at i=4, two are removed and 4 remain.
								movePath.RemoveRange(i, movePath.Count-i);
								wallPath.Clear();
								break;
							}
						}
						// Takes the second-to-last remaining node, or attackPos when fewer than
						// two nodes are left.
						if (movePath.Count >= 2) {
							tmpVector3 = movePath [movePath.Count - 2];
						} else {
							tmpVector3 = attackPos;
						}
						pathCount = movePath.Count;
						hasAttackCircle = false;
						if (!isAttackUnit && isShowAttackCircle){
							isShowAttackCircle = false;
							if (targetObj.ShowAttackCircle ()) {
								hasAttackCircle = true;
								// Any exception from spawning the marker effect is swallowed, so
								// the move below still happens.
								try{
									effectTrans = EffectManager.Instance.AddAndReturnTarget(EffectReference.Type.TroopTargetLocated, GetAttackEffectPos());
									MyPoolManager.DespawnPrefab(effectTrans, 2.5f);
								}
								catch(Exception){
								}
							}
						}

						SetState(UnitBaseObject.State.RUN, spriteDirection);
						// Sends -1 as the unit event id unless a living opponent is being
						// attacked.
						UnitMoveEvent (hasAttackCircle,isAttackUnit && opponentUnit!=null?opponentUnit.GetUnitEventId():-1);
					}
					else{
						isFirstSearch = false;
						StartCoroutine(DelaySearch());
					}
				}
				else{
					isFirstSearch = false;
					StartCoroutine(DelaySearch());
				}
			}
		}
		
	}
	
	
	// after reach target 
	public override void BuildingDamage(){
		// Does nothing while in QUICK_SAND; otherwise passes its own hitPoints to GetHit before
		// dealing damage.
		if (state != UnitBaseObject.State.QUICK_SAND) {
			getHitType = 5;
			isJumpOff = true;
			GetHit (hitPoints);
			// damageBoost is added only when it is positive.
			float damage = damageBoost > 0 ? (hitDamage + damageBoost) : hitDamage;
			//main building, give extra damage for wall breaker
			TileMap.AreaDamageBuilding (attackPos, thisTransform.position, damage, preferredTarget,damage * preferredAttackBonus);
			unitManager.AreaDamage (damage, attackPos, 1, 1, null,false,false,false);
		}
	}

	public override bool IsWallEffect (){
		return true;
	}

	public override bool IsWallBreaker(){
		return true;
	}


	public override void SetNoWallInMap(){
		searchRound = 3;
		preferredTarget = -1;
	}
	
	public override bool IsFirstSearch (){
		return isFirstSearch;
	}
	
	public override bool IsIdenticalSearch (){
		return  isAttackUnit || isIdenticalSearch;
	}
	
	public override bool IsAbleToChangePreferTarget(){
		return searchRound >1;
	}

	public override bool IsAttackUnit(){
		return searchRound != 1;
	}

	public override TileNode GetTargetTile(Floor floor, int offsetX, int offsetY){
		// A missing or dead opponent switches the soldier back to non-unit mode and restarts the
		// search, so callers receive null.
		if (isAttackUnit) {
			if(opponentUnit==null || opponentUnit.IsDie()){
				isAttackUnit = false;
				StartCoroutine(DelaySearch());
				return null;
			}
		}
		if(isAttackUnit){
			pointPos=opponentPreviousPos=opponentUnit.GetCurrentPos();
		}
		else if (isIdenticalSearch){
			isIdenticalSearch = false;
		}
		
		tmpTile = floor.WorldToTile(pointPos.x, pointPos.z);
		
		// The tile under pointPos, shifted back by the given offsets.
		return new TileNode(tmpTile.xPos-offsetX, tmpTile.yPos-offsetY, 0, -1, 1);
	}

	public override void SubUpdateMoveDirection(){
		int dir=0;
		switch(spriteDirection){
		case DortefenCharacter.Substate.CENTER:
			dir = isFaceLeft?1:0;
			break;
		case DortefenCharacter.Substate.DOWN:
			dir =  isFaceLeft?3:2;
			break;
		case DortefenCharacter.Substate.UP:
			dir =  isFaceLeft?5:4;
			break;
		case DortefenCharacter.Substate.BOTTOM:
			dir =  isFaceLeft?7:6;
			break;
		case DortefenCharacter.Substate.TOP:
			dir =  isFaceLeft?9:8;
			break;

		}
		// Looked up again if it is still null, since the child may not have been found yet.
		if(cartShadow==null){
			cartShadow = thisTransform.Find ("cartShadow");
		}
		cartShadow.localPosition = cartShadowOffset [dir];
	}
	
}
