// One cell of the village grid: its coordinates in the 90x90 map (the 40x40 play area starts at Floor.START_TILE_X/Y_INDEX), its occupancy type and its distance to a centre tile.
using UnityEngine;

public class Tile
{
	public enum Type
	{
		EMPTY = 0,
		OCCUPIED = 1,
		INVALID = 2,
		HIDDEN = 3,
		OBSTACLE = 4,
		OBSTACLE_OR_DECORATION = 5
	}

	public const int INVALID_POS = -1;

	public int xPos;
	public int yPos;
	public Type type;
	public float distanceToCenter;

	public Tile()
	{
		xPos = INVALID_POS;
		yPos = INVALID_POS;
		type = Type.INVALID;
	}

	public Tile(int x, int y)
	{
		xPos = x;
		yPos = y;
		type = Type.EMPTY;
	}

	public Tile(int x, int y, Tile centerTile, Type aType)
	{
		xPos = x;
		yPos = y;
		type = aType;
		SetDistace(centerTile);
	}

	public void SetDistace(Tile centerTile)
	{
		if (centerTile == null)
		{
			distanceToCenter = 0f;
			return;
		}
		int dx = xPos - centerTile.xPos;
		int dy = yPos - centerTile.yPos;
		distanceToCenter = Mathf.Sqrt(dx * dx + dy * dy);
	}

	public Tile Clone()
	{
		Tile tile = new Tile(xPos, yPos);
		tile.type = type;
		tile.distanceToCenter = distanceToCenter;
		return tile;
	}

	public void Copy(Tile another)
	{
		xPos = another.xPos;
		yPos = another.yPos;
	}

	public bool IsEqual(Tile another)
	{
		return another != null && xPos == another.xPos && yPos == another.yPos;
	}

	// Same tile, or one step away along a row or a column (the way walls join).
	public bool IsEqualOrNextTo(Tile another)
	{
		if (another == null)
		{
			return false;
		}
		return Mathf.Abs(xPos - another.xPos) + Mathf.Abs(yPos - another.yPos) <= 1;
	}

	public bool IsInvalid()
	{
		return xPos == INVALID_POS && yPos == INVALID_POS;
	}

	public void BeInvalid()
	{
		xPos = INVALID_POS;
		yPos = INVALID_POS;
	}

	public Tile Translate(int numXTiles, int numYTiles)
	{
		return new Tile(xPos + numXTiles, yPos + numYTiles);
	}

	// Up and Down move along y (up is towards 0), Left and Right along x (left is towards 0), as TileRect expects.
	public Tile Up(int numTiles = 1)
	{
		return new Tile(xPos, yPos - numTiles);
	}

	public Tile Down(int numTiles = 1)
	{
		return new Tile(xPos, yPos + numTiles);
	}

	public Tile Left(int numTiles = 1)
	{
		return new Tile(xPos - numTiles, yPos);
	}

	public Tile Right(int numTiles = 1)
	{
		return new Tile(xPos + numTiles, yPos);
	}

	// The tile turned a quarter round the anchor tile, clockwise or counter-clockwise.
	public Tile Rotate(Tile anchor, bool clockwise)
	{
		int dx = xPos - anchor.xPos;
		int dy = yPos - anchor.yPos;
		if (clockwise)
		{
			return new Tile(anchor.xPos - dy, anchor.yPos + dx);
		}
		return new Tile(anchor.xPos + dy, anchor.yPos - dx);
	}

	public static Tile operator +(Tile a, Tile b)
	{
		return new Tile(a.xPos + b.xPos, a.yPos + b.yPos);
	}

	public static Tile operator -(Tile a, Tile b)
	{
		return new Tile(a.xPos - b.xPos, a.yPos - b.yPos);
	}

	public override string ToString()
	{
		return "(" + xPos + "," + yPos + ")";
	}
}
