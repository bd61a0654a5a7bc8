/*
 * A shooting unit that periodically summons skeletons through a UnitManager, which
 * SetSoldierManager must supply before the first spawn. Substart loads the cooldown and caps, then
 * polls SpwanEvent every 0.1 s starting after 1 s. When the cooldown has expired, it prunes dead
 * skeletons and stops at the total cap. Otherwise it holds an idle spawn pose and adds skeletons
 * on walkable neighbouring tiles. Half a second later, BackAfterSpawn either restores the previous
 * state or starts a new search.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class SoldierWitch : SoldierShooting{
	

	private UnitManager uManager;
	private int uType = 24;
	private List <int> spawnPoint=new List<int>();
	private List <SoldierBaseObject> listSoldiers= new List<SoldierBaseObject>();
	
	private int numSkeleton = 0;
	private int MAX_SPAWN_SKELETON = 3;
	private int MAX_ALL_SKELETON = 6;
	/// <summary>
	/// These defaults are overwritten in Substart by SoldierReference.SetUnitProperties.
	/// </summary>
	private float coolDowntime = 6f;
	private float lastSpawntime =0;
	private DortefenCharacter.Substate oldSpriteDirection;

	private int[] walkTiles=new int[8];
	private Tile[] tiles = new Tile[8];

	
	public override void Substart(){
		SoldierReference.SetUnitProperties(unitType,unitLevel,out coolDowntime,out MAX_SPAWN_SKELETON,out MAX_ALL_SKELETON);
		base.Substart ();
		// The first spawn comes no earlier than 1 s after start.
		lastSpawntime = Time.time +1;
		InvokeRepeating ("SpwanEvent", 1f, 0.1f);
		
	}
	
	private void SpwanEvent(){
		if(Time.time>lastSpawntime){
			for(int i=0;i< listSoldiers.Count;i++){
				if(listSoldiers[i]==null || listSoldiers[i].IsDie()){
					listSoldiers.RemoveAt(i);
					// Steps back after a removal so the element shifted into slot i is checked
					// too.
					i--;
				}
			}
			numSkeleton = listSoldiers.Count;
			// At the cap the cooldown is not renewed, so the check repeats on the next 0.1 s tick.
			if(numSkeleton==MAX_ALL_SKELETON){
				return;
			}
			lastSpawntime = Time.time + coolDowntime;

			if(state!= UnitBaseObject.State.NONE){
				// Remembers the state in progress, unless it is NONE, so BackAfterSpawn can resume
				// it.
				oldState = state;
			}

			SetState(UnitBaseObject.State.IDLE, DortefenCharacter.Substate.CENTER);
			isSpawnUnit=true;
			characterControl.UpdateSubstate(spriteDirection, isFaceLeft,true);
			SetSpawnTile();
			SpawnSkeleton();
			Invoke("BackAfterSpawn",0.5f);
		}
	}

	private void BackAfterSpawn(){
		isSpawnUnit = false;
		// A living target unit within attackDistance is attacked at once; one that is out of range
		// is dropped and the search starts again.
		if(isAttackUnit && opponentUnit!=null && !opponentUnit.IsDie()){
			tmpVector3=opponentUnit.GetCurrentPos();
			if(Utils.VectorDistance(thisTransform.position,tmpVector3)<=attackDistance){
				ReachDestination();
				return;
			}
			else{
				isAttackUnit=false;
				opponentUnit=null;
				targetObj = null;
				ResearchTarget();
				return;
				
			}
		}
		else if(oldState==UnitBaseObject.State.NONE || (isAttackUnit && (opponentUnit==null || opponentUnit.IsDie())) 
			|| (!isAttackUnit && (targetObj==null || !targetObj.IsExist()))
            || oldState == UnitBaseObject.State.ATTACK && (opponentUnit==null || opponentUnit.IsDie()) && (targetObj==null || !targetObj.IsExist())){
			isAttackUnit=false;
			opponentUnit=null;
			targetObj = null;
			ResearchTarget();
		}
		else{
			SetState(oldState, DortefenCharacter.Substate.CENTER);
			characterControl.UpdateSubstate(spriteDirection, isFaceLeft,true);			
		}

	}
	
	private void SetSpawnTile(){
		// snapOffset is removed before the lookup so the tile is the one under the unit's
		// footprint.
		Tile tile = pathFinder.GetTileFromPos(thisTransform.position - snapOffset);
		spawnPoint.Clear ();

		SetTile (2, tile.xPos + 1, tile.yPos + 1);
		SetTile (4, tile.xPos + 1, tile.yPos - 1);
		SetTile (6, tile.xPos - 1, tile.yPos - 1);
		SetTile (8, tile.xPos - 1, tile.yPos + 1);

		SetTile (1, tile.xPos, tile.yPos + 1);
		SetTile (3, tile.xPos + 1, tile.yPos);
		SetTile (5, tile.xPos, tile.yPos - 1);
		SetTile (7, tile.xPos - 1, tile.yPos);

	}

	private void SetTile(int index, int tileX, int tileY){
		if (pathFinder.IsTileWalkable(new Tile(tileX, tileY))) {
			walkTiles [index - 1] = 1;
			// Only walkable neighbours enter spawnPoint, as 0-based slot indexes into tiles.
			spawnPoint.Add(index-1);
		} else {
			walkTiles [index - 1] = 0;
		}
		tiles [index - 1] = new Tile (tileX, tileY);
	}

	private void SpawnSkeleton(){
		Vector3 spawnPos=Vector3.zero;
		int k = 0,lastTile=0;
		int spawnSlot = spawnPoint.Count;
		// The spawn count is limited by both caps: with MAX_ALL 6, 4 alive and MAX_SPAWN 3, min(2,
		// 3) = 2 skeletons spawn.
		int skeletonToSpawn = Mathf.Min(MAX_ALL_SKELETON-numSkeleton,MAX_SPAWN_SKELETON);

		if(spawnSlot==0){
			while (k<skeletonToSpawn) {
				// With no walkable neighbour, every skeleton is added at spawnPos, which is still
				// Vector3.zero.
				listSoldiers.Add(uManager.AddSkeleton(uType,1,spawnPos));
				k++;
			}
			return;
		}

		while( k<skeletonToSpawn) {
			// Slots are drawn with repeats, so several skeletons can share one tile.
			lastTile =  UnityEngine.Random.Range (0, spawnSlot);
			k++;
			numSkeleton++;
			spawnPos = pathFinder.GetPosFromTile(tiles [spawnPoint[lastTile]]);
			listSoldiers.Add(uManager.AddSkeleton(uType,1,spawnPos));
		}
		
	}
	
	
	public void SetSoldierManager(UnitManager soldierManager){
		uManager = soldierManager;
	}
	
}
