/*
 * Manages how a building on the tile floor looks and how it takes battle damage. It covers pooled
 * overlays for boost, the selection highlight and the direction arrows; the construction and
 * rubble prefabs that stand in for the main buildingPrefab asset; and per-type idle animations
 * tracked by isPlayingAnimation. Damage enters through GetHitByShoot or GetHitByLocust, which set
 * getHitType, or through GetHit directly. ShowDamageEffect then adds to currentDamage and calls
 * GetHitEvent, which reports the hit and resets getHitType. Once currentDamage reaches strength
 * the building is killed: DieEvent frees its map cell and ShowDestroyedBuilding swaps in rubble.
 * GetHitReplay runs the same kill path for replays but skips the battle-end, experience and
 * achievement steps.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Boomlagoon.JSON;

/// <summary>
/// Sits between TileObject and the concrete building classes. Some branches cast this to
/// DefensiveBuilding, FireTower or Wall based on type, so they depend on the runtime object being
/// that subclass.
/// </summary>
public class BuildingAnimation : TileObject
{
	/// <summary>
	/// Pooled boost effect, or null when no boost is shown; Hide, Show and Remove all check for
	/// null first.
	/// </summary>
	protected Transform boost;
	/// <summary>
	/// Scaffold transform, set and cleared together with underConstructionObj. While it is
	/// non-null, PlayAnimation returns without doing anything.
	/// </summary>
	protected Transform underConstruction;
	/// <summary>
	/// Rubble transform shown after destruction; destroyedBuildingObj holds its BuildingPrefab
	/// component.
	/// </summary>
	protected Transform destroyedBuilding;
	protected BuildingPrefab underConstructionObj;
	protected BuildingPrefab destroyedBuildingObj;
	/// <summary>
	/// Spawned only on the GAME screen; faded in on add and faded out before it goes back to the
	/// pool.
	/// </summary>
	protected DirectionArrows directionArrows;
	protected Vector3 fenceOffset = Vector3.zero;
	protected List<Transform> listFences = new List<Transform>();
	/// <summary>
	/// Fade-in time in seconds for the arrows; the fade-out uses half of it.
	/// </summary>
	protected float fadeTime = 0.2f;
	
	public override void Init(JSONObject jsonData, Floor aFloor, State aState = default(State), GameObject handler = null, bool newBuilding = true, int index = 0)
	{
		base.Init(jsonData, aFloor, aState, handler, newBuilding, index);
	}
	
	/// <summary>
	/// Runs only on the fight screen, when viewing another base, or in edit mode. CancelInvoke
	/// comes first so that repeated calls restart the delay instead of queuing several
	/// PlayAnimation calls.
	/// </summary>
	public override void PlayBuildingAnimation(bool isEditMode = false)
	{
		if (Director.Instance.IsFightScreen() || Director.Instance.IsViewOther() || isEditMode)
		{
			CancelInvoke("PlayAnimation");
			Invoke("PlayAnimation", Global.delayBetweenInitPrefab);
		}
	}
	
	public override void AddBoostAnimation()
	{
		boost = MyPoolManager.Spawn("BoostAnimation");
		// Parented to the building so the effect moves with it, and centred on the footprint.
		boost.parent = thisTransform;
		boost.position = GetCenterTilePos();
	}
	
	public override void RemoveBoostAnimation()
	{
		if (boost != null)
		{
			// Goes back to the pool and the field is nulled, so later Show and Hide calls do
			// nothing.
			MyPoolManager.Despawn(boost);
			boost = null;
		}
	}
	
	public override void HideBoostAnimation()
	{
		if (boost != null)
		{
			boost.gameObject.SetActive(false);
		}
	}
	
	public override void ShowBoostAnimation()
	{
		if (boost != null)
		{
			boost.gameObject.SetActive(true);
		}
	}
	
	/// <summary>
	/// offsetY is the building's lift while being dragged. Arrows sit 0.99 below grass depth plus
	/// that lift. The highlight sits 2.5 below the base of the asset currently shown: the rubble
	/// asset if rubble exists, otherwise the main asset (also while a scaffold exists). Example:
	/// asset y 10 gives highlight y 7.5.
	/// </summary>
	public override void ResetGrassObject(float offsetY = 0)
	{
		if (directionArrows != null)
		{
			Utils.SetPositionY(directionArrows.trans, offsetY + ZDepthMap.Get(ZDepthMap.Type.GRASS) - 0.99f);
		}
		if (underConstructionObj != null && highlightSelection != null)
		{
			if (destroyedBuilding != null && destroyedBuildingObj != null)
			{
				Utils.SetPositionY(highlightSelection, destroyedBuildingObj.buildingAssetsTransform.position.y - 2.5f);
			}
			else
			{
				Utils.SetPositionY(highlightSelection, buildingPrefab.buildingAssetsTransform.position.y - 2.5f);
			}
		}
		else if (destroyedBuilding != null && destroyedBuildingObj != null && highlightSelection != null)
		{
			Utils.SetPositionY(highlightSelection, destroyedBuildingObj.buildingAssetsTransform.position.y - 2.5f);
		}
		else if (highlightSelection != null)
		{
			Utils.SetPositionY(highlightSelection, buildingPrefab.buildingAssetsTransform.position.y - 2.5f);
		}
	}
	
	public override void ShowSelectionHighLight(bool isValidPos)
	{	
		// Skips respawning while validity is unchanged, which avoids a despawn and spawn on every
		// drag frame. With no highlight present it always continues.
		if ((highlightSelection != null) && (isHighlightSelectionValid == isValidPos))
		{
			return;
		}
		if (highlightSelection != null)
		{
			MyPoolManager.Despawn(highlightSelection);
			highlightSelection = null;
		}
		
		// A non-null tempTileObject means a new object is being placed, so the confirm button
		// follows placement validity; walls pass an extra true flag.
		if (ObjectManager.Instance.tempTileObject != null)
		{
			if (IsWall())
			{
				BtnConfirm.Disable(isValidPos, true);
			}
			else
			{
				BtnConfirm.Disable(isValidPos);
			}
		}
		if (isValidPos)
		{
			highlightSelection = MyPoolManager.Spawn("SelectionGreen");
			isHighlightSelectionValid = true;
		}
		else
		{
			highlightSelection = MyPoolManager.Spawn("SelectionRed");
			isHighlightSelectionValid = false;
		}
		highlightSelection.parent = thisTransform;
		// X and z come from the shadow position; the y set here is then replaced by
		// ResetGrassObject at the end of this method.
		highlightSelection.position = new Vector3(shadowPos.x, movingOffset.y + ZDepthMap.Get(ZDepthMap.Type.HIGHLIGHT), shadowPos.z);

		Transform pl = highlightSelection.Find("Plane");
		// The plane is scaled by the number of tiles per side, and its texture is tiled the same
		// number of times so each tile shows one repeat. For example, a 3x3 building gets 3 times
		// the scale and a 3x3 texture tiling.
		pl.localScale = new Vector3(highLightLocalScale.x * numTilesOneSideOccupied, highLightLocalScale.y,
			highLightLocalScale.z * numTilesOneSideOccupied);
		pl.GetComponent<Renderer>().material.SetTextureScale("_MainTex", new Vector2(numTilesOneSideOccupied, numTilesOneSideOccupied));

		ResetGrassObject(movingOffset.y);
	}
	
	public override void HideSelectionHighLight()
	{
		if (highlightSelection != null)
		{
			MyPoolManager.Despawn(highlightSelection);
			highlightSelection = null;
			isHighlightSelectionValid = false;
		}
	}
	
	public override void GrayScaleConstruction(int eTime)
	{
		if (underConstructionObj != null)
		{
			underConstructionObj.GrayScaleOn(eTime);
		}
		if (destroyedBuildingObj != null)
		{
			destroyedBuildingObj.GrayScaleOn(eTime);
		}
	}
	
	/// <summary>
	/// Reactivates the existing scaffold without spawning a new one. The main asset is hidden only
	/// for a first build.
	/// </summary>
	public override void ShowUnderConstructionEditMode()
	{
		if (IsFirstBuild())
		{
			buildingPrefab.HideBuildingAsset();
		}
		if (underConstructionObj != null)
		{
			underConstructionObj.gameObject.SetActive(true);
		}
	}
	
	public override void ShowUnderConstruction(bool hideOnly = false)
	{
		// Obstacles and graves never get a scaffold.
		if (IsObstacle() || IsGrave())
		{
			return;
		}
		
		underConstruction = MyPoolManager.Spawn("Construction_Lanrerix");
		underConstructionObj = underConstruction.GetComponent<BuildingPrefab>();
		underConstructionObj.Init("Construction_Destruction_Lanrerix");
		// On a first build the main asset is hidden and SetLevel gets an extra true flag; on an
		// upgrade the main asset stays visible under the scaffold.
		if (IsFirstBuild())
		{
			buildingPrefab.HideBuildingAsset();
			underConstructionObj.SetLevel(numTilesOneSideOccupied, false, type, true);
		}
		else
		{
			underConstructionObj.SetLevel(numTilesOneSideOccupied, false, type);
		}
		underConstruction.parent = thisTransform;
		underConstruction.position = GetCenterTilePos();
		
		// Lifts the scaffold 0.1 above its parent's origin.
		Utils.SetLocalPositionY(underConstruction, 0.1f);
		
		// With hideOnly set, only the visuals are swapped: animation keeps running and the
		// defensive unit stays shown.
		if (!hideOnly)
		{
			StopAnimation();
			
			if (IsDefensiveBuilding())
			{
				buildingPrefab.ShowUnit(false);	
			}
		}
	}
	
	public override void HideUnderConstruction(bool hideOnly = false)
	{
		if (underConstruction != null)
		{
			// The scaffold's shared material is released from the material manager before the
			// object is destroyed.
			Manager.materialManager.Remove(underConstructionObj.buildingSprite.GetComponent<Renderer>().sharedMaterial, true);
			Destroy(underConstruction.gameObject);
			underConstruction = null;
			underConstructionObj = null;
		}
		
		// Reverses ShowUnderConstruction. PlayAnimation passes its scaffold check only because
		// underConstruction was nulled just above.
		if (!hideOnly)
		{
			if (IsDefensiveBuilding())
			{
				buildingPrefab.ShowUnit(true);
			}
			if (IsFirstBuild())
			{
				buildingPrefab.ShowBuildingAsset();
			}
			
			PlayAnimation();
		}
	}
	
	/// <summary>
	/// Only deactivates the scaffold, so ShowUnderConstructionEditMode can reactivate the same
	/// object later.
	/// </summary>
	public override void HideUnderConstructionEditMode()
	{
		if (underConstructionObj != null)
		{
			underConstructionObj.gameObject.SetActive(false);
		}
	}
	
	public override void ShowDestroyedBuilding(bool isRecover = false)
	{
		// The main asset is hidden on both paths, including when existing rubble is reused.
		buildingPrefab.HideBuildingAsset();
		// Existing rubble is just reactivated and the method returns, so the defensive unit is
		// hidden only when rubble is first spawned.
		if (destroyedBuilding != null)
		{
			destroyedBuilding.gameObject.SetActive(true);
			return;
		}
		else
		{
			destroyedBuilding = MyPoolManager.Spawn("DestructionBuildings");
			Utils.SetParent(thisTransform, destroyedBuilding);
			destroyedBuilding.position = GetCenterTilePos();
			destroyedBuildingObj = destroyedBuilding.GetComponent<BuildingPrefab>();
			destroyedBuildingObj.Init("Construction_Destruction_Lanrerix");
			// Rubble is set up from level, whereas the scaffold is set up from the tile count.
			destroyedBuildingObj.SetLevel(level, false, type);
		}

		if (IsDefensiveBuilding())
		{
			buildingPrefab.ShowUnit(false);
		}
	}
	
	public override void HideDestroyedBuilding(bool isRecover = false)
	{
		if (destroyedBuilding != null)
		{
			Manager.materialManager.Remove(destroyedBuilding.GetComponent<BuildingPrefab>().buildingSprite.GetComponent<Renderer>().sharedMaterial, true);
			Destroy(destroyedBuildingObj.gameObject);
			destroyedBuildingObj = null;
		}
		
		// The main asset comes back only when recovering; the defensive unit is shown again in
		// every case.
		if (isRecover)
		{
			buildingPrefab.ShowBuildingAsset();
		}
		
		if (IsDefensiveBuilding())
		{
			buildingPrefab.ShowUnit(true);
		}
	}
	
	public override void ShowDestroyedBuildingEditMode()
	{
		if (destroyedBuildingObj != null)
		{
			destroyedBuildingObj.gameObject.SetActive(true);
		}
	}
	
	public override void DisableDestroyedBuilding()
	{
		if (destroyedBuildingObj != null)
		{
			destroyedBuildingObj.gameObject.SetActive(false);
		}
	}
	
	public override void StopAnimation()
	{
		// Hidden teslas return before the switch, so isPlayingAnimation is left unchanged for
		// them.
		if (type == Type.HIDDEN_TESLA)
		{
			return;
		}

		switch (type)
		{
		case Type.CANNON:
		case Type.MORTAR:
		case Type.AIR_DEFENSE:	
		case Type.X_BOW:
		case Type.INFERNO_TOWER:
			// Turret types stop through the RotatingPrefab on child rather than through
			// buildingPrefab.
			child.GetComponent<RotatingPrefab>().StopRotate();
			break;
		case Type.SPELL_FACTORY:
			buildingPrefab.StopParticalSystems();
			break;
		case Type.ELIXIR_COLLECTOR:
			buildingPrefab.StopParticalSystems();
			break;
		case Type.DARK_ELIXIR_DRILL:
			buildingPrefab.StopAnimators();
			break;
		case Type.ARMY_CAMP:
			buildingPrefab.StopParticalSystems();
			buildingPrefab.StopAnimators();
			break;
		case Type.AIR_BOMB:
		case Type.SEEKING_AIR_MINE:
			break;	
		default:
			buildingPrefab.StopAllAnimation();
			break;
		}

		// A selected defensive building also hides its attack range while its animation is
		// stopped.
		if (IsSelected() && IsDefensiveBuilding() && (this as DefensiveBuilding) != null)
		{
			(this as DefensiveBuilding).HideAttackRange(false);
		}
		isPlayingAnimation = false;
	}
	
	public override void PlayAnimation()
	{
		// Air traps, spring traps and buildings under a scaffold never start an animation.
		if (type == Type.AIR_BOMB || type == Type.SEEKING_AIR_MINE || underConstruction != null || type == Type.SPRING_TRAP)
		{
			return;
		}
		
		switch (type)
		{
		case Type.CANNON:
		case Type.MORTAR:
		case Type.AIR_DEFENSE:	
		case Type.X_BOW:
			child.GetComponent<RotatingPrefab>().PlayAnimation();
			break;
		case Type.INFERNO_TOWER:
			// Inferno towers rotate only in single mode; in the other mode nothing is started
			// here, but isPlayingAnimation is still set.
			if ((this as FireTower).IsSingleMode())
			{
				child.GetComponent<RotatingPrefab>().PlayAnimation();
			}
 			break;
		case Type.SPELL_FACTORY:
			buildingPrefab.PlayParticalSystems();
			break;
		case Type.ELIXIR_COLLECTOR:
			buildingPrefab.PlayParticalSystems();
			break;
		case Type.DARK_ELIXIR_DRILL:
			buildingPrefab.PlayAnimators();
			break;
		case Type.ARMY_CAMP:
			buildingPrefab.PlayAnimators();
			break;
		case Type.AIR_BOMB:
		case Type.SEEKING_AIR_MINE:
			break;
		default:
			buildingPrefab.PlayAllAnimation();
			break;
		}
		
		if (IsSelected() && IsDefensiveBuilding() && (this as DefensiveBuilding) != null)
		{
			(this as DefensiveBuilding).ShowAttackRange();
		}
		isPlayingAnimation = true;
	}
	
	//----------------------------------------------------------------------------------------
	// Direction Arrows
	//----------------------------------------------------------------------------------------
	
	public Tile GetNorthWestTile()
	{
		// Returns the middle tile of each edge of the square footprint, using integer halving. For
		// N = 3 and start (10,20): NW (11,20), NE (12,21), SE (11,22), SW (10,21). For N = 4,
		// (N-1)/2 is 1, so the tile found sits just before the true midpoint, which falls between
		// two tiles.
		return new Tile(startTile.xPos + (numTilesOneSideOccupied - 1) / 2, startTile.yPos);
	}
	
	public Tile GetNorthEastTile()
	{
		return new Tile(startTile.xPos + (numTilesOneSideOccupied - 1), startTile.yPos + (numTilesOneSideOccupied - 1) / 2);
	}
	
	public Tile GetSouthEastTile()
	{
		return new Tile(startTile.xPos + (numTilesOneSideOccupied - 1) / 2, startTile.yPos + numTilesOneSideOccupied - 1);
	}
	
	public Tile GetSouthWestTile()
	{
		return new Tile(startTile.xPos, startTile.yPos + (numTilesOneSideOccupied - 1) / 2);
	}
	
	public override void AddDirectionArrows(bool forceAdd = false)
	{
		// Arrows appear only on the main game screen.
		if (Director.Instance.currentScreenId != (int)Director.ScreenType.GAME)
		{
			return;
		}
		
		// Arrows that still exist, for example mid fade-out, are just faded back to opaque.
		if (directionArrows != null)
		{
			SpriteManager.ColorTo(directionArrows.gameObject, new Color(1f, 1f, 1f, 1f), fadeTime);
		}
		else
		{
			Vector3 from;
			Vector3 to = Vector3.zero;
			
			directionArrows = MyPoolManager.Spawn("DirectionArrows").GetComponent<DirectionArrows>();
			directionArrows.trans.parent = thisTransform;
			
			// With an odd size the edge tile is the exact middle, so each arrow is only pushed
			// half a tile width outward in x.
			if (numTilesOneSideOccupied % 2 != 0)
			{
				from = floor.TileToWorld(GetNorthWestTile(), ZDepthMap.Get(ZDepthMap.Type.HIGHLIGHT));
				from.Set(from.x - Floor.tileWidth / 2, from.y, from.z);
				directionArrows.spriteNW.transform.position = from;
			
				from = floor.TileToWorld(GetNorthEastTile(), ZDepthMap.Get(ZDepthMap.Type.HIGHLIGHT));
				from.Set(from.x + Floor.tileWidth / 2, from.y, from.z);
				directionArrows.spriteNE.transform.position = from;
			
				from = floor.TileToWorld(GetSouthEastTile(), ZDepthMap.Get(ZDepthMap.Type.HIGHLIGHT));
				from.Set(from.x + Floor.tileWidth / 2, from.y, from.z);
				directionArrows.spriteSE.transform.position = from;
			
				from = floor.TileToWorld(GetSouthWestTile(), ZDepthMap.Get(ZDepthMap.Type.HIGHLIGHT));
				from.Set(from.x - Floor.tileWidth / 2, from.y, from.z);
				directionArrows.spriteSW.transform.position = from;
			}
			else
			{
				// With an even size each arrow goes to the average of two offset points to land
				// between the two middle tiles. For NW the point is moved left by a quarter tile
				// width and back by a quarter tile height.
				from = floor.TileToWorld(GetNorthWestTile(), ZDepthMap.Get(ZDepthMap.Type.HIGHLIGHT));
				to.Set(from.x - Floor.tileWidth / 2, from.y, from.z);
				from.Set(from.x, from.y, from.z + Floor.tileHeight / 2);
				directionArrows.spriteNW.transform.position = (from + to) / 2;
			
				from = floor.TileToWorld(GetNorthEastTile(), ZDepthMap.Get(ZDepthMap.Type.HIGHLIGHT));
				to.Set(from.x + Floor.tileWidth, from.y, from.z - Floor.tileHeight / 2);
				from.Set(from.x + Floor.tileWidth / 2, from.y, from.z);
				directionArrows.spriteNE.transform.position = (from + to) / 2;
			
				from = floor.TileToWorld(GetSouthEastTile(), ZDepthMap.Get(ZDepthMap.Type.HIGHLIGHT));
				to.Set(from.x + Floor.tileWidth, from.y, from.z + Floor.tileHeight / 2);
				from.Set(from.x + Floor.tileWidth / 2, from.y, from.z);
				directionArrows.spriteSE.transform.position = (from + to) / 2;
			
				from = floor.TileToWorld(GetSouthWestTile(), ZDepthMap.Get(ZDepthMap.Type.HIGHLIGHT));
				to.Set(from.x, from.y, from.z - Floor.tileHeight / 2);
				from.Set(from.x - Floor.tileWidth / 2, from.y, from.z);
				directionArrows.spriteSW.transform.position = (from + to) / 2;
			}
			
			// Starts fully transparent so that every new set of arrows fades in.
			SpriteManager.SetColor(directionArrows.go, new Color(1f, 1f, 1f, 0f));
			SpriteManager.ColorTo(directionArrows.go, new Color(1f, 1f, 1f, 1f), fadeTime);
		}
	}
	
	public override void RemoveDirectionArrows()
	{
		if (directionArrows != null)
		{
			// Fades out over half of fadeTime. This gameObject and the name DespawnArrows are
			// passed to ColorTo; DespawnArrows is the method below that pools the arrows and
			// clears the field.
			SpriteManager.ColorTo(directionArrows.go, new Color(1f, 1f, 1f, 0f), fadeTime / 2, base.gameObject, "DespawnArrows");
		}
	}
	
	public override void DespawnArrows()
	{
		if (directionArrows != null)
		{
			MyPoolManager.Despawn(directionArrows.trans);
			directionArrows = null;
		}
	}

    public override void GetHitReplay(float damage, int hitType, int duration = 0)
    {
        // Freeze is applied before the isKill check, so a building that is already killed can
        // still be frozen.
        if (hitType == 3) // freeze
        {
            GetFreeze(duration);
        }
        if (isKill)
        {
            return;
        }
        ShowDamageEffect(damage);
        // Keeps the damage accumulator from going below zero when the damage value is negative.
        if (currentDamage < 0)
        {
            currentDamage = 0;
        }
        // Replay kill order: ChangeTownObject reads strength before it is zeroed, and isKill is
        // set before DieEvent. There is no BattleEnd, experience or achievement here.
        if (strength <= currentDamage)
        {
            DieEffect();
            HideCharacter();
            HideHealthBar();
            if (!IsWall())
            {
                // A level-0 clan castle, tombstones and bombs do not change the town object total.
                if (type != Type.CLAN_CASTLE || level != 0)
                {
                    if (reference.objectType != (int)ObjectReference.Type.TOMBSTONE_MEDIUM 
                    && reference.objectType != (int)ObjectReference.Type.TOMBSTONE_SHORT 
                    && !IsBomb())
                    {
                        Director.Instance.CurrentScreen.ChangeTownObject(-strength, type == Type.TOWN_HALL);
                    }
                }
                HideUnderConstruction();
            }
            strength = 0;
            isKill = true;
            DieEvent();
            ShowDestroyedBuilding();
        }
        else
        {
            // Freeze hits do not pop the health bar.
            if (hitType != 3)
            {
                StartCoroutine(ShowHealthBar());
            }
        }
    }
	
	public override void GetHit(float damage)
	{
		// Hits are ignored on killed buildings, after the battle is stopped, and on a hidden tesla
		// that is neither shown nor under construction.
		if (isKill || Director.Instance.CurrentScreen.IsStopBattle() || (type == Type.HIDDEN_TESLA && !IsShow() && !IsInConstruction))
		{
			return;
		}
		
		ShowDamageEffect(damage);
		
		if (strength <= currentDamage)
		{
			// isKill is set before the effects run, so any later hit returns at the guard above.
			isKill = true;
			BattleEnd(true);
			DieEffect();
			HideHealthBar();
			
			if (!IsWall())
			{
				if (type != Type.CLAN_CASTLE || level != 0)
				{
					if (reference.objectType != (int)ObjectReference.Type.TOMBSTONE_MEDIUM 
						&& reference.objectType != (int)ObjectReference.Type.TOMBSTONE_SHORT 
						&& !IsBomb())
					{
						Director.Instance.CurrentScreen.ChangeTownObject(-strength, type == Type.TOWN_HALL);
					}
				}
				HideUnderConstruction();
			}
			ShowDestroyedBuilding();
			// Zeroed only after ChangeTownObject has used the building's full strength.
			strength = 0;
			DieEvent();
			
			if (type == Type.TOWN_HALL)
			{
				// Destroying the town hall grants experience equal to its reference level.
				AddExperience(reference.level);
			}

			isDestroyed = true;
			// Achievements are skipped in campaign battles and replays.
			if (!FightScreen.isCampaign && !FightScreen.isReplay)
			{
				AddDestroyAchievement();
			}
			
		}
		else 
		{
			StartCoroutine(ShowHealthBar());
		
			if (IsWall()) 
			{
				// Walls that are hit but still standing refresh their hit state.
				UpdateWallHit();
			}
		}
	}
	
	public override void GetHitEvent(float damage)
	{	
		// The stolen amount is the damage truncated to an integer. getHitType is 1 for shots, 2
		// for locusts and 0 otherwise, and is reset to 0 after each report.
		StealResource((int)damage);
		if (!FightScreen.isReplay)
		{
            BattleEvent.BuildingGetHit(objectIndex, damage, getHitType);
		}
		getHitType = 0;
	}
	
	public override void GetHitByShoot(float damage)
	{
		getHitType = 1;
        GetHit(damage);
	}
	
	public override void GetHitByLocust(float damage)
	{
		getHitType = 2;
        GetHit(damage);
	}
	
	/// <summary>
	/// Empty hook called from DieEvent for subclasses to extend.
	/// </summary>
	public virtual void BuildingDestroyEvent()
	{
	}
	
	public override void DieEvent()
	{
		AudioManager.Instance.PlaySound("explosion", 1f);
        BuildingDestroyEvent();
		// Bombs and replays leave the tile map and the screen's item tracking untouched.
		if(!IsBomb() && !FightScreen.isReplay)
		{
			TileMap.SetBuilding(InMapXPos(startTile.xPos), InMapYPos(startTile.yPos), null);
            Director.Instance.currentScreen.ItemDestroy(startTile, numTilesOneSideOccupied, objectIndex, type == Type.WALL);
		}
		if(IsWall())
		{
            // The destroyed wall is removed from its wall blocks. Every wall in the returned
            // blocks has its connections recomputed in the screen's path finder, and then the
            // neighbouring walls are updated.
            var listWallBlocks = WallBlockManager.Remove(this as Wall);
			for (int i = 0; i < listWallBlocks.Count; i++)
			{
				var listWalls = listWallBlocks[i].GetWalls();
				for (int j = 0; j < listWalls.Count; j++)
				{
					Director.Instance.currentScreen.GetFinder().ReUpdateWalls(listWalls[j].GetIndex(), listWalls[j].GetConnectedWall());
				}
			}
			RemoveAroundWalls();
		}
	}
	
	public virtual void ShowDamageEffect(float damage)
	{
		// All three accumulators grow with each hit; the resource one is zeroed each time an
		// effect is emitted.
		currentDamage += damage;
		totalResourceToEmitPartical += damage;
		totalDamageToEmitPartical += damage;
		
		GetHitEvent(damage);
		PlayHitSound();
		// Throttles resource particles to at most one burst per 0.3 s, reset by the invoked
		// ResetShowingResourceEffect. Damage taken in between is emitted in the next burst.
		// Buildings with no lootable capacity emit nothing.
		if (!isShowingResourceEffect && lootableCapacity > 0)
		{
			if (type == Type.ELIXIR_STORAGE || type == Type.ELIXIR_COLLECTOR)
			{
				EffectManager.Instance.Add(EffectReference.Type.CoffeeMakerCollect, GetCenterTilePos(), 2f, 
					ZDepthMap.GetFloorZ(ZDepthMap.Type.EFFECT), GetTotalResourceEmitPartical(totalResourceToEmitPartical));
			}
			else if (type == Type.GOLD_MINE || type == Type.GOLD_STORAGE)
			{
				EffectManager.Instance.Add(EffectReference.Type.MoneyPrinterCollectCash, GetCenterTilePos(), 2f, 
					ZDepthMap.GetFloorZ(ZDepthMap.Type.EFFECT), GetTotalResourceEmitPartical(totalResourceToEmitPartical));
			}
			else if (type == Type.DARK_ELIXIR_STORAGE || type == Type.DARK_ELIXIR_DRILL)
			{
				EffectManager.Instance.Add(EffectReference.Type.EnergyDrinkMachineCollect, GetCenterTilePos(), 2f, 
					ZDepthMap.GetFloorZ(ZDepthMap.Type.EFFECT), GetTotalResourceEmitPartical(totalResourceToEmitPartical));
			}
			
			isShowingResourceEffect = true;
			totalResourceToEmitPartical = 0;
			
			Invoke("ResetShowingResourceEffect", 0.3f);
			
			
		}
		
		ShowBuildingDamageEffect();
	}
	
	private void PlayHitSound()
	{
		// Resource buildings and the town hall play a steal sound chosen by type; every other
		// building plays the generic hit sound.
		if (type == Type.ELIXIR_STORAGE || type == Type.ELIXIR_COLLECTOR)
		{
			AudioManager.Instance.PlayStealSound(type);
		}
		else if (type == Type.GOLD_MINE || type == Type.GOLD_STORAGE)
		{
			AudioManager.Instance.PlayStealSound(type);
		}
		else if (type == Type.DARK_ELIXIR_STORAGE || type == Type.DARK_ELIXIR_DRILL)
		{
			AudioManager.Instance.PlayStealSound(type);
		}
		else if (type == Type.TOWN_HALL)
		{
			AudioManager.Instance.PlayStealSound(type);
		}
		else
		{
			AudioManager.Instance.PlaySound("buildingGetHit", 1f);
		}
	}
	
	public void ShowBuildingDamageEffect()
	{
		// Throttled like the resource effect, but with a random 0.3–0.7 s reset, so that many
		// buildings hit together don't flash in step.
		if (isShowingBuildingDamageEffect)
		{
			return;
		}
		
		EffectManager.Instance.Add(EffectReference.Type.AllBuildingsUnderAttack, GetCenterTilePos(), 2.5f);
		UpdateStorageCapacityImageForFight();
		UpdateResourceBuildingCapacityImageForFight();
		
		isShowingBuildingDamageEffect = true;
		
		Invoke("ResetBuildingDamageEffect", UnityEngine.Random.Range(0.3f, 0.7f));
	}
	
	public override void DieEffect()
	{
		// The destruction effect is chosen by footprint size. One-tile bombs explode instead, and
		// sizes outside 1–5 get no effect.
		switch (numTilesOneSideOccupied)
		{
		case 2:
		case 3:
			EffectManager.Instance.Add(EffectReference.Type.AllBuildingsDestruction2x23x3, GetCenterTilePos(), 3f, -1000f, -1000, Manager.materialManager.GetCurrentColor());
			break;
		case 4:
		case 5:
			EffectManager.Instance.Add(EffectReference.Type.AllBuildingsDestruction4x45x5, GetCenterTilePos(), 3f, -1000f, -1000, Manager.materialManager.GetCurrentColor());
			break;
		case 1:
			if (type == Type.BOMB)
			{
				EffectManager.Instance.Add(EffectReference.Type.ExplosivesExplode, GetCenterTilePos(), 3f, -1000f, -1000, Manager.materialManager.GetCurrentColor());
			}
			else
			{
				EffectManager.Instance.Add(EffectReference.Type.AllBuildingsDestruction2x23x3, GetCenterTilePos(), 3f, -1000f, -1000, Manager.materialManager.GetCurrentColor());
			}
			break;
		}
	}
}
