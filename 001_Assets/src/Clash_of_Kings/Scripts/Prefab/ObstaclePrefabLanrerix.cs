/*
 * Obstacle prefab whose level and texture follow the current floor background. SetLevel records
 * the tile type, raises the level for each type to match a LEVEL2, LEVEL3 or LEVEL4 background and
 * passes the result to the base. LoadPrefab builds the atlas path from that level, swaps in other
 * obstacle or SP asset atlases for some types, then spawns the assets and tints them transparent
 * for a fade-in. SetZdepth moves only tomb stone types.
 */
using UnityEngine;
using System.Runtime.InteropServices;

public class ObstaclePrefabLanrerix : BuildingPrefab
{
	/// <summary>
	/// Set at the start of SetLevel before base.SetLevel runs, and read later by LoadPrefab and
	/// SetZdepth.
	/// </summary>
	TileObject.Type	type;
	
	public override void Init (string buildingName)
	{
		prefabName = buildingName + "Prefab";
		// prefabName keeps the bare name, while buildingName gains the obstacle folder prefix used
		// for asset paths.
		this.buildingName = Global.prefabBuilding + "Obstacles_Lanrerix/" + buildingName;
		
		thisTransform = transform;
		
		shadowClients = gameObject.GetComponentsInChildren<ShadowClient>();
	}
	
	public override void SetLevel (int buildingLevel, [Optional, DefaultParameterValue(false)] bool isCampaign, [Optional, DefaultParameterValue(TileObject.Type.NULL)] TileObject.Type type, bool isFirstInit = false, bool hideShadow = false)
	{
		this.type = type;
		
		// A type is raised only by the backgrounds listed for it. For example, a MUSHROOM on a
		// LEVEL4 background becomes level 4, and LoadPrefab then uses the Garden_Topiary2 lvl1
		// atlas. Types not listed keep the level passed in.
		switch(type)
		{
		case TileObject.Type.MUSHROOM:
		case TileObject.Type.SMALL_STONE1:
		case TileObject.Type.SMALL_STONE2:
		case TileObject.Type.SMALL_STONE4:
		case TileObject.Type.CAMP_CAMEL_SKELETON:
			{
				if(Floor.Instance.GetCurrentBackgroundType() == Floor.BG_Type.LEVEL2)
				{
					buildingLevel = 2;
				}
				else if(Floor.Instance.GetCurrentBackgroundType() == Floor.BG_Type.LEVEL3)
				{
					buildingLevel = 3;
				}
				else if(Floor.Instance.GetCurrentBackgroundType() == Floor.BG_Type.LEVEL4)
				{
					buildingLevel = 4;
				}
			}
			break;
		case TileObject.Type.BUSH:
		case TileObject.Type.TRUNK1:
		case TileObject.Type.TRUNK2:
			{
				if(Floor.Instance.GetCurrentBackgroundType() == Floor.BG_Type.LEVEL2)
				{
					buildingLevel = 2;
				}
				else if(Floor.Instance.GetCurrentBackgroundType() == Floor.BG_Type.LEVEL3)
				{
					buildingLevel = 3;
				}
			}
			break;
		case TileObject.Type.LARGE_STONE:
			{
				if(Floor.Instance.GetCurrentBackgroundType() == Floor.BG_Type.LEVEL2)
				{
					buildingLevel = 2;
				}
				else if(Floor.Instance.GetCurrentBackgroundType() == Floor.BG_Type.LEVEL4)
				{
					buildingLevel = 4;
				}
			}
			break;
		case TileObject.Type.SMALL_TREE:
		case TileObject.Type.MEDIUM_TREE:
		case TileObject.Type.LARGE_TREE:
		case TileObject.Type.SMALL_STONE3:
		case TileObject.Type.PILLAR_STONE:
			{
				if(Floor.Instance.GetCurrentBackgroundType() == Floor.BG_Type.LEVEL2)
				{
					buildingLevel = 2;
				}
			}
			break;
		}
		
		// A zero level becomes 1, for example a BUSH passed 0 on a background not matched above.
		buildingLevel = buildingLevel == 0 ? 1 : buildingLevel;
		
		base.SetLevel (buildingLevel, isCampaign, type, isFirstInit, hideShadow);
	}
	
