// The height (the "z depth" along the camera's axis) of each render layer above a tile, from the ground up.
using System.Collections.Generic;
using UnityEngine;

public static class ZDepthMap
{
	public enum Type
	{
		FLOOR,
		GRASS,
		BACKGROUND_TREE,
		BUILDING_SHADOW,
		UNIT_SHADOW,
		ARMY_CAMP,
		HIGHLIGHT,
		MOVE_BUILDING,
		CHARACTERS,
		EFFECT,
		FIGHT_BULLET,
		FIGHT_FLY_UNIT,
		HUD_UI
	}

	private static readonly List<ZDepthMapData> layers = new List<ZDepthMapData>
	{
		new ZDepthMapData(Type.FLOOR, 0f),
		new ZDepthMapData(Type.GRASS, 0.05f),
		new ZDepthMapData(Type.BACKGROUND_TREE, 0.1f),
		new ZDepthMapData(Type.BUILDING_SHADOW, 0.15f),
		new ZDepthMapData(Type.UNIT_SHADOW, 0.2f),
		new ZDepthMapData(Type.ARMY_CAMP, 0.25f),
		new ZDepthMapData(Type.HIGHLIGHT, 0.3f),
		new ZDepthMapData(Type.MOVE_BUILDING, 2f),
		new ZDepthMapData(Type.CHARACTERS, 0.5f),
		new ZDepthMapData(Type.EFFECT, 3f),
		new ZDepthMapData(Type.FIGHT_BULLET, 4f),
		new ZDepthMapData(Type.FIGHT_FLY_UNIT, 5f),
		new ZDepthMapData(Type.HUD_UI, 10f)
	};

	// The layer's height above the tile it stands on.
	public static float Get(Type type)
	{
		for (int i = 0; i < layers.Count; i++)
		{
			if (layers[i].type == type)
			{
				return layers[i].zDepth;
			}
		}
		return 0f;
	}

	// The layer's height above the whole floor (above the highest tile), for effects that must show over everything.
	public static float GetFloorZ(Type type)
	{
		float floorZ = (Floor.Instance != null) ? Floor.Instance.GetMaxZDepth() : 0f;
		return floorZ + Get(type);
	}
}
