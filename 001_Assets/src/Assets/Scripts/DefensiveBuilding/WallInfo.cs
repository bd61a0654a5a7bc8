/*
 * Records, for one tile, which of four directions a wall may be placed in, as bit flags in
 * direction, plus a wall count per direction. The CanPlaceOn properties read and set single bits.
 * DirectionToString renders the flags with their counts, and ResetDirection clears both.
 */
using UnityEngine;

/// <summary>
/// Because this is a struct, setting a property on a copy taken from an array or list does not
/// change the stored element.
/// </summary>
public struct WallInfo
{
	public enum WallDirection
	{
		None = 0x000,
		Up = 0x001, //top
		Down = 0x002, // bottom
		Left = 0x004, // left
		Right = 0x008, // right
	};
	
	public Tile originalTile;
	public Wall currentObj;
	public WallDirection direction;
	public int numWallUp;
	public int numWallDown;
	public int numWallLeft;
	public int numWallRight;

	public bool CanPlaceOnUp 
	{
		get
		{
			return (direction & WallDirection.Up) != 0;
		}
		// The setter changes only the Up bit and keeps the other direction flags.
		set
		{
			if (value) 
			{
				if ((direction & WallDirection.Up) == 0)
					direction |= WallDirection.Up;
			}
			else
			{
				if ((direction & WallDirection.Up) != 0)
					direction &= ~WallDirection.Up;
			}
		}
	}

	public bool CanPlaceOnDown 
	{
		get
		{
			return (direction & WallDirection.Down) != 0;
		}
		set
		{
			if (value) 
			{
				if ((direction & WallDirection.Down) == 0)
					direction |= WallDirection.Down;
			}
			else
			{
				if ((direction & WallDirection.Down) != 0)
					direction &= ~WallDirection.Down;
			}
		}
	}

	public bool CanPlaceOnLeft 
	{
		get
		{
			return (direction & WallDirection.Left) != 0;
		}
		set
		{
			if (value) 
			{
				if ((direction & WallDirection.Left) == 0)
					direction |= WallDirection.Left;
				
			}
			else
			{
				if ((direction & WallDirection.Left) != 0)
					direction &= ~WallDirection.Left;
			}
		}
	}

	public bool CanPlaceOnRight 
	{
		get
		{
			return (direction & WallDirection.Right) != 0;
		}
		set
		{
			if (value) 
			{
				if ((direction & WallDirection.Right) == 0)
					direction |= WallDirection.Right;
			}
			else
			{
				if ((direction & WallDirection.Right) != 0)
					direction &= ~WallDirection.Right;
			}
		}
	}

	public string DirectionToString()
	{
		string dir = string.Empty;

		// Counts are printed only for allowed directions, for example " Up true 3 Down false ".
		dir += CanPlaceOnUp ? " Up true " + numWallUp : " Up false ";
		dir += CanPlaceOnDown ? " Down true "+ numWallDown : " Down false ";
		dir += CanPlaceOnLeft ? " Left true "+ numWallLeft : " Left false ";
		dir += CanPlaceOnRight ? " Right true "+ numWallRight : " Right false "; 
		
		return dir;
	}

	/// <summary>
	/// Clears flags and counts together, so no count outlives its direction.
	/// </summary>
	public void ResetDirection()
	{
		direction = WallDirection.None;
		numWallUp = 0;
		numWallDown = 0;
		numWallLeft = 0;
		numWallRight = 0;
	}
};