	public override void LoadPrefab ()
	{
		// The default path is buildingName followed by lvlN/atlas0. The cases below replace it
		// only at the listed levels.
		texname = buildingName + "/lvl" + level + "/atlas0";
		
		switch(type)
		{
		case TileObject.Type.SMALL_STONE3:
		case TileObject.Type.PILLAR_STONE:
			{
				if(level == 2)
				{
					texname = Global.prefabBuilding+"Obstacles_Lanrerix/BrokenCement/" + "lvl" + level + "/atlas0";
				}
			}
			break;
		case TileObject.Type.TRUNK1:
		case TileObject.Type.TRUNK2:
			{
				if(level == 2)
				{
					texname = Global.prefabBuilding+"Obstacles_Lanrerix/Tire/" + "lvl" + level + "/atlas0";
				}
			}
			break;
		case TileObject.Type.BUSH:
		case TileObject.Type.SMALL_TREE:
		case TileObject.Type.MEDIUM_TREE:
			{
				if(level == 2)
				{
					texname = Global.prefabBuilding+"Obstacles_Lanrerix/Shrub/" + "lvl" + level + "/atlas0";
				}
			}
			break;
		case TileObject.Type.LARGE_TREE:
			{
				if(level == 2)
				{
					texname = Global.prefabBuilding+"Obstacles_Lanrerix/Kiddy/" + "lvl" + level + "/atlas0";
				}
			}
			break;
		case TileObject.Type.MUSHROOM:
		{
			if(level == 2)
			{
				texname = Global.prefabBuilding+"Obstacles_Lanrerix/Tire/" + "lvl" + level + "/atlas0";
			}
			else if(level == 4)
			{
				// Level 4 replacements always point at the lvl1 atlas of an SP_Assets_Lanrerix
				// folder, whatever the level.
				texname = Global.prefabBuilding+"SP_Assets_Lanrerix/Garden_Topiary2/" + "lvl1/atlas0";
			}
			break;
		}
		case TileObject.Type.CAMP_CAMEL_SKELETON:
		{
			if(level == 2)
			{
				texname = Global.prefabBuilding+"Obstacles_Lanrerix/Kiddy/" + "lvl" + level + "/atlas0";
				
			}
			else if(level == 4)
			{
				texname = Global.prefabBuilding+"SP_Assets_Lanrerix/Garden_DrinkCart/" + "lvl1/atlas0";
			}
			break;
		}
		case TileObject.Type.SMALL_STONE4:
		{
			if(level == 2)
			{
				texname = Global.prefabBuilding+"Obstacles_Lanrerix/Kiddy/" + "lvl" + level + "/atlas0";
			}
			else if(level == 4)
			{
				texname = Global.prefabBuilding+"SP_Assets_Lanrerix/Garden_Topiary3/" + "lvl1/atlas0";
			}
			break;
		}
		case TileObject.Type.LARGE_STONE:
		{
			
			if(level == 4)
			{
				texname = Global.prefabBuilding+"SP_Assets_Lanrerix/Garden_Table/" + "lvl1/atlas0";
			}
			break;
		}
		case TileObject.Type.SMALL_STONE1:
		{
			if(level == 2)
			{
				texname = Global.prefabBuilding+"Obstacles_Lanrerix/Tire/" + "lvl" + level + "/atlas0";
			}
			else if(level == 4)
			{
				texname = Global.prefabBuilding+"SP_Assets_Lanrerix/Garden_Roses/" + "lvl1/atlas0";
			}
			break;
		}
		case TileObject.Type.SMALL_STONE2:
		{
			if(level == 2)
			{
				texname = Global.prefabBuilding+"Obstacles_Lanrerix/Kiddy/" + "lvl" + level + "/atlas0";
			}
			else if(level == 4)
			{
				texname = Global.prefabBuilding+"SP_Assets_Lanrerix/Garden_Topiary1/" + "lvl1/atlas0";
			}
			break;
		}
		}
		
		tex = (Texture2D)BundleManager.Load(texname, typeof(Texture2D));
		
		// A failed load is only logged. The sprite material then keeps its current texture,
		// because the assignment below is skipped.
		if(tex == null)
		{
			Debug.Log(string.Format("Texture is not found {0}", texname));
		}
		
		if (reUseObject)
		{
			// Without reUseObject, buildingAssets must already exist, because the next lines read
			// from it.
			buildingAssets = MyPoolManager.SpawnPrefab(prefabName, "lvl" + level, buildingName + "/lvl" + level, objectPreload, objectCullAbove).gameObject;
		}
		
		buildingPrefabData = buildingAssets.GetComponent<BuildingPrefabData>();
		buildingSprite = buildingPrefabData.buildingSprite;
		buildingAssetsTransform = buildingAssets.transform;
		buildingAssetsTransform.parent = thisTransform;
		buildingAssetsTransform.localPosition = Vector3.zero;
		
		if(tex != null)
			buildingSprite.GetComponent<Renderer>().sharedMaterial.mainTexture = tex;
		
		AddToMaterialManager(buildingSprite.GetComponent<Renderer>().sharedMaterial);

		SubInit();

		Manager.materialManager.SetShader(buildingAssets, MaterialManager.ShaderType.TRANSPARENT);
		currentColor = Manager.materialManager.GetCurrentColor();
		
		// Starts at alpha 0 so Fadein can reveal the object.
		SpriteManager.SetColor(buildingAssets, new Color(currentColor.r, currentColor.g, currentColor.b, 0));
		
		DestroyWeapon();
		SetWeapon(false);
		
		SetZdepth(0);
		
		// A building object that is not on its first init gets no fade or post-load init here.
		if (buildingObject != null && isFirstInit)
		{
			StartCoroutine(Fadein(0.5f, 0f));
			
			buildingObject.InitAfterLoadBuildingPrefab();
		}
		else if(buildingObject == null)
		{
			StartCoroutine(Fadein(0.5f, 0f));
		}
		
		shadowClients = gameObject.GetComponentsInChildren<ShadowClient>();
		
		if (hideShadow)
		{
			HideAllShadow();
		}
	}

	public override void SetZdepth (float offsetY = 0)
	{
		// Only tomb stone types are moved to the unit shadow depth plus offsetY. Other obstacles
		// keep their position.
		if(type == TileObject.Type.DARK_TOMB_STONE || type == TileObject.Type.TOMB_STONE)
		{
			Utils.SetPositionY(thisTransform, ZDepthMap.Get(ZDepthMap.Type.UNIT_SHADOW) + offsetY);
		}
	}
}
