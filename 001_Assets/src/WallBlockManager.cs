/*
 * A static registry of walls and their blocks; Init must run before any other call. FindBlocks
 * groups the collected walls and empties allWalls. Remove replaces the block holding a wall with
 * the blocks its remaining walls form.
 */
using System.Collections.Generic;
using Boomlagoon.JSON;
using UnityEngine;

public class WallBlockManager
{
	private static List<WallBlock> newBlocks;

	private static List<WallBlock> blocks;

	private static List<Wall> allWalls;

	public static void Init()
	{
		allWalls = new List<Wall>();
		blocks = new List<WallBlock>();
		newBlocks = new List<WallBlock>();
	}

	public static void AddWall(Wall wall)
	{
		allWalls.Add(wall);
	}

	public static void FindBlocks()
	{
		WallBlock.Find(ref allWalls, ref blocks);
	}

	public static List<WallBlock> Remove(Wall wall)
	{
		WallBlock wallBlock = null;
		int count = blocks.Count;
		newBlocks.Clear();
		for (int i = 0; i < count; i++)
		{
			wallBlock = blocks[i];
			if (wallBlock.Remove(wall, ref newBlocks))
			{
				blocks.RemoveAt(i);
				if (newBlocks.Count > 0)
				{
					blocks.AddRange(newBlocks);
				}
				break;
			}
		}
		// This is the shared newBlocks list, so the next Remove or Reset clears it.
		return newBlocks;
	}

	public static void Reset()
	{
		allWalls.Clear();
		blocks.Clear();
		newBlocks.Clear();
	}
}
