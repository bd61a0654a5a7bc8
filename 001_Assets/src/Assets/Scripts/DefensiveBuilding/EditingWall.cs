/*
 * Supports wall editing. EditingWall is a tile object that records its floor, start tile and tile
 * span, and keeps copies of the starting values. It ignores selection and touch input apart from
 * debug logging. WallShapeInfo holds one wall tile's prefab and sprite flags, and picks that
 * tile's sprite from the left and right wall bits.
 */
using UnityEngine;

public class EditingWall : TileObject
{
	public enum DragDirection
	{
		Top = 0,
		Down = 1,
		Left = 2,
		Right = 3,
	}

	public int numAvailable;
	
	int numXTilesOccupied;
	int numYTilesOccupied;
	int oldNumXTilesOccupied;
	int oldNumYTilesOccupied;
	
	int movingValidNumXTiles;
	int movingValidNumYTiles;

	/// <summary>
	/// Stores the start tile three ways: as the current tile, as a clone in oldStartTile, and
	/// copied into originalTile. The old span values start equal to the new ones.
	/// </summary>
	public void InitTiles(Floor floor, Tile tile, int numXTilesOccupied, int numYTilesOccupied)
	{
		this.floor = floor;
		SetStartTile(tile);
		oldStartTile = startTile.Clone();
		originalTile.Copy(startTile);
		
		this.numXTilesOccupied = numXTilesOccupied;
		this.numYTilesOccupied = numYTilesOccupied;
		
		this.oldNumXTilesOccupied = numXTilesOccupied;
		this.oldNumYTilesOccupied = numYTilesOccupied;
	}

	public void Init(Floor aFloor)
	{
		this.floor = aFloor;
	}

	/// <summary>
	/// Only records the previous and the new state; no case has any behaviour.
	/// </summary>
	public override void SetState(TileObject.State newState)
	{
		oldState = state;
		state = newState;
		switch (state)
		{
		case State.PLACED:
			break;
		case State.SELECTING:
			break;
		case State.MOVING:
			break;
		case State.FINISH_MOVING:			
			break;
		}
	}

	protected virtual void HandleButtonOnHold(UniTouch touch)
	{
		if (!canMove || Global.isViewingOther) {
			return;
		}
		Debug.Log ("=======eWall hold ");
	}
	
	protected override void HandleButtonPress(UniTouch touch)
	{
		Debug.Log ("=======eWall HandleButtonPress ");
	}
	
	/// <summary>
	/// Always returns false, whatever the arguments.
	/// </summary>
	public override bool UnSelect(bool cancelPurchase = false, bool touchLiftOff = false, bool isForce = false, bool isInEditMode = false)
	{
		return false;
	}

	protected override void HandleButtonLiftOff()
	{
	}
}
//==================================== END CLASS ======================================//

public struct WallShapeInfo
{
	public Tile tile;
	public BuildingPrefabData prefabData;
	public EditingWallManager.WallSpriteImage wallSpriteImage;
	public EditingWallManager.DragDirection dragDirection;
	public int index;
	public Material mat;

	/// <summary>
	/// The setter changes only its own bit and leaves the other flags in wallSpriteImage intact.
	/// </summary>
	public bool HasWallLeft 
	{
		get
		{
			return (wallSpriteImage & EditingWallManager.WallSpriteImage.HasLeftWall) != 0;
		}
		set
		{
			if (value) 
			{
				if ((wallSpriteImage & EditingWallManager.WallSpriteImage.HasLeftWall) == 0)
					wallSpriteImage |= EditingWallManager.WallSpriteImage.HasLeftWall;
			}
			else
			{
				if ((wallSpriteImage & EditingWallManager.WallSpriteImage.HasLeftWall) != 0)
					wallSpriteImage &= ~EditingWallManager.WallSpriteImage.HasLeftWall;
			}
		}
	}

	public bool HasWallRight 
	{
		get
		{
			return (wallSpriteImage & EditingWallManager.WallSpriteImage.HasRightWall) != 0;
		}
		set
		{
			if (value) 
			{
				if ((wallSpriteImage & EditingWallManager.WallSpriteImage.HasRightWall) == 0)
					wallSpriteImage |= EditingWallManager.WallSpriteImage.HasRightWall;
			}
			else
			{
				if ((wallSpriteImage & EditingWallManager.WallSpriteImage.HasRightWall) != 0)
					wallSpriteImage &= ~EditingWallManager.WallSpriteImage.HasRightWall;
			}
		}
	}

	public bool HasWallBothSide 
	{
		get
		{
			return HasWallLeft && HasWallRight; // both are true
		}
		set
		{

			HasWallLeft = value;
			HasWallRight = value;
		}
	}

	/// <summary>
	/// Adds bits and never clears them, then chooses the sprite: both sides give code 8, only right
	/// gives 4, only left gives 2, and neither gives 0. For example, a tile with left set that
	/// receives HasRightWall shows "both".
	/// </summary>
	public void SetImageDirection(EditingWallManager.WallSpriteImage spriteImage)
	{
		wallSpriteImage |= spriteImage;

		if (HasWallBothSide) //both true
		{
			UpdateWallImage(prefabData, 8);
			return;
		}
		
		if (HasWallRight)
		{
			UpdateWallImage(prefabData, 4);
			return;
		}
		
		if (HasWallLeft)
		{
			UpdateWallImage(prefabData, 2);
			return;
		}
		
		UpdateWallImage (prefabData, 0);
	}

	public void UpdateWallImage(BuildingPrefabData prefab, int val)
    {
		// A null prefab leaves both the image and the material unchanged.
		if (prefab == null) {
			return;
		}

        if (val == 8) // the left and right
            prefab.spriteImage.SetSprite ("both");
        else if (val == 4) // right
            prefab.spriteImage.SetSprite ("right");
        else if (val == 2) // left
            prefab.spriteImage.SetSprite ("left");
        else
            prefab.spriteImage.SetSprite ("pillar");

        // mat is applied after every sprite change.
        prefab.spriteImage.GetComponent<Renderer>().material = mat;
    }
}
