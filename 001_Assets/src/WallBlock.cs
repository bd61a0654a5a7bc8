/*
 * Groups walls into connected blocks: a wall joins a block when its start tile equals or is next
 * to any member's start tile. Find grows a block from the first remaining wall, rescanning after
 * each join, then starts a new block when none fits. It empties the input list and gives every
 * wall its block's size. Remove drops a wall and reruns Find on the rest, so a split block yields
 * several blocks.
 */
using System.Collections.Generic;
using Boomlagoon.JSON;
using UnityEngine;

public class WallBlock
{
	private List<Wall> walls;

	public WallBlock()
	{
		walls = new List<Wall>();
	}

	public void Add(Wall wall)
	{
		walls.Add(wall);
	}

	public void AddRange(List<Wall> walls)
	{
		this.walls.AddRange(walls);
	}

	public List<Wall> GetWalls()
	{
		return walls;
	}

	public bool CanJoinBlock(Wall wall)
	{
		int count = walls.Count;
		for (int i = 0; i < count; i++)
		{
			if (wall.startTile.IsEqualOrNextTo(walls[i].startTile))
			{
				return true;
			}
		}
		return false;
	}

	public void AssignNumberOfConnectedWalls()
	{
		int count = walls.Count;
		for (int i = 0; i < count; i++)
		{
			walls[i].SetConnectedNumber(count);
		}
	}

	/// <summary>
	/// On success the remaining walls move into newBlocks and this block's own list ends up empty.
	/// </summary>
	public bool Remove(Wall wall, ref List<WallBlock> newBlocks)
	{
		if (!walls.Contains(wall))
		{
			return false;
		}
		walls.Remove(wall);
		if (walls.Count > 0)
		{
			Find(ref walls, ref newBlocks);
		}
		return true;
	}

	public static void Find(ref List<Wall> walls, ref List<WallBlock> blocks)
	{
		if (walls.Count == 0)
		{
			return;
		}
		WallBlock wallBlock = new WallBlock();
		Wall item = walls[0];
		walls.RemoveAt(0);
		wallBlock.Add(item);
		bool flag = true;
		int count;
		for (int i = 0; flag && i < 1000; i++)
		{
			flag = false;
			count = walls.Count;
			for (int j = 0; j < count; j++)
			{
				if (wallBlock.CanJoinBlock(walls[j]))
				{
					wallBlock.Add(walls[j]);
					walls.RemoveAt(j);
					flag = true;
					break;
				}
			}
			if (flag)
			{
				continue;
			}
			blocks.Add(wallBlock);
			if (walls.Count > 0)
			{
				wallBlock = new WallBlock();
				wallBlock.Add(walls[0]);
				walls.RemoveAt(0);
				flag = true;
			}
		}
		count = blocks.Count;
		for (int k = 0; k < count; k++)
		{
			blocks[k].AssignNumberOfConnectedWalls();
		}
	}
}
