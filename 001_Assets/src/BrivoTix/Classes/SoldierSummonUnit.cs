/*
 * A summoning skill attached to a soldier. SetManager must run first, because it supplies the
 * SoldierManager and the path finder. StartSkill takes one snapshot of which of the eight tiles
 * around the unit are walkable, then schedules numSummonUnit spawns 0.1 s apart. Each spawn picks
 * a random walkable neighbour, or falls back to the unit's own position. The unit type, level and
 * count default to 21, 1 and 2 until SetSmallUnitProperties changes them.
 */
using UnityEngine;
using System;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class SoldierSummonUnit : MonoBehaviour{

	

	private SoldierManager soldierManager;
	private SoldierBaseObject parentScript;
	private Transform thisTransform ;
	private DijkstraFinder pathFinder;
	private DortefenCharacter characterControl;

	/// <summary>
	/// Slot i holds SetTile index i+1: odd indexes are the straight neighbours and even indexes are
	/// the diagonals.
	/// </summary>
	private int[] walkTiles=new int[8];
	private Tile[] tiles = new Tile[8];
	private int numSummonUnit = 2;
	private int unitType = 21;
	private int unitLevel = 1;

	public void SetManager(SoldierManager sManager,SoldierBaseObject mScript,DortefenCharacter dortefenCharacter){
		this.soldierManager = sManager;
		this.parentScript = mScript;
		thisTransform = this.transform;
		characterControl = dortefenCharacter;
		pathFinder = Director.Instance.CurrentScreen.GetFinder();
	}

	public void SetSmallUnitProperties(int uType, int uLevel, int nUnit){
		unitType = uType;
		unitLevel = uLevel;
		numSummonUnit = nUnit;
	}


	public void StartSkill(){
		SetSpawnTile ();
		for(int i=0;i<numSummonUnit;i++){
			// Delays grow by 0.1 s per unit; three units spawn at 0.1, 0.2 and 0.3 s, all using
			// the walkability captured just above.
			Invoke("SpawnUnit",0.1f*(i+1));
		}
	}

	private void SetSpawnTile(){
		Tile tile = pathFinder.GetTileFromPos(thisTransform.position);
		SetTile (2, tile.xPos + 1, tile.yPos+1);
		SetTile (4, tile.xPos + 1, tile.yPos-1);
		SetTile (6, tile.xPos - 1, tile.yPos-1);
		SetTile (8, tile.xPos - 1, tile.yPos+1);
		SetTile (1, tile.xPos, tile.yPos+1);
		SetTile (3, tile.xPos + 1, tile.yPos);
		SetTile (5, tile.xPos, tile.yPos-1);
		SetTile (7, tile.xPos - 1, tile.yPos);
	}

	private void SetTile(int index, int tileX, int tileY){
		if (pathFinder.IsTileWalkable(new Tile(tileX, tileY))) {
			walkTiles [index - 1] = 1;
		} else {
			walkTiles [index - 1] = 0;
		}
		tiles [index - 1] = new Tile (tileX, tileY);
	}

	private void SpawnUnit(){
		Vector3 spawnPos=Vector3.zero;
		bool isFound = false;
		int k=0,lastTile=0;
		// Draws up to 16 random slots out of 8 and stops at the first walkable one.
		while(!isFound && k<16){
			k++;
			lastTile = UnityEngine.Random.Range (0, 8);
			if(walkTiles[lastTile]>0){
				isFound = true;
				// The integer Random.Range(-6, 6) yields -6 to 5, so units on the same tile get
				// slightly different x positions.
				spawnPos = pathFinder.GetPosFromTile(tiles [lastTile])+new Vector3(UnityEngine.Random.Range(-6,6),0f,0f);
				break;
			}
		}
		// The fallback position next to the unit itself is used once k reaches 16.
		if(k==16){
			spawnPos=thisTransform.position+new Vector3(UnityEngine.Random.Range (-6,6), 0f, 0f);
		}
		soldierManager.AddSoldier (spawnPos, unitType, unitLevel);
	}

}
